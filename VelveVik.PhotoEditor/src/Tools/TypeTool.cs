/*
 * Turns pointer gestures into text layers. A left press either reopens the last visible text layer
 * under the pointer for editing, which only the non-mask tools do, or starts a drag; the release
 * creates a new text layer sized from that drag and passes it to the host's text editor. Mask
 * variants take the same path, but FinishMaskEditing then turns the typed outlines into the
 * document selection and deletes the layer. The static Settings layer holds text defaults shared
 * by every instance, and Change writes each option into it and into the active text layer
 * together.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using System;
using System.Linq;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// Text tool — horizontal/vertical type (paragraph boxes) and the type MASK tools.
/// Horizontal/vertical drags a fresh paragraph, click edits an existing one; the mask
/// tools build a selection from the typed outlines.
/// </summary>
public sealed class TypeTool : ToolBase
{
    /// <summary>
    /// Built once when the type initialises, sorted case-insensitively so the font combo lists
    /// families alphabetically whatever their casing.
    /// </summary>
    private static readonly string[] FontFamilies = SKFontManager.Default.FontFamilies.OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();

    /// <summary>
    /// Static, so defaults survive switching between the four tool variants; PointerUp copies its
    /// text properties into each new layer.
    /// </summary>
    public static TextLayer Settings { get; } = new("settings") { FontFamily = "Segoe UI", FontSize = 48f };

    private readonly bool _vertical;
    private readonly bool _mask;
    /// <summary>
    /// Drag state shared by PointerDown, PointerMove, DrawOverlay and PointerUp; _dragging is set
    /// only when a press did not hit an existing text layer.
    /// </summary>
    private SKPoint _start, _current;
    private bool _dragging;

    public TypeTool(IEditorHost host, bool vertical, bool mask) : base(host) { _vertical = vertical; _mask = mask; }

    public override ToolId Id => _vertical
        ? (_mask ? ToolId.VerticalTypeMask : ToolId.VerticalType)
        : (_mask ? ToolId.HorizontalTypeMask : ToolId.HorizontalType);

    public override string Name => _mask
        ? (_vertical ? Strings.TypeTools_VerticalTypeMaskTool : Strings.TypeTools_HorizontalTypeMaskTool)
        : (_vertical ? Strings.TypeTools_VerticalTypeTool : Strings.TypeTools_HorizontalTypeTool);

    public override string Hint => _mask ? Strings.TypeTools_MaskHint : Strings.TypeTools_Hint;

    public override ToolCursor Cursor => ToolCursor.Text;

    // A live text edit is in flight — committing it is the document's pending work.
    public override bool HasPendingOperation => Host.IsTextEditing;

    public bool IsMask => _mask;

    public override void Commit() => Host.EndTextEditing(commit: true);

    public override void Cancel() => Host.EndTextEditing(commit: false);

    public override void PointerDown(ToolInput input)
    {
        if (Doc is null || !input.LeftButton) return;
        // A press during an edit only commits that edit and starts nothing new, so placing further
        // text needs another click.
        if (Host.IsTextEditing) { Host.EndTextEditing(commit: true); return; }

        // LastOrDefault takes the last matching text layer in AllLayers order. Mask tools skip
        // this test and always start a fresh box.
        if (!_mask && Doc.AllLayers.OfType<TextLayer>().LastOrDefault(t => t.IsEffectivelyVisible && t.GetContentBounds().Contains(input.Doc)) is TextLayer hit)
        {
            // The hit layer is made active before editing begins, so the panels and Change both
            // target it.
            Doc.ActiveLayer = hit;
            Host.RefreshPanels();
            Host.BeginTextEditing(hit, false);
            return;
        }

        // Both points start at the press, so a click with no movement yields a zero-size rectangle
        // and falls through to point text.
        _start = _current = input.Doc;
        _dragging = true;
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_dragging) return;
        _current = input.Doc;
        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        // A release with no matching tool press (for example, after a hit on an existing layer) is
        // ignored.
        if (!_dragging || Doc is null) return;
        _dragging = false;

        var rect = DragRect(_start, _current, square: false, fromCenter: false);
        var layer = new TextLayer(_mask ? Strings.TypeTools_TypeMask : Strings.LayerNames_NewTypeLayer);
        Settings.CopyTextPropertiesTo(layer);
        layer.Text = string.Empty;
        layer.Color = Host.Foreground;
        layer.Vertical = _vertical;
        layer.Transform = SKMatrix.Identity;
        // Both sides must exceed 8 to make a paragraph box: a drag from (10,10) to (110,60) gives
        // a 100x50 box at (10,10), while a drag only 5 wide becomes point text at the press point.
        if (rect.Width > 8f && rect.Height > 8f)
        {
            layer.Position = new SKPoint(rect.Left, rect.Top);
            layer.BoxSize = rect.Size;
        }
        else
        {
            using var font = layer.CreateFont();
            // Skia's ascent is negative, so this moves the position above the click, leaving the
            // clicked point as the baseline: ascent -40 at y=100 puts Position.Y at 60.
            layer.Position = new SKPoint(_start.X, _start.Y + font.Metrics.Ascent);
            layer.BoxSize = SKSize.Empty;
        }

        Doc.AddLayer(layer);
        Host.InvalidateOverlay();
        Host.BeginTextEditing(layer, true);
    }

    /// <summary>Type mask finished — turn the typed outlines into a selection instead of pixels.</summary>
    public bool FinishMaskEditing(TextLayer layer, bool commit)
    {
        // Returns false for non-mask tools so the caller handles the finish in its usual way.
        if (!_mask || Doc is null) return false;
        // Cancelled or whitespace-only text just removes the layer, without changing the selection
        // or adding history.
        if (commit && !string.IsNullOrWhiteSpace(layer.Text))
        {
            using var path = layer.GetTextPath();
            // The outline is rasterised at full document size and anti-aliased unless
            // anti-aliasing is set to None.
            var mask = MaskOps.FromPath(path, Doc.Width, Doc.Height, layer.AntiAlias != TextAntiAlias.None);
            Doc.RemoveLayer(layer);
            // Replace mode discards any earlier selection in favour of the typed shape.
            Doc.SetSelection(MaskOps.Combine(Doc.Selection, mask, SelectionMode.Replace));
            PushHistory(Strings.TypeTools_TypeMask);
        }
        else
        {
            Doc.RemoveLayer(layer);
        }

        Host.InvalidateCanvas();
        return true;
    }

    public override void DrawOverlay(OverlayContext context)
    {
        // Drags of 4 or less are not drawn, so a plain click shows no rectangle.
        if (_dragging && SKPoint.Distance(_start, _current) > 4f)
            context.Rect(DragRect(_start, _current, false, false));

        // While a paragraph layer is being edited, its box is outlined with the accent pen.
        if (Host.IsTextEditing && Doc?.ActiveLayer is TextLayer t && t.IsParagraph)
            context.Rect(SKRect.Create(t.Position, t.BoxSize), OverlayContext.AccentPen);
    }

    /// <summary>Apply a text property to the tool defaults and the edited layer at once.</summary>
    private void Change(Action<TextLayer> apply, string historyName)
    {
        // Settings is updated even when no text layer is active, so the next new layer picks up
        // the change.
        apply(Settings);
        if (Doc?.ActiveLayer is TextLayer t)
        {
            apply(t);
            t.Invalidate();
            // No history entry is pushed here while text editing is active.
            if (!Host.IsTextEditing) PushHistory(historyName);
            Host.InvalidateCanvas();
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // Captured once when the options are built; every getter and highlighted state below reads
        // this layer, falling back to Settings when the active layer is not text.
        var current = Doc?.ActiveLayer as TextLayer ?? Settings;

        options.IconButton("photo-editor/text-orientation", Strings.TypeTools_ToggleOrientationTip,
            () => Change(t => t.Vertical = !t.Vertical, Strings.EditorCommands_ChangeTextOrientation));

        options.Combo<string>(
            label: null,
            items: FontFamilies.Select(f => (f, f)),
            get: () => current.FontFamily,
            set: v => Change(t => t.FontFamily = v, Strings.PropertiesPanel_SetFont),
            width: 170);

        options.Combo<(bool Bold, bool Italic)>(
            label: null,
            items: (new[] { (Strings.TypeTools_Regular, (false, false)), (Strings.PropertiesPanel_Bold, (true, false)), (Strings.PropertiesPanel_Italic, (false, true)), (Strings.TypeTools_BoldItalic, (true, true)) }),
            get: () => (current.Bold, current.Italic),
            set: v => Change(t => { t.Bold = v.Bold; t.Italic = v.Italic; }, Strings.TypeTools_SetFontStyle),
            width: 100);

        // Font size is limited to 1–1296 px in steps of 1.
        options.Number(Strings.PropertiesPanel_SizeColon, 1, 1296, () => current.FontSize,
            v => Change(t => t.FontSize = (float)v, Strings.EditorCommands_SetFontSize),
            format: "0.#", suffix: "px", increment: 1);

        options.EnumCombo<TextAntiAlias>("aa", () => current.AntiAlias, v => Change(t => t.AntiAlias = v, Strings.TypeTools_SetAntiAlias), width: 92);

        options.Separator();
        options.IconButton("photo-editor/text-align-left", Strings.TypeTools_LeftAlignTip,
            () => Change(t => t.Alignment = TextAlignment.Left, Strings.PropertiesPanel_AlignText), current.Alignment == TextAlignment.Left);
        options.IconButton("photo-editor/text-align-center", Strings.TypeTools_CenterTip,
            () => Change(t => t.Alignment = TextAlignment.Center, Strings.PropertiesPanel_AlignText), current.Alignment == TextAlignment.Center);
        options.IconButton("photo-editor/text-align-right", Strings.TypeTools_RightAlignTip,
            () => Change(t => t.Alignment = TextAlignment.Right, Strings.PropertiesPanel_AlignText), current.Alignment == TextAlignment.Right);

        // Mask tools show no color button.
        if (!_mask)
        {
            options.ColorButton(Strings.TypeTools_TextColorTip,
                () => current.Color,
                c =>
                {
                    // The foreground color is also set because PointerUp colors new layers from
                    // Host.Foreground.
                    Host.Foreground = c;
                    Change(t => t.Color = c, Strings.PropertiesPanel_SetTextColor);
                });
        }

        // Advanced typesetting.
        options.Separator();
        // Tracking runs from -1000 to 10000 in steps of 10, and leading from 0.5 to 5 in steps of
        // 0.05.
        options.Number(Strings.PropertiesPanel_TrackingColon, -1000, 10000, () => current.Tracking,
            v => Change(t => t.Tracking = (float)v, Strings.PropertiesPanel_SetTracking), format: "0", increment: 10);
        options.Number(Strings.PropertiesPanel_LeadingColon, 0.5, 5, () => current.Leading,
            v => Change(t => t.Leading = (float)v, Strings.PropertiesPanel_SetLeading), format: "0.00", increment: 0.05);
        options.IconButton("photo-editor/faux-bold", Strings.TypeTools_FauxBold,
            () => Change(t => t.FauxBold = !t.FauxBold, Strings.TypeTools_FauxBold), current.FauxBold);
        options.IconButton("photo-editor/faux-italic", Strings.TypeTools_FauxItalic,
            () => Change(t => t.FauxItalic = !t.FauxItalic, Strings.TypeTools_FauxItalic), current.FauxItalic);
        options.IconButton("photo-editor/underline", Strings.PropertiesPanel_Underline,
            () => Change(t => t.Underline = !t.Underline, Strings.PropertiesPanel_Underline), current.Underline);
        options.IconButton("photo-editor/strikethrough", Strings.TypeTools_Strikethrough,
            () => Change(t => t.Strikethrough = !t.Strikethrough, Strings.TypeTools_Strikethrough), current.Strikethrough);
        options.IconButton("photo-editor/all-caps", Strings.TypeTools_AllCaps,
            () => Change(t => t.AllCaps = !t.AllCaps, Strings.TypeTools_AllCaps), current.AllCaps);

        // Cancel and Commit buttons appear only while an edit is in progress, and they end it
        // through the host just as Cancel and Commit do.
        if (Host.IsTextEditing)
        {
            options.Separator();
            options.Button(Strings.DialogBuilder_Cancel, () => Host.EndTextEditing(false), Strings.TypeTools_CancelTip);
            options.Button(Strings.Tools_Commit, () => Host.EndTextEditing(true), Strings.TypeTools_CommitTip);
        }
    }
}
