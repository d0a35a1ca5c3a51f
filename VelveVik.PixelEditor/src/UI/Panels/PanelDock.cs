/*
 * Lays out editor panels as a vertical stack of tabbed groups inside one Grid, driven by a list of
 * group layouts that is restored from settings or taken from the default. Each public or
 * menu-driven change edits that list and then calls Rebuild. Rebuild detaches every panel from its
 * old parent, recreates the rows, tab headers and splitters, and refreshes the panels that end up
 * on screen. Groups sit on even grid rows and splitters on odd rows, and SaveLayout relies on this
 * when it reads resized heights back into the list before storing it.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.Icons;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.UI.Panels;

/// <summary>
/// The dock that stacks groups of panels in rows. Each group shows its panels as tabs,
/// and splitters between the rows let the groups be resized.
/// </summary>
public sealed class PanelDock : UserControl
{
    private readonly PixelEditorWindow _editor;
    /// <summary>
    /// Keyed by panel Id, so ToDictionary throws if two panels share an id.
    /// </summary>
    private readonly Dictionary<string, EditorPanel> _panels;
    private readonly Grid _grid = new();
    /// <summary>
    /// The only record of grouping, selection, collapse and height; the grid is always regenerated
    /// from it, never edited in place.
    /// </summary>
    private List<DockGroupLayout> _layout;

    public PanelDock(PixelEditorWindow editor, IEnumerable<EditorPanel> panels)
    {
        _editor = editor;
        _panels = panels.ToDictionary(p => p.Id);
        Content = _grid;
        Background = Ui.Chrome;
        var saved = editor.Settings.Panels;
        // The saved list is used only if it is non-empty and every id it names is a known panel.
        // For example, a saved group naming an id no panel has makes the whole default layout
        // replace it.
        _layout = saved.Count > 0 &&
                  saved.SelectMany(g => g.Panels).All(_panels.ContainsKey)
            ? saved
            : DefaultLayout();
        Rebuild();
    }

    public IEnumerable<EditorPanel> Panels => _panels.Values;

    /// <summary>
    /// True for any panel placed in a group, even as a hidden tab or inside a collapsed group;
    /// IsPanelShown below also requires it to be the selected tab of an expanded group.
    /// </summary>
    public bool IsPanelVisible(string id) =>
        _layout.Any(g => g.Panels.Contains(id));

    public bool IsPanelShown(string id) =>
        _layout.Any(g => !g.Collapsed && g.Selected == id);

    public EditorPanel? Get(string id) => _panels.GetValueOrDefault(id);

    public void ResetLayout()
    {
        _layout = DefaultLayout();
        Rebuild();
    }

    /// <summary>
    /// A panel not in any group is appended to the last group, and a fresh group is created first
    /// when the layout is empty.
    /// </summary>
    public void ShowPanel(string id)
    {
        var group = _layout.FirstOrDefault(g => g.Panels.Contains(id));
        if (group is null)
        {
            if (_layout.Count == 0)
            {
                _layout.Add(new DockGroupLayout());
            }

            group = _layout[^1];
            group.Panels.Add(id);
        }

        group.Selected = id;
        group.Collapsed = false;
        Rebuild();
    }

    /// <summary>
    /// Closes only a panel that is actually on screen; a panel that is a background tab, in a
    /// collapsed group or absent is shown instead.
    /// </summary>
    public void TogglePanel(string id)
    {
        var group = _layout.FirstOrDefault(g => g.Panels.Contains(id));
        if (group is not null && group.Selected == id && !group.Collapsed)
        {
            ClosePanel(id);
        }
        else
        {
            ShowPanel(id);
        }
    }

    /// <summary>
    /// Removes the id from every group, moves selection to the first remaining tab, then drops
    /// groups left with no panels.
    /// </summary>
    private void ClosePanel(string id)
    {
        foreach (var group in _layout)
        {
            group.Panels.Remove(id);
            if (group.Selected == id)
            {
                group.Selected = group.Panels.FirstOrDefault();
            }
        }

        _layout.RemoveAll(g => g.Panels.Count == 0);
        Rebuild();
    }

    /// <summary>
    /// A null target means a new group at the bottom. Empty groups are purged only after the id is
    /// added, so a target that held just this panel gets it back and survives.
    /// </summary>
    private void MovePanel(string id, DockGroupLayout? target)
    {
        foreach (var group in _layout)
        {
            group.Panels.Remove(id);
            if (group.Selected == id)
            {
                group.Selected = group.Panels.FirstOrDefault();
            }
        }

        if (target is null)
        {
            target = new DockGroupLayout();
            _layout.Add(target);
        }

        target.Panels.Add(id);
        target.Selected = id;
        _layout.RemoveAll(g => g.Panels.Count == 0);
        Rebuild();
    }

    /// <summary>
    /// Stores each star row's height as a weight relative to an average of 1. For example, 4 groups
    /// in an 800-pixel dock with a row 200 pixels tall give 200 / 800 * 4 = 1.0. Auto rows of
    /// collapsed groups keep their old Height, and row steps by 2 to skip splitter rows.
    /// </summary>
    public void SaveLayout()
    {
        int row = 0;
        foreach (var group in _layout)
        {
            if (row < _grid.RowDefinitions.Count && _grid.RowDefinitions[row].Height.IsStar &&
                Bounds.Height > 0)
            {
                group.Height = _grid.RowDefinitions[row].ActualHeight / Bounds.Height * _layout.Count;
            }

            row += 2;
        }

        _editor.Settings.Panels = _layout;
    }

    public void Rebuild()
    {
        // Each panel must leave its previous host first, because Avalonia lets a control have only
        // one parent and the old rows are about to be discarded.
        foreach (var panel in _panels.Values)
        {
            if (panel.Parent is Panel holder)
            {
                holder.Children.Remove(panel);
            }
            else if (panel.Parent is ContentControl content)
            {
                content.Content = null;
            }
            else if (panel.Parent is Decorator decorator)
            {
                decorator.Child = null;
            }
        }

        _grid.Children.Clear();
        _grid.RowDefinitions.Clear();

        for (int i = 0; i < _layout.Count; i++)
        {
            var group = _layout[i];
            // Fills a missing selection with the first tab; it stays null only for a group with no
            // panels.
            group.Selected ??= group.Panels.FirstOrDefault();

            // Collapsed groups get an Auto row, so only the header remains. Expanded ones get a
            // star weight of at least 0.2 and at least 60 pixels.
            _grid.RowDefinitions.Add(group.Collapsed
                ? new RowDefinition(GridLength.Auto)
                : new RowDefinition(new GridLength(Math.Max(0.2, group.Height), GridUnitType.Star))
                {
                    MinHeight = 60
                });

            var row = BuildGroup(group);
            // Group i goes on grid row i*2; the splitter below it goes on i*2+1, and the last
            // group has none.
            Grid.SetRow(row, i * 2);
            _grid.Children.Add(row);

            if (i < _layout.Count - 1)
            {
                _grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                var splitter = new GridSplitter
                {
                    Height = 2,
                    ResizeDirection = GridResizeDirection.Rows,
                    Background = Ui.Gutter
                };
                Grid.SetRow(splitter, i * 2 + 1);
                _grid.Children.Add(splitter);
            }
        }

        RefreshVisible();
    }

    /// <summary>
    /// Lists one move entry per other group, labelled with that group's panel titles, then a
    /// new-group move, collapse, close and reset. The menu is built during each rebuild, so its
    /// labels match the current state.
    /// </summary>
    private ContextMenu CreatePanelMenu(DockGroupLayout group, string id)
    {
        var menu = new ContextMenu();

        foreach (var other in _layout.Where(g => g != group))
        {
            var move = new MenuItem
            {
                Header = string.Format(Strings.Dock_MoveToGroup, string.Join(", ", other.Panels.Select(p => _panels.GetValueOrDefault(p)?.Title)))
            };
            move.Click += (_, _) => MovePanel(id, other);
            menu.Items.Add(move);
        }

        var moveOut = new MenuItem { Header = Strings.Dock_MoveToNewGroup };
        moveOut.Click += (_, _) => MovePanel(id, null);
        var collapse = new MenuItem { Header = group.Collapsed ? Strings.Dock_Expand : Strings.Dock_Collapse };
        collapse.Click += (_, _) =>
        {
            group.Collapsed = !group.Collapsed;
            Rebuild();
        };
        var close = new MenuItem { Header = Strings.Dock_ClosePanel };
        close.Click += (_, _) => ClosePanel(id);
        var reset = new MenuItem { Header = Strings.Command_ResetPanels };
        reset.Click += (_, _) => ResetLayout();

        // The separator appears only when there are move-to entries above it.
        if (menu.Items.Count > 0)
        {
            menu.Items.Add(new Separator());
        }

        menu.Items.Add(moveOut);
        menu.Items.Add(collapse);
        menu.Items.Add(new Separator());
        menu.Items.Add(close);
        menu.Items.Add(reset);
        return menu;
    }

    private Control BuildGroup(DockGroupLayout group)
    {
        var tabs = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var id in group.Panels)
        {
            if (!_panels.TryGetValue(id, out var panel))
            {
                continue;
            }

            // Tabs in a collapsed group are never drawn as selected.
            bool selected = id == group.Selected && !group.Collapsed;
            var tab = new Border
            {
                Padding = new Thickness(10, 0),
                Height = 26,
                Background = selected ? Ui.Chrome : Brushes.Transparent,
                Cursor = new Cursor(StandardCursorType.Hand),
                Child = new TextBlock
                {
                    Text = panel.Title,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = selected ? Brushes.White : Ui.DimBrush,
                    FontWeight = selected ? FontWeight.SemiBold : FontWeight.Normal
                }
            };
            tab.PointerEntered += (_, _) =>
            {
                if (!selected)
                {
                    tab.Background = new SolidColorBrush(Color.FromRgb(46, 46, 46));
                }
            };
            tab.PointerExited += (_, _) =>
            {
                if (!selected)
                {
                    tab.Background = Brushes.Transparent;
                }
            };
            tab.PointerPressed += (_, e) =>
            {
                // Right presses leave the state untouched so the context menu can open.
                if (e.GetCurrentPoint(tab).Properties.IsRightButtonPressed)
                {
                    return;
                }

                // A double click or a press on the active tab toggles collapse; a press on another
                // tab selects it and expands the group. For example, pressing "history" while
                // "layers" is shown selects history, and pressing it again collapses the group.
                if (e.ClickCount >= 2 || (group.Selected == id && !group.Collapsed))
                {
                    group.Collapsed = !group.Collapsed;
                }
                else
                {
                    group.Selected = id;
                    group.Collapsed = false;
                }

                Rebuild();
            };
            tab.ContextMenu = CreatePanelMenu(group, id);
            tabs.Children.Add(tab);
        }

        var menuButton = new Button
        {
            Classes = { "icon" },
            Content = new IconView("pixel-editor/panel-menu", 12),
            Padding = new Thickness(6, 0),
            Height = 22,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0)
        };
        ToolTip.SetTip(menuButton, Strings.Dock_PanelMenu);
        // The menu acts on whichever tab is selected when clicked; groups without a selection get
        // a button that does nothing.
        if (group.Selected is not null)
        {
            menuButton.Click += (_, _) => CreatePanelMenu(group, group.Selected).Open(menuButton);
        }

        var tabRow = new DockPanel();
        // Added before the tabs and docked right, so the tab strip fills the remaining width.
        DockPanel.SetDock(menuButton, Dock.Right);
        tabRow.Children.Add(menuButton);
        tabRow.Children.Add(tabs);

        var header = new Border
        {
            Child = tabRow,
            Background = Ui.Strip,
            Height = 26
        };

        var column = new DockPanel { Background = Ui.Chrome };
        DockPanel.SetDock(header, Dock.Top);
        column.Children.Add(header);

        // Only an expanded group hosts its panel, so collapsed groups keep panels detached.
        if (!group.Collapsed && group.Selected is not null && _panels.TryGetValue(group.Selected, out var visible))
        {
            column.Children.Add(visible);
        }

        return column;
    }

    /// <summary>
    /// Refresh is called only on panels that are selected in an expanded group.
    /// </summary>
    public void RefreshVisible()
    {
        foreach (var group in _layout)
        {
            if (!group.Collapsed && group.Selected is not null && _panels.TryGetValue(group.Selected, out var panel))
            {
                panel.Refresh();
            }
        }
    }

    /// <summary>
    /// These ids are not checked against the known panels here; BuildGroup skips any tab whose id
    /// has no panel.
    /// </summary>
    public static List<DockGroupLayout> DefaultLayout() =>
    [
        new DockGroupLayout { Panels = ["color"], Selected = "color", Height = 1.0 },
        new DockGroupLayout { Panels = ["palette", "tiles"], Selected = "palette", Height = 1.0 },
        new DockGroupLayout { Panels = ["layers", "history"], Selected = "layers", Height = 1.25 },
        new DockGroupLayout { Panels = ["preview"], Selected = "preview", Height = 0.85 }
    ];
}
