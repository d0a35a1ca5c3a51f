/*
 * Measures the distance and angle between two document points, and can rotate the image by that
 * angle. A press near either endpoint grabs it; a press elsewhere starts a new measurement with
 * both points at the press and drags the end. Each move updates the grabbed point, holding Shift
 * constrains it relative to the other one, and the options label refreshes live. Straighten folds
 * the angle into ±45° before rotating the canvas or the background layer.
 */
using Avalonia.Media;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Commands;
using SkiaSharp;
using System;

namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>Ruler tool — measure distance and angle; can straighten the layer by the angle.</summary>
    public sealed class RulerTool : ToolBase
    {
        private SKPoint? _a, _b;
        private int _dragging; // 0 none, 1 start handle, 2 end handle

        public RulerTool(IEditorHost host) : base(host) { }

        public override ToolId Id => ToolId.Ruler;
        public override string Name => Strings.RulerTool_Name;
        public override string Hint => Strings.RulerTool_Hint;

        public bool UseMeasurementScale { get; set; }

        public float Angle
        {
            get
            {
                if (_a is not { } a || _b is not { } b) return 0;
                // The sign is flipped because document Y grows downward, so counter-clockwise on
                // screen is positive: a=(0,0), b=(10,−10) gives atan2 = −45° and an Angle of 45°.
                return -MathF.Atan2(b.Y - a.Y, b.X - a.X) * 180f / MathF.PI;
            }
        }

        public float Length => _a is { } a && _b is { } b ? SKPoint.Distance(a, b) : 0;

        public override void PointerDown(ToolInput input)
        {
            if (Doc == null || !input.LeftButton) return;
            // An 8-pixel screen tolerance expressed in document units: at zoom 2 it is 4 document
            // pixels.
            float tolerance = 8f / (float)Host.View.Zoom;
            // The start handle is tested first, so it wins when both handles lie within the
            // tolerance.
            if (_a is { } a && SKPoint.Distance(a, input.Doc) < tolerance) { _dragging = 1; return; }
            if (_b is { } b2 && SKPoint.Distance(b2, input.Doc) < tolerance) { _dragging = 2; return; }
            _b = input.Doc;
            _a = input.Doc;
            _dragging = 2;
        }

        public override void PointerMove(ToolInput input)
        {
            if (_dragging == 0) return;
            // The anchor is the endpoint not being dragged; both points exist here because a drag
            // is only set after they are assigned.
            var anchor = _dragging == 1 ? _b!.Value : _a!.Value;
            var point = input.Shift ? Constrain45(anchor, input.Doc) : input.Doc;
            if (_dragging == 1) _a = point; else _b = point;
            Host.RefreshOptions();
            Host.InvalidateOverlay();
        }

        public override void PointerUp(ToolInput input) => _dragging = 0;

        public override void DrawOverlay(OverlayContext context)
        {
            if (_a is not { } a || _b is not { } b) return;
            context.Line(a, b, new Pen(Brushes.White));
            context.Handle(a, false, 6);
            context.Handle(b, false, 6);
            context.Text(b, $"{Length:0.0} px  {Angle:0.0}°");
        }

        public override void BuildOptions(OptionsBuilder options)
        {
            var a = _a.GetValueOrDefault();
            var b = _b.GetValueOrDefault();
            // With no measurement, GetValueOrDefault yields (0,0) for both points, so every value
            // reads 0.
            options.Label($"X: {a.X:0.0}   Y: {a.Y:0.0}   W: {b.X - a.X:0.0}   H: {b.Y - a.Y:0.0}   A: {Angle:0.0}°   L1: {Length:0.0}");
            options.Separator();
            options.Check(Strings.RulerTool_UseMeasurementScale, () => UseMeasurementScale, v => UseMeasurementScale = v);
            options.Button(Strings.EditorCommands_StraightenLayer, Straighten, Strings.RulerTool_StraightenTip);
            options.Button(Strings.EditorCommands_Clear, () => { _a = _b = null; Host.RefreshOptions(); Host.InvalidateOverlay(); });
        }

        /// <summary>Rotates the canvas (or the background layer) by the measured angle.</summary>
        private void Straighten()
        {
            // Points less than 1 px apart are ignored.
            if (Doc == null || _a == null || _b == null || Length < 1f) return;
            float angle = Angle;
            while (angle > 45) angle -= 90;
            while (angle < -45) angle += 90;
            // The last argument is true only when the active layer is a background raster layer.
            EditorCommands.RotateCanvasOrLayer(Host, angle, Doc.ActiveLayer is RasterLayer { IsBackground: true });
            _a = _b = null;
            Host.RefreshOptions();
        }
    }
}
