/*
 * Checks how IconRegistry turns an icon key and a pack into SVG artwork read through a stream
 * lookup, and that keys without artwork give no icon and draw nothing. Registry builds a registry
 * over in-memory SVG files keyed by path, and returns null for any other name, just as a missing
 * file would.
 */
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using SkiaSharp;
using VelveVik.Icons;
using VelveVik.Tests.AvaloniaUI;
using Xunit;

namespace VelveVik.Tests.Icons;

public class IconRegistryTests
{
    /// <summary>
    /// A 16x16 square inset 4 units from every edge, so at 24 px it paints 256 pixels and leaves
    /// the corners clear.
    /// </summary>
    private const string Box = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><rect x="4" y="4" width="16" height="16" fill="currentColor"/></svg>""";

    private static IconRegistry Registry(params (string Name, string Svg)[] files)
        => new(name => files.FirstOrDefault(file => file.Name == name).Svg is { } svg ? new MemoryStream(Encoding.UTF8.GetBytes(svg)) : null);

    [AvaloniaFact]
    public void Get_DrawsTheKeysSvgInTheForeground_AndAPacksOwnDrawingFirst()
    {
        const string Left = """<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><rect width="12" height="24" fill="currentColor"/></svg>""";
        // For the Legacy pack the key must resolve to the pack's own file, a 12x24 left half,
        // ahead of the common test/box.svg.
        IconRegistry registry = Registry(("test/box.svg", Box), ("legacy/test/box.svg", Left));

        using SKBitmap common = Pixels.Render(24, context => registry.Get("test/box", IconPack.Common)!.Draw(context, new Rect(0, 0, 24, 24), Brushes.Red));
        using SKBitmap legacy = Pixels.Render(24, context => registry.Get("test/box", IconPack.Legacy)!.Draw(context, new Rect(0, 0, 24, 24), Brushes.Red));

        Assert.Equal(16 * 16, Pixels.Count(common, Pixels.IsRed));
        // Pixel (1,1) lies outside the inset square, so it must stay transparent.
        Assert.Equal(0, common.GetPixel(1, 1).Alpha);
        Assert.Equal(12 * 24, Pixels.Count(legacy, Pixels.IsRed));
    }

    [AvaloniaFact]
    public void UnknownKeys_HaveNoIcon_AndTheirViewDrawsBlank()
    {
        Assert.Null(Registry(("test/box.svg", Box)).Get("test/other"));
        // No artwork ships: every product key draws blank.
        Assert.Null(IconRegistry.Default.Get(PhotoEditorIcons.Move));
        Assert.Null(IconRegistry.Default.Get(AppIcons.ImageHistory));

        // The view is given a red foreground, so any drawn artwork would show as red pixels; a
        // count of zero means nothing was drawn.
        Window window = new() { Width = 40, Height = 40, Content = new IconView(PixelEditorIcons.Pencil, 32) { Foreground = Brushes.Red } };
        window.Show();
        using SKBitmap shot = Pixels.Capture((Control)window.Content);
        Assert.Equal(0, Pixels.Count(shot, Pixels.IsRed));
        window.Close();
    }
}
