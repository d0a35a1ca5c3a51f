/*
 * Fixes red eyes on the editable layer from either a drag rectangle or a single click. A press
 * records the start point, moves update the end point and the overlay rectangle, and release
 * decides the area. A drag smaller than 4 px in either direction counts as a click. A click
 * searches a square around the point for reddish pixels and uses their bounding box, or a fixed
 * square if none are found. The chosen rectangle is slightly enlarged and handed to the red-eye
 * removal with the pupil and darken percentages, then history is pushed.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using System;

namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>Red eye tool — drag around (or click on) a red eye and it is fixed in place.</summary>
    public sealed class RedEyeTool : ToolBase
    {
        /// <summary>
        /// Drag start and end in document coordinates.
        /// </summary>
        private SKPoint _start, _end;
        private bool _dragging;

        public float PupilSize { get; set; } = 50;
        public float Darken { get; set; } = 50;

        public RedEyeTool(IEditorHost host) : base(host) { }

        public override ToolId Id => ToolId.RedEye;
        public override string Name => Strings.RetouchTools_RedEyeTool;
        public override string Hint => Strings.RetouchTools_RedEyeHint;

        public override void PointerDown(ToolInput input)
        {
            if (Doc == null || !input.LeftButton) return;
            _start = _end = input.Doc;
            _dragging = true;
        }

        public override void PointerMove(ToolInput input)
        {
            if (!_dragging) return;
            _end = input.Doc;
            Host.InvalidateOverlay();
        }

        public override void PointerUp(ToolInput input)
        {
            if (!_dragging || Doc == null) return;
            _dragging = false;
            Host.InvalidateOverlay();
            if (!RequireEditableLayer(out var layer)) return;

            // DragRect is built from the two stored points, so it works whichever way the user
            // dragged.
            var rectangle = DragRect(_start, _end);
            if (rectangle.Width < 4 || rectangle.Height < 4)
            {
                // A plain click — find the red region underneath it.
                float size = Math.Max(12f, MathF.Min(Doc.Width, Doc.Height) * 0.04f);
                var found = FindRedRegion(layer, new SKPointI((int)_start.X, (int)_start.Y), (int)size);
                // With no red pixels found, a square of side 2×size centred on the click is used
                // instead.
                rectangle = found ?? SKRect.Create(_start.X - size, _start.Y - size, size * 2, size * 2);
            }
            // The layer is made to cover the whole document before writing, so the rectangle can
            // reach past its old bounds.
            layer.EnsureCovers(Doc.Bounds);
            var surface = layer.GetWritableSurface();
            var rect = SKRectI.Round(rectangle);
            // Adds 2 px on every side, so a 10×10 rectangle becomes 14×14.
            rect.Inflate(2, 2);
            SmartSelection.RemoveRedEye(surface.Bitmap, layer.Offset, rect, PupilSize, Darken);
            PushHistory(Strings.RetouchTools_RedEye);
            Host.InvalidateCanvas(rect);
        }

        /// <summary>
        /// Scans every pixel of a (2·radius+1) square in document space, converting to layer
        /// coordinates through the layer offset. The result is the bounding box of all matching
        /// pixels, not only those connected to the centre, with right and bottom made exclusive by
        /// the +1.
        /// </summary>
        private static SKRect? FindRedRegion(RasterLayer layer, SKPointI center, int radius)
        {
            var bitmap = layer.Surface.Bitmap;
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            bool found = false;
            for (int y = center.Y - radius; y <= center.Y + radius; y++)
            {
                for (int x = center.X - radius; x <= center.X + radius; x++)
                {
                    var pixel = ImageOps.GetPixel(bitmap, x - layer.Offset.X, y - layer.Offset.Y);
                    ColorMath.Unpack(pixel, out float red, out float green, out float blue, out _);
                    // A pixel counts as red when red is above 0.3 and exceeds the mean of green
                    // and blue by more than 0.15: (0.8, 0.2, 0.2) passes with 0.6, (0.5, 0.4, 0.3)
                    // fails with 0.15.
                    if (red <= 0.3f || red - (green + blue) / 2f <= 0.15f) continue;
                    found = true;
                    left = MathF.Min(left, x);
                    top = MathF.Min(top, y);
                    right = MathF.Max(right, x);
                    bottom = MathF.Max(bottom, y);
                }
            }
            return found ? new SKRect(left, top, right + 1, bottom + 1) : (SKRect?)null;
        }

        public override void DrawOverlay(OverlayContext context)
        {
            // The rectangle appears only once the pointer has moved more than 2 units from the
            // start.
            if (_dragging && SKPoint.Distance(_start, _end) > 2)
                context.Rect(DragRect(_start, _end), null);
        }

        public override void BuildOptions(OptionsBuilder options)
        {
            options.Number(Strings.RetouchTools_PupilSizeColon, 1, 100,
                () => PupilSize, v => PupilSize = (float)v, suffix: "%");
            options.Number(Strings.RetouchTools_DarkenAmountColon, 1, 100,
                () => Darken, v => Darken = (float)v, suffix: "%");
        }
    }
}
