/*
 * Builds the editor's start page. The left column holds buttons that pass command ids to the
 * editor, plus template buttons that open a new blank sprite directly. The right column lists
 * recently opened files. The constructor only builds the layout and leaves the recent list empty
 * with its placeholder text showing, so Refresh must be called to fill it from the editor
 * settings. Each recent row gets its thumbnail from a background task and shows a dark placeholder
 * until the image arrives on the UI thread.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using VelveVik.HelpersLib;
using VelveVik.Icons;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PixelEditor.UI
{
    public sealed class StartScreen : Border
    {
        /// <summary>
        /// Provides the settings that hold the recent-file paths, and runs commands and opens
        /// sprites for every button on this page.
        /// </summary>
        private readonly PixelEditorWindow _editor;
        /// <summary>
        /// Holds one row per recent file. Refresh clears and rebuilds it, and makes it visible only
        /// when at least one file exists.
        /// </summary>
        private readonly StackPanel _recent;
        /// <summary>
        /// Shown in place of the recent rows, so exactly one of the two is visible after each
        /// Refresh.
        /// </summary>
        private readonly TextBlock _recentEmpty;

        public StartScreen(PixelEditorWindow editor)
        {
            _editor = editor;
            Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));

            var left = new StackPanel { Spacing = 8, Width = 200 };
            left.Children.Add(new TextBlock { Text = Strings.Window_Name, FontSize = 22, FontWeight = FontWeight.Light, Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 14) });
            left.Children.Add(ActionButton(Strings.Start_NewSprite, "file.new", primary: true));
            left.Children.Add(ActionButton(Strings.Start_Open, "file.open", primary: false));
            left.Children.Add(new Border { Height = 1, Background = Ui.Divider, Margin = new Thickness(0, 8) });
            left.Children.Add(LinkButton("pixel-editor/clipboard", Strings.Command_NewFromClipboard, "file.newFromClipboard"));
            left.Children.Add(LinkButton("pixel-editor/import-sheet", Strings.Command_ImportSheet, "file.importSheet"));
            left.Children.Add(new Border { Height = 1, Background = Ui.Divider, Margin = new Thickness(0, 8) });
            left.Children.Add(new TextBlock { Text = Strings.Start_Templates, Classes = { "dim" }, Margin = new Thickness(0, 0, 0, 2) });
            var wrap = new WrapPanel { Orientation = Orientation.Horizontal };
            // Each template size becomes one button labelled width×height; for example, (320, 180)
            // shows as "320×180".
            foreach ((int tw, int th) in Templates)
            {
                var button = new Button { Content = $"{tw}×{th}", Margin = new Thickness(0, 0, 4, 4), Padding = new Thickness(7, 2) };
                button.Click += (_, _) =>
                {
                    // The untitled name is always formatted with the number 1, so every sprite
                    // made from a template gets the same default name and a single layer numbered
                    // 1.
                    Sprite sprite = Sprite.Create(tw, th, string.Format(Strings.Sprite_Untitled, 1), $"{Strings.Layer_DefaultName} 1");
                    _editor.OpenSprite(sprite, Strings.History_New);
                };
                wrap.Children.Add(button);
            }
            left.Children.Add(wrap);

            _recent = new StackPanel { Spacing = 2 };
            _recentEmpty = new TextBlock { Text = Strings.Start_NoRecent, Classes = { "dim" }, Margin = new Thickness(0, 8) };
            // Clears the stored list as well as the rows, because ClearRecentFiles empties the
            // settings and saves them before refreshing.
            var clearButton = Ui.IconButton("pixel-editor/trash", Strings.Start_ClearRecent, () => { ClearRecentFiles(); }, 16);
            var recentHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 0, 0, 6) };
            recentHeader.Children.Add(new TextBlock { Text = Strings.Start_Recent, FontSize = 16, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center });
            Grid.SetColumn(clearButton, 1);
            recentHeader.Children.Add(clearButton);

            var right = new StackPanel { Spacing = 6 };
            right.Children.Add(recentHeader);
            right.Children.Add(new Border { Height = 1, Background = Ui.Divider });
            right.Children.Add(_recent);
            right.Children.Add(_recentEmpty);

            // The left column sizes to its 200-wide panel, the fixed 48 column is a gap, and the
            // recent list takes the remaining width. MaxWidth keeps the layout from stretching
            // past 980 on wide windows.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,48,*"), Margin = new Thickness(56), VerticalAlignment = VerticalAlignment.Top, MaxWidth = 980 };
            Grid.SetColumn(right, 2);
            grid.Children.Add(left);
            grid.Children.Add(right);
            // Lets the page scroll when the window is shorter than the stacked content.
            Child = new ScrollViewer { Content = grid };
        }

        /// <summary>Rebuilds the recent-files list; missing files are dropped silently.</summary>
        public void Refresh()
        {
            // Paths are checked for existence before Take, so up to 12 existing files appear even
            // if earlier entries were deleted. The settings list keeps its order and is left
            // unchanged.
            List<string> files = _editor.Settings.RecentFiles.Where(File.Exists).Take(12).ToList();
            // Clearing first keeps repeated calls from duplicating rows.
            _recent.Children.Clear();
            foreach (string path in files)
            {
                _recent.Children.Add(RecentRow(path));
            }
            _recent.IsVisible = files.Count > 0;
            _recentEmpty.IsVisible = files.Count == 0;
        }

        /// <summary>
        /// The primary flag only picks the style class. A click forwards commandId to the editor,
        /// which decides what happens.
        /// </summary>
        private Button ActionButton(string text, string commandId, bool primary)
        {
            var button = new Button
            {
                Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center },
                Classes = { primary ? "primary" : "secondary" },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                MinHeight = 32,
                FontSize = 13,
            };
            button.Click += (_, _) => _editor.Execute(commandId);
            return button;
        }

        private Button LinkButton(string icon, string text, string commandId)
        {
            var row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 8 };
            row.Children.Add(new IconView(icon, 16));
            // Removes every "..." sequence from the label text, so a menu caption such as
            // "Import..." shows as "Import" here.
            var label = new TextBlock { Text = text.Replace("...", string.Empty), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(label, 1);
            row.Children.Add(label);

            var button = new Button
            {
                Content = row,
                Classes = { "icon" },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(6, 5),
            };
            button.Click += (_, _) => _editor.Execute(commandId);
            return button;
        }

        private Border RecentRow(string path)
        {
            // Starts as a dark 44×44 placeholder. LoadThumbnail later replaces its Child if the
            // file can be read.
            var thumb = new Border { Width = 44, Height = 44, Background = ThumbBrush, CornerRadius = new CornerRadius(2), ClipToBounds = true };
            LoadThumbnail(thumb, path);

            var textStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2, Margin = new Thickness(12, 0, 0, 0) };
            textStack.Children.Add(new TextBlock { Text = Path.GetFileName(path), Foreground = Brushes.White, TextTrimming = TextTrimming.CharacterEllipsis });
            textStack.Children.Add(new TextBlock { Text = Path.GetDirectoryName(path), Classes = { "dim" }, FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis });
            // The timestamp is read once when the row is built and formatted with the current
            // culture's short date and time pattern ("g").
            var dateText = new TextBlock { Text = File.GetLastWriteTime(path).ToString("g"), Classes = { "dim" }, FontSize = 11, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 4, 0) };

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            Grid.SetColumn(textStack, 1);
            Grid.SetColumn(dateText, 2);
            grid.Children.Add(thumb);
            grid.Children.Add(textStack);
            grid.Children.Add(dateText);

            var row = new Border
            {
                Child = grid,
                Padding = new Thickness(6),
                CornerRadius = new CornerRadius(3),
                Background = Brushes.Transparent,
                Cursor = new Cursor(StandardCursorType.Hand),
            };
            ToolTip.SetTip(row, path);
            row.PointerEntered += (_, _) => row.Background = CardHoverBrush;
            row.PointerExited += (_, _) => row.Background = Brushes.Transparent;
            // Only a left-button press opens the file; other buttons return without marking the
            // event handled. Setting Handled stops the press from reaching parent controls.
            row.PointerPressed += (_, e) =>
            {
                if (!e.GetCurrentPoint(row).Properties.IsLeftButtonPressed)
                {
                    return;
                }
                e.Handled = true;
                EditorCommands.OpenFile(_editor, path);
            };
            return row;
        }

        private static void LoadThumbnail(Border target, string path)
        {
            // Loading and flattening the sprite runs on the thread pool so that large files do not
            // stall the UI while rows are built.
            Task.Run(() =>
            {
                try
                {
                    PixelBuffer buffer = Compositor.Flatten(SpriteFile.Load(path), 0);
                    // Caps the longer side at 88 pixels and never enlarges. A 320×180 sprite gets
                    // s = 0.275 and becomes 88×49, while a 16×16 sprite gets min(1, 5.5) = 1 and
                    // stays unchanged. Max(1, …) keeps very thin images at least one pixel wide.
                    double s = Math.Min(1.0, 88.0 / Math.Max(buffer.Width, buffer.Height));
                    return s < 1.0 ? buffer.ScaleNearest(Math.Max(1, (int)(buffer.Width * s)), Math.Max(1, (int)(buffer.Height * s))) : buffer;
                }
                catch
                {
                    // Any load or decode failure yields null, which leaves the placeholder in
                    // place instead of faulting the task.
                    return null;
                }
            }).ContinueWith(task =>
            {
                // Reading Result is safe because the task body catches its own exceptions. The
                // continuation runs on the synchronization context captured here, so the UI
                // element is changed on the UI thread.
                PixelBuffer buffer = task.Result;
                if (buffer == null)
                {
                    return;
                }
                var image = new Image { Source = Ui.ToBitmap(buffer), Stretch = Stretch.Uniform, Margin = new Thickness(3) };
                // Nearest-neighbour interpolation keeps pixel edges sharp when Uniform stretch
                // scales the small bitmap to fill the thumbnail.
                RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.None);
                target.Child = image;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void ClearRecentFiles()
        {
            // The list is emptied and saved before Refresh runs, so the empty-state text shows and
            // the clearing persists.
            _editor.Settings.RecentFiles.Clear();
            _editor.SaveSettings();
            Refresh();
        }

        private static readonly IBrush CardHoverBrush = new SolidColorBrush(Color.FromRgb(62, 62, 62));
        private static readonly IBrush ThumbBrush = new SolidColorBrush(Color.FromRgb(38, 38, 38));
        /// <summary>
        /// Each entry is a width and height pair, read in order to create one template button.
        /// </summary>
        private static readonly (int W, int H)[] Templates = { (16, 16), (32, 32), (64, 64), (128, 128), (320, 180) };
    }
}
