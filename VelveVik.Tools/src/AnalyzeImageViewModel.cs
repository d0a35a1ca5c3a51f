/*
 * Loads an image from the picker or from a host, keeps a PNG copy of it for the service, and shows
 * a preview. It then sends that copy and the prompt to Service.AnalyzeAsync with the current
 * Options and shows the answer, the time taken or an error. Every image path runs through
 * LoadImage, which resets the result and can start the analysis itself, so the host must set
 * Options and Service before it passes an image. The observable flags IsBusy, PreviewImage and
 * Prompt together drive CanAnalyze. ActiveWindow gives both the options dialog and the clipboard
 * copy a window to work through.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.HelpersLib;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>
/// Sends an image and a prompt to the AI service of the options and shows the answer. The window creates it
/// bare; the host hands it its options, service and image afterwards (Options, OptionsChanged, LoadImage).
/// </summary>
public partial class AnalyzeImageViewModel : ObservableObject
{
    /// <summary>
    /// The loaded image re-encoded as PNG, which is what the service receives. It stays null until
    /// LoadImage succeeds, and AnalyzeAsync does nothing while it is null.
    /// </summary>
    private byte[]? _imageData;

    public AnalyzeImageViewModel()
    {
        PresetPrompts =
        [
            Strings.AnalyzeImageViewModel_What_is_in_this_image, Strings.AnalyzeImageViewModel_Thoroughly_describe_this_image,
            Strings.AnalyzeImageViewModel_Transcribe_image_text, Strings.AnalyzeImageViewModel_Translate_text_into_English
        ];
        // Read once from the Options instance present at construction; assigning Options later
        // does not change Prompt.
        Prompt = Options.Prompt;
        SelectImageCommand = new AsyncRelayCommand(SelectImageAsync);
        EditOptionsCommand = new AsyncRelayCommand(EditOptionsAsync);
        // The lambda reads ResultText when the command runs, not when it is created.
        CopyResultCommand = new AsyncRelayCommand(() => CopyTextAsync(ResultText));
        AnalyzeCommand = new AsyncRelayCommand(AnalyzeAsync);
    }

    public AIOptions Options { get; set; } = new();

    public AnalyzeImageService Service { get; set; } = new();

    /// <summary>Called with the options after the user saved them in the options window.</summary>
    public Action<AIOptions>? OptionsChanged { get; set; }

    /// <summary>The image file picker; without one the application's file picker is used.</summary>
    public Func<Task<string?>>? SelectImageFileRequested { get; set; }

    public IRelayCommand SelectImageCommand { get; }
    public IRelayCommand EditOptionsCommand { get; }
    public IRelayCommand CopyResultCommand { get; }
    public IAsyncRelayCommand AnalyzeCommand { get; }

    public IReadOnlyList<string> PresetPrompts { get; }

    [ObservableProperty]
    public partial string? SelectedPreset { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAnalyze))]
    public partial string Prompt { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasImage), nameof(CanAnalyze))]
    public partial Bitmap? PreviewImage { get; set; }

    public bool HasImage => PreviewImage is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAnalyze))]
    public partial bool IsBusy { get; set; }

    /// <summary>
    /// All three must hold: an image is shown, no analysis is running, and the prompt is not blank
    /// or whitespace.
    /// </summary>
    public bool CanAnalyze => HasImage && !IsBusy && !string.IsNullOrWhiteSpace(Prompt);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasResult))]
    public partial string ResultText { get; set; } = "";

    public bool HasResult => ResultText.Length > 0;

    [ObservableProperty]
    public partial string ElapsedText { get; set; } = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    public partial string? ErrorMessage { get; set; }

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    partial void OnSelectedPresetChanged(string? value)
    {
        // A null selection, such as a cleared preset list, leaves any prompt the user typed
        // unchanged.
        if (value is not null)
        {
            Prompt = value;
        }
    }

    /// <summary>Shows the image (encoded bytes) and, when the options say so, analyzes it at once.</summary>
    public void LoadImage(byte[] imageData)
    {
        using SKBitmap bitmap = SkiaImageHelpers.ByteArrayToBitmap(imageData) ?? throw new InvalidDataException(Strings.PinToScreenStartupViewModel_Unable_load_image);
        using SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        // The bytes are re-encoded as PNG at quality 100, so the service always gets PNG whatever
        // format came in.
        _imageData = png.ToArray();
        // The old bitmap is disposed only after the new one is assigned, so the view never holds a
        // disposed bitmap.
        Bitmap? old = PreviewImage;
        PreviewImage = bitmap.ToBitmap();
        old?.Dispose();
        // A new image clears the previous answer and error so they are not shown against the wrong
        // picture.
        ResultText = "";
        ErrorMessage = null;
        // CanAnalyze is checked as well, so an empty prompt or a running analysis keeps this from
        // starting.
        if (Options.ExecuteAutomatically && CanAnalyze)
        {
            AnalyzeCommand.Execute(null);
        }
    }

    /// <summary>
    /// Prefers the active desktop window and falls back to the last one opened. Without a classic
    /// desktop lifetime this is null, and the dialog and clipboard steps then do nothing.
    /// </summary>
    private static Window? ActiveWindow => Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
        ? desktop.Windows.FirstOrDefault(window => window.IsActive) ?? desktop.Windows.LastOrDefault()
        : null;

    private async Task SelectImageAsync()
    {
        // A host-supplied picker takes priority; otherwise the first file picked in the shared
        // file dialog is used, and a cancelled dialog yields null.
        string? path = SelectImageFileRequested is not null
            ? await SelectImageFileRequested()
            : (await BrowseFiles.SelectFilesAsync(FileDialogUtils.CreateBrowseOptions(null, false, false, FileDialogUtils.ImageFilter)))?.FirstOrDefault()?.Path.LocalPath;
        if (path is null)
        {
            return;
        }

        try
        {
            // Read or decode failures, including the InvalidDataException from LoadImage, end up
            // in ErrorMessage rather than propagating out of the command.
            LoadImage(await File.ReadAllBytesAsync(path));
        }
        catch (Exception e)
        {
            ErrorMessage = e.Message;
        }
    }

    private async Task EditOptionsAsync()
    {
        AnalyzeImageOptionsWindow window = new(Options, Service);
        // Without an owner window the dialog is never shown and counts as not saved.
        bool saved = ActiveWindow is { } owner ? await window.ShowDialog<bool>(owner) : false;
        if (saved)
        {
            OptionsChanged?.Invoke(Options);
        }
    }

    private async Task AnalyzeAsync()
    {
        if (_imageData is null)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        // The result area shows a placeholder while the service call is awaited; on success it is
        // overwritten with the answer.
        ResultText = Strings.AnalyzeImageViewModel_Thinking;
        Stopwatch watch = Stopwatch.StartNew();
        try
        {
            ResultText = await Service.AnalyzeAsync(Options, _imageData, Prompt);
            // The stopwatch covers only the service call, so the clipboard copy below is not
            // included in the time shown.
            ElapsedText = string.Format(Strings.AnalyzeImageViewModel_Time_ms, watch.ElapsedMilliseconds);
            if (Options.CopyResult)
            {
                await CopyTextAsync(ResultText);
            }
        }
        catch (Exception e)
        {
            ResultText = "";
            // An InvalidOperationException gets the API key hint appended; any other exception
            // shows only its own message.
            ErrorMessage = e is InvalidOperationException ? $"{e.Message} {Strings.AnalyzeImageViewModel_Configure_API_key}" : e.Message;
        }
        finally
        {
            // Runs on both success and failure, so CanAnalyze becomes true again even after an
            // error.
            IsBusy = false;
        }
    }

    private static async Task CopyTextAsync(string text)
    {
        // Empty text is not copied, so the clipboard is left untouched when there is no result or
        // no window.
        if (text.Length > 0 && ActiveWindow?.Clipboard is { } clipboard)
        {
            await clipboard.SetTextAsync(text);
        }
    }
}
