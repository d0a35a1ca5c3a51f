/*
 * Builds a scrollable shortcut list in three parts. Tool keys and fixed mouse and modifier hints
 * appear as read-only text, followed by one editable box per registered command that holds its
 * effective gesture. The boxes are kept by command id, so the reset button and the save step walk
 * the same map. Nothing is stored until the dialog is confirmed; then overrides are written to
 * settings and saved, and the menu is rebuilt to show them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI.Commands;
using VelveVik.PixelEditor.Tools;

namespace VelveVik.PixelEditor.UI.Dialogs;

public static class ShortcutsDialog
{
    public static async Task ShowAsync(PixelEditorWindow w)
    {
        // Fixed height with a scrollable list: the full command list is far
        // taller than the screen, and the dialog sizes itself to its content.
        var list = new StackPanel { Spacing = 2, Margin = new Thickness(0, 0, 8, 0) };
        var boxes = new Dictionary<string, TextBox>();

        void Header(string text) => list.Children.Add(new TextBlock
        {
            Text = text, Classes = { "header" }, Margin = new Thickness(0, 8, 0, 2)
        });
        void Row(string text, Control value)
        {
            // The label takes the remaining width and is trimmed with an ellipsis, while the value
            // sits in a fixed 150-wide column.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,150"), ColumnSpacing = 8 };
            grid.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis });
            Grid.SetColumn(value, 1);
            grid.Children.Add(value);
            list.Children.Add(grid);
        }

        Header(Strings.Shortcuts_Tools);
        foreach (var t in w.Tools.All)
            Row(t.Name, new TextBlock
            {
                Text = t.Shortcut.ToString(),
                Classes = { "dim" },
                VerticalAlignment = VerticalAlignment.Center
            });
        foreach (var (label, keys) in new[]
        {
            (Strings.Shortcuts_Pan, "Space, " + Strings.Shortcuts_MiddleButton),
            (Strings.Shortcuts_Zoom, Strings.Shortcuts_Wheel),
            (Strings.Shortcuts_PickColor, "Alt"),
            (Strings.Shortcuts_StraightLine, "Shift"),
            (Strings.Shortcuts_BackgroundColor, Strings.Shortcuts_RightButton),
            (Strings.Shortcuts_HidePanels, "Tab")
        })
            Row(label, new TextBlock
            {
                Text = keys,
                Classes = { "dim" },
                VerticalAlignment = VerticalAlignment.Center
            });

        Header(Strings.Shortcuts_Commands);
        // Commands are grouped by the id prefix before the first dot, then sorted by text within
        // each group.
        foreach (var c in CommandRegistry.Commands.Values.OrderBy(c => c.Id.Split('.')[0]).ThenBy(c => c.Text))
        {
            var box = new TextBox { Text = CommandRegistry.GetGesture(c.Id, w.Settings) ?? "" };
            boxes[c.Id] = box;
            // Menu markers are stripped from the label: the trailing "..." and the "_" access-key
            // marks.
            Row(c.Text.Replace("...", "").Replace("_", ""), box);
        }

        var reset = new Button { Classes = { "secondary" }, Content = Strings.Shortcuts_Reset };
        // Only refills the boxes with default gestures; settings change only if the dialog is then
        // confirmed.
        reset.Click += (_, _) =>
        {
            foreach (var (id, box) in boxes)
                box.Text = CommandRegistry.Get(id)?.DefaultGesture ?? "";
        };
        var scroller = new DockPanel { Height = 520 };
        scroller.Children.Add(new TextBlock
        {
            Text = Strings.Shortcuts_Note,
            Classes = { "dim" },
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 8)
        });
        // Docks the note, which was just added as the last child, to the top, so the scroll viewer
        // added next fills the rest of the fixed height.
        DockPanel.SetDock((Control)scroller.Children[^1], Dock.Top);
        scroller.Children.Add(new ScrollViewer { Content = list });
        if (!await DialogBuilder.ShowAsync(w, Strings.Command_Shortcuts.Replace("...", ""), scroller, 520,
                extraButtons: [reset]))
            return;
        foreach (var (id, box) in boxes)
        {
            var gesture = (box.Text ?? "").Trim();
            var defaultGesture = CommandRegistry.Get(id)?.DefaultGesture ?? "";
            // Text equal to the default removes any override. Empty text is stored as an override
            // meaning no shortcut. Other text is stored only if every comma-separated part parses;
            // otherwise the previous setting stays as it was.
            if (gesture == defaultGesture)
                w.Settings.Shortcuts.Remove(id);
            else if (gesture.Length == 0 ||
                     gesture.Split(',').All(part => CommandRegistry.ParseGesture(part) != null))
                w.Settings.Shortcuts[id] = gesture;
        }
        w.SaveSettings();
        w.RebuildMenu();
        w.RefreshPanels();
    }
}
