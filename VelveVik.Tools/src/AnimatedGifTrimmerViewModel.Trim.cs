/*
 * Loads a GIF into composited frames, per-frame durations, its raw bytes and its block structure,
 * then plays, steps and seeks through the frames. It keeps a trim range of whole frames and a crop
 * with an output size, and exports that range as a new GIF. The export is either lossless, cutting
 * the original blocks through GifBlocks.Trim, or re-encoded from the composited frames. Lossless
 * export is offered only when nothing is cropped or scaled and the first kept frame decodes
 * correctly on its own; UpdateModes enforces this after every range, crop or size change. Changed
 * notifies the drawn controls to redraw.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Sdcb.SimdCodecs.Gif;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>
/// Loads a GIF's frames, plays and steps through them, and exports a time range: losslessly by copying
/// the range's frame blocks, or re-encoded with a crop and an output size.
/// </summary>
public partial class AnimatedGifTrimmerViewModel : IDisposable
{
    /// <summary>
    /// Called after a successful export.
    /// </summary>
    private readonly Action? _playNotificationSound;
    private readonly DispatcherTimer _playTimer = new();
    /// <summary>
    /// Each frame fully composited, as it is shown at that point in the animation. The re-encode
    /// and the independence check both read these.
    /// </summary>
    private List<SKBitmap> _frames = [];
    /// <summary>
    /// UI copies of _frames, index for index, used for the preview.
    /// </summary>
    private List<Bitmap> _frameBitmaps = [];
    /// <summary>
    /// The delay of each frame in ms, each at least 10; a still image gets a single 100 ms entry.
    /// </summary>
    private int[] _durations = [];
    /// <summary>
    /// The original file bytes, kept for lossless trimming.
    /// </summary>
    private byte[] _data = [];
    private GifBlocks? _gif;
    /// <summary>
    /// How many times the output plays, with 0 meaning forever; the re-encode passes it on
    /// unchanged.
    /// </summary>
    private int _loopCount;
    private CancellationTokenSource? _exportCancellation;
    private string? _outputFilePath;
    /// <summary>
    /// Caches the decode-and-compare result for each frame index; a new load clears it.
    /// </summary>
    private readonly Dictionary<int, bool> _independent = [];

    public AnimatedGifTrimmerViewModel(Action? playNotificationSound)
    {
        _playNotificationSound = playNotificationSound;
        CanBrowse = true;
        PlayPauseText = Strings.AnimatedGifTrimmer_Play;
        // Re-encode is the default mode; lossless becomes available only once UpdateModes allows
        // it.
        IsReencodeMode = true;
        BrowseCommand = new AsyncRelayCommand(async () =>
        {
            if (SelectInputRequested is not null && await SelectInputRequested() is { Length: > 0 } path)
            {
                await LoadInputAsync(path);
            }
        });
        // Stepping stops at the first and last frames rather than wrapping around.
        PreviousFrameCommand = new RelayCommand(() => ShowFrame(Math.Max(0, FrameIndex - 1)));
        NextFrameCommand = new RelayCommand(() => ShowFrame(Math.Min(FrameCount - 1, FrameIndex + 1)));
        PlayPauseCommand = new AsyncRelayCommand(() =>
        {
            SetPlaying(!IsPlaying);
            return Task.CompletedTask;
        });
        // The start moves to the shown frame, and the end is pushed forward if needed so the range
        // stays valid.
        SetStartCommand = new RelayCommand(() => SetRange(FrameIndex, Math.Max(FrameIndex, EndFrame)));
        // The end moves to the shown frame, and the start is pulled back if needed.
        SetEndCommand = new RelayCommand(() => SetRange(Math.Min(StartFrame, FrameIndex), FrameIndex));
        ResetTrimCommand = new RelayCommand(() => SetRange(0, FrameCount - 1));
        ResetCropCommand = new RelayCommand(() =>
        {
            // The output size returns to the canvas size; assigning OutputWidth and OutputHeight
            // also reruns UpdateModes.
            CropRect = FullRect;
            OutputWidth = CanvasWidth;
            OutputHeight = CanvasHeight;
        });
        ExportOrCancelCommand = new AsyncRelayCommand(ExportOrCancelAsync);
        ShowOutputCommand = new RelayCommand(() => UrlLauncher.Open(Path.GetDirectoryName(_outputFilePath)!));
        _playTimer.Tick += (_, _) =>
        {
            // Playback stays inside the range: after EndFrame, or from before StartFrame, it jumps
            // to StartFrame.
            int next = FrameIndex >= EndFrame || FrameIndex < StartFrame ? StartFrame : FrameIndex + 1;
            ShowFrame(next);
            // Each tick waits for the next frame's own delay, and never less than 20 ms.
            _playTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(20, _durations[next]));
        };
    }

    public Func<Task<string?>>? SelectInputRequested { get; set; }

    /// <summary>Asks for the output file, given a suggested name.</summary>
    public Func<string, Task<string?>>? SelectOutputRequested { get; set; }

    public Action<string>? ShowErrorRequested { get; set; }

    public IRelayCommand ShowOutputCommand { get; }

    /// <summary>Raised when the crop or the position changes, so the overlay and timeline redraw.</summary>
    public event EventHandler? Changed;

    public int FrameCount => _frames.Count;
    public int FrameIndex { get; private set; }
    public int StartFrame { get; private set; }
    public int EndFrame { get; private set; }
    /// <summary>
    /// The canvas size comes from the first frame, and every decoded frame shares that size.
    /// </summary>
    public int CanvasWidth => _frames.Count > 0 ? _frames[0].Width : 0;
    public int CanvasHeight => _frames.Count > 0 ? _frames[0].Height : 0;
    public SKRectI FullRect => new(0, 0, CanvasWidth, CanvasHeight);

    /// <summary>The part of the canvas kept, in canvas pixels.</summary>
    public SKRectI CropRect { get; private set; }

    /// <summary>Start time of each frame, and the total, in ms.</summary>
    public int TimeAt(int frame) => _durations.Take(frame).Sum();
    /// <summary>
    /// For example, delays [100, 50, 100] give a total of 250 ms, and TimeAt(2) is 150.
    /// </summary>
    public int DurationMs => _durations.Sum();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanExportOrCancel))]
    public partial bool IsExporting { get; set; }

    /// <summary>
    /// Export stays clickable while exporting, where it acts as Cancel.
    /// </summary>
    public bool CanExportOrCancel => IsExporting || (HasInput && !IsBusy);

    public string ExportButtonText => IsExporting ? Strings.VideoTrimmer_Cancel : Strings.AnimatedGifTrimmer_Export;

    /// <summary>
    /// Checks the file itself as well, so the button turns off after the file is deleted.
    /// </summary>
    public bool CanShowOutput => _outputFilePath is not null && File.Exists(_outputFilePath);

    partial void OnIsExportingChanged(bool value) => OnPropertyChanged(nameof(ExportButtonText));

    partial void OnIsBusyChanged(bool value) => OnPropertyChanged(nameof(CanExportOrCancel));

    partial void OnHasInputChanged(bool value) => OnPropertyChanged(nameof(CanExportOrCancel));

    partial void OnOutputWidthChanged(decimal? value) => UpdateModes();

    partial void OnOutputHeightChanged(decimal? value) => UpdateModes();

    /// <summary>
    /// An invariant culture keeps the separators fixed; for example, 1500 ms gives "00:00:01.500".
    /// </summary>
    public static string FormatTime(int ms) => TimeSpan.FromMilliseconds(ms).ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);

    public async Task LoadInputAsync(string path)
    {
        SetPlaying(false);
        CanBrowse = false;
        IsBusy = true;
        IsProgressIndeterminate = true;
        InputFileName = Strings.AnimatedGifTrimmer_Loading;
        try
        {
            (byte[] data, GifBlocks gif, List<SKBitmap> frames, int[] durations, int loopCount) = await Task.Run(() => Decode(path));
            // Old frames are disposed only after the new file has decoded, so a failed load keeps
            // the previous GIF usable.
            DisposeFrames();
            (_data, _gif, _frames, _durations, _loopCount) = (data, gif, frames, durations, loopCount);
            _independent.Clear();
            // All frames are converted up front, so playback only swaps bitmaps.
            _frameBitmaps = frames.Select(frame => frame.ToBitmap()).ToList();
            InputFilePath = path;
            InputFileName = Path.GetFileName(path);
            HasInput = CanEdit = true;
            CanPlay = frames.Count > 1;
            DurationText = $"Duration: {DurationMs} ms";
            CropRect = FullRect;
            OutputWidth = CanvasWidth;
            OutputHeight = CanvasHeight;
            // The range covers every frame at first; this also runs UpdateModes with the new crop
            // and size.
            SetRange(0, frames.Count - 1);
            ShowFrame(0);
        }
        catch (Exception e)
        {
            // After a failure the label goes back to the file still loaded, or to the prompt when
            // none is loaded.
            InputFileName = InputFilePath is null ? Strings.AnimatedGifTrimmer_ChooseGif : Path.GetFileName(InputFilePath);
            ShowErrorRequested?.Invoke(e is NotSupportedException ? Strings.AnimatedGifTrimmer_UnsupportedGif : Strings.AnimatedGifTrimmer_InvalidGif);
        }
        finally
        {
            IsBusy = false;
            IsProgressIndeterminate = false;
            CanBrowse = true;
        }
    }

    /// <summary>The file's bytes, its block structure, every frame composited as shown, their delays and the loop count.</summary>
    private static (byte[], GifBlocks, List<SKBitmap>, int[], int) Decode(string path)
    {
        byte[] data = File.ReadAllBytes(path);
        // Parsed before decoding, for lossless export; a parse failure surfaces as an invalid GIF.
        GifBlocks gif = GifBlocks.Parse(data);
        using SKCodec codec = SKCodec.Create(new MemoryStream(data)) ?? throw new InvalidDataException();
        if (codec.EncodedFormat != SKEncodedImageFormat.Gif)
        {
            throw new InvalidDataException();
        }

        SKImageInfo info = new(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        List<SKBitmap> frames = [];
        SKCodecFrameInfo[] frameInfos = codec.FrameInfo;
        // Always at least one frame, so a still image still gives a playable list.
        int count = Math.Max(1, codec.FrameCount);
        for (int i = 0; i < count; i++)
        {
            SKBitmap frame = new(info);
            // When Skia reports a frame that this one builds on, that earlier result is copied in
            // first and the new frame is decoded over it.
            int prior = i > 0 ? frameInfos[i].RequiredFrame : -1;
            if (prior >= 0)
            {
                frames[prior].CopyTo(frame);
            }

            SKCodecResult result = codec.GetPixels(info, frame.GetPixels(), new SKCodecOptions(i, prior));
            // A truncated file is accepted and keeps what decoded. Any other failure frees every
            // bitmap and raises NotSupportedException, which the loader reports as unsupported.
            if (result is not (SKCodecResult.Success or SKCodecResult.IncompleteInput))
            {
                frame.Dispose();
                frames.ForEach(f => f.Dispose());
                throw new NotSupportedException();
            }

            frames.Add(frame);
        }

        // Very short or zero delays are raised to 10 ms, so timeline math always sees positive
        // durations.
        int[] durations = count == 1 ? [100] : frameInfos.Select(f => Math.Max(f.Duration, 10)).ToArray();
        // Skia gives -1 for forever and otherwise the repetitions; the encoder wants how often it plays.
        int loopCount = codec.RepetitionCount < 0 ? 0 : codec.RepetitionCount + 1;
        return (data, gif, frames, durations, loopCount);
    }

    private void ShowFrame(int index)
    {
        if (_frameBitmaps.Count == 0)
        {
            return;
        }

        // The index is clamped, so out-of-range requests show the nearest end frame.
        FrameIndex = Math.Clamp(index, 0, _frameBitmaps.Count - 1);
        PreviewBitmap = _frameBitmaps[FrameIndex];
        CurrentPositionText = $"Position: {TimeAt(FrameIndex)} ms";
        FrameText = $"{Strings.AnimatedGifTrimmer_Frame} {FrameIndex + 1} / {FrameCount}";
        // Raised on every frame change, so the timeline's playhead follows playback.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Moves the playhead to the frame shown at the time.</summary>
    public void Seek(int ms) => ShowFrame(FrameAt(ms));

    /// <summary>
    /// Returns the frame on screen at a given time. For example, with delays [100, 100, 100], 150
    /// ms gives 1; times at or past the total give the last frame.
    /// </summary>
    private int FrameAt(int ms)
    {
        int time = 0;
        for (int i = 0; i < _durations.Length; i++)
        {
            time += _durations[i];
            if (ms < time)
            {
                return i;
            }
        }

        return Math.Max(0, _durations.Length - 1);
    }

    /// <summary>The trim range, first and last frame kept (inclusive).</summary>
    public void SetRange(int start, int end)
    {
        if (FrameCount == 0)
        {
            return;
        }

        // The end is clamped to at least the start. For example, SetRange(5, 2) with 10 frames
        // keeps frame 5 alone.
        StartFrame = Math.Clamp(start, 0, FrameCount - 1);
        EndFrame = Math.Clamp(end, StartFrame, FrameCount - 1);
        StartTimeText = FormatTime(TimeAt(StartFrame));
        // The end time shown is where the last kept frame ends, not where it starts.
        EndTimeText = FormatTime(TimeAt(EndFrame + 1));
        SelectionDurationText = FormatTime(TimeAt(EndFrame + 1) - TimeAt(StartFrame));
        UpdateModes();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Accepts full or shortened forms, for example "01.250" gives 1250 ms; any other text gives
    /// null.
    /// </summary>
    private static int? ParseTime(string? text) =>
        TimeSpan.TryParseExact(text?.Trim(), [@"hh\:mm\:ss\.fff", @"hh\:mm\:ss", @"mm\:ss\.fff", @"ss\.fff"], CultureInfo.InvariantCulture, out TimeSpan time)
            ? (int)time.TotalMilliseconds : null;

    /// <summary>A typed start time (hh:mm:ss.fff); the range starts at the frame shown then. Bad text restores the field.</summary>
    public void SetStartTime(string? text)
    {
        if (ParseTime(text) is { } ms)
        {
            // The end is pushed forward if needed so the range never inverts.
            SetRange(FrameAt(ms), Math.Max(FrameAt(ms), EndFrame));
        }
        else
        {
            // Reapplying the current range rewrites the text fields, which discards what was
            // typed.
            SetRange(StartFrame, EndFrame);
        }
    }

    /// <summary>A typed end time; the range ends with the frame shown just before it.</summary>
    public void SetEndTime(string? text)
    {
        if (ParseTime(text) is { } ms)
        {
            // One ms is taken off so that a frame boundary ends the range with the frame before
            // it. For example, with [100, 100, 100], 200 ms keeps frames 0 and 1.
            int end = FrameAt(Math.Max(0, ms - 1));
            SetRange(Math.Min(StartFrame, end), end);
        }
        else
        {
            SetRange(StartFrame, EndFrame);
        }
    }

    /// <summary>The crop, in canvas pixels, clipped to the canvas; the output size follows it.</summary>
    public void SetCrop(SKRectI rect)
    {
        // Clipped to the canvas first; a rectangle that leaves less than a pixel is ignored.
        rect.Intersect(FullRect);
        if (rect.Width < 1 || rect.Height < 1)
        {
            return;
        }

        CropRect = rect;
        // A new crop resets the output to its own size, which means no scaling.
        OutputWidth = rect.Width;
        OutputHeight = rect.Height;
        UpdateModes();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Scaling counts too, so an uncropped canvas with a changed output size is still cropped here.
    /// </summary>
    private bool IsCropped => CropRect != FullRect || OutputWidth != CropRect.Width || OutputHeight != CropRect.Height;

    /// <summary>Lossless needs the frames as they are and a first frame that needs none before it.</summary>
    private void UpdateModes()
    {
        CanResetCrop = HasInput && IsCropped;
        // Lossless needs the file's own pixels and size, and a first kept frame that looks the
        // same when decoded alone.
        CanUseLossless = HasInput && !IsCropped && _gif is not null && IsIndependent(StartFrame);
        // Leaving lossless mode selected when it is unavailable would let an export fail later, so
        // re-encode is selected instead.
        if (!CanUseLossless && IsLosslessMode)
        {
            IsReencodeMode = true;
            IsLosslessMode = false;
        }
    }

    /// <summary>
    /// Whether a file starting with the frame shows it as it is shown here. The block flags answer most
    /// cases; a frame that only declares transparency is decoded alone and compared.
    /// </summary>
    private bool IsIndependent(int frame)
    {
        // The block flags settle most cases without decoding anything.
        if (_gif!.IsIndependent(frame))
        {
            return true;
        }

        if (!_independent.TryGetValue(frame, out bool independent))
        {
            using SKCodec? codec = SKCodec.Create(new MemoryStream(_gif.Trim(_data, frame, frame)));
            using SKBitmap alone = new(_frames[frame].Info);
            // A one-frame file is cut from the original and decoded; the frame is independent only
            // if that decode succeeds and every pixel matches the composited frame.
            independent = codec is not null && codec.GetPixels(alone.Info, alone.GetPixels()) == SKCodecResult.Success
                && alone.GetPixelSpan().SequenceEqual(_frames[frame].GetPixelSpan());
            _independent[frame] = independent;
        }

        return independent;
    }

    private void SetPlaying(bool playing)
    {
        // Playback cannot start on a still image, even if asked to.
        IsPlaying = playing && CanPlay;
        PlayPauseText = IsPlaying ? Strings.AnimatedGifTrimmer_Pause : Strings.AnimatedGifTrimmer_Play;
        if (IsPlaying)
        {
            // The first wait uses the current frame's own delay, at least 20 ms.
            _playTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(20, _durations[FrameIndex]));
            _playTimer.Start();
        }
        else
        {
            _playTimer.Stop();
        }
    }

    private async Task ExportOrCancelAsync()
    {
        if (IsExporting)
        {
            // While exporting, the same command cancels the export instead.
            _exportCancellation?.Cancel();
            return;
        }

        // For example, "cat.gif" suggests "cat_trimmed.gif".
        string suggested = Path.GetFileNameWithoutExtension(InputFilePath) + "_trimmed.gif";
        if (SelectOutputRequested is null || await SelectOutputRequested(suggested) is not { Length: > 0 } output)
        {
            return;
        }

        await ExportAsync(output);
    }

    /// <summary>Writes the range to the file: the raw frame blocks in lossless mode, else re-encoded with crop and size.</summary>
    public async Task ExportAsync(string output)
    {
        if (!string.Equals(Path.GetExtension(output), ".gif", StringComparison.OrdinalIgnoreCase))
        {
            ShowErrorRequested?.Invoke(Strings.AnimatedGifTrimmer_OutputExtension);
            return;
        }

        // Full paths are compared, so a relative path to the source is caught too; the comparison
        // is case-sensitive.
        if (string.Equals(Path.GetFullPath(output), Path.GetFullPath(InputFilePath!), StringComparison.Ordinal))
        {
            ShowErrorRequested?.Invoke(Strings.AnimatedGifTrimmer_SourceOverwrite);
            return;
        }

        // Checked again here because ExportAsync can be called directly, bypassing the mode
        // update.
        if (IsLosslessMode && !IsIndependent(StartFrame))
        {
            ShowErrorRequested?.Invoke($"{Strings.AnimatedGifTrimmer_DependentFrame} {Strings.AnimatedGifTrimmer_UseReencode}");
            return;
        }

        SetPlaying(false);
        CancellationTokenSource cancellation = _exportCancellation = new CancellationTokenSource();
        IsExporting = IsBusy = true;
        Progress = 0;
        // Values are captured before the worker starts; the output size is kept between 1 and
        // 10000, and a null size means the canvas size.
        int start = StartFrame, end = EndFrame, width = (int)Math.Clamp(OutputWidth ?? CanvasWidth, 1, 10000), height = (int)Math.Clamp(OutputHeight ?? CanvasHeight, 1, 10000);
        SKRectI crop = CropRect;
        bool lossless = IsLosslessMode;
        try
        {
            // Lossless mode copies the range's blocks out of the original bytes; otherwise the
            // frames are drawn again.
            byte[] result = await Task.Run(() => lossless ? _gif!.Trim(_data, start, end) : Reencode(start, end, crop, width, height, cancellation.Token));
            // Checked after the work as well, so a cancel during a lossless cut, which takes no
            // token, still writes nothing.
            cancellation.Token.ThrowIfCancellationRequested();
            await File.WriteAllBytesAsync(output, result);
            _outputFilePath = output;
            OnPropertyChanged(nameof(CanShowOutput));
            // The re-encode reports up to 90%, and the final 100 marks the completed write.
            Progress = 100;
            _playNotificationSound?.Invoke();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            ShowErrorRequested?.Invoke(e.Message);
        }
        finally
        {
            // Cleared on success, cancel and error alike, so the controls come back.
            IsExporting = IsBusy = false;
        }
    }

    private byte[] Reencode(int start, int end, SKRectI crop, int width, int height, CancellationToken cancellationToken)
    {
        List<GifAnimationFrame> frames = [];
        for (int i = start; i <= end; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using SKBitmap output = new(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            using (SKCanvas canvas = new(output))
            using (SKImage frame = SKImage.FromBitmap(_frames[i]))
            {
                canvas.Clear(SKColors.Transparent);
                // The crop area of the composited frame is scaled to the output size with Mitchell
                // cubic sampling.
                canvas.DrawImage(frame, crop, new SKRect(0, 0, width, height), new SKSamplingOptions(SKCubicResampler.Mitchell));
            }

            frames.Add(new GifAnimationFrame(output.Bytes, TimeSpan.FromMilliseconds(_durations[i])));
            // Progress is posted to the UI thread because this runs on a worker thread.
            Dispatcher.UIThread.Post(() => Progress = 90.0 * (frames.Count) / (end - start + 1));
        }

        // The source's play count is kept, so the trimmed GIF loops like the original.
        return GifEncoder.EncodeAnimation(frames, width, height, 4, new GifEncodeOptions { LoopCount = _loopCount, Dither = true });
    }

    private void DisposeFrames()
    {
        // The preview is cleared before the bitmaps are freed, so the view never draws a disposed
        // bitmap.
        PreviewBitmap = null;
        _frameBitmaps.ForEach(bitmap => bitmap.Dispose());
        _frames.ForEach(frame => frame.Dispose());
        _frameBitmaps = [];
        _frames = [];
    }

    public void Dispose()
    {
        // The timer is stopped first so no tick reads frames while they are being freed.
        _playTimer.Stop();
        _exportCancellation?.Cancel();
        DisposeFrames();
        GC.SuppressFinalize(this);
    }
}
