/*
 * Binds a network monitor view model, built from the supplied services, to this window and ties
 * its lifetime to the window's: it starts when the window opens and is disposed when the window
 * closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using VelveVik.AvaloniaUI.Theming;
using System;

namespace VelveVik.Tools
{
    public partial class NetworkMonitorWindow : Window
    {
        private readonly NetworkMonitorViewModel _viewModel;

        public NetworkMonitorWindow() : this(new NetworkMonitorServices()) { }

        public NetworkMonitorWindow(NetworkMonitorServices services)
        {
            _viewModel = new NetworkMonitorViewModel(services);
            DataContext = _viewModel;
            AvaloniaXamlLoader.Load(this);
            RequestedThemeVariant = ThemeManager.GetCurrentTheme();

            Opened += OnOpened;
            Closed += OnClosed;
        }

        private void OnOpened(object? sender, EventArgs e)
        {
            // Unsubscribing first means Start runs only once, even if Opened fires again.
            Opened -= OnOpened;
            _viewModel.Start();
        }

        private void OnClosed(object? sender, EventArgs e)
        {
            // Unsubscribing means Dispose runs only once for this window.
            Closed -= OnClosed;
            _viewModel.Dispose();
        }
    }
}
