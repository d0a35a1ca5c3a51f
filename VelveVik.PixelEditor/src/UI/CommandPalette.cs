/*
 * Implements a searchable overlay that collects menu commands, registered commands, tools, panels
 * and existing recent files into Entry records, filters and ranks them as the user types, and runs
 * the chosen one. Open snapshots the entries and the previously focused element. Each text change
 * resets the selection and calls Filter, which scores entries, keeps the best results and has
 * Render rebuild one row per result. Keys are intercepted on the query box before it sees them.
 * Run moves the entry's key to the front of the settings' recent-command list, closes the overlay,
 * then posts the entry's action to the UI thread, while Close returns focus to the saved element
 * or the canvas.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.Tools;
using VelveVik.PixelEditor.UI.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelveVik.PixelEditor.UI
{
    // Quick-jump overlay for finding any command, panel, tool, or recent file by typing.
    // The entry list is rebuilt every time it opens so enabled/checked state is current, and
    // ranking favors whole-word, in-order matches over scattered fuzzy hits. Empty query = recents first.
    internal sealed class CommandPalette : Border
    {
        /// <summary>
        /// Caps how many rows Render builds, both for the empty-query listing and for ranked
        /// matches.
        /// </summary>
        private const int MaxResults = 80;
        /// <summary>
        /// Length limit for the persisted recent-command list that Run trims.
        /// </summary>
        private const int MaxRecent = 8;

        private readonly PixelEditorWindow _editor;
        private readonly TextBox _query;
        private readonly StackPanel _list;
        private readonly ScrollViewer _scroll;
        private readonly TextBlock _empty;
        /// <summary>
        /// Parallel to _list.Children, so _rows[i] is the row for _results[i]; UpdateSelection
        /// relies on this to highlight by index.
        /// </summary>
        private readonly List<Border> _rows = [];

        private static readonly IBrush SelectedBrush = new SolidColorBrush(Color.FromRgb(47, 93, 140));

        private List<Entry> _entries = [];
        private List<Entry> _results = [];
        /// <summary>
        /// Index into _results; Filter and Move clamp it, and it stays 0 when there are no results,
        /// so Run still checks bounds.
        /// </summary>
        private int _selected;
        /// <summary>
        /// Element that had focus before Open, restored by Close if it is still usable.
        /// </summary>
        private IInputElement _returnFocus;

        public CommandPalette(PixelEditorWindow editor)
        {
            _editor = editor;
            IsVisible = false;
            Background = new SolidColorBrush(Color.FromArgb(60, 0, 0, 0)); // dim the canvas behind it
            _query = new TextBox
            {
                PlaceholderText = Strings.CommandPalette_Placeholder,
                FontSize = 14,
                Padding = new Thickness(8, 6),
                MinHeight = 32
            };
            // Resetting the selection before filtering makes every edit highlight the top-ranked
            // result.
            _query.TextChanged += (_, _) => { _selected = 0; Filter(); };
            // Tunnel routing lets the palette see Enter, arrows, paging keys and Tab before the
            // TextBox's own handling, such as moving the caret or focus.
            _query.AddHandler(KeyDownEvent, OnQueryKeyDown, RoutingStrategies.Tunnel);

            _list = new StackPanel();
            _scroll = new ScrollViewer { Content = _list, MaxHeight = 400, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Margin = new Thickness(0, 6, 0, 0) };
            _empty = new TextBlock { Text = Strings.CommandPalette_NoResults, Classes = { "dim" }, Margin = new Thickness(8, 10), IsVisible = false };

            var content = new StackPanel { Children = { _query, _empty, _scroll } };
            Child = new Border
            {
                Width = 580,
                Margin = new Thickness(0, 64, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Background = Ui.Chrome,
                BorderBrush = Ui.Divider,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(6),
                BoxShadow = BoxShadows.Parse("0 10 28 0 #90000000"),
                Child = content
            };
            // Only presses whose source is the dimmed backdrop itself close the palette; presses
            // inside the centered card have a different source.
            PointerPressed += (_, e) => { if (e.Source == this) Close(); };
        }

        public bool IsOpen => IsVisible;

        public void Open()
        {
            // Reopening while already visible just reselects the query text and refocuses, keeping
            // the current entries and results.
            if (IsVisible)
            {
                _query.SelectAll();
                _query.Focus();
                return;
            }

            // Captured before the palette becomes visible, while focus is still on the element to
            // come back to.
            _returnFocus = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement();

            _entries = BuildEntries();
            _selected = 0;
            IsVisible = true;
            // Filter is also called explicitly, so the list is built even when clearing the text
            // raises no change.
            _query.Text = string.Empty;
            Filter();

            // Focus is deferred through the dispatcher so it runs after the visibility change is
            // processed.
            Dispatcher.UIThread.Post(() => _query.Focus(), DispatcherPriority.Input);
        }

        public void Close()
        {
            if (!IsVisible) return;

            IsVisible = false;
            // Rows hold closures over stale entries; they are dropped here and rebuilt on the next
            // Open.
            _list.Children.Clear();
            _rows.Clear();

            // The saved element is reused only if it is still visible and attached to a top level;
            // otherwise the canvas takes focus.
            if (_returnFocus is InputElement f && f.IsEffectivelyVisible && TopLevel.GetTopLevel(f) is not null)
                f.Focus();
            else
                _editor.Canvas.Focus();
            _returnFocus = null;
        }

        // -------- Entries --------

        private List<Entry> BuildEntries()
        {
            var entries = new List<Entry>();
            // Command ids already added; stops a command that sits in several menus, or in both a
            // menu and the registry, from appearing twice.
            var listed = new HashSet<string>();

            // Everything in the menus gets picked up automatically by walking the tree.
            foreach (var node in EditorCommands.MainMenu)
                AddMenu(node, string.Empty, entries, listed);

            // Commands that aren't in the menu tree.
            foreach (var cmd in CommandRegistry.Commands.Values)
                if (listed.Add(cmd.Id))
                    entries.Add(CommandEntry(cmd, string.Empty));

            // Tools: searchable by name, shortcut shown where one exists.
            foreach (var tool in _editor.Tools.All)
            {
                var captured = tool;
                // Keys are prefixed with "tool:", "panel:" or "file:" so they stay distinct from
                // command ids in the shared recent list; Key.None yields a null gesture and no
                // shortcut chip.
                entries.Add(new Entry("tool:" + tool.Id, tool.Name, Strings.CommandPalette_Tool,
                    tool.Shortcut == Key.None ? null : tool.Shortcut.ToString(),
                    () => _editor.Tools.Select(captured),
                    () => true,
                    () => _editor.Tools.Active == captured));
            }

            // Panels are toggled from somewhere non-obvious; surface them under a clear heading.
            var panelPath = $"{Clean(Strings.Menu_View)} › {Clean(Strings.Menu_Panels)}";
            foreach (var panel in _editor.Panels.Panels)
            {
                var id = panel.Id;
                entries.Add(new Entry("panel:" + id, panel.Title, panelPath, null,
                    () => _editor.Panels.TogglePanel(id),
                    () => true,
                    () => _editor.Panels.IsPanelVisible(id)));
            }

            // Individual recent files: jump straight to one again, not just the folder.
            var recentPath = $"{Clean(Strings.Menu_File)} › {Clean(Strings.Menu_OpenRecent)}";
            // Only files that still exist, in settings order, at most 12.
            foreach (var file in _editor.Settings.RecentFiles.Where(File.Exists).Take(12))
            {
                var captured = file;
                entries.Add(new Entry("file:" + file, Path.GetFileName(file), recentPath, null,
                    () => EditorCommands.OpenFile(_editor, captured),
                    () => true, null));
            }

            return entries;
        }

        // Walks one submenu, accumulating the path so results show "Image › Canvas Size…"
        // instead of just "Canvas Size…", which would be ambiguous between menus.
        private void AddMenu(MenuNode node, string path, List<Entry> entries, HashSet<string> listed)
        {
            // A node with a command id is a leaf: it is added if registered and not yet listed,
            // and its children are never walked.
            if (node.CommandId is not null)
            {
                var command = CommandRegistry.Get(node.CommandId);
                if (command is not null && listed.Add(command.Id))
                    entries.Add(CommandEntry(command, path));
                return;
            }

            // Nodes lacking either children or a header contribute nothing.
            if (node.Children is null || node.Header is null)
                return;

            // For example, a top-level header "_Image" becomes "Image", and its child submenu
            // "Canvas" becomes "Image › Canvas".
            var here = path.Length == 0 ? Clean(node.Header) : $"{path} › {Clean(node.Header)}";
            foreach (var child in node.Children)
                AddMenu(child, here, entries, listed);
        }

        private Entry CommandEntry(EditorCommand command, string path)
        {
            var id = command.Id;
            // A command without CanExecute counts as enabled; without IsChecked the entry gets a
            // null checker and never shows a check mark.
            return new Entry(
                Key: id,
                Title: command.Text,
                Path: path,
                Gesture: CommandRegistry.GetGesture(id, _editor.Settings),
                Run: () => _editor.Execute(id),
                IsEnabled: () => command.CanExecute?.Invoke(_editor) ?? true,
                IsChecked: command.IsChecked is null ? null : () => command.IsChecked(_editor));
        }

        // Strips mnemonic underscores from menu headers.
        private static string Clean(string header) => header.Replace("_", string.Empty);

        // Treat the ASCII ellipsis and the real one the same way, and ignore mnemonic
        // underscores, so "open" finds "Open...".
        private static string Normalize(string text) =>
            text.Replace("...", string.Empty).Replace("…", string.Empty).Replace("_", string.Empty).ToLowerInvariant();

        // -------- Filtering and ranking --------

        private void Filter()
        {
            // Normalized the same way as TitleText and SearchText, so typing "open..." becomes
            // "open" and matches "Open…".
            var query = Normalize(_query.Text ?? string.Empty).Trim();

            if (query.Length == 0)
            {
                // Recent keys come first in recency order; keys that no longer resolve give null
                // from FirstOrDefault and are dropped by OfType, then all other entries follow in
                // build order.
                var recent = _editor.Settings.RecentCommands;
                _results = recent.Select(key => _entries.FirstOrDefault(e => e.Key == key))
                    .OfType<Entry>()
                    .Concat(_entries.Where(e => !recent.Contains(e.Key)))
                    .Take(MaxResults)
                    .ToList();
            }
            else
            {
                // Each space-separated word is checked separately against title and path in Score.
                var words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                _results = _entries
                    .Select((entry, index) => (entry, index, score: Score(entry, query, words)))
                    .Where(r => r.score > 0)
                    .OrderByDescending(r => r.score)
                    .ThenBy(r => r.index) // stable: ties keep menu order
                    .Take(MaxResults)
                    .Select(r => r.entry)
                    .ToList();
            }

            // With no results this clamps to 0; Run's bounds check then rejects Enter.
            _selected = Math.Clamp(_selected, 0, Math.Max(0, _results.Count - 1));
            Render();
        }

        // Whole-term matches in the leading segment of a label rank above scattered fuzzy ones.
        // All terms must match somewhere (title or path); otherwise only an in-order fuzzy
        // match on the title keeps the entry.
        private int Score(Entry entry, string query, string[] words)
        {
            var score = 0;
            // Example: query "canvas size" on "Canvas Size…" under "Image": TitleText "canvas
            // size" starts with the query (1000), and each word starts after a space and occurs in
            // the title (100 each), giving 1200, plus 30 if recently run.
            if (entry.TitleText.StartsWith(query, StringComparison.Ordinal)) score += 1000;
            else if (entry.TitleText.Contains(query, StringComparison.Ordinal)) score += 400;

            foreach (var word in words)
            {
                var at = entry.SearchText.IndexOf(word, StringComparison.Ordinal);
                // A word found nowhere zeroes the score, discarding the whole-query bonus too,
                // leaving only the fuzzy fallback.
                if (at < 0) { score = 0; break; }
                // Word start means the very beginning or after a non-alphanumeric character such
                // as a space or "›".
                var atWordStart = at == 0 || !char.IsLetterOrDigit(entry.SearchText[at - 1]);
                // Checks for any occurrence in the title, not necessarily the occurrence found at
                // `at`.
                var inTitle = entry.TitleText.Contains(word, StringComparison.Ordinal);
                score += (atWordStart ? 60 : 20) + (inTitle ? 40 : 0);
            }

            // Example: "cvs" against "canvas size" finds c, then v, then s in order and scores 5;
            // spaces are removed from the query first.
            if (score == 0 && IsSubsequence(query.Replace(" ", string.Empty), entry.TitleText))
                score = 5;

            // The recent bonus applies only to entries that already matched; it never rescues a
            // non-match.
            if (score > 0 && _editor.Settings.RecentCommands.Contains(entry.Key)) score += 30;
            // A disabled entry scoring 5 drops to 1 but stays listed; the penalty only orders it
            // below equally scoring enabled entries.
            if (score > 0 && !entry.IsEnabled()) score -= 4;
            return score;
        }

        private static bool IsSubsequence(string query, string text)
        {
            // Greedy scan: i advances each time the next needed query character appears in the
            // text; an empty query never counts as a match.
            var i = 0;
            foreach (var c in text)
                if (i < query.Length && c == query[i]) i++;
            return query.Length > 0 && i == query.Length;
        }

        // -------- Rendering and interaction --------

        private void Render()
        {
            _list.Children.Clear();
            _rows.Clear();
            // Exactly one of the "no results" label and the scrolling list is shown.
            _empty.IsVisible = _results.Count == 0;
            _scroll.IsVisible = _results.Count > 0;

            for (var i = 0; i < _results.Count; i++)
            {
                var row = CreateRow(_results[i], i);
                _rows.Add(row);
                _list.Children.Add(row);
            }

            UpdateSelection(scroll: false);
            // Scroll is reset to the top after rebuilding, not moved to the selected row.
            _scroll.Offset = default;
        }

        private Border CreateRow(Entry entry, int index)
        {
            // Enabled and checked state are read once when the row is built and stay fixed until
            // the next Render.
            var enabled = entry.IsEnabled();
            var dock = new DockPanel { LastChildFill = true };

            if (!string.IsNullOrEmpty(entry.Gesture))
            {
                var chip = new Border
                {
                    Child = new TextBlock { Text = FormatGesture(entry.Gesture), FontSize = 11, Foreground = Ui.DimBrush },
                    Padding = new Thickness(6, 1),
                    CornerRadius = new CornerRadius(3),
                    Background = Ui.Deep,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(8, 0, 0, 0)
                };
                // The chip is docked right and added before the title, so the title, as the last
                // child, fills the remaining width.
                DockPanel.SetDock(chip, Dock.Right);
                dock.Children.Add(chip);
            }

            var title = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // The mark is always present and hidden via opacity, so titles line up in a fixed
            // 16-wide column whether checked or not.
            var mark = new TextBlock
            {
                Text = "✓",
                Width = 16,
                FontSize = 12,
                Foreground = Ui.TextBrush,
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = entry.IsChecked?.Invoke() == true ? 1 : 0
            };
            title.Children.Add(mark);
            if (entry.Path.Length > 0)
            {
                title.Children.Add(new TextBlock { Text = entry.Path + " › ", Foreground = Ui.DimBrush, VerticalAlignment = VerticalAlignment.Center });
            }
            // Only the ASCII "..." is removed for display; a Unicode "…" stays.
            title.Children.Add(new TextBlock
            {
                Text = entry.Title.Replace("...", string.Empty),
                Foreground = enabled ? Brushes.White : Ui.DimBrush,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            dock.Children.Add(title);

            var row = new Border
            {
                Child = dock,
                Padding = new Thickness(6, 5),
                CornerRadius = new CornerRadius(4),
                Background = Brushes.Transparent,
                Opacity = enabled ? 1 : 0.6,
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            // Hover never overwrites the selected row's highlight; index is fixed at creation and
            // matches the row's position.
            row.PointerEntered += (_, _) => { if (index != _selected) row.Background = Ui.Hover; };
            row.PointerExited += (_, _) => { if (index != _selected) row.Background = Brushes.Transparent; };
            // Clicking selects and runs the row; marking it handled stops the press from bubbling
            // further.
            row.PointerPressed += (_, e) => { e.Handled = true; _selected = index; Run(); };
            return row;
        }

        private static string FormatGesture(string gesture)
        {
            // Only the first of several comma-separated gestures is shown.
            var first = gesture.Split(',')[0].Trim();
            // Falls back to the raw text when the gesture cannot be parsed.
            return CommandRegistry.ParseGesture(first)?.ToString("p", null) ?? first;
        }

        private void UpdateSelection(bool scroll)
        {
            for (var i = 0; i < _rows.Count; i++)
                _rows[i].Background = i == _selected ? SelectedBrush : Brushes.Transparent;

            // The bounds check covers the case of no rows while _selected is 0.
            if (scroll && _selected >= 0 && _selected < _rows.Count)
                _rows[_selected].BringIntoView();
        }

        private void Move(int delta)
        {
            if (_results.Count == 0) return;
            // Example: 5 results with row 2 selected, PageDown gives 12, clamped to 4.
            _selected = Math.Clamp(_selected + delta, 0, _results.Count - 1);
            UpdateSelection(scroll: true);
        }

        private void OnQueryKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape: Close(); break;
                case Key.Enter: Run(); break;
                case Key.Down: Move(1); break;
                case Key.Up: Move(-1); break;
                case Key.PageDown: Move(10); break;
                case Key.PageUp: Move(-10); break;
                // Tab and Shift+Tab move the selection instead of moving focus out of the box.
                case Key.Tab: Move(e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? -1 : 1); break;
                // Other keys return without setting Handled, so typing still reaches the TextBox.
                default: return;
            }
            e.Handled = true;
        }

        private void Run()
        {
            if (_selected < 0 || _selected >= _results.Count) return;

            var entry = _results[_selected];
            // A disabled entry does nothing and the palette stays open.
            if (!entry.IsEnabled()) return;

            // Remember it so it tops the list next time the palette is opened empty.
            var recent = _editor.Settings.RecentCommands;
            // Move-to-front: for recents [a, b, c], running c gives [c, a, b], then the list is
            // trimmed to MaxRecent.
            recent.Remove(entry.Key);
            recent.Insert(0, entry.Key);
            if (recent.Count > MaxRecent) recent.RemoveRange(MaxRecent, recent.Count - MaxRecent);

            // Close first so the command's own dialog (Open, Resize, ...) isn't parented to us.
            Close();
            // Posted so the action runs after Close has finished and focus has been restored.
            Dispatcher.UIThread.Post(entry.Run);
        }

        /// <summary>
        /// One searchable item: Run performs it, IsEnabled gates running and dims the row, and
        /// IsChecked is null for items that cannot be checked.
        /// </summary>
        private sealed record Entry(
            string Key,
            string Title,
            string Path,
            string Gesture,
            Action Run,
            Func<bool> IsEnabled,
            Func<bool> IsChecked)
        {
            /// <summary>
            /// Computed once per entry, so Score never re-normalizes on each keystroke; SearchText
            /// joins path and title with a space so words can match either.
            /// </summary>
            public string TitleText { get; } = CommandPalette.Normalize(Title);
            public string SearchText { get; } = CommandPalette.Normalize(Path + " " + Title);
        }
    }
}
