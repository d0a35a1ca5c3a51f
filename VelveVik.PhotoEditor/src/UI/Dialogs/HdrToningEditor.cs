/*
 * Builds the options panel for HDR toning, backed by a shared AdjustmentSettings store keyed by
 * strings. The preset and method combos write to the store, then call Rebuild to regenerate the
 * method-specific controls in _body, and then invoke the changed callback. Every slider and
 * checkbox reads its current value from the store, writes back on change and calls the same
 * callback. The Local Adaptation method adds a tone curve drawn over a luminance histogram taken
 * from the source bitmap.
 */
using Avalonia.Controls;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public sealed class HdrToningEditor : UserControl
{
    /// <summary>
    /// Owned by the caller and edited in place. Every control reads from it and writes back to it.
    /// </summary>
    private readonly AdjustmentSettings _settings;
    private readonly Action _changed;
    /// <summary>
    /// If there is no source bitmap, this is 256 zero bins. Otherwise it is the first array
    /// returned by Adjustments.Histogram.
    /// </summary>
    private readonly int[] _histogram;
    private readonly StackPanel _body = new() { Spacing = 8 };
    /// <summary>
    /// The panel scrolls vertically once it is taller than this. Horizontal scrolling is turned
    /// off, so content takes the viewer's width.
    /// </summary>
    private const int MaxEditorHeight = 640;

    public HdrToningEditor(AdjustmentSettings settings, Action changed, SKBitmap? source)
    {
        _settings = settings;
        _changed = changed;
        _histogram = source is null ? new int[256] : Adjustments.Histogram(source)[0];
        Grid general = DialogBuilder.Form();
        // The preset combo always opens at index 0. Choosing a preset overwrites settings, then
        // Rebuild makes the sliders show the new values before listeners are told.
        DialogBuilder.AddRow(general, Strings.HdrToningEditor_PresetColon, DialogBuilder.Combo(HdrToning.Presets.Select((preset, index) => (preset.Name, index)), 0, index =>
        {
            HdrToning.ApplyPreset(_settings, index);
            Rebuild();
            _changed();
        }));
        DialogBuilder.AddRow(general, Strings.HdrToningEditor_MethodColon, DialogBuilder.Combo(new[]
        {
            (Strings.HdrToningEditor_LocalAdaptation, HdrMethod.LocalAdaptation),
            (Strings.HdrToningEditor_EqualizeHistogram, HdrMethod.EqualizeHistogram),
            (Strings.HdrToningEditor_ExposureAndGamma, HdrMethod.ExposureAndGamma),
            (Strings.HdrToningEditor_HighlightCompression, HdrMethod.HighlightCompression)
        }, (HdrMethod)(int)settings.Get("method"), method =>
        {
            // The method is stored as an int and read back through an int cast into HdrMethod.
            // Rebuild then swaps in the controls for the new method.
            _settings.Set("method", (int)method);
            Rebuild();
            _changed();
        }));
        StackPanel content = new() { Spacing = 8 };
        content.Children.Add(general);
        content.Children.Add(new Border { Classes = { "hsep" } });
        content.Children.Add(_body);
        ScrollViewer scroller = new() { Content = content, MaxHeight = MaxEditorHeight, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled };
        Content = scroller;
        Rebuild();
    }

    /// <summary>
    /// Clears _body first, because every builder appends to it. Only Local Adaptation and Exposure
    /// and Gamma have controls. Any other method, such as Equalize Histogram, shows only a dim "no
    /// options" note.
    /// </summary>
    private void Rebuild()
    {
        _body.Children.Clear();
        switch ((HdrMethod)(int)_settings.Get("method"))
        {
            case HdrMethod.LocalAdaptation:
                BuildLocalAdaptation();
                break;
            case HdrMethod.ExposureAndGamma:
                Grid simple = DialogBuilder.Form();
                // These use the keys globalExposure and globalGamma, which are separate from the
                // exposure and gamma keys used by Local Adaptation. Each method keeps its own
                // values.
                AddSlider(simple, Strings.AdjustmentEditor_ExposureColon, "globalExposure", -20, 20, 0, 0.01, "0.00");
                AddSlider(simple, Strings.AdjustmentEditor_GammaColon, "globalGamma", 0.01, 9.99, 1, 0.01, "0.00");
                _body.Children.Add(simple);
                break;
            default:
                _body.Children.Add(new TextBlock { Text = Strings.HdrToningEditor_NoOptions, Classes = { "dim" } });
                break;
        }
    }

    private void BuildLocalAdaptation()
    {
        Grid glow = Section(Strings.HdrToningEditor_EdgeGlow);
        AddSlider(glow, Strings.HdrToningEditor_RadiusColon, "radius", 1, 500, 300);
        AddSlider(glow, Strings.HdrToningEditor_StrengthColon, "strength", 0.1, 4, 0.52, 0.01, "0.00");
        // The checkbox is stored as 1 or 0, and any stored value above 0 counts as checked.
        CheckBox smooth = new() { Content = Strings.HdrToningEditor_SmoothEdges, IsChecked = _settings.Get("smoothEdges") > 0 };
        smooth.IsCheckedChanged += (_, _) =>
        {
            _settings.Set("smoothEdges", smooth.IsChecked == true ? 1 : 0);
            _changed();
        };
        DialogBuilder.AddFull(glow, smooth);
        Grid tone = Section(Strings.HdrToningEditor_ToneAndDetail);
        AddSlider(tone, Strings.AdjustmentEditor_GammaColon, "gamma", 0.1, 2, 1, 0.01, "0.00");
        AddSlider(tone, Strings.AdjustmentEditor_ExposureColon, "exposure", -5, 5, 0, 0.01, "0.00");
        AddSlider(tone, Strings.HdrToningEditor_DetailColon, "detail", -100, 300, 30);
        Grid advanced = Section(Strings.HdrToningEditor_Advanced);
        AddSlider(advanced, Strings.HdrToningEditor_ShadowColon, "shadow", -100, 100, 0);
        AddSlider(advanced, Strings.HdrToningEditor_HighlightColon, "highlight", -100, 100, 0);
        AddSlider(advanced, Strings.AdjustmentEditor_VibranceColon, "vibrance", -100, 100, 0);
        AddSlider(advanced, Strings.AdjustmentEditor_SaturationColon, "saturation", -100, 100, 20);
        // The curve edits channel 0 of the same settings and reports through the same callback, so
        // curve changes refresh like slider changes.
        CurveControl curve = new(_settings, 0, _histogram, _changed) { Width = 256, Height = 256 };
        Button reset = new() { Content = Strings.HdrToningEditor_ResetCurve };
        reset.Click += (_, _) => curve.ResetChannel();
        StackPanel advancedContent = new() { Spacing = 6 };
        advancedContent.Children.Add(new Border { BorderBrush = Avalonia.Media.Brushes.Gray, BorderThickness = new Avalonia.Thickness(1), Child = curve, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left });
        advancedContent.Children.Add(reset);
        _body.Children.Add(new Expander { Header = Strings.HdrToningEditor_ToningCurveAndHistogram, Content = advancedContent, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch });
    }

    /// <summary>
    /// Appends a header and then an empty form to _body and returns the form. Sections therefore
    /// appear in the order they are created, and their rows are filled in afterwards.
    /// </summary>
    private Grid Section(string title)
    {
        _body.Children.Add(new TextBlock { Text = title, Classes = { "header" } });
        Grid form = DialogBuilder.Form();
        _body.Children.Add(form);
        return form;
    }

    /// <summary>
    /// The slider starts at the stored value for key, or at defaultValue if none is stored. For
    /// example, detail uses the range -100..300 with default 30, step 1 and format "0". Each move
    /// stores the value as float and calls the changed callback.
    /// </summary>
    private void AddSlider(Grid form, string label, string key, double minimum, double maximum, double defaultValue, double step = 1, string format = "0")
    {
        DialogBuilder.AddRow(form, label, DialogBuilder.SliderNumber(minimum, maximum, _settings.Get(key, (float)defaultValue), v =>
        {
            _settings.Set(key, (float)v);
            _changed();
        }, step, format));
    }
}
