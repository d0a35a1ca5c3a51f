/*
 * Holds the observable state of a trimmer for animated GIF and video input: the chosen file, the
 * preview frame, playback and frame-step controls, trim start and end, output size, lossless or
 * re-encode mode, progress and an export command. The MVVM toolkit generator turns each
 * [ObservableProperty] field into a public property that raises PropertyChanged, so views bound to
 * these values update when they are set.
 */
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveVik;
using VelveVik.HelpersLib;
using System.Windows.Input;


namespace VelveVik.Tools;

public partial class AnimatedGifTrimmerViewModel : ObservableObject
{
    /// <summary>
    /// Starts as a prompt listing the accepted input formats rather than a file name.
    /// </summary>
    [ObservableProperty]
    private string _inputFileName = "Open an animated GIF, MP4, WebM, MKV, or AVI";

    [ObservableProperty]
    private string? _inputFilePath;

    [ObservableProperty]
    private IAsyncRelayCommand? _browseCommand;

    [ObservableProperty]
    private bool _canBrowse;

    [ObservableProperty]
    private Bitmap? _previewBitmap;

    [ObservableProperty]
    private bool _hasInput;

    /// <summary>
    /// Commands sit in nullable observable properties, so bindings see null until a command is
    /// assigned and are notified when one is.
    /// </summary>
    [ObservableProperty]
    private IRelayCommand? _previousFrameCommand;

    [ObservableProperty]
    private bool _canEdit;

    [ObservableProperty]
    private IAsyncRelayCommand? _playPauseCommand;

    [ObservableProperty]
    private bool _canPlay;

    [ObservableProperty]
    private string _playPauseText = "Play";

    [ObservableProperty]
    private bool _isPlaying;

    [ObservableProperty]
    private IRelayCommand? _nextFrameCommand;

    [ObservableProperty]
    private string _currentPositionText = "Position: 0 ms";

    [ObservableProperty]
    private string _durationText = "Duration: 0 ms";

    [ObservableProperty]
    private string _frameText = "Frames: none";

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isProgressIndeterminate;

    [ObservableProperty]
    private double _progress;

    /// <summary>
    /// The start, end and selection texts begin at zero in hours:minutes:seconds.milliseconds form.
    /// </summary>
    [ObservableProperty]
    private string _startTimeText = "Start: 00:00:00.000";

    [ObservableProperty]
    private IRelayCommand? _setStartCommand;

    [ObservableProperty]
    private string _endTimeText = "End: 00:00:00.000";

    [ObservableProperty]
    private IRelayCommand? _setEndCommand;

    [ObservableProperty]
    private string _selectionDurationText = "Selection: 00:00:00.000";

    [ObservableProperty]
    private IRelayCommand? _resetTrimCommand;

    [ObservableProperty]
    private decimal? _outputWidth;

    [ObservableProperty]
    private decimal? _outputHeight;

    [ObservableProperty]
    private IRelayCommand? _resetCropCommand;

    [ObservableProperty]
    private bool _canResetCrop;

    [ObservableProperty]
    private bool _isLosslessMode;

    [ObservableProperty]
    private bool _canUseLossless;

    [ObservableProperty]
    private bool _isReencodeMode;

    /// <summary>
    /// Typed as plain ICommand, unlike the other commands, so any ICommand implementation can be
    /// assigned.
    /// </summary>
    [ObservableProperty]
    private ICommand? _exportOrCancelCommand;
}
