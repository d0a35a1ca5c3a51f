/*
 * Creates frame layers by dragging out a rectangle or ellipse on the document, and selects an
 * existing frame when the drag is too small to count. Pointer down records the start, moves update
 * the overlay preview, and release builds the layer. With Ctrl held, the opaque area of the active
 * non-background raster layer moves into the new frame and that layer is removed. The options bar
 * switches the shape, places an image and clears the active frame's content.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Commands;
using Avalonia.Input;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

public sealed class FrameTool : ToolBase
{
    public override ToolId Id => ToolId.Frame;
    public override string Name => Localization.Strings.FrameTool_Name;
    public override string Hint => Localization.Strings.FrameTool_Hint;

    /// <summary>
    /// Chooses the shape of the next frame and of the drag preview.
    /// </summary>
    public bool Ellipse { get; set; }

    /// <summary>
    /// Both points are in document coordinates, so zoom and pan during the drag do not change the
    /// result.
    /// </summary>
    private SKPoint _start, _current;
    private bool _dragging;

    public FrameTool(IEditorHost host) : base(host) { }

    public override void PointerDown(ToolInput input)
    {
        if (Doc is null || !input.LeftButton) return;
        // Setting both to the press point makes the first preview zero-sized instead of reaching
        // back to a stale previous drag.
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
        if (!_dragging || Doc is null) return;
        _dragging = false;
        // The release point and the Shift and Alt modifiers shape the final rectangle.
        var rect = DragRect(_start, input.Doc, input.Shift, input.Alt);
        Host.InvalidateOverlay();
        // Anything under 4 px in either direction counts as a click; a 3 by 100 drag, for example,
        // selects rather than creates.
        if (rect.Width < 4 || rect.Height < 4)
        {
            // Click: select an existing frame under the cursor.
            var frame = Doc.AllLayers.OfType<FrameLayer>().LastOrDefault(f => f.Frame.Contains(input.Doc));
            if (frame is not null) { Doc.ActiveLayer = frame; Host.RefreshPanels(); }
            return;
        }
        // The number is the frame count before this one is added, plus one: with two frames
        // present the new one is numbered 3.
        var fl = new FrameLayer(string.Format(Localization.Strings.FrameTool_FrameNumber, Doc.AllLayers.OfType<FrameLayer>().Count() + 1), rect, Ellipse);

        // Ctrl+drag on a raster layer converts that layer's content (transparent margin cropped away)
        // into the frame's content.
        if (Doc.ActiveLayer is RasterLayer absorbed && !absorbed.IsBackground && input.Ctrl)
        {
            // Bounds are in document coordinates, and subtracting the layer offset turns them into
            // bitmap coordinates. With Left 120 and Offset.X 100, cropping starts at bitmap x 20.
            // ContentRect keeps the document bounds so the pixels stay where they were. A fully
            // transparent layer is left alone and the frame starts empty.
            var bounds = absorbed.GetOpaqueBounds();
            if (!bounds.IsEmpty)
            {
                var cropped = ImageOps.Crop(absorbed.Surface.Bitmap, SKRectI.Create(
                    bounds.Left - absorbed.Offset.X, bounds.Top - absorbed.Offset.Y, bounds.Width, bounds.Height));
                fl.Content = new PixelSurface(cropped);
                fl.ContentRect = bounds;
                // The layer is removed only after its pixels have been copied out.
                Doc.RemoveLayer(absorbed);
            }
        }
        Doc.AddLayer(fl);
        // One history entry is recorded after both the removal and the add.
        PushHistory(Localization.Strings.PropertiesPanel_Frame);
        Host.InvalidateCanvas();
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (!_dragging) return;
        var rect = DragRect(_start, _current, false, false);
        if (Ellipse) context.Ellipse(rect, OverlayContext.AccentPen);
        else context.Rect(rect, OverlayContext.AccentPen);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // The last argument marks which shape button shows as active.
        options.IconButton("photo-editor/frame-rectangle", Localization.Strings.FrameTool_RectangularTip, () => { Ellipse = false; Host.RefreshOptions(); }, !Ellipse);
        options.IconButton("photo-editor/frame-ellipse", Localization.Strings.FrameTool_EllipticalTip, () => { Ellipse = true; Host.RefreshOptions(); }, Ellipse);
        options.Separator();
        options.Button(Localization.Strings.PropertiesPanel_PlaceImageEllipsis, () => EditorCommands.PlaceIntoFrame(Host), Localization.Strings.FrameTool_PlaceImageTip);
        options.Button(Localization.Strings.FrameTool_ClearFrameContent, () =>
        {
            // Clearing does nothing, and records no history, unless the active layer is a frame
            // that holds content.
            if (Doc?.ActiveLayer is FrameLayer f && f.Content is not null)
            {
                f.Content = null;
                PushHistory(Localization.Strings.FrameTool_ClearFrame);
                Host.InvalidateCanvas();
            }
        });
    }
}
