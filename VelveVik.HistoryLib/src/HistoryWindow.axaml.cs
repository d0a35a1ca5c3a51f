/*
 * Items are loaded through HistoryDialogs into _items, and every change to the search box,
 * favourites toggle, type, host or process combo boxes or date pickers rebuilds _shown, which the
 * list, status text and preview follow. The header and every row share one HistoryColumnLayout, so
 * resizing or hiding a column in the header applies to all rows at once. The item menu reads the
 * selection and _shown through delegates and reloads through LoadAsync. Settings are read in the
 * constructor and written back to the same object when the window closes.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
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
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// All history items in a list with configurable columns, search and filters, a preview of
    /// the selected image and the shared item menu. The settings object is updated on close; the
    /// host saves it.
    /// </summary>
    public partial class HistoryWindow : Window
    {
        /// <summary>
        /// Static and shared by all rows; CreateRow asks it for the icon of each item.
        /// </summary>
        private static readonly HistoryItemIconConverter IconConverter = new();

        private readonly HistoryManagerSQLite _historyManager;
        private readonly HistorySettings _settings;
        /// <summary>
        /// The single layout that the header panel and every row panel point to; it is filled from
        /// settings.Columns here and turned back into settings by SaveSettings.
        /// </summary>
        private readonly HistoryColumnLayout _layout = new();
        private readonly HistoryItemMenu _menu;

        /// <summary>
        /// _items holds everything loaded; _shown is the filtered subset bound to the list and
        /// handed to the menu.
        /// </summary>
        private List<HistoryItem> _items = [];
        private HistoryItem[] _shown = [];
        /// <summary>
        /// Set while several filter controls are changed in a row (LoadAsync, OnResetFiltersClick),
        /// so each control's change event returns at once and the caller filters a single time
        /// afterwards.
        /// </summary>
        private bool _suppressFilters;

        public HistoryWindow(HistoryManagerSQLite historyManager, HistorySettings settings, HistoryWindowServices services)
        {
            InitializeComponent();

            _historyManager = historyManager;
            _settings = settings;
            // Loaded before CreateHeader and the row template so the first layout pass already
            // uses the saved widths and visibility.
            _layout.Load(settings.Columns);

            if (settings.RememberWindowState)
            {
                HistoryDialogs.ApplyPlacement(this, settings.WindowState);
            }

            // These controls get their values before the change handlers below are attached, so
            // setting them here starts no filtering on the still empty item list.
            SearchTextBox.Text = settings.RememberSearchText ? settings.SearchText : "";
            FavoritesToggle.IsChecked = settings.Favorites;
            MainGrid.ColumnDefinitions[0].Width = new GridLength(settings.HistoryListWidth);

            CreateHeader();
            // Each list entry gets its own row panel from CreateRow; a null item yields no
            // control.
            HistoryList.ItemTemplate = new FuncDataTemplate<HistoryItem?>((item, _) => item == null ? null : CreateRow(item));
            // The menu gets delegates instead of arrays, so each action sees the selection and the
            // filtered list as they are when it runs; the reload delegate starts LoadAsync and
            // discards its task.
            _menu = new HistoryItemMenu(this, historyManager, services, () => HistoryList.SelectedItems!.OfType<HistoryItem>().ToArray(),
                () => _shown, () => _ = LoadAsync(), false);
            HistoryList.ContextMenu = _menu.Menu;

            SearchTextBox.TextChanged += (_, _) => ApplyFilters();
            FavoritesToggle.IsCheckedChanged += (_, _) => ApplyFilters();
            foreach (ComboBox comboBox in new[] { TypeComboBox, HostComboBox, ProcessComboBox })
            {
                comboBox.SelectionChanged += (_, _) => ApplyFilters();
            }
            FromDatePicker.SelectedDateChanged += (_, _) => ApplyFilters();
            ToDatePicker.SelectedDateChanged += (_, _) => ApplyFilters();
            HistoryList.SelectionChanged += (_, _) => UpdatePreview();
            HistoryList.DoubleTapped += (_, _) => OpenSelected();

            // Items are first read when the window opens, not in the constructor.
            Opened += async (_, _) => await LoadAsync();
            Closing += (_, _) => SaveSettings();
        }

        /// <summary>
        /// The items the list shows, newest first.
        /// </summary>
        public IReadOnlyList<HistoryItem> ShownItems => _shown;

        /// <summary>
        /// Reads all items again, e.g. after an action changed the database.
        /// </summary>
        public async Task LoadAsync()
        {
            // When the load yields null, the old items, choices and list are left unchanged.
            if (await HistoryDialogs.LoadItemsAsync(_historyManager, StatusText) is not { } items)
            {
                return;
            }

            _items = items;
            // Replacing ItemsSource and SelectedIndex below raises SelectionChanged; the flag
            // makes those calls no-ops and ApplyFilters runs once at the end with the new items.
            _suppressFilters = true;
            SetChoices(TypeComboBox, Strings.HistoryWindows_All_types, _items.Select(x => x.Type));
            SetChoices(HostComboBox, Strings.HistoryWindows_All_hosts, _items.Select(x => x.Host));
            // The process list has no "all" label, so its index 0 entry is an empty string.
            SetChoices(ProcessComboBox, null, HistoryHelpers.GetProcessNames(_items));
            _suppressFilters = false;
            ApplyFilters();
        }

        /// <summary>
        /// Keeps the chosen entry when it still exists; index 0 means "all".
        /// </summary>
        private static void SetChoices(ComboBox comboBox, string? all, IEnumerable<string?> values)
        {
            // Index 0 is the "all" entry and is not remembered; any other choice is kept as its
            // string.
            object? selected = comboBox.SelectedIndex > 0 ? comboBox.SelectedItem : null;
            // Blank values are dropped, then duplicates removed and the rest sorted, both ignoring
            // case, after the "all" label: values "png", "PNG", null, "jpg" give [all, "jpg",
            // "png"].
            List<string> items = [all ?? "", .. values.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase)
                .Order(StringComparer.OrdinalIgnoreCase)!];
            comboBox.ItemsSource = items;
            // IndexOf is case-sensitive and gives -1 when the kept value is no longer listed;
            // Math.Max turns that into 0, so a choice of "Image" that vanished after a reload
            // falls back to "all".
            comboBox.SelectedIndex = Math.Max(0, selected is string value ? items.IndexOf(value) : 0);
        }

        private void ApplyFilters()
        {
            if (_suppressFilters)
            {
                return;
            }

            // An unset filter matches everything: an empty search, an unchecked toggle, index 0 in
            // a combo box, or no date.
            string search = SearchTextBox.Text?.Trim() ?? "";
            bool favorites = FavoritesToggle.IsChecked == true;
            string? type = TypeComboBox.SelectedIndex > 0 ? TypeComboBox.SelectedItem as string : null;
            string? host = HostComboBox.SelectedIndex > 0 ? HostComboBox.SelectedItem as string : null;
            string? process = ProcessComboBox.SelectedIndex > 0 ? ProcessComboBox.SelectedItem as string : null;
            // Dates are compared by day only, so both bounds are inclusive: a from and to on the
            // same day show all items of that day.
            DateTime? from = FromDatePicker.SelectedDate?.Date;
            DateTime? to = ToDatePicker.SelectedDate?.Date;

            _shown = _items.Where(x => (!favorites || x.Favorite) && Matches(x, search)
                && (type == null || string.Equals(x.Type, type, StringComparison.OrdinalIgnoreCase))
                && (host == null || string.Equals(x.Host, host, StringComparison.OrdinalIgnoreCase))
                && (process == null || string.Equals(x.TagsProcessName, process, StringComparison.OrdinalIgnoreCase))
                && (from == null || x.DateTime.Date >= from) && (to == null || x.DateTime.Date <= to)).ToArray();

            // The status tells apart no items loaded at all, no item passing the filters, and the
            // count shown.
            HistoryList.ItemsSource = _shown;
            StatusText.Text = _items.Count == 0 ? Strings.HistoryWindows_No_history_items
                : _shown.Length == 0 ? Strings.HistoryWindow_NoItemsMatchCurrentFilters
                : string.Format(Strings.HistoryWindow_ItemsFormat, _shown.Length);
            // The old selection may have left the list, so the preview is rebuilt.
            UpdatePreview();
        }

        /// <summary>
        /// Search looks at the file name, the tag and the tag values, ignoring case.
        /// </summary>
        internal static bool Matches(HistoryItem item, string search)
        {
            // An item without a Tags dictionary counts as no match on tag values.
            return search.Length == 0 || Contains(item.FileName) || Contains(item.Tag) || (item.Tags?.Values.Any(Contains) ?? false);

            bool Contains(string? text) => text?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        }

        private void UpdatePreview()
        {
            // SelectedItems can be null, which is treated as no selection.
            HistoryItem[] selected = HistoryList.SelectedItems?.OfType<HistoryItem>().ToArray() ?? [];
            Bitmap? bitmap = null;

            // Only a single selected image that exists on disk is previewed; File.Exists is false
            // for a null path, so the later uses of FilePath never see null.
            if (selected.Length == 1 && File.Exists(selected[0].FilePath) && FileHelpers.IsImageFile(selected[0].FilePath!))
            {
                try
                {
                    using FileStream stream = File.OpenRead(selected[0].FilePath!);
                    // Decoded scaled to a width of 1600 pixels rather than at full size; a file
                    // that cannot be read or decoded is logged and leaves the text shown instead.
                    bitmap = Bitmap.DecodeToWidth(stream, 1600, BitmapInterpolationMode.MediumQuality);
                }
                catch (Exception e)
                {
                    DebugHelper.WriteException(e);
                }
            }

            (PreviewImage.Source as IDisposable)?.Dispose();
            PreviewImage.Source = bitmap;
            // The text appears whenever there is no bitmap; its wording tells whether nothing is
            // selected or the selection has no image to show.
            PreviewText.IsVisible = bitmap == null;
            PreviewText.Text = selected.Length == 0 ? Strings.HistoryWindows_Select_an_item_to_preview : Strings.HistoryWindows_No_image_preview;
        }

        /// <summary>
        /// Double-click opens the file, or the URL of an item without one.
        /// </summary>
        private void OpenSelected()
        {
            if (HistoryList.SelectedItem is not HistoryItem item)
            {
                return;
            }

            // An item whose file is gone falls back to its URL.
            if (File.Exists(item.FilePath))
            {
                _menu.OpenFile(item.FilePath!);
            }
            else
            {
                _menu.OpenUrl(item.URL);
            }
        }

        private void CreateHeader()
        {
            // The empty first child takes the icon slot, matching the icon that leads each row, so
            // header cells line up with row cells.
            HeaderPanel.Layout = _layout;
            HeaderPanel.Children.Add(new Control());

            ContextMenu menu = new ContextMenu();
            HeaderPanel.ContextMenu = menu;

            // Each configurable column gets a header cell with a resize grip and a checkable menu
            // entry; the entries are added in ConfigurableColumns order, which the Opening handler
            // relies on.
            foreach (HistoryColumn column in HistoryColumnLayout.ConfigurableColumns)
            {
                // The theme has no template for a bare Thumb; without one it draws nothing and gets no pointer input.
                Thumb grip = new Thumb { Width = 6, HorizontalAlignment = HorizontalAlignment.Right, Cursor = new Cursor(StandardCursorType.SizeWestEast),
                    Template = new FuncControlTemplate<Thumb>((_, _) => new Border { Background = Brushes.Transparent }) };
                // The horizontal drag distance goes to the shared layout, so all rows resize with
                // the header.
                grip.DragDelta += (_, e) => _layout.Resize(column, e.Vector.X);
                Grid cell = new Grid { Children = { new TextBlock { Text = GetHeader(column), FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis }, grip } };
                HistoryColumnsPanel.SetColumn(cell, column);
                HeaderPanel.Children.Add(cell);

                MenuItem item = new MenuItem { Header = GetHeader(column), ToggleType = MenuItemToggleType.CheckBox };
                // The toggle reads the layout's current visibility, not the menu check mark.
                item.Click += (_, _) => _layout.SetVisible(column, !_layout.IsVisible(column));
                menu.Items.Add(item);
            }

            MenuItem reset = new MenuItem { Header = Strings.HistoryWindow_ResetColumns };
            reset.Click += (_, _) => _layout.Reset();
            menu.Items.Add(new Separator());
            menu.Items.Add(reset);
            // Check marks are refreshed on each opening because Reset and the entries change the
            // layout, not the menu items.
            menu.Opening += (_, _) =>
            {
                // Zip pairs entries with columns by position and stops at the shorter sequence, so
                // the reset entry after the column entries gets no column; the Separator is not a
                // MenuItem and is skipped.
                foreach (var (item, column) in menu.Items.OfType<MenuItem>().Zip(HistoryColumnLayout.ConfigurableColumns))
                {
                    item.IsChecked = _layout.IsVisible(column);
                }
            };
        }

        private Control CreateRow(HistoryItem item)
        {
            HistoryColumnsPanel row = new HistoryColumnsPanel { Layout = _layout };
            row.Children.Add(new IconPresenter { Icon = (string)IconConverter.Convert(item, typeof(string), null!, CultureInfo.CurrentCulture), FontSize = 16, VerticalAlignment = VerticalAlignment.Center });

            foreach (HistoryColumn column in HistoryColumnLayout.ConfigurableColumns)
            {
                // A cell is built for every configurable column, whether visible or not.
                TextBlock cell = new TextBlock { Text = GetText(item, column), TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
                HistoryColumnsPanel.SetColumn(cell, column);
                row.Children.Add(cell);
            }

            return row;
        }

        private static string GetHeader(HistoryColumn column)
        {
            // Any column not listed gets the Tag header; GetText below falls back the same way, so
            // header and cells agree.
            return column switch
            {
                HistoryColumn.Date => Strings.HistoryWindows_Date,
                HistoryColumn.FileName => Strings.HistoryWindows_File_name,
                HistoryColumn.FilePath => Strings.HistoryWindows_File_path,
                HistoryColumn.Type => Strings.HistoryWindows_Type,
                HistoryColumn.Host => Strings.HistoryWindows_Host,
                HistoryColumn.URL => Strings.HistoryWindows_URL,
                HistoryColumn.ShortenedURL => Strings.HistoryWindows_Shortened_URL,
                HistoryColumn.ProcessName => Strings.HistoryWindow_ProcessName,
                HistoryColumn.WindowTitle => Strings.HistoryWindow_WindowTitle,
                _ => Strings.HistoryWindow_Tag
            };
        }

        private static string? GetText(HistoryItem item, HistoryColumn column)
        {
            return column switch
            {
                HistoryColumn.Date => item.DateTime.ToString("g", CultureInfo.CurrentCulture),
                HistoryColumn.FileName => item.FileName,
                HistoryColumn.FilePath => item.FilePath,
                HistoryColumn.Type => item.Type,
                HistoryColumn.Host => item.Host,
                HistoryColumn.URL => item.URL,
                HistoryColumn.ShortenedURL => item.ShortenedURL,
                HistoryColumn.ProcessName => item.TagsProcessName,
                HistoryColumn.WindowTitle => item.TagsWindowTitle,
                _ => item.Tag
            };
        }

        private void OnResetFiltersClick(object? sender, RoutedEventArgs e)
        {
            // Only the combo boxes and dates are reset; search text and the favourites toggle stay
            // as they are.
            _suppressFilters = true;
            TypeComboBox.SelectedIndex = HostComboBox.SelectedIndex = ProcessComboBox.SelectedIndex = 0;
            FromDatePicker.SelectedDate = ToDatePicker.SelectedDate = null;
            _suppressFilters = false;
            ApplyFilters();
        }

        private void OnStatsClick(object? sender, RoutedEventArgs e)
        {
            HistoryIntegration.ShowStatsWindow(_historyManager);
        }

        private async void OnImportClick(object? sender, RoutedEventArgs e)
        {
            await HistoryDialogs.ImportAndReloadAsync(this, _historyManager, false, StatusText, LoadAsync);
        }

        private async void OnSettingsClick(object? sender, RoutedEventArgs e)
        {
            CheckBox rememberSearch = new CheckBox { Content = Strings.HistoryWindows_Remember_search_text, IsChecked = _settings.RememberSearchText };
            CheckBox rememberWindow = new CheckBox { Content = Strings.HistoryWindows_Remember_window_size_and_position, IsChecked = _settings.RememberWindowState };

            // The check box values are copied to _settings after the dialog returns, however it
            // was closed.
            await HistoryDialogs.ShowAsync(this, Strings.HistoryWindows_History_settings, new StackPanel { Spacing = 8, Children = { rememberSearch, rememberWindow } },
                Strings.HistoryWindows_Done, null);

            _settings.RememberSearchText = rememberSearch.IsChecked == true;
            _settings.RememberWindowState = rememberWindow.IsChecked == true;
        }

        private void SaveSettings()
        {
            // With remembering off, the stored search text is emptied.
            _settings.SearchText = _settings.RememberSearchText ? SearchTextBox.Text ?? "" : "";
            _settings.Favorites = FavoritesToggle.IsChecked == true;
            // ActualWidth stores the current rendered width, which the constructor restores as a
            // fixed GridLength.
            _settings.HistoryListWidth = MainGrid.ColumnDefinitions[0].ActualWidth;
            _settings.Columns = _layout.ToSettings();

            if (_settings.RememberWindowState)
            {
                // Without remembering, the stored placement is left as it was.
                HistoryDialogs.SavePlacement(this, _settings.WindowState);
            }
        }
    }
}
