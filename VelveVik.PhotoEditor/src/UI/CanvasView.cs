/*
 * Shows the editor's current document in an Avalonia control: the composited image over a
 * checkerboard, then overlays in screen space (grid, guides, selection outline, artboards, slices,
 * frames, notes, counts, samplers, paths), with the active tool's overlay and any pending guide
 * last. Pointer events become ToolInput in document space through the view and the editor's Snap,
 * and go to the active tool through RunTool, which cancels the tool if a disposed object is hit.
 * Middle-button or space+left drags pan the view instead. A 150 ms timer advances the view's dash
 * phase to animate the selection outline, whose traced geometry is cached per selection surface.
 * _toolPointerDown links press, move, release and capture loss so that a tool press is followed by
 * at most one PointerUp.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Theme;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI;

/// <summary>
/// Every handler reads _editor.View again rather than holding a view, so a change of document needs
/// no rebinding here; a null view means nothing is open.
/// </summary>
public sealed class CanvasView : Control
{
    private readonly PhotoEditorWindow _editor;
    private readonly DispatcherTimer _antsTimer;
    /// <summary>
    /// Selection surface that the cached _outline was traced from. It is compared by reference, so
    /// a new surface triggers a retrace, and InvalidateOutline nulls it to force one for the same
    /// surface.
    /// </summary>
    private VelveVik.PhotoEditor.Core.PixelSurface? _outlineSource;
    private StreamGeometry? _outline;
    /// <summary>
    /// Segment count of the cached outline. Above MaxAnimatedSegments the timer stops advancing the
    /// phase and the outline is drawn with a solid half-width white pen instead of dashes.
    /// </summary>
    private int _outlineSegments;
    private const int MaxAnimatedSegments = 5000;
    /// <summary>
    /// Last pointer position during a pan drag; while it is non-null, pointer moves shift View.Pan
    /// and never reach the tool.
    /// </summary>
    private Point? _panLast;
    private bool _spaceHand;
    /// <summary>
    /// True from a tool press until its release, its capture loss, or a disposed-object failure in
    /// RunTool.
    /// </summary>
    private bool _toolPointerDown;
    /// <summary>
    /// Cached checker tile and the CheckerSize it was built for; CheckerBrush rebuilds it only when
    /// the setting changes.
    /// </summary>
    private WriteableBitmap? _checker;
    private int _checkerSize;
    /// <summary>
    /// Snapped document point from the most recent CreateInput; OnPointerCaptureLost reuses it to
    /// build a PointerUp when no event position is available.
    /// </summary>
    private SKPoint _lastDocPoint;

    public CanvasView(PhotoEditorWindow editor)
    {
        _editor = editor;
        Focusable = true;
        ClipToBounds = true;
        // StopTimers is the only place this timer is stopped; until then it keeps ticking even
        // with no document and just returns early.
        _antsTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
        _antsTimer.Tick += (_, _) =>
        {
            DocumentView? v = _editor.View;
            // No repaint when no outline is being drawn: no view or selection, edges hidden, or
            // quick-mask mode, matching the condition Render uses before DrawSelection.
            if (v?.Document.Selection == null || !_editor.Settings.ShowSelectionEdges || v.Document.QuickMask)
            {
                return;
            }

            // Outlines this large are drawn solid, so advancing the phase would only cause useless
            // repaints.
            if (_outlineSegments > MaxAnimatedSegments)
            {
                return;
            }

            // The phase cycles 0 to 7, matching the 4-on, 4-off dash period of 8 used in
            // DrawSelection, so the ants loop without a jump.
            v.AntsPhase = (v.AntsPhase + 1) % 8;
            InvalidateVisual();
        };
        _antsTimer.Start();
        DragDrop.SetAllowDrop(this, true);
    }

    public void StopTimers() => _antsTimer.Stop();

    /// <summary>
    /// Guide pending placement; drawn semi-transparent while set and suppresses tool pointer moves.
    /// </summary>
    public Guide? PendingGuide { get; set; }

    /// <summary>
    /// Updated on every CreateInput call, including pointer moves while a guide is pending.
    /// </summary>
    public SKPoint LastDocPoint => _lastDocPoint;
    public bool IsToolPointerDown => _toolPointerDown;

    /// <summary>
    /// Runs a tool action; if it hits a disposed object, cancels the active
    /// tool and restores UI state.
    /// </summary>
    private void RunTool(Action action)
    {
        try
        {
            action();
        }
        catch (ObjectDisposedException)
        {
            // Cleared first so that a later release or capture loss does not send PointerUp to the
            // tool that is being cancelled.
            _toolPointerDown = false;
            try
            {
                _editor.Tools.Active.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Tool disposed its own resources; nothing more to cancel.
            }

            _editor.SetStatus(VelveVik.PhotoEditor.Localization.Strings.CanvasView_EditCancelled);
            _editor.InvalidateCanvas();
        }
    }

    /// <summary>
    /// The setter refreshes the cursor at once, so the hand appears without waiting for a pointer
    /// move.
    /// </summary>
    public bool SpaceHeld
    {
        get => _spaceHand;
        set
        {
            _spaceHand = value;
            UpdateCursor();
        }
    }

    /// <summary>
    /// Called from both ArrangeOverride and Render, so the viewport and DPI scaling stay current
    /// even if a document appears without a new layout pass. The initial fit waits until the size
    /// is non-empty, and the overlay invalidation is posted so it runs after the current pass
    /// instead of inside it.
    /// </summary>
    private void UpdateViewport(DocumentView view, Size size)
    {
        view.Viewport = size;
        // Falls back to a scaling of 1.0 while the control is not attached to a top level.
        view.RenderScaling = TopLevel.GetTopLevel(this)?.RenderScaling ?? 1.0;
        if (view.NeedsFit && size.Width > 0 && size.Height > 0)
        {
            view.FitInitial();
            Dispatcher.UIThread.Post(_editor.InvalidateOverlay);
        }
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        DocumentView? view = _editor.View;
        if (view != null)
        {
            UpdateViewport(view, finalSize);
        }

        return base.ArrangeOverride(finalSize);
    }

    /// <summary>
    /// Builds a tile of 2×2 squares, each size pixels wide, alternating white and light grey. For
    /// example, size 8 gives a 16×16 bitmap in which pixel (9,3) has 9/8+3/8 = 1, which is odd, so
    /// it is grey.
    /// </summary>
    private IBrush CheckerBrush(double zoom)
    {
        // Clamped to at least 2, so the tile is never smaller than 4×4.
        int size = Math.Max(2, _editor.Settings.CheckerSize);
        if (_checker == null || _checkerSize != size)
        {
            // The old bitmap is disposed before it is replaced, because the brush cache owns it.
            _checker?.Dispose();
            _checkerSize = size;
            _checker = new WriteableBitmap(new Avalonia.PixelSize(size * 2, size * 2), new Vector(96, 96),
                Avalonia.Platform.PixelFormat.Bgra8888, Avalonia.Platform.AlphaFormat.Premul);
            unsafe
            {
                using var l = _checker.Lock();
                uint* p = (uint*)l.Address;
                // RowBytes may include padding, so rows are indexed by the stride in 32-bit pixels
                // rather than by the tile width.
                int stride = l.RowBytes / 4;
                for (int y = 0; y < size * 2; y++)
                {
                    for (int x = 0; x < size * 2; x++)
                    {
                        p[y * stride + x] = ((x / size + y / size) % 2 == 0) ? 0xFFFF_FFFFu : 0xFFCC_CCCCu;
                    }
                }
            }
        }

        // Render uses this brush under the doc-to-screen transform, so dividing by zoom keeps the
        // squares a constant screen size: at size 8 and zoom 2 the tile is 8 document units, which
        // is 16 screen pixels.
        double tile = size * 2 / zoom;
        return new ImageBrush(_checker) { TileMode = TileMode.Tile, Stretch = Stretch.Fill, DestinationRect = new RelativeRect(0, 0, tile, tile, RelativeUnit.Absolute) };
    }

    /// <summary>
    /// Paint order decides what sits on top: document content first in document space, then
    /// screen-space overlays, then the active tool's overlay and any pending guide.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        context.FillRectangle(new SolidColorBrush(Color.FromRgb(40, 40, 40)), new Rect(Bounds.Size));
        DocumentView? view = _editor.View;
        if (view == null)
        {
            FormattedText hint = new(VelveVik.PhotoEditor.Localization.Strings.CanvasView_EmptyHint, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 14, Brushes.Gray);
            context.DrawText(hint, new Point((Bounds.Width - hint.Width) / 2, (Bounds.Height - hint.Height) / 2));
            return;
        }

        UpdateViewport(view, Bounds.Size);
        // Passes forceRecompose: true on every repaint, including repaints caused only by the ants
        // timer or by brush-outline pointer moves.
        view.Update(forceRecompose: true);
        VelveVik.PhotoEditor.Core.PhotoDocument doc = view.Document;
        Rect docRect = new(0, 0, doc.Width, doc.Height);

        using (context.PushTransform(view.DocToScreenMatrix))
        {
            // The rectangle is inflated by 3/zoom document units, so the translucent border stays
            // 3 screen pixels wide at any zoom.
            context.DrawRectangle(new SolidColorBrush(Color.FromArgb(90, 0, 0, 0)), null, docRect.Inflate(3 / view.Zoom));
            context.FillRectangle(CheckerBrush(view.Zoom), docRect);
            if (view.Display != null)
            {
                // Nearest-neighbour at zoom 2 and above keeps enlarged pixels crisp, low quality
                // is used from 1 to 2, and high quality below 1 when downscaling. For example,
                // zoom 1.5 picks LowQuality.
                BitmapInterpolationMode interp = view.Zoom >= 2.0 ? BitmapInterpolationMode.None
                    : view.Zoom >= 1.0 ? BitmapInterpolationMode.LowQuality : BitmapInterpolationMode.HighQuality;
                using (context.PushRenderOptions(new RenderOptions { BitmapInterpolationMode = interp }))
                {
                    context.DrawImage(view.Display, docRect, docRect);
                }
            }

            // The pixel grid only appears at 8× or more, where each document pixel spans at least
            // 8 screen pixels.
            if (_editor.Settings.ShowPixelGrid && view.Zoom >= 8.0)
            {
                DrawPixelGrid(context, view);
            }
        }

        OverlayContext overlay = new(context, view);
        DrawArtboards(overlay, doc);
        if (_editor.Settings.ShowGrid)
        {
            DrawGrid(context, view);
        }

        if (_editor.Settings.ShowSlices)
        {
            DrawSlices(overlay, doc);
        }

        if (_editor.Settings.ShowGuides)
        {
            DrawGuides(context, view, doc);
        }

        if (_editor.Settings.ShowSelectionEdges && doc.Selection != null && !doc.QuickMask)
        {
            DrawSelection(context, view, doc.Selection);
        }

        DrawFrames(overlay, doc);

        if (_editor.Settings.ShowNotes)
        {
            DrawNotes(overlay, doc);
        }

        if (_editor.Settings.ShowCount)
        {
            DrawCounts(context, view, doc);
        }

        DrawSamplers(overlay, doc);

        // The active path outline is drawn only when the active tool is not a path tool and the
        // active layer is not a shape layer.
        if (_editor.Tools.Active is not PathToolBase && doc.ActivePath != null
            && doc.ActiveLayer is not ShapeLayer)
        {
            using SKPath sp = doc.ActivePath.Path.ToSKPath();
            overlay.Path(sp, new Pen(new SolidColorBrush(PhotoEditorTheme.AccentBrush.Color, 0.8), 1));
        }

        // A shape layer's path is outlined faintly only while the move tool is active.
        if (_editor.Tools.Active is not PathToolBase && doc.ActiveLayer is ShapeLayer al
            && _editor.Tools.Active is MoveTool)
        {
            using SKPath ap = al.Path.ToSKPath();
            overlay.Path(ap, new Pen(new SolidColorBrush(PhotoEditorTheme.AccentBrush.Color, 0.5), 1));
        }

        // Tools draw their overlays last.
        _editor.Tools.Active.DrawOverlay(overlay);

        if (PendingGuide is Core.Guide pending)
        {
            DrawGuide(context, view, doc, pending, pending: true);
        }
    }

    /// <summary>
    /// Maps the viewport back to document space with the inverse matrix and clips it to the
    /// document, so only visible pixel boundaries are drawn. The pen is 1/zoom wide because this
    /// runs under the doc-to-screen transform. For example, a visible x range of 10.3 to 20.7 draws
    /// vertical lines at x = 10 through 21.
    /// </summary>
    private static void DrawPixelGrid(DrawingContext context, DocumentView view)
    {
        VelveVik.PhotoEditor.Core.PhotoDocument doc = view.Document;
        Matrix inv = view.DocToScreenMatrix.Invert();
        Rect visible = new Rect(view.Viewport).TransformToAABB(inv);
        Rect clip = visible.Intersect(new Rect(0, 0, doc.Width, doc.Height));
        Pen pen = new(new SolidColorBrush(Color.FromArgb(40, 128, 128, 128)), 1.0 / view.Zoom);
        for (int x = (int)Math.Floor(clip.Left); x <= (int)Math.Ceiling(clip.Right); x++)
        {
            context.DrawLine(pen, new Point(x, clip.Top), new Point(x, clip.Bottom));
        }

        for (int y = (int)Math.Floor(clip.Top); y <= (int)Math.Ceiling(clip.Bottom); y++)
        {
            context.DrawLine(pen, new Point(clip.Left, y), new Point(clip.Right, y));
        }
    }

    /// <summary>
    /// Maps each line's end points to screen space, so pens are one screen pixel wide. Every sub-th
    /// line is thick. If subdivisions would fall closer than 4 screen pixels, only the major
    /// spacing is stepped: with spacing 100 and 4 subdivisions, zoom 0.2 gives 25×0.2 = 5 and keeps
    /// the 25-unit steps, while zoom 0.1 gives 2.5 and falls back to 100.
    /// </summary>
    private void DrawGrid(DrawingContext context, DocumentView view)
    {
        VelveVik.PhotoEditor.Core.PhotoDocument doc = view.Document;
        float spacing = Math.Max(1, _editor.Settings.GridSpacing);
        int sub = Math.Max(1, _editor.Settings.GridSubdivisions);
        Pen thick = new(new SolidColorBrush(Color.FromArgb(150, 128, 128, 128)), 1);
        Pen thin = new(new SolidColorBrush(Color.FromArgb(60, 128, 128, 128)), 1);
        float stepping = spacing / sub;
        if (stepping * view.Zoom < 4)
        {
            stepping = spacing;
        }

        int i = 0;
        for (float x = 0; x <= doc.Width; x += stepping)
        {
            context.DrawLine(i % sub == 0 ? thick : thin, view.DocToScreen(new SKPoint(x, 0)), view.DocToScreen(new SKPoint(x, doc.Height)));
            i++;
        }

        i = 0;
        for (float y = 0; y <= doc.Height; y += stepping)
        {
            context.DrawLine(i % sub == 0 ? thick : thin, view.DocToScreen(new SKPoint(0, y)), view.DocToScreen(new SKPoint(doc.Width, y)));
            i++;
        }
    }

    private void DrawGuides(DrawingContext context, DocumentView view, VelveVik.PhotoEditor.Core.PhotoDocument doc)
    {
        foreach (Guide guide in doc.Guides)
        {
            DrawGuide(context, view, doc, guide, pending: false);
        }
    }

    /// <summary>
    /// The guide color setting is parsed with a cyan fallback, and a pending guide uses alpha 160
    /// instead of 255. The line extends ±100000 document units so it reaches far past the document
    /// edges.
    /// </summary>
    private void DrawGuide(DrawingContext context, DocumentView view, VelveVik.PhotoEditor.Core.PhotoDocument doc, Guide guide, bool pending)
    {
        SKColor c = EditorSettings.ParseColor(_editor.Settings.GuideColor, new SKColor(0, 200, 255));
        Pen pen = new(new SolidColorBrush(Color.FromArgb(pending ? (byte)160 : (byte)255, c.Red, c.Green, c.Blue)), 1);
        const float huge = 100000;
        if (guide.Horizontal)
        {
            context.DrawLine(pen, view.DocToScreen(new SKPoint(-huge, guide.Position)), view.DocToScreen(new SKPoint(huge, guide.Position)));
        }
        else
        {
            context.DrawLine(pen, view.DocToScreen(new SKPoint(guide.Position, -huge)), view.DocToScreen(new SKPoint(guide.Position, huge)));
        }
    }

    /// <summary>
    /// Traces only when the selection is a different surface instance, so edits to the same surface
    /// stay invisible until InvalidateOutline is called.
    /// </summary>
    private void DrawSelection(DrawingContext context, DocumentView view, VelveVik.PhotoEditor.Core.PixelSurface selection)
    {
        if (_outlineSource != selection)
        {
            _outlineSource = selection;
            System.Collections.Generic.List<(SkiaSharp.SKPoint A, SkiaSharp.SKPoint B)> segments = MaskOps.TraceOutline(selection, 400000);
            _outlineSegments = segments.Count;
            _outline = BuildOutline(segments);
        }

        if (_outline == null)
        {
            return;
        }

        double hair = 1.0 / view.Zoom;
        Pen black = new(Brushes.Black, hair);
        // A solid black line runs under a white line. The white line is dashed with the ants phase
        // as offset while the outline can animate, and is otherwise a solid line at half width.
        // Widths are 1/zoom because the geometry is stroked under the doc-to-screen transform.
        Pen white = _outlineSegments > MaxAnimatedSegments
            ? new Pen(Brushes.White, hair * 0.5)
            : new Pen(Brushes.White, hair, new DashStyle(new double[] { 4, 4 }, view.AntsPhase));
        using (context.PushTransform(view.DocToScreenMatrix))
        {
            context.DrawGeometry(null, black, _outline);
            context.DrawGeometry(null, white, _outline);
        }
    }

    /// <summary>
    /// Each artboard group's ArtboardBounds is dereferenced with !, so every IsArtboard group must
    /// carry bounds. The name sits 16 screen pixels above the top-left corner and uses the accent
    /// color when the artboard is the active layer.
    /// </summary>
    private static void DrawArtboards(OverlayContext overlay, VelveVik.PhotoEditor.Core.PhotoDocument doc)
    {
        foreach (GroupLayer artboard in doc.AllLayers.OfType<GroupLayer>().Where(g => g.IsArtboard))
        {
            SKRectI b = artboard.ArtboardBounds!.Value;
            overlay.Rect(SKRect.Create(b.Left, b.Top, b.Width, b.Height), new Pen(new SolidColorBrush(Color.FromArgb(120, 200, 200, 200))));
            Point o = overlay.ToScreen(new SKPoint(b.Left, b.Top));
            FormattedText tx = new(artboard.Name, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11,
                artboard == doc.ActiveLayer ? PhotoEditorTheme.AccentTextBrush : Brushes.LightGray);
            overlay.Drawing.DrawText(tx, new Point(o.X, o.Y - 16));
        }
    }

    /// <summary>
    /// Only effectively visible frames are drawn. An empty frame gets a grey outline with a
    /// diagonal cross; a filled frame gets an accent outline only when it is the active layer.
    /// </summary>
    private static void DrawFrames(OverlayContext overlay, VelveVik.PhotoEditor.Core.PhotoDocument doc)
    {
        foreach (FrameLayer frame in doc.AllLayers.OfType<FrameLayer>().Where(f => f.IsEffectivelyVisible))
        {
            bool active = frame == doc.ActiveLayer;
            if (frame.Content == null)
            {
                Pen placeholderPen = new(new SolidColorBrush(Color.FromArgb(160, 160, 160, 160)));
                if (frame.Ellipse)
                {
                    overlay.Ellipse(frame.Frame, placeholderPen);
                }
                else
                {
                    overlay.Rect(frame.Frame, placeholderPen);
                }

                overlay.Line(new SKPoint(frame.Frame.Left, frame.Frame.Top), new SKPoint(frame.Frame.Right, frame.Frame.Bottom), placeholderPen);
                overlay.Line(new SKPoint(frame.Frame.Right, frame.Frame.Top), new SKPoint(frame.Frame.Left, frame.Frame.Bottom), placeholderPen);
            }
            else if (active)
            {
                if (frame.Ellipse)
                {
                    overlay.Ellipse(frame.Frame, OverlayContext.AccentPen);
                }
                else
                {
                    overlay.Rect(frame.Frame, OverlayContext.AccentPen);
                }
            }
        }
    }

    /// <summary>
    /// Slices are numbered from 1 in list order with at least two digits: the third is "03", the
    /// tenth "10" and the hundredth "100".
    /// </summary>
    private static void DrawSlices(OverlayContext overlay, VelveVik.PhotoEditor.Core.PhotoDocument doc)
    {
        int n = 1;
        foreach (SliceItem s in doc.Slices)
        {
            SKRectI b = s.Bounds;
            overlay.Rect(SKRect.Create(b.Left, b.Top, b.Width, b.Height), OverlayContext.AccentPen);
            overlay.Text(new SKPoint(b.Left, b.Top), $"{n++:00}", 2, 2, OverlayContext.AccentBrush);
        }
    }

    /// <summary>
    /// Draws a 16×18 screen-pixel note icon with two text lines at the note position. Below 25%
    /// zoom only the icon shows. Otherwise up to 40 characters of text follow, with an ellipsis and
    /// newlines flattened to spaces, so a 50-character note shows its first 40 plus "…".
    /// </summary>
    private static void DrawNotes(OverlayContext overlay, VelveVik.PhotoEditor.Core.PhotoDocument doc)
    {
        foreach (NoteItem note in doc.Notes)
        {
            Point p = overlay.ToScreen(note.Position);
            Rect box = new(p.X, p.Y, 16, 18);
            overlay.Drawing.DrawRectangle(new SolidColorBrush(Color.FromRgb(note.Color.Red, note.Color.Green, note.Color.Blue)), new Pen(Brushes.Black), box);
            overlay.Drawing.DrawLine(new Pen(Brushes.Black), new Point(p.X + 3, p.Y + 6), new Point(p.X + 13, p.Y + 6));
            overlay.Drawing.DrawLine(new Pen(Brushes.Black), new Point(p.X + 3, p.Y + 10), new Point(p.X + 11, p.Y + 10));
            if (!string.IsNullOrEmpty(note.Text) && overlay.Zoom >= 0.25)
            {
                string preview = note.Text.Length > 40 ? note.Text[..40] + "…" : note.Text;
                overlay.Text(note.Position, preview.Replace('\n', ' '), 20, 0);
            }
        }
    }

    /// <summary>
    /// Numbers markers within each group in list order and skips hidden groups, so numbering
    /// restarts per group: counts in groups 0, 1, 0 are labelled 1, 1, 2. The group index is
    /// clamped only for the lookup; perGroup is keyed by the raw index.
    /// </summary>
    private static void DrawCounts(DrawingContext context, DocumentView view, VelveVik.PhotoEditor.Core.PhotoDocument doc)
    {
        Dictionary<int, int> perGroup = new();
        foreach (CountItem count in doc.Counts)
        {
            CountGroup group = doc.CountGroups[Math.Clamp(count.Group, 0, doc.CountGroups.Count - 1)];
            if (!group.Visible)
            {
                continue;
            }

            perGroup[count.Group] = perGroup.GetValueOrDefault(count.Group) + 1;
            Point p = view.DocToScreen(count.Position);
            IBrush fill = new SolidColorBrush(Color.FromRgb(group.Color.Red, group.Color.Green, group.Color.Blue));
            // MarkerSize is used as the ellipse radius in screen pixels, and the label is placed 2
            // pixels beyond it, centred vertically.
            context.DrawEllipse(fill, new Pen(Brushes.White), p, group.MarkerSize, group.MarkerSize);
            // Per-group running number.
            FormattedText num = new(perGroup[count.Group].ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI", weight: FontWeight.Bold), group.LabelSize, fill);
            context.DrawText(num, new Point(p.X + group.MarkerSize + 2, p.Y - num.Height / 2));
        }
    }

    /// <summary>
    /// Samplers are numbered from 1 in list order. A 3-pixel black ring under a white ring keeps
    /// the marker visible on any color, with a 20-pixel crosshair and the number below right.
    /// </summary>
    private static void DrawSamplers(OverlayContext overlay, VelveVik.PhotoEditor.Core.PhotoDocument doc)
    {
        int n = 1;
        foreach (ColorSamplerPoint s in doc.Samplers)
        {
            Point p = overlay.ToScreen(s.Position);
            Pen pen = new(Brushes.White);
            overlay.Drawing.DrawEllipse(null, new Pen(Brushes.Black, 3), p, 6, 6);
            overlay.Drawing.DrawEllipse(null, pen, p, 6, 6);
            overlay.Drawing.DrawLine(pen, new Point(p.X - 10, p.Y), new Point(p.X + 10, p.Y));
            overlay.Drawing.DrawLine(pen, new Point(p.X, p.Y - 10), new Point(p.X, p.Y + 10));
            FormattedText t = new((n++).ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, Brushes.White);
            overlay.Drawing.DrawText(t, new Point(p.X + 8, p.Y + 4));
        }
    }

    /// <summary>
    /// Each segment becomes its own open, stroked figure; no segments are joined, so the geometry
    /// has one figure per traced segment.
    /// </summary>
    private static StreamGeometry BuildOutline(System.Collections.Generic.List<(SkiaSharp.SKPoint A, SkiaSharp.SKPoint B)> segments)
    {
        StreamGeometry geo = new();
        using (StreamGeometryContext gc = geo.Open())
        {
            foreach ((SkiaSharp.SKPoint a, SkiaSharp.SKPoint b) in segments)
            {
                gc.BeginFigure(new Point(a.X, a.Y), false);
                gc.LineTo(new Point(b.X, b.Y), true);
                gc.EndFigure(false);
            }

            return geo;
        }
    }

    /// <summary>
    /// Makes the next DrawSelection retrace even if the selection is still the same surface
    /// instance.
    /// </summary>
    public void InvalidateOutline() => _outlineSource = null;

    // ---- Pointer ----
    private ToolInput CreateInput(PointerEventArgs e, bool pressed, int clickCount = 1)
    {
        DocumentView view = _editor.View!;
        PointerPoint point = e.GetCurrentPoint(this);
        Point screen = point.Position;
        SKPoint doc = view.ScreenToDoc(screen);
        doc = _editor.Snap(doc);
        _lastDocPoint = doc;
        // Stylus pressure; other pointer types use constant full pressure.
        float pressure = point.Pointer.Type == PointerType.Pen
            ? Math.Clamp(point.Properties.Pressure, 0.01f, 1f)
            : 1.0f;
        return new ToolInput
        {
            Doc = doc,
            Screen = screen,
            Pressure = pressure,
            LeftButton = point.Properties.IsLeftButtonPressed || (!pressed && point.Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonReleased),
            RightButton = point.Properties.IsRightButtonPressed,
            IsPressed = pressed,
            Modifiers = e.KeyModifiers,
            ClickCount = clickCount,
        };
    }

    /// <summary>
    /// Order matters: a middle-button or space+left press starts a pan, a right-button press opens
    /// the context menu without reaching the tool, and only other presses capture the pointer, mark
    /// the tool down and forward the click count.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        Focus();
        if (_editor.View == null)
        {
            return;
        }

        PointerPoint point = e.GetCurrentPoint(this);
        if (point.Properties.IsMiddleButtonPressed || (SpaceHeld && point.Properties.IsLeftButtonPressed))
        {
            // Capturing keeps move and release events coming during a pan even when the pointer
            // leaves the control.
            _panLast = point.Position;
            e.Pointer.Capture(this);
            Cursor = new Cursor(StandardCursorType.SizeAll);
            return;
        }

        if (point.Properties.IsRightButtonPressed)
        {
            _editor.ShowCanvasContextMenu(this, point.Position);
            return;
        }

        e.Pointer.Capture(this);
        _toolPointerDown = true;
        ToolInput input = CreateInput(e, true, e.ClickCount);
        RunTool(() => _editor.Tools.Active.PointerDown(input));
        _editor.UpdateStatusForPointer(input.Doc);
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_editor.View == null)
        {
            return;
        }

        // During a pan, the screen delta since the last move is added to View.Pan and the tool
        // gets nothing.
        if (_panLast is Point last)
        {
            var pos = e.GetPosition(this);
            _editor.View.Pan += pos - last;
            _panLast = pos;
            _editor.InvalidateOverlay();
            return;
        }

        // Built before the pending-guide check, so the last document point keeps following the
        // pointer while a guide is placed, even though the tool is not called.
        ToolInput input = CreateInput(e, _toolPointerDown);
        if (PendingGuide != null)
        {
            return;
        }

        RunTool(() => _editor.Tools.Active.PointerMove(input));
        _editor.UpdateStatusForPointer(input.Doc);
        UpdateCursor();
        // Repaints on every move for tools with a brush outline, so the outline can follow the
        // pointer.
        if (_editor.Tools.Active.BrushOutlineSize > 0)
        {
            InvalidateVisual();
        }
    }

    /// <summary>
    /// A pan release ends the pan only. A tool release is forwarded only if this control saw the
    /// matching press.
    /// </summary>
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_panLast != null)
        {
            e.Pointer.Capture(null);
            _panLast = null;
            UpdateCursor();
            return;
        }

        bool toolWasDown = _toolPointerDown;
        _toolPointerDown = false;
        // The flag is cleared before capture is released, so if releasing capture raises a
        // capture-lost event, that handler finds it false and sends no second PointerUp.
        e.Pointer.Capture(null);
        if (_editor.View == null || !toolWasDown)
        {
            return;
        }

        ToolInput input = CreateInput(e, false);
        RunTool(() => _editor.Tools.Active.PointerUp(input));
        _editor.RefreshInfo();
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        if (_panLast != null)
        {
            _panLast = null;
            UpdateCursor();
        }

        // A capture lost mid-gesture still ends the tool gesture, with a PointerUp at the last
        // known document point that carries no buttons, modifiers or pressure.
        if (!_toolPointerDown || _editor.View == null)
        {
            return;
        }

        _toolPointerDown = false;
        ToolInput input = new()
        {
            Doc = _lastDocPoint,
            Screen = _editor.View.DocToScreen(_lastDocPoint),
            IsPressed = false,
        };
        RunTool(() => _editor.Tools.Active.PointerUp(input));
        _editor.RefreshInfo();
    }

    /// <summary>
    /// Ctrl or Alt zooms around the pointer by 1.2 per unit of delta, so +1 multiplies zoom by 1.2
    /// and −2 divides it by 1.44. Shift turns vertical wheel motion into horizontal panning, and
    /// otherwise both axes pan 60 pixels per unit.
    /// </summary>
    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        DocumentView? view = _editor.View;
        if (view == null)
        {
            return;
        }

        Point pos = e.GetPosition(this);
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Alt))
        {
            view.ZoomAt(view.Zoom * Math.Pow(1.2, e.Delta.Y), pos);
        }
        else if (e.KeyModifiers.HasFlag(KeyModifiers.Shift))
        {
            view.Pan += new Vector(e.Delta.Y * 60, 0);
        }
        else
        {
            view.Pan += new Vector(e.Delta.X * 60, e.Delta.Y * 60);
        }

        // Marked handled so that routed handlers further up do not act on the same wheel event.
        e.Handled = true;
        _editor.InvalidateOverlay();
        _editor.RefreshStatus();
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        InvalidateVisual();
    }

    /// <summary>
    /// The held space key wins and shows a hand. Next, the system cursor is hidden when the brush
    /// outline size times zoom is at least 3: size 2 at zoom 1 gives 2 and keeps the tool cursor,
    /// while at zoom 2 it gives 4 and hides it. Otherwise the tool's cursor kind is mapped, with
    /// unmapped kinds falling back to Cross.
    /// </summary>
    public void UpdateCursor()
    {
        if (SpaceHeld)
        {
            Cursor = new Cursor(StandardCursorType.Hand);
            return;
        }

        ToolBase tool = _editor.Tools.Active;
        if (tool.BrushOutlineSize > 0 && _editor.View != null && tool.BrushOutlineSize * _editor.View.Zoom >= 3)
        {
            Cursor = new Cursor(StandardCursorType.None);
            return;
        }

        StandardCursorType type = tool.Cursor switch
        {
            ToolCursor.Arrow => StandardCursorType.Arrow,
            ToolCursor.Move or ToolCursor.SizeAll => StandardCursorType.SizeAll,
            ToolCursor.Hand => StandardCursorType.Hand,
            ToolCursor.Grab => StandardCursorType.DragMove,
            ToolCursor.Text => StandardCursorType.Ibeam,
            ToolCursor.NotAllowed => StandardCursorType.No,
            ToolCursor.Eyedropper or ToolCursor.Pen or ToolCursor.Bucket => StandardCursorType.Cross,
            ToolCursor.ZoomIn or ToolCursor.ZoomOut => StandardCursorType.Cross,
            ToolCursor.Rotate => StandardCursorType.Hand,
            _ => StandardCursorType.Cross,
        };
        Cursor = new Cursor(type);
    }
}
