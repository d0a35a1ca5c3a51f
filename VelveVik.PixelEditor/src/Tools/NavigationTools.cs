using Avalonia.Input;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI;

namespace VelveVik.PixelEditor.Tools;

/// <summary>Hand tool — pans the view by dragging.</summary>
public sealed class HandTool(PixelEditorWindow editor) : ToolBase(editor, ToolId.Hand, Strings.Tool_Hand, Strings.Tool_Hand_Hint, "pixel-editor/hand", Key.H)
{
    public override StandardCursorType Cursor => StandardCursorType.Hand;

    private double _startX;
    private double _startY;
    private bool _dragging;

    public override void Down(ToolPointer p)
    {
        // The start is never updated while dragging: the view moves under the pointer, so the
        // document point under it stays the one pressed.
        _startX = p.Fx;
        _startY = p.Fy;
        _dragging = true;
    }

    public override void Move(ToolPointer p)
    {
        if (!_dragging || Editor.View == null)
        {
            return;
        }

        // The mouse moves in document pixels; the view moves in screen ones.
        Editor.View.PanBy((p.Fx - _startX) * Editor.View.Zoom, (p.Fy - _startY) * Editor.View.Zoom);
        Editor.InvalidateOverlay();
    }

    public override void Up(ToolPointer p)
    {
        _dragging = false;
    }

    public override void Cancel() => _dragging = false;

    // "Fit on Screen" and "100%", to put the drawing back in view.
    public override void BuildOptions(OptionsBuilder options)
    {
        options.Button(Strings.Command_FitOnScreen, () => Editor.Execute("view.fit"), false);
        options.Button("100%", () => Editor.Execute("view.actualSize"), false);
    }
}

/// <summary>
/// Zoom tool — each click zooms in (or out, with Alt or the right button) centered on the point clicked.
/// </summary>
public sealed class ZoomTool(PixelEditorWindow editor) : ToolBase(editor, ToolId.Zoom, Strings.Tool_Zoom, Strings.Tool_Zoom_Hint, "pixel-editor/zoom", Key.Z)
{
    public override void Down(ToolPointer p)
    {
        // The third argument is true to zoom in; the right button or Alt zoom out.
        Editor.View?.ZoomAtDocument(p.Fx, p.Fy, !p.Right && !p.Alt);
        Editor.InvalidateOverlay();
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.IconButton("pixel-editor/zoom-in", Strings.Command_ZoomIn, () => Editor.Execute("view.zoomIn"));
        options.IconButton("pixel-editor/zoom-out", Strings.Command_ZoomOut, () => Editor.Execute("view.zoomOut"));
        options.Separator();
        options.Button(Strings.Command_FitOnScreen, () => Editor.Execute("view.fit"), false);
        options.Button("100%", () => Editor.Execute("view.actualSize"), false);
    }
}
