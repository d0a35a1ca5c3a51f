/*
 * Shows a window for editing pin-to-screen options through a view model, applies the current
 * theme, and closes with the view model's result when it requests closing.
 */
using Avalonia.Controls;
using VelveVik.AvaloniaUI.Theming;

namespace VelveVik.Tools
{
    public partial class PinToScreenOptionsWindow : Window
    {
        public PinToScreenOptionsWindow() : this(new PinToScreenOptions())
        {
        }

        public PinToScreenOptionsWindow(PinToScreenOptions options)
        {
            PinToScreenOptionsViewModel viewModel = new PinToScreenOptionsViewModel(options);
            DataContext = viewModel;

            InitializeComponent();

            RequestedThemeVariant = ThemeManager.GetCurrentTheme();

            // Close(result) hands the result back to the code awaiting this window when it was
            // opened as a dialog.
            viewModel.CloseRequested = result => Close(result);
        }
    }
}
