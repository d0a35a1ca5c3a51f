/*
 * Builds a modal editor for the keyboard shortcuts of every registered command. The edits go into
 * a working copy of the saved overrides, and each row's key handler writes into it. Fill rebuilds
 * all rows from the registry, the filter text and that copy; it runs when the filter changes, when
 * a conflict is removed or when defaults are restored. When the dialog returns true, the copy,
 * minus entries equal to a command's default, replaces the saved overrides, which are then
 * persisted. Otherwise nothing is saved.
 */
using Avalonia.Controls;
using Avalonia.Input;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI.Commands;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public static class ShortcutsDialog
{
    // Per-command keyboard shortcut editor. Click a binding, press the new key combo (Backspace clears,
    // Tab and modifier-only presses ignored). Edits apply on OK and rewire shortcuts live.
    public static async Task ShowAsync(PhotoEditorWindow owner)
    {
        // This is a copy, so a dialog that returns false leaves owner.Settings.Shortcuts
        // untouched.
        Dictionary<string, string> edits = new(owner.Settings.Shortcuts);

        StackPanel list = new() { Spacing = 2 };
        TextBox filter = new() { PlaceholderText = Strings.ShortcutsDialog_SearchCommands };

        void Fill()
        {
            list.Children.Clear();
            // Null filter text counts as empty, which shows every command.
            string search = filter.Text ?? string.Empty;

            foreach (EditorCommand command in CommandRegistry.Commands.Values.OrderBy(c => c.Id))
            {
                // A command is kept if either its display text or its id contains the search,
                // ignoring case.
                if (search.Length > 0 && !command.Text.Contains(search, StringComparison.OrdinalIgnoreCase) &&
                    !command.Id.Contains(search, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // An edited entry wins even when it is empty, so a cleared shortcut stays cleared
                // instead of falling back to the default.
                string gesture = edits.TryGetValue(command.Id, out string? edited) ? edited : command.DefaultGesture ?? string.Empty;

                TextBox gestureBox = new() { Text = gesture, Width = 200, PlaceholderText = "none" };
                // Copied per iteration so each row's handler writes to its own command's entry.
                string id = command.Id;
                gestureBox.KeyDown += (_, e) =>
                {
                    // Modifier keys pressed alone return unhandled, so holding Ctrl before the
                    // main key doesn't record anything yet.
                    if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftShift || e.Key == Key.RightShift ||
                        e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
                    {
                        return;
                    }

                    // Only a bare Backspace clears, and it stores an empty string rather than
                    // removing the entry; Shift+Backspace falls through and is recorded as a
                    // gesture.
                    if (e.Key == Key.Back && e.KeyModifiers == KeyModifiers.None)
                    {
                        gestureBox.Text = string.Empty;
                        edits[id] = string.Empty;
                        e.Handled = true;
                        return;
                    }

                    // Tab is left unhandled, so focus can still move between rows.
                    if (e.Key == Key.Tab)
                    {
                        return;
                    }

                    // The recorded gesture replaces the whole binding, including any
                    // comma-separated alternates it had.
                    KeyGesture recorded = new(e.Key, e.KeyModifiers);
                    gestureBox.Text = recorded.ToString();
                    edits[id] = gestureBox.Text;
                    e.Handled = true;

                    // Drop the same gesture from any other command (one owner per shortcut).
                    bool changedOthers = false;
                    foreach (EditorCommand other in CommandRegistry.Commands.Values)
                    {
                        if (other.Id == id)
                        {
                            continue;
                        }

                        string otherGesture = edits.TryGetValue(other.Id, out string? edited) ? edited : other.DefaultGesture ?? string.Empty;
                        // Another command may hold several comma-separated gestures, and only the
                        // matching one is removed; for example, "Ctrl+S, F2" loses F2 and becomes
                        // "Ctrl+S". Parts that don't parse are kept.
                        List<string> parts = otherGesture.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
                        if (parts.RemoveAll(p =>
                        {
                            KeyGesture? parsed = CommandRegistry.ParseGesture(p);
                            return parsed is not null && parsed.Key == recorded.Key && parsed.KeyModifiers == recorded.KeyModifiers;
                        }) > 0)
                        {
                            edits[other.Id] = string.Join(", ", parts);
                            changedOthers = true;
                        }
                    }

                    if (changedOthers)
                    {
                        // Rebuilding lets other rows show the removal, but it also replaces every
                        // row's box, including the focused one.
                        Fill();
                    }
                };

                Grid row = new() { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
                TextBlock text = new() { Text = command.Text.Replace("...", string.Empty) + "  (" + command.Id + ")", VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis };
                Grid.SetColumn(gestureBox, 1);
                row.Children.Add(text);
                row.Children.Add(gestureBox);
                list.Children.Add(row);
            }
        }

        filter.TextChanged += (_, _) => Fill();
        Fill();

        Button defaults = new() { Content = Strings.ShortcutsDialog_UseDefaults };
        defaults.Click += (_, _) =>
        {
            // An empty copy makes every row fall back to its default. Nothing is saved unless the
            // dialog then returns true.
            edits.Clear();
            Fill();
        };

        DockPanel content = new() { Height = 520 };
        DockPanel.SetDock(filter, Dock.Top);
        content.Children.Add(filter);
        content.Children.Add(new ScrollViewer { Content = list, Margin = new Avalonia.Thickness(0, 8, 0, 0) });

        if (!await DialogBuilder.ShowAsync(owner, Strings.ShortcutsDialog_Title, content, 640, Strings.DialogBuilder_OK, null, [defaults]))
        {
            return;
        }

        // Entries equal to the default are dropped, so only overrides are stored. An id missing
        // from the registry yields a null default and is therefore kept.
        owner.Settings.Shortcuts = edits.Where(e => CommandRegistry.Get(e.Key)?.DefaultGesture != e.Value).ToDictionary(e => e.Key, e => e.Value);
        owner.SaveSettings();
        owner.RebuildMenu();
    }
}
