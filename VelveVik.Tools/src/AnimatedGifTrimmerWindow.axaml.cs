using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using VelveVik.AvaloniaUI;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.Tools.Localization;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.Tools
{
    public partial class AnimatedGifTrimmerWindow : Window
    {
        /// <summary>
        /// Owned by this window and disposed when it closes; the handlers below all read it, so it
        /// must exist before InitializeComponent.
        /// </summary>
        private readonly AnimatedGifTrimmerViewModel _viewModel;

        /// <summary>
        /// Parameterless form for the XAML designer and loader; opens with no file loaded.
        /// </summary>
        public AnimatedGifTrimmerWindow() : this(null)
        {
        }

        public AnimatedGifTrimmerWindow(string inputFilePath, Action playNotificationSound = null)
        {
            // DataContext is set before InitializeComponent so compiled bindings resolve against
            // the view-model on first load.
            _viewModel = new AnimatedGifTrimmerViewModel(playNotificationSound);
            DataContext = _viewModel;

            InitializeComponent();
            RequestedThemeVariant = ThemeManager.GetCurrentTheme();

            // The view-model has no window reference; pickers and error boxes are supplied here as
            // callbacks.
            _viewModel.SelectInputRequested = SelectInputAsync;
            _viewModel.SelectOutputRequested = SelectOutputAsync;
            _viewModel.ShowErrorRequested = message => MessageBox.Show(this, message, Strings.AnimatedGifTrimmer_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);

            DragDrop.SetAllowDrop(this, true);
            AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            // Loading waits for Opened so the window exists as an owner for any error dialog
            // raised during the load.
            Opened += async (_, _) =>
            {
                // Null or empty means start with no input.
                if (!string.IsNullOrEmpty(inputFilePath))
                {
                    await _viewModel.LoadInputAsync(inputFilePath);
                }
            };

            // Releases view-model resources such as the preview bitmap and any playback when the
            // window goes away.
            Closed += (_, _) => _viewModel.Dispose();
        }

        /// <summary>
        /// Shows an open-file picker for GIF input and returns the selected path, or null if canceled.
        /// </summary>
        private async Task<string> SelectInputAsync()
        {
            IStorageFile file = (await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Strings.AnimatedGifTrimmer_Open,
                AllowMultiple = false,
                FileTypeFilter =
                [
                    new FilePickerFileType(Strings.AnimatedGifTrimmer_GifFiles)
                    {
                        Patterns = ["*.gif"]
                    },
                    new FilePickerFileType(Strings.VideoTrimmer_AllFiles)
                    {
                        Patterns = ["*"]
                    }
                ]
            })).FirstOrDefault();

            // TryGetLocalPath yields null for storage items without a local file path, and that
            // null is handled the same as a cancel.
            return file?.TryGetLocalPath();
        }

        /// <summary>
        /// Shows a save-file picker for the trimmed GIF output and returns the selected path, or null if canceled.
        /// </summary>
        private async Task<string> SelectOutputAsync(string suggestedName)
        {
            IStorageFile file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Strings.AnimatedGifTrimmer_Export,
                SuggestedFileName = suggestedName,
                SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(Path.GetDirectoryName(_viewModel.InputFilePath)),
                DefaultExtension = "gif",
                ShowOverwritePrompt = true,
                FileTypeChoices =
                [
                    new FilePickerFileType(Strings.AnimatedGifTrimmer_GifFiles)
                    {
                        Patterns = ["*.gif"]
                    }
                ]
            });

            return file?.TryGetLocalPath();
        }

        /// <summary>
        /// Applies the start text box value to the view-model when the user leaves the field.
        /// </summary>
        private void OnStartTimeLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // The text box binds one way, so typed text only reaches the view-model through
                // this call or the Enter handler.
                _viewModel.SetStartTime(textBox.Text);
            }
        }

        /// <summary>
        /// Applies the end text box value to the view-model when the user leaves the field.
        /// </summary>
        private void OnEndTimeLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                _viewModel.SetEndTime(textBox.Text);
            }
        }

        /// <summary>
        /// Applies the start text box value to the view-model when Enter is pressed.
        /// </summary>
        private void OnStartTimeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && sender is TextBox textBox)
            {
                _viewModel.SetStartTime(textBox.Text);
                // Marking Enter as handled keeps it from bubbling to other handlers.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the end text box value to the view-model when Enter is pressed.
        /// </summary>
        private void OnEndTimeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && sender is TextBox textBox)
            {
                _viewModel.SetEndTime(textBox.Text);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Accepts file drag operations while idle.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Drops are refused during export or loading, matching the Browse button's enabled
            // state.
            e.DragEffects = _viewModel.CanBrowse && e.DataTransfer.Formats.Contains(DataFormat.File)
                ? DragDropEffects.Copy
                : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Loads the first dropped file when idle.
        /// </summary>
        private async void OnDrop(object sender, DragEventArgs e)
        {
            // Re-checked here because state may change between drag-over and drop.
            if (!_viewModel.CanBrowse)
            {
                return;
            }

            // Only the first dropped file is used; folders and other items are skipped by the type
            // filter.
            string path = e.DataTransfer.TryGetFiles()?.OfType<IStorageFile>().FirstOrDefault()?.TryGetLocalPath();

            if (path != null)
            {
                // Marked handled before awaiting so the mark is set while the event is still being
                // routed.
                e.Handled = true;
                await _viewModel.LoadInputAsync(path);
            }
        }
    }
}
