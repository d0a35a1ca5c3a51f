/*
 * Builds a lookup table of small vector icons, keyed by names that start with "velvevik:". Each
 * icon is an array of Shape objects. GetShapes checks the prefix, builds the whole table on the
 * first valid request and then looks the name up. Callers draw the returned shapes in array order
 * by calling Draw on each one with a foreground brush. The Stroke and Fill helpers turn a geometry
 * into an outlined or filled Shape, and shapes without their own brush take the caller's
 * foreground.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace VelveVik.AvaloniaUI.Theming;

public static class VelveVikIcons
{
    /// <summary>
    /// GetShapes only searches the table for names with the "velvevik:" prefix, so any new key
    /// needs that prefix and a matching entry in CreateIcons.
    /// </summary>
    public const string tool_arrow = "velvevik:tool-arrow";
    public const string tool_blur = "velvevik:tool-blur";
    public const string tool_clone = "velvevik:tool-clone";
    public const string tool_crop = "velvevik:tool-crop";
    public const string tool_cursor = "velvevik:tool-cursor";
    public const string tool_cut_out = "velvevik:tool-cut-out";
    public const string tool_ellipse = "velvevik:tool-ellipse";
    public const string tool_emoji = "velvevik:tool-emoji";
    public const string tool_emoji_sunglasses = "velvevik:tool-emoji-sunglasses";
    public const string tool_freehand = "velvevik:tool-freehand";
    public const string tool_highlight = "velvevik:tool-highlight";
    public const string tool_image = "velvevik:tool-image";
    public const string tool_line = "velvevik:tool-line";
    public const string tool_magnify = "velvevik:tool-magnify";
    public const string tool_pixelate = "velvevik:tool-pixelate";
    public const string tool_rectangle = "velvevik:tool-rectangle";
    public const string tool_region = "velvevik:tool-region";
    public const string tool_select = "velvevik:tool-select";
    public const string tool_smart_eraser = "velvevik:tool-smart-eraser";
    public const string tool_speech_balloon = "velvevik:tool-speech-balloon";
    public const string tool_spotlight = "velvevik:tool-spotlight";
    public const string tool_step = "velvevik:tool-step";
    public const string tool_text = "velvevik:tool-text";

    /// <summary>
    /// Shapes given this fixed yellow brush ignore the foreground brush passed to Draw, so the
    /// highlighter bar keeps its colour in any theme.
    /// </summary>
    private static readonly IBrush HighlighterInk = new ImmutableSolidColorBrush(Color.FromRgb(0xFF, 0xD6, 0x0A));
    /// <summary>
    /// The icon coordinates in CreateIcons are laid out within a square of this many units.
    /// </summary>
    internal const double GridSize = 24;

    /// <summary>
    /// Stays null until the first GetShapes call with a prefixed name, and is reused after that.
    /// </summary>
    private static Dictionary<string, Shape[]>? _icons;

    /// <summary>
    /// Returns null for a null name, for a name without the prefix (an ordinal, case-sensitive
    /// check) and for a prefixed name that has no entry. Unprefixed names return before the table
    /// is built.
    /// </summary>
    internal static Shape[]? GetShapes(string icon)
    {
        if (icon is null || !icon.StartsWith("velvevik:", StringComparison.Ordinal))
        {
            return null;
        }

        _icons ??= CreateIcons();

        // GetValueOrDefault gives null rather than throwing when the key is absent.
        return _icons.GetValueOrDefault(icon);
    }

    private static Dictionary<string, Shape[]> CreateIcons()
    {
        // Within each entry, shapes paint in list order, so later shapes cover earlier ones.
        // Indexer-style initialisers overwrite a duplicate key instead of throwing. Fill with an
        // outline also strokes the same geometry in the same brush, and dash arrays are given in
        // grid units.
        return new Dictionary<string, Shape[]>
        {
            [tool_arrow] =
            [
                Stroke(Path("M4 20 16.69 7.31"), 2),
                Fill(Path("M20.5 3.5 17.85 12.16 16.99 7.01 11.84 6.15z"), outline: .5)
            ],
            [tool_blur] =
            [
                Fill(Circle(12, 12, 10), .3),
                Fill(Circle(12, 12, 7.5), .45),
                Fill(Circle(12, 12, 5), .65),
                Fill(Circle(12, 12, 3), 1)
            ],
            [tool_clone] =
            [
                Stroke(Path("M5.5 16H4a2 2 0 0 1-2-2V4a2 2 0 0 1 2-2h10a2 2 0 0 1 2 2v1.5"), 2, [3.3, 2.5]),
                Stroke(Rectangle(8, 8, 14, 14, 2), 2)
            ],
            [tool_crop] =
            [
                Fill(Rectangle(6, 6, 12, 12, 0), .3),
                Stroke(Path("M6 2v14a2 2 0 0 0 2 2h14M18 22V8a2 2 0 0 0-2-2H2"), 2)
            ],
            [tool_cursor] = [Stroke(Path("M5.65 2.75v16.2l4.1-3.9 2.7 6.2 3-1.3-2.7-6.1h5.6z"), 1.75)],
            [tool_cut_out] =
            [
                Fill(Rectangle(3, 9, 18, 6, 0), .35),
                Stroke(Rectangle(3, 3, 18, 18, 2), 2),
                Stroke(Path("M3 9h18M3 15h18"), 1.5, [2, 2])
            ],
            [tool_ellipse] = [Stroke(new EllipseGeometry(new Rect(2.5, 4.5, 19, 15)), 2)],
            [tool_emoji] =
            [
                Stroke(Circle(12, 12, 10), 2),
                Fill(Circle(8.75, 9.5, 1.4)),
                Fill(Circle(15.25, 9.5, 1.4)),
                Stroke(Path("M7.5 14a5 5 0 0 0 9 0"), 2)
            ],
            [tool_emoji_sunglasses] =
            [
                Stroke(Circle(12, 12, 10), 2),
                Fill(Path("M4.25 8h6.5v2.25a2.75 2.75 0 0 1-2.75 2.75h-1a2.75 2.75 0 0 1-2.75-2.75zM13.25 8h6.5v2.25a2.75 2.75 0 0 1-2.75 2.75h-1a2.75 2.75 0 0 1-2.75-2.75zM6 9.25h1.25l-1.1 2h-1.25zM15 9.25h1.25l-1.1 2h-1.25z")),
                Stroke(Path("M2.85 8h18.3M8 15.5q4 3.25 8 0"), 2)
            ],
            [tool_freehand] = [Stroke(Path("M2.5 20.5c1.5-2.5 3-2.5 3.5-0.5s2.5 1 3.5-2M8.5 15.5 9.6 11 17.1 3.5a2.5 2.5 0 0 1 3.5 3.5L13.1 14.5zM9.6 11l3.5 3.5"), 2)],
            [tool_highlight] =
            [
                Fill(Rectangle(1.5, 19.25, 12, 3, 1.5), brush: HighlighterInk),
                Stroke(Path("M10.95 7.5 5.85 12.6v2.55h7.65l2.55-2.55M22 8.35l-3.91 3.91a1.7 1.7 0 0 1-2.38 0l-4.42-4.42a1.7 1.7 0 0 1 0-2.38L15.2 1.55"), 2)
            ],
            [tool_image] =
            [
                Stroke(Rectangle(3, 3, 18, 18, 3), 2),
                Stroke(Path("m3 16.5 5.5-5.5 9.5 9.5M14 16.5l3-3 4 4"), 2),
                Fill(Circle(15.5, 8.5, 1.75))
            ],
            [tool_line] = [Stroke(Path("M4 20 20 4"), 2)],
            [tool_magnify] =
            [
                Stroke(Circle(10, 10, 7), 2),
                Stroke(Path("m20.5 20.5-5.5-5.5"), 3),
                Stroke(Path("M10 7v6M7 10h6"), 2)
            ],
            [tool_pixelate] = Pixels(),
            [tool_rectangle] = [Stroke(Rectangle(3, 5, 18, 14, 2), 2)],
            [tool_region] = [Stroke(Path("M3 8.5V5a2 2 0 0 1 2-2h3.5M15.5 3H19a2 2 0 0 1 2 2v3.5M21 15.5V19a2 2 0 0 1-2 2h-3.5M8.5 21H5a2 2 0 0 1-2-2v-3.5"), 2)],
            [tool_select] = [Stroke(Path("M13 3H5a2 2 0 0 0-2 2v8"), 2, [3.5, 3]), Fill(Path("M10.5 10.5 21 14.6l-4.4 1.9-1.9 4.5z"), outline: 1.5)],
            [tool_smart_eraser] =
            [
                Stroke(Path("M10 21.2 6.56 17.76c-0.8-0.8-0.8-2 0-2.72l7.68-7.68c0.8-0.8 2-0.8 2.72 0l4.48 4.48c0.8 0.8 0.8 2 0 2.72L14.8 21.2M22 21.2H10M8.4 13.2l7.2 7.2"), 1.92),
                Fill(Path("M5.5 0.5Q6.5 4.5 10.5 5.5Q6.5 6.5 5.5 10.5Q4.5 6.5 0.5 5.5Q4.5 4.5 5.5 0.5z"))
            ],
            [tool_speech_balloon] = [Stroke(Path("M6 3h12a4 4 0 0 1 4 4v5a4 4 0 0 1-4 4h-6.5L6 20.5V16a4 4 0 0 1-4-4V7a4 4 0 0 1 4-4z"), 2)],
            [tool_spotlight] =
            [
                Fill(Rectangle(9, 2.5, 6, 4, 1.25)),
                Fill(Path("M9.5 6.5 4 18.5h16L14.5 6.5z"), .3),
                Stroke(new EllipseGeometry(new Rect(4, 16, 16, 5)), 2)
            ],
            [tool_step] = [Fill(Path("M1.5 12a10.5 10.5 0 1 0 21 0a10.5 10.5 0 1 0-21 0zM13.6 6.6v10.6h-2.2V9.5l-1.2.8-1.1-1.8 2.9-1.9z"))],
            [tool_text] = [Fill(Path("M3.5 3h17v5.5H19l-1-3h-4.5v13.25l2.5.75V21H8v-1.5l2.5-.75V5.5H6l-1 3H3.5z"))]
        };
    }

    /// <summary>
    /// Lays out a 4 by 4 grid of 3.5-unit rounded squares whose opacities form diagonal bands. The
    /// squares start at 3 and end at 17.5 + 3.5 = 21.
    /// </summary>
    private static Shape[] Pixels()
    {
        var opacities = new[] { 1.0, .6, .8, .3 };
        var positions = new[] { 3.0, 7.83, 12.67, 17.5 };
        var shapes = new List<Shape>();

        for (int row = 0; row < 4; row++)
        {
            for (int column = 0; column < 4; column++)
            {
                // The expression (column - row + 4) % 4 moves the opacity pattern one step for
                // each row, and the + 4 keeps the index non-negative because column - row runs
                // from -3 to 3. For example, row 0 column 0 gives index 0 (opacity 1.0), and row 1
                // column 0 gives (0 - 1 + 4) % 4 = 3 (opacity .3).
                shapes.Add(Fill(Rectangle(positions[column], positions[row], 3.5, 3.5, .6), opacities[(column - row + 4) % 4]));
            }
        }

        return shapes.ToArray();
    }

    /// <summary>
    /// Reads SVG-style path data such as "M4 20 20 4".
    /// </summary>
    private static Geometry Path(string data) => Geometry.Parse(data);

    /// <summary>
    /// Turns a centre and radius into the bounding box, so Circle(12, 12, 10) becomes Rect(2, 2,
    /// 20, 20).
    /// </summary>
    private static Geometry Circle(double centerX, double centerY, double radius) =>
        new EllipseGeometry(new Rect(centerX - radius, centerY - radius, radius * 2, radius * 2));

    /// <summary>
    /// Uses the same corner radius on both axes, and a radius of 0 gives square corners.
    /// </summary>
    private static Geometry Rectangle(double x, double y, double width, double height, double radius) =>
        new RectangleGeometry(new Rect(x, y, width, height), radius, radius);

    /// <summary>
    /// Outline only: unfilled, full opacity and no brush of its own, so it draws in the foreground
    /// passed to Draw.
    /// </summary>
    private static Shape Stroke(Geometry geometry, double width = 2, double[]? dashes = null) =>
        new(geometry, false, width, dashes, 1, null);

    /// <summary>
    /// With the default outline of 0, Draw creates no pen and only fills. A positive outline adds a
    /// pen of that width in the fill's brush.
    /// </summary>
    private static Shape Fill(Geometry geometry, double opacity = 1, IBrush? brush = null, double outline = 0) =>
        new(geometry, true, outline, null, opacity, brush);

    /// <summary>
    /// Holds one drawing step of an icon: its geometry, whether it is filled, the pen width, the
    /// dash pattern, the opacity and an optional fixed brush.
    /// </summary>
    internal sealed class Shape
    {
        private Geometry geometry;
        private bool filled;
        private double strokeWidth;
        private double opacity;
        private IBrush? brush;
        private readonly IDashStyle? _dashStyle;

        public Shape(Geometry geometry, bool filled, double strokeWidth, double[]? dashes, double opacity, IBrush? brush)
        {
            this.geometry = geometry;
            this.filled = filled;
            this.strokeWidth = strokeWidth;
            this.opacity = opacity;
            this.brush = brush;
            // Dividing by strokeWidth turns grid-unit dash lengths into multiples of pen
            // thickness, the unit dash styles use. For example, [3.3, 2.5] at width 2 becomes
            // [1.65, 1.25]. Fill always passes null dashes, so its zero outline never reaches this
            // division.
            _dashStyle = dashes is null ? null : new ImmutableDashStyle(dashes.Select(length => length / strokeWidth), 0);
        }

        /// <summary>
        /// Uses the shape's own brush when it has one, otherwise the foreground. A pen is made only
        /// for a positive stroke width, and the fill brush is null for unfilled shapes.
        /// </summary>
        public void Draw(DrawingContext context, IBrush foreground)
        {
            IBrush shapeBrush = brush ?? foreground;
            IPen? pen = strokeWidth > 0
                ? new Pen(shapeBrush, strokeWidth, _dashStyle, PenLineCap.Round, PenLineJoin.Round)
                : null;
            // Disposing the pushed opacity at the end of this scope restores the previous opacity,
            // so the fade applies only to this shape's DrawGeometry call.
            using var _ = context.PushOpacity(opacity);
            context.DrawGeometry(filled ? shapeBrush : null, pen, geometry);
        }
    }
}
