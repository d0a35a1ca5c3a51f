/*
 * Hosts a window-picking view model in an Avalonia window. The view model is built from settings
 * and callbacks, then set as the data context before the markup loads. On open, the window's
 * native handle is passed to it, and it is disposed when the window closes.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using VelveVik.AvaloniaUI.Theming;
using System;

namespace VelveVik.Tools
{
    public partial class BorderlessWindowWindow : Window
    {
        private readonly BorderlessWindowViewModel _viewModel;

        /// <summary>
        /// Uses default settings and a toggle callback that returns false for every call.
        /// </summary>
        public BorderlessWindowWindow()
            : this(new BorderlessWindowSettings(), static (_, _) => false)
        {
        }

        public BorderlessWindowWindow(BorderlessWindowSettings options, Func<string, bool, bool> toggleWindow, Action<BorderlessWindowSettings>? settingsChanged = null, Action? playNotificationSound = null)
        {
            _viewModel = new BorderlessWindowViewModel(options, toggleWindow, settingsChanged, playNotificationSound);
            DataContext = _viewModel;
            AvaloniaXamlLoader.Load(this);
            RequestedThemeVariant = ThemeManager.GetCurrentTheme();
            // Lets the view model close this window.
            _viewModel.CloseRequested = Close;
            Opened += OnOpened;
            Closed += (_, _) => _viewModel.Dispose();
        }

        private void OnOpened(object? sender, EventArgs e)
        {
            // Passes IntPtr.Zero when no platform handle is available.
            _viewModel.SetIgnoredWindowHandle(TryGetPlatformHandle()?.Handle ?? IntPtr.Zero);
        }

        private void OnWindowListDropDownOpened(object? sender, EventArgs e)
        {
            // Refreshes the list every time the dropdown opens.
            _viewModel.ReloadWindowList();
        }
    }
}
