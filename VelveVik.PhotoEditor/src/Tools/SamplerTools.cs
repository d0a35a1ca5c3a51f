/*
 * Two colour-picking tools. The eyedropper samples while the left button is held, writing each
 * sample live to the foreground colour, or to the background colour when Alt was down at the
 * press. It shows the value in the status bar and draws a ring comparing the sample with the
 * stored colour. The colour sampler keeps a list of up to ten points on the document: a click on
 * empty space adds one snapped to a pixel centre, a click on an existing point drags it, and
 * Alt-click deletes it. Each add, move, delete or clear is pushed to history.
 */
using Avalonia.Media;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using System;
using System.Linq;

namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>Eyedropper tool that samples the canvas colour (left = foreground, alt = background).</summary>
    public sealed class EyedropperTool : ToolBase
    {
        private SKColor? _preview;
        private SKPoint _position;
        private bool _dragging;
        /// <summary>
        /// Chosen at the press from Alt and kept for the whole drag.
        /// </summary>
        private bool _background;

        public int SampleSize { get; set; } = 1;
        public bool AllLayers { get; set; } = true;
        public bool ShowRing { get; set; } = true;

        public EyedropperTool(IEditorHost host) : base(host) { }

        public override ToolId Id => ToolId.Eyedropper;
        public override string Name => Strings.SamplingTools_EyedropperTool;
        public override string Hint => Strings.SamplingTools_EyedropperHint;
        public override ToolCursor Cursor => ToolCursor.Eyedropper;

        public override void PointerDown(ToolInput input)
        {
            if (Doc == null || !input.LeftButton) return;
            _dragging = true;
            _background = input.Alt;
            Sample(input);
        }

        public override void PointerMove(ToolInput input)
        {
            if (_dragging) Sample(input);
        }

        public override void PointerUp(ToolInput input)
        {
            _dragging = false;
            // Clearing the preview hides the ring until the next press.
            _preview = null;
            Host.InvalidateOverlay();
        }

        private void Sample(ToolInput input)
        {
            // Points outside the document yield null, so dragging off the canvas leaves the last
            // colour in place.
            if (SampleAt(input.DocPixel) is not { } color) return;
            _preview = color;
            _position = input.Doc;
            if (_background) Host.Background = color;
            else Host.Foreground = color;
            Host.SetStatus($"R: {color.Red}  G: {color.Green}  B: {color.Blue}  #{ColorMath.ToHex(color)}");
            Host.InvalidateOverlay();
        }

        /// <summary>The sampled colour at a document pixel — the composite (or the current layer) with an averaged sample size.</summary>
        public SKColor? SampleAt(SKPointI p)
        {
            // Returns null when there is no document or the point is outside it.
            if (Doc == null || p.X < 0 || p.Y < 0 || p.X >= Doc.Width || p.Y >= Doc.Height) return null;
            // When sampling all layers, the view's cached composite is used if present; otherwise
            // the host builds a sample image, which is disposed after averaging.
            if (AllLayers && Host.View?.Composite is { } composite)
                return ImageOps.SampleAverage(composite, p.X, p.Y, SampleSize);
            using var sample = Host.GetSampleImage(AllLayers);
            return ImageOps.SampleAverage(sample, p.X, p.Y, SampleSize);
        }

        public override void DrawOverlay(OverlayContext context)
        {
            if (!_dragging || !ShowRing) return;
            if (_preview is not { } color) return;

            // The ring is drawn in screen space around the pointer's document position.
            var center = context.ToScreen(_position);
            // Alpha is forced to 255 so a translucent sample still shows as a solid colour in the
            // ring.
            var areaColor = Color.FromArgb(255, color.Red, color.Green, color.Blue);
            var colorToSave = _background ? Host.Background : Host.Foreground;
            var newColor = Color.FromRgb(colorToSave.Red, colorToSave.Green, colorToSave.Blue);
            // A grey band 22 wide underlies both half-arcs, which are 18 wide, leaving a grey
            // border on each edge.
            context.Drawing.DrawEllipse(null, new Pen(new SolidColorBrush(Color.FromRgb(128, 128, 128), 1), 22), center, 46, 46);
            // With screen Y pointing down, 180–360° is the upper half (sampled colour) and 0–180°
            // is the lower half (the stored foreground or background colour).
            context.Drawing.DrawGeometry(null, new Pen(new SolidColorBrush(areaColor, 1), 18), new ArcGeometry(center, 46, 180, 360));
            context.Drawing.DrawGeometry(null, new Pen(new SolidColorBrush(newColor, 1), 18), new ArcGeometry(center, 46, 0, 180));
        }

        // An arc segment drawn as a polyline.
        private sealed class ArcGeometry : StreamGeometry
        {
            /// <summary>
            /// Builds an open, unfilled polyline of 40 straight segments (41 points) from
            /// startDegrees to endDegrees along the circle.
            /// </summary>
            public ArcGeometry(Avalonia.Point center, double radius, double startDegrees, double endDegrees)
            {
                using var context = Open();
                const int steps = 40;
                for (int i = 0; i <= steps; i++)
                {
                    double angle = (startDegrees + (endDegrees - startDegrees) * i / steps) * Math.PI / 180.0;
                    var point = new Avalonia.Point(center.X + Math.Cos(angle) * radius, center.Y + Math.Sin(angle) * radius);
                    if (i == 0) context.BeginFigure(point, false);
                    else context.LineTo(point);
                }
                context.EndFigure(false);
            }
        }

        public override void BuildOptions(OptionsBuilder options)
        {
            options.Combo(Strings.Tools_SampleSizeColon, new[]
            {
                (Strings.Tools_PointSample, 1),
                (string.Format(Strings.Tools_SampleAverage, 3), 3),
                (string.Format(Strings.Tools_SampleAverage, 5), 5),
                (string.Format(Strings.Tools_SampleAverage, 11), 11),
                (string.Format(Strings.Tools_SampleAverage, 31), 31),
                (string.Format(Strings.Tools_SampleAverage, 51), 51),
                (string.Format(Strings.Tools_SampleAverage, 101), 101)
            }, () => SampleSize, v => SampleSize = v, width: 140);
            options.Combo(Strings.SamplingTools_SampleColon, new[] { (Strings.SamplingTools_CurrentLayer, false), (Strings.EditorCommands_AllLayers, true) },
                () => AllLayers, v => AllLayers = v, width: 130);
            options.Check(Strings.SamplingTools_ShowSamplingRing, () => ShowRing, v => ShowRing = v);
        }
    }

    /// <summary>Color sampler tool — places persistent sample points that show the colour underneath.</summary>
    public sealed class ColorSamplerTool : ToolBase
    {
        private ColorSamplerPoint? _dragging;

        public int SampleSize { get; set; } = 1;

        public ColorSamplerTool(IEditorHost host) : base(host) { }

        public override ToolId Id => ToolId.ColorSampler;
        public override string Name => Strings.SamplingTools_ColorSamplerTool;
        public override string Hint => Strings.SamplingTools_ColorSamplerHint;

        /// <summary>
        /// Compares distance in screen pixels (document distance × zoom) with 8, and returns the
        /// first sampler in list order within range.
        /// </summary>
        private ColorSamplerPoint? Hit(SKPoint p)
        {
            var doc = Doc;
            if (doc == null) return null;
            const float tolerance = 8f;
            return doc.Samplers.FirstOrDefault(s => SKPoint.Distance(s.Position, p) * Host.View.Zoom < tolerance);
        }

        public override void PointerDown(ToolInput input)
        {
            if (Doc == null || !input.LeftButton) return;
            var hit = Hit(input.Doc);
            // Alt only deletes when a sampler is hit; Alt on empty space still adds a new sampler.
            if (hit != null && input.Alt)
            {
                Doc.Samplers.Remove(hit);
                PushHistory(Strings.SamplingTools_DeleteColorSampler);
                Host.InvalidateOverlay();
            }
            else if (hit != null)
            {
                _dragging = hit;
            }
            else
            {
                // At most 10 samplers; a click on empty space beyond that only shows a message.
                if (Doc.Samplers.Count >= 10)
                {
                    Host.ShowMessage(Strings.SamplingTools_MaxSamplers);
                    return;
                }
                Doc.Samplers.Add(new ColorSamplerPoint
                {
                    Position = new SKPoint(MathF.Floor(input.Doc.X) + 0.5f, MathF.Floor(input.Doc.Y) + 0.5f)
                });
                PushHistory(Strings.SamplingTools_ColorSampler);
                Host.InvalidateOverlay();
            }
        }

        public override void PointerMove(ToolInput input)
        {
            if (_dragging == null) return;
            _dragging.Position = new SKPoint(MathF.Floor(input.Doc.X) + 0.5f, MathF.Floor(input.Doc.Y) + 0.5f);
            Host.InvalidateOverlay();
            // Panels are refreshed during the drag so the colour readouts follow the point.
            Host.RefreshPanels();
        }

        public override void PointerUp(ToolInput input)
        {
            if (_dragging == null) return;
            _dragging = null;
            // One history entry is pushed per drag on release, even if the point did not move.
            PushHistory(Strings.SamplingTools_MoveColorSampler);
        }

        public override void BuildOptions(OptionsBuilder options)
        {
            options.Combo(Strings.Tools_SampleSizeColon, new[]
            {
                (Strings.Tools_PointSample, 1),
                (string.Format(Strings.Tools_SampleAverage, 3), 3),
                (string.Format(Strings.Tools_SampleAverage, 5), 5)
            }, () => SampleSize, v => SampleSize = v, width: 130);
            options.Button(Strings.AnnotationTools_ClearAll, () =>
            {
                // Clearing an empty list pushes no history entry.
                if (Doc == null || Doc.Samplers.Count == 0) return;
                Doc.Samplers.Clear();
                PushHistory(Strings.SamplingTools_ClearColorSamplers);
                Host.InvalidateOverlay();
            });
        }
    }
}
