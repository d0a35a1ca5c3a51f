/*
 * Shows a clipboard viewer bound to a view model the window creates and owns, applies the current
 * theme, and disposes that model when the window closes. A left click on the preview image opens
 * its bytes and the selected format in a separate image viewer.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.HelpersLib;

namespace VelveVik.Tools
{
    public partial class ClipboardViewerWindow : Window
    {
        private readonly ClipboardViewerViewModel _viewModel = new ClipboardViewerViewModel();

        public ClipboardViewerWindow()
        {
            DataContext = _viewModel;
            InitializeComponent();
            RequestedThemeVariant = ThemeManager.GetCurrentTheme();
            Closed += (_, _) => _viewModel.Dispose();
        }

        private void OnImagePointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                byte[]? imageData = _viewModel.PreviewImageData;
                // With no image data, the event stays unhandled so other handlers still receive
                // the click.
                if (imageData != null && imageData.Length > 0)
                {
                    ImageViewerWindowIntegration.ShowImage(imageData, _viewModel.SelectedFormat, null);
                    e.Handled = true;
                }
            }
        }
    }
}
