using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI;
using SkiaSharp;

namespace VelveVik.PixelEditor.Tools;

/// <summary>
/// Selects a flat-coloured region in one click: everything tolerance-similar to the pixel
/// clicked (Contiguous), or every similar pixel on the layer (uncheck it).
/// </summary>
public sealed class MagicWandTool : SelectToolBase
{
    public MagicWandTool(PixelEditorWindow editor)
        : base(editor, ToolId.MagicWand, Strings.Tool_MagicWand, Strings.Tool_MagicWand_Hint,
               "pixel-editor/magic-wand", Avalonia.Input.Key.W)
    {
    }

    public override void Down(ToolPointer p)
    {
        // Clicks off the canvas do nothing, so FloodRegion is only given a seed inside the sprite.
        if (Sprite == null || !Sprite.Bounds.Contains(p.X, p.Y))
        {
            return;
        }

        // Flatten any floating block first rather than mix committed state with it.
        Editor.CommitFloating();

        PixelBuffer sample;
        // A non-pixel active layer falls through to sampling the flattened image, as does the
        // all-layers option.
        if (!Settings.WandAllLayers && Sprite.ActiveLayer is PixelLayer layer)
        {
            // An active layer with no buffer on this frame is treated as a blank canvas of sprite
            // size.
            sample = Sprite.GetBuffer(layer, Sprite.ActiveFrame) ?? new PixelBuffer(Sprite.Width, Sprite.Height);
        }
        else
        {
            sample = Compositor.Flatten(Sprite, Sprite.ActiveFrame, true);
        }

        bool[] region = Raster.FloodRegion(sample, p.X, p.Y, Settings.WandTolerance, Settings.WandContiguous, false, null);
        Apply(new SelectionMask(Sprite.Width, Sprite.Height, region), ModeFor(p));
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        ModeOptions(options);
        options.Separator();
        // Tolerance is limited to 0 to 255, one channel's range.
        options.Number(Strings.Options_Tolerance, 0, 255, Settings.WandTolerance, v => Settings.WandTolerance = v);
        options.Check(Strings.Options_Contiguous, Settings.WandContiguous, v => Settings.WandContiguous = v,
                      Strings.Options_Contiguous_Tip);
        options.Check(Strings.Options_AllLayers, Settings.WandAllLayers, v => Settings.WandAllLayers = v,
                      Strings.Options_SampleAllLayers_Tip);
    }
}
