/*
 * Provides the shared base for editor side panels, with a stable Id, a display title, and a
 * Refresh hook that subclasses implement. It also offers small factory helpers that give panels
 * uniform icon buttons, horizontal rows and text labels.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Core;
namespace VelveVik.PhotoEditor.UI.Panels;
public abstract class EditorPanel : UserControl
{
    protected EditorPanel(PhotoEditorWindow editor) => Editor = editor;
    public abstract string Id { get; }
    public abstract string Title { get; }
    protected PhotoEditorWindow Editor { get; }
    /// <summary>
    /// This is read through Editor on every access, so a panel always sees the window's current
    /// document rather than a captured one.
    /// </summary>
    protected PhotoDocument Doc => Editor.Document;
    public abstract void Refresh();
    protected static Button IconButton(string icon, string tip, Action click, double size = 16)
    {
        var button = new Button { Classes = { "icon" }, Content = new IconView(icon, size), Padding = new Thickness(5), Width = 28, Height = 26, HorizontalContentAlignment = HorizontalAlignment.Center };
        ToolTip.SetTip(button, tip);
        // The handler ignores sender and arguments and just runs the given action on each click.
        button.Click += (_, _) => click();
        return button;
    }
    protected static StackPanel Row(params Control[] children)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        foreach (var child in children) row.Children.Add(child);
        return row;
    }
    protected static TextBlock Text(string text, double size = 12, bool bold = false) => new() { Text = text, FontSize = size, FontWeight = bold ? FontWeight.SemiBold : FontWeight.Normal, VerticalAlignment = VerticalAlignment.Center };
}
