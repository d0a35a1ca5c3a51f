/*
 * Lets the user mark a four-corner quad on the document and crops through
 * DocumentTransforms.PerspectiveCrop to a rectangle whose size comes from the quad's averaged
 * opposite edges. A null quad means nothing is pending. PointerDown grabs a corner, moves the quad
 * from inside, commits on a double-click inside, or starts a new rectangle. PointerMove offsets
 * corners from a snapshot taken at the press.
 */
using Avalonia.Media;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// Projective crop to a four corner quad; the result is sized to the quad's
/// averaged edge lengths. A new quad is dragged on empty canvas, corners are
/// adjusted by dragging, and the whole quad moved from inside; a double-click
/// inside commits.
/// </summary>
public sealed class PerspectiveCropTool : ToolBase
{
    public bool ShowGrid { get; set; } = true;

    /// <summary>
    /// Corners run top-left, top-right, bottom-right, bottom-left when first dragged out; Commit
    /// pairs 0-1 with 3-2 for width and 0-3 with 1-2 for height.
    /// </summary>
    private SKPoint[]? _quad;
    private SKPoint _dragStart;
    private bool _creating;
    private int _handle = -1; // -1 none, 0..3 corner, 8 move quad
    /// <summary>
    /// Copy of the quad at the press, so moves add the total pointer offset to fixed start
    /// positions.
    /// </summary>
    private SKPoint[] _startQuad = new SKPoint[4];

    public PerspectiveCropTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.PerspectiveCrop;
    public override string Name => Strings.CropTools_PerspectiveCropTool;
    public override string Hint => Strings.CropTools_PerspectiveCropHint;
    public override bool HasPendingOperation => _quad is not null;

    public override void PointerDown(ToolInput input)
    {
        if (Doc is null || !input.LeftButton || Host.View is null)
        {
            return;
        }
        _dragStart = input.Doc;
        if (_quad is not null)
        {
            for (var i = 0; i < 4; i++)
            {
                // Document distance times zoom gives screen pixels; the first corner within 9
                // pixels wins.
                if (SKPoint.Distance(_quad[i], input.Doc) * Host.View.Zoom < 9)
                {
                    _handle = i;
                    _startQuad = (SKPoint[])_quad.Clone();
                    return;
                }
            }
            using (var path = new SKPath())
            {
                path.AddPoly(_quad);
                if (path.Contains(input.Doc.X, input.Doc.Y))
                {
                    if (input.ClickCount >= 2)
                    {
                        Commit();
                        return;
                    }
                    _handle = 8;
                    _startQuad = (SKPoint[])_quad.Clone();
                    return;
                }
            }
        }
        // Fresh quad: a click point until a drag gives it width and height.
        _creating = true;
        // Pressing outside an existing quad discards it and starts over.
        _quad = new[] { input.Doc, input.Doc, input.Doc, input.Doc };
    }

    public override void PointerMove(ToolInput input)
    {
        if (_quad is null)
        {
            return;
        }
        if (_creating)
        {
            var rect = DragRect(_dragStart, input.Doc, input.Shift, false);
            // A new quad is always an axis-aligned rectangle; perspective comes only from dragging
            // corners afterwards.
            _quad = new[]
            {
                new SKPoint(rect.Left, rect.Top),
                new SKPoint(rect.Right, rect.Top),
                new SKPoint(rect.Right, rect.Bottom),
                new SKPoint(rect.Left, rect.Bottom),
            };
        }
        else if (_handle is >= 0 and < 4)
        {
            _quad[_handle] = _startQuad[_handle] + (input.Doc - _dragStart);
        }
        else if (_handle == 8)
        {
            for (var i = 0; i < 4; i++)
            {
                _quad[i] = _startQuad[i] + (input.Doc - _dragStart);
            }
        }
        else
        {
            // A drag with neither a grip nor creation in progress changes nothing and skips the
            // redraw.
            return;
        }
        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        _handle = -1;
        // A new quad whose diagonal is under 3 document units, as from a plain click, is
        // discarded, which also clears the previous quad.
        if (_creating && _quad is not null && SKPoint.Distance(_quad[0], _quad[2]) < 3)
        {
            _quad = null;
        }
        _creating = false;
        Host.InvalidateOverlay();
    }

    public override void Commit()
    {
        if (_quad is null || Doc is null)
        {
            return;
        }
        // Each output side averages the two opposite quad edges and rounds; e.g. top 200 and
        // bottom 180 give width 190.
        var width = (int)MathF.Round((SKPoint.Distance(_quad[0], _quad[1]) + SKPoint.Distance(_quad[3], _quad[2])) / 2);
        var height = (int)MathF.Round((SKPoint.Distance(_quad[0], _quad[3]) + SKPoint.Distance(_quad[1], _quad[2])) / 2);
        // A degenerate quad leaves the quad in place and the document untouched.
        if (width < 1 || height < 1)
        {
            return;
        }
        DocumentTransforms.PerspectiveCrop(Doc, _quad, width, height, Host.Settings.DefaultResample);
        _quad = null;
        PushHistory(Strings.CropTools_PerspectiveCrop);
        Host.View?.FitOnScreen();
        Host.InvalidateCanvas();
    }

    public override void Cancel()
    {
        _quad = null;
        Host.InvalidateOverlay();
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (_quad is null)
        {
            return;
        }
        context.Polygon(_quad, true, new Pen(Brushes.White));
        if (ShowGrid)
        {
            var thirds = new Pen(new SolidColorBrush(Color.FromArgb(140, 255, 255, 255)), 0.75);
            // The matrix built from the unit rectangle and the quad carries grid points into the
            // quad; t runs over eighths, giving seven lines in each direction.
            var matrix = ImageOps.RectToQuad(SKRect.Create(1, 1), _quad);
            for (var i = 1; i < 8; i++)
            {
                var t = i / 8f;
                context.Line(matrix.MapPoint(new SKPoint(t, 0)), matrix.MapPoint(new SKPoint(t, 1)), thirds);
                context.Line(matrix.MapPoint(new SKPoint(0, t)), matrix.MapPoint(new SKPoint(1, t)), thirds);
            }
        }
        foreach (var point in _quad)
        {
            context.Handle(point);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.Check(Strings.CropTools_ShowGrid, () => ShowGrid, v =>
        {
            ShowGrid = v;
            Host.InvalidateOverlay();
        });
        options.Button(Strings.DialogBuilder_Cancel, Cancel);
        options.Button(Strings.Tools_Commit, Commit);
    }
}
