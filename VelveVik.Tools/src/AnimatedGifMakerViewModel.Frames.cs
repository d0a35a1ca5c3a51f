/*
 * Turns an ordered list of image files into one animated GIF and keeps a looping preview of the
 * result up to date. Every change to the list goes through OnImagesChanged, which starts a
 * debounced background load of all frames; the loaded bitmaps are then cycled by a DispatcherTimer
 * whose interval follows the frame delay. LoadFrames and EncodeGif are shared by the preview and
 * by CreateGifAsync, which snapshots the settings, encodes on a worker thread and writes the file.
 * The preview bitmaps belong to this class: SetPreviewFrames disposes each replaced set, and
 * Dispose releases the last set.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Sdcb.SimdCodecs.Gif;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.HelpersLib;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>The frames, timing and output of the GIF maker, its animated preview and the encoding.</summary>
public partial class AnimatedGifMakerViewModel
{
    /// <summary>
    /// Advances the preview one frame per tick. It runs on the UI thread, so the tick handler can
    /// set PreviewImage directly.
    /// </summary>
    private readonly DispatcherTimer _previewTimer = new();
    /// <summary>
    /// Owned bitmaps currently being cycled; only SetPreviewFrames replaces them, and it disposes
    /// the previous list.
    /// </summary>
    private List<Bitmap> _previewFrames = [];
    private int _previewIndex;
    /// <summary>
    /// Belongs to the newest preview load. Starting another load cancels it, which makes a
    /// superseded load drop its result.
    /// </summary>
    private CancellationTokenSource? _previewCancellation;
    /// <summary>
    /// True while an encode is running, so CanCreateGif stays false until it ends.
    /// </summary>
    private bool _creating;

    public AnimatedGifMakerViewModel()
    {
        AddFilesCommand = new AsyncRelayCommand(AddFromPickerAsync);
        RemoveSelectedFilesCommand = new RelayCommand(RemoveSelected);
        MoveSelectedFilesUpCommand = new RelayCommand(() => MoveSelection(-1));
        MoveSelectedFilesDownCommand = new RelayCommand(() => MoveSelection(1));
        BrowseOutputFileCommand = new AsyncRelayCommand(async () => await BrowseOutputFileAsync());
        CreateGifCommand = new AsyncRelayCommand(CreateGifAsync);
        _previewTimer.Tick += (_, _) =>
        {
            // With no frames loaded the tick does nothing, which avoids a modulo by zero.
            if (_previewFrames.Count > 0)
            {
                _previewIndex = (_previewIndex + 1) % _previewFrames.Count;
                PreviewImage = _previewFrames[_previewIndex];
            }
        };
    }

    /// <summary>Asks for the output file, given a suggested name; null when cancelled.</summary>
    public Func<string, Task<string?>>? SelectOutputFileRequested { get; set; }

    public IRelayCommand AddFilesCommand { get; }
    public IRelayCommand RemoveSelectedFilesCommand { get; }
    public IRelayCommand MoveSelectedFilesUpCommand { get; }
    public IRelayCommand MoveSelectedFilesDownCommand { get; }
    public IRelayCommand BrowseOutputFileCommand { get; }

    public string FilesSummary => ImageCountText;

    [ObservableProperty]
    public partial string? SelectedImage { get; set; }

    public bool HasSelection => HasSelectedImages;

    /// <summary>
    /// Up is offered only when no selected item is already first, matching the block-or-nothing
    /// rule in MoveSelection.
    /// </summary>
    public bool CanMoveSelectedFilesUp => SelectedImages.Count > 0 && SelectedImages.All(path => Images.IndexOf(path) > 0);

    public bool CanMoveSelectedFilesDown => SelectedImages.Count > 0 && SelectedImages.All(path => Images.IndexOf(path) is var i && i >= 0 && i < Images.Count - 1);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FrameDelaySummary))]
    public partial decimal? FrameDelayMs { get; set; } = 100;

    /// <summary>
    /// A null delay counts as 100 ms, and the value is kept between 10 ms and one minute.
    /// </summary>
    public int FrameDelay => (int)Math.Clamp(FrameDelayMs ?? 100, 10, 60000);

    /// <summary>
    /// For example, 100 ms gives "10 fps" and 30 ms gives "33.33 fps".
    /// </summary>
    public string FrameDelaySummary => $"{1000.0 / FrameDelay:0.##} fps";

    [ObservableProperty]
    public partial bool LoopForever { get; set; } = true;

    /// <summary>Plays after the first; 0 repeats forever.</summary>
    [ObservableProperty]
    public partial decimal? RepeatCount { get; set; } = 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOutputFile), nameof(OutputFileDisplay))]
    public partial string? OutputFilePath { get; set; }

    public bool HasOutputFile => !string.IsNullOrEmpty(OutputFilePath);

    public string OutputFileDisplay => OutputFilePath ?? "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    public partial string? StatusMessage { get; set; }

    public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

    [ObservableProperty]
    public partial string FramePreviewSummary { get; set; } = "";

    [ObservableProperty]
    public partial bool IsPreviewing { get; set; }

    /// <summary>The GIF's loop count as the encoder takes it: how often it plays, 0 forever; without looping once.</summary>
    public int LoopCount => !LoopForever ? 1 : (RepeatCount ?? 0) <= 0 ? 0 : (int)RepeatCount! + 1;

    /// <summary>
    /// Changing the delay retimes a preview that is already playing, without reloading its frames.
    /// </summary>
    partial void OnFrameDelayMsChanged(decimal? value) => _previewTimer.Interval = TimeSpan.FromMilliseconds(FrameDelay);

    partial void OnPreviewImageChanged(Bitmap? value) => HasPreviewImage = value is not null;

    /// <summary>
    /// Any list change refreshes the summary and the create flag, and starts a new preview load.
    /// </summary>
    protected override void OnImagesChanged()
    {
        OnPropertyChanged(nameof(FilesSummary));
        UpdateCanCreate();
        UpdatePreview();
    }

    protected override void OnSelectionChanged()
    {
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(CanMoveSelectedFilesUp));
        OnPropertyChanged(nameof(CanMoveSelectedFilesDown));
    }

    private void MoveSelection(int step)
    {
        // Indices are processed front-first when moving up and back-first when moving down. For
        // example, to move items 2 and 3 down, 3 goes to 4 before 2 goes to 3; the other order
        // would swap the two selected items with each other.
        List<int> indices = SelectedImages.Select(Images.IndexOf).Where(i => i >= 0).OrderBy(i => step < 0 ? i : -i).ToList();
        // If any item would leave the list, nothing moves, so the selection always moves as a
        // block.
        if (indices.Count == 0 || indices.Any(i => i + step < 0 || i + step >= Images.Count))
        {
            return;
        }

        // The selection is captured before the moves and applied again afterwards.
        IReadOnlyList<string> selection = SelectedImages;
        foreach (int index in indices)
        {
            Images.Move(index, index + step);
        }

        SetSelectedImages(selection);
    }

    /// <summary>
    /// A GIF needs at least two images, and no second encode may start while one is running.
    /// </summary>
    private void UpdateCanCreate() => CanCreateGif = Images.Count >= 2 && !_creating;

    /// <summary>The frames on one canvas, the size of the first; the others are fitted and centred on it.</summary>
    public static List<SKBitmap> LoadFrames(IReadOnlyList<string> files)
    {
        List<SKBitmap> frames = [];
        // The canvas is set from the first file that loads, so unreadable files are skipped and
        // never decide the size.
        SKSizeI canvas = default;
        foreach (string file in files)
        {
            using SKBitmap? image = SkiaImageHelpers.LoadImage(file);
            if (image is null)
            {
                continue;
            }

            if (frames.Count == 0)
            {
                canvas = new SKSizeI(image.Width, image.Height);
            }

            using SKBitmap fitted = image.Width == canvas.Width && image.Height == canvas.Height
                ? image.Copy()
                : ImageResizerViewModel.Resize(image, canvas.Width, canvas.Height, ImageResizeMode.Fit);
            // Every frame is a fresh RGBA, unpremultiplied canvas cleared to transparent. An image
            // fitted smaller than the canvas is centred, with transparent borders around it.
            SKBitmap frame = new(new SKImageInfo(canvas.Width, canvas.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            using (SKCanvas drawing = new(frame))
            {
                drawing.Clear(SKColors.Transparent);
                // For example, a 400×200 image fitted onto an 800×600 canvas, if it scales to
                // 800×400, is drawn at (0, 100).
                drawing.DrawBitmap(fitted, (canvas.Width - fitted.Width) / 2, (canvas.Height - fitted.Height) / 2);
            }

            frames.Add(frame);
        }

        return frames;
    }

    /// <summary>Encodes the frames as an animated GIF with one delay and the loop count.</summary>
    public static byte[] EncodeGif(IReadOnlyList<SKBitmap> frames, int delayMs, int loopCount)
    {
        // The raw pixel bytes are passed on directly, which relies on the RGBA layout that
        // LoadFrames produces.
        GifAnimationFrame[] gifFrames = frames.Select(frame => new GifAnimationFrame(frame.Bytes, TimeSpan.FromMilliseconds(delayMs))).ToArray();
        // The output size comes from the first frame, because all frames share the same canvas.
        return GifEncoder.EncodeAnimation(gifFrames, frames[0].Width, frames[0].Height, 4, new GifEncodeOptions { LoopCount = loopCount, Dither = true });
    }

    /// <summary>
    /// Runs as async void from OnImagesChanged, so every exception is caught inside it.
    /// </summary>
    private async void UpdatePreview()
    {
        // Cancelling the previous load makes its delay or its result check stop, so an older load
        // can never overwrite a newer one.
        _previewCancellation?.Cancel();
        CancellationTokenSource cancellation = _previewCancellation = new CancellationTokenSource();
        _previewTimer.Stop();
        // The list is copied so that the worker thread never reads the live collection.
        List<string> files = Images.ToList();
        if (files.Count < 2)
        {
            SetPreviewFrames([]);
            FramePreviewSummary = "";
            return;
        }

        IsPreviewing = true;
        try
        {
            // A 150 ms debounce, so a burst of list edits starts only one load.
            await Task.Delay(150, cancellation.Token);
            (List<Bitmap> bitmaps, string size) = await Task.Run(() =>
            {
                List<SKBitmap> frames = LoadFrames(files);
                try
                {
                    // Skia bitmaps become Avalonia bitmaps on the worker thread, and the Skia ones
                    // are always disposed afterwards, whether or not the conversion succeeds.
                    return (frames.Select(frame => frame.ToBitmap()).ToList(), $"{frames[0].Width} × {frames[0].Height}");
                }
                finally
                {
                    frames.ForEach(frame => frame.Dispose());
                }
            }, cancellation.Token);
            // A load that was superseded during the work disposes its own bitmaps instead of
            // showing them.
            if (cancellation.IsCancellationRequested)
            {
                bitmaps.ForEach(bitmap => bitmap.Dispose());
                return;
            }

            SetPreviewFrames(bitmaps);
            FramePreviewSummary = string.Format(Strings.AnimatedGifMakerViewModel_Preview_info, bitmaps.Count, size);
            _previewTimer.Interval = TimeSpan.FromMilliseconds(FrameDelay);
            _previewTimer.Start();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            DebugHelper.WriteException(e, "GIF preview failed");
            SetPreviewFrames([]);
            FramePreviewSummary = Strings.AnimatedGifMakerViewModel_Preview_failed;
        }
        finally
        {
            // Only the newest load clears the busy flag, so a cancelled earlier load cannot hide
            // the indicator of the one still running.
            if (cancellation == _previewCancellation)
            {
                IsPreviewing = false;
            }
        }
    }

    /// <summary>
    /// The new frames are shown before the old ones are disposed, so PreviewImage never refers to a
    /// disposed bitmap.
    /// </summary>
    private void SetPreviewFrames(List<Bitmap> frames)
    {
        List<Bitmap> old = _previewFrames;
        _previewFrames = frames;
        _previewIndex = 0;
        PreviewImage = frames.FirstOrDefault();
        old.ForEach(bitmap => bitmap.Dispose());
    }

    private async Task<bool> BrowseOutputFileAsync()
    {
        // The suggested name follows the first image, for example "a.png" gives "a.gif".
        string suggested = Images.Count > 0 ? Path.GetFileNameWithoutExtension(Images[0]) + ".gif" : "animation.gif";
        if (SelectOutputFileRequested is not null && await SelectOutputFileRequested(suggested) is { Length: > 0 } path)
        {
            OutputFilePath = path;
            return true;
        }

        return false;
    }

    private async Task CreateGifAsync()
    {
        // Without an output path the user is asked for one; a cancelled dialog stops the creation.
        if (!HasOutputFile && !await BrowseOutputFileAsync())
        {
            return;
        }

        _creating = true;
        UpdateCanCreate();
        StatusMessage = Strings.AnimatedGifMakerViewModel_Creating;
        string output = OutputFilePath!;
        List<string> files = Images.ToList();
        // Settings are captured before the background work starts. For example, looping forever
        // with RepeatCount 2 gives LoopCount 3, repeat 0 gives 0 (forever), and no looping gives
        // 1.
        int delay = FrameDelay, loopCount = LoopCount;
        try
        {
            // Frames are loaded again from disk at full size rather than reused from the preview.
            await Task.Run(() =>
            {
                List<SKBitmap> frames = LoadFrames(files);
                try
                {
                    File.WriteAllBytes(output, EncodeGif(frames, delay, loopCount));
                }
                finally
                {
                    frames.ForEach(frame => frame.Dispose());
                }
            });
            StatusMessage = string.Format(Strings.AnimatedGifMakerViewModel_Created, output);
        }
        catch (Exception e)
        {
            DebugHelper.WriteException(e, "GIF creation failed");
            StatusMessage = Strings.AnimatedGifMakerViewModel_Create_failed;
        }
        finally
        {
            // Reset in finally, so a failed encode still allows another attempt.
            _creating = false;
            UpdateCanCreate();
        }
    }

    public override void Dispose()
    {
        // Cancels any preview still loading and releases the bitmaps being shown before the base
        // class cleans up.
        _previewCancellation?.Cancel();
        _previewTimer.Stop();
        SetPreviewFrames([]);
        base.Dispose();
    }
}
