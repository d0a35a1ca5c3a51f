/*
 * Picks a color from the canvas under the pointer on press and on every drag step. A right-button
 * sample sets the background color and any other sets the foreground color. An option chooses
 * whether all layers are sampled or only the current one.
 */
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI;
using SkiaSharp;
using Avalonia.Input;

namespace VelveVik.PixelEditor.Tools
{
    public sealed class EyedropperTool : ToolBase
    {
        public EyedropperTool(PixelEditorWindow editor) : base(editor, ToolId.Eyedropper, Strings.Tool_Eyedropper, Strings.Tool_Eyedropper_Hint, "pixel-editor/eyedropper", Key.I)
        {
        }

        private void Pick(ToolPointer p)
        {
            uint? color = Editor.SampleColor(p.X, p.Y, Settings.EyedropperAllLayers);
            // Skips a missing sample and any sample whose top byte (alpha) is zero, so dragging
            // over empty pixels leaves both colors unchanged.
            if (color == null || (color.Value >> 24) == 0) return;
            if (p.Right) Editor.BackgroundColor = color.Value;
            else Editor.ForegroundColor = color.Value;
        }

        public override void Down(ToolPointer p) => Pick(p);

        public override void Move(ToolPointer p) => Pick(p);

        public override void BuildOptions(OptionsBuilder options)
        {
            options.Check(Strings.Options_AllLayers, Settings.EyedropperAllLayers, v => Settings.EyedropperAllLayers = v, Strings.Options_SampleAllLayers_Tip);
            options.Separator();
            options.Label(Strings.Options_EyedropperHint);
        }
    }
}
