/*
 * Lays out a fixed set of editor panels as a vertical stack of tabbed groups. The stack is driven
 * by a list of PanelGroupLayout entries, each naming its panel ids, selected id, collapsed flag
 * and relative height. Every change (show, toggle, close, move, collapse, reset) edits that list
 * and then calls Rebuild, which detaches all panel controls and regenerates grid rows, tab bars
 * and splitters from scratch. Only the selected panel of an expanded group is placed in the visual
 * tree, and only those panels are refreshed. SaveLayout reads the current row heights back into
 * the list and assigns the list itself to the editor settings, so both hold the same instance.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.Editor.Types;
using VelveVik.PhotoEditor.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using VelveVik.Icons;

namespace VelveVik.PhotoEditor.UI.Panels;

public sealed class PanelDock : UserControl
{
    private readonly PhotoEditorWindow _editor;
    /// <summary>
    /// Panel controls keyed by their Id; each control appears in at most one group of _layout at a
    /// time.
    /// </summary>
    private readonly Dictionary<string, EditorPanel> _panels;
    private readonly Grid _grid = new Grid();

    /// <summary>
    /// Groups are ordered top to bottom; group i is placed in grid row i * 2.
    /// </summary>
    private List<PanelGroupLayout> _layout = new List<PanelGroupLayout>();

    public PanelDock(PhotoEditorWindow editor, IEnumerable<EditorPanel> panels)
    {
        _editor = editor;
        // ToDictionary throws if two panels share an Id.
        _panels = panels.ToDictionary(p => p.Id);

        Content = _grid;

        this.Bind(BackgroundProperty, this.GetResourceObservable("VelveVik.Brush.Background.Panel"));

        // Use saved layout, or default if empty/invalid
        _layout = editor.Settings.Panels is { Count: > 0 } saved && saved.SelectMany(g => g.Panels).All(_panels.ContainsKey)
            ? saved
            : DefaultLayout();

        // Rebuild must run after _layout is chosen, since it renders whatever the list holds; a
        // saved layout is accepted only when every id it names is a known panel.
        Rebuild();
    }

    public IEnumerable<EditorPanel> Panels => _panels.Values;

    /// <summary>
    /// A panel counts as visible when it belongs to any group, even as an unselected tab or inside
    /// a collapsed group.
    /// </summary>
    public bool IsPanelVisible(string id) => _layout.Any(g => g.Panels.Contains(id));

    public EditorPanel? Get(string id) => _panels.GetValueOrDefault(id);

    public void ResetLayout()
    {
        _layout = DefaultLayout();
        Rebuild();
    }

    /// <summary>
    /// Returns a fresh list on every call, so edits to the live layout never alter the defaults.
    /// Heights are star weights: for example, layers gets 1.6 / (1.05 + 1.25 + 1.6 + 0.9) = 1.6 /
    /// 4.8, about a third of the space.
    /// </summary>
    public static List<PanelGroupLayout> DefaultLayout() => new()
    {
        new PanelGroupLayout { Panels = ["color", "swatches"], Selected = "color", Height = 1.05 },
        new PanelGroupLayout { Panels = ["properties", "adjustments", "brushes"], Selected = "properties", Height = 1.25 },
        new PanelGroupLayout { Panels = ["layers", "channels", "paths"], Selected = "layers", Height = 1.6 },
        new PanelGroupLayout { Panels = ["history", "navigator", "info"], Selected = "history", Height = 0.9 },
    };

    public void ShowPanel(string id)
    {
        // A panel already in a group is selected there; otherwise it is appended to the bottom
        // group, and a new group is created first if none exist.
        var group = _layout.FirstOrDefault(g => g.Panels.Contains(id));
        if (group == null)
        {
            if (_layout.Count == 0) _layout.Add(new PanelGroupLayout());
            group = _layout[^1];
            group.Panels.Add(id);
        }

        group.Selected = id;
        group.Collapsed = false;
        Rebuild();
    }

    public void TogglePanel(string id)
    {
        var group = _layout.FirstOrDefault(g => g.Panels.Contains(id));
        if (group == null)
        {
            // Not visible — show it
            ShowPanel(id);
            return;
        }

        // A panel is closed only when it is already the shown tab of an expanded group; in every
        // other case it is selected and its group expanded.
        if (group.Selected == id && !group.Collapsed)
        {
            ClosePanel(id);
            return;
        }

        ShowPanel(id);
    }

    private void ClosePanel(string id)
    {
        // Removes the id from all groups. When it was selected, the first remaining tab takes
        // over; for example, closing layers in [layers, channels] selects channels, and a group
        // left empty gets null before being dropped.
        foreach (var g in _layout)
        {
            g.Panels.Remove(id);
            if (g.Selected == id) g.Selected = g.Panels.FirstOrDefault();
        }

        _layout.RemoveAll(g => g.Panels.Count == 0);
        Rebuild();
    }

    private void MovePanel(string id, PanelGroupLayout? target)
    {
        // The id is removed everywhere before it is added to the target, so it never ends up in
        // two groups.
        foreach (var g in _layout)
        {
            g.Panels.Remove(id);
            if (g.Selected == id) g.Selected = g.Panels.FirstOrDefault();
        }

        // A null target means a new group appended at the bottom of the stack.
        if (target == null)
        {
            target = new PanelGroupLayout();
            _layout.Add(target);
        }

        target.Panels.Add(id);
        target.Selected = id;

        // Runs after the add, so only groups left empty by the removal disappear.
        _layout.RemoveAll(g => g.Panels.Count == 0);
        Rebuild();
    }

    /// <summary>
    /// Converts measured row heights into star weights that sum to roughly the group count. For
    /// example, with 4 groups, a 300 px row in an 800 px dock becomes 300 / 800 * 4 = 1.5.
    /// Collapsed rows use Auto height and keep their previous weight; Math.Max guards against a
    /// zero height before layout.
    /// </summary>
    public void SaveLayout()
    {
        // Record approximate proportions
        var total = _layout.Count;
        var idx = 0;
        foreach (var group in _layout)
        {
            if (idx < _grid.RowDefinitions.Count)
            {
                var row = _grid.RowDefinitions[idx];
                if (row.Height.IsStar)
                    group.Height = row.ActualHeight / Math.Max(1, Bounds.Height) * total;
            }
            // Splitter rows sit between group rows, so only every second row definition belongs to
            // a group.
            idx += 2; // group at even row, splitter at odd
        }

        _editor.Settings.Panels = _layout;
    }

    public void Rebuild()
    {
        // Detach panel controls from previous parents
        foreach (var panel in _panels.Values)
        {
            // An Avalonia control can have only one parent, so each panel is removed from its old
            // container before being placed again.
            if (panel.Parent is Panel p) p.Children.Remove(panel);
            else if (panel.Parent is ContentControl cc) cc.Content = null;
            else if (panel.Parent is Decorator d) d.Child = null;
        }

        _grid.Children.Clear();
        _grid.RowDefinitions.Clear();

        for (var i = 0; i < _layout.Count; i++)
        {
            var group = _layout[i];
            // Groups created empty or loaded without a selection fall back to their first tab.
            group.Selected ??= group.Panels.FirstOrDefault();

            // A collapsed group shrinks to its tab strip; an expanded one takes a star share with
            // a floor of 0.2 and at least 60 px.
            _grid.RowDefinitions.Add(group.Collapsed
                ? new RowDefinition(GridLength.Auto)
                : new RowDefinition(new GridLength(Math.Max(0.2, group.Height), GridUnitType.Star)) { MinHeight = 60 });

            var ctrl = BuildGroup(group);
            Grid.SetRow(ctrl, i * 2);
            _grid.Children.Add(ctrl);

            // With n groups the grid has 2n - 1 rows, with a splitter only between adjacent
            // groups.
            if (i < _layout.Count - 1)
            {
                _grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                // Dragging the splitter changes the neighbouring row heights, which SaveLayout
                // later reads back.
                var splitter = new GridSplitter { Height = 2, ResizeDirection = GridResizeDirection.Rows, Background = new SolidColorBrush(Color.FromRgb(30, 30, 30)) };
                Grid.SetRow(splitter, i * 2 + 1);
                _grid.Children.Add(splitter);
            }
        }

        // Ensure active panels are refreshed
        foreach (var group in _layout)
        {
            if (group.Selected != null && _panels.TryGetValue(group.Selected, out var panel))
                panel.Refresh();
        }
    }

    /// <summary>
    /// Builds one "move to group with ..." item per other group, followed by the new-group,
    /// collapse, close and close-group items; the first separator is added only when move items
    /// exist.
    /// </summary>
    private ContextMenu CreatePanelMenu(PanelGroupLayout group, string id)
    {
        var menu = new ContextMenu();

        foreach (var other in _layout.Where(g => g != group))
        {
            var moveItem = new MenuItem
            {
                Header = string.Format(Strings.PanelDock_MoveToGroupWith,
                    string.Join(", ", other.Panels.Select(p => _panels.GetValueOrDefault(p)?.Title)))
            };
            var otherLocal = other;
            moveItem.Click += (_, _) => MovePanel(id, otherLocal);
            menu.Items.Add(moveItem);
        }

        var newItem = new MenuItem { Header = Strings.PanelDock_MoveToNewGroup };
        newItem.Click += (_, _) => MovePanel(id, null);

        var collapseItem = new MenuItem { Header = group.Collapsed ? Strings.PanelDock_ExpandPanelGroup : Strings.PanelDock_CollapsePanelGroup };
        collapseItem.Click += (_, _) =>
        {
            group.Collapsed = !group.Collapsed;
            Rebuild();
        };

        var closeItem = new MenuItem { Header = Strings.EditorCommands_Close };
        closeItem.Click += (_, _) => ClosePanel(id);

        var closeGroupItem = new MenuItem { Header = Strings.PanelDock_CloseTabGroup };
        closeGroupItem.Click += (_, _) =>
        {
            // Iterates over a snapshot because each ClosePanel call removes from group.Panels and
            // rebuilds the dock.
            foreach (var panelId in group.Panels.ToList())
                ClosePanel(panelId);
        };

        if (menu.Items.Count > 0) menu.Items.Add(new Separator());
        menu.Items.Add(newItem);
        menu.Items.Add(collapseItem);
        menu.Items.Add(new Separator());
        menu.Items.Add(closeItem);
        menu.Items.Add(closeGroupItem);

        return menu;
    }

    private Control BuildGroup(PanelGroupLayout group)
    {
        var tabBg = new SolidColorBrush(Color.FromRgb(40, 40, 40));
        var activeTabBg = new SolidColorBrush(Color.FromRgb(50, 50, 50));

        var tabBar = new StackPanel { Orientation = Orientation.Horizontal };

        foreach (var id in group.Panels)
        {
            if (!_panels.TryGetValue(id, out var panel)) continue;
            // Tabs of a collapsed group are all drawn as inactive.
            var selected = id == group.Selected && !group.Collapsed;

            var tab = new Border
            {
                Padding = new Thickness(10, 0),
                Height = 26,
                Background = selected ? activeTabBg : Brushes.Transparent,
                Cursor = new Cursor(StandardCursorType.Hand),
                Child = new TextBlock
                {
                    Text = panel.Title,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = selected ? Brushes.White : new SolidColorBrush(Color.FromRgb(158, 158, 158)),
                    FontWeight = selected ? FontWeight.SemiBold : FontWeight.Normal
                }
            };
            // The selected value is fixed when the tab is built; this holds because every
            // selection change rebuilds the tabs.
            tab.PointerEntered += (_, _) =>
            {
                if (!selected) tab.Background = new SolidColorBrush(Color.FromRgb(46, 46, 46));
            };
            tab.PointerExited += (_, _) =>
            {
                if (!selected) tab.Background = Brushes.Transparent;
            };

            tab.PointerPressed += (_, e) =>
            {
                // A right press is ignored here so the context menu opens without changing the
                // selection or collapse state.
                if (e.GetCurrentPoint(tab).Properties.IsRightButtonPressed)
                    return;

                if (e.ClickCount >= 2 || (group.Selected == id && !group.Collapsed))
                    // double-click or clicking the active tab toggles collapse
                    group.Collapsed = !group.Collapsed;
                else
                {
                    // Clicking an inactive tab selects it and expands the group.
                    group.Selected = id;
                    group.Collapsed = false;
                }

                Rebuild();
            };

            tab.ContextMenu = CreatePanelMenu(group, id);

            tabBar.Children.Add(tab);
        }

        // Panel menu button on the right side of the tab bar
        var menuButton = new Button
        {
            Classes = { "icon" },
            Content = new IconView("photo-editor/panel-menu", 12),
            Padding = new Thickness(6, 0),
            Height = 22,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0)
        };
        ToolTip.SetTip(menuButton, Strings.PanelDock_PanelMenuTip);
        // The handler reads group.Selected at click time; a group with no selection gets a button
        // that does nothing.
        if (group.Selected != null)
            menuButton.Click += (_, _) => CreatePanelMenu(group, group.Selected).Open(menuButton);

        var tabHeader = new DockPanel();
        DockPanel.SetDock(menuButton, Dock.Right);
        tabHeader.Children.Add(menuButton);
        tabHeader.Children.Add(tabBar);

        var grip = new Border { Child = tabHeader, Background = tabBg, Height = 26 };

        var container = new DockPanel { Background = activeTabBg };
        DockPanel.SetDock(grip, Dock.Top);
        container.Children.Add(grip);

        // Added as the last DockPanel child, the active panel fills the space below the tab strip.
        if (!group.Collapsed && group.Selected != null && _panels.TryGetValue(group.Selected, out var active))
            container.Children.Add(active);

        return container;
    }

    /// <summary>
    /// Refreshes the shown panel of each expanded group, skipping except, for example the panel
    /// whose own change triggered the refresh.
    /// </summary>
    public void RefreshVisible(EditorPanel? except = null)
    {
        foreach (var group in _layout)
        {
            if (!group.Collapsed && group.Selected != null && _panels.TryGetValue(group.Selected, out var panel) && panel != except)
                panel.Refresh();
        }
    }
}
