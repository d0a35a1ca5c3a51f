/*
 * Shows the active document's history as clickable rows: snapshots first, then a gray rule, then
 * the linear entries, with entries after the current index dimmed. Refresh throws away every row
 * and rebuilds them from Doc.History. The row, toolbar and context-menu handlers change that
 * History object (source, jump, restore, snapshot, discard, delete) and then either call Refresh
 * or hand off to Editor.AfterHistoryChange. Each entry's icon is looked up from its display name
 * through a static map from localized action names to icons, which is built once on first use.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI.Dialogs;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace VelveVik.PhotoEditor.UI.Panels;

/// <summary>History states with a brush-source selector per entry and add / snapshot / delete controls.</summary>
public sealed class HistoryPanel : EditorPanel
{
    /// <summary>
    /// Built on the first HistoryIcon call, using whatever Strings.Culture is at that moment, and
    /// shared by every HistoryPanel instance; nothing here rebuilds it later.
    /// </summary>
    private static Dictionary<string, string>? _iconsByName;
    /// <summary>
    /// Row container that Refresh clears and refills; the ScrollViewer wraps it.
    /// </summary>
    private readonly StackPanel _list = new();

    public HistoryPanel(PhotoEditorWindow editor) : base(editor)
    {
        StackPanel toolbar = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 2, Margin = new(4) };
        toolbar.Children.Add(IconButton("photo-editor/new-document", Strings.HistoryPanel_NewDocumentTip, () => EditorCommands.NewDocumentFromState(Editor)));
        // With no document, the null-conditional skips the history call, but Refresh still runs
        // and leaves the list empty.
        toolbar.Children.Add(IconButton("photo-editor/snapshot", Strings.HistoryPanel_NewSnapshotTip, () => { Doc?.History.CreateSnapshot(); Refresh(); }));
        toolbar.Children.Add(IconButton("photo-editor/trash", Strings.HistoryPanel_DeleteStatesTip, () => { Doc?.History.DiscardRedo(); Refresh(); }));

        DockPanel root = new();
        // The ScrollViewer is added last and gets no dock, so as the DockPanel's last child it
        // fills the space below the toolbar.
        DockPanel.SetDock(toolbar, global::Avalonia.Controls.Dock.Top);
        root.Children.Add(toolbar);
        root.Children.Add(new ScrollViewer { Content = _list, HorizontalScrollBarVisibility = global::Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled });
        Content = root;
    }

    public override string Id => "history";
    public override string Title => Strings.EditorCommands_History;

    /// <summary>Resolves a history entry name (the translated action string) to the icon shown before it.</summary>
    private static string HistoryIcon(string name)
    {
        _iconsByName ??= BuildIconMap();
        // Names that are not a known translated resource string, such as a renamed snapshot, fall
        // back to keyword matching on the displayed name itself.
        return _iconsByName.TryGetValue(name, out string? icon) ? icon : IconFromEnglishName(name);
    }

    /// <summary>Maps the current language's form of each action name back to the icon of its English form.</summary>
    private static Dictionary<string, string> BuildIconMap()
    {
        // Ordinal keys, so a name must match the translated string exactly, including case.
        Dictionary<string, string> map = new(System.StringComparer.Ordinal);
        // The invariant-culture set, without falling back to parent cultures, supplies the English
        // text. If it is missing, the empty map sends every lookup to the keyword fallback.
        ResourceSet? en = Strings.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, false);
        if (en == null)
        {
            return map;
        }
        foreach (System.Collections.DictionaryEntry e in en)
        {
            // Only string resources are used, and each is paired with its translation in
            // Strings.Culture.
            if (e.Key is string key && e.Value is string english && Strings.ResourceManager.GetString(key, Strings.Culture) is { } localized)
            {
                // When two resources translate to the same text, the one enumerated first keeps
                // its icon.
                map.TryAdd(localized, IconFromEnglishName(english));
            }
        }
        return map;
    }

    private static string IconFromEnglishName(string name)
    {
        // The first matching test wins, so order matters. For example, "Pencil" contains "pen" but
        // returns the brush icon because the brush test runs first, and "Text Layer" gets the type
        // icon, not the layer icon.
        string n = name.ToLowerInvariant();
        if (n.Contains("open") || n.Contains("new document") || n.Contains("duplicate image")) return "photo-editor/new-document";
        if (n.Contains("brush") || n.Contains("pencil") || n.Contains("paint") || n.Contains("stamp") || n.Contains("healing") || n.Contains("smudge") || n.Contains("blur") || n.Contains("dodge") || n.Contains("burn") || n.Contains("sponge")) return "photo-editor/brush";
        if (n.Contains("eras")) return "photo-editor/eraser";
        if (n.Contains("select") || n.Contains("marquee") || n.Contains("lasso") || n.Contains("wand") || n.Contains("deselect")) return "photo-editor/rectangular-marquee";
        if (n.Contains("type") || n.Contains("text")) return "photo-editor/horizontal-type";
        if (n.Contains("move") || n.Contains("nudge") || n.Contains("align")) return "photo-editor/move";
        if (n.Contains("crop") || n.Contains("trim")) return "photo-editor/crop";
        if (n.Contains("transform") || n.Contains("rotate") || n.Contains("flip") || n.Contains("scale")) return "photo-editor/free-transform";
        if (n.Contains("gradient")) return "photo-editor/gradient";
        if (n.Contains("fill") || n.Contains("bucket")) return "photo-editor/paint-bucket";
        if (n.Contains("layer") || n.Contains("merge") || n.Contains("flatten") || n.Contains("group")) return "photo-editor/new-layer";
        if (n.Contains("shape") || n.Contains("rectangle") || n.Contains("ellipse") || n.Contains("polygon")) return "photo-editor/rectangle";
        if (n.Contains("path") || n.Contains("pen") || n.Contains("anchor")) return "photo-editor/pen";
        return "photo-editor/adjustment";
    }

    public override void Refresh()
    {
        // The list is cleared before the null check, so a closed document leaves the panel blank.
        _list.Children.Clear();
        PhotoDocument? doc = Doc;
        if (doc == null)
        {
            return;
        }

        History history = doc.History;
        // Snapshots are passed index -1; CreateRow ignores the index when the row is a snapshot.
        foreach (HistoryEntry snapshot in history.Snapshots)
        {
            _list.Children.Add(CreateRow(doc, snapshot, -1, true));
        }
        if (history.Snapshots.Count > 0)
        {
            _list.Children.Add(new Border { Height = 1, Background = Brushes.Gray, Margin = new(0, 2) });
        }

        // Stays null if History.Index points at no entry, for example an empty history, and then
        // no scroll is queued.
        Control? current = null;
        for (int i = 0; i < history.Entries.Count; i++)
        {
            Control row = CreateRow(doc, history.Entries[i], i, false);
            if (i == history.Index)
            {
                current = row;
            }
            _list.Children.Add(row);
        }
        if (current != null)
        {
            // Deferred one pass so the new rows are laid out before scrolling to the current one.
            Dispatcher.UIThread.Post(() => global::Avalonia.Controls.ControlExtensions.BringIntoView(current), DispatcherPriority.Background);
        }
    }

    private Control CreateRow(PhotoDocument doc, HistoryEntry entry, int index, bool snapshot)
    {
        History history = doc.History;
        // Compares by reference, so the brush marker appears only on the exact entry object set as
        // Source, not on one that merely has the same name.
        bool isSource = ReferenceEquals(history.Source, entry);
        Border source = new()
        {
            Width = 22,
            Height = 22,
            Background = Brushes.Transparent,
            Child = isSource ? new VelveVik.Icons.IconView("photo-editor/history-brush", 16) : null,
            Cursor = new Cursor(StandardCursorType.Hand),
            BorderBrush = new SolidColorBrush(Color.FromRgb(40, 40, 40)),
            BorderThickness = new global::Avalonia.Thickness(0, 0, 1, 0)
        };
        ToolTip.SetTip(source, Strings.HistoryPanel_HistoryBrushSourceTip);
        // Marking the event handled stops it from bubbling to the row's own PointerPressed, so
        // picking a source does not also jump to that state.
        source.PointerPressed += (_, e) => { history.Source = entry; e.Handled = true; Refresh(); };

        TextBlock label = Text(entry.Name, 12, false);
        label.Margin = new(4, 0, 0, 0);
        // Redo states, the ones after the current index, are dimmed; snapshots are never dimmed.
        bool future = !snapshot && index > history.Index;
        if (future)
        {
            label.Opacity = 0.45;
        }

        Control icon = snapshot
            ? new VelveVik.Icons.IconView("photo-editor/snapshot", 16)
            : new VelveVik.Icons.IconView(HistoryIcon(entry.Name), 16);
        icon.Opacity = future ? 0.45 : 0.85;

        StackPanel inner = new() { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        inner.Children.Add(source);
        inner.Children.Add(icon);
        inner.Children.Add(label);

        // Only the current linear entry gets the highlight background; snapshot rows are always
        // transparent.
        Border row = new()
        {
            Height = snapshot ? 30 : 24,
            Background = snapshot || index != history.Index ? Brushes.Transparent : SelectedBrush,
            Child = inner
        };
        row.PointerPressed += (_, e) =>
        {
            // Other buttons are ignored here, so a right-click on a snapshot row only opens its
            // context menu.
            if (!e.GetCurrentPoint(row).Properties.IsLeftButtonPressed)
            {
                return;
            }
            if (snapshot)
            {
                history.RestoreSnapshot(entry);
            }
            else
            {
                history.JumpTo(index);
            }
            // Both restoring a snapshot and jumping to an entry go through the editor's
            // post-history hook instead of a plain local Refresh.
            Editor.AfterHistoryChange();
        };
        if (snapshot)
        {
            ContextMenu menu = new();
            MenuItem rename = new() { Header = Strings.HistoryPanel_RenameSnapshotEllipsis };
            // If the prompt is cancelled or returns a blank name, the snapshot keeps its old name
            // and the list is not rebuilt.
            rename.Click += async (_, _) =>
            {
                string? name = await DialogBuilder.PromptAsync(Editor, Strings.HistoryPanel_RenameSnapshot, Strings.EditorCommands_NameColon, entry.Name);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    entry.Name = name!;
                    Refresh();
                }
            };
            MenuItem delete = new() { Header = Strings.HistoryPanel_DeleteSnapshot };
            delete.Click += (_, _) => { history.DeleteSnapshot(entry); Refresh(); };
            menu.Items.Add(rename);
            menu.Items.Add(delete);
            row.ContextMenu = menu;
        }

        return row;
    }

    /// <summary>
    /// One static brush is shared by every highlighted row.
    /// </summary>
    private static readonly IBrush SelectedBrush = new SolidColorBrush(Color.FromRgb(75, 75, 75));
}
