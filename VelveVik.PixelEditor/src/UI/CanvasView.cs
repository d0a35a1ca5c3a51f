/*
 * Draws the editor's sprite workspace and turns pointer and wheel input into panning, zooming,
 * guide dragging and calls on the active tool. Render paints in a fixed back-to-front order:
 * pasteboard, checker and bitmap (stamped 3×3 when tiling), grids, tiling edges, symmetry axes,
 * guides, slices, selection, tool overlay, then the brush outline. Press, move, release and
 * capture-lost share three exclusive drag states: _panLast for panning, _guideDrag for a guide,
 * _toolDown for a tool stroke. A press picks one of them, and later events are routed by whichever
 * is set, checked in that same order. The selection outline, checker brush and brush-tip outline
 * are cached and rebuilt only when their inputs change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using VelveVik.PhotoEditor.UI.Theme;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.Tools;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace VelveVik.PixelEditor.UI;

/// <summary>
/// The pixel workspace: pasteboard, checker, grids, the bitmap, the ant-marched selection outline and the active tool's overlay.
/// </summary>
public sealed class CanvasView : Control
{
    /// <summary>
    /// Static, so every canvas shares one brush for the area outside the document.
    /// </summary>
    private static readonly IBrush Pasteboard = new SolidColorBrush(Color.FromRgb(40, 40, 40));
    private readonly PixelEditorWindow _editor;
    private readonly DispatcherTimer _antsTimer;

    /// <summary>
    /// Reference to the mask the cached _outline was built from; a rebuild happens only when
    /// Sprite.Selection is a different instance, not when its content differs.
    /// </summary>
    private SelectionMask _outlineSource;
    private StreamGeometry _outline;
    private IBrush _checker;
    /// <summary>
    /// Cache key for _checker: both colour strings, cell size and zoom; a change in any one
    /// rebuilds the brush.
    /// </summary>
    private (string, string, int, double) _checkerKey;

    /// <summary>
    /// Non-null only while a pan drag is in progress; holds the last screen position so each move
    /// pans by the delta since then.
    /// </summary>
    private Point? _panLast;
    private Guide _guideDrag;
    /// <summary>
    /// True while a guide-resize cursor is shown, so the normal cursor is restored once the pointer
    /// leaves the guide.
    /// </summary>
    private bool _guideCursor;
    private bool _spaceHeld;
    private bool _toolDown;
    /// <summary>
    /// Which button started the current stroke; release only ends the stroke for that same button.
    /// </summary>
    private bool _toolRight;
    private bool _hovering;
    private SKPointI _hoverPixel;
    /// <summary>
    /// Last tip array seen by DrawBrushPreview, compared by reference and then by content to decide
    /// whether _tipOutline must be rebuilt.
    /// </summary>
    private SKPointI[] _tipSource;
    private StreamGeometry _tipOutline;

    public CanvasView(PixelEditorWindow editor)
    {
        _editor = editor;
        Focusable = true;
        ClipToBounds = true;

        // The phase cycles 0–7 every 160 ms, matching the 4-on/4-off dash of length 8, so phase 8
        // would look the same as phase 0. A tick only repaints while a selection exists.
        _antsTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(160) };
        _antsTimer.Tick += (_, _) =>
        {
            SpriteView view = _editor.View;
            if (view?.Sprite.Selection == null) return;
            view.AntsPhase = (view.AntsPhase + 1) % 8;
            InvalidateVisual();
        };
        _antsTimer.Start();
    }

    /// <summary>
    /// The timer runs from construction until this is called.
    /// </summary>
    public void StopTimers() => _antsTimer.Stop();

    public bool IsToolPointerDown => _toolDown;
    public SKPointI HoverPixel => _hoverPixel;

    /// <summary>Set while Space is held; Space-drag pans the view.</summary>
    public bool SpaceHeld
    {
        get => _spaceHeld;
        set
        {
            _spaceHeld = value;
            UpdateCursor();
        }
    }

    /// <summary>
    /// Hand while Space is held or a pan is active, otherwise the active tool's own cursor.
    /// </summary>
    public void UpdateCursor()
        => Cursor = new Cursor(_spaceHeld || _panLast != null ? StandardCursorType.Hand : _editor.Tools.Active.Cursor);

    /// <summary>
    /// Called from both ArrangeOverride and Render. Fit runs only once the size is non-zero and the
    /// view asks for it; the status refresh is posted to run later on the UI thread.
    /// </summary>
    private void UpdateViewport(SpriteView view, Size size)
    {
        view.Viewport = size;
        // First layout after Open() needs the canvas centred; doing it here rather than at construction dodges the
        // unarranged-size-0 race.
        if (view.NeedsFit && size.Width > 0 && size.Height > 0)
        {
            view.Fit();
            Dispatcher.UIThread.Post(_editor.RefreshStatus);
        }
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Set the viewport at arrange time as well; Render isn't guaranteed to run before a Fit that reads it.
        SpriteView view = _editor.View;
        if (view != null) UpdateViewport(view, finalSize);
        return base.ArrangeOverride(finalSize);
    }

    public override void Render(DrawingContext context)
    {
        context.FillRectangle(Pasteboard, new Rect(Bounds.Size));

        SpriteView view = _editor.View;
        if (view == null) return;

        EditorSettings settings = _editor.Settings;
        UpdateViewport(view, Bounds.Size);
        view.Update(settings);
        Sprite sprite = view.Sprite;
        Rect docRect = new(0, 0, sprite.Width, sprite.Height);

        // Tiled preview.
        bool tileH = settings.Tiled is TiledMode.Horizontal or TiledMode.Both;
        bool tileV = settings.Tiled is TiledMode.Vertical or TiledMode.Both;

        using (context.PushTransform(view.Matrix))
        {
            (string, string, int, double) checkerKey = (settings.CheckerColor1, settings.CheckerColor2, settings.CheckerSize, view.Zoom);
            // Cell size is divided by zoom because the checker is drawn under view.Matrix. For
            // example, CheckerSize 8 at zoom 4 gives 2 document units, which come out as 8 screen
            // pixels.
            if (_checker == null || checkerKey != _checkerKey)
            {
                _checker = Ui.Checker(EditorSettings.ParseColor(settings.CheckerColor1, 0xFF8C8C8C), EditorSettings.ParseColor(settings.CheckerColor2, 0xFFA6A6A6),
                    settings.CheckerSize / view.Zoom);
                _checkerKey = checkerKey;
            }
            // With Both tiling and a 16×16 sprite, scope is (-16,-16,48,48), covering the centre
            // copy and its eight neighbours; without tiling it is just the document.
            Rect scope = new(tileH ? -sprite.Width : 0, tileV ? -sprite.Height : 0, sprite.Width * (tileH ? 3 : 1), sprite.Height * (tileV ? 3 : 1));

            // Drop-shadow under the canvas.
            context.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x6E, 0, 0, 0)), null, scope.Inflate(2 / view.Zoom));
            context.FillRectangle(_checker, scope);

            if (view.Display != null)
            {
                // Nearest-neighbour at zoom 1 or more keeps each pixel a sharp square; zoomed out,
                // medium-quality filtering is used instead.
                BitmapInterpolationMode interpolation = view.Zoom >= 1 ? BitmapInterpolationMode.None : BitmapInterpolationMode.MediumQuality;
                using DrawingContext.PushedState quality = context.PushRenderOptions(new RenderOptions { BitmapInterpolationMode = interpolation, EdgeMode = EdgeMode.Aliased });
                // A tiled axis draws offsets -1, 0 and 1; an untiled axis draws only offset 0.
                for (int y = tileV ? -1 : 0; y <= (tileV ? 1 : 0); y++)
                    for (int x = tileH ? -1 : 0; x <= (tileH ? 1 : 0); x++)
                        context.DrawImage(view.Display, docRect, docRect.Translate(new Vector(x * sprite.Width, y * sprite.Height)));
            }
        }

        // Grids, guides and axes below are drawn in screen space, outside the view transform, so
        // their lines stay 1 pixel wide.
        Rect clip = new(Bounds.Size);

        // Pixel grid.
        if (settings.ShowPixelGrid && view.Zoom >= settings.PixelGridZoom)
            DrawGrid(context, view, 1, 1, new Pen(new SolidColorBrush(Color.FromArgb(46, 0, 0, 0)), 1), clip);

        // Grid.
        if (settings.ShowGrid && settings.GridWidth * view.Zoom >= 4 && settings.GridHeight * view.Zoom >= 4)
            DrawGrid(context, view, settings.GridWidth, settings.GridHeight, new Pen(new SolidColorBrush(Argb.ToAvalonia(EditorSettings.ParseColor(settings.GridColor, 0xFF00A0FF)), 0.55), 1), clip);

        // Tileset grid.
        if (sprite.ActiveLayer is PixelLayer pixelLayer && pixelLayer.Tileset is { } tileset
            && tileset.TileWidth * view.Zoom >= 4 && tileset.TileHeight * view.Zoom >= 4)
            DrawGrid(context, view, tileset.TileWidth, tileset.TileHeight,
                new Pen(new SolidColorBrush(Color.FromRgb(255, 159, 28), 0.85), 1, new DashStyle(new[] { 4.0, 2.0 }, 0)), clip);

        // White connector edges around the stamped document rectangles during tiled preview.
        if (tileH || tileV)
        {
            // Corners are rounded and shifted by 0.5 so the 1-pixel stroke lands on pixel centres
            // and stays crisp.
            Point origin = view.ToScreen(0, 0), far = view.ToScreen(sprite.Width, sprite.Height);
            context.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(160, 255, 255, 255)), 1),
                new Rect(Math.Round(origin.X) - 0.5, Math.Round(origin.Y) - 0.5, Math.Round(far.X - origin.X) + 1, Math.Round(far.Y - origin.Y) + 1));
        }

        DrawSymmetry(context, view, settings);
        DrawGuides(context, view);
        // Rulers are resynced on every repaint so they follow pan and zoom.
        _editor.SyncRulers();

        OverlayContext overlay = new(context, view);
        if (settings.ShowSlices)
            foreach (Slice slice in sprite.Slices) overlay.Slice(slice, false);
        // Draw order here is the stacking order: selection above slices, the tool overlay above
        // both.
        if (sprite.Selection != null) DrawSelection(context, view, sprite.Selection);
        _editor.Tools.Active.DrawOverlay(overlay);

        // Brush outline under the cursor.
        if (_hovering && !_spaceHeld && _panLast == null && settings.ShowBrushPreview &&
            _editor.Tools.Active.PreviewTip is { } tip)
            DrawBrushPreview(context, view, tip, settings);
    }

    /// <summary>
    /// Converts the visible corners to document space and snaps the first line down to a cell
    /// multiple, clamped to the sprite. For example, left 13.7 with cellW 8 gives floor(1.71)·8 =
    /// 8. Each line only spans the visible part of the document.
    /// </summary>
    private static void DrawGrid(DrawingContext context, SpriteView view, int cellW, int cellH, Pen pen, Rect clip)
    {
        Sprite sprite = view.Sprite;
        (double left, double top) = view.ToDocument(clip.TopLeft);
        (double right, double bottom) = view.ToDocument(clip.BottomRight);
        int startX = Math.Max(0, (int)Math.Floor(left / cellW) * cellW);
        int endX = Math.Min(sprite.Width, (int)Math.Ceiling(right));
        int startY = Math.Max(0, (int)Math.Floor(top / cellH) * cellH);
        int endY = Math.Min(sprite.Height, (int)Math.Ceiling(bottom));
        double yTop = view.ToScreen(0, Math.Max(0, top)).Y, yBottom = view.ToScreen(0, Math.Min(sprite.Height, bottom)).Y;
        double xLeft = view.ToScreen(Math.Max(0, left), 0).X, xRight = view.ToScreen(Math.Min(sprite.Width, right), 0).X;
        for (int x = startX; x <= endX; x += cellW)
        {
            double screenX = Math.Round(view.ToScreen(x, 0).X) + 0.5;
            context.DrawLine(pen, new Point(screenX, yTop), new Point(screenX, yBottom));
        }
        for (int y = startY; y <= endY; y += cellH)
        {
            double screenY = Math.Round(view.ToScreen(0, y).Y) + 0.5;
            context.DrawLine(pen, new Point(xLeft, screenY), new Point(xRight, screenY));
        }
    }

    /// <summary>
    /// Each guide's Position is passed as both coordinates; only the axis matching its orientation
    /// is read, and the line spans the whole control.
    /// </summary>
    private void DrawGuides(DrawingContext context, SpriteView view)
    {
        if (view.Guides.Count == 0) return;
        Pen pen = new(Ruler.GuideBrush, 1);
        foreach (Guide guide in view.Guides)
        {
            Point position = view.ToScreen(guide.Position, guide.Position);
            if (guide.Vertical)
                context.DrawLine(pen, new Point(Math.Round(position.X) + 0.5, 0), new Point(Math.Round(position.X) + 0.5, Bounds.Height));
            else
                context.DrawLine(pen, new Point(0, Math.Round(position.Y) + 0.5), new Point(Bounds.Width, Math.Round(position.Y) + 0.5));
        }
    }

    /// <summary>A guide within 3px of the cursor, or null.</summary>
    private Guide GuideAt(Point position)
    {
        SpriteView view = _editor.View;
        // Hidden rulers make every guide ungrabbable; otherwise the first guide in list order
        // within 3 screen pixels wins.
        if (view == null || !_editor.Settings.ShowRulers) return null;
        foreach (Guide guide in view.Guides)
        {
            Point screen = view.ToScreen(guide.Position, guide.Position);
            if (guide.Vertical ? Math.Abs(screen.X - position.X) <= 3 : Math.Abs(screen.Y - position.Y) <= 3) return guide;
        }
        return null;
    }

    private void DrawSymmetry(DrawingContext context, SpriteView view, EditorSettings settings)
    {
        if (settings.Symmetry == SymmetryMode.None) return;
        Pen pen = new(new SolidColorBrush(PhotoEditorTheme.AccentBorderBrush.Color, 0.9), 1, new DashStyle(new[] { 6.0, 3.0 }, 0));
        if (settings.Symmetry is SymmetryMode.Horizontal or SymmetryMode.Both)
        {
            // AxisX2 is halved, so an odd value lands on a pixel centre: 31 puts the axis at 15.5,
            // the middle of pixel 15, which the mirror formula in DrawBrushPreview maps onto
            // itself.
            double screenX = Math.Round(view.ToScreen(view.AxisX2 / 2.0, 0).X) + 0.5;
            context.DrawLine(pen, new Point(screenX, 0), new Point(screenX, Bounds.Height));
        }
        if (settings.Symmetry is SymmetryMode.Vertical or SymmetryMode.Both)
        {
            double screenY = Math.Round(view.ToScreen(0, view.AxisY2 / 2.0).Y) + 0.5;
            context.DrawLine(pen, new Point(0, screenY), new Point(Bounds.Width, screenY));
        }
    }

    private void DrawSelection(DrawingContext context, SpriteView view, SelectionMask selection)
    {
        // Each outline segment becomes its own open figure, so the geometry is a set of
        // unconnected edges, not closed shapes.
        if (!ReferenceEquals(_outlineSource, selection))
        {
            _outlineSource = selection;
            StreamGeometry geometry = new();
            using (StreamGeometryContext sc = geometry.Open())
                foreach ((int ax, int ay, int bx, int by) in selection.Outline())
                {
                    sc.BeginFigure(new Point(ax, ay), false);
                    sc.LineTo(new Point(bx, by));
                    sc.EndFigure(false);
                }
            _outline = geometry;
        }
        if (_outline == null) return;

        // A width of 1/zoom under the view transform gives a 1-screen-pixel line. The solid black
        // pass sits under a white dash offset by AntsPhase, which makes the ants march.
        double hairline = 1.0 / view.Zoom;
        using (context.PushTransform(view.Matrix))
        {
            context.DrawGeometry(null, new Pen(Brushes.Black, hairline), _outline);
            context.DrawGeometry(null, new Pen(Brushes.White, hairline, new DashStyle(new[] { 4.0, 4.0 }, view.AntsPhase)), _outline);
        }
    }

    private void DrawBrushPreview(DrawingContext context, SpriteView view, SKPointI[] tip, EditorSettings settings)
    {
        // Outline = boundary edges only. Rebuilt when the tip changes.
        if (!ReferenceEquals(tip, _tipSource))
        {
            if (_tipSource == null || !_tipSource.AsSpan().SequenceEqual(tip))
            {
                // The set enables neighbour lookups; an edge is emitted only where the neighbour
                // on that side is missing. A single-pixel tip gives 4 edges; two side-by-side
                // pixels give 6.
                HashSet<SKPointI> set = new();
                foreach (SKPointI point in tip) set.Add(point);
                StreamGeometry geometry = new();
                using (StreamGeometryContext sc = geometry.Open())
                    foreach (SKPointI point in tip)
                    {
                        void Edge(int x0, int y0, int x1, int y1) { sc.BeginFigure(new Point(x0, y0), false); sc.LineTo(new Point(x1, y1)); sc.EndFigure(false); }
                        if (!set.Contains(new SKPointI(point.X, point.Y - 1))) Edge(point.X, point.Y, point.X + 1, point.Y);
                        if (!set.Contains(new SKPointI(point.X, point.Y + 1))) Edge(point.X, point.Y + 1, point.X + 1, point.Y + 1);
                        if (!set.Contains(new SKPointI(point.X - 1, point.Y))) Edge(point.X, point.Y, point.X, point.Y + 1);
                        if (!set.Contains(new SKPointI(point.X + 1, point.Y))) Edge(point.X + 1, point.Y, point.X + 1, point.Y + 1);
                    }
                _tipOutline = geometry;
            }
        }
        // Stored even when contents matched, so the next frame hits the cheaper reference check.
        _tipSource = tip;
        if (_tipOutline == null) return;

        double hairline = 1.0 / view.Zoom;
        Pen dark = new(new SolidColorBrush(Colors.Black, 0.8), hairline), light = new(new SolidColorBrush(Colors.White, 0.9), hairline, new DashStyle(new[] { 2.0, 2.0 }, 0));

        // Tip points are offsets, so the outline is translated to the target pixel before the view
        // matrix is applied.
        void At(int x, int y)
        {
            using (context.PushTransform(Matrix.CreateTranslation(x, y) * view.Matrix))
            {
                context.DrawGeometry(null, dark, _tipOutline);
                context.DrawGeometry(null, light, _tipOutline);
            }
        }
        At(_hoverPixel.X, _hoverPixel.Y);
        // Faint mirrors while a paint tool runs under symmetry.
        if (_editor.Tools.Active is not PaintToolBase || settings.Symmetry == SymmetryMode.None) return;
        // With AxisX2 32, hover x 0 mirrors to 31 and x 10 to 21.
        int mirrorX = view.AxisX2 - 1 - _hoverPixel.X, mirrorY = view.AxisY2 - 1 - _hoverPixel.Y;
        if (settings.Symmetry is SymmetryMode.Horizontal or SymmetryMode.Both) At(mirrorX, _hoverPixel.Y);
        if (settings.Symmetry is SymmetryMode.Vertical or SymmetryMode.Both) At(_hoverPixel.X, mirrorY);
        if (settings.Symmetry == SymmetryMode.Both) At(mirrorX, mirrorY);
    }

    private ToolPointer MakePointer(Point position, bool right, KeyModifiers modifiers)
    {
        (double documentX, double documentY) = _editor.View.ToDocument(position);
        // Flooring keeps negative positions correct: -0.3 maps to pixel -1, not 0. The fractional
        // coordinates are passed along as well.
        return new ToolPointer((int)Math.Floor(documentX), (int)Math.Floor(documentY), documentX, documentY, right, modifiers);
    }

    // ===================== Pointer input =====================
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Any press on the canvas takes keyboard focus.
        Focus();
        if (_editor.View == null || _editor.IsBusy) return;
        PointerPoint point = e.GetCurrentPoint(this);

        // Space-hold or middle button pans the view.
        if (point.Properties.IsMiddleButtonPressed || (_spaceHeld && point.Properties.IsLeftButtonPressed))
        {
            _panLast = point.Position;
            e.Pointer.Capture(this);
            UpdateCursor();
            return;
        }

        // Ignored while a stroke is already down, such as a second button pressed mid-drag, or
        // when neither left nor right is pressed.
        if (_toolDown || (!point.Properties.IsLeftButtonPressed && !point.Properties.IsRightButtonPressed)) return;

        // A guide line's hit-zone wins over the Move tool (unmodified press), so drags pull the guide, not the content.
        if (point.Properties.IsLeftButtonPressed && e.KeyModifiers == KeyModifiers.None && _editor.Tools.Active is MoveTool && _editor.Floating == null &&
            GuideAt(point.Position) is { } guide)
        {
            _guideDrag = guide;
            e.Pointer.Capture(this);
            return;
        }

        bool right = point.Properties.IsRightButtonPressed;
        ToolPointer tp = MakePointer(point.Position, right, e.KeyModifiers);
        e.Pointer.Capture(this);

        // A consumed double click never sets _toolDown, so its release goes through the no-stroke
        // branch, which just releases capture.
        if (e.ClickCount == 2 && _editor.Tools.Active.DoubleClick(tp)) return;

        _toolDown = true;
        _toolRight = right;
        _editor.Tools.Active.Down(tp);
        InvalidateVisual();
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        SpriteView view = _editor.View;
        if (view == null) return;
        Point position = e.GetPosition(this);

        // Panning.
        if (_panLast is { } from)
        {
            view.PanBy(position.X - from.X, position.Y - from.Y);
            _panLast = position;
            InvalidateVisual();
            return;
        }

        // Dragging a guide line.
        if (_guideDrag != null)
        {
            (double docX, double docY) = view.ToDocument(position);
            // Rounded to the nearest whole document unit along the guide's own axis.
            _guideDrag.Position = (int)Math.Round(_guideDrag.Vertical ? docX : docY);
            _editor.SetStatus(string.Format(Strings.Ruler_GuideAt, _guideDrag.Position));
            _editor.InvalidateRulers();
            return;
        }

        // Guide cursor while hovering.
        if (!_toolDown && _editor.Tools.Active is MoveTool && GuideAt(position) is { } hovered)
        {
            Cursor = new Cursor(hovered.Vertical ? StandardCursorType.SizeWestEast : StandardCursorType.SizeNorthSouth);
            _guideCursor = true;
        }
        else if (_guideCursor)
        {
            _guideCursor = false;
            UpdateCursor();
        }

        // When no stroke is down, the right flag still holds the value from the previous stroke.
        ToolPointer tp = MakePointer(position, _toolRight, e.KeyModifiers);
        _hovering = true;
        _hoverPixel = tp.Pixel;
        _editor.UpdateCursorStatus(tp.X, tp.Y);

        if (_toolDown) _editor.Tools.Active.Move(tp);
        else _editor.Tools.Active.Hover(tp);
        InvalidateVisual();
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_panLast != null)
        {
            _panLast = null;
            e.Pointer.Capture(null);
            UpdateCursor();
            return;
        }

        if (_guideDrag != null)
        {
            Point position = e.GetPosition(this);
            // Dragged back onto the ruler/off-view = removed.
            if (position.X < 0 || position.Y < 0 || position.X > Bounds.Width || position.Y > Bounds.Height) _editor.View?.Guides.Remove(_guideDrag);
            _guideDrag = null;
            e.Pointer.Capture(null);
            _editor.SetStatus(null);
            _editor.InvalidateRulers();
            return;
        }

        if (!_toolDown || _editor.View == null)
        {
            e.Pointer.Capture(null);
            return;
        }
        // Releasing the other button is ignored; the stroke and capture stay active until the
        // starting button comes up.
        if (_toolRight ? e.InitialPressMouseButton != MouseButton.Right : e.InitialPressMouseButton != MouseButton.Left) return;
        // Cleared before Capture(null), so if releasing capture raises capture-lost,
        // OnPointerCaptureLost sees no stroke and does not Cancel the stroke about to receive Up.
        _toolDown = false;
        e.Pointer.Capture(null);
        _editor.Tools.Active.Up(MakePointer(e.GetPosition(this), _toolRight, e.KeyModifiers));
        InvalidateVisual();
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        // Losing capture ends any pan or guide drag. An active stroke is cancelled rather than
        // finished, and the canvas is repainted.
        _panLast = null;
        _guideDrag = null;
        if (_toolDown)
        {
            _toolDown = false;
            _editor.Tools.Active.Cancel();
            _editor.InvalidateCanvas(null);
        }
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        _hovering = false;
        _editor.UpdateCursorStatus(null, null);
        InvalidateVisual();
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        SpriteView view = _editor.View;
        if (view == null) return;

        // Alt+wheel resizes the brush (scroll up = larger).
        if (e.KeyModifiers.HasFlag(KeyModifiers.Alt) && e.Delta.Y != 0)
        {
            _editor.Execute(e.Delta.Y > 0 ? "tool.brushLarger" : "tool.brushSmaller");
            e.Handled = true;
            return;
        }

        // Plain wheel zooms; Shift or a horizontal wheel pans.
        if (e.KeyModifiers.HasFlag(KeyModifiers.Shift)) view.PanBy(e.Delta.Y * 48, 0);
        else if (e.Delta.Y != 0) view.ZoomStep(e.Delta.Y > 0, e.GetPosition(this));
        else view.PanBy(e.Delta.X * 48, 0);

        _editor.InvalidateOverlay();
        e.Handled = true;
    }

    /// <summary>
    /// Cancels a running stroke without repainting or releasing capture; the later release then
    /// takes the no-stroke branch, which frees the capture.
    /// </summary>
    public void AbortTool()
    {
        if (!_toolDown) return;
        _toolDown = false;
        _editor.Tools.Active.Cancel();
    }
}
