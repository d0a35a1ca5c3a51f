using Avalonia.Input;

namespace VelveVik.PhotoEditor.UI.Commands;

/// <summary>One named action of the editor: menu item, shortcut and keyboard-macro target.</summary>
public sealed class EditorCommand
{
    public EditorCommand(string id, string text, string? gesture, Action<PhotoEditorWindow> execute,
        Func<PhotoEditorWindow, bool>? canExecute = null, Func<PhotoEditorWindow, bool>? isChecked = null)
    {
        Id = id;
        Text = text;
        DefaultGesture = gesture;
        Execute = execute;
        CanExecute = canExecute;
        IsChecked = isChecked;
    }

    public string Id { get; }
    public string Text { get; }
    public string? DefaultGesture { get; }
    public Action<PhotoEditorWindow> Execute { get; }
    public Func<PhotoEditorWindow, bool>? CanExecute { get; }
    public Func<PhotoEditorWindow, bool>? IsChecked { get; }
}

/// <summary>A node of the menu bar - either a command, a submenu or a separator.</summary>
public sealed class MenuNode
{
    public string? Header { get; init; }
    public string? CommandId { get; init; }
    public List<MenuNode>? Children { get; init; }
    public Func<PhotoEditorWindow, IEnumerable<MenuNode>>? Dynamic { get; init; }
    public Action<PhotoEditorWindow>? Action { get; init; }
    public bool IsSeparator { get; init; }

    public static MenuNode Cmd(string id) => new() { CommandId = id };
    public static MenuNode Sub(string header, params MenuNode[] children) => new() { Header = header, Children = children.ToList() };
    public static MenuNode Separator { get; } = new() { IsSeparator = true };
}

public static class CommandRegistry
{
    private static readonly Dictionary<string, EditorCommand> _commands = new();

    public static IReadOnlyDictionary<string, EditorCommand> Commands => _commands;

    /// <summary>
    /// Registering an existing id replaces the earlier command instead of throwing.
    /// </summary>
    public static void Register(EditorCommand command) => _commands[command.Id] = command;

    public static EditorCommand? Get(string id) => _commands.TryGetValue(id, out var c) ? c : null;

    /// <summary>
    /// Called automatically when this class is first used - makes sure the default
    /// commands get registered even if nothing else touched this type first.
    /// </summary>
    static CommandRegistry()
    {
        // Registration runs once per process, the first time any member of this type is touched.
        EditorCommands.RegisterAll();
    }

    /// <summary>
    /// Explicit init point - callers typically don't need this, since the static
    /// constructor already runs registration the first time the type is used.
    /// </summary>
    public static void EnsureInitialized()
    {
    }

    /// <summary>The effective gesture of a command: the user's override if set, otherwise its default.</summary>
    public static string? GetGesture(string id, EditorSettings settings)
    {
        // An override stored as blank or whitespace means the user cleared the shortcut; it
        // returns null and the default is not used.
        if (settings.Shortcuts.TryGetValue(id, out var gesture))
            return string.IsNullOrWhiteSpace(gesture) ? null : gesture;
        return Get(id)?.DefaultGesture;
    }

    public static KeyGesture? ParseGesture(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        try
        {
            // Gesture text can hold comma-separated alternatives, and only the first is parsed
            // here. Text that will not parse yields null instead of throwing.
            return KeyGesture.Parse(text.Split(',')[0].Trim());
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static EditorCommand? Match(Key key, KeyModifiers modifiers, EditorSettings settings)
    {
        // Goes through every command on each key press, stopping at the first match in dictionary
        // order, so a gesture bound to two commands is not resolved predictably.
        foreach (var command in _commands.Values)
        {
            var text = GetGesture(command.Id, settings);
            if (text == null) continue;
            // Each comma-separated alternative is tried, so "Ctrl+Y, Ctrl+Shift+Z" matches either
            // gesture.
            foreach (var alternative in text.Split(','))
            {
                var gesture = ParseGesture(alternative);
                // Modifiers must match exactly, so Ctrl+Shift+S does not trigger a Ctrl+S binding.
                if (gesture != null && gesture.Key == key && gesture.KeyModifiers == modifiers)
                    return command;
            }
        }
        return null;
    }
}
