/*
 * Shows a modal dialog that edits a working copy of the toolbar layout and writes it back to the
 * settings only when the user confirms. The layout is held as a list of groups of tool ids plus a
 * pool of hidden tools, and `selected` marks the clicked button by its (group, index) position.
 * The local function Rebuild redraws the whole dialog from these lists. Every edit button except
 * the restore-defaults button goes through MoveSelected, which drops groups left empty before
 * redrawing. On confirmation, groups and hidden tools are stored as enum name strings, then the
 * owner rebuilds its toolbar and saves its settings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.Icons;
using Strings = VelveVik.PhotoEditor.Localization.Strings;
using VelveVik.PhotoEditor.Tools;

namespace VelveVik.PhotoEditor.UI.Dialogs;

/// <summary>Reorganise the toolbar: move tools, move groups, merge groups, hide / restore tools.</summary>
public static class ToolbarCustomizeDialog
{
    public static async Task ShowAsync(PhotoEditorWindow owner)
    {
        // Working copy of the layout: groups of tool ids, plus the hidden pool.
        var groups = owner.Tools.Groups.Select(g => g.Tools.Select(t => t.Id).ToList()).ToList();
        // Names that don't parse as a ToolId are dropped here, so stale entries disappear from the
        // settings if the dialog is confirmed.
        var hidden = owner.Settings.HiddenTools.Select(n =>
            Enum.TryParse(n, out ToolId id) ? (ToolId?)id : null)
            .Where(i => i != null).Select(i => i!.Value).ToList();

        var toolbar = new StackPanel { Spacing = 4 };
        var extra = new WrapPanel();

        (int group, int index)? selected = null; // the tool button being edited

        // Buttons are never reused: both panels are cleared and rebuilt from `groups` and
        // `hidden`, so every change to those lists must be followed by a call to Rebuild before it
        // shows.
        void Rebuild()
        {
            toolbar.Children.Clear();
            extra.Children.Clear();
            for (int g = 0; g < groups.Count; g++)
            {
                var row = new WrapPanel();
                for (int i = 0; i < groups[g].Count; i++)
                {
                    var tool = owner.Tools.Get(groups[g][i]);
                    // The highlight is matched by position, not by tool id, so any handler that
                    // moves the selected tool must also update `selected` to its new position.
                    bool isSelected = selected is { } sel && sel.group == g && sel.index == i;
                    // Copies of the for-loop counters, because a click handler that captured g and
                    // i directly would see their final values after the loop ends.
                    int gi = g, ii = i;
                    var btn = new Button
                    {
                        Content = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 4,
                            Children =
                            {
                                new IconView(IconMap.ForTool(tool.Id), 16),
                                new TextBlock { Text = tool.Name.Replace(" Tool", ""), FontSize = 11 }
                            }
                        },
                        Margin = new Thickness(1),
                        Background = isSelected ? new SolidColorBrush(Color.FromRgb(75, 75, 75)) : Brushes.Transparent
                    };
                    btn.Click += (_, _) => { selected = (gi, ii); Rebuild(); };
                    row.Children.Add(btn);
                }
                toolbar.Children.Add(new Border
                {
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(2),
                    Child = row
                });
            }

            foreach (var id in hidden)
            {
                var captured = id;
                var btn = new Button
                {
                    Content = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 4,
                        Children =
                        {
                            new IconView(IconMap.ForTool(id), 16),
                            new TextBlock { Text = owner.Tools.Get(id).Name, FontSize = 11 }
                        }
                    },
                    Margin = new Thickness(1)
                };
                ToolTip.SetTip(btn, Strings.ToolbarCustomizeDialog_RestoreTip);
                btn.Click += (_, _) =>
                {
                    // A restored tool comes back as a new single-tool group at the bottom of the
                    // toolbar.
                    hidden.Remove(captured);
                    groups.Add(new List<ToolId> { captured });
                    Rebuild();
                };
                extra.Children.Add(btn);
            }
        }

        // Does nothing while no tool is selected. Afterwards it removes empty groups. For example,
        // with groups [[A],[B,C]], giving A its own group yields [[],[A],[B,C]], and the cleanup
        // turns this into [[A],[B,C]] again.
        void MoveSelected(Action<int, int> action)
        {
            if (selected == null) return;
            action(selected.Value.group, selected.Value.index);
            groups.RemoveAll(x => x.Count == 0);
            Rebuild();
        }

        var btnUpGroup = new Button { Content = Strings.ToolbarCustomizeDialog_MoveGroupUp };
        // Swaps the whole group with the one above, and the selection follows the tool. At the top
        // edge nothing changes, but the dialog is still redrawn.
        btnUpGroup.Click += (_, _) => MoveSelected((g, i) =>
        {
            if (g > 0)
            {
                (groups[g - 1], groups[g]) = (groups[g], groups[g - 1]);
                selected = (g - 1, i);
            }
        });

        var btnDownGroup = new Button { Content = Strings.ToolbarCustomizeDialog_MoveGroupDown };
        // Mirror of the move-up handler: swaps with the group below and follows the tool, doing
        // nothing for the last group.
        btnDownGroup.Click += (_, _) => MoveSelected((g, i) =>
        {
            if (g < groups.Count - 1)
            {
                (groups[g + 1], groups[g]) = (groups[g], groups[g + 1]);
                selected = (g + 1, i);
            }
        });

        var btnLeftInGroup = new Button { Content = Strings.ToolbarCustomizeDialog_MoveEarlierInGroup };
        // Swaps the tool with its preceding neighbour in the same group. At index 0 nothing
        // changes.
        btnLeftInGroup.Click += (_, _) => MoveSelected((g, i) =>
        {
            if (i > 0)
            {
                (groups[g][i - 1], groups[g][i]) = (groups[g][i], groups[g][i - 1]);
                selected = (g, i - 1);
            }
        });

        var btnOwnGroup = new Button { Content = Strings.ToolbarCustomizeDialog_OwnGroup };
        btnOwnGroup.Click += (_, _) => MoveSelected((g, i) =>
        {
            var id = groups[g][i];
            groups[g].RemoveAt(i);
            groups.Insert(g + 1, new List<ToolId> { id });
            // If the old group became empty, MoveSelected will remove it and the new group shifts
            // up to index g, so the selection points there instead of g + 1.
            selected = (groups[g].Count == 0 ? g : g + 1, 0);
        });

        var btnMergeAbove = new Button { Content = Strings.ToolbarCustomizeDialog_MergeWithGroupAbove };
        btnMergeAbove.Click += (_, _) => MoveSelected((g, i) =>
        {
            // The top group has nothing above it, so the merge is refused without any change.
            if (g == 0) return;
            var id = groups[g][i];
            groups[g].RemoveAt(i);
            // The merged tool goes to the end of the group above. The selection is cleared because
            // the tool's new index isn't tracked.
            groups[g - 1].Add(id);
            selected = null;
        });

        var btnHide = new Button { Content = Strings.ToolbarCustomizeDialog_HideTool };
        btnHide.Click += (_, _) => MoveSelected((g, i) =>
        {
            // Move, the tool the editor starts with, can never be hidden.
            if (groups[g][i] == ToolId.Move) return;
            // Hidden tools are appended to the end of the pool shown under the extra tools
            // heading.
            hidden.Add(groups[g][i]);
            groups[g].RemoveAt(i);
            selected = null;
        });

        var btnDefault = new Button { Content = Strings.ToolbarCustomizeDialog_RestoreDefaults };
        btnDefault.Click += (_, _) =>
        {
            // Assigns a new list to `groups` rather than changing the old one. This works because
            // every handler captured the variable itself, so they all read the new list.
            groups = owner.Tools.DefaultGroups.Select(g => g.Tools.Select(t => t.Id).ToList()).ToList();
            hidden.Clear();
            selected = null;
            Rebuild();
        };

        Rebuild();

        var buttons = new WrapPanel
        {
            Children = { btnUpGroup, btnDownGroup, btnLeftInGroup, btnOwnGroup, btnMergeAbove, btnHide, btnDefault }
        };
        // Applied after construction so every action button gets the same spacing.
        foreach (var child in buttons.Children)
            child.Margin = new Thickness(2);

        var panel = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                new TextBlock
                {
                    Text = Strings.ToolbarCustomizeDialog_Description,
                    TextWrapping = TextWrapping.Wrap
                },
                new ScrollViewer
                {
                    Height = 360,
                    Content = toolbar
                },
                buttons,
                new TextBlock { Text = Strings.ToolbarCustomizeDialog_ExtraTools },
                extra
            }
        };

        // A cancelled dialog returns here, so the working copies are discarded and the settings
        // stay unchanged.
        if (!await DialogBuilder.ShowAsync(owner, Strings.ToolbarCustomizeDialog_Title, panel, width: 760, okText: Strings.ToolbarCustomizeDialog_Done))
            return;

        // Tool ids are stored by enum name, the same form that is parsed back from HiddenTools
        // when the dialog opens.
        owner.Settings.Toolbar = groups.Select(g => new ToolbarGroupLayout
        {
            Tools = g.Select(t => t.ToString()).ToList()
        }).ToList();
        owner.Settings.HiddenTools = hidden.Select(t => t.ToString()).ToList();
        owner.RebuildToolbar();
        owner.SaveSettings();
    }
}
