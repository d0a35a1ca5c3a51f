/*
 * Draws editor overlays (outlines, handles, labels, selection ants, path anchors) on an Avalonia
 * drawing context, converting document coordinates to screen pixels through the supplied
 * DocumentView. Line, Circle and Path each draw a contrasting halo under the stroke so the stroke
 * stays visible over both light and dark pixels. Polygon, Rect, Ellipse and Ants all reduce to
 * Line, so each segment gets its own halo. ToGeometry turns a Skia path into a screen-space
 * Avalonia geometry for Path. An instance only holds the context and view, so it is valid only for
 * the drawing pass it was built for.
 */
using Avalonia;
using Avalonia.Media;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VelveVik.PhotoEditor.Tools
{
    public sealed class OverlayContext
    {
        public static readonly IPen DarkPen = new Pen(new SolidColorBrush(Color.FromArgb(200, 0, 0, 0)), 1, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
        public static readonly IPen LightPen = new Pen(Brushes.White, 1, new DashStyle(new double[] { 4, 4 }, 0), PenLineCap.Flat, PenLineJoin.Miter, 10);
        public static readonly IBrush AccentBrush = UI.Theme.PhotoEditorTheme.AccentBrush;
        public static readonly IPen AccentPen = new Pen(AccentBrush, 1, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
        private static readonly IPen LightHaloPen = new Pen(new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)), 1, null, PenLineCap.Flat, PenLineJoin.Miter, 10);

        /// <summary>
        /// Picks the halo stroke for a brush: the translucent white pen when the palette reports a
        /// white halo, otherwise the translucent black DarkPen.
        /// </summary>
        private static IPen GetHaloPen(IBrush brush)
        {
            return AccentPalette.GetHaloColor(brush) == Colors.White ? LightHaloPen : DarkPen;
        }

        public OverlayContext(DrawingContext drawing, DocumentView view)
        {
            Drawing = drawing;
            View = view;
        }

        public DrawingContext Drawing { get; }
        public DocumentView View { get; }
        public double Zoom => View.Zoom;

        public Point ToScreen(SKPoint p) => View.DocToScreen(p);

        /// <summary>
        /// Converts a screen distance to document units, e.g. 10 screen pixels at zoom 2 gives 5
        /// document units.
        /// </summary>
        public float DocLength(double screenPixels) => (float)(screenPixels / View.Zoom);

        public void Line(SKPoint a, SKPoint b, IPen pen = null)
        {
            var p1 = ToScreen(a);
            var p2 = ToScreen(b);
            pen ??= LightPen;
            // The halo goes first, shifted half a pixel, so the real stroke is painted on top and
            // the halo shows only at its edge.
            Drawing.DrawLine(GetHaloPen(pen.Brush), p1 + new Vector(0.5, 0.5), p2 + new Vector(0.5, 0.5));
            Drawing.DrawLine(pen, p1, p2);
        }

        /// <summary>
        /// Fewer than two points draws nothing; when closed, a final segment joins the last point
        /// back to the first.
        /// </summary>
        public void Polygon(IReadOnlyList<SKPoint> points, bool closed = true, IPen pen = null)
        {
            if (points.Count < 2)
            {
                return;
            }

            for (int i = 0; i < points.Count - 1; i++)
            {
                Line(points[i], points[i + 1], pen);
            }

            if (closed)
            {
                Line(points[points.Count - 1], points[0], pen);
            }
        }

        public void Rect(SKRect rect, IPen pen = null)
        {
            Polygon(new[] { new SKPoint(rect.Left, rect.Top), new SKPoint(rect.Right, rect.Top), new SKPoint(rect.Right, rect.Bottom), new SKPoint(rect.Left, rect.Bottom) }, true, pen);
        }

        /// <summary>
        /// Approximates the ellipse with 72 segments of 5 degrees each; i = 0 gives (MidX +
        /// Width/2, MidY), the right edge.
        /// </summary>
        public void Ellipse(SKRect rect, IPen pen = null)
        {
            const int n = 72;
            var pts = new List<SKPoint>();
            for (int i = 0; i < n; i++)
            {
                float a = (float)i / n * MathF.PI * 2;
                pts.Add(new SKPoint(rect.MidX + (MathF.Cos(a) * rect.Width / 2), rect.MidY + (MathF.Sin(a) * rect.Height / 2)));
            }

            Polygon(pts, true, pen);
        }

        /// <summary>
        /// The square is centred on the screen point, e.g. size 7 spans from 3.5 pixels before to
        /// 3.5 after it; selected handles are accent-filled, others white.
        /// </summary>
        public void Handle(SKPoint p, bool filled = false, double size = 7)
        {
            var sp = ToScreen(p);
            var rect = new Rect(sp.X - (size / 2), sp.Y - (size / 2), size, size);
            var brush = filled ? AccentBrush : Brushes.White;
            Drawing.DrawRectangle(brush, GetHaloPen(brush), rect);
        }

        public void Circle(SKPoint center, double screenRadius, IPen pen = null, IBrush fill = null)
        {
            var p = ToScreen(center);
            pen ??= new Pen(Brushes.White, 1);
            // The fill is painted with the halo ring at one pixel larger radius, then the stroke
            // ring is drawn unfilled on top.
            Drawing.DrawEllipse(fill, GetHaloPen(pen.Brush), p, screenRadius + 1, screenRadius + 1);
            Drawing.DrawEllipse(null, pen, p, screenRadius, screenRadius);
        }

        public void Path(SKPath path, IPen pen = null, IBrush fill = null)
        {
            var geom = ToGeometry(path);
            pen ??= AccentPen;
            var haloColor = AccentPalette.GetHaloColor(pen.Brush);
            // The fill goes first so the 2-pixel halo (alpha 160) and then the stroke sit above
            // it.
            if (fill != null)
            {
                Drawing.DrawGeometry(fill, null, geom);
            }

            Drawing.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(160, haloColor.R, haloColor.G, haloColor.B)), 2), geom);
            Drawing.DrawGeometry(null, pen, geom);
        }

        /// <summary>
        /// Each point is mapped through ToScreen, so the geometry is only valid at the current zoom
        /// and scroll.
        /// </summary>
        public Geometry ToGeometry(SKPath path)
        {
            var g = new StreamGeometry();
            using (var c = g.Open())
            using (var it = path.CreateRawIterator())
            {
                var pts = new SKPoint[4];
                SKPathVerb v;
                bool fig = false;
                // For segment verbs pts[0] repeats the current point, so the end and control
                // points start at index 1.
                while ((v = it.Next(pts)) != SKPathVerb.Done)
                {
                    switch (v)
                    {
                        case SKPathVerb.Move:
                            // fig tracks whether a figure is open; a Move while one is open ends
                            // it without closing it.
                            if (fig)
                            {
                                c.EndFigure(false);
                            }

                            c.BeginFigure(ToScreen(pts[0]), true);
                            fig = true;
                            break;
                        case SKPathVerb.Line:
                            c.LineTo(ToScreen(pts[1]), true);
                            break;
                        case SKPathVerb.Quad:
                            c.QuadraticBezierTo(ToScreen(pts[1]), ToScreen(pts[2]), true);
                            break;
                        case SKPathVerb.Conic:
                            // A conic is drawn as a quadratic curve through the same control and
                            // end points.
                            c.QuadraticBezierTo(ToScreen(pts[1]), ToScreen(pts[2]), true);
                            break;
                        case SKPathVerb.Cubic:
                            c.CubicBezierTo(ToScreen(pts[1]), ToScreen(pts[2]), ToScreen(pts[3]), true);
                            break;
                        case SKPathVerb.Close:
                            if (fig)
                            {
                                c.EndFigure(true);
                            }

                            fig = false;
                            break;
                    }
                }

                // A figure left open when the path ends still has to be ended, unclosed.
                if (fig)
                {
                    c.EndFigure(false);
                }
            }

            return g;
        }

        public void Text(SKPoint docPoint, string text, double offsetX = 8, double offsetY = 8, IBrush background = null)
        {
            var p = ToScreen(docPoint);
            var solidBackground = background as ISolidColorBrush;
            // Text is white on the default dark box; on a solid background the palette picks a
            // readable text colour.
            var textBrush = solidBackground == null
                ? (IBrush)Brushes.White
                : new SolidColorBrush(AccentPalette.GetTextColorOn(solidBackground.Color));
            var ft = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, textBrush);
            // The box pads the text by 3 pixels horizontally and 2 vertically, e.g. with offset 8
            // the text starts 8 pixels right of the point and the box 5.
            var rect = new Rect(p.X + offsetX - 3, p.Y + offsetY - 2, ft.Width + 6, ft.Height + 4);
            Drawing.DrawRectangle(background ?? new SolidColorBrush(Color.FromArgb(200, 30, 30, 30)), null, rect, 2, 2);
            Drawing.DrawText(ft, new Point(p.X + offsetX, p.Y + offsetY));
        }

        public void Ants(IReadOnlyList<SKPoint> points, bool closed)
        {
            // The dash offset comes from View.AntsPhase, so moving that phase between frames
            // shifts the 4-on, 4-off dashes along the outline.
            Polygon(points, closed, new Pen(Brushes.White, 1, new DashStyle(new double[] { 4, 4 }, View.AntsPhase)));
        }

        public void PathAnchors(VectorPath path, PathAnchor selected = null, bool showHandles = true)
        {
            foreach (var sub in path.SubPaths)
            {
                foreach (var a in sub.Anchors)
                {
                    bool sel = a == selected;
                    // Control handles show only when enabled and only for the selected anchor or
                    // smooth anchors.
                    if (showHandles && (sel || a.Smooth))
                    {
                        if (a.HasIn)
                        {
                            Line(a.Point, a.In, AccentPen);
                            Circle(a.In, 3, AccentPen, AccentBrush);
                        }

                        if (a.HasOut)
                        {
                            Line(a.Point, a.Out, AccentPen);
                            Circle(a.Out, 3, AccentPen, AccentBrush);
                        }
                    }

                    // The anchor square is drawn after its handle lines so it sits on top of them.
                    Handle(a.Point, sel, 6);
                }
            }
        }
    }
}
