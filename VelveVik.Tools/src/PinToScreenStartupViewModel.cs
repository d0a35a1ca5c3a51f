/*
 * Drives the pin startup window: each of the three commands runs PinAsync with one host source
 * from PinToScreenServices and the message to show when that source yields nothing. PinAsync
 * clears IsIdle around the work and, given an image, hands it to PinRequested, or else to a new
 * PinToScreenWindow sharing this view model's options and services, then raises Pinned.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>Gets an image to pin from a region, the clipboard or a file, and pins it.</summary>
public partial class PinToScreenStartupViewModel : ObservableObject
{
    private readonly PinToScreenServices _services;
    private readonly PinToScreenOptions _options;

    public PinToScreenStartupViewModel(PinToScreenServices services, PinToScreenOptions options)
    {
        _services = services;
        _options = options;
        CaptureRegionCommand = new AsyncRelayCommand(() => PinAsync(_services.CaptureRegionAsync, Strings.PinToScreenStartupViewModel_No_region_selected));
        FromClipboardCommand = new AsyncRelayCommand(() => PinAsync(_services.GetClipboardImageAsync, Strings.PinToScreenStartupViewModel_Clipboard_no_image));
        SelectImageFileCommand = new AsyncRelayCommand(() => PinAsync(_services.SelectImageFileAsync, Strings.PinToScreenStartupViewModel_No_image_selected));
    }

    /// <summary>Shows the pinned window; by default a <see cref="PinToScreenWindow"/>.</summary>
    public Action<PinToScreenSource>? PinRequested { get; set; }

    /// <summary>Raised after an image was pinned.</summary>
    public Action? Pinned { get; set; }

    public IAsyncRelayCommand CaptureRegionCommand { get; }
    public IAsyncRelayCommand FromClipboardCommand { get; }
    public IAsyncRelayCommand SelectImageFileCommand { get; }

    [ObservableProperty]
    public partial bool IsIdle { get; set; } = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    public partial string? ErrorMessage { get; set; }

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    private async Task PinAsync(Func<Task<PinToScreenSource?>> getSource, string nothingMessage)
    {
        // IsIdle stays false while a source is awaited so the view can bind against it; the
        // finally sets it back even after an error or an early return.
        IsIdle = false;
        ErrorMessage = null;
        try
        {
            // A null source means nothing was supplied, e.g. the picker was cancelled; that shows
            // the command's own message rather than the load error.
            if (await getSource() is not { } source)
            {
                ErrorMessage = nothingMessage;
                return;
            }

            (PinRequested ?? (s => new PinToScreenWindow(s, _options, _services).Show()))(source);
            Pinned?.Invoke();
        }
        catch (Exception)
        {
            // Any exception from the source, from showing the window or from a Pinned handler ends
            // up as this one generic message.
            ErrorMessage = Strings.PinToScreenStartupViewModel_Unable_load_image;
        }
        finally
        {
            IsIdle = true;
        }
    }
}
