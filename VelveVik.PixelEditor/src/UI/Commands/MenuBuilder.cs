/*
 * Turns the main menu tree of MenuNode descriptions into Avalonia menu controls for one editor
 * window. Each node becomes a separator, a command item run through the editor by id, an action
 * item, or a submenu built recursively. Submenus handle their own opening event: they rebuild any
 * dynamic children and refresh the enabled and checked state of command items from the registry.
 * Command ids stored in Tag let that refresh find each item's command again.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.UI.Commands;

public static class MenuBuilder
{
    public static Menu Build(PixelEditorWindow editor)
    {
        Menu menu = new();
        foreach (MenuNode node in EditorCommands.MainMenu)
        {
            menu.Items.Add(CreateItem(editor, node));
        }

        return menu;
    }

    public static object CreateItem(PixelEditorWindow editor, MenuNode node)
    {
        if (node.IsSeparator)
        {
            return new Separator();
        }

        // The header falls back to the raw id when no command is registered under it. Tag keeps
        // the id so RefreshItems can look the command up later.
        if (node.CommandId != null)
        {
            EditorCommand? command = CommandRegistry.Get(node.CommandId);

            MenuItem item = new MenuItem
            {
                Header = command?.Text ?? node.CommandId,
                Tag = node.CommandId
            };

            string? gesture = CommandRegistry.GetGesture(node.CommandId, editor.Settings);
            if (gesture != null)
            {
                item.InputGesture = CommandRegistry.ParseGesture(gesture);
            }

            // Only the toggle type is set here. The checked state is filled in by RefreshItems
            // when an enclosing submenu opens.
            if (command?.IsChecked != null)
            {
                item.ToggleType = MenuItemToggleType.CheckBox;
            }

            item.Click += (_, _) => editor.Execute(node.CommandId);

            return item;
        }

        MenuItem parent = new() { Header = node.Header };

        if (node.Action != null)
        {
            if (node.Checked)
            {
                parent.ToggleType = MenuItemToggleType.CheckBox;
                parent.IsChecked = true;
            }

            parent.Click += (_, _) => node.Action(editor);

            return parent;
        }

        if (node.Children != null)
        {
            foreach (MenuNode child in node.Children)
            {
                parent.Items.Add(CreateItem(editor, child));
            }
        }

        // staticCount marks where the fixed children end, so a refresh removes only the dynamic
        // entries past it.
        int staticCount = parent.Items.Count;

        if (node.Dynamic != null)
        {
            // This disabled placeholder sits past staticCount until the first opening removes it
            // and rebuilds the dynamic entries.
            parent.Items.Add(new MenuItem { Header = Strings.Menu_Empty, IsEnabled = false });
        }

        parent.SubmenuOpened += (_, e) =>
        {
            // SubmenuOpened also arrives from nested submenus. This check makes each submenu
            // refresh only on its own opening.
            if (e.Source != parent)
            {
                return;
            }

            RefreshItems(editor, parent, node, staticCount);
        };

        return parent;
    }

    private static void RefreshItems(PixelEditorWindow editor, MenuItem parent, MenuNode node, int staticCount)
    {
        if (node.Dynamic != null)
        {
            // Items are trimmed from the end. For example, 5 items with staticCount 2 drops the
            // last 3.
            while (parent.Items.Count > staticCount)
            {
                parent.Items.RemoveAt(parent.Items.Count - 1);
            }

            List<MenuNode> children = node.Dynamic(editor).ToList();
            if (children.Count == 0)
            {
                parent.Items.Add(new MenuItem { Header = Strings.Menu_Empty, IsEnabled = false });
            }

            foreach (MenuNode child in children)
            {
                parent.Items.Add(CreateItem(editor, child));
            }
        }

        foreach (object? menuItem in parent.Items)
        {
            // Separators, action items and submenus carry no string Tag, so only command items are
            // updated.
            if (menuItem is not MenuItem item)
            {
                continue;
            }

            if (item.Tag is not string id)
            {
                continue;
            }

            EditorCommand? command = CommandRegistry.Get(id);
            if (command == null)
            {
                continue;
            }

            // A command without CanExecute stays enabled.
            item.IsEnabled = command.CanExecute?.Invoke(editor) ?? true;

            if (command.IsChecked != null)
            {
                item.IsChecked = command.IsChecked(editor);
            }
        }
    }
}
