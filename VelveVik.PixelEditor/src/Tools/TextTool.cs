using Avalonia.Input;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI;
using VelveVik.PixelEditor.UI.Dialogs;

namespace VelveVik.PixelEditor.Tools;

/// <summary>
/// The Text tool — writes text onto the current frame.
///
/// <para>
/// A click opens the dialog, and the rendered result comes out floating at the clicked pixel, ready to be moved and committed with Enter.
/// </para>
/// </summary>
public sealed class TextTool(PixelEditorWindow editor) : ToolBase(editor, ToolId.Text, Strings.Tool_Text, Strings.Tool_Text_Hint, "pixel-editor/text", Key.T)
{
    public override StandardCursorType Cursor => StandardCursorType.Ibeam;

    /// <summary>
    /// This is async void, so an exception after the await is not returned to the caller.
    /// </summary>
    public override async void Down(ToolPointer p)
    {
        // CreatePainter is only used as a check that the current layer can be drawn on; its result
        // is dropped.
        if (Sprite == null || Editor.CreatePainter(false) == null)
        {
            return;
        }

        // Reverting happens before the dialog opens, so the text is placed on the sprite as it was
        // before that edit.
        Editor.RevertEdit(); // An uncommitted edit is not part of the text

        var buffer = await TextDialog.ShowAsync(Editor);

        // The sprite may have been closed while the dialog was open.
        if (buffer == null || Editor.Sprite == null)
        {
            return;
        }

        // The clicked pixel is the top-left corner of the text.
        Editor.PasteFloating(buffer, p.X, p.Y, Strings.Tool_Text);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // The font, size, style and color are in the dialog
        options.Label(Strings.Options_TextHint);
    }
}
