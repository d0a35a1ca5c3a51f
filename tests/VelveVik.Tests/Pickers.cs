using Avalonia;
using Avalonia.Controls;
using Avalonia.Dialogs;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;

namespace VelveVik.Tests;

/// <summary>
/// Answers the save and folder pickers a window opens. The test app uses Avalonia's managed dialogs, so a picker
/// is an ordinary window owned by the one that asked: the path is typed into it and its OK button clicked.
/// </summary>
public static class Pickers
{
    /// <summary>
    /// Waits for the owner's picker, answers it with the path (a file for a save picker, a folder for a folder
    /// picker) and lets the command that asked go on until it is done (it wrote its file, say).
    /// </summary>
    public static async Task Answer(Window owner, string path, Func<bool> done)
    {
        Window? Open() => owner.OwnedWindows.FirstOrDefault(w => w.Content is ManagedFileChooser && w.IsVisible);
        await PhotoEditor.UI.Editor.Until(() => Open() != null, "no picker");
        Window picker = Open()!;
        TextBox[] boxes = [.. picker.GetVisualDescendants().OfType<TextBox>()];
        TextBox location = boxes.Single(b => b.Name == "Location");
        TextBox name = boxes.Single(b => b != location && b.TemplatedParent is not ComboBox);

        // The folder is typed into the location box (Enter goes there), the file name into the name box.
        bool saving = name.IsEffectivelyVisible;
        Type(picker, location, saving ? Path.GetDirectoryName(path)! : path);
        picker.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        if (saving) Type(picker, name, Path.GetFileName(path));
        Button ok = picker.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "OK");
        Point centre = ok.TranslatePoint(new Point(ok.Bounds.Width / 2, ok.Bounds.Height / 2), picker)!.Value;
        picker.MouseDown(centre, MouseButton.Left);
        picker.MouseUp(centre, MouseButton.Left);

        await PhotoEditor.UI.Editor.Until(() => !picker.IsVisible, "picker stays");
        await PhotoEditor.UI.Editor.Until(done, "the command did not finish after its picker");
    }

    private static void Type(Window window, TextBox box, string text)
    {
        box.Focus();
        window.KeyPress(Key.A, RawInputModifiers.Control, PhysicalKey.A, "a");
        window.KeyTextInput(text);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(text, box.Text);
    }
}
