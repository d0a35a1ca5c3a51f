/*
 * Builds the context menu that both history windows share, and holds the small modal dialogs, the
 * loading and importing steps, and the window-placement steps those windows use. Menu entries are
 * created through Item, CopyItem and Sub. Each entry gets a Name so that
 * HistoryContextMenuHelpers.UpdateVisibility can show or hide it when the menu opens. Every click
 * goes through Run, which re-reads the selection, awaits the action and turns any exception into a
 * message box. Actions that change an item write it back with _manager.UpdateItem or DeleteItems
 * and then call _itemsChanged so the owning window refreshes. HistoryDialogs.ShowAsync is the one
 * modal dialog behind tag editing, renaming, deletion and folder import.
 */
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using VelveVik.HelpersLib;
using VelveVik.HistoryLib.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// The context menu both history windows share: entries named as HistoryContextMenuHelpers
    /// expects, and their actions on the selected items, the database and the host services.
    /// </summary>
    internal sealed class HistoryItemMenu
    {
        /// <summary>
        /// Used both as the parent for dialogs and to reach the TopLevel that supplies the launcher
        /// and the clipboard.
        /// </summary>
        private readonly Window _owner;
        private readonly HistoryManagerSQLite _manager;
        private readonly HistoryWindowServices _services;
        /// <summary>
        /// Called on every menu open and every click, so the menu always works on the window's
        /// current selection.
        /// </summary>
        private readonly Func<HistoryItem[]> _getSelected;
        /// <summary>
        /// Returns the items the window currently lists; Preview builds its browse list from it.
        /// </summary>
        private readonly Func<IReadOnlyList<HistoryItem>> _getShown;
        /// <summary>
        /// Called after any change to the database so the owning window can reload or redraw.
        /// </summary>
        private readonly Action _itemsChanged;
        /// <summary>
        /// Picks the image-history wording over the plain-history wording in headers, prompts and
        /// confirmations.
        /// </summary>
        private readonly bool _imageWindow;
        /// <summary>
        /// Kept in a field because its header is rewritten on each open.
        /// </summary>
        private readonly MenuItem _favoriteMenu;

        public HistoryItemMenu(Window owner, HistoryManagerSQLite manager, HistoryWindowServices services, Func<HistoryItem[]> getSelected,
            Func<IReadOnlyList<HistoryItem>> getShown, Action itemsChanged, bool imageWindow)
        {
            _owner = owner;
            _manager = manager;
            _services = services;
            _getSelected = getSelected;
            _getShown = getShown;
            _itemsChanged = itemsChanged;
            _imageWindow = imageWindow;

            // Created before the menu so the same instance can be placed in the menu and
            // relabelled by the Opening handler.
            _favoriteMenu = Item("FavoriteMenu", Strings.HistoryWindows_Favorite, ToggleFavorite);

            Menu = new ContextMenu
            {
                Items =
                {
                    Sub(Strings.HistoryWindows_Open,
                        Item("OpenUrlMenu", Strings.HistoryWindows_URL, () => OpenUrl(Selected[0].URL)),
                        Item("OpenShortUrlMenu", Strings.HistoryWindows_Shortened_URL, () => OpenUrl(Selected[0].ShortenedURL)),
                        Item("OpenThumbnailUrlMenu", Strings.HistoryWindows_Thumbnail_URL, () => OpenUrl(Selected[0].ThumbnailURL)),
                        Item("OpenDeletionUrlMenu", Strings.HistoryWindows_Deletion_URL, () => OpenUrl(Selected[0].DeletionURL)),
                        new Separator(),
                        Item("OpenFileMenu", Strings.HistoryWindows_File, () => OpenFile(Selected[0].FilePath!)),
                        Item("OpenFolderMenu", Strings.HistoryWindows_Folder, () => Launcher?.LaunchDirectoryInfoAsync(new DirectoryInfo(Path.GetDirectoryName(Selected[0].FilePath)!)))),
                    Sub(Strings.HistoryWindows_Copy,
                        CopyItem("CopyUrlMenu", Strings.HistoryWindows_URL, x => x.URL),
                        CopyItem("CopyShortUrlMenu", Strings.HistoryWindows_Shortened_URL, x => x.ShortenedURL),
                        CopyItem("CopyThumbnailUrlMenu", Strings.HistoryWindows_Thumbnail_URL, x => x.ThumbnailURL),
                        CopyItem("CopyDeletionUrlMenu", Strings.HistoryWindows_Deletion_URL, x => x.DeletionURL),
                        new Separator(),
                        Item("CopyFileMenu", Strings.HistoryWindows_File, CopyFiles),
                        Item("CopyImageMenu", Strings.HistoryWindows_Image, CopyImage),
                        Item("CopyTextMenu", Strings.HistoryWindows_Text, () => Clipboard?.SetTextAsync(File.ReadAllText(Selected[0].FilePath!))),
                        new Separator(),
                        CopyItem("CopyHtmlLinkMenu", Strings.HistoryWindows_HTML_link, x => Has(x.URL) ? $"<a href=\"{x.URL}\">{x.URL}</a>" : null),
                        CopyItem("CopyHtmlImageMenu", Strings.HistoryWindows_HTML_image, x => IsImageUrl(x) ? $"<img src=\"{x.URL}\"/>" : null),
                        CopyItem("CopyHtmlLinkedImageMenu", Strings.HistoryWindows_HTML_linked_image, x => IsLinkedImage(x) ? $"<a href=\"{x.URL}\"><img src=\"{x.ThumbnailURL}\"/></a>" : null),
                        new Separator(),
                        CopyItem("CopyForumLinkMenu", imageWindow ? Strings.HistoryWindows_Forum_link : Strings.HistoryWindows_Forum_BBCode_link, x => Has(x.URL) ? $"[url]{x.URL}[/url]" : null),
                        CopyItem("CopyForumImageMenu", imageWindow ? Strings.HistoryWindows_Forum_image : Strings.HistoryWindows_Forum_BBCode_image, x => IsImageUrl(x) ? $"[img]{x.URL}[/img]" : null),
                        CopyItem("CopyForumLinkedImageMenu", imageWindow ? Strings.HistoryWindows_Forum_linked_image : Strings.HistoryWindows_Forum_BBCode_linked_image,
                            x => IsLinkedImage(x) ? $"[url={x.URL}][img]{x.ThumbnailURL}[/img][/url]" : null),
                        new Separator(),
                        CopyItem("CopyMarkdownLinkMenu", Strings.HistoryWindows_Markdown_link, x => Has(x.URL) ? $"[{x.FileName}]({x.URL})" : null),
                        CopyItem("CopyMarkdownImageMenu", Strings.HistoryWindows_Markdown_image, x => IsImageUrl(x) ? $"![{x.FileName}]({x.URL})" : null),
                        CopyItem("CopyMarkdownLinkedImageMenu", Strings.HistoryWindows_Markdown_linked_image, x => IsLinkedImage(x) ? $"[![{x.FileName}]({x.ThumbnailURL})]({x.URL})" : null),
                        new Separator(),
                        CopyItem("CopyFilePathMenu", Strings.HistoryWindows_File_path, x => x.FilePath),
                        CopyItem("CopyFileNameMenu", Strings.HistoryWindows_File_name, x => Has(x.FilePath) ? Path.GetFileNameWithoutExtension(x.FilePath) : null),
                        CopyItem("CopyFileNameExtensionMenu", Strings.HistoryWindows_File_name_with_extension, x => Has(x.FilePath) ? Path.GetFileName(x.FilePath) : null),
                        CopyItem("CopyFolderMenu", Strings.HistoryWindows_Folder, x => Path.GetDirectoryName(x.FilePath))),
                    new Separator(),
                    _favoriteMenu,
                    Item("TagMenu", Strings.HistoryWindows_Edit_tag, EditTag),
                    Item("EditMenu", Strings.HistoryWindows_Edit_item, EditItem),
                    Item("RenameMenu", Strings.HistoryWindows_Rename_file, Rename),
                    new Separator(),
                    Item("DeleteMenu", Strings.HistoryWindows_Delete_from_history, () => Delete(false)),
                    Item("DeleteFileMenu", Strings.HistoryWindows_Delete_file_and_history_item, () => Delete(true)),
                    new Separator(),
                    Item("PreviewMenu", Strings.HistoryWindows_Show_image_preview, Preview),
                    Item("UploadMenu", Strings.HistoryWindows_Upload_file, () => _services.UploadFile!(Selected[0].FilePath!)),
                    Item("EditImageMenu", Strings.HistoryWindows_Edit_image, () => _services.EditImage!(Selected[0].FilePath!)),
                    Item("EditImageInPhotoEditorMenu", Strings.HistoryWindows_EditImageInPhotoEditor, () => _services.EditImageInPhotoEditor!(Selected[0].FilePath!)),
                    Item("TrimVideoMenu", Strings.HistoryWindows_TrimVideo, () => _services.TrimVideo!(Selected[0].FilePath!)),
                    Item("TrimAnimatedGifMenu", Strings.HistoryWindows_TrimAnimatedGif, () => _services.TrimAnimatedGif!(Selected[0].FilePath!)),
                    Item("PinMenu", Strings.HistoryWindows_Pin_to_screen, () => _services.PinToScreen!(Selected[0].FilePath!)),
                    Item("AnalyzeMenu", Strings.HistoryWindows_Analyze_image, () => _services.AnalyzeImage!(Selected[0].FilePath!))
                }
            };

            // Opening runs before the menu appears, so visibility and labels are already set for
            // this selection when it shows.
            Menu.Opening += (_, e) =>
            {
                // Selected must be set before UpdateVisibility, which decides the entries from
                // these items.
                Selected = _getSelected();
                // Every entry needs a selection, so an empty menu is not shown at all.
                e.Cancel = Selected.Length == 0;
                // Hidden entries keep their place in the item list; only their visibility changes.
                HistoryContextMenuHelpers.UpdateVisibility(Menu, Selected, _services);
                // In the plain window the label shows what ToggleFavorite will do: when every
                // selected item is a favourite the label reads Unfavorite, and when any one is
                // not, it reads Favorite. The image window always shows the neutral toggle label.
                _favoriteMenu.Header = _imageWindow ? Strings.HistoryWindows_Toggle_favorite
                    : Selected.Length > 0 && Selected.All(x => x.Favorite) ? Strings.HistoryWindow_Unfavorite : Strings.HistoryWindows_Favorite;
            };
        }

        public ContextMenu Menu { get; }

        /// <summary>
        /// The selection when the menu opened; the actions work on it.
        /// </summary>
        private HistoryItem[] Selected { get; set; } = [];

        /// <summary>
        /// Null when the owner is not attached to a TopLevel; callers use ?. so the action then
        /// does nothing.
        /// </summary>
        private ILauncher? Launcher => TopLevel.GetTopLevel(_owner)?.Launcher;

        private IClipboard? Clipboard => TopLevel.GetTopLevel(_owner)?.Clipboard;

        /// <summary>
        /// Favourites all selected items, or unfavourites them when all already are.
        /// </summary>
        private void ToggleFavorite()
        {
            // Items move together: with one favourite and one plain item selected, both become
            // favourites; with two favourites selected, both are cleared.
            bool favorite = !Selected.All(x => x.Favorite);

            foreach (HistoryItem item in Selected)
            {
                item.Favorite = favorite;
                // Each item is written back on its own before the single refresh at the end.
                _manager.UpdateItem(item);
            }

            _itemsChanged();
        }

        public void OpenFile(string filePath)
        {
            // The launch task is not awaited, so the menu returns immediately.
            Launcher?.LaunchFileInfoAsync(new FileInfo(filePath));
        }

        private static bool Has(string? text) => !string.IsNullOrWhiteSpace(text);

        /// <summary>
        /// Judged by FileHelpers.IsImageFile on the URL text, not by the file on disk.
        /// </summary>
        private static bool IsImageUrl(HistoryItem x) => Has(x.URL) && FileHelpers.IsImageFile(x.URL!);

        /// <summary>
        /// A linked image needs both an image URL and a thumbnail to link from.
        /// </summary>
        private static bool IsLinkedImage(HistoryItem x) => IsImageUrl(x) && Has(x.ThumbnailURL);

        public void OpenUrl(string? url)
        {
            // Only absolute URLs are launched; null, blank or relative text is ignored.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
            {
                Launcher?.LaunchUriAsync(uri);
            }
        }

        private async Task CopyFiles()
        {
            List<IStorageItem> files = new();

            // Items whose file no longer exists, or whose path is null, are left out.
            foreach (HistoryItem item in Selected.Where(x => File.Exists(x.FilePath)))
            {
                // The storage provider may return nothing for a path, and only real files are
                // added.
                if (await _owner.StorageProvider.TryGetFileFromPathAsync(item.FilePath!) is IStorageFile file)
                {
                    files.Add(file);
                }
            }

            // The clipboard is left unchanged when none of the selected files could be found.
            if (Clipboard != null && files.Count > 0)
            {
                await Clipboard.SetFilesAsync(files);
            }
        }

        private async Task CopyImage()
        {
            if (Clipboard != null)
            {
                // Only the first selected item's file is read into the clipboard bitmap.
                await Clipboard.SetBitmapAsync(new Bitmap(Selected[0].FilePath!));
            }
        }

        private void Preview()
        {
            // The selected item's path is taken first so it can be located in the browse list.
            string path = Selected[0].FilePath!;

            if (_services.ShowImages != null)
            {
                // Browsing covers the image files the window shows, starting at the selected one.
                List<string> paths = _getShown().Select(x => x.FilePath).Where(x => File.Exists(x) && FileHelpers.IsImageFile(x!)).Cast<string>().ToList();
                // IndexOf gives -1 when the selected file is not in the list, for example when it
                // was filtered out; Math.Max then starts the viewer at the first image.
                _services.ShowImages(paths, Math.Max(0, paths.IndexOf(path)));
            }
            else
            {
                // Without a browsing service, the host is asked to show just the one file.
                _services.ShowImage!(path);
            }
        }

        private async Task EditTag()
        {
            // Tag editing works on the first selected item only.
            HistoryItem item = Selected[0];
            string? tag = await InputAsync(_imageWindow ? Strings.ImageHistoryWindow_EditTag : Strings.HistoryWindow_EditTag,
                _imageWindow ? Strings.ImageHistoryWindow_EnterTagForHistoryItem : Strings.HistoryWindow_EnterTagForHistoryItem, item.Tag, Strings.HistoryWindows_OK);

            // A null result means Cancel or the dialog was closed, so nothing changes.
            if (tag != null)
            {
                // Pressing OK with an empty box clears the tag rather than storing an empty
                // string.
                item.Tag = tag.Length == 0 ? null : tag;
                _manager.UpdateItem(item);
                _itemsChanged();
            }
        }

        private async Task EditItem()
        {
            HistoryItem item = Selected[0];
            // Each pair becomes a line such as ProcessName=notepad; no tags gives an empty box.
            string lines = string.Join(Environment.NewLine, (item.Tags ?? new()).Select(x => x.Key + "=" + x.Value));
            string? text = await InputAsync(Strings.HistoryWindows_Edit_history_item, Strings.HistoryWindows_Tags + " (" + Strings.HistoryWindows_One_key_value_pair_per_line + ")",
                lines, Strings.HistoryWindows_Save, true);

            if (text != null)
            {
                // A line without "=" has no key and is dropped; a later line wins over an earlier one.
                Dictionary<string, string> tags = new();

                // Splitting on '\n' with TrimEntries also strips the '\r' of Windows line ends,
                // and blank lines are dropped.
                foreach (string line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    int equals = line.IndexOf('=');

                    // The key must be at least one character long, so a line such as =value is
                    // dropped as well. For a=b=c the key is a and the value is b=c.
                    if (equals > 0)
                    {
                        tags[line[..equals].Trim()] = line[(equals + 1)..].Trim();
                    }
                }

                // An item whose last pair was removed stores null, not an empty dictionary.
                item.Tags = tags.Count > 0 ? tags : null;
                _manager.UpdateItem(item);
                _itemsChanged();
            }
        }

        private async Task Rename()
        {
            HistoryItem item = Selected[0];
            string? name = await InputAsync(_imageWindow ? Strings.ImageHistoryWindow_RenameFile : Strings.HistoryWindow_RenameFile,
                _imageWindow ? Strings.ImageHistoryWindow_EnterNewFileName : Strings.HistoryWindow_EnterNewFileName, Path.GetFileName(item.FilePath),
                _imageWindow ? Strings.ImageHistoryWindow_Rename : Strings.HistoryWindow_Rename);

            // A blank name or the unchanged name leaves the file and the record alone.
            if (string.IsNullOrWhiteSpace(name) || name == Path.GetFileName(item.FilePath))
            {
                return;
            }

            // The new name stays in the file's current folder; surrounding spaces are removed.
            string newPath = Path.Combine(Path.GetDirectoryName(item.FilePath)!, name.Trim());
            // The file is moved before the record changes, so if File.Move throws, the database
            // still points to the old path.
            File.Move(item.FilePath!, newPath);
            item.FilePath = newPath;
            // FileName follows the new path and includes the extension.
            item.FileName = Path.GetFileName(newPath);
            _manager.UpdateItem(item);
            _itemsChanged();
        }

        private async Task Delete(bool files)
        {
            // The selection is copied to a local before the confirmation is awaited, and that copy
            // is what gets deleted.
            HistoryItem[] items = Selected;
            int count = items.Length;
            // The noun phrase depends on window kind, on whether files go too and on the count:
            // one item gives the singular text, and three items fill the plural format with 3.
            string what = _imageWindow
                ? files ? count == 1 ? Strings.ImageHistoryWindow_ThisFile : string.Format(Strings.ImageHistoryWindow_TheseFilesFormat, count)
                    : count == 1 ? Strings.ImageHistoryWindow_ThisItem : string.Format(Strings.ImageHistoryWindow_TheseItemsFormat, count)
                : files ? count == 1 ? Strings.HistoryWindow_ThisFile : string.Format(Strings.HistoryWindow_TheseFilesFormat, count)
                    : count == 1 ? Strings.HistoryWindow_ThisItem : string.Format(Strings.HistoryWindow_TheseItemsFormat, count);
            string title = _imageWindow
                ? files ? Strings.ImageHistoryWindow_DeleteFiles : Strings.ImageHistoryWindow_DeleteHistoryItems
                : files ? Strings.HistoryWindow_DeleteFiles : Strings.HistoryWindow_DeleteHistoryItems;
            string text = string.Format(_imageWindow ? Strings.ImageHistoryWindow_ConfirmDeleteFormat : Strings.HistoryWindow_ConfirmDeleteFormat, what);

            // Declining or closing the confirmation ends the action with nothing deleted.
            if (!await HistoryDialogs.ShowAsync(_owner, title, new TextBlock { Text = text }, _imageWindow ? Strings.ImageHistoryWindow_Delete : Strings.HistoryWindow_Delete))
            {
                return;
            }

            // Files are removed before the records; items whose file is already gone are skipped
            // rather than failing.
            if (files)
            {
                foreach (HistoryItem item in items.Where(x => File.Exists(x.FilePath)))
                {
                    File.Delete(item.FilePath!);
                }
            }

            // Every selected record is removed, including those whose file did not exist.
            _manager.DeleteItems(items);
            _itemsChanged();
        }

        /// <summary>
        /// Returns null on Cancel; on OK it returns the box's text, or an empty string, so callers
        /// can tell an empty answer from a cancel.
        /// </summary>
        private async Task<string?> InputAsync(string title, string prompt, string? text, string okText, bool multiline = false)
        {
            // The multiline variant accepts Return as a newline instead of pressing the default OK
            // button.
            TextBox box = new TextBox { Text = text, AcceptsReturn = multiline, MinWidth = 360, MinHeight = multiline ? 160 : 0 };
            StackPanel content = new StackPanel { Spacing = 8, Children = { new TextBlock { Text = prompt }, box } };
            return await HistoryDialogs.ShowAsync(_owner, title, content, okText) ? box.Text ?? "" : null;
        }

        /// <summary>
        /// This overload wraps a synchronous action in a completed task so every click takes the
        /// same path through Run.
        /// </summary>
        private MenuItem Item(string name, string header, Action action)
        {
            MenuItem item = new MenuItem { Name = name, Header = header };
            item.Click += (_, _) => Run(() =>
            {
                action();
                return Task.CompletedTask;
            });
            return item;
        }

        /// <summary>
        /// A null task, as produced by a ?. call on a missing clipboard or by CopyItem with nothing
        /// to copy, is treated as already finished.
        /// </summary>
        private MenuItem Item(string name, string header, Func<Task?> action)
        {
            MenuItem item = new MenuItem { Name = name, Header = header };
            item.Click += (_, _) => Run(() => action() ?? Task.CompletedTask);
            return item;
        }

        /// <summary>
        /// Copies one line per selected item that has the text, e.g. two items' URLs as two lines.
        /// </summary>
        private MenuItem CopyItem(string name, string header, Func<HistoryItem, string?> getText)
        {
            // Items for which getText returns null or blank text are left out of the joined lines.
            return Item(name, header, () =>
            {
                string text = string.Join(Environment.NewLine, Selected.Select(getText).Where(Has));
                // When no selected item has the text, the clipboard is not cleared or overwritten.
                return text.Length > 0 ? Clipboard?.SetTextAsync(text) : null;
            });
        }

        /// <summary>
        /// Accepts separators as well as items, since both are Controls.
        /// </summary>
        private static MenuItem Sub(string header, params Control[] items)
        {
            MenuItem menu = new MenuItem { Header = header };

            foreach (Control item in items)
            {
                menu.Items.Add(item);
            }

            return menu;
        }

        /// <summary>
        /// A failed action (a locked file, a name that exists) is shown, not thrown.
        /// </summary>
        private async void Run(Func<Task> action)
        {
            // The selection is refreshed at click time, so actions always see the window's current
            // selection.
            Selected = _getSelected();

            try
            {
                // Exceptions from the action surface here, including those thrown after an await;
                // async void does not pass them to the caller.
                await action();
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e);
                // The error dialog is owned by the history window, so it stays in front of it.
                await AvaloniaUI.MessageBox.Show(_owner, e.Message, Strings.HistoryManager_Error, AvaloniaUI.MessageBoxButtons.OK, AvaloniaUI.MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// The small modal dialogs of the history windows: content with an OK and a Cancel button.
    /// </summary>
    internal static class HistoryDialogs
    {
        /// <summary>
        /// True when the user pressed the OK button; Cancel is left out when cancelText is null.
        /// </summary>
        public static async Task<bool> ShowAsync(Window owner, string title, Control content, string okText, string? cancelText = "")
        {
            // Stays false unless OK is clicked, so closing the dialog with the title bar counts as
            // cancel.
            bool ok = false;
            Button okButton = new Button { Content = okText, IsDefault = true, MinWidth = 80 };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { okButton } };
            Window dialog = new Window
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                CanResize = false,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel { Margin = new Avalonia.Thickness(16), Spacing = 16, MinWidth = 300, Children = { content, buttons } }
            };
            // The background follows the named resource, so it updates if the theme resource
            // changes while the dialog is open.
            dialog.Bind(Window.BackgroundProperty, dialog.GetResourceObservable("VelveVik.Brush.Background.Main"));

            // The default empty text gives the localized Cancel label; passing null leaves a
            // dialog with OK only.
            if (cancelText != null)
            {
                Button cancelButton = new Button { Content = cancelText.Length > 0 ? cancelText : Strings.HistoryWindows_Cancel, IsCancel = true, MinWidth = 80 };
                cancelButton.Click += (_, _) => dialog.Close();
                buttons.Children.Add(cancelButton);
            }

            okButton.Click += (_, _) =>
            {
                ok = true;
                dialog.Close();
            };

            // ShowDialog blocks input to the owner until the dialog closes; ok is read only after
            // that.
            await dialog.ShowDialog(owner);
            return ok;
        }

        /// <summary>
        /// The items newest first; null, with the error in the status line, when the database
        /// can't be read.
        /// </summary>
        public static async Task<List<HistoryItem>?> LoadItemsAsync(HistoryManagerSQLite manager, TextBlock status)
        {
            status.Text = Strings.HistoryWindows_Loading;

            try
            {
                List<HistoryItem> items = await manager.GetHistoryItemsAsync();
                // The list is reversed in place before it is returned.
                items.Reverse();
                return items;
            }
            catch (Exception e)
            {
                // The status line is left showing the error instead of the loading text.
                status.Text = e.Message;
                return null;
            }
        }

        /// <summary>
        /// The windows' Import button: imports a folder, then reloads the window. A failure is
        /// logged and shown in the status line.
        /// </summary>
        public static async Task ImportAndReloadAsync(Window owner, HistoryManagerSQLite manager, bool imageWindow, TextBlock status, Func<Task> reload)
        {
            try
            {
                // The reload happens only when the import actually ran, not when the dialog was
                // cancelled or the folder was invalid.
                if (await ImportFolderAsync(owner, manager, imageWindow, text => status.Text = text))
                {
                    await reload();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.WriteException(ex);
                status.Text = ex.Message;
            }
        }

        /// <summary>
        /// Asks for a folder and the import options, imports it off the UI thread and reports the
        /// count. True when files were imported, so the window reloads.
        /// </summary>
        private static async Task<bool> ImportFolderAsync(Window owner, HistoryManagerSQLite manager, bool imageWindow, Action<string> setStatus)
        {
            TextBox pathBox = new TextBox { MinWidth = 320 };
            Button browseButton = new Button { Content = Strings.HistoryWindows_Browse };
            CheckBox imagesOnly = new CheckBox { Content = Strings.HistoryWindows_Only_import_image_files, IsChecked = imageWindow };
            CheckBox skipDuplicates = new CheckBox { Content = Strings.HistoryWindows_Skip_duplicate_files, IsChecked = true };
            // Puts the browse button in the Auto column beside the stretching path box.
            Grid.SetColumn(browseButton, 1);
            browseButton.Click += async (_, _) =>
            {
                // The picker is opened from the dialog's own TopLevel, so it sits over the import
                // dialog.
                IReadOnlyList<IStorageFolder> folders = await TopLevel.GetTopLevel(browseButton)!.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
                {
                    Title = imageWindow ? Strings.ImageHistoryWindow_SelectFolderToImport : Strings.HistoryWindow_SelectFolderToImport
                });

                if (folders.Count > 0)
                {
                    // The path stays null for a picked folder that has no local path.
                    pathBox.Text = folders[0].TryGetLocalPath();
                }
            };

            StackPanel content = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock { Text = Strings.HistoryWindows_Folder_path },
                    new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 6, Children = { pathBox, browseButton } },
                    imagesOnly,
                    skipDuplicates
                }
            };

            if (!await ShowAsync(owner, Strings.HistoryWindows_Import_folder, content, Strings.HistoryWindows_Import))
            {
                return false;
            }

            // Surrounding spaces are trimmed; an empty box fails the existence check below.
            string folder = pathBox.Text?.Trim() ?? "";

            if (!Directory.Exists(folder))
            {
                await AvaloniaUI.MessageBox.Show(owner, imageWindow ? Strings.ImageHistoryWindow_SelectedFolderDoesNotExist : Strings.HistoryWindow_SelectedFolderDoesNotExist,
                    Strings.HistoryWindows_Import_folder, AvaloniaUI.MessageBoxButtons.OK, AvaloniaUI.MessageBoxIcon.Error);
                return false;
            }

            // The status is set before the import starts, so it is visible while it runs.
            setStatus(imageWindow ? Strings.ImageHistoryWindow_ImportingFiles : Strings.HistoryWindow_ImportingFiles);
            // The checkbox values are read on the UI thread, because Avalonia controls must not be
            // touched from Task.Run.
            bool onlyImages = imagesOnly.IsChecked == true, skip = skipDuplicates.IsChecked == true;
            // The folder scan and database inserts run on a pool thread, keeping the window
            // responsive.
            int count = await Task.Run(() => manager.ImportFolder(folder, onlyImages, skip));
            await AvaloniaUI.MessageBox.Show(owner, string.Format(imageWindow ? Strings.ImageHistoryWindow_SuccessfullyImportedFilesFormat : Strings.HistoryWindow_SuccessfullyImportedFilesFormat, count),
                Strings.HistoryWindows_Import_folder, AvaloniaUI.MessageBoxButtons.OK, AvaloniaUI.MessageBoxIcon.None);
            // True after any completed import, even when the reported count is 0.
            return true;
        }

        /// <summary>
        /// Restores a saved size, position and maximized state; an empty size or position keeps
        /// the window's default.
        /// </summary>
        public static void ApplyPlacement(Window window, HelpersLib.WindowState state)
        {
            // An empty Size counts as nothing saved, so the window keeps its default size.
            if (!state.Size.IsEmpty)
            {
                // A saved size below the window's minimum is raised to it: for example, a saved
                // width of 200 with MinWidth 400 gives 400.
                window.Width = Math.Max(state.Size.Width, window.MinWidth);
                window.Height = Math.Max(state.Size.Height, window.MinHeight);
            }

            if (!state.Location.IsEmpty)
            {
                // Manual startup location is required, or Avalonia would recentre the window and
                // ignore Position.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Position = new Avalonia.PixelPoint(state.Location.X, state.Location.Y);
            }

            if (state.IsMaximized)
            {
                // Maximizing comes after the size is set, so un-maximizing returns to the saved
                // normal size.
                window.WindowState = Avalonia.Controls.WindowState.Maximized;
            }
        }

        /// <summary>
        /// Keeps the last normal size and position when the window closes maximized.
        /// </summary>
        public static void SavePlacement(Window window, HelpersLib.WindowState state)
        {
            // The maximized flag is saved whatever the state; size and position are saved only in
            // the normal state.
            state.IsMaximized = window.WindowState == Avalonia.Controls.WindowState.Maximized;

            // In a maximized or minimized state the previous normal values are left as they were.
            if (window.WindowState == Avalonia.Controls.WindowState.Normal)
            {
                // Bounds are doubles and are rounded to whole pixels, for example 799.6 becomes
                // 800.
                state.Size = new System.Drawing.Size((int)Math.Round(window.Bounds.Width), (int)Math.Round(window.Bounds.Height));
                state.Location = new System.Drawing.Point(window.Position.X, window.Position.Y);
            }
        }
    }
}
