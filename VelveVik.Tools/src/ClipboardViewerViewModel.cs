/*
 * Reads the format identifiers from a clipboard obtained through a replaceable getter and selects
 * the first one, and that selection starts a preview. A preview is text, a decoded image together
 * with its encoded bytes, or a list of file paths; each SetPreview call sets at most one of text
 * and image. The previous preview bitmap is disposed whenever it is replaced. _formats holds the
 * DataFormat objects that a selected identifier is matched against, so it is refreshed before the
 * selection changes. Failures are reported as warnings and shown as hint text instead of being
 * thrown.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VelveVik.Tools.Infrastructure;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>Lists the formats on the clipboard and previews the selected one as text or image.</summary>
    public partial class ClipboardViewerViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// The DataFormat objects behind Formats; PreviewAsync finds the selected one by its
        /// identifier, so this is assigned before Formats and SelectedFormat change.
        /// </summary>
        private IReadOnlyList<DataFormat> _formats = [];

        public ClipboardViewerViewModel()
        {
            CopyFormatCommand = new AsyncRelayCommand(RefreshAsync);
            DeleteFormatCommand = new AsyncRelayCommand(ClearAsync);
            // The first read waits until the window that owns the clipboard has been shown.
            Dispatcher.UIThread.Post(() => _ = RefreshAsync(), DispatcherPriority.Background);
        }

        /// <summary>The clipboard to read: by default that of the application's active (or last) window.</summary>
        public Func<IClipboard?> GetClipboard { get; set; } = () =>
            Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
                ? (desktop.Windows.FirstOrDefault(window => window.IsActive) ?? desktop.Windows.LastOrDefault())?.Clipboard
                : null;

        /// <summary>Reloads the format list (the button is labelled Refresh).</summary>
        public IAsyncRelayCommand CopyFormatCommand { get; }

        /// <summary>Empties the clipboard (the button is labelled Clear).</summary>
        public IAsyncRelayCommand DeleteFormatCommand { get; }

        /// <summary>
        /// Holds only the identifier strings; the matching format objects are kept in _formats.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasFormats), nameof(FormatCountText), nameof(CanClipboardOperate))]
        public partial IReadOnlyList<string> Formats { get; set; } = [];

        public bool HasFormats => Formats.Count > 0;

        public bool CanClipboardOperate => HasFormats;

        /// <summary>
        /// Exactly one format uses the singular string; any other count, zero included, fills the
        /// count format, so 3 formats give that text with 3.
        /// </summary>
        public string FormatCountText => Formats.Count == 1 ? Strings.ClipboardViewerViewModel_One_format : string.Format(Strings.ClipboardViewerViewModel_Format_count, Formats.Count);

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Fmt))]
        public partial string? SelectedFormat { get; set; }

        public string GroupFmt => Strings.ClipboardViewerViewModel_Clipboard_content;

        /// <summary>
        /// With nothing selected, the header shows the format count instead.
        /// </summary>
        public string Fmt => SelectedFormat ?? FormatCountText;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsPreviewText), nameof(HasPreview))]
        public partial string? PreviewText { get; set; }

        public bool IsPreviewText => PreviewText is not null;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsPreviewBitmap), nameof(HasPreview))]
        public partial Bitmap? PreviewImage { get; set; }

        public bool IsPreviewBitmap => PreviewImage is not null;

        public bool HasPreview => IsPreviewText || IsPreviewBitmap;

        /// <summary>The previewed image, encoded (a bitmap as PNG), for the image viewer.</summary>
        public byte[]? PreviewImageData { get; private set; }

        [ObservableProperty]
        public partial string PreviewHint { get; set; } = Strings.ClipboardViewerViewModel_Select_format;

        /// <summary>
        /// The returned task is discarded, so PreviewAsync catches its own exceptions rather than
        /// letting them escape unobserved.
        /// </summary>
        partial void OnSelectedFormatChanged(string? value) => _ = PreviewAsync(value);

        public async Task RefreshAsync()
        {
            try
            {
                IClipboard? clipboard = GetClipboard();
                // With no clipboard available the list is empty rather than an error.
                _formats = clipboard is null ? [] : await clipboard.GetDataFormatsAsync();
                Formats = _formats.Select(format => format.Identifier).ToList();
                PreviewHint = HasFormats ? Strings.ClipboardViewerViewModel_Select_format : Strings.ClipboardViewerViewModel_Clipboard_empty;
                // Selecting the first identifier (null when the list is empty) starts its preview
                // through OnSelectedFormatChanged. If the identifier equals the current one, the
                // setter raises no change and the old preview stays.
                SelectedFormat = Formats.FirstOrDefault();
            }
            catch (Exception e)
            {
                ToolsDiagnostics.ReportWarning(nameof(ClipboardViewerViewModel), "Reading the clipboard failed.", e);
                // SelectedFormat and the current preview are left as they were.
                Formats = [];
                PreviewHint = Strings.ClipboardViewerViewModel_Unable_read_clipboard;
            }

            // Fmt also depends on FormatCountText, which SelectedFormat's notification does not
            // cover, so it is raised here for both outcomes.
            OnPropertyChanged(nameof(Fmt));
        }

        private async Task ClearAsync()
        {
            if (GetClipboard() is { } clipboard)
            {
                await clipboard.ClearAsync();
            }

            // Refreshes even when there was no clipboard to clear, so the view then shows it as
            // empty.
            await RefreshAsync();
        }

        private async Task PreviewAsync(string? identifier)
        {
            // Clears first, which drops and disposes the old bitmap before the new content is
            // read.
            SetPreview(null, null, null);
            // Identifiers are compared exactly; a null identifier matches nothing.
            DataFormat? format = _formats.FirstOrDefault(f => f.Identifier == identifier);
            if (format is null || GetClipboard() is not { } clipboard)
            {
                PreviewHint = HasFormats ? Strings.ClipboardViewerViewModel_Select_format : Strings.ClipboardViewerViewModel_Clipboard_empty;
                return;
            }

            try
            {
                if (format == DataFormat.Text)
                {
                    SetPreview(await clipboard.TryGetTextAsync(), null, null);
                }
                else if (format == DataFormat.Bitmap && await clipboard.TryGetBitmapAsync() is { } bitmap)
                {
                    using MemoryStream png = new();
                    // Re-encodes the clipboard bitmap so PreviewImageData has bytes for the image
                    // viewer.
                    bitmap.Save(png);
                    SetPreview(null, bitmap, png.ToArray());
                }
                else if (format == DataFormat.File)
                {
                    // Shows each file by its local path, or by its name when it has none, one per
                    // line; a null result gives an empty text.
                    SetPreview(string.Join(Environment.NewLine, (await clipboard.TryGetFilesAsync() ?? []).Select(item => item.TryGetLocalPath() ?? item.Name)), null, null);
                }
                else if (await clipboard.TryGetDataAsync() is { } data && data.Items.FirstOrDefault(item => item.Formats.Contains(format)) is { } item)
                {
                    object? raw = await item.TryGetRawAsync(format);
                    // Image formats (image/png and the like) come as encoded bytes: those preview as the image.
                    if (raw is byte[] encoded && DecodeImage(encoded) is { } image)
                    {
                        SetPreview(null, image, encoded);
                    }
                    else
                    {
                        // Bytes that don't decode as an image are shown as UTF-8 text; any other
                        // raw type gives no preview.
                        SetPreview(raw switch
                        {
                            string text => text,
                            byte[] bytes => Encoding.UTF8.GetString(bytes),
                            _ => null
                        }, null, null);
                    }
                }

                // Covers the branches that set nothing, such as a format with no matching data
                // item.
                if (!HasPreview)
                {
                    PreviewHint = Strings.ClipboardViewerViewModel_No_previewable_content;
                }
            }
            catch (Exception e)
            {
                ToolsDiagnostics.ReportWarning(nameof(ClipboardViewerViewModel), "Clipboard preview failed.", e);
                PreviewHint = Strings.ClipboardViewerViewModel_Preview_failed;
            }
        }

        /// <summary>The bytes as an image, or null when they are no image.</summary>
        private static Bitmap? DecodeImage(byte[] bytes)
        {
            try
            {
                // Any exception while decoding is taken to mean the bytes are not an image.
                return new Bitmap(new MemoryStream(bytes));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void SetPreview(string? text, Bitmap? image, byte[]? imageData)
        {
            // The old bitmap is disposed only after PreviewImage has moved on, and never when the
            // same bitmap is set again.
            Bitmap? old = PreviewImage;
            PreviewText = text;
            PreviewImage = image;
            PreviewImageData = imageData;
            if (old != image)
            {
                old?.Dispose();
            }
        }

        public void Dispose()
        {
            // Releases the preview bitmap through the same path as any other preview change.
            SetPreview(null, null, null);
            GC.SuppressFinalize(this);
        }
    }
}
