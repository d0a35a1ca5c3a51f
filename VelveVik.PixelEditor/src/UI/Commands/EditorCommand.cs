
namespace VelveVik.PixelEditor.UI.Commands;

// One named action. Text carries a trailing "..." when it opens a dialog, and
// "_" where the next character is an access key.
// All editor state is reached through the window. Handlers may change the
// active sprite or layer, so re-check after any modal dialog before applying.
public sealed class EditorCommand
{
    public string Id { get; }
    public string Text { get; }
    // Avalonia gesture syntax, e.g. "Ctrl+Shift+N".
    public string DefaultGesture { get; }
    /// <summary>
    /// Receives the window because all state is reached through it; the command object holds none.
    /// </summary>
    public Action<PixelEditorWindow> Execute { get; }
    /// <summary>
    /// When null the command is treated as always available.
    /// </summary>
    public Func<PixelEditorWindow, bool>? CanExecute { get; }
    public Func<PixelEditorWindow, bool>? IsChecked { get; }

    public EditorCommand(string id, string text, string gesture, Action<PixelEditorWindow> execute,
        Func<PixelEditorWindow, bool>? canExecute = null, Func<PixelEditorWindow, bool>? isChecked = null)
    {
        Id = id;
        Text = text;
        DefaultGesture = gesture;
        Execute = execute;
        CanExecute = canExecute;
        IsChecked = isChecked;
    }

    // True for view/navigation commands that should leave a floating selection
    // or transform in place; everything else commits it first.
    public bool KeepsFloating { get; init; }
    // Commands that change the sprite or its selection stop animation
    // playback first; view and timeline commands set false here.
    public bool StopsPlayback { get; init; } = true;
}
