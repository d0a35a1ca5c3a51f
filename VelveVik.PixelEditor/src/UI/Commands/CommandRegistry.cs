using Avalonia.Input;

namespace VelveVik.PixelEditor.UI.Commands;

// All commands live in one registry keyed by id. The menu and keyboard
// shortcuts both reference these entries, so there is a single place that
// decides what happens for each action.
public static class CommandRegistry
{
    private static readonly Dictionary<string, EditorCommand> _commands = new();

    public static IReadOnlyDictionary<string, EditorCommand> Commands => _commands;

    /// <summary>
    /// A later registration with the same id replaces the earlier one.
    /// </summary>
    public static void Register(EditorCommand command) => _commands[command.Id] = command;

    public static EditorCommand? Get(string id) => _commands.TryGetValue(id, out var c) ? c : null;

    // The static constructor registers every command; EnsureInitialized only
    // forces it to run.
    static CommandRegistry() => EditorCommands.RegisterAll();

    /// <summary>
    /// Empty on purpose: calling it triggers the static constructor that fills the registry.
    /// </summary>
    public static void EnsureInitialized()
    {
    }

    // Effective gesture for a command: the user's override if one was set,
    // otherwise the default. An empty override means "no shortcut".
    public static string? GetGesture(string id, EditorSettings settings)
    {
        if (settings.Shortcuts.TryGetValue(id, out var gesture))
            return string.IsNullOrWhiteSpace(gesture) ? null : gesture;
        return Get(id)?.DefaultGesture;
    }

    public static KeyGesture? ParseGesture(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        try
        {
            // Compact tokens such as "+" (zoom in) break Avalonia's "+"
            // separator, so a gesture may list alternatives after a comma.
            return KeyGesture.Parse(text.Split(',')[0].Trim());
        }
        catch { return null; }
    }

    public static EditorCommand? Match(Key key, KeyModifiers modifiers, EditorSettings settings)
    {
        // Returns the first match in dictionary order, so two commands bound to the same keys
        // resolve to just one.
        foreach (var command in _commands.Values)
        {
            var gesture = GetGesture(command.Id, settings);
            if (gesture == null) continue;
            foreach (var alt in gesture.Split(','))
            {
                var g = ParseGesture(alt);
                // Modifiers must match exactly, so Ctrl+Shift+N does not fire a command bound to
                // Ctrl+N.
                if (g != null && g.Key == key && g.KeyModifiers == modifiers)
                    return command;
            }
        }
        return null;
    }
}
