/*
 * Builds the Match Color dialog body. The sliders and the neutralize checkbox write their values
 * into the shared AdjustmentSettings and call the changed callback after each edit. Color
 * statistics are measured for the target bitmap, optionally limited to the document selection, and
 * stored under the "target" key. The same is done for a chosen source document, either flattened
 * or a single layer, and stored under "source". Picking a source view rebuilds the layer combo and
 * then re-measures the source, which also replaces the preview thumbnail.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Panels;
using SkiaSharp;
using DocumentView = VelveVik.PhotoEditor.DocumentView;

namespace VelveVik.PhotoEditor.UI.Dialogs;

/// <summary>Document source sampling and target measuring for the Match Color live dialog.</summary>
public sealed class MatchColorEditor : UserControl
{
    /// <summary>
    /// This is the longest side of the source thumbnail in pixels. Smaller images are never
    /// enlarged, because the scale is clamped to 1.
    /// </summary>
    private const int PreviewSize = 128;
    private readonly AdjustmentSettings _settings;
    private readonly Action _changed;
    /// <summary>
    /// When this is null, MeasureTarget returns at once, so no target statistics are ever stored.
    /// </summary>
    private readonly SKBitmap? _target;
    private readonly PhotoDocument? _document;
    /// <summary>
    /// This is captured once here and then left out of the source layer list, so a layer can't be
    /// matched against itself.
    /// </summary>
    private readonly Layer? _targetLayer;
    private readonly ContentControl _layerHost = new();
    private readonly Image _sourcePreview = new() { Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Center, IsVisible = false };
    private DocumentView? _sourceView;
    private Layer? _sourceLayer;
    private bool _useSourceSelection;
    private bool _useTargetSelection;

    public MatchColorEditor(AdjustmentSettings settings, Action changed, SKBitmap? target, IEditorHost host)
    {
        _settings = settings;
        _changed = changed;
        _target = target;
        // The host may be null, in which case _document and _targetLayer stay null and the target
        // label shows empty names.
        _document = host?.Document;
        _targetLayer = _document?.ActiveLayer;
        var root = new StackPanel { Spacing = 8 };
        root.Children.Add(new TextBlock { Text = Localization.Strings.MatchColorEditor_DestinationImage, Classes = { "header" } });
        var destination = DialogBuilder.Form();
        DialogBuilder.AddRow(destination, Localization.Strings.MatchColorEditor_TargetColon, new TextBlock
        {
            Text = $"{_document?.DisplayName} ({_targetLayer?.Name}, RGB/8)",
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        root.Children.Add(destination);
        root.Children.Add(new Border { Classes = { "hsep" } });
        root.Children.Add(new TextBlock { Text = Localization.Strings.EditorCommands_ImageOptions, Classes = { "header" } });
        var options = DialogBuilder.Form();
        AddSlider(options, Localization.Strings.MatchColorEditor_LuminanceColon, "luminance", 1, 200, 100);
        AddSlider(options, Localization.Strings.MatchColorEditor_ColorIntensityColon, "intensity", 1, 200, 100);
        AddSlider(options, Localization.Strings.MatchColorEditor_FadeColon, "fade", 0, 100, 0);
        var neutralize = new CheckBox { Content = Localization.Strings.MatchColorEditor_Neutralize, IsChecked = settings.Get("neutralize", 0) > 0 };
        neutralize.IsCheckedChanged += (_, _) => { settings.Set("neutralize", neutralize.IsChecked == true ? 1 : 0); changed(); };
        DialogBuilder.AddFull(options, neutralize);
        root.Children.Add(options);
        root.Children.Add(new Border { Classes = { "hsep" } });
        root.Children.Add(new TextBlock { Text = Localization.Strings.MatchColorEditor_ImageStatistics, Classes = { "header" } });
        root.Children.Add(BuildStatistics(host as PhotoEditorWindow));
        Content = root;
        // The target is measured once here without calling the changed callback. It is measured
        // again only when the target-selection checkbox toggles.
        MeasureTarget();
    }

    /// <summary>
    /// Values are stored as floats, and defaultValue applies only when the key is absent. Each
    /// slider move writes the value and then calls _changed.
    /// </summary>
    private void AddSlider(Grid form, string label, string key, double minimum, double maximum, double defaultValue) =>
        DialogBuilder.AddRow(form, label, DialogBuilder.SliderNumber(minimum, maximum, _settings.Get(key, (float)defaultValue), value => { _settings.Set(key, (float)value); _changed(); }));

    // Source document, layer and selection choices, plus target selection.
    private Control BuildStatistics(PhotoEditorWindow? editor)
    {
        // This starts disabled and is enabled only when a chosen source document has a selection.
        var useSource = new CheckBox { Content = Localization.Strings.MatchColorEditor_UseSourceSelection, IsEnabled = false };
        useSource.IsCheckedChanged += (_, _) => { _useSourceSelection = useSource.IsChecked == true; MeasureSource(); _changed(); };
        // The enabled state is computed once, so a selection made later in the target document
        // doesn't enable it.
        var useTarget = new CheckBox { Content = Localization.Strings.MatchColorEditor_UseTargetSelection, IsEnabled = _document?.Selection is not null };
        useTarget.IsCheckedChanged += (_, _) => { _useTargetSelection = useTarget.IsChecked == true; MeasureTarget(); _changed(); };
        // The leading entry maps to a null view. Choosing it leaves hasSource at 0 and hides the
        // preview.
        var sources = new List<(string Name, DocumentView? View)> { (Localization.Strings.PropertiesPanel_None, null) };
        if (editor is not null) sources.AddRange(editor.Views.Select(view => (view.Document.DisplayName, (DocumentView?)view)));
        var combo = DialogBuilder.Combo(sources, null, view => {
            // The layer resets to null, meaning merged, because the previous layer belonged to the
            // old document.
            _sourceView = view; _sourceLayer = null;
            useSource.IsEnabled = view?.Document.Selection is not null;
            RebuildLayers();
            MeasureSource();
            _changed();
        });
        // The initial fill holds only the Merged entry, and it is disabled because no source view
        // is chosen yet.
        RebuildLayers();
        var form = DialogBuilder.Form();
        DialogBuilder.AddFull(form, useSource);
        DialogBuilder.AddFull(form, useTarget);
        DialogBuilder.AddRow(form, Localization.Strings.MatchColorEditor_SourceColon, combo);
        DialogBuilder.AddRow(form, Localization.Strings.MatchColorEditor_LayerColon, _layerHost);
        DialogBuilder.AddFull(form, _sourcePreview);
        return form;
    }

    private void RebuildLayers()
    {
        // A null layer here makes MeasureSource flatten the whole document.
        var layers = new List<(string Name, Layer? Layer)> { (Localization.Strings.EditorCommands_Merged, null) };
        if (_sourceView?.Document is { } document)
            layers.AddRange(document.AllLayers
                .Where(layer => layer is not GroupLayer and not AdjustmentLayer && layer != _targetLayer)
                .Reverse()
                .Select(layer => (layer.Name, (Layer?)layer)));
        // A new combo replaces the old one each time, so its selection starts again at Merged.
        var combo = DialogBuilder.Combo(layers, null, layer => { _sourceLayer = layer; MeasureSource(); _changed(); });
        combo.IsEnabled = _sourceView?.Document is not null;
        _layerHost.Content = combo;
    }

    private void MeasureTarget()
    {
        if (_target is null) return;
        // The selection is used only when the bitmap matches the document size, because
        // SelectionAt works in document coordinates. Otherwise the whole image is measured.
        Func<int, int, float>? region = _useTargetSelection && _document?.Selection is not null && _target.Width == _document.Width && _target.Height == _document.Height
            ? _document.SelectionAt : null;
        var statistics = ColorMatch.Measure(_target, region);
        // When Measure returns null, the earlier target statistics stay in place.
        if (statistics is not null) ColorMatch.Store(_settings, "target", statistics.Value);
    }

    private void MeasureSource()
    {
        var document = _sourceView?.Document;
        // The flag is cleared first, so a missing document or a failed measurement leaves it at 0.
        // Older "source" statistics may still remain in the settings.
        _settings.Set("hasSource", 0);
        _sourcePreview.IsVisible = false;
        if (document is null) return;
        using var composite = _sourceLayer is null ? Compositor.Flatten(document) : Compositor.RenderLayer(document, _sourceLayer, true);
        if (ColorMatch.Measure(composite, _useSourceSelection && document.Selection is not null ? document.SelectionAt : null) is { } statistics)
        {
            ColorMatch.Store(_settings, "source", statistics);
            _settings.Set("hasSource", 1);
        }
        // For example, a 1000×500 composite gives a scale of 0.128, which yields 128×64. A 64×32
        // composite keeps scale 1.
        var scale = Math.Min(1, PreviewSize / (float)Math.Max(composite.Width, composite.Height));
        // Math.Max keeps thin images at least one pixel wide; for example, 2000×5 becomes 128×1
        // rather than 128×0.
        using var small = ImageOps.Resize(composite, Math.Max(1, (int)(composite.Width * scale)), Math.Max(1, (int)(composite.Height * scale)), ResampleMethod.Bilinear);
        (_sourcePreview.Source as WriteableBitmap)?.Dispose();
        _sourcePreview.Source = BitmapHelper.ToAvalonia(small);
        // The explicit size keeps Stretch.Uniform from enlarging the thumbnail beyond its pixel
        // size.
        _sourcePreview.Width = small.Width;
        _sourcePreview.Height = small.Height;
        _sourcePreview.IsVisible = true;
    }
}
