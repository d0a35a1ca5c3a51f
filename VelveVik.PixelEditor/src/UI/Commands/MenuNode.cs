namespace VelveVik.PixelEditor.UI.Commands;

// One item in the menu description. The main menu is itself a node tree.
public sealed class MenuNode
{
    public string? Header { get; init; }   // submenu header (uses _access keys)
    public string? CommandId { get; init; }
    public List<MenuNode>? Children { get; init; }
    // Submenu children built on demand for the window.
    public Func<PixelEditorWindow, IEnumerable<MenuNode>>? Dynamic { get; init; }
    // Ad-hoc action with its own label.
    public Action<PixelEditorWindow>? Action { get; init; }
    public bool IsSeparator { get; init; }
    public bool Checked { get; init; }

    /// <summary>
    /// One shared instance; it must stay unchanged since every menu reuses it.
    /// </summary>
    public static MenuNode Separator { get; } = new() { IsSeparator = true };

    /// <summary>
    /// The label comes from the registered command, so the node stores only the id.
    /// </summary>
    public static MenuNode Cmd(string id) => new() { CommandId = id };

    public static MenuNode Sub(string header, params MenuNode[] children) =>
        new() { Header = header, Children = [.. children] };
}
