using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;

namespace VelveVik.AvaloniaUI.Integration;

/// <summary>Desktop placement helpers for windows that a host application opens.</summary>
public static class DesktopServices
{
    /// <summary>
    /// Centres the window on the screen of the host's main window. Does nothing without a main window, or
    /// when the window already has a position of its own (restored from settings: a Manual startup location).
    /// Call on the UI thread before Show.
    /// </summary>
    public static void PlaceOnMainWindowScreen(Window window)
    {
        if (window.WindowStartupLocation == WindowStartupLocation.Manual
            || Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } main }
            || main == window
            || main.Screens.ScreenFromWindow(main) is not Screen screen)
        {
            return;
        }

        double scaling = screen.Scaling;
        PixelRect area = screen.WorkingArea;
        double width = double.IsNaN(window.Width) ? window.MinWidth : window.Width;
        double height = double.IsNaN(window.Height) ? window.MinHeight : window.Height;
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Position = new PixelPoint(
            area.X + (int)Math.Max(0, (area.Width - width * scaling) / 2),
            area.Y + (int)Math.Max(0, (area.Height - height * scaling) / 2));
    }
}
