using Avalonia.Controls;

namespace VelveVik.AvaloniaUI.Platform;

/// <summary>Start-up placement for tool windows.</summary>
public static class WindowPlacementHelper
{
    /// <summary>
    /// Opens the window at the given size in the centre of its screen, shrunk to the screen's working area
    /// when the screen is smaller.
    /// </summary>
    public static void SetupCenterScreen(Window window, double width, double height)
    {
        if ((window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary) is { } screen)
        {
            width = Math.Min(width, screen.WorkingArea.Width / screen.Scaling);
            height = Math.Min(height, screen.WorkingArea.Height / screen.Scaling);
        }

        window.Width = width;
        window.Height = height;
        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }
}
