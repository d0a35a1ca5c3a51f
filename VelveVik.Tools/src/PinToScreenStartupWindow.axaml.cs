/*
 * Shows the pin-to-screen chooser: a view model built from the given services and options becomes
 * the data context, and the window closes once that view model reports a pin or Escape is
 * released.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System.Threading.Tasks;
using VelveVik.AvaloniaUI.Theming;

namespace VelveVik.Tools;

public partial class PinToScreenStartupWindow : Window
{
    private readonly PinToScreenStartupViewModel _viewModel;

    /// <summary>
    /// Every source here yields null and copying does nothing, so the window can be built without
    /// real services.
    /// </summary>
    public PinToScreenStartupWindow()
        : this(new PinToScreenServices()
        {
            CaptureRegionAsync = () => Task.FromResult<PinToScreenSource>(null),
            GetClipboardImageAsync = () => Task.FromResult<PinToScreenSource>(null),
            SelectImageFileAsync = () => Task.FromResult<PinToScreenSource>(null),
            CopyImage = _ => { }
        }, new PinToScreenOptions())
    {
    }

    public PinToScreenStartupWindow(PinToScreenServices services, PinToScreenOptions options)
    {
        _viewModel = new PinToScreenStartupViewModel(services, options);
        DataContext = _viewModel;
        InitializeComponent();
        RequestedThemeVariant = ThemeManager.GetCurrentTheme();
        // The pinned image stays on screen on its own; this chooser is done.
        _viewModel.Pinned = Close;
    }

    private void OnKeyUp(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();

            // Marks the key handled so it goes no further after closing.
            e.Handled = true;
        }
    }
}
