/*
 * Draws editor overlays (lines, rectangles, ellipses, pixel paths, handles and slice frames) on
 * top of a sprite view. Sprite coordinates become screen points through the view and are then
 * snapped to half-pixel offsets. Outlines are stroked twice with the same geometry: first a solid
 * black pen, then a white pen dashed 4 on and 4 off, so they stay visible over both light and dark
 * pixels. Slices also get a translucent fill, centre guide lines, a pivot crosshair and a name
 * label.
 */
using VelveVik.PixelEditor.Core;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;

namespace VelveVik.PixelEditor.UI;

public sealed class OverlayContext
{
	public OverlayContext(DrawingContext drawing, SpriteView view)
	{
		Drawing = drawing;
		View = view;
	}

	public DrawingContext Drawing { get; }
	public SpriteView View { get; }

	public double Zoom => View.Zoom;

	// snapping to x.5 lands design-pixel edges on whole device pixels regardless of zoom
	private Point Snap(double x, double y)
	{
		Point p = View.ToScreen(x, y);
		// Rounding and then adding 0.5 turns a screen x of 12.3 into 12.5, the middle of device
		// pixel 12, so a 1-wide pen covers exactly one pixel column.
		return new Point(Math.Round(p.X) + 0.5, Math.Round(p.Y) + 0.5);
	}

	public void Line(double x0, double y0, double x1, double y1)
	{
		Point a = Snap(x0, y0);
		Point b = Snap(x1, y1);
		Drawing.DrawLine(Dark, a, b);
		// The white dashes are drawn after the black line so they sit on top, and the black shows
		// through the gaps.
		Drawing.DrawLine(Light, a, b);
	}

	public void RectOutline(SKRectI rect)
	{
		Point tl = Snap(rect.Left, rect.Top);
		Point br = Snap(rect.Right, rect.Bottom);
		var r = new Rect(tl, br);
		Drawing.DrawRectangle(null, Dark, r);
		Drawing.DrawRectangle(null, Light, r);
	}

	public void EllipseOutline(SKRectI rect)
	{
		Point tl = Snap(rect.Left, rect.Top);
		Point br = Snap(rect.Right, rect.Bottom);
		var r = new Rect(tl, br);
		Drawing.DrawEllipse(null, Dark, r.Center, r.Width / 2, r.Height / 2);
		Drawing.DrawEllipse(null, Light, r.Center, r.Width / 2, r.Height / 2);
	}

	public void PixelPath(IReadOnlyList<SKPointI> points, bool closed)
	{
		// One point gives a figure with no segments.
		if (points.Count == 0)
			return;
		var geo = new StreamGeometry();
		using (StreamGeometryContext ctx = geo.Open())
		{
			// Adding 0.5 traces each vertex through the centre of its pixel, so pixel (3,4)
			// becomes sprite point (3.5,4.5). The figure is not filled.
			ctx.BeginFigure(Snap(points[0].X + 0.5, points[0].Y + 0.5), false);
			for (int i = 1; i < points.Count; i++)
				ctx.LineTo(Snap(points[i].X + 0.5, points[i].Y + 0.5));
			ctx.EndFigure(closed);
		}

		Drawing.DrawGeometry(null, Dark, geo);
		Drawing.DrawGeometry(null, Light, geo);
	}

	public void Handle(double x, double y, bool round)
	{
		Point p = Snap(x, y);
		var rect = new Rect(p.X - 4, p.Y - 4, 8, 8);
		if (round)
			Drawing.DrawEllipse(Brushes.White, Dark, p, 4.5, 4.5);
		else
			Drawing.DrawRectangle(Brushes.White, Dark, rect);
	}

	public void Slice(Slice slice, bool selected)
	{
		Color colour = Argb.ToAvalonia(slice.Color);
		SKRectI b = slice.Bounds;
		Point tl = Snap(b.Left, b.Top);
		Point br = Snap(b.Right, b.Bottom);
		var r = new Rect(tl, br);

		// Selected slices get a stronger fill (0.22 against 0.08) and a 2-pixel border.
		Drawing.DrawRectangle(
			new SolidColorBrush(colour, selected ? 0.22 : 0.08),
			new Pen(new SolidColorBrush(colour, 1), selected ? 2 : 1),
			r);

		if (slice.Center is SKRectI c)
		{
			// Centre is relative to the slice bounds, so bounds at x 10 with a centre left of 4
			// give sprite x 14.
			Point ctl = Snap(b.Left + c.Left, b.Top + c.Top);
			Point cbr = Snap(b.Left + c.Right, b.Top + c.Bottom);
			// lines run to the slice edge, not the centre rect
			foreach ((Point a, Point bpt) in new[]
			{
				(new Point(ctl.X, tl.Y), new Point(ctl.X, br.Y)),
				(new Point(cbr.X, tl.Y), new Point(cbr.X, br.Y)),
				(new Point(tl.X, ctl.Y), new Point(br.X, ctl.Y)),
				(new Point(tl.X, cbr.Y), new Point(br.X, cbr.Y)),
			})
			{
				Drawing.DrawLine(Dark, a, bpt);
				Drawing.DrawLine(Light, a, bpt);
			}
		}

		if (slice.Pivot is SKPointI p)
		{
			// The pivot is also relative to the bounds.
			Point pp = Snap(b.Left + p.X, b.Top + p.Y);
			var white = new Pen(Brushes.White, 1);
			Drawing.DrawEllipse(new SolidColorBrush(colour), Dark, pp, 3.5, 3.5);
			Drawing.DrawLine(white, new Point(pp.X - 7, pp.Y), new Point(pp.X + 7, pp.Y));
			Drawing.DrawLine(white, new Point(pp.X, pp.Y - 7), new Point(pp.X, pp.Y + 7));
		}

		// Below zoom 2, only selected slices get a label.
		if (Zoom < 2 && !selected)
			return;

		var label = new FormattedText(slice.Name, System.Globalization.CultureInfo.CurrentCulture,
			FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Brushes.White);
		// The label box sits directly above the top-left corner. It is 6 wider and 2 taller than
		// the text, which is inset by 3 and 1.
		var box = new Rect(tl.X, tl.Y - label.Height - 2, label.Width + 6, label.Height + 2);
		Drawing.DrawRectangle(new SolidColorBrush(colour), null, box);
		Drawing.DrawText(label, new Point(box.X + 3, box.Y + 1));
	}

	private static readonly Pen Dark = new Pen(Brushes.Black, 1);
	private static readonly Pen Light = new Pen(Brushes.White, 1, new DashStyle(new[] { 4.0, 4.0 }, 0));
}
