using Avalonia.Controls;
using Avalonia.Interactivity;
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.UI.Commands;

public static class MenuBuilder
{
    /// <summary>Instantiates the main menu structure into native Avalonia menus.</summary>
    public static Menu Build(PhotoEditorWindow editor)
    {
        var menu = new Menu();
        foreach (MenuNode top in EditorCommands.MainMenu)
            menu.Items.Add(CreateItem(editor, top));
        return menu;
    }

    private static object CreateItem(PhotoEditorWindow editor, MenuNode node)
    {
        if (node.IsSeparator) return new Separator();

        if (node.CommandId != null)
        {
            // Leaf node: dispatch via command ID.
            EditorCommand? cmd = CommandRegistry.Get(node.CommandId);
            // An unregistered command ID still shows up, with the ID itself as its header.
            var leaf = new MenuItem { Header = cmd?.Text ?? node.CommandId, Tag = node.CommandId };
            if (CommandRegistry.GetGesture(node.CommandId, editor.Settings) is { } g) leaf.InputGesture = CommandRegistry.ParseGesture(g);
            // IsChecked, when the registry entry declares one, reflects the live state the item
            // is about to toggle.
            if (cmd?.IsChecked != null) leaf.ToggleType = MenuItemToggleType.CheckBox;
            leaf.Click += (_, _) => editor.Execute(node.CommandId);
            return leaf;
        }

        // Container node (submenu).
        var parent = new MenuItem { Header = node.Header };

        if (node.Action != null)
        {
            // Action-only submenu (toggle or close action on click).
            parent.Click += (_, _) => node.Action(editor);
            return parent;
        }

        // Static children from the tree.
        if (node.Children != null)
        {
            foreach (MenuNode child in node.Children)
                parent.Items.Add(CreateItem(editor, child));
        }

        int staticCount = parent.Items.Count;
        // Placeholder keeps the dynamic submenu openable until SubmenuOpened repopulates it.
        if (node.Dynamic != null)
        {
            parent.Items.Add(new MenuItem { Header = Strings.MenuBuilder_Empty, IsEnabled = false });
        }

        // staticCount is captured once here, so each refresh removes only the items added after
        // the static children.
        parent.SubmenuOpened += (_, e) =>
        {
            // Only refresh the menu the user actually opened — submenus bubble SubmenuOpened to
            // every ancestor.
            if (!ReferenceEquals(e.Source, parent)) return;
            RefreshItems(editor, parent, node, staticCount);
        };

        return parent;
    }

    private static void RefreshItems(PhotoEditorWindow editor, MenuItem parent, MenuNode node, int staticCount)
    {
        // Rebuild dynamic children.
        if (node.Dynamic != null)
        {
            var items = parent.Items;
            // Trimming down to staticCount drops the placeholder and the previous dynamic items,
            // leaving the static children in place.
            while (items.Count > staticCount)
                items.RemoveAt(items.Count - 1);

            List<MenuNode> children = node.Dynamic(editor).ToList();
            if (children.Count == 0)
            {
                // Never leave the list blank.
                items.Add(new MenuItem { Header = Strings.MenuBuilder_Empty, IsEnabled = false });
            }
            foreach (MenuNode child in children)
                items.Add(CreateItem(editor, child));
        }

        // Refresh commands state (enabled/checked) from the registry.
        foreach (object? item in parent.Items)
        {
            if (item is not MenuItem mi) continue;
            // Only leaf items carry a command ID in Tag; separators and submenus are skipped.
            if (mi.Tag is not string cmdId) continue;
            EditorCommand? cmd = CommandRegistry.Get(cmdId);
            if (cmd == null) continue;
            // A command without CanExecute stays enabled.
            mi.IsEnabled = cmd.CanExecute?.Invoke(editor) ?? true;
            if (cmd.IsChecked != null)
                mi.IsChecked = cmd.IsChecked(editor);
        }
    }
}
