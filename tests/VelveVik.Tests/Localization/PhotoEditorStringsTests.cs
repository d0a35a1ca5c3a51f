/*
 * Checks the photo editor's Strings resources. Every property must have a value, and each
 * formatted key must accept exactly the number of arguments its callers pass. The invariant
 * resource set must also hold the English names that history lookups rely on. Keys are grouped in
 * arrays by argument count and merged with the single three- and four-argument keys into one list
 * for ResourceChecks.
 */
using System.Globalization;
using System.Resources;
using VelveVik.PhotoEditor.Localization;
using Xunit;

namespace VelveVik.Tests.Localization;

public class PhotoEditorStringsTests
{
    // Keys the editor passes to string.Format, grouped by the number of arguments its callers pass.
    private static readonly string[] OneArgument =
    [
        "AdjustmentsPanel_CreateAdjustmentLayerTip", "AnnotationTools_AuthorLabel", "AnnotationTools_CountGroupNumber",
        "AnnotationTools_CountLabel", "ArtboardTool_ArtboardNumber", "BrushToolBase_CannotPaintOnMask",
        "BrushTools_AdjustmentBrushLayerName", "ColorLookupEditor_CouldNotLoad", "ColorLut_SizeNotSupported",
        "ColorPickerDialog_TitleWith", "EditorCommands_AlphaNumber", "EditorCommands_CannotActionLayerLocked",
        "EditorCommands_CannotActionNoActiveLayer", "EditorCommands_CannotActionNotPixelLayer",
        "EditorCommands_CouldNotCreateDocument", "EditorCommands_CouldNotExport",
        "EditorCommands_CouldNotExportLayers", "EditorCommands_CouldNotPlaceUnsupported",
        "EditorCommands_CouldNotRevert", "EditorCommands_CouldNotSave", "EditorCommands_CouldNotSaveSlices",
        "EditorCommands_ExportedPath", "EditorCommands_FadeName", "EditorCommands_FormatDoesNotSupportLayers",
        "EditorCommands_GroupNumber", "EditorCommands_LayerNumber", "EditorCommands_ModifySelectionTitle",
        "EditorCommands_NewAdjustmentLayerHistory", "EditorCommands_PathNumber", "EditorCommands_PatternNumber",
        "EditorCommands_RotateCanvasDegrees", "EditorCommands_RotateDegrees", "EditorCommands_SampledBrushNumber",
        "EditorCommands_SavedCopyTo", "EditorCommands_SavedPath", "EditorCommands_ShapeNumber",
        "EditorCommands_SmartFilterHistory", "FillTools_GradientTypeTip", "FrameTool_FrameNumber",
        "History_SnapshotNumber", "ImageIO_InvalidProject", "ImageIO_UnsupportedImage", "LayerNames_Copy",
        "PanelDock_MoveToGroupWith", "PathsPanel_ShapePathName", "PhotoEditorWindow_DocumentWindowTitle",
        "PhotoEditorWindow_OptionsUnavailable", "PhotoEditorWindow_SaveChangesPrompt",
        "PhotoEditorWindow_ViewRotation", "PropertiesPanel_ModifyAdjustment", "PropertiesPanel_Resolution",
        "ShapeTools_LengthInfo", "ToolBase_CannotUseHidden", "ToolBase_CannotUseLocked",
        "ToolBase_CannotUseNotPixelLayer", "Tools_SampleAverage",
    ];

    /// <summary>
    /// Keys whose callers pass two arguments.
    /// </summary>
    private static readonly string[] TwoArguments =
    [
        "CanvasSizeDialog_CurrentSize", "EditorCommands_CouldNotActionReason", "EditorCommands_CouldNotSaveFile",
        "EditorCommands_ExportedLayersTo", "EditorCommands_SavedSlicesTo", "FillTools_GradientInfo",
        "ImageIO_CouldNotOpenReason", "PhotoEditorWindow_CouldNotComplete", "PhotoEditorWindow_OperationFailed",
        "PropertiesPanel_DocumentSize", "StampTools_CloneSourceInfo", "Tools_SizeInfo",
    ];

    [Fact]
    public void EveryStringHasAValue()
    {
        ResourceChecks.AllPropertiesHaveValues(typeof(Strings));
    }

    [Fact]
    public void FormatStringsTakeTheirCallersArguments()
    {
        // Pairs each key with its count: 1 for OneArgument, 2 for TwoArguments, then
        // CropTools_CropInfo with 3 and PhotoEditorWindow_DocumentInfo with 4.
        IEnumerable<(string, int)> keys = OneArgument.Select(key => (key, 1))
            .Concat(TwoArguments.Select(key => (key, 2)))
            .Append(("CropTools_CropInfo", 3))
            .Append(("PhotoEditorWindow_DocumentInfo", 4));

        // A key that appears in no list is not checked at all, so a new format key has to be added
        // to the matching array.
        ResourceChecks.FormatsWithArgumentCounts(Strings.ResourceManager, keys);
    }

    [Fact]
    public void InvariantSetHoldsTheEnglishNames()
    {
        // HistoryPanel maps history names to icons through this set, reading it without parent fallback.
        ResourceSet? english = Strings.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false);

        // With tryParents false the lookup stays at the invariant culture, so a null result means
        // no invariant set could be loaded.
        Assert.NotNull(english);
        // Compared against a literal English name, so a translated or changed invariant value
        // fails here.
        Assert.Equal("Merge Visible", english.GetString(nameof(Strings.EditorCommands_MergeVisible)));
    }
}
