/*
 * Provides rectangle, ellipse and one-pixel-line selection tools. MarqueeTool records a drag start
 * and current point and derives the shape from them in GetRect on every move, overlay draw and
 * release. On release it turns that shape into a path passed to ApplyPath. A press that
 * TryBeginMove accepts moves the current selection instead, and that move then owns later pointer
 * moves and the release. SingleLineMarqueeTool selects one full-length row or column with a single
 * click and only tracks the hover point for its guide line.
 */
using Avalonia.Controls;
using Avalonia.Input;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using static VelveVik.PhotoEditor.UI.Commands.EditorCommands;
using SelectionMode = VelveVik.PhotoEditor.Imaging.SelectionMode;

namespace VelveVik.PhotoEditor.Tools;

public sealed class MarqueeTool : SelectionToolBase
{
    /// <summary>
    /// In FixedSize style these give the rectangle's size; in FixedRatio only their ratio is used;
    /// Normal style ignores them.
    /// </summary>
    public float FixedWidth { get; set; } = 64;
    public float FixedHeight { get; set; } = 64;

    private readonly bool _ellipse;
    private SKPoint _start;
    private SKPoint _current;
    private bool _dragging;
    private SelectionMode _mode;
    private bool _square;
    private bool _fromCenter;

    public MarqueeTool(IEditorHost host, bool ellipse) : base(host) => _ellipse = ellipse;

    public override ToolId Id => _ellipse ? ToolId.EllipticalMarquee : ToolId.RectangularMarquee;
    public override string Name => _ellipse ? Strings.MarqueeTools_EllipticalMarqueeTool : Strings.MarqueeTools_RectangularMarqueeTool;
    public override string Hint => Strings.MarqueeTools_Hint;
    public MarqueeStyle Style { get; set; }

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
        {
            return;
        }

        if (TryBeginMove(input))
        {
            return;
        }

        _mode = ResolveMode(input);
        _start = _current = input.Doc;
        _dragging = true;
    }

    public override void PointerMove(ToolInput input)
    {
        if (IsMovingSelection)
        {
            UpdateMove(input);
            return;
        }

        if (!_dragging)
        {
            return;
        }

        // && binds tighter than ||, so FixedRatio style always sets _square, while Shift sets it
        // only when the mode is not Add.
        _square = input.Shift && _mode != SelectionMode.Add || Style == MarqueeStyle.FixedRatio;
        // Alt is ignored for centring when the mode is Subtract.
        _fromCenter = input.Alt && _mode != SelectionMode.Subtract;
        _current = input.Doc;
        Host.InvalidateOverlay();
        SKRect rect = GetRect();
        Host.SetStatus(string.Format(Strings.Tools_SizeInfo, rect.Width, rect.Height));
    }

    /// <summary>
    /// FixedSize ignores the drag start and places the fixed box at the pointer, as its top-left or
    /// its centre. FixedRatio stretches the drag to the width:height ratio. Normal uses the drag as
    /// it stands.
    /// </summary>
    private SKRect GetRect()
    {
        if (Style == MarqueeStyle.FixedSize)
        {
            return _fromCenter
                ? SKRect.Create(_current.X - FixedWidth / 2, _current.Y - FixedHeight / 2, FixedWidth, FixedHeight)
                : SKRect.Create(_current.X, _current.Y, FixedWidth, FixedHeight);
        }

        SKPoint corner = _current;
        if (Style == MarqueeStyle.FixedRatio && FixedHeight > 0)
        {
            float ratio = FixedWidth / FixedHeight;
            float dx = corner.X - _start.X, dy = corner.Y - _start.Y;
            // Example: 64×32 gives ratio 2. A drag of dx 30, dy 10 gives reach = max(10, 15) = 15,
            // so the corner lands at start + (30, 15).
            float reach = Math.Max(Math.Abs(dy), Math.Abs(dx) / ratio);
            // A zero offset counts as positive, so a pure vertical or horizontal drag still grows
            // the rectangle right or down.
            corner = new SKPoint(_start.X + Math.Sign(dx == 0 ? 1 : dx) * reach * ratio,
                                 _start.Y + Math.Sign(dy == 0 ? 1 : dy) * reach);
            return DragRect(_start, corner, square: false, _fromCenter);
        }

        SKRect raw = DragRect(_start, corner, _square, _fromCenter);
        // Rectangles snap to whole pixels and ellipses keep fractional bounds; for example, Left
        // 3.4 becomes 3 and Right 10.6 becomes 11.
        return _ellipse ? raw : new SKRect((float)Math.Round(raw.Left), (float)Math.Round(raw.Top), (float)Math.Round(raw.Right), (float)Math.Round(raw.Bottom));
    }

    public override void PointerUp(ToolInput input)
    {
        if (IsMovingSelection)
        {
            EndMove();
            return;
        }

        if (!_dragging || Doc == null)
        {
            return;
        }

        _dragging = false;
        SKRect rect = GetRect();
        Host.InvalidateOverlay();
        // A click, or a drag under one pixel in either direction, is handed to DeselectOnClick
        // instead of making an empty selection.
        if (rect.Width < 1 || rect.Height < 1)
        {
            DeselectOnClick(_mode);
            return;
        }

        using SKPath path = new();
        if (_ellipse)
        {
            path.AddOval(rect);
        }
        else
        {
            path.AddRect(rect);
        }

        // Rectangles are applied with anti-aliasing forced off, so their pixel-aligned edges stay
        // hard. The user's setting is put back after ApplyPath.
        bool aa = AntiAlias;
        if (!_ellipse)
        {
            AntiAlias = false;
        }

        ApplyPath(path, _mode, _ellipse ? Strings.MarqueeTools_EllipticalMarquee : Strings.MarqueeTools_RectangularMarquee);
        AntiAlias = aa;
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (!_dragging)
        {
            return;
        }

        SKRect rect = GetRect();
        if (_ellipse)
        {
            context.Ellipse(rect);
        }
        else
        {
            context.Rect(rect);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        BuildCommonOptions(options, antiAlias: true, feather: _ellipse);
        options.Separator();
        // Changing the style rebuilds the options, so the W and H fields below pick up their new
        // enabled state.
        options.EnumCombo(Strings.MarqueeTools_StyleColon, () => Style, v =>
        {
            Style = v;
            Host.RefreshOptions();
        }, 110);
        bool fixedMode = Style != MarqueeStyle.Normal;
        // W and H take 1–30000 and are enabled only in FixedSize or FixedRatio style.
        var w = options.Number(Strings.CropTools_WColon, 1, 30000, () => FixedWidth, v => FixedWidth = (float)v, "0", null, 1, 64);
        if (w is Control wc) wc.IsEnabled = fixedMode;
        var h = options.Number(Strings.CropTools_HColon, 1, 30000, () => FixedHeight, v => FixedHeight = (float)v, "0", null, 1, 64);
        if (h is Control hc) hc.IsEnabled = fixedMode;
        options.Separator();
        options.Button(Strings.EditorCommands_SelectAndMaskEllipsis, () => SelectAndMask(Host), Strings.MarqueeTools_RefineEdgeTip);
    }
}

public sealed class SingleLineMarqueeTool : SelectionToolBase
{
    private readonly bool _row;
    private SKPoint? _hover;

    public SingleLineMarqueeTool(IEditorHost host, bool row) : base(host) => _row = row;

    public override ToolId Id => _row ? ToolId.SingleRowMarquee : ToolId.SingleColumnMarquee;
    public override string Name => _row ? Strings.MarqueeTools_SingleRowMarqueeTool : Strings.MarqueeTools_SingleColumnMarqueeTool;
    public override string Hint => _row ? Strings.MarqueeTools_SingleRowHint : Strings.MarqueeTools_SingleColumnHint;

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
        {
            return;
        }

        SKPointI pixel = input.DocPixel;
        // SKRectI right and bottom are exclusive, so the selection is exactly one pixel thick and
        // spans the whole document.
        SKRectI rect = _row ? new SKRectI(0, pixel.Y, Doc.Width, pixel.Y + 1) : new SKRectI(pixel.X, 0, pixel.X + 1, Doc.Height);
        // The history label is the tool name with " Tool" removed.
        ApplySelection(MaskOps.FromRect(rect, Doc.Width, Doc.Height), ResolveMode(input), Name.Replace(" Tool", string.Empty));
    }

    public override void PointerMove(ToolInput input)
    {
        // The hover point is stored even without a document; DrawOverlay checks for the document.
        _hover = input.Doc;
        Host.InvalidateOverlay();
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (_hover is not { } p || Doc == null)
        {
            return;
        }

        if (_row)
        {
            // Floor plus 0.5 puts the guide line on the centre of the pixel row that a click would
            // select.
            context.Line(new SKPoint(0, MathF.Floor(p.Y) + 0.5f), new SKPoint(Doc.Width, MathF.Floor(p.Y) + 0.5f));
        }
        else
        {
            context.Line(new SKPoint(MathF.Floor(p.X) + 0.5f, 0), new SKPoint(MathF.Floor(p.X) + 0.5f, Doc.Height));
        }
    }

    public override void BuildOptions(OptionsBuilder options) => BuildCommonOptions(options, antiAlias: false, feather: false);
}
