using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Media;
using SkiaSharp;
using VelveVik.AvaloniaUI.Controls;
using VelveVik.AvaloniaUI.Theming;
using Xunit;

namespace VelveVik.Tests.AvaloniaUI;

public class IconPresenterTests
{
    private static int RedPixels(string icon)
    {
        IconPresenter presenter = new() { Icon = icon, FontSize = 48, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
        // The colour comes from the text colour around it, as in a button.
        Window window = new() { Width = 60, Height = 60, Foreground = Brushes.Red, Content = new Border { Child = presenter } };
        window.Show();
        using SKBitmap shot = Pixels.Capture(presenter);
        window.Close();
        Assert.Equal((48.0, 48.0), (presenter.Bounds.Width, presenter.Bounds.Height));
        return Pixels.Count(shot, Pixels.IsRed);
    }

    [AvaloniaFact]
    public void VelveVikKeys_DrawTheirShapes_OtherKeysGoThroughTheRegistry()
    {
        // tool-rectangle: an 18 x 14 outline, 2 units wide, in a 24-unit grid scaled by 2.
        Assert.InRange(RedPixels(VelveVikIcons.tool_rectangle), 300, 1000);
        Assert.Equal(0, RedPixels("app/plus"));
        Assert.Equal(0, RedPixels("velvevik:no-such-icon"));
    }
}
