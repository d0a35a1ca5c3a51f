/*
 * Keeps a crop box as a center, size and angle in document space, sets it to the whole document
 * whenever the tool resets, and lets the pointer reshape it. PointerDown picks a grip with
 * HitHandle and snapshots the box. PointerMove rebuilds the box from that snapshot for the chosen
 * grip. PointerUp drops boxes that are too small. Commit passes the box to
 * DocumentTransforms.CropRotated, records history and fits the box to the new document.
 * DrawOverlay darkens everything outside the box and draws its outline, optional thirds and eight
 * grips.
 */
using Avalonia;
using Avalonia.Media;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// The crop tool: a size/angle/center box that is resized through corner and
/// edge grips, rotated by dragging just outside it, moved from inside and
/// drawn anew farther out (from its center while Alt is held). Shift keeps
/// the aspect ratio; a double-click inside commits.
/// </summary>
public sealed class CropTool : ToolBase
{
    public bool DeleteCroppedPixels { get; set; } = true;
    public bool ShowThirds { get; set; } = true;

    /// <summary>Aspect ratio to keep while resizing the box; 0 = free.</summary>
    public float RatioWidth { get; set; }

    public float RatioHeight { get; set; }

    // Current box in document space.
    private SKPoint _center;
    private SKSize _size;
    private float _angle;

    private bool _active;
    private int _handle = -1; // 0..3 corners, 4..7 edges, 8 move, 9 rotate, 10 new
    /// <summary>
    /// Snapshot taken in PointerDown; PointerMove derives each new box from these values rather
    /// than from the running box, so small moves do not accumulate rounding drift.
    /// </summary>
    private SKPoint _dragStart;
    private SKPoint _startCenter;
    private SKSize _startSize;
    private float _startAngle;
    private SKPoint[] _startCorners = new SKPoint[4];

    public CropTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.Crop;
    public override string Name => Strings.CropTools_CropTool;
    public override string Hint => Strings.CropTools_CropHint;
    public override bool HasPendingOperation => _active && IsModified;

    /// <summary>
    /// The box counts as changed when it has any nonzero angle, or when its size or center is at
    /// least half a unit away from the full document; e.g. on an 800x600 document a center of (400,
    /// 300.4) still counts as unchanged.
    /// </summary>
    private bool IsModified => Doc is not null && (_angle != 0 ||
        MathF.Abs(_size.Width - Doc.Width) >= 0.5f || MathF.Abs(_size.Height - Doc.Height) >= 0.5f ||
        MathF.Abs(_center.X - Doc.Width / 2f) >= 0.5f || MathF.Abs(_center.Y - Doc.Height / 2f) >= 0.5f);

    public override void Activate()
    {
        if (Doc is not null)
        {
            Reset();
        }
    }

    /// <summary>
    /// Makes the box cover the whole unrotated document and marks the tool active, which
    /// DrawOverlay and Commit both require.
    /// </summary>
    private void Reset()
    {
        if (Doc is null)
        {
            return;
        }
        _center = new SKPoint(Doc.Width / 2f, Doc.Height / 2f);
        _size = new SKSize(Doc.Width, Doc.Height);
        _angle = 0;
        _active = true;
        Host.InvalidateOverlay();
        Host.RefreshOptions();
    }

    /// <summary>
    /// Maps box-local coordinates, whose origin is the box center and whose axes run along its
    /// edges, into document space: rotate about the origin, then move to the center.
    /// </summary>
    private SKMatrix BoxMatrix => SKMatrix.CreateRotationDegrees(_angle).PostConcat(SKMatrix.CreateTranslation(_center.X, _center.Y));

    /// <summary>
    /// Corner order is top-left, top-right, bottom-right, bottom-left in local space; edge grip 4+i
    /// lies between corner i and i+1, so 4 is top, 5 right, 6 bottom and 7 left, matching the move
    /// flags in PointerMove.
    /// </summary>
    private SKPoint[] Corners()
    {
        var hw = _size.Width / 2f;
        var hh = _size.Height / 2f;
        return BoxMatrix.MapPoints(new[] { new SKPoint(-hw, -hh), new SKPoint(hw, -hh), new SKPoint(hw, hh), new SKPoint(-hw, hh) });
    }

    private SKPoint ToLocal(SKPoint doc)
    {
        return BoxMatrix.Invert().MapPoint(doc);
    }

    /// <summary>
    /// Grips are tested in priority order. Corners come first, then edge midpoints, both within 9
    /// screen pixels. Next comes the box interior. Everything else is split by distance outside the
    /// box.
    /// </summary>
    private int HitHandle(ToolInput input)
    {
        if (Host.View is null)
        {
            return -1;
        }
        var corners = Corners();
        const double handlePick = 9;
        for (var i = 0; i < 4; i++)
        {
            if (Dist(Host.View.DocToScreen(corners[i]), input.Screen) < handlePick)
            {
                return i;
            }
        }
        for (var i = 0; i < 4; i++)
        {
            var mid = new SKPoint((corners[i].X + corners[(i + 1) % 4].X) / 2, (corners[i].Y + corners[(i + 1) % 4].Y) / 2);
            if (Dist(Host.View.DocToScreen(mid), input.Screen) < handlePick)
            {
                return 4 + i;
            }
        }
        var local = ToLocal(input.Doc);
        if (MathF.Abs(local.X) <= _size.Width / 2 && MathF.Abs(local.Y) <= _size.Height / 2)
        {
            return 8;
        }
        // Distance outside the box is the larger of the two per-axis overshoots in local units,
        // scaled by zoom to screen pixels; e.g. at zoom 2 a point 15 units past an edge is 30
        // pixels out, under 40, so it rotates, while 25 units out (50 pixels) starts a new box.
        var overshoot = Math.Max(MathF.Abs(local.X) - _size.Width / 2, MathF.Abs(local.Y) - _size.Height / 2);
        return overshoot * Host.View.Zoom < 40 ? 9 : 10;
    }

    private static double Dist(Point a, Point b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    public override void PointerDown(ToolInput input)
    {
        if (Doc is null || !input.LeftButton)
        {
            return;
        }
        // A pointer press while inactive first restores the full-document box, so the hit test
        // runs against a real box.
        if (!_active)
        {
            Reset();
        }
        if (input.ClickCount >= 2 && HitHandle(input) == 8)
        {
            Commit();
            return;
        }
        _handle = HitHandle(input);
        _dragStart = input.Doc;
        _startCenter = _center;
        _startSize = _size;
        _startAngle = _angle;
        _startCorners = Corners();
        // A new box starts as a zero-size, unrotated box at the press point, and that point
        // becomes the anchor DragRect measures from.
        if (_handle == 10)
        {
            _angle = 0;
            _center = input.Doc;
            _size = new SKSize(0, 0);
            _startCenter = input.Doc;
        }
    }

    public override void PointerMove(ToolInput input)
    {
        if (_handle < 0)
        {
            return;
        }
        // A fixed ratio from the options wins when both parts are positive; otherwise Shift keeps
        // the ratio the box had at the press (1 when its height was 0, as for a new box);
        // otherwise 0 means free. E.g. 16 and 9 give about 1.78.
        var ratio = RatioWidth > 0 && RatioHeight > 0
            ? RatioWidth / RatioHeight
            : input.Shift
                ? _startSize.Height > 0 ? _startSize.Width / _startSize.Height : 1
                : 0;
        if (_handle == 10)
        {
            var rect = DragRect(_startCenter, input.Doc, false, input.Alt);
            if (ratio > 0)
            {
                // Grow to the ratio, keeping the corner at the drag start in place, or the center
                // while Alt is held.
                var height = Math.Max(rect.Height, rect.Width / ratio);
                rect = SKRect.Create(
                    input.Alt ? _startCenter.X - height * ratio / 2 : input.Doc.X < _startCenter.X ? rect.Right - height * ratio : rect.Left,
                    input.Alt ? _startCenter.Y - height / 2 : input.Doc.Y < _startCenter.Y ? rect.Bottom - height : rect.Top,
                    height * ratio,
                    height);
            }
            _center = new SKPoint(rect.MidX, rect.MidY);
            _size = new SKSize(rect.Width, rect.Height);
        }
        else if (_handle == 8)
        {
            _center = _startCenter + (input.Doc - _dragStart);
        }
        else if (_handle == 9)
        {
            // Rotation adds the change in pointer bearing around the start center to the start
            // angle, converting radians to degrees.
            var startAngle = MathF.Atan2(_dragStart.Y - _startCenter.Y, _dragStart.X - _startCenter.X);
            var moveAngle = MathF.Atan2(input.Doc.Y - _startCenter.Y, input.Doc.X - _startCenter.X);
            _angle = _startAngle + (moveAngle - startAngle) * 180 / MathF.PI;
        }
        else
        {
            // Resizing works in the start box's frame, so the edges not being dragged keep their
            // local positions however the box is rotated.
            var matrix = SKMatrix.CreateRotationDegrees(_startAngle).PostConcat(SKMatrix.CreateTranslation(_startCenter.X, _startCenter.Y));
            var localNow = matrix.Invert().MapPoint(input.Doc);
            var left = -_startSize.Width / 2;
            var right = _startSize.Width / 2;
            var top = -_startSize.Height / 2;
            var bottom = _startSize.Height / 2;
            var moveLeft = _handle is 0 or 3 or 7;
            var moveRight = _handle is 1 or 2 or 5;
            var moveTop = _handle is 0 or 1 or 4;
            var moveBottom = _handle is 2 or 3 or 6;
            if (moveLeft)
            {
                // Each dragged edge is clamped to stay at least one unit from its opposite edge;
                // e.g. dragging the left edge past a right edge at 50 leaves left at 49.
                left = Math.Min(localNow.X, right - 1);
            }
            if (moveRight)
            {
                right = Math.Max(localNow.X, left + 1);
            }
            if (moveTop)
            {
                top = Math.Min(localNow.Y, bottom - 1);
            }
            if (moveBottom)
            {
                bottom = Math.Max(localNow.Y, top + 1);
            }
            if (ratio > 0)
            {
                var width = right - left;
                var height = bottom - top;
                // Top and bottom grips drive width from height, while corners and left/right grips
                // drive height from width. The dragged side absorbs the change and the other side
                // stays put. E.g. ratio 2 with the right grip at width 300 gives height 150, with
                // the top fixed and the bottom moving.
                if (_handle is 4 or 6)
                {
                    width = height * ratio;
                }
                else
                {
                    height = width / ratio;
                }
                if (moveLeft)
                {
                    left = right - width;
                }
                else
                {
                    right = left + width;
                }
                if (moveTop)
                {
                    top = bottom - height;
                }
                else
                {
                    bottom = top + height;
                }
            }
            var localCenter = new SKPoint((left + right) / 2, (top + bottom) / 2);
            // Only the center and size change here; mapping the new local center through the start
            // matrix keeps the box at its start angle.
            _center = matrix.MapPoint(localCenter);
            _size = new SKSize(right - left, bottom - top);
        }
        Host.SetStatus(string.Format(Strings.CropTools_CropInfo, _size.Width, _size.Height, _angle));
        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        _handle = -1;
        // A box under two units in either dimension, such as a click that starts a new box without
        // dragging, falls back to the full document.
        if (_size.Width < 2 || _size.Height < 2)
        {
            Reset();
        }
        Host.RefreshOptions();
    }

    public override void Commit()
    {
        if (!_active || Doc is null)
        {
            return;
        }
        // Uses the same half-unit thresholds as IsModified, so a box that would not count as
        // modified returns here without touching the document or history.
        var untouched = _angle == 0 &&
            MathF.Abs(_size.Width - Doc.Width) < 0.5f && MathF.Abs(_size.Height - Doc.Height) < 0.5f &&
            MathF.Abs(_center.X - Doc.Width / 2f) < 0.5f && MathF.Abs(_center.Y - Doc.Height / 2f) < 0.5f;
        if (untouched)
        {
            return;
        }
        DocumentTransforms.CropRotated(Doc, _center, _size, _angle, DeleteCroppedPixels, Host.Background, Host.Settings.DefaultResample);
        PushHistory(Strings.EditorCommands_Crop);
        Host.View?.FitOnScreen();
        // Reset runs after the crop, so the new box takes the cropped document's dimensions.
        Reset();
        Host.InvalidateCanvas();
    }

    /// <summary>
    /// Cancel keeps the tool active and only returns the box to the full document.
    /// </summary>
    public override void Cancel() => Reset();

    public override void DrawOverlay(OverlayContext context)
    {
        if (!_active || Doc is null)
        {
            return;
        }
        var corners = Corners();
        var shade = new StreamGeometry();
        using (var geometry = shade.Open())
        {
            // Even-odd filling of the document rectangle plus the box leaves their overlap
            // unfilled, so only area outside the box is darkened, including any part of the box
            // that hangs past the document.
            geometry.SetFillRule(FillRule.EvenOdd);
            var outer = new[] { new SKPoint(0, 0), new SKPoint(Doc.Width, 0), new SKPoint(Doc.Width, Doc.Height), new SKPoint(0, Doc.Height) };
            geometry.BeginFigure(context.ToScreen(outer[0]), true);
            foreach (var point in outer.Skip(1))
            {
                geometry.LineTo(context.ToScreen(point));
            }
            geometry.EndFigure(true);
            geometry.BeginFigure(context.ToScreen(corners[0]), true);
            foreach (var point in corners.Skip(1))
            {
                geometry.LineTo(context.ToScreen(point));
            }
            geometry.EndFigure(true);
        }
        context.Drawing.DrawGeometry(new SolidColorBrush(Color.FromArgb(140, 0, 0, 0)), null, shade);
        context.Polygon(corners, true, new Pen(Brushes.White));
        if (ShowThirds)
        {
            var thirds = new Pen(new SolidColorBrush(Color.FromArgb(150, 255, 255, 255)), 0.75);
            for (var i = 1; i < 3; i++)
            {
                // Interpolating along opposite edges at 1/3 and 2/3 makes the thirds lines follow
                // the box's rotation.
                var t = i / 3f;
                context.Line(Lerp(corners[0], corners[1], t), Lerp(corners[3], corners[2], t), thirds);
                context.Line(Lerp(corners[0], corners[3], t), Lerp(corners[1], corners[2], t), thirds);
            }
        }
        // Draws the four corners and four edge midpoints, the same points HitHandle tests.
        for (var i = 0; i < 4; i++)
        {
            context.Handle(corners[i]);
            context.Handle(Lerp(corners[i], corners[(i + 1) % 4], 0.5f));
        }
    }

    private static SKPoint Lerp(SKPoint a, SKPoint b, float t) => new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

    public override void BuildOptions(OptionsBuilder options)
    {
        options.Combo(Strings.CropTools_RatioColon, new[]
        {
            (Strings.CropTools_Ratio, (0f, 0f)),
            (Strings.CropTools_OriginalRatio, (-1f, -1f)),
            (Strings.CropTools_RatioSquare, (1f, 1f)),
            ("4 : 5 (8 : 10)", (4f, 5f)),
            ("5 : 7", (5f, 7f)),
            ("2 : 3 (4 : 6)", (2f, 3f)),
            ("16 : 9", (16f, 9f)),
        }, () => (RatioWidth, RatioHeight), v =>
        {
            // The original-ratio entry carries (-1, -1) and is replaced by the document's width
            // and height. Without a document, the negative values are stored, and PointerMove
            // treats them as no fixed ratio.
            if (v.Item1 < 0 && Doc is not null)
            {
                RatioWidth = Doc.Width;
                RatioHeight = Doc.Height;
            }
            else
            {
                RatioWidth = v.Item1;
                RatioHeight = v.Item2;
            }
            Host.RefreshOptions();
        }, width: 140);
        // A 0 in either number field turns the fixed ratio off, because PointerMove needs both
        // parts positive.
        options.Number(Strings.CropTools_WColon, 0, 100000, () => RatioWidth, v => RatioWidth = (float)v);
        options.IconButton("photo-editor/swap-dimensions", Strings.CropTools_SwapTip, () =>
        {
            (RatioWidth, RatioHeight) = (RatioHeight, RatioWidth);
            Host.RefreshOptions();
        });
        options.Number(Strings.CropTools_HColon, 0, 100000, () => RatioHeight, v => RatioHeight = (float)v);
        options.Button(Strings.EditorCommands_Clear, () =>
        {
            RatioWidth = RatioHeight = 0;
            Host.RefreshOptions();
        });
        options.Separator();
        options.Check(Strings.CropTools_RuleOfThirds, () => ShowThirds, v =>
        {
            ShowThirds = v;
            Host.InvalidateOverlay();
        });
        options.Check(Strings.CropTools_DeleteCroppedPixels, () => DeleteCroppedPixels, v => DeleteCroppedPixels = v);
        options.Separator();
        options.Button(Strings.DialogBuilder_Cancel, Cancel);
        options.Button(Strings.Tools_Commit, Commit);
    }
}
