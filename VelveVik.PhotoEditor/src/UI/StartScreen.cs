/*
 * Builds the editor's start surface: a left column of buttons that run editor commands by id, and
 * a right column that lists recently opened files as rows or as tiles. The constructor lays out
 * the fixed controls once and keeps references to the recent-file scroller, the empty-state text
 * and the two header buttons. Refresh rebuilds the recent-file panel from the editor settings, and
 * the constructor never calls it. Clickable wraps each recent entry so that a left press opens the
 * file. LoadThumbnail decodes a preview off the UI thread and puts it into the entry's placeholder
 * when decoding finishes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelveVik.PhotoEditor.UI.Commands;

namespace VelveVik.PhotoEditor.UI;

/// <summary>
/// The app start surface: New file / Open actions plus the recent-files gallery.
/// </summary>
public sealed class StartScreen : Border
{
    /// <summary>
    /// These brushes are shared by every instance. Clickable switches an entry to the hover brush,
    /// and the thumb brush fills a preview box until a decoded image replaces its child.
    /// </summary>
    private static readonly IBrush CardBrush = new SolidColorBrush(Color.FromRgb(50, 50, 50));
    private static readonly IBrush CardHoverBrush = new SolidColorBrush(Color.FromRgb(62, 62, 62));
    private static readonly IBrush ThumbBrush = new SolidColorBrush(Color.FromRgb(38, 38, 38));

    /// <summary>
    /// This is the only link to the rest of the app: settings, optional capture services, settings
    /// persistence and command execution by string id all go through it.
    /// </summary>
    private readonly PhotoEditorWindow _editor;
    private readonly ScrollViewer _recentScroller;
    private readonly TextBlock _recentEmpty;
    private readonly Button _viewModeButton;
    private readonly Button _clearButton;

    public StartScreen(PhotoEditorWindow editor)
    {
        _editor = editor;
        Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
        DragDrop.SetAllowDrop(this, true);

        StackPanel actions = new StackPanel { Width = 190, Spacing = 8 };
        actions.Children.Add(new TextBlock
        {
            Text = Strings.PhotoEditorWindow_PhotoEditor,
            FontSize = 22,
            FontWeight = FontWeight.Light,
            Foreground = Brushes.White,
            Margin = new Thickness(0, 0, 0, 14)
        });
        actions.Children.Add(ActionButton(Strings.StartScreen_NewFile, "file.new", primary: true));
        actions.Children.Add(ActionButton(Strings.EditorCommands_Open, "file.open", primary: false));
        actions.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(71, 71, 71)), Margin = new Thickness(0, 8) });
        actions.Children.Add(LinkButton("photo-editor/clipboard", Strings.EditorCommands_NewFromClipboard, "file.newFromClipboard"));

        // The capture services are checked only once, at construction, so a service that appears
        // later adds no link until a new StartScreen is built.
        if (editor.Services.CaptureRegion != null)
        {
            actions.Children.Add(LinkButton("photo-editor/capture-region", Strings.StartScreen_NewFromScreenshotRegion, "file.newFromRegion"));
        }

        if (editor.Services.CaptureFullscreen != null)
        {
            actions.Children.Add(LinkButton("photo-editor/capture-screen", Strings.EditorCommands_NewFromScreenshotFullScreen, "file.newFromScreen"));
        }

        _recentScroller = new ScrollViewer
        {
            MaxHeight = 460,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        // The constructor adds this text and the scroller together, and Refresh makes exactly one
        // of them visible, depending on whether any recent file still exists.
        _recentEmpty = new TextBlock { Text = Strings.StartScreen_NoRecentFiles, Classes = { "dim" }, Margin = new Thickness(0, 8) };

        _viewModeButton = new Button
        {
            Classes = { "icon" },
            Width = 28,
            Height = 26,
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        _clearButton = new Button
        {
            Classes = { "icon" },
            Width = 28,
            Height = 26,
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        _clearButton.Content = new IconView("photo-editor/trash", 16);
        ToolTip.SetTip(_clearButton, Strings.StartScreen_ClearRecentFiles);
        // Clearing goes through the shared command rather than touching the settings list here, so
        // the command decides how the list is emptied and what updates after.
        _clearButton.Click += (_, _) => EditorCommands.ClearRecentFiles(_editor);

        _viewModeButton.Click += (_, _) =>
        {
            // The mode is flipped, saved, then refreshed in that order, so the rebuilt panel, icon
            // and tooltip all read the new value of RecentTiles.
            _editor.Settings.RecentTiles = !_editor.Settings.RecentTiles;
            _editor.SaveSettings();
            Refresh();
        };

        StackPanel toggleAndClear = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        toggleAndClear.Children.Add(_viewModeButton);
        toggleAndClear.Children.Add(_clearButton);

        Grid header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 0, 0, 6) };
        header.Children.Add(new TextBlock { Text = Strings.StartScreen_Recent, FontSize = 16, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center });
        Grid.SetColumn(toggleAndClear, 1);
        header.Children.Add(toggleAndClear);

        StackPanel recent = new StackPanel { Spacing = 6 };
        recent.Children.Add(header);
        recent.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(71, 71, 71)) });
        recent.Children.Add(_recentScroller);
        recent.Children.Add(_recentEmpty);

        // There are three columns: the actions size to their content in column 0 (the default), 48
        // pixels separate them, and the recent list takes the remaining width.
        Grid actionsAndRecent = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,48,*"), Margin = new Thickness(56), VerticalAlignment = VerticalAlignment.Top };
        Grid.SetColumn(recent, 2);
        actionsAndRecent.Children.Add(actions);
        actionsAndRecent.Children.Add(recent);

        // The outer scroller lets the whole layout scroll in a small window, while the inner
        // recent scroller is capped at 460 pixels of height.
        Child = new ScrollViewer { Content = actionsAndRecent };
    }

    public void Refresh()
    {
        bool tileView = _editor.Settings.RecentTiles;
        // Files that no longer exist are dropped before the cap of 12 is applied, so missing files
        // do not use up slots. For example, 20 entries with 3 missing yield the first 12 of the 17
        // that remain. The settings list itself is left unchanged.
        List<string> entries = _editor.Settings.RecentFiles.Where(File.Exists).Take(12).ToList();

        // A new panel is built on each call, so the old entries are discarded and every thumbnail
        // is decoded again.
        Panel rowPanel = tileView ? new WrapPanel() : new StackPanel { Spacing = 2 };
        foreach (string path in entries)
        {
            rowPanel.Children.Add(tileView ? RecentTile(path) : RecentRow(path));
        }

        _recentScroller.Content = rowPanel;
        _recentScroller.IsVisible = entries.Count > 0;
        _recentEmpty.IsVisible = entries.Count == 0;
        // This uses the unfiltered count, so Clear stays enabled when every listed file is missing
        // and the empty text is showing.
        _clearButton.IsEnabled = _editor.Settings.RecentFiles.Count > 0;

        // The icon and tooltip describe the mode the button switches to, not the current mode.
        _viewModeButton.Content = new IconView(tileView ? "photo-editor/list-view" : "photo-editor/tile-view", 16);
        ToolTip.SetTip(_viewModeButton, tileView ? Strings.StartScreen_ShowAsListTip : Strings.StartScreen_ShowAsTilesTip);
    }

    private Button ActionButton(string text, string commandId, bool primary)
    {
        Button button = new Button
        {
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center },
            Classes = { primary ? "primary" : "secondary" },
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            MinHeight = 32,
            FontSize = 13
        };
        // The command id is captured, and _editor resolves it only when the button is clicked.
        button.Click += (_, _) => _editor.Execute(commandId);
        return button;
    }

    private Button LinkButton(string icon, string text, string commandId)
    {
        // The Auto column holds the 16-pixel icon, and the star column gives the label the
        // remaining width so long text wraps.
        Grid content = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 8 };
        content.Children.Add(new IconView(icon, 16));
        TextBlock label = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(label, 1);
        content.Children.Add(label);

        Button link = new Button
        {
            Content = content,
            Classes = { "icon" },
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(6, 5)
        };
        link.Click += (_, _) => _editor.Execute(commandId);
        return link;
    }

    private Border RecentRow(string path)
    {
        Border thumbHost = new Border
        {
            Width = 56,
            Height = 42,
            Background = ThumbBrush,
            CornerRadius = new CornerRadius(2),
            ClipToBounds = true
        };
        // The decode width is twice the 56-pixel box width, which leaves enough source pixels for
        // the preview at up to 2x display scaling.
        LoadThumbnail(thumbHost, path, 112);

        StackPanel labels = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
        labels.Children.Add(new TextBlock { Text = Path.GetFileName(path), Foreground = Brushes.White, TextTrimming = TextTrimming.CharacterEllipsis });
        labels.Children.Add(new TextBlock { Text = Path.GetDirectoryName(path), Classes = { "dim" }, FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis });
        // The timestamp is the file's last write time, read synchronously for each row. The "g"
        // format gives the short date and short time in the current culture.
        TextBlock timestamp = new TextBlock { Text = File.GetLastWriteTime(path).ToString("g"), Classes = { "dim" }, FontSize = 11, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 4, 0) };

        Grid row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        Grid.SetColumn(labels, 1);
        Grid.SetColumn(timestamp, 2);
        labels.Margin = new Thickness(12, 0, 0, 0);
        row.Children.Add(thumbHost);
        row.Children.Add(labels);
        row.Children.Add(timestamp);

        Border container = new Border { Child = row, Padding = new Thickness(6) };
        return Clickable(container, path);
    }

    private Border RecentTile(string path)
    {
        Border thumbHost = new Border
        {
            Width = 152,
            Height = 104,
            Background = ThumbBrush,
            CornerRadius = new CornerRadius(2),
            ClipToBounds = true
        };
        // Here too the decode width is twice the box width: 2 × 152 = 304.
        LoadThumbnail(thumbHost, path, 304);

        StackPanel card = new StackPanel { Width = 152, Spacing = 4 };
        card.Children.Add(thumbHost);
        card.Children.Add(new TextBlock { Text = Path.GetFileName(path), Foreground = Brushes.White, TextTrimming = TextTrimming.CharacterEllipsis });
        card.Children.Add(new TextBlock { Text = File.GetLastWriteTime(path).ToString("g"), Classes = { "dim" }, FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis });

        Border container = new Border { Child = card, Padding = new Thickness(6), Margin = new Thickness(0, 0, 8, 8) };
        return Clickable(container, path);
    }

    private Border Clickable(Border row, string path)
    {
        row.CornerRadius = new CornerRadius(3);
        // The background is transparent rather than null so that hit testing covers the whole
        // entry, including the gaps between children. Without it, hover and press would fire only
        // over the text and the thumbnail.
        row.Background = Brushes.Transparent;
        row.Cursor = new Cursor(StandardCursorType.Hand);
        ToolTip.SetTip(row, path);

        row.PointerEntered += (_, _) => row.Background = CardHoverBrush;
        row.PointerExited += (_, _) => row.Background = Brushes.Transparent;
        row.PointerPressed += (_, e) =>
        {
            // Only a left press opens the file. Other buttons return without marking the event
            // handled, so it can bubble on.
            if (!e.GetCurrentPoint(row).Properties.IsLeftButtonPressed)
            {
                return;
            }

            // Marking the event handled stops the press from bubbling to parent controls before
            // the file opens.
            e.Handled = true;
            EditorCommands.OpenFile(_editor, path);
        };
        return row;
    }

    private static void LoadThumbnail(Border target, string path, int decodeWidth)
    {
        // The extension check is case-insensitive. Any other file type gets no decode and keeps
        // the plain placeholder box.
        string ext = Path.GetExtension(path).ToLowerInvariant();
        if (ext != ".png" && ext != ".jpg" && ext != ".jpeg" && ext != ".bmp" && ext != ".gif" && ext != ".webp")
        {
            return;
        }

        // Reading and decoding run on the thread pool. Any exception, such as a locked, deleted or
        // corrupt file, becomes a null result, so task.Result in the continuation does not throw.
        Task.Run(() =>
        {
            try
            {
                using FileStream stream = File.OpenRead(path);
                return Bitmap.DecodeToWidth(stream, decodeWidth, BitmapInterpolationMode.HighQuality);
            }
            catch
            {
                return null;
            }
        }).ContinueWith(task =>
        {
            Bitmap bitmap = task.Result;
            if (bitmap != null)
            {
                // UniformToFill scales the image to cover the whole box, and the host's
                // ClipToBounds trims whatever overflows.
                target.Child = new Image { Source = bitmap, Stretch = Stretch.UniformToFill };
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }
}
