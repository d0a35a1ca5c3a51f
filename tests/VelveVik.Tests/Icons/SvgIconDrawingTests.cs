/*
 * Exercises SvgIconDrawing's loader and renderer on small inline SVGs. Load wraps a body in an svg
 * element with a viewBox, and Draw renders it into a square bitmap with red as the current colour.
 * Pixel counts and single pixels then check the geometry, fill rules, fixed colours, opacity and
 * masks. A separate theory feeds whole documents that Load must reject with a FormatException.
 */
using System.Text;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using SkiaSharp;
using VelveVik.Icons;
using VelveVik.Tests.AvaloniaUI;
using Xunit;

namespace VelveVik.Tests.Icons;

public class SvgIconDrawingTests
{
    /// <summary>
    /// The default viewBox matches the 24 px render, so one unit is one pixel unless a test passes
    /// another viewBox.
    /// </summary>
    private static SvgIconDrawing Load(string body, string viewBox = "0 0 24 24")
        => SvgIconDrawing.Load(new MemoryStream(Encoding.UTF8.GetBytes(
            $"""<svg xmlns="http://www.w3.org/2000/svg" viewBox="{viewBox}">{body}</svg>""")));

    private static SKBitmap Draw(SvgIconDrawing drawing, int size = 24)
        => Pixels.Render(size, context => drawing.Draw(context, new Rect(0, 0, size, size), Brushes.Red));

    [AvaloniaTheory]
    [InlineData("""<svg xmlns="http://www.w3.org/2000/svg"/>""")]
    [InlineData("""<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 0 24"/>""")]
    [InlineData("""<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><text>A</text></svg>""")]
    [InlineData("""<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><g transform="skewX(10)"/></svg>""")]
    public void Load_RejectsMissingOrEmptyViewBoxesAndUnsupportedContent(string svg)
    {
        // Rejected in turn: no viewBox, a zero-width viewBox, a text element and a skew transform.
        Assert.Throws<FormatException>(() => SvgIconDrawing.Load(new MemoryStream(Encoding.UTF8.GetBytes(svg))));
    }

    [AvaloniaFact]
    public void ViewBox_GivesTheSizeAndMovesItsOriginToTheCorner()
    {
        // A viewBox of 12 12 12 12 puts the origin at (12,12) and spans 12 units, so drawing into
        // 24 px scales everything by 2.
        SvgIconDrawing drawing = Load("""<rect x="12" y="12" width="6" height="6" fill="currentColor"/>""", "12 12 12 12");

        using SKBitmap bitmap = Draw(drawing);

        Assert.Equal((12.0, 12.0), (drawing.Width, drawing.Height));
        // The 6-unit square at the viewBox origin fills the top-left quarter once scaled by 2.
        Assert.Equal(12 * 12, Pixels.Count(bitmap, Pixels.IsRed));
        // A red pixel at (0,0) shows the square was moved to the corner, not drawn at (24,24) off
        // the bitmap.
        Assert.True(Pixels.IsRed(bitmap.GetPixel(0, 0)));
    }

    [AvaloniaFact]
    public void Paint_FollowsCurrentColorNoneFixedColoursAndEvenOdd()
    {
        using SKBitmap hole = Draw(Load("""<path fill-rule="evenodd" fill="currentColor" d="M0 0H24V24H0ZM6 6H18V18H6Z"/>"""));
        using SKBitmap fixedColour = Draw(Load("""<g fill="#0000ff"><rect width="24" height="24"/></g><rect width="24" height="24" fill="none"/>"""));
        using SKBitmap faded = Draw(Load("""<rect width="24" height="24" fill="currentColor" fill-opacity="0.5"/>"""));

        // Even-odd turns the inner 12x12 square into a hole: 576 - 144 = 432 red pixels.
        Assert.Equal(24 * 24 - 12 * 12, Pixels.Count(hole, Pixels.IsRed));
        Assert.Equal(0, hole.GetPixel(12, 12).Alpha);
        // The rect takes the group's fixed blue instead of the red brush, and the second rect with
        // fill none paints nothing over it.
        Assert.Equal(new SKColor(0, 0, 255), fixedColour.GetPixel(12, 12));
        // fill-opacity 0.5 gives an alpha near 128, with slack for rounding.
        Assert.InRange(faded.GetPixel(12, 12).Alpha, 120, 135);
    }

    [AvaloniaFact]
    public void Mask_ClipsToItsLightParts()
    {
        using SKBitmap bitmap = Draw(Load("""
            <mask id="m"><rect width="24" height="24" fill="#fff"/><rect width="12" height="24" fill="#000"/></mask>
            <rect width="24" height="24" fill="currentColor" mask="url(#m)"/>
            """));

        // The black rect covers the mask's left 12 columns, so only the white right half stays
        // red: 12x24 pixels.
        Assert.Equal(12 * 24, Pixels.Count(bitmap, Pixels.IsRed));
        Assert.Equal(0, bitmap.GetPixel(4, 12).Alpha);
    }
}
