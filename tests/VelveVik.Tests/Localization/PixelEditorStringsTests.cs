/*
 * Checks the pixel editor's Strings resources. Each key must have English text, each listed format
 * string must take exactly its callers' argument count, and the texts of commands that open a
 * dialog must end in an ellipsis.
 */
using VelveVik.PixelEditor.Localization;
using Xunit;

namespace VelveVik.Tests.Localization;

public class PixelEditorStringsTests
{
    [Fact]
    public void EveryKeyHasEnglishText() => ResourceChecks.AllPropertiesHaveValues(typeof(Strings));

    [Fact]
    public void FormatStringsTakeTheirCallersArguments()
    {
        // Counts go up to five for Status_SpriteInfo and Status_Transform; a format fails if it
        // leaves out any argument or uses an index at or beyond its count.
        ResourceChecks.FormatsWithArgumentCounts(Strings.ResourceManager,
        [
            ("Dialog_FrameNumber", 1), ("Dialog_FrameRange", 2), ("Dock_MoveToGroup", 1), ("Export_FileCount", 1),
            ("Export_Info", 3), ("Export_Tag", 1), ("Layer_CopyName", 1), ("Layers_TilemapBadge", 2),
            ("Message_CommandFailed", 2), ("Message_CouldNotOpen", 2), ("Message_CouldNotSave", 2),
            ("Message_OperationFailed", 1), ("Message_SaveChanges", 1), ("Message_TooLarge", 1),
            ("Options_TileInfo", 3), ("Palette_Count", 1), ("Preview_Fit", 1), ("Recovery_Prompt", 1),
            ("Ruler_GuideAt", 1), ("Sheet_ImportInfo", 3), ("Sheet_ImportSize", 2), ("Sheet_Info", 3),
            ("Sheet_Unique", 1), ("Slice_DefaultName", 1), ("Sprite_Untitled", 1), ("Status_Exported", 1),
            ("Status_ExportedFiles", 1), ("Status_FramesCopied", 1), ("Status_Saved", 1), ("Status_Selection", 2),
            ("Status_SpriteInfo", 5), ("Status_TilesMade", 1), ("Status_TilesRemoved", 1), ("Status_Transform", 5),
            ("Tag_DefaultName", 1), ("Tiles_Info", 3), ("Tiles_Tile", 1), ("Timeline_Info", 3),
            ("Timeline_Range", 2), ("Window_TitleWithSprite", 1)
        ]);
    }

    /// <summary>These texts open a dialog and are shown with .Replace("...", "") as its title, so they end in "...".</summary>
    [Fact]
    public void DialogCommandsEndInEllipsis()
    {
        // Only the texts listed here are checked, so a new dialog-opening command or palette entry
        // needs adding to this array.
        string[] texts =
        [
            Strings.Command_CanvasSize, Strings.Command_CelProperties, Strings.Command_CommandPalette,
            Strings.Command_ConvertToTilemap, Strings.Command_Export, Strings.Command_ExportSheet,
            Strings.Command_ExportTilemap, Strings.Command_FrameProperties, Strings.Command_GridSettings,
            Strings.Command_ImportFrames, Strings.Command_ImportImage, Strings.Command_ImportSheet,
            Strings.Command_LayerProperties, Strings.Command_NewTag, Strings.Command_NewTilemapLayer,
            Strings.Command_OnionSettings, Strings.Command_Open, Strings.Command_Preferences,
            Strings.Command_ReduceColors, Strings.Command_SaveAs, Strings.Command_Shortcuts,
            Strings.Command_SpriteSize, Strings.Command_SymmetryAxis, Strings.Command_TagProperties,
            Strings.Palette_EditColor, Strings.Palette_Load, Strings.Palette_Ramp, Strings.Palette_RemapSprite,
            Strings.Palette_Save
        ];

        // Assert.All checks every text and reports all of those that fail, not just the first.
        Assert.All(texts, text => Assert.EndsWith("...", text));
    }
}
