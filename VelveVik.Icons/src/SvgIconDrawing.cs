/*
 * Parses an SVG icon into a tree of drawable nodes and draws it scaled and centred into a
 * rectangle. Load reads the viewBox, indexes gradients and masks by id, and hands them to Parser,
 * which walks the elements, folds inherited presentation attributes into SvgStyle, and builds
 * SvgGroup and SvgShape nodes. Masks are reduced to a clip geometry that is cached per mask id.
 * Draw pushes one fitting transform and then lets each node push its own transform, opacity and
 * clip before painting. Fills or strokes set to currentColor stay unresolved until Draw supplies
 * the brush.
 */
namespace VelveVik.Icons;

using Avalonia;
using Avalonia.Media;
using System.Globalization;
using System.Xml.Linq;

internal sealed class SvgIconDrawing
{
    /// <summary>
    /// Elements are matched by namespace-qualified name, so an element outside this namespace is
    /// skipped or never found as a gradient or mask.
    /// </summary>
    private static readonly XNamespace Svg = "http://www.w3.org/2000/svg";
    private readonly SvgNode[] _nodes;

    private SvgIconDrawing(double width, double height, SvgNode[] nodes)
    {
        Width = width;
        Height = height;
        _nodes = nodes;
    }

    public double Width { get; }
    public double Height { get; }

    /// <summary>
    /// Width and Height come from the viewBox size, and a group translating by minus the viewBox
    /// origin wraps all nodes, so the drawing always starts at 0,0. Duplicate gradient or mask ids
    /// make ToDictionary throw, and a missing or malformed viewBox throws FormatException.
    /// </summary>
    public static SvgIconDrawing Load(Stream stream)
    {
        XElement root = XDocument.Load(stream).Root
            ?? throw new FormatException("The SVG file is empty.");
        string? viewBoxValue = root.Attribute("viewBox")?.Value;
        if (viewBoxValue is null)
        {
            throw new FormatException("The SVG file has no viewBox.");
        }

        double[] viewBox = ParseNumbers(viewBoxValue);
        if (viewBox.Length != 4 || viewBox[2] <= 0 || viewBox[3] <= 0)
        {
            throw new FormatException("The SVG viewBox is not valid.");
        }

        Dictionary<string, XElement> gradients = root.Descendants()
            .Where(element => element.Name == Svg + "linearGradient" || element.Name == Svg + "radialGradient")
            .Where(element => element.Attribute("id") is not null)
            .ToDictionary(element => element.Attribute("id")!.Value, StringComparer.Ordinal);
        Dictionary<string, XElement> masks = root.Descendants(Svg + "mask")
            .Where(element => element.Attribute("id") is not null)
            .ToDictionary(element => element.Attribute("id")!.Value, StringComparer.Ordinal);
        Parser parser = new(gradients, masks);
        // The root element's own attributes are folded into the default style first, so its fill
        // or stroke reach every child.
        SvgNode[] nodes = parser.ReadChildren(root, SvgStyle.Default.With(root));
        Matrix normalize = Matrix.CreateTranslation(-viewBox[0], -viewBox[1]);
        return new SvgIconDrawing(viewBox[2], viewBox[3], [new SvgGroup(normalize, 1, nodes)]);
    }

    public void Draw(DrawingContext context, Rect bounds, IBrush currentColor)
    {
        // The smaller of the two ratios keeps the aspect ratio, and the leftover space is split
        // evenly on both sides. Example: bounds 100x50 and a 24x24 icon give scale min(4.17, 2.08)
        // = 2.08, a drawn size of 50x50, and an x offset of (100 - 50) / 2 = 25.
        double scale = Math.Min(bounds.Width / Width, bounds.Height / Height);
        Matrix transform = Matrix.CreateScale(scale, scale)
            * Matrix.CreateTranslation(
                bounds.X + ((bounds.Width - Width * scale) / 2),
                bounds.Y + ((bounds.Height - Height * scale) / 2));

        using DrawingContext.PushedState state = context.PushTransform(transform);
        foreach (SvgNode node in _nodes)
        {
            node.Draw(context, currentColor);
        }
    }

    /// <summary>
    /// Splits an SVG number list on whitespace and commas, and also where a new number starts
    /// without a separator. "10-5" yields 10 and -5 because the sign starts a new token, and
    /// "1.5.5" yields 1.5 and .5 because a second dot ends the current number.
    /// </summary>
    private static double[] ParseNumbers(string text)
    {
        List<double> result = [];
        int index = 0;
        while (index < text.Length)
        {
            char character = text[index];
            if (char.IsWhiteSpace(character) || character == ',')
            {
                index++;
                continue;
            }

            int start = index;
            bool decimalSeparator = false;
            bool exponent = false;
            if (character is '+' or '-')
            {
                index++;
            }

            while (index < text.Length)
            {
                character = text[index];
                if (char.IsDigit(character))
                {
                    index++;
                }
                else if (character == '.' && !decimalSeparator && !exponent)
                {
                    decimalSeparator = true;
                    index++;
                }
                else if ((character == 'E' || character == 'e') && !exponent)
                {
                    exponent = true;
                    index++;
                    if (index < text.Length && text[index] is '+' or '-')
                    {
                        index++;
                    }
                }
                else
                {
                    break;
                }
            }

            // Nothing was consumed, meaning the character cannot start a number, so the loop would
            // otherwise never advance.
            if (index == start)
            {
                throw new FormatException($"Unexpected character '{character}' in \"{text}\".");
            }

            result.Add(double.Parse(text.AsSpan(start, index - start), NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        return [.. result];
    }

    /// <summary>
    /// Returns fallback for a missing or blank attribute. A trailing percent sign divides by 100,
    /// so "50%" gives 0.5, which suits opacities and gradient offsets.
    /// </summary>
    private static double ParseNumber(string? text, double fallback)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return fallback;
        }

        text = text.Trim();
        bool percentage = text.EndsWith('%');
        double number = double.Parse(
            percentage ? text[..^1] : text,
            NumberStyles.Float,
            CultureInfo.InvariantCulture);
        return percentage ? number / 100 : number;
    }

    /// <summary>
    /// The opacity, clamped to 0..1, scales the parsed alpha. Example: a fully opaque colour at
    /// opacity 0.5 gets alpha Math.Round(127.5) = 128.
    /// </summary>
    private static Color ParseColor(string text, double opacity)
    {
        Color parsed = Color.Parse(text.Trim());
        return Color.FromArgb(
            (byte)Math.Round(parsed.A * Math.Clamp(opacity, 0, 1)),
            parsed.R,
            parsed.G,
            parsed.B);
    }

    /// <summary>
    /// Each function in the list is multiplied in front of the running result. With Avalonia's
    /// row-vector matrices, the rightmost SVG function therefore acts on points first, as SVG
    /// requires. Example: "translate(10) scale(2)" maps x = 1 to 1*2 + 10 = 12.
    /// </summary>
    private static Matrix ParseTransform(string? text)
    {
        Matrix result = Matrix.Identity;
        if (string.IsNullOrWhiteSpace(text))
        {
            return result;
        }

        int index = 0;
        while (index < text.Length)
        {
            int open = text.IndexOf('(', index);
            if (open < 0)
            {
                break;
            }

            int close = text.IndexOf(')', open);
            string name = text[index..open].Trim([' ', ',', '\t', '\r', '\n']);
            double[] values = ParseNumbers(text[(open + 1)..close]);
            Matrix transform = name switch
            {
                "translate" => Matrix.CreateTranslation(values[0], values.Length > 1 ? values[1] : 0),
                "scale" => Matrix.CreateScale(values[0], values.Length > 1 ? values[1] : values[0]),
                "rotate" when values.Length >= 3 => Matrix.CreateTranslation(-values[1], -values[2])
                    * Matrix.CreateRotation(values[0] * Math.PI / 180)
                    * Matrix.CreateTranslation(values[1], values[2]),
                "rotate" => Matrix.CreateRotation(values[0] * Math.PI / 180),
                "matrix" => new Matrix(values[0], values[1], values[2], values[3], values[4], values[5]),
                _ => throw new FormatException($"Unsupported transform \"{name}\"."),
            };
            result = transform * result;
            index = close + 1;
        }

        return result;
    }

    /// <summary>
    /// Presentation attributes that SVG inherits down the tree. Fill and Stroke stay raw strings so
    /// that "none", "currentColor" and url references can be told apart later.
    /// </summary>
    private sealed record SvgStyle(
        string Fill,
        string Stroke,
        double StrokeWidth,
        PenLineCap LineCap,
        PenLineJoin LineJoin,
        double MiterLimit,
        double[]? Dashes,
        double FillOpacity,
        double StrokeOpacity,
        FillRule FillRule)
    {
        public static readonly SvgStyle Default = new(
            "#000", "none", 1, PenLineCap.Flat, PenLineJoin.Miter, 4, null, 1, 1, FillRule.NonZero);

        /// <summary>
        /// Returns a copy in which every attribute present on element overrides the inherited
        /// value. Absent attributes and unrecognised keywords keep the inherited value, while a
        /// dasharray of "none" explicitly clears the dashes.
        /// </summary>
        public SvgStyle With(XElement element)
        {
            static string? Attribute(XElement value, string name) => value.Attribute(name)?.Value;
            string fill = Attribute(element, "fill") ?? Fill;
            string stroke = Attribute(element, "stroke") ?? Stroke;
            double strokeWidth = ParseNumber(Attribute(element, "stroke-width"), StrokeWidth);
            PenLineCap lineCap = Attribute(element, "stroke-linecap") switch
            {
                "round" => PenLineCap.Round,
                "square" => PenLineCap.Square,
                "butt" => PenLineCap.Flat,
                _ => LineCap,
            };
            PenLineJoin lineJoin = Attribute(element, "stroke-linejoin") switch
            {
                "round" => PenLineJoin.Round,
                "bevel" => PenLineJoin.Bevel,
                "miter" => PenLineJoin.Miter,
                _ => LineJoin,
            };
            double miterLimit = ParseNumber(Attribute(element, "stroke-miterlimit"), MiterLimit);
            string? dashValue = Attribute(element, "stroke-dasharray");
            double[]? dashes = dashValue is null
                ? Dashes
                : dashValue.Trim() == "none"
                    ? null
                    : ParseNumbers(dashValue);
            double fillOpacity = ParseNumber(Attribute(element, "fill-opacity"), FillOpacity);
            double strokeOpacity = ParseNumber(Attribute(element, "stroke-opacity"), StrokeOpacity);
            FillRule fillRule = Attribute(element, "fill-rule") switch
            {
                "evenodd" => FillRule.EvenOdd,
                "nonzero" => FillRule.NonZero,
                _ => FillRule,
            };
            return this with
            {
                Fill = fill,
                Stroke = stroke,
                StrokeWidth = strokeWidth,
                LineCap = lineCap,
                LineJoin = lineJoin,
                MiterLimit = miterLimit,
                Dashes = dashes,
                FillOpacity = fillOpacity,
                StrokeOpacity = strokeOpacity,
                FillRule = fillRule,
            };
        }
    }

    /// <summary>
    /// Turns elements into nodes using the gradient and mask indexes from Load. It keeps one cache
    /// of mask geometries, so each mask id is converted only once per parse.
    /// </summary>
    private sealed class Parser(
        Dictionary<string, XElement> gradients,
        Dictionary<string, XElement> masks)
    {
        private readonly Dictionary<string, Geometry> _maskAreas = new(StringComparer.Ordinal);

        public SvgNode[] ReadChildren(XElement parent, SvgStyle style)
        {
            List<SvgNode> nodes = [];
            foreach (XElement element in parent.Elements())
            {
                if (element.Name.Namespace != Svg)
                {
                    continue;
                }

                SvgNode? node = Read(element, style);
                if (node is not null)
                {
                    nodes.Add(node);
                }
            }

            return [.. nodes];
        }

        /// <summary>
        /// Definition and metadata elements produce no node. Gradients and masks are reached only
        /// through url references, never by walking the tree.
        /// </summary>
        private SvgNode? Read(XElement element, SvgStyle inherited)
        {
            string name = element.Name.LocalName;
            if (name is "defs" or "mask" or "desc" or "linearGradient" or "radialGradient" or "title" or "metadata")
            {
                return null;
            }

            SvgStyle style = inherited.With(element);
            Matrix transform = ParseTransform(element.Attribute("transform")?.Value);
            double opacity = ParseNumber(element.Attribute("opacity")?.Value, 1);
            Geometry? mask = GetMaskArea(element.Attribute("mask")?.Value);
            if (name == "g")
            {
                return new SvgGroup(transform, opacity, ReadChildren(element, style), mask);
            }

            Geometry? geometry = CreateGeometry(element, style.FillRule);
            if (geometry is null)
            {
                return null;
            }

            // A line has no interior, so its fill is ignored and only its stroke is drawn.
            Paint fill = name == "line" ? Paint.None : CreatePaint(style.Fill, style.FillOpacity);
            Paint stroke = CreatePaint(style.Stroke, style.StrokeOpacity);
            return new SvgShape(geometry, fill, stroke, style, transform, opacity, mask);
        }

        /// <summary>
        /// Resolves "url(#id)" to a clip geometry. Unknown ids and non-url values give no clip. A
        /// mask that yields no visible area is cached as an empty rectangle, so everything it
        /// covers is clipped away.
        /// </summary>
        private Geometry? GetMaskArea(string? reference)
        {
            if (string.IsNullOrWhiteSpace(reference) || reference.Trim() == "none")
            {
                return null;
            }

            reference = reference.Trim();
            if (!reference.StartsWith("url(#", StringComparison.Ordinal)
                || !masks.TryGetValue(reference[5..reference.IndexOf(')')], out XElement? mask))
            {
                return null;
            }

            string id = mask.Attribute("id")!.Value;
            if (!_maskAreas.TryGetValue(id, out Geometry? area))
            {
                // A mask is never reached through Read, so its inherited style is rebuilt here by
                // folding the attributes of every ancestor from the root down to the mask itself.
                SvgStyle style = mask.AncestorsAndSelf().Reverse()
                    .Aggregate(SvgStyle.Default, (current, element) => current.With(element));
                Geometry? result = null;
                AddMaskArea(mask, style, Matrix.Identity, ref result);
                _maskAreas[id] = area = result ?? new RectangleGeometry(default);
            }

            return area;
        }

        /// <summary>
        /// Approximates a luminance mask as geometry, visiting shapes in document order. Light
        /// fills and strokes are unioned into the area, and dark ones are cut out of what is
        /// already there. Transforms accumulate down nested groups.
        /// </summary>
        private static void AddMaskArea(XElement parent, SvgStyle inherited, Matrix parentTransform, ref Geometry? area)
        {
            foreach (XElement element in parent.Elements())
            {
                if (element.Name.Namespace != Svg
                    || element.Name.LocalName is "title" or "desc" or "metadata")
                {
                    continue;
                }

                SvgStyle style = inherited.With(element);
                Matrix transform = ParseTransform(element.Attribute("transform")?.Value) * parentTransform;
                if (element.Name.LocalName == "g")
                {
                    AddMaskArea(element, style, transform, ref area);
                    continue;
                }

                Geometry? geometry = CreateGeometry(element, style.FillRule);
                if (geometry is null)
                {
                    continue;
                }

                if (element.Name.LocalName != "line" && IsPainted(style.Fill, style.FillOpacity))
                {
                    // Cloned so that setting a transform on the fill part leaves geometry
                    // untouched for the stroke outline computed below.
                    area = CombineMaskArea(area, geometry.Clone(), transform, IsLight(style.Fill));
                }

                if (IsPainted(style.Stroke, style.StrokeOpacity) && style.StrokeWidth > 0)
                {
                    // Avalonia dash lengths are multiples of the pen thickness, so each SVG length
                    // is divided by the stroke width. Example: dasharray 4 2 at width 2 becomes 2
                    // 1.
                    IDashStyle? dashStyle = style.Dashes is { Length: > 0 } dashes
                        ? new global::Avalonia.Media.Immutable.ImmutableDashStyle(
                            dashes.Select(length => length / style.StrokeWidth), 0)
                        : null;
                    // Only the widened outline is used, so the pen's brush has no effect on the
                    // area.
                    Pen pen = new(Brushes.Black, style.StrokeWidth, dashStyle,
                        style.LineCap, style.LineJoin, style.MiterLimit);
                    area = CombineMaskArea(area, geometry.GetWidenedGeometry(pen), transform, IsLight(style.Stroke));
                }
            }
        }

        /// <summary>
        /// A dark part that comes before any light area returns null, because there is nothing yet
        /// to cut from.
        /// </summary>
        private static Geometry? CombineMaskArea(Geometry? area, Geometry part, Matrix transform, bool show)
        {
            if (!transform.IsIdentity)
            {
                part.Transform = new MatrixTransform(transform);
            }

            if (show)
            {
                return area is null ? part : new CombinedGeometry(GeometryCombineMode.Union, area, part);
            }

            return area is null ? null : new CombinedGeometry(GeometryCombineMode.Exclude, area, part);
        }

        private static bool IsPainted(string value, double opacity)
            => opacity > 0 && value.Trim() != "none";

        /// <summary>
        /// Uses Rec. 709 luminance with a 0.5 threshold. Example: #808080 gives 128 / 255 = 0.502,
        /// which counts as light. Values that do not parse as a colour, such as url references or
        /// currentColor, count as light.
        /// </summary>
        private static bool IsLight(string value)
        {
            if (!Color.TryParse(value.Trim(), out Color color))
            {
                return true;
            }

            return (0.2126 * color.R + 0.7152 * color.G + 0.0722 * color.B) / 255 >= 0.5;
        }

        /// <summary>
        /// Returns null for shapes with no usable size, and throws for any element it does not
        /// support.
        /// </summary>
        private static Geometry? CreateGeometry(XElement element, FillRule fillRule)
        {
            static double Number(XElement value, string attribute, double fallback = 0)
                => ParseNumber(value.Attribute(attribute)?.Value, fallback);

            // A radius value of -1 marks an absent rx or ry. If only one is given, the other
            // copies it, and both are limited to half the side. Example: width 6 with rx 4 and no
            // ry gives radii 3 and 4, against a height limit of half the height.
            static Geometry? Rectangle(XElement value)
            {
                double width = Number(value, "width");
                double height = Number(value, "height");
                if (width <= 0 || height <= 0)
                {
                    return null;
                }

                double radiusX = Number(value, "rx", -1);
                double radiusY = Number(value, "ry", -1);
                radiusX = radiusX < 0 ? Math.Max(radiusY, 0) : radiusX;
                radiusY = radiusY < 0 ? radiusX : radiusY;
                return new RectangleGeometry(
                    new Rect(Number(value, "x"), Number(value, "y"), width, height),
                    Math.Min(radiusX, width / 2),
                    Math.Min(radiusY, height / 2));
            }

            return element.Name.LocalName switch
            {
                "path" => element.Attribute("d")?.Value is string data && !string.IsNullOrWhiteSpace(data)
                    ? Geometry.Parse((fillRule == FillRule.EvenOdd ? "F0 " : "F1 ") + data)
                    : null,
                "rect" => Rectangle(element),
                "circle" => Number(element, "r") is var radius && !(radius <= 0)
                    ? new EllipseGeometry(new Rect(
                        Number(element, "cx") - radius, Number(element, "cy") - radius, radius * 2, radius * 2))
                    : null,
                "ellipse" => (Number(element, "rx"), Number(element, "ry")) is var (radiusX, radiusY)
                    && !(radiusX <= 0) && !(radiusY <= 0)
                    ? new EllipseGeometry(new Rect(
                        Number(element, "cx") - radiusX, Number(element, "cy") - radiusY, radiusX * 2, radiusY * 2))
                    : null,
                "line" => CreatePolyline([
                    Number(element, "x1"), Number(element, "y1"), Number(element, "x2"), Number(element, "y2"),
                ], false, fillRule),
                "polygon" or "polyline" => ParseNumbers(element.Attribute("points")?.Value ?? "") is { Length: >= 4 } points
                    ? CreatePolyline(points, element.Name.LocalName == "polygon", fillRule)
                    : null,
                _ => throw new FormatException($"Unsupported SVG element <{element.Name.LocalName}>."),
            };
        }

        /// <summary>
        /// Treats the array as x,y pairs, and a trailing odd number is ignored. The figure is
        /// marked filled even when open, so an open polyline still gets its fill drawn.
        /// </summary>
        private static Geometry CreatePolyline(double[] points, bool closed, FillRule fillRule)
        {
            StreamGeometry result = new();
            using (StreamGeometryContext context = result.Open())
            {
                context.SetFillRule(fillRule);
                context.BeginFigure(new Point(points[0], points[1]), true);
                for (int index = 2; index + 1 < points.Length; index += 2)
                {
                    context.LineTo(new Point(points[index], points[index + 1]), true);
                }

                context.EndFigure(closed);
            }

            return result;
        }

        /// <summary>
        /// Opacity ends up in different places for each kind of paint. currentColor keeps it in
        /// Paint for Resolve, a gradient carries it as brush opacity, and a solid colour folds it
        /// into the colour's alpha. An unknown gradient id paints nothing.
        /// </summary>
        private Paint CreatePaint(string value, double opacity)
        {
            value = value.Trim();
            if (value == "none" || opacity <= 0)
            {
                return Paint.None;
            }

            if (value == "currentColor")
            {
                return new Paint(null, opacity, true);
            }

            if (value.StartsWith("url(#", StringComparison.Ordinal))
            {
                string id = value[5..value.IndexOf(')')];
                return gradients.TryGetValue(id, out XElement? gradient)
                    ? new Paint(CreateGradient(gradient, opacity), 1, false)
                    : Paint.None;
            }

            return new Paint(
                new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(ParseColor(value, opacity)),
                1, false);
        }

        /// <summary>
        /// Coordinates are read as fractions of the shape's bounds, with SVG's defaults: a
        /// left-to-right line for linear gradients, and centre 0.5 with radius 0.5 for radial ones.
        /// </summary>
        private static IBrush CreateGradient(XElement element, double opacity)
        {
            double Number(string attribute, double fallback) => ParseNumber(element.Attribute(attribute)?.Value, fallback);
            GradientStops stops = [];
            foreach (XElement stopElement in element.Elements(Svg + "stop"))
            {
                double offset = Math.Clamp(ParseNumber(stopElement.Attribute("offset")?.Value, 0), 0, 1);
                double stopOpacity = ParseNumber(stopElement.Attribute("stop-opacity")?.Value, 1);
                Color color = ParseColor(stopElement.Attribute("stop-color")?.Value ?? "#000", stopOpacity);
                // Offsets are made non-decreasing. Example: stops at 0.6 then 0.3 become 0.6 and
                // 0.6.
                if (stops.Count > 0)
                {
                    offset = Math.Max(offset, stops[^1].Offset);
                }

                stops.Add(new GradientStop(color, offset));
            }

            if (element.Name.LocalName == "linearGradient")
            {
                return new LinearGradientBrush
                {
                    GradientStops = stops,
                    Opacity = opacity,
                    StartPoint = new RelativePoint(Number("x1", 0), Number("y1", 0), RelativeUnit.Relative),
                    EndPoint = new RelativePoint(Number("x2", 1), Number("y2", 0), RelativeUnit.Relative),
                }.ToImmutable();
            }

            // The focal point falls back to the centre when fx or fy is absent.
            double cx = Number("cx", 0.5), cy = Number("cy", 0.5), radius = Number("r", 0.5);
            return new RadialGradientBrush
            {
                GradientStops = stops,
                Opacity = opacity,
                Center = new RelativePoint(cx, cy, RelativeUnit.Relative),
                GradientOrigin = new RelativePoint(Number("fx", cx), Number("fy", cy), RelativeUnit.Relative),
                RadiusX = new RelativeScalar(radius, RelativeUnit.Relative),
                RadiusY = new RelativeScalar(radius, RelativeUnit.Relative),
            }.ToImmutable();
        }
    }

    /// <summary>
    /// A resolved fill or stroke. When UsesCurrentColor is set, Brush is null and the brush is
    /// supplied at draw time.
    /// </summary>
    private sealed record Paint(IBrush? Brush, double Opacity, bool UsesCurrentColor)
    {
        public static readonly Paint None = new(null, 0, false);
        public bool IsNone => Brush is null && !UsesCurrentColor;

        /// <summary>
        /// For a partial opacity, a solid currentColor brush is copied with its opacity multiplied.
        /// Any other brush type is returned as it is.
        /// </summary>
        public IBrush? Resolve(IBrush currentColor)
        {
            if (!UsesCurrentColor)
            {
                return Brush;
            }

            if (Opacity >= 1)
            {
                return currentColor;
            }

            return currentColor is not global::Avalonia.Media.ISolidColorBrush solid
                ? currentColor
                : new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(solid.Color, solid.Opacity * Opacity);
        }
    }

    /// <summary>
    /// Shared drawing for groups and shapes. The transform is pushed before the clip, so the clip
    /// geometry is in the element's own coordinates, and the using declarations pop the states in
    /// reverse order.
    /// </summary>
    private abstract class SvgNode(Matrix transform, double opacity, Geometry? clip)
    {
        protected abstract void DrawContent(DrawingContext context, IBrush currentColor);

        public void Draw(DrawingContext context, IBrush currentColor)
        {
            using DrawingContext.PushedState transformState = context.PushTransform(transform);
            using DrawingContext.PushedState opacityState = context.PushOpacity(opacity);
            if (clip is null)
            {
                DrawContent(context, currentColor);
                return;
            }

            using DrawingContext.PushedState clipState = context.PushGeometryClip(clip);
            DrawContent(context, currentColor);
        }
    }

    /// <summary>
    /// Children are drawn in document order, so later siblings paint over earlier ones.
    /// </summary>
    private sealed class SvgGroup(Matrix transform, double opacity, SvgNode[] children, Geometry? clip = null)
        : SvgNode(transform, opacity, clip)
    {
        protected override void DrawContent(DrawingContext context, IBrush currentColor)
        {
            foreach (SvgNode child in children)
            {
                child.Draw(context, currentColor);
            }
        }
    }

    private sealed class SvgShape(
        Geometry geometry,
        Paint fill,
        Paint stroke,
        SvgStyle style,
        Matrix transform,
        double opacity,
        Geometry? clip)
        : SvgNode(transform, opacity, clip)
    {
        /// <summary>
        /// Built once per shape because the dash pattern depends only on the style.
        /// </summary>
        private readonly IDashStyle? _dashStyle = style.Dashes is { Length: > 0 } dashes && style.StrokeWidth > 0
            ? new global::Avalonia.Media.Immutable.ImmutableDashStyle(
                dashes.Select(length => length / style.StrokeWidth), 0)
            : null;
        /// <summary>
        /// Cached pen for strokes with a fixed brush. Strokes using currentColor get a fresh pen on
        /// each draw because the brush can change between calls.
        /// </summary>
        private IPen? _pen;

        protected override void DrawContent(DrawingContext context, IBrush currentColor)
        {
            // The fill is drawn before the stroke, so the stroke lies on top of it.
            if (!fill.IsNone)
            {
                context.DrawGeometry(fill.Resolve(currentColor), null, geometry);
            }

            if (!stroke.IsNone && style.StrokeWidth > 0)
            {
                IPen pen = stroke.UsesCurrentColor
                    ? CreatePen(stroke.Resolve(currentColor))
                    : _pen ??= CreatePen(stroke.Brush);
                context.DrawGeometry(null, pen, geometry);
            }
        }

        private IPen CreatePen(IBrush? brush)
            => new Pen(brush, style.StrokeWidth, _dashStyle, style.LineCap, style.LineJoin, style.MiterLimit);

        private double DashLength(double length) => length / style.StrokeWidth;
    }
}
