/*
 * Builds a side panel that lists the document's paths above a bottom toolbar of path commands. The
 * constructor lays out the toolbar and list once. Refresh rebuilds every list row from the current
 * document: the work path first, then the saved paths, then a note when the active layer is a
 * shape layer. Clicking a row changes the document's active path and redraws the panels and
 * overlay. Double-clicking prompts for a name and commits through the editor.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.UI.Panels;

public sealed class PathsPanel : EditorPanel
{
    /// <summary>
    /// Refresh clears and refills this list; the constructor only wraps it in the scroll viewer.
    /// </summary>
    private readonly StackPanel _list = new();
    public PathsPanel(PhotoEditorWindow editor) : base(editor)
    {
        var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 2, Margin = new Avalonia.Thickness(4) };
        bar.Children.Add(IconButton("photo-editor/fill-path", Strings.PathsPanel_FillPathTip, () => EditorCommands.FillPath(Editor)));
        bar.Children.Add(IconButton("photo-editor/stroke-path", Strings.PathsPanel_StrokePathTip, () => EditorCommands.StrokePath(Editor)));
        bar.Children.Add(IconButton("photo-editor/selection", Strings.PathsPanel_LoadAsSelectionTip, () => EditorCommands.PathToSelection(Editor)));
        bar.Children.Add(IconButton("photo-editor/pen", Strings.PathsPanel_MakeWorkPathTip, () => EditorCommands.SelectionToPath(Editor)));
        bar.Children.Add(IconButton("photo-editor/mask", Strings.PathsPanel_AddVectorMaskTip, () => EditorCommands.PathToVectorMask(Editor)));
        bar.Children.Add(IconButton("photo-editor/new-layer", Strings.PathsPanel_NewPathTip, () => EditorCommands.NewPath(Editor)));
        bar.Children.Add(IconButton("photo-editor/trash", Strings.PathsPanel_DeletePathTip, () => EditorCommands.DeletePath(Editor)));
        var root = new DockPanel();
        // The bar is docked and added first, so the scroll viewer, added last, fills the remaining
        // space.
        DockPanel.SetDock(bar, global::Avalonia.Controls.Dock.Bottom);
        root.Children.Add(bar);
        root.Children.Add(new ScrollViewer { Content = _list });
        Content = root;
    }
    public override string Id => "paths"; public override string Title => Strings.EditorCommands_Paths;
    public override void Refresh()
    {
        _list.Children.Clear();
        var doc = Doc; if (doc == null) { return; }
        if (doc.WorkPath != null)
        {
            // Clicking the work path creates a new NamedPath wrapper each time, so selection is
            // tested against the wrapped WorkPath object, not the wrapper.
            bool selected = ReferenceEquals(doc.ActivePath?.Path, doc.WorkPath);
            var b = new Border { Background = selected ? SelectedBrush : Brushes.Transparent, Padding = new Avalonia.Thickness(6, 4), Child = new TextBlock { Text = Strings.PathNames_WorkPath, FontStyle = FontStyle.Italic } };
            // A double click saves the work path under a prompted name and moves it into Paths.
            // With two saved paths, the suggested name uses the number 3. A blank or cancelled
            // name changes nothing. A single click toggles selection using the `selected` value
            // captured when the row was built.
            b.PointerPressed += async (_, e) => { if (e.ClickCount >= 2) { string? name = await DialogBuilder.PromptAsync(Editor, Strings.PathsPanel_SavePath, Strings.EditorCommands_NameColon, string.Format(Strings.EditorCommands_PathNumber, doc.Paths.Count + 1)); if (string.IsNullOrWhiteSpace(name)) { return; } var np = new VelveVik.PhotoEditor.Core.NamedPath(name, doc.WorkPath); doc.Paths.Add(np); doc.WorkPath = null; doc.ActivePath = np; Editor.Commit(Strings.PathsPanel_SavePath); } else { doc.ActivePath = selected ? null : new VelveVik.PhotoEditor.Core.NamedPath(Strings.PathNames_WorkPath, doc.WorkPath); Editor.RefreshPanels(); Editor.InvalidateOverlay(); } };
            _list.Children.Add(b);
        }
        foreach (var path in doc.Paths)
        {
            // Saved paths are the exact objects stored in ActivePath, so the wrapper reference is
            // compared here.
            bool selected = ReferenceEquals(doc.ActivePath, path);
            var b = new Border { Background = selected ? SelectedBrush : Brushes.Transparent, Padding = new Avalonia.Thickness(6, 4), Child = Text(path.Name) };
            // A double click renames the path, a Ctrl-click makes it active and loads it as a
            // selection, and a plain click toggles it as the active path.
            b.PointerPressed += async (_, e) => { if (e.ClickCount >= 2) { string? name = await DialogBuilder.PromptAsync(Editor, Strings.PathsPanel_RenamePath, Strings.EditorCommands_NameColon, path.Name); if (!string.IsNullOrWhiteSpace(name)) { path.Name = name; Editor.Commit(Strings.PathsPanel_RenamePath); } } else if (e.KeyModifiers.HasFlag(KeyModifiers.Control)) { doc.ActivePath = path; EditorCommands.PathToSelection(Editor); } else { doc.ActivePath = selected ? null : path; Editor.RefreshPanels(); Editor.InvalidateOverlay(); } };
            _list.Children.Add(b);
        }
        // This row has no click handler and only shows the shape layer's name.
        if (doc.ActiveLayer is VelveVik.PhotoEditor.Core.ShapeLayer shape) { _list.Children.Add(new Border { Padding = new Avalonia.Thickness(6, 4), Child = new TextBlock { Text = string.Format(Strings.PathsPanel_ShapePathName, shape.Name), FontStyle = FontStyle.Italic, Opacity = 0.8 } }); }
    }
    /// <summary>
    /// This brush is static, so every panel instance shares it.
    /// </summary>
    private static readonly IBrush SelectedBrush = new SolidColorBrush(Color.FromRgb(75, 75, 75));
}
