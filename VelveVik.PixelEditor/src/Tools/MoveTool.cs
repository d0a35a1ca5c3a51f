using Avalonia.Input;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI;
using SkiaSharp;

namespace VelveVik.PixelEditor.Tools;

/// <summary>
/// Moves the selection and the floating pasted content, and transforms it: scaling by the eight handles and rotating by the handle on the stem above it.
/// </summary>
public sealed class MoveTool(PixelEditorWindow editor) : ToolBase(editor, ToolId.Move, Strings.Tool_Move, Strings.Tool_Move_Hint, "pixel-editor/move", Key.V)
{
    public override StandardCursorType Cursor => StandardCursorType.SizeAll;

    private enum Drag { None, Move, Scale, Rotate }

    private Drag _drag;
    private int _handle;

    // What was pressed down, to compute the move against the original position and not cumulatively.
    private double _startX;
    private double _startY;
    private double _startW;
    private double _startH;
    private double _startAngle;
    private double _pointerX;
    private double _pointerY;

    /// <summary>
    /// The eight handles, in local coordinates relative to the center: the four corners and the midpoint of each side. In resizing, the signs say which
    /// edges the handle pulls.
    /// </summary>
    private static readonly (int X, int Y)[] Handles =
    [
        (-1, -1), (0, -1), (1, -1),
        (1, 0), (1, 1), (0, 1), (-1, 1), (-1, 0)
    ];

    /// <summary>Converts a document point into the rotated local coordinates, relative to the center.</summary>
    private static (double X, double Y) ToLocal(Floating f, double x, double y)
    {
        // Rotating the offset by minus Angle undoes the piece's rotation, so the handles and the
        // edges can be tested as if it were upright.
        double radians = f.Angle * Math.PI / 180d;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);
        double dx = x - f.CenterX;
        double dy = y - f.CenterY;

        return ((dx * cos) + (dy * sin), (-dx * sin) + (dy * cos));
    }

    /// <summary>Converts local coordinates, relative to the center, back into document coordinates.</summary>
    private static (double X, double Y) ToDocument(Floating f, double lx, double ly)
    {
        double radians = f.Angle * Math.PI / 180d;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);

        return (f.CenterX + (lx * cos) - (ly * sin), f.CenterY + (lx * sin) + (ly * cos));
    }

    /// <summary>What the pointer is over: the rotation handle, one of the resize handles, the content, or nothing.</summary>
    private (Drag Drag, int Handle) HitTest(Floating f, ToolPointer p)
    {
        double zoom = Editor.View?.Zoom ?? 1d;
        // The tolerance is 7 screen pixels whatever the zoom: at zoom 4 it is 1.75 document
        // pixels.
        double tolerance = 7d / zoom;
        var (lx, ly) = ToLocal(f, p.Fx, p.Fy);
        double halfW = f.Width / 2;
        double halfH = f.Height / 2;

        // The rotation handle is tested first, 22 screen pixels above the top edge, so it is
        // reachable even where it overlaps a resize handle on a small piece.
        if (Math.Abs(lx) <= tolerance && Math.Abs(ly - (-halfH - (22 / zoom))) <= tolerance)
        {
            return (Drag.Rotate, 0);
        }

        for (int i = 0; i < Handles.Length; i++)
        {
            // Corners and midpoints come before the body test, so a handle on the edge is never
            // taken as a move.
            if (Math.Abs(lx - (Handles[i].X * halfW)) <= tolerance && Math.Abs(ly - (Handles[i].Y * halfH)) <= tolerance)
            {
                return (Drag.Scale, i);
            }
        }

        return Math.Abs(lx) <= halfW && Math.Abs(ly) <= halfH ? (Drag.Move, 0) : (Drag.None, 0);
    }

    public override void Down(ToolPointer p)
    {
        var floating = Editor.Floating;

        if (floating == null)
        {
            // Nothing floating: pressing down over the sprite with Move picks the selection up and moves it.
            if (!Editor.BeginFloating(p.Alt))
            {
                return;
            }

            floating = Editor.Floating;
            _drag = Drag.Move;
        }
        else
        {
            // A floating part already there: pressing down over it grabs it (or over the rotation handle, or a handle, to transform it).
            (_drag, _handle) = HitTest(floating, p);

            if (_drag == Drag.None)
            {
                // Pressing outside the piece places it back, and no drag starts from that press.
                Editor.CommitFloating();
                return;
            }
        }

        // Everything is captured at the press, because Move and Scale recompute from these values
        // on every pointer event.
        _startX = floating.X;
        _startY = floating.Y;
        _startW = floating.Width;
        _startH = floating.Height;
        _startAngle = floating.Angle;
        _pointerX = p.Fx;
        _pointerY = p.Fy;
    }

    public override void Move(ToolPointer p)
    {
        var floating = Editor.Floating;

        if (floating == null || _drag == Drag.None)
        {
            return;
        }

        // The change is always applied against what it was when it was pressed down — never cumulatively — so that moving without releasing corresponds
        // exactly to where the pointer is.
        switch (_drag)
        {
            case Drag.Move:
                // The offset is rounded to whole pixels, so an unrotated piece stays on the pixel
                // grid while moving.
                double dx = Math.Round(p.Fx - _pointerX);
                double dy = Math.Round(p.Fy - _pointerY);

                if (p.Shift) // Holding Shift moves only on one of the axes.
                {
                    if (Math.Abs(dx) >= Math.Abs(dy))
                    {
                        dy = 0;
                    }
                    else
                    {
                        dx = 0;
                    }
                }

                // Snapping to the grid only when not rotated.
                floating.X = _startX + dx;
                floating.Y = _startY + dy;

                // Grid snapping is skipped while rotated, since the rotated corners would not land
                // on the grid anyway.
                if (Settings.SnapToGrid && floating.Angle == 0)
                {
                    // A grid size of zero or less is treated as 1, to avoid dividing by zero.
                    int gridWidth = Math.Max(1, Settings.GridWidth);
                    int gridHeight = Math.Max(1, Settings.GridHeight);

                    floating.X = Math.Round(floating.X / gridWidth) * gridWidth;
                    floating.Y = Math.Round(floating.Y / gridHeight) * gridHeight;
                }

                break;
            case Drag.Rotate:
                // The center from the press is used, not the current one; rotation does not move
                // the center, so both are the same.
                double cx = _startX + (_startW / 2);
                double cy = _startY + (_startH / 2);

                // Relative to the angle of the pointer when it was pressed down, so the rotation does not jump to the pointer
                double a0 = Math.Atan2(_pointerY - cy, _pointerX - cx);
                double a1 = Math.Atan2(p.Fy - cy, p.Fx - cx);
                double angle = _startAngle + ((a1 - a0) * (180d / Math.PI));

                if (p.Shift)
                {
                    angle = Math.Round(angle / 15d) * 15d; // Steps of 15°
                }

                // The angle is kept as a whole number in 0–359: -30 becomes 330, and 370 becomes
                // 10.
                floating.Angle = ((Math.Round(angle) % 360) + 360) % 360;
                break;
            case Drag.Scale:
                Scale(floating, p);
                break;
        }

        Editor.RenderFloating();
        Editor.SetStatus(string.Format(Strings.Status_Transform, Math.Round(floating.X), Math.Round(floating.Y), Math.Round(floating.Width), Math.Round(floating.Height), Math.Round(floating.Angle)));
    }

    /// <summary>
    /// Resizing by the handle, in the local coordinates: the opposite edge stays fixed and the pointer sets the size. Shift keeps the proportion on corners.
    /// </summary>
    private void Scale(Floating f, ToolPointer p)
    {
        // Back to what it was when it was pressed down
        f.X = _startX;
        f.Y = _startY;
        f.Width = _startW;
        f.Height = _startH;

        (double px, double py) = ToLocal(f, p.Fx, p.Fy);

        // The pressed-down rectangle, centered on its own center
        double left = -_startW / 2;
        double right = _startW / 2;
        double top = -_startH / 2;
        double bottom = _startH / 2;

        (int hx, int hy) = Handles[_handle];

        if (hx > 0)
        {
            // The new edge keeps a whole-pixel width from the fixed opposite edge, and never less
            // than 1 pixel; dragging past the opposite edge stops at 1 instead of flipping.
            right = Math.Max(left + 1, Math.Round(px - left) + left);
        }

        if (hx < 0)
        {
            left = Math.Min(right - 1, right - Math.Round(right - px));
        }

        if (hy > 0)
        {
            bottom = Math.Max(top + 1, Math.Round(py - top) + top);
        }

        if (hy < 0)
        {
            top = Math.Min(bottom - 1, bottom - Math.Round(bottom - py));
        }

        if (p.Shift && hx != 0 && hy != 0)
        {
            // The larger of the two ratios wins, so with Shift the piece grows to reach the
            // pointer on both axes: 10×20 dragged to 15×25 becomes 15×30.
            double scale = Math.Max((right - left) / _startW, (bottom - top) / _startH);

            double width = Math.Max(1, Math.Round(_startW * scale));
            double height = Math.Max(1, Math.Round(_startH * scale));

            if (hx > 0)
            {
                right = left + width;
            }
            else
            {
                left = right - width;
            }

            if (hy > 0)
            {
                bottom = top + height;
            }
            else
            {
                top = bottom - height;
            }
        }

        // The center of the new rectangle (in local coordinates), transformed back into the document
        var (cx, cy) = ToDocument(f, (left + right) / 2, (top + bottom) / 2);

        f.Width = right - left;
        f.Height = bottom - top;

        // Around that same center transformed, and not rotated from the corner: the angle is already there, so doing both would displace it
        f.X = cx - (f.Width / 2);
        f.Y = cy - (f.Height / 2);

        if (f.Angle == 0)
        {
            // Rounding is only safe without rotation; with an angle, rounding X and Y would slide
            // the fixed edge away from where it was.
            f.X = Math.Round(f.X); // Integer on all axes when not rotated; rotated, it is left exact
            f.Y = Math.Round(f.Y);
        }
    }

    public override void Up(ToolPointer p)
    {
        if (_drag == Drag.None)
        {
            return;
        }

        // Up does not commit; the piece stays floating until Enter, Apply or a press outside it.
        _drag = Drag.None;
        Editor.SetStatus(null);
        Editor.RefreshOptions();
    }

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        // Arrows: 1px, or 8px with Shift. With nothing floating, the selection (or the whole sprite) is picked up first.
        int step = modifiers.HasFlag(KeyModifiers.Shift) ? 8 : 1;

        var (dx, dy) = key switch
        {
            Key.Left => (-step, 0),
            Key.Right => (step, 0),
            Key.Up => (0, -step),
            Key.Down => (0, step),
            _ => (0, 0)
        };

        // With Control or Alt held, the arrows fall through to whatever else uses those shortcuts.
        if ((dx != 0 || dy != 0) && !modifiers.HasFlag(KeyModifiers.Control) && !modifiers.HasFlag(KeyModifiers.Alt)) // Control and Alt are in use
        {
            if (Editor.Floating == null && !Editor.BeginFloating(false))
            {
                return true; // There are no pixels to move, and the key is not let through either
            }

            var floating = Editor.Floating!;

            // Arrow moves are not snapped to the grid, unlike dragging, so single-pixel nudges
            // stay possible.
            floating.X += dx;
            floating.Y += dy;
            Editor.RenderFloating();
            return true;
        }

        // Enter and Escape are only taken when something floats; otherwise they are left for the
        // rest of the window.
        if (Editor.Floating == null)
        {
            return false;
        }

        if (key == Key.Enter)
        {
            Editor.CommitFloating();
            return true;
        }

        if (key == Key.Escape)
        {
            Editor.CancelFloating();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The floating piece is kept; only the drag in progress is dropped.
    /// </summary>
    public override void Cancel() => _drag = Drag.None;

    public override void DrawOverlay(OverlayContext overlay)
    {
        var floating = Editor.Floating;

        if (floating == null)
        {
            return;
        }

        double halfW = floating.Width / 2;
        double halfH = floating.Height / 2;

        (double cx, double cy) corner(double lx, double ly)
            => ToDocument(floating, lx, ly);

        // The four corners, closed

        var c = new (double X, double Y)[]
        {
            corner(-halfW, -halfH), corner(halfW, -halfH), corner(halfW, halfH), corner(-halfW, halfH)
        };

        for (int i = 0; i < 4; i++)
        {
            overlay.Line(c[i].X, c[i].Y, c[(i + 1) % 4].X, c[(i + 1) % 4].Y);
        }

        // Rotation handle: on a stem coming out of the top middle, outside the content
        var (tx, ty) = corner(0, -halfH);
        // The stem length is divided by the zoom to stay 22 screen pixels long, matching the hit
        // test.
        var (hx, hy) = corner(0, -halfH - (22 / overlay.Zoom));

        overlay.Line(tx, ty, hx, hy);
        overlay.Handle(hx, hy, true);

        foreach (var (sx, sy) in Handles)
        {
            var (px, py) = corner(sx * halfW, sy * halfH);
            overlay.Handle(px, py, false);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        var floating = Editor.Floating;

        if (floating == null)
        {
            // Nothing picked up yet: the selection is there to be moved, and Transform is the way to act on what is there
            options.Label(Strings.Options_MoveHint);
            options.Separator();
            options.Button(Strings.Options_Transform, () => Editor.Execute("edit.transform"), false);
            return;
        }

        // The position is not limited to the sprite: the pixels can be anywhere, including outside of it.
        options.Number("X", -8192, 8192, (int)Math.Round(floating.X), v => Change(f => f.X = v), null);
        options.Number("Y", -8192, 8192, (int)Math.Round(floating.Y), v => Change(f => f.Y = v), null);
        options.Number(Strings.Options_Width, 1, 8192, (int)Math.Round(floating.Width), v => Change(f => f.Width = v), null);
        options.Number(Strings.Options_Height, 1, 8192, (int)Math.Round(floating.Height), v => Change(f => f.Height = v), null);
        options.Number(Strings.Options_Angle, 0, 359, (int)Math.Round(floating.Angle), v => Change(f => f.Angle = v), "°");
        options.Separator();
        options.IconButton("pixel-editor/flip-horizontal", Strings.Command_FlipHorizontal, () => Change(f => f.FlipX = !f.FlipX));
        options.IconButton("pixel-editor/flip-vertical", Strings.Command_FlipVertical, () => Change(f => f.FlipY = !f.FlipY));
        options.IconButton("pixel-editor/rotate-right", Strings.Command_Rotate90CW, () =>
        {
            // Rotating 90° adds to the current angle, so 300 becomes 30.
            Change(f => f.Angle = (f.Angle + 90) % 360);
            // The options are rebuilt so the Angle field shows the new value.
            Editor.RefreshOptions();
        });

        options.Check(Strings.Options_SmoothRotation, Settings.SmoothRotation, v =>
        {
            Settings.SmoothRotation = v;
            Editor.RenderFloating();
        }, Strings.Options_SmoothRotationTip);

        options.Separator();
        options.Button(Strings.Options_Apply, Editor.CommitFloating, true);
        options.Button(Strings.Options_Cancel, Editor.CancelFloating, false);
    }

    /// <summary>Applies a change to the floating part and redraws it.</summary>
    private void Change(Action<Floating> change)
    {
        var floating = Editor.Floating;

        if (floating == null)
        {
            return;
        }

        change(floating);
        Editor.RenderFloating();
    }
}
