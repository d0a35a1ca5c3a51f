/*
 * Builds the Replace Color adjustment panel, which edits a shared settings object and reports each
 * edit through a callback. Source colors come from the color dialog or from clicking the preview
 * in one of three sampling modes. ApplySample changes the sample and excluded lists, then Update
 * redraws the swatches and preview and invokes the callback. Sampling reads the full-resolution
 * source, while the preview draws from a thumbnail of at most 240 pixels per side. That preview
 * shows either a coverage mask or the image, and the displayed bitmap is replaced on each refresh
 * and released when the control leaves the visual tree.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using SkiaSharp;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Panels;

namespace VelveVik.PhotoEditor.UI.Dialogs;

/// <summary>The "Replace Color" adjustment editor: sample source colors (replace / add /
/// subtract), tolerance, and the target hue/saturation/lightness, with a two-mode
/// preview (the selection as a mask, or the image itself).</summary>
public sealed class ReplaceColorEditor : UserControl
{
    /// <summary>Longest side of the live preview — small, so a target-color scan per refresh
    /// stays cheap.</summary>
    private const int PreviewSize = 240;

    private enum SampleMode { Replace, Add, Subtract }

    private readonly AdjustmentSettings _settings;
    private readonly Action _changed;
    /// <summary>
    /// Full-resolution image; preview clicks sample from it, not from the thumbnail.
    /// </summary>
    private readonly SKBitmap? _source;
    private readonly IEditorHost? _host;
    /// <summary>
    /// Downscaled version of the source used for every preview redraw; it is null when no source
    /// was given, and then no preview is built.
    /// </summary>
    private readonly SKBitmap? _thumbnail;

    private readonly Image _preview = new() { Stretch = Avalonia.Media.Stretch.None };
    private readonly Border _sampleSwatch = Swatch();
    private readonly Border _resultSwatch = Swatch();
    private readonly List<(Button Button, SampleMode Mode)> _modeButtons = [];
    /// <summary>
    /// Bitmap currently assigned to the preview; it is owned here and disposed when replaced or
    /// detached.
    /// </summary>
    private WriteableBitmap? _shown;
    private SampleMode _mode = SampleMode.Replace;
    private bool _showImage;

    public ReplaceColorEditor(AdjustmentSettings settings, Action changed, SKBitmap? source, IEditorHost? host)
    {
        _settings = settings;
        _changed = changed;
        _source = source;
        _host = host;
        // At least one sample must exist because the swatches and the color dialog read the last
        // entry. It is seeded with the host's foreground color, or black when there is no host.
        if (settings.SampleColors.Count == 0)
        {
            settings.SampleColors.Add(host?.Foreground ?? SKColors.Black);
        }

        StackPanel root = new() { Spacing = 8 };
        root.Children.Add(new TextBlock { Text = Strings.ReplaceColorEditor_Selection, Classes = { "header" } });
        root.Children.Add(BuildSampleRow());
        Grid selectionForm = DialogBuilder.Form();
        AddSlider(selectionForm, Strings.EditorCommands_FuzzinessColon, "fuzziness", 0, 200, 40);
        root.Children.Add(selectionForm);

        if (source is not null)
        {
            // Scale never exceeds 1, so small images are not enlarged: a 1200×800 source gives 0.2
            // and a 240×160 thumbnail, while a 100×50 source keeps its size.
            float scale = MathF.Min(1, PreviewSize / (float)Math.Max(source.Width, source.Height));
            // Math.Max keeps each side at least 1 pixel for extreme shapes; a 4800×10 source would
            // otherwise truncate its height from 0.5 to 0.
            _thumbnail = ImageOps.Resize(source,
                Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale)),
                ResampleMethod.Bilinear);
            root.Children.Add(BuildPreview());
        }

        root.Children.Add(new Border { Classes = { "hsep" } });
        root.Children.Add(new TextBlock { Text = Strings.ReplaceColorEditor_Replacement, Classes = { "header" } });
        Grid targetForm = DialogBuilder.Form();
        AddSlider(targetForm, Strings.AdjustmentEditor_HueColon, "hue", -180, 180, 0);
        AddSlider(targetForm, Strings.AdjustmentEditor_SaturationColon, "saturation", -100, 100, 0);
        AddSlider(targetForm, Strings.AdjustmentEditor_LightnessColon, "lightness", -100, 100, 0);
        DialogBuilder.AddRow(targetForm, Strings.ReplaceColorEditor_ResultColon, _resultSwatch);
        root.Children.Add(targetForm);

        Content = root;
        RefreshVisuals();
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        _thumbnail?.Dispose();
        // The preview's source is cleared before the displayed bitmap is disposed, so the Image no
        // longer refers to it.
        _preview.Source = null;
        _shown?.Dispose();
        _shown = null;
    }

    private static Border Swatch() => new()
    {
        Width = 40, Height = 18, BorderBrush = Avalonia.Media.Brushes.Gray,
        BorderThickness = new Avalonia.Thickness(1), HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left
    };

    private void AddSlider(Grid form, string label, string key, double minimum, double maximum, double defaultValue)
    {
        // The slider starts from the stored value or the given default. Each move stores the value
        // and runs Update, so the preview and the callback follow every change.
        DialogBuilder.AddRow(form, label, DialogBuilder.SliderNumber(minimum, maximum, _settings.Get(key, (float)defaultValue),
            value => { _settings.Set(key, (float)value); Update(); }));
    }

    /// <summary>The sample swatch opens the color dialog (replacing the sample); the three
    /// eyedropper buttons pick the replace / add / subtract mode used when clicking the
    /// preview.</summary>
    private Control BuildSampleRow()
    {
        Button swatchButton = new() { Content = _sampleSwatch, Padding = new Avalonia.Thickness(2) };
        ToolTip.SetTip(swatchButton, Strings.ReplaceColorEditor_SelectColorTip);
        swatchButton.Click += async (_, _) =>
        {
            // The color dialog needs a Window owner; if the row is not hosted in one, the click
            // does nothing.
            if (TopLevel.GetTopLevel(swatchButton) is not Window owner)
            {
                return;
            }

            List<SKColor> samples = _settings.SampleColors;
            // The dialog opens on the most recent sample, and a picked color is applied in Replace
            // mode, resetting both lists to that color.
            SKColor? picked = await ColorPickerDialog.ShowAsync(owner, samples[^1], Strings.EditorCommands_Color, _host);
            if (picked is { } color)
            {
                ApplySample(color, SampleMode.Replace);
            }
        };

        StackPanel row = new() { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 4 };
        row.Children.Add(ModeButton(Strings.ReplaceColorEditor_EyedropperTip, null, SampleMode.Replace));
        row.Children.Add(ModeButton(Strings.ReplaceColorEditor_AddToSampleTip, "+", SampleMode.Add));
        row.Children.Add(ModeButton(Strings.ReplaceColorEditor_SubtractFromSampleTip, "-", SampleMode.Subtract));
        row.Children.Add(new TextBlock { Text = Strings.EditorCommands_ColorColon, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Margin = new Avalonia.Thickness(12, 0, 2, 0) });
        row.Children.Add(swatchButton);
        return row;
    }

    private Button ModeButton(string tip, string? suffix, SampleMode mode)
    {
        StackPanel content = new() { Orientation = Avalonia.Layout.Orientation.Horizontal };
        content.Children.Add(new IconView("photo-editor/eyedropper", 16));
        if (suffix is not null)
        {
            content.Children.Add(new TextBlock { Text = suffix, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center });
        }
        Button button = new() { Classes = { "icon" }, Content = content };
        ToolTip.SetTip(button, tip);
        // Mode buttons only choose what the next plain preview click does; the checked style is
        // recomputed from _mode across all of them.
        button.Click += (_, _) => { _mode = mode; RefreshModeButtons(); };
        _modeButtons.Add((button, mode));
        return button;
    }

    private void RefreshModeButtons()
    {
        foreach ((Button button, SampleMode mode) in _modeButtons)
        {
            button.Classes.Set("checked", mode == _mode);
        }
    }

    private Control BuildPreview()
    {
        Border frame = new()
        {
            Child = _preview,
            Background = Avalonia.Media.Brushes.Black,
            Width = _thumbnail!.Width,
            Height = _thumbnail.Height,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Cross)
        };
        ToolTip.SetTip(frame, Strings.ReplaceColorEditor_ClickToSample);
        frame.PointerPressed += (_, e) =>
        {
            Avalonia.Point p = e.GetPosition(frame);
            // The pointer position is scaled from frame size to source size and then clamped,
            // since a click on the right or bottom edge would give Width or Height. For example,
            // on a 240-wide frame over a 1200-wide source, x = 120 maps to 600.
            int x = Math.Clamp((int)(p.X / frame.Bounds.Width * _source!.Width), 0, _source.Width - 1);
            int y = Math.Clamp((int)(p.Y / frame.Bounds.Height * _source.Height), 0, _source.Height - 1);
            // Shift forces Add and Alt forces Subtract for this click only, and Shift wins when
            // both are held; otherwise the selected mode applies.
            SampleMode mode = e.KeyModifiers.HasFlag(Avalonia.Input.KeyModifiers.Shift) ? SampleMode.Add
                : e.KeyModifiers.HasFlag(Avalonia.Input.KeyModifiers.Alt) ? SampleMode.Subtract : _mode;
            // Alpha is set to 255, so stored samples are opaque.
            ApplySample(_source.GetPixel(x, y).WithAlpha(255), mode);
            e.Handled = true;
        };

        RadioButton selection = new() { Content = Strings.ReplaceColorEditor_Selection, GroupName = "ReplaceColorPreview", IsChecked = true };
        RadioButton image = new() { Content = Strings.ReplaceColorEditor_Image, GroupName = "ReplaceColorPreview" };
        // Only the Image button is watched. Choosing Selection unchecks it in the shared group,
        // which raises this event and sets _showImage back to false.
        image.IsCheckedChanged += (_, _) => { _showImage = image.IsChecked == true; RefreshPreview(); };
        StackPanel toggle = new() { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 16, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center };
        toggle.Children.Add(selection);
        toggle.Children.Add(image);

        StackPanel panel = new() { Spacing = 6 };
        panel.Children.Add(frame);
        panel.Children.Add(toggle);
        return panel;
    }

    /// <summary>Rule colors: replace sets the list; add / subtract edit it (subtract removes
    /// the color, or re-samples when it was the last one).</summary>
    private void ApplySample(SKColor color, SampleMode mode)
    {
        switch (mode)
        {
            case SampleMode.Add:
                // Add takes the color off the exclusion list first, so it is not both sampled and
                // excluded.
                _settings.ExcludedColors.Remove(color);
                _settings.SampleColors.Add(color);
                break;
            case SampleMode.Subtract:
                // Remove drops one matching entry. If that empties the list, the color becomes the
                // only sample again, since at least one sample must remain.
                _settings.SampleColors.Remove(color);
                if (_settings.SampleColors.Count == 0)
                {
                    _settings.SampleColors.Add(color);
                }
                else
                {
                    // Otherwise the color goes into the excluded list, which CreateMask passes to
                    // the coverage test.
                    _settings.ExcludedColors.Add(color);
                }
                break;
            default:
                // Replace is the mode used by the color dialog and by plain clicks in the default
                // mode; it resets both lists to this one color.
                _settings.SampleColors.Clear();
                _settings.ExcludedColors.Clear();
                _settings.SampleColors.Add(color);
                break;
        }
        Update();
    }

    /// <summary>The live preview and the target swatch catch up with the settings the moment
    /// they change.</summary>
    private void Update()
    {
        RefreshVisuals();
        _changed();
    }

    private void RefreshVisuals()
    {
        List<SKColor> samples = _settings.SampleColors;
        // The swatches show only the newest sample, even when several samples are active.
        SKColor sample = samples[^1];
        _sampleSwatch.Background = DialogBuilder.ToBrush(sample);
        float r = sample.Red / 255f, g = sample.Green / 255f, b = sample.Blue / 255f;
        // Hue is passed unchanged in degrees from -180 to 180, while saturation and lightness run
        // from -100 to 100 and are scaled to -1 to 1.
        Adjustments.ShiftHsl(ref r, ref g, ref b, _settings.Get("hue"), _settings.Get("saturation") / 100f, _settings.Get("lightness") / 100f);
        _resultSwatch.Background = DialogBuilder.ToBrush(new SKColor(ToByte(r), ToByte(g), ToByte(b)));
        RefreshModeButtons();
        RefreshPreview();
    }

    /// <summary>
    /// Rounds to the nearest byte and clamps out-of-range channels: 0.5 gives 128 and 1.2 gives
    /// 255.
    /// </summary>
    private static byte ToByte(float value) => (byte)Math.Clamp(value * 255 + 0.5f, 0, 255);

    /// <summary>Shows either the selection as a mask or the image itself.</summary>
    private void RefreshPreview()
    {
        if (_thumbnail is null)
        {
            return;
        }

        // The old bitmap is disposed only after the new one is assigned, so the Image never holds
        // a disposed source.
        Avalonia.Media.Imaging.WriteableBitmap? previous = _shown;
        if (_showImage)
        {
            _shown = _thumbnail.ToAvalonia();
        }
        else
        {
            using SKBitmap mask = CreateMask(_thumbnail);
            _shown = mask.ToAvalonia();
        }
        _preview.Source = _shown;
        previous?.Dispose();
    }

    /// <summary>White where the autoselection rule matches the pixel, black elsewhere.</summary>
    private unsafe SKBitmap CreateMask(SKBitmap image)
    {
        SKBitmap mask = ImageOps.CreateBitmap(image.Width, image.Height);
        SKColor[] samples = _settings.SampleColors.ToArray();
        SKColor[] excluded = _settings.ExcludedColors.ToArray();
        // Fuzziness is floored at 1, so a slider value of 0 is treated as 1.
        float fuzziness = Math.Max(1, _settings.Get("fuzziness", 40));
        uint* src = (uint*)image.GetPixels();
        uint* dst = (uint*)mask.GetPixels();
        // Row strides are converted from bytes to 32-bit pixel units, because a row's byte length
        // can exceed Width × 4.
        int srcStride = image.RowBytes / 4;
        int dstStride = mask.RowBytes / 4;

        for (int y = 0; y < image.Height; y++)
        {
            for (int x = 0; x < image.Width; x++)
            {
                uint argb = src[y * srcStride + x];
                float coverage = 0;
                // Pixels whose top byte is zero, meaning fully transparent, skip the test and stay
                // black.
                if (argb >> 24 != 0)
                {
                    ColorMath.Unpack(argb, out float pr, out float pg, out float pb, out _);
                    coverage = Adjustments.ReplaceCoverage(pr, pg, pb, samples, excluded, fuzziness);
                }

                // Coverage becomes an opaque gray by truncation: 0.5 gives 127, which is written
                // as 0xFF7F7F7F.
                uint value = (uint)(coverage * 255);
                dst[y * dstStride + x] = 0xFF000000u | value << 16 | value << 8 | value;
            }
        }

        return mask;
    }
}
