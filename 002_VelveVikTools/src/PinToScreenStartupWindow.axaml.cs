using Avalonia.Controls;
using Avalonia.Input;
using System.Threading.Tasks;

namespace VelveVik.Tools;

public partial class PinToScreenStartupWindow : Window
{
    private readonly PinToScreenStartupViewModel _viewModel;

    /// <summary>
    /// Parameterless constructor supplies services whose sources always resolve to null and whose
    /// copy does nothing, so the window can be built without real capture, clipboard or file
    /// access.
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

    private void OnKeyUp(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();

            // Marks Escape handled so it does not bubble further after closing.
            e.Handled = true;
        }
    }
}
