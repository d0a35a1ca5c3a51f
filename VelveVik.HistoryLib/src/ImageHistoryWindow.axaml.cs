/*
 * Shows the history's file items as a thumbnail grid that grows in batches. LoadAsync fetches the
 * items through HistoryDialogs. ApplyFilters narrows them into _filtered and resets the grid.
 * LoadNextBatch appends the next slice of _filtered to _shown, the collection the ListBox
 * displays, and it runs both when scrolling nears the end and when a layout pass leaves nothing to
 * scroll. Each tile decodes its thumbnail in the background, and the settings dialog writes
 * straight into the shared settings object before re-filtering.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using VelveVik.AvaloniaUI.Controls;
using VelveVik.HelpersLib;
using VelveVik.HistoryLib.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// The history's files as a grid of thumbnails, filled one batch at a time, with search and
    /// the shared item menu. The settings object is updated on close; the host saves it.
    /// </summary>
    public partial class ImageHistoryWindow : Window
    {
        /// <summary>
        /// Shared by every tile, and used only to pick an icon string for items that get no image
        /// preview.
        /// </summary>
        private static readonly HistoryItemIconConverter IconConverter = new();

        private readonly HistoryManagerSQLite _historyManager;
        private readonly ImageHistorySettings _settings;
        private readonly HistoryItemMenu _menu;
        /// <summary>
        /// Stays a prefix of _filtered, because ApplyFilters clears it and LoadNextBatch appends
        /// starting at index _shown.Count.
        /// </summary>
        private readonly ObservableCollection<HistoryItem> _shown = new();

        /// <summary>
        /// Holds the unfiltered result of the last successful load; _filtered is rebuilt from it on
        /// every filter change.
        /// </summary>
        private List<HistoryItem> _items = [];
        private HistoryItem[] _filtered = [];

        public ImageHistoryWindow(HistoryManagerSQLite historyManager, ImageHistorySettings settings, HistoryWindowServices services)
        {
            InitializeComponent();

            _historyManager = historyManager;
            _settings = settings;

            if (settings.RememberWindowState)
            {
                HistoryDialogs.ApplyPlacement(this, settings.WindowState);
            }

            // Set before the TextChanged and IsCheckedChanged handlers are attached, so restoring
            // them doesn't run ApplyFilters on an empty list.
            SearchTextBox.Text = settings.RememberSearchText ? settings.SearchText : "";
            FavoritesToggle.IsChecked = settings.Favorites;

            ImageList.ItemsSource = _shown;
            // CreateTile reads the settings when a tile is built, so new sizes show up once
            // ApplyFilters clears and re-adds the items.
            ImageList.ItemTemplate = new FuncDataTemplate<HistoryItem?>((item, _) => item == null ? null : CreateTile(item));
            // The menu gets the current selection, the whole filtered list rather than just the
            // shown batch, and a reload callback that starts LoadAsync without awaiting it.
            _menu = new HistoryItemMenu(this, historyManager, services, () => ImageList.SelectedItems!.OfType<HistoryItem>().ToArray(),
                () => _filtered, () => _ = LoadAsync(), true);
            ImageList.ContextMenu = _menu.Menu;

            SearchTextBox.TextChanged += (_, _) => ApplyFilters();
            FavoritesToggle.IsCheckedChanged += (_, _) => ApplyFilters();
            ImageList.DoubleTapped += async (_, _) => await OpenSelectedAsync();
            // Tunnelling, as the ListBox handles Enter itself before a KeyDown handler would see it.
            ImageList.AddHandler(KeyDownEvent, async (_, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                    await OpenSelectedAsync();
                }
            }, RoutingStrategies.Tunnel);
            ImageList.AddHandler(ScrollViewer.ScrollChangedEvent, (_, e) => OnScrollChanged(e));
            // A batch that doesn't fill the view leaves nothing to scroll, so the next one comes after layout.
            ImageList.LayoutUpdated += (_, _) =>
            {
                // With no overflow, ScrollChanged never fires, so each layout pass adds another
                // batch until the view overflows or all filtered items are shown.
                if (ImageList.Scroll is { } scroll && scroll.Extent.Height <= scroll.Viewport.Height && _shown.Count < _filtered.Length)
                {
                    LoadNextBatch();
                }
            };

            Opened += async (_, _) => await LoadAsync();
            Closing += (_, _) => SaveSettings();
        }

        /// <summary>
        /// The items that pass the filters, newest first; the grid shows them a batch at a time.
        /// </summary>
        public IReadOnlyList<HistoryItem> FilteredItems => _filtered;

        public async Task LoadAsync()
        {
            // If no list comes back, the window keeps the items and filters it already had.
            if (await HistoryDialogs.LoadItemsAsync(_historyManager, StatusText) is not { } items)
            {
                return;
            }

            _items = items;
            ApplyFilters();
        }

        private void ApplyFilters()
        {
            // Null text counts as empty, and surrounding spaces are ignored.
            string search = SearchTextBox.Text?.Trim() ?? "";
            bool favorites = FavoritesToggle.IsChecked == true;

            // Only items with a file are tiles; the settings narrow them to image files and to
            // files that still exist.
            _filtered = _items.Where(x => !string.IsNullOrEmpty(x.FilePath) && (!_settings.ImageFilesOnly || FileHelpers.IsImageFile(x.FilePath))
                && (!_settings.HideMissingFiles || File.Exists(x.FilePath)) && (!favorites || x.Favorite) && HistoryWindow.Matches(x, search)).ToArray();

            _shown.Clear();
            LoadNextBatch();
            // The count reported is that of all filtered items, not of the batches shown so far.
            StatusText.Text = _items.Count == 0 ? Strings.HistoryWindows_No_image_history_items
                : _filtered.Length == 0 ? Strings.ImageHistoryWindow_NoItemsMatchCurrentFilter
                : string.Format(Strings.ImageHistoryWindow_ItemsFormat, _filtered.Length);
        }

        private void LoadNextBatch()
        {
            // Math.Max(1, …) makes every call add at least one item even when ItemsPerBatch is
            // zero or negative, so the layout loop always progresses. With 250 filtered items and
            // a batch of 100, successive calls add 100, 100, 50, then nothing.
            foreach (HistoryItem item in _filtered.Skip(_shown.Count).Take(Math.Max(1, _settings.ItemsPerBatch)))
            {
                _shown.Add(item);
            }
        }

        /// <summary>
        /// The next batch comes within two rows of the end when auto-load is on, else at the end.
        /// </summary>
        private void OnScrollChanged(ScrollChangedEventArgs e)
        {
            // Example with ThumbnailHeight 150 and auto-load on: the margin is 300, so with an
            // extent of 3000 and a viewport of 600 a batch loads once the offset reaches 2100.
            // With auto-load off, the margin is 1 pixel, which is the very end.
            if (e.Source is ScrollViewer viewer && _shown.Count < _filtered.Length &&
                viewer.Offset.Y + viewer.Viewport.Height >= viewer.Extent.Height - (_settings.AutoLoadNextBatch ? 2 * _settings.ThumbnailHeight : 1))
            {
                LoadNextBatch();
            }
        }

        private Control CreateTile(HistoryItem item)
        {
            // The header is docked first, so the preview added after it fills the rest of the
            // tile.
            DockPanel tile = new DockPanel { Width = _settings.ThumbnailWidth };
            ToolTip.SetTip(tile, item.FileName);

            if (_settings.ThumbnailHeader != ThumbnailHeaderPosition.None)
            {
                TextBlock header = new TextBlock { Text = item.FileName, TextTrimming = TextTrimming.CharacterEllipsis, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Avalonia.Thickness(0, 2) };
                DockPanel.SetDock(header, _settings.ThumbnailHeader == ThumbnailHeaderPosition.Top ? Dock.Top : Dock.Bottom);
                tile.Children.Add(header);
            }

            // FilePath is non-null here because ApplyFilters drops items with an empty path. The
            // existence check is repeated since HideMissingFiles may be off.
            if (FileHelpers.IsImageFile(item.FilePath!) && File.Exists(item.FilePath))
            {
                Image image = new Image { Height = _settings.ThumbnailHeight, Stretch = Stretch.Uniform };
                tile.Children.Add(image);
                LoadThumbnail(image, item.FilePath!);
            }
            else
            {
                // An icon of the same height keeps non-image and missing-file tiles aligned with
                // the image tiles.
                tile.Children.Add(new IconPresenter { Icon = (string)IconConverter.Convert(item, typeof(string), null!, CultureInfo.CurrentCulture), FontSize = 48, Height = _settings.ThumbnailHeight });
            }

            return tile;
        }

        /// <summary>
        /// Decoded off the UI thread at the tile width, so a batch of large images does not stall
        /// the window.
        /// </summary>
        private async void LoadThumbnail(Image image, string filePath)
        {
            // A floor of 16 keeps the decode width positive even if the setting is tiny or
            // negative.
            int width = Math.Max(16, _settings.ThumbnailWidth);

            try
            {
                // The file is opened, decoded and closed inside the background task. The await
                // resumes on the UI context before Source is set.
                image.Source = await Task.Run(() =>
                {
                    using FileStream stream = File.OpenRead(filePath);
                    return Bitmap.DecodeToWidth(stream, width, BitmapInterpolationMode.MediumQuality);
                });
            }
            catch (Exception e)
            {
                // This is an async void method, so any exception must be caught here. A failed
                // read or decode is only logged, and the tile keeps an empty image.
                DebugHelper.WriteException(e, filePath);
            }
        }

        /// <summary>
        /// Opens the selected files; several files are opened only after a confirmation.
        /// </summary>
        private async Task OpenSelectedAsync()
        {
            // File.Exists returns false for null, so the filter also removes missing paths, and
            // Cast<string> only changes the static type.
            string[] files = ImageList.SelectedItems!.OfType<HistoryItem>().Select(x => x.FilePath).Where(File.Exists).Cast<string>().ToArray();

            // A single file opens at once. Two or more ask first, and a declined dialog opens none
            // of them.
            if (files.Length == 0 || (files.Length > 1 && !await HistoryDialogs.ShowAsync(this, Strings.ImageHistoryWindow_OpenFile,
                new TextBlock { Text = string.Format(Strings.ImageHistoryWindow_ConfirmOpenFileFormat, files.Length) }, Strings.HistoryWindows_Open_image)))
            {
                return;
            }

            foreach (string file in files)
            {
                _menu.OpenFile(file);
            }
        }

        private async void OnImportClick(object? sender, RoutedEventArgs e)
        {
            // LoadAsync is passed as the reload step that runs after the import.
            await HistoryDialogs.ImportAndReloadAsync(this, _historyManager, true, StatusText, LoadAsync);
        }

        private async void OnSettingsClick(object? sender, RoutedEventArgs e)
        {
            // These bounds limit what the dialog accepts: 32 to 1024 pixels for sizes, and 1 to
            // 10000 items per batch.
            NumericUpDown width = Number(_settings.ThumbnailWidth, 32, 1024);
            NumericUpDown height = Number(_settings.ThumbnailHeight, 32, 1024);
            NumericUpDown batch = Number(_settings.ItemsPerBatch, 1, 10000);
            // The index cast relies on the entries following the enum's order of None, Top and
            // Bottom; the value is cast back the same way below.
            ComboBox header = new ComboBox { ItemsSource = new[] { Strings.HistoryWindows_None, Strings.HistoryWindows_Top, Strings.HistoryWindows_Bottom }, SelectedIndex = (int)_settings.ThumbnailHeader, MinWidth = 120 };
            CheckBox autoLoad = Check(Strings.HistoryWindows_Load_the_next_batch_near_the_end, _settings.AutoLoadNextBatch);
            CheckBox hideMissing = Check(Strings.HistoryWindows_Hide_missing_files, _settings.HideMissingFiles);
            CheckBox imagesOnly = Check(Strings.HistoryWindows_Show_image_files_only, _settings.ImageFilesOnly);
            CheckBox rememberSearch = Check(Strings.HistoryWindows_Remember_search_text, _settings.RememberSearchText);
            CheckBox rememberWindow = Check(Strings.HistoryWindows_Remember_window_size_and_position, _settings.RememberWindowState);

            Grid form = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto"), RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"), ColumnSpacing = 12, RowSpacing = 6 };
            (string Label, Control Control)[] rows = [(Strings.HistoryWindows_Thumbnail_width, width), (Strings.HistoryWindows_Thumbnail_height, height),
                (Strings.HistoryWindows_Thumbnail_header, header), (Strings.HistoryWindows_Items_per_batch, batch)];

            // Each label goes in column 0 and its control in column 1 of the same row.
            for (int i = 0; i < rows.Length; i++)
            {
                TextBlock label = new TextBlock { Text = rows[i].Label, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(label, i);
                Grid.SetRow(rows[i].Control, i);
                Grid.SetColumn(rows[i].Control, 1);
                form.Children.Add(label);
                form.Children.Add(rows[i].Control);
            }

            // The dialog's result is ignored, so the values below are read back however it was
            // closed.
            await HistoryDialogs.ShowAsync(this, Strings.HistoryWindows_Image_history_settings,
                new StackPanel { Spacing = 8, Children = { form, autoLoad, hideMissing, imagesOnly, rememberSearch, rememberWindow } }, Strings.HistoryWindows_Done, null);

            // A cleared NumericUpDown has a null Value, and in that case the previous setting is
            // kept.
            _settings.ThumbnailWidth = (int)(width.Value ?? _settings.ThumbnailWidth);
            _settings.ThumbnailHeight = (int)(height.Value ?? _settings.ThumbnailHeight);
            _settings.ItemsPerBatch = (int)(batch.Value ?? _settings.ItemsPerBatch);
            // With no selection the index is -1, which Math.Max turns into None.
            _settings.ThumbnailHeader = (ThumbnailHeaderPosition)Math.Max(0, header.SelectedIndex);
            _settings.AutoLoadNextBatch = autoLoad.IsChecked == true;
            _settings.HideMissingFiles = hideMissing.IsChecked == true;
            _settings.ImageFilesOnly = imagesOnly.IsChecked == true;
            _settings.RememberSearchText = rememberSearch.IsChecked == true;
            _settings.RememberWindowState = rememberWindow.IsChecked == true;
            // Re-filtering applies the new ImageFilesOnly and HideMissingFiles values and rebuilds
            // the tiles with the new sizes and batch size.
            ApplyFilters();

            static NumericUpDown Number(int value, int min, int max) => new NumericUpDown { Value = value, Minimum = min, Maximum = max, Increment = 1, FormatString = "0", MinWidth = 120 };

            static CheckBox Check(string text, bool value) => new CheckBox { Content = text, IsChecked = value };
        }

        private void SaveSettings()
        {
            // When the search text isn't remembered, it is cleared, so the next window starts with
            // an empty box. The favorites toggle is stored either way.
            _settings.SearchText = _settings.RememberSearchText ? SearchTextBox.Text ?? "" : "";
            _settings.Favorites = FavoritesToggle.IsChecked == true;

            if (_settings.RememberWindowState)
            {
                // When the option is off, the placement stored earlier is left as it was.
                HistoryDialogs.SavePlacement(this, _settings.WindowState);
            }
        }
    }
}
