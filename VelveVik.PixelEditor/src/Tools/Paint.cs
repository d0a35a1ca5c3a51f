/*
 * Brush-style tools share one stroke lifecycle. A press calls Begin, which gets a Painter from the
 * editor and configures it from settings. Moves stamp points or draw lines into it, and Flush
 * sends each new dirty rectangle to the canvas. Release calls End, which commits the edit under
 * the tool's name if any pixel changed and reverts it otherwise; Cancel drops the Painter and
 * reverts. The Painter property is the only per-stroke state in the base class. Subclasses differ
 * in how they feed it: freehand points, line segments, timed random stamps, a flood-filled region,
 * or a gradient redrawn on each move.
 */
using Avalonia.Input;
using Avalonia.Threading;
using System.Collections.Generic;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI;
using SkiaSharp;
using System;

namespace VelveVik.PixelEditor.Tools
{
    public abstract class PaintToolBase : ToolBase
    {
        protected PaintToolBase(PixelEditorWindow editor, ToolId id, string name, string hint, string icon, Key shortcut) : base(editor, id, name, hint, icon, shortcut)
        {
        }

        /// <summary>
        /// Non-null only between a successful Begin and the next End or Cancel; stroke methods
        /// check it first, so events that arrive without a started stroke are ignored.
        /// </summary>
        protected Painter Painter { get; private set; }

        protected virtual int Size => Settings.BrushSize;

        public override SKPointI[] PreviewTip => Tip;

        public override bool HasPendingEdit => Painter != null;

        /// <summary>
        /// A custom tip on the editor overrides the size and round settings; otherwise the tip is
        /// rebuilt on each read from Size (which a subclass can redirect) and BrushRound.
        /// </summary>
        protected virtual SKPointI[] Tip => Editor.CustomTip ?? Raster.BrushTip(Size, Settings.BrushRound);

        protected virtual void Configure(Painter painter, ToolPointer p)
        {
            painter.Tip = Tip;
            painter.Ink = Settings.Ink;
            // Converts percent to a 0-255 value with integer math after clamping to 1-100: 100
            // gives 255, 50 gives 12750/100 = 127, and 1 gives 255/100 = 2.
            painter.Opacity = Math.Clamp(Settings.Opacity, 1, 100) * 255 / 100;
            painter.Pattern = Settings.Pattern;
        }

        protected bool Begin(ToolPointer p)
        {
            // The button is passed to the editor when the painter is created; a null result means
            // no painter could be made, and the caller must not draw.
            Painter = Editor.CreatePainter(p.Right);
            if (Painter == null) return false;
            Configure(Painter, p);
            return true;
        }

        protected void Flush()
        {
            if (Painter == null) return;
            // TakeDirty gives the area to repaint for this flush, separate from TotalDirty, which
            // End checks for the whole stroke; an empty rectangle requests no repaint.
            SKRectI dirty = Painter.TakeDirty();
            if (!dirty.IsEmpty) Editor.InvalidateCanvas(dirty);
        }

        protected void End()
        {
            if (Painter == null) return;
            // A stroke that changed no pixels is reverted rather than committed, so an empty
            // stroke (for example one entirely off the image) leaves nothing behind.
            bool painted = !Painter.TotalDirty.IsEmpty;
            if (painted)
            {
                // Erase, Lighten and Darken do not lay down Painter.Color, so only the other inks
                // add that color to the recent colors.
                switch (Painter.Ink)
                {
                    case Ink.Erase:
                    case Ink.Lighten:
                    case Ink.Darken:
                        break;
                    default:
                        Editor.AddRecentColor(Painter.Color);
                        break;
                }
            }
            // Painter is cleared before Commit or RevertEdit, so HasPendingEdit already reports
            // false while the editor finishes the edit.
            Painter = null;
            if (painted) Editor.Commit(Name);
            else Editor.RevertEdit();
        }

        public override void Cancel()
        {
            if (Painter == null) return;
            Painter = null;
            Editor.RevertEdit();
        }

        /// <summary>
        /// Builds the shared brush panel: the brush picker, then either a clear button for a custom
        /// tip or the size and round/square controls, then opacity, the optional ink combo and the
        /// pattern. Pass ink false for tools whose Configure sets the ink itself.
        /// </summary>
        protected void BrushOptions(OptionsBuilder options, bool ink = true)
        {
            options.Root.Children.Add(BrushLibrary.CreatePicker(Editor));
            if (Editor.CustomTip != null)
            {
                options.Label(Strings.Options_CustomBrush);
                options.Button(Strings.Options_ClearCustomBrush, () =>
                {
                    // Clearing the custom tip changes which controls apply and what the preview
                    // tip looks like, so the options panel is rebuilt and the canvas repainted.
                    Editor.CustomTip = null;
                    Editor.RefreshOptions();
                    Editor.Canvas.InvalidateVisual();
                }, primary: false);
            }
            else
            {
                options.Number(Strings.Options_Size, 1, 64, Settings.BrushSize, v => Settings.BrushSize = v, "px");
                options.Choice(new[] { ("pixel-editor/tip-round", Strings.Options_RoundTip, true), ("pixel-editor/tip-square", Strings.Options_SquareTip, false) }, Settings.BrushRound, v => Settings.BrushRound = v);
            }
            options.Separator();
            options.Number(Strings.Options_Opacity, 1, 100, Settings.Opacity, v => Settings.Opacity = v, "%");
            if (ink)
                options.Combo<Ink>(Strings.Options_Ink, EnumNames.Inks, Settings.Ink, v => Settings.Ink = v);
            options.Combo<BrushPattern>(Strings.Options_Pattern, EnumNames.Patterns, Settings.Pattern, v => Settings.Pattern = v);
        }
    }

    public sealed class PencilTool : PaintToolBase
    {
        /// <summary>
        /// Pixels stamped in the current stroke, in order; the pixel-perfect rule in AddPoint
        /// examines the last two entries.
        /// </summary>
        private readonly List<SKPointI> _points = new();
        /// <summary>
        /// End pixel of the previous stroke; it outlives the stroke so that a Shift-press can draw
        /// a straight line from it.
        /// </summary>
        private SKPointI? _last;

        public PencilTool(PixelEditorWindow editor) : base(editor, ToolId.Pencil, Strings.Tool_Pencil, Strings.Tool_Pencil_Hint, "pixel-editor/pencil", Key.B) { }

        public override void Down(ToolPointer p)
        {
            if (!Begin(p)) return;
            _points.Clear();
            // With Shift held after an earlier stroke, the press joins the two with a line;
            // without a previous stroke it just stamps the pressed pixel.
            if (p.Shift && _last is { } last)
                Painter.Line(last.X, last.Y, p.X, p.Y);
            else
                Painter.Stamp(p.X, p.Y);
            // Only the pressed pixel is recorded, even after a Shift line, so later moves continue
            // from here.
            _points.Add(p.Pixel);
            Flush();
        }

        public override void Move(ToolPointer p)
        {
            if (Painter == null || _points.Count == 0) return;
            SKPointI last = _points[^1];
            if (last == p.Pixel) return;
            bool first = true;
            // Raster.Line visits each pixel from the last recorded point to the pointer. The first
            // visited pixel is that last point, already stamped, so it is skipped; every other
            // pixel goes through AddPoint one at a time so the pixel-perfect rule sees every step.
            Raster.Line(last.X, last.Y, p.X, p.Y, (x, y) =>
            {
                if (first) first = false;
                else AddPoint(new SKPointI(x, y));
            });
            Flush();
        }

        private void AddPoint(SKPointI point)
        {
            // With pixel-perfect on and a 1-pixel brush, L-shaped elbows are removed: if a-to-b is
            // a straight step, b-to-point is a straight step, and a and point differ on both axes,
            // then b is a corner. Example: a=(0,0), b=(1,0), point=(1,1) passes every test, so b's
            // stamp is undone with RestoreStamp and b is dropped, leaving a clean diagonal from
            // (0,0) to (1,1).
            if (Settings.PixelPerfect && Size == 1 && _points.Count >= 2)
            {
                SKPointI a = _points[^2], b = _points[^1];
                if ((a.X == b.X || a.Y == b.Y) && (point.X == b.X || point.Y == b.Y) && (a.X != point.X && a.Y != point.Y))
                {
                    Painter.RestoreStamp(b.X, b.Y);
                    _points.RemoveAt(_points.Count - 1);
                }
            }
            Painter.Stamp(point.X, point.Y);
            _points.Add(point);
        }

        public override void Up(ToolPointer p)
        {
            if (Painter == null) return;
            // Keeps the end of this stroke for the next Shift-press, falling back to the release
            // pixel if nothing was recorded.
            _last = _points.Count > 0 ? _points[^1] : p.Pixel;
            End();
        }

        public override void BuildOptions(OptionsBuilder options)
        {
            BrushOptions(options);
            options.Separator();
            options.Check(Strings.Options_PixelPerfect, Settings.PixelPerfect, v => Settings.PixelPerfect = v, Strings.Options_PixelPerfect_Tip);
        }
    }

    /// <summary>
    /// Erases along the drag using its own EraserSize setting. Configure forces Erase ink and a
    /// solid pattern after the base settings, so the ink and pattern options do not affect it.
    /// </summary>
    public sealed class EraserTool : PaintToolBase
    {
        private SKPointI _previous;

        public EraserTool(PixelEditorWindow editor) : base(editor, ToolId.Eraser, Strings.Tool_Eraser, Strings.Tool_Eraser_Hint, "pixel-editor/eraser", Key.E) { }

        protected override int Size => Settings.EraserSize;

        protected override void Configure(Painter painter, ToolPointer p)
        {
            base.Configure(painter, p);
            painter.Ink = Ink.Erase;
            painter.Pattern = BrushPattern.Solid;
        }

        public override void Down(ToolPointer p)
        {
            if (!Begin(p)) return;
            Painter.Stamp(p.X, p.Y);
            _previous = p.Pixel;
            Flush();
        }

        public override void Move(ToolPointer p)
        {
            // A line is drawn only when the pointer reaches a new pixel; the line from the
            // previous pixel fills the gaps when the pointer jumps several pixels between events.
            if (Painter == null || p.Pixel == _previous) return;
            Painter.Line(_previous.X, _previous.Y, p.X, p.Y);
            _previous = p.Pixel;
            Flush();
        }

        public override void Up(ToolPointer p) => End();

        public override void BuildOptions(OptionsBuilder options)
        {
            options.Number(Strings.Options_Size, 1, 64, Settings.EraserSize, v => Settings.EraserSize = v, "px");
            // The round/square choice writes the same BrushRound setting the brush tools use,
            // while the size is kept apart in EraserSize.
            options.Choice(new[] { ("pixel-editor/tip-round", Strings.Options_RoundTip, true), ("pixel-editor/tip-square", Strings.Options_SquareTip, false) }, Settings.BrushRound, v => Settings.BrushRound = v);
            options.Separator();
            options.Number(Strings.Options_Opacity, 1, 100, Settings.Opacity, v => Settings.Opacity = v, "%");
        }
    }

    /// <summary>
    /// Sprays random stamps around the pointer on a 40 ms timer while the button is held, so paint
    /// builds up even while the pointer is still; Move only moves the spray center.
    /// </summary>
    public sealed class SprayTool : PaintToolBase
    {
        private readonly Random _random = new();
        private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(40) };
        private SKPointI _position;

        public SprayTool(PixelEditorWindow editor) : base(editor, ToolId.Spray, Strings.Tool_Spray, Strings.Tool_Spray_Hint, "pixel-editor/spray", Key.B)
        {
            _timer.Tick += (_, _) => Emit();
        }

        /// <summary>
        /// The preview is a round disc with a diameter of twice the spray radius, at least 1,
        /// rather than the brush tip.
        /// </summary>
        public override SKPointI[] PreviewTip => Raster.BrushTip(Math.Max(1, Settings.SprayRadius * 2), true);

        private void Emit()
        {
            if (Painter == null) return;
            int radius = Math.Max(1, Settings.SprayRadius);
            // The particle count grows with the radius: density 50 at radius 16 gives 50*16/8 =
            // 100 stamps per tick; density 1 at radius 4 gives 0, raised to 1.
            int particles = Math.Max(1, Settings.SprayDensity * radius / 8);
            for (int i = 0; i < particles; i++)
            {
                double angle = _random.NextDouble() * Math.PI * 2;
                // Taking the square root of a uniform value spreads points evenly over the disc's
                // area; a plain uniform distance would crowd them toward the center.
                double distance = Math.Sqrt(_random.NextDouble()) * radius;
                Painter.Stamp(_position.X + (int)Math.Round(Math.Cos(angle) * distance), _position.Y + (int)Math.Round(Math.Sin(angle) * distance));
            }
            Flush();
        }

        public override void Down(ToolPointer p)
        {
            if (!Begin(p)) return;
            _position = p.Pixel;
            // Emits once immediately, so a quick click sprays before the first timer tick.
            Emit();
            _timer.Start();
        }

        public override void Move(ToolPointer p) => _position = p.Pixel;

        public override void Up(ToolPointer p)
        {
            // The timer stops before End so no later tick draws into a finished stroke; Emit's
            // null check covers a tick that still fires.
            _timer.Stop();
            End();
        }

        public override void Cancel()
        {
            _timer.Stop();
            base.Cancel();
        }

        public override void BuildOptions(OptionsBuilder options)
        {
            options.Number(Strings.Options_Radius, 1, 64, Settings.SprayRadius, v => Settings.SprayRadius = v, "px");
            options.Number(Strings.Options_Density, 1, 100, Settings.SprayDensity, v => Settings.SprayDensity = v);
            options.Separator();
            BrushOptions(options, true);
        }
    }

    public sealed class ShadeTool : PaintToolBase
    {
        private SKPointI _previous;

        public ShadeTool(PixelEditorWindow editor) : base(editor, ToolId.Shade, Strings.Tool_Shade, Strings.Tool_Shade_Hint, "pixel-editor/shade", Key.O) { }

        protected override void Configure(Painter painter, ToolPointer p)
        {
            base.Configure(painter, p);
            // The right button lightens and the left darkens, whatever the ink setting, which is
            // why BuildOptions hides the ink combo.
            painter.Ink = p.Right ? Ink.Lighten : Ink.Darken;
        }

        public override void Down(ToolPointer p)
        {
            if (!Begin(p)) return;
            Painter.Stamp(p.X, p.Y);
            _previous = p.Pixel;
            Flush();
        }

        public override void Move(ToolPointer p)
        {
            if (Painter == null || p.Pixel == _previous) return;
            Painter.Line(_previous.X, _previous.Y, p.X, p.Y);
            _previous = p.Pixel;
            Flush();
        }

        public override void Up(ToolPointer p) => End();

        public override void BuildOptions(OptionsBuilder options)
        {
            BrushOptions(options, ink: false);
            options.Separator();
            options.Label(Strings.Options_ShadeHint);
        }
    }

    public sealed class ColorReplaceTool : PaintToolBase
    {
        private SKPointI _previous;

        public ColorReplaceTool(PixelEditorWindow editor) : base(editor, ToolId.ColorReplace, Strings.Tool_ColorReplace, Strings.Tool_ColorReplace_Hint, "pixel-editor/color-replace", Key.O) { }

        protected override void Configure(Painter painter, ToolPointer p)
        {
            base.Configure(painter, p);
            painter.Ink = Ink.ReplaceColor;
            // SecondaryColor is the foreground color on a right-press and the background color
            // otherwise; Tolerance shares the bucket's FillTolerance setting, offered as 0-255.
            painter.SecondaryColor = p.Right ? Editor.ForegroundColor : Editor.BackgroundColor;
            painter.Tolerance = Settings.FillTolerance;
        }

        public override void Down(ToolPointer p)
        {
            if (!Begin(p)) return;
            Painter.Stamp(p.X, p.Y);
            _previous = p.Pixel;
            Flush();
        }

        public override void Move(ToolPointer p)
        {
            if (Painter == null || p.Pixel == _previous) return;
            Painter.Line(_previous.X, _previous.Y, p.X, p.Y);
            _previous = p.Pixel;
            Flush();
        }

        public override void Up(ToolPointer p) => End();

        public override void BuildOptions(OptionsBuilder options)
        {
            BrushOptions(options, ink: false);
            options.Separator();
            options.Number(Strings.Options_Tolerance, 0, 255, Settings.FillTolerance, v => Settings.FillTolerance = v);
        }
    }

    public sealed class BucketTool : PaintToolBase
    {
        public BucketTool(PixelEditorWindow editor) : base(editor, ToolId.Bucket, Strings.Tool_Bucket, Strings.Tool_Bucket_Hint, "pixel-editor/bucket", Key.G) { }

        public override SKPointI[] PreviewTip => null;

        public override void Down(ToolPointer p)
        {
            // Presses outside the sprite bounds return before a painter is created, so no edit is
            // opened.
            if (Sprite == null || !Sprite.Bounds.Contains(p.X, p.Y)) return;
            if (!Begin(p)) return;
            // The tip is reduced to one pixel and symmetry is turned off before filling,
            // overriding the brush tip that Configure set.
            Painter.Tip = new[] { new SKPointI(0, 0) };
            Painter.Symmetry = SymmetryMode.None;
            // With FillAllLayers the region is found on a flattened image of the active frame,
            // otherwise on the painter's Original pixels. Tolerance, contiguity, diagonal
            // spreading and the selection data (null when nothing is selected) shape the per-pixel
            // flags.
            bool[] region = Raster.FloodRegion(Settings.FillAllLayers ? Compositor.Flatten(Sprite, Sprite.ActiveFrame) : Painter.Original,
                p.X, p.Y, Settings.FillTolerance, Settings.FillContiguous, Settings.FillDiagonal, Sprite.Selection?.Data);
            Painter.FillRegion(region);
            // The whole fill happens on the press, so the edit is flushed and committed at once;
            // this class overrides no Move or Up handling.
            Flush();
            End();
        }

        public override void BuildOptions(OptionsBuilder options)
        {
            options.Number(Strings.Options_Tolerance, 0, 255, Settings.FillTolerance, v => Settings.FillTolerance = v);
            options.Check(Strings.Options_Contiguous, Settings.FillContiguous, v => Settings.FillContiguous = v, Strings.Options_Contiguous_Tip);
            options.Check(Strings.Options_Diagonal, Settings.FillDiagonal, v => Settings.FillDiagonal = v, Strings.Options_Diagonal_Tip);
            options.Check(Strings.Options_AllLayers, Settings.FillAllLayers, v => Settings.FillAllLayers = v, Strings.Options_AllLayers_Tip);
            options.Separator();
            options.Number(Strings.Options_Opacity, 1, 100, Settings.Opacity, v => Settings.Opacity = v, "%");
            options.Combo<Ink>(Strings.Options_Ink, EnumNames.Inks, Settings.Ink, v => Settings.Ink = v);
            options.Combo<BrushPattern>(Strings.Options_Pattern, EnumNames.Patterns, Settings.Pattern, v => Settings.Pattern = v);
        }
    }

    public sealed class GradientTool : PaintToolBase
    {
        /// <summary>
        /// Start and end are stored as pixel centers (plus 0.5) for the gradient math and the
        /// overlay line.
        /// </summary>
        private SKPoint _start;
        private SKPoint _end;
        private bool _right;

        public GradientTool(PixelEditorWindow editor) : base(editor, ToolId.Gradient, Strings.Tool_Gradient, Strings.Tool_Gradient_Hint, "pixel-editor/gradient", Key.G) { }

        public override SKPointI[] PreviewTip => null;

        public override void Down(ToolPointer p)
        {
            if (!Begin(p)) return;
            Painter.Symmetry = SymmetryMode.None;
            Painter.Pattern = BrushPattern.Solid;
            _right = p.Right;
            // The press draws nothing; if no Move follows, End finds no changed pixels and
            // reverts.
            _start = _end = new SKPoint(p.X + 0.5f, p.Y + 0.5f);
        }

        public override void Move(ToolPointer p)
        {
            if (Painter == null) return;
            // Shift constrains the end point's angle relative to the start pixel, which is cast
            // back to integers from its center coordinates.
            SKPointI point = p.Shift ? ConstrainAngle(new SKPointI((int)_start.X, (int)_start.Y), p.Pixel) : p.Pixel;
            _end = new SKPoint(point.X + 0.5f, point.Y + 0.5f);
            // Each move restores the original pixels first, so the gradient is redrawn from
            // scratch instead of over the previous preview.
            Painter.RestoreAll();
            // A left press runs from foreground to background and a right press the reverse; with
            // GradientToTransparent the end color is fully transparent instead.
            uint first = _right ? Editor.BackgroundColor : Editor.ForegroundColor;
            uint second = Settings.GradientToTransparent ? Argb.Transparent : (_right ? Editor.ForegroundColor : Editor.BackgroundColor);
            Painter.Gradient(_start.X, _start.Y, _end.X, _end.Y, first, second, Settings.GradientRadial, Settings.GradientDither);
            Flush();
        }

        public override void Up(ToolPointer p) => End();

        public override void DrawOverlay(OverlayContext overlay)
        {
            // The guide line shows only during a drag, while a Painter exists.
            if (Painter != null) overlay.Line(_start.X, _start.Y, _end.X, _end.Y);
        }

        public override void BuildOptions(OptionsBuilder options)
        {
            options.Choice(new[] { ("pixel-editor/gradient-linear", Strings.Options_Linear, false), ("pixel-editor/gradient-radial", Strings.Options_Radial, true) }, Settings.GradientRadial, v => Settings.GradientRadial = v);
            options.Combo<DitherMode>(Strings.Options_Dither, EnumNames.Dithers, Settings.GradientDither, v => Settings.GradientDither = v);
            options.Check(Strings.Options_ToTransparent, Settings.GradientToTransparent, v => Settings.GradientToTransparent = v, Strings.Options_ToTransparent_Tip);
            options.Separator();
            options.Number(Strings.Options_Opacity, 1, 100, Settings.Opacity, v => Settings.Opacity = v, "%");
        }
    }
}
