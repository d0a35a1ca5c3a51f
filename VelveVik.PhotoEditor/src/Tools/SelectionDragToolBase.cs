/*
 * Base for tools that act on the current selection moved by a drag offset. A left press inside the
 * selection (mask above 0.5, no Shift or Alt) starts a drag that tracks a whole-pixel offset and
 * previews the shifted outline. Any other press draws a lasso, which replaces, adds to or
 * subtracts from the selection on release. A drag released with a nonzero offset calls Perform on
 * the editable raster layer. ToLayerSpace and Shifted help subclasses line up the mask and a moved
 * copy of the pixels.
 */
namespace VelveVik.PhotoEditor.Tools;

using VelveVik.PhotoEditor.Core;
using SkiaSharp;
using VelveVik.PhotoEditor.Imaging;

/// <summary>Base for content moving / replacing tools: drag the current selection contents and commit on mouse up.</summary>
public abstract class SelectionDragToolBase : ToolBase
{
    private SKPoint _dragStart;
    /// <summary>
    /// Rounded to whole pixels so Perform gets exact integer shifts; a drag of (3.6, -1.2) becomes
    /// (4, -1).
    /// </summary>
    private SKPoint _offset;
    private readonly List<SKPoint> _lasso = new();
    private bool _lassoing;
    private bool _dragging;
    /// <summary>
    /// Outline segments traced once at press and drawn offset during the drag, so the mask is not
    /// retraced on every move.
    /// </summary>
    private List<(SKPoint From, SKPoint To)>? _outline;

    protected SelectionDragToolBase(IEditorHost host) : base(host)
    {
    }

    public override string Hint => Localization.Strings.RetouchTools_DragSelectionHint;

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
            return;

        // Drag inside an existing selection; otherwise draw a new lasso selection.
        if (Doc.Selection != null && Doc.SelectionAt(input.DocPixel.X, input.DocPixel.Y) > 0.5f && !input.Shift && !input.Alt)
        {
            // Shift or Alt forces a lasso even inside the selection, letting the lasso add or
            // subtract.
            _dragging = true;
            _dragStart = input.Doc;
            _offset = SKPoint.Empty;
            _outline = MaskOps.TraceOutline(Doc.Selection!);
            return;
        }

        _lassoing = true;
        _lasso.Clear();
        _lasso.Add(input.Doc);
    }

    public override void PointerMove(ToolInput input)
    {
        if (_lassoing)
        {
            _lasso.Add(input.Doc);
            Host.InvalidateOverlay();
            return;
        }

        if (_dragging)
        {
            _offset = input.Doc - _dragStart;
            _offset = new SKPoint(MathF.Round(_offset.X), MathF.Round(_offset.Y));
            Host.InvalidateOverlay();
        }
    }

    public override void PointerUp(ToolInput input)
    {
        if (Doc == null)
            return;

        if (_lassoing)
        {
            _lassoing = false;
            // Fewer than three points form no polygon, so the selection is left unchanged.
            if (_lasso.Count > 2)
            {
                using SKPath lasso = new();
                lasso.AddPoly(_lasso.ToArray(), close: true);
                PixelSurface mask = MaskOps.FromPath(lasso, Doc.Width, Doc.Height, antiAlias: true);
                // Modifiers are read at release: Shift adds, Alt subtracts, neither replaces.
                SelectionMode mode = input.Shift ? SelectionMode.Add : (input.Alt ? SelectionMode.Subtract : SelectionMode.Replace);
                Doc.SetSelection(MaskOps.Combine(Doc.Selection, mask, mode));
                PushHistory(Localization.Strings.AutoSelectionTools_Lasso);
            }

            Host.InvalidateCanvas();
            return;
        }

        if (_dragging)
        {
            _dragging = false;
            _outline = null;
            Host.InvalidateOverlay();
            // A drag that never moved a whole pixel performs nothing.
            if (_offset.X == 0 && _offset.Y == 0)
                return;

            if (!RequireEditableLayer(out RasterLayer? layer))
                return;

            Perform(layer!, (int)_offset.X, (int)_offset.Y);
        }
    }

    protected abstract void Perform(RasterLayer layer, int dx, int dy);

    /// <summary>Render the current selection mask into the given layer's own coordinate space, honoring the layer offset.</summary>
    protected static PixelSurface? ToLayerSpace(PixelSurface? mask, RasterLayer layer, int dx = 0, int dy = 0)
    {
        // The shift is the negated layer offset plus dx, dy; a layer at (100, 50) with dx 3, dy 0
        // gives (-97, -50).
        return MaskOps.Reframe(mask, layer.Surface.Width, layer.Surface.Height, -layer.Offset.X + dx, -layer.Offset.Y + dy);
    }

    protected static SKBitmap Shifted(SKBitmap source, int dx, int dy)
    {
        // The result has the source's size, and uncovered pixels stay transparent. Content moved
        // past the edges is lost.
        SKBitmap result = ImageOps.CreateBitmap(source.Width, source.Height);
        result.Erase(SKColors.Transparent);
        using SKCanvas canvas = new(result);
        canvas.DrawBitmap(source, dx, dy);
        return result;
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (_lassoing)
            context.Polygon(_lasso, closed: false);

        if (_dragging && _outline != null)
        {
            // At most 20000 outline segments are drawn per frame.
            foreach ((SKPoint from, SKPoint to) in _outline.Take(20000))
                context.Line(from + _offset, to + _offset);
        }
    }
}
