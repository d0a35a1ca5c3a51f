/*
 * Provides navigation tools that change the editor view, not the document. HandTool pans by the
 * screen-space pointer delta. RotateViewTool rotates by the change in the pointer's angle around
 * the viewport centre. ZoomTool either scrubs the zoom with a horizontal drag or zooms to a
 * dragged rectangle, and a plain click zooms one step. Each tool sets its drag state on pointer
 * down, reads it on move and up, and calls Host.InvalidateOverlay after changing the view.
 */
using Avalonia;
using Avalonia.Input;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;

namespace VelveVik.PhotoEditor.Tools;

public sealed class HandTool : ToolBase
{
    /// <summary>
    /// Screen point of the previous move while dragging; null when idle, which also picks the Hand
    /// rather than the Grab cursor.
    /// </summary>
    private Point? _last;

    public HandTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.Hand;
    public override string Name => Strings.NavigationTools_HandTool;
    public override string Hint => Strings.NavigationTools_HandHint;
    public override ToolCursor Cursor => _last == null ? ToolCursor.Hand : ToolCursor.Grab;

    public override void PointerDown(ToolInput input)
    {
        // A double-click fits the view and does not start a pan, because _last is left unset.
        if (input.ClickCount >= 2)
        {
            Host.View?.FitOnScreen();
            Host.InvalidateOverlay();
            return;
        }

        _last = input.Screen;
    }

    public override void PointerMove(ToolInput input)
    {
        if (_last is not { } last || Host.View == null)
        {
            return;
        }

        // Pan moves by the screen delta since the last event: a move from (100, 100) to (110, 95)
        // adds (10, −5).
        Host.View.Pan += input.Screen - last;
        _last = input.Screen;
        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input) => _last = null;

    public override void BuildOptions(OptionsBuilder options)
    {
        options.Button("100%", () =>
        {
            Host.View?.ActualPixels();
            Host.InvalidateOverlay();
        });
        options.Button(Strings.NavigationTools_FitScreen, () =>
        {
            Host.View?.FitOnScreen();
            Host.InvalidateOverlay();
        });
        options.Button(Strings.EditorCommands_FillScreen, () =>
        {
            Host.View?.FillScreen();
            Host.InvalidateOverlay();
        });
    }
}

public sealed class RotateViewTool : ToolBase
{
    private double _startAngle, _startRotation;
    private bool _dragging;

    public RotateViewTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.RotateView;
    public override string Name => Strings.NavigationTools_RotateViewTool;
    public override string Hint => Strings.NavigationTools_RotateViewHint;
    public override ToolCursor Cursor => ToolCursor.Rotate;

    private double AngleOf(Point p)
    {
        // The centre is the viewport midpoint shifted by Pan, in screen coordinates, the same
        // space as the pointer positions passed in.
        var center = new Vector(Host.View!.Viewport.Width / 2, Host.View.Viewport.Height / 2) + Host.View.Pan;
        return Math.Atan2(p.Y - center.Y, p.X - center.X) * 180 / Math.PI;
    }

    public override void PointerDown(ToolInput input)
    {
        if (Host.View == null)
        {
            return;
        }

        _dragging = true;
        _startAngle = AngleOf(input.Screen);
        _startRotation = Host.View.Rotation;
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_dragging || Host.View == null)
        {
            return;
        }

        // Rotation is relative to the press, so grabbing anywhere does not make the view jump:
        // starting at 30° with the pointer at 90° and moving to 120° gives 60°.
        double rotation = _startRotation + AngleOf(input.Screen) - _startAngle;
        if (input.Shift)
        {
            // Shift snaps to 15° steps: 22° rounds to 15° and 23° rounds to 30°.
            rotation = Math.Round(rotation / 15) * 15;
        }

        // The result is kept in [0, 360): −30 gives −30 + 360 = 330, and 370 gives 10.
        Host.View.Rotation = ((rotation % 360) + 360) % 360;
        Host.InvalidateOverlay();
        // The options are refreshed so the angle field follows the drag.
        Host.RefreshOptions();
    }

    public override void PointerUp(ToolInput input) => _dragging = false;

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        if (key == Key.Escape && Host.View != null)
        {
            Host.View.Rotation = 0;
            Host.InvalidateOverlay();
            Host.RefreshOptions();
            return true;
        }

        return base.KeyDown(key, modifiers);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // The field takes −360 to 360 and writes it to the view directly, without the
        // normalisation used while dragging.
        options.Number(Strings.NavigationTools_RotationAngleColon, -360, 360, () => Host.View?.Rotation ?? 0, v =>
        {
            if (Host.View != null)
            {
                Host.View.Rotation = v;
                Host.InvalidateOverlay();
            }
        }, "0", "°");
        options.Button(Strings.NavigationTools_ResetView, () =>
        {
            if (Host.View != null)
            {
                Host.View.Rotation = 0;
                Host.InvalidateOverlay();
                Host.RefreshOptions();
            }
        });
    }
}

public sealed class ZoomTool : ToolBase
{
    public bool ScrubbyZoom { get; set; } = true;

    private Point _start, _current;
    private bool _dragging, _zoomOut;
    private double _startZoom;
    private Vector _startPan;

    public ZoomTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.Zoom;
    public override string Name => Strings.NavigationTools_ZoomTool;
    public override string Hint => Strings.NavigationTools_ZoomHint;
    public override ToolCursor Cursor => _zoomOut ? ToolCursor.ZoomOut : ToolCursor.ZoomIn;

    public bool ZoomOutDefault { get; set; }

    public override void PointerDown(ToolInput input)
    {
        if (Host.View == null)
        {
            return;
        }

        // Alt inverts the default direction: with ZoomOutDefault false, Alt zooms out; with it
        // true, Alt zooms in.
        _zoomOut = input.Alt != ZoomOutDefault;
        _start = _current = input.Screen;
        _startZoom = Host.View.Zoom;
        _startPan = Host.View.Pan;
        _dragging = true;
    }

    public override void PointerMove(ToolInput input)
    {
        _zoomOut = input.Alt != ZoomOutDefault;
        if (!_dragging || Host.View == null)
        {
            return;
        }

        _current = input.Screen;
        if (ScrubbyZoom)
        {
            // Drag right zooms in; left zooms out.
            double delta = _current.X - _start.X;
            // Zoom and pan are put back to their press-time values before each step. Each move
            // therefore zooms from the drag origin by the total offset, instead of adding to the
            // previous move.
            Host.View.Zoom = _startZoom;
            Host.View.Pan = _startPan;
            // Each screen pixel right multiplies the zoom by 1.01: +100 px gives about ×2.70, and
            // −100 px about ×0.37.
            Host.View.ZoomAt(_startZoom * Math.Pow(1.01, delta), _start);
            Host.RefreshPanels();
        }

        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        if (!_dragging || Host.View == null)
        {
            return;
        }

        _dragging = false;
        Vector delta = _current - _start;
        // Movement under 3 screen pixels on both axes counts as a click.
        if (Math.Abs(delta.X) < 3 && Math.Abs(delta.Y) < 3)
        {
            // A click: zoom one step around the cursor.
            Host.View.Zoom = _startZoom;
            Host.View.Pan = _startPan;
            Host.View.ZoomStep(!_zoomOut, input.Screen);
        }
        else if (!ScrubbyZoom)
        {
            // A drag: zoom to fit the dragged rectangle.
            var a = Host.View.ScreenToDoc(_start);
            var b = Host.View.ScreenToDoc(_current);
            var rect = ToolBase.DragRect(a, b, false, false);
            // Example: an 800×600 viewport and a 200×100 document rectangle give min(4, 6) = 4.
            // The Max(1, …) keeps a zero-width or zero-height rectangle from dividing by zero.
            double fit = Math.Min(Host.View.Viewport.Width / Math.Max(1, rect.Width), Host.View.Viewport.Height / Math.Max(1, rect.Height));
            // The fit zoom is clamped to 0.01–64.
            Host.View.Zoom = Math.Clamp(fit, 0.01, 64);
            var center = Host.View.DocToScreen(new SkiaSharp.SKPoint(rect.MidX, rect.MidY));
            // After zooming, the pan shifts the rectangle's centre onto the viewport centre.
            Host.View.Pan += new Point(Host.View.Viewport.Width / 2, Host.View.Viewport.Height / 2) - center;
        }

        Host.InvalidateOverlay();
        Host.RefreshPanels();
    }

    public override void DrawOverlay(OverlayContext context)
    {
        // The rectangle is drawn only for rectangle zoom; scrubby zoom shows no overlay.
        if (!_dragging || ScrubbyZoom || Host.View == null)
        {
            return;
        }

        context.Rect(ToolBase.DragRect(Host.View.ScreenToDoc(_start), Host.View.ScreenToDoc(_current), false, false));
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.IconButton("photo-editor/zoom-in", Strings.NavigationTools_ZoomInTip,
            () => { Host.View?.ZoomStep(true, Center()); Host.InvalidateOverlay(); });
        options.IconButton("photo-editor/zoom-out", Strings.NavigationTools_ZoomOutTip,
            () => { Host.View?.ZoomStep(false, Center()); Host.InvalidateOverlay(); });
        options.Check(Strings.NavigationTools_ScrubbyZoom, () => ScrubbyZoom, v => ScrubbyZoom = v);
        options.Button("100%", () => { Host.View?.ActualPixels(); Host.InvalidateOverlay(); });
        options.Button(Strings.NavigationTools_FitScreen, () => { Host.View?.FitOnScreen(); Host.InvalidateOverlay(); });
        options.Button(Strings.EditorCommands_FillScreen, () => { Host.View?.FillScreen(); Host.InvalidateOverlay(); });
    }

    /// <summary>
    /// With no view this returns (0, 0); the buttons that use it do nothing then, since they call
    /// the view through ?.
    /// </summary>
    private Point Center() => Host.View == null ? default : new Point(Host.View.Viewport.Width / 2, Host.View.Viewport.Height / 2);
}
