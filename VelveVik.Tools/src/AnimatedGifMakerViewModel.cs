/*
 * Holds observable state for building an animated GIF from an image file list: a preview bitmap, a
 * create command and two boolean flags beside them, each exposed as a generated property that
 * raises change notifications.
 */
using Avalonia.Threading;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveVik.HelpersLib;

namespace VelveVik.Tools;

public partial class AnimatedGifMakerViewModel : ImageFileListViewModel
{
    [ObservableProperty]
    private Bitmap? _previewImage;

    [ObservableProperty]
    private bool _hasPreviewImage;

    [ObservableProperty]
    private IAsyncRelayCommand? _createGifCommand;

    [ObservableProperty]
    private bool _canCreateGif;
}
