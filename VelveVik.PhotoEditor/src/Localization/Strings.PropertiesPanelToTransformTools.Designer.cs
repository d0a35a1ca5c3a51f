namespace VelveVik.PhotoEditor.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Strings {
        
        public static string PropertiesPanel_SmartObject {
            get {
                return ResourceManager.GetString("PropertiesPanel_SmartObject", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_StrokeColon {
            get {
                return ResourceManager.GetString("PropertiesPanel_StrokeColon", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_TextColor {
            get {
                return ResourceManager.GetString("PropertiesPanel_TextColor", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ToggleSmartFilter {
            get {
                return ResourceManager.GetString("PropertiesPanel_ToggleSmartFilter", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_TrackingColon {
            get {
                return ResourceManager.GetString("PropertiesPanel_TrackingColon", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Underline {
            get {
                return ResourceManager.GetString("PropertiesPanel_Underline", resourceCulture);
            }
        }
        
        public static string ReplaceColorEditor_AddToSampleTip {
            get {
                return ResourceManager.GetString("ReplaceColorEditor_AddToSampleTip", resourceCulture);
            }
        }
        
        public static string ReplaceColorEditor_ClickToSample {
            get {
                return ResourceManager.GetString("ReplaceColorEditor_ClickToSample", resourceCulture);
            }
        }
        
        public static string ReplaceColorEditor_EyedropperTip {
            get {
                return ResourceManager.GetString("ReplaceColorEditor_EyedropperTip", resourceCulture);
            }
        }
        
        public static string ReplaceColorEditor_Image {
            get {
                return ResourceManager.GetString("ReplaceColorEditor_Image", resourceCulture);
            }
        }
        
        public static string ReplaceColorEditor_Replacement {
            get {
                return ResourceManager.GetString("ReplaceColorEditor_Replacement", resourceCulture);
            }
        }
        
        public static string ReplaceColorEditor_ResultColon {
            get {
                return ResourceManager.GetString("ReplaceColorEditor_ResultColon", resourceCulture);
            }
        }
        
        public static string ReplaceColorEditor_SelectColorTip {
            get {
                return ResourceManager.GetString("ReplaceColorEditor_SelectColorTip", resourceCulture);
            }
        }
        
        public static string ReplaceColorEditor_Selection {
            get {
                return ResourceManager.GetString("ReplaceColorEditor_Selection", resourceCulture);
            }
        }
        
        public static string ReplaceColorEditor_SubtractFromSampleTip {
            get {
                return ResourceManager.GetString("ReplaceColorEditor_SubtractFromSampleTip", resourceCulture);
            }
        }
        
        public static string Resources_AirbrushSoft {
            get {
                return ResourceManager.GetString("Resources_AirbrushSoft", resourceCulture);
            }
        }
        
        public static string Resources_BlackWhite {
            get {
                return ResourceManager.GetString("Resources_BlackWhite", resourceCulture);
            }
        }
        
        public static string Resources_Bricks {
            get {
                return ResourceManager.GetString("Resources_Bricks", resourceCulture);
            }
        }
        
        public static string Resources_CalligraphicFlat {
            get {
                return ResourceManager.GetString("Resources_CalligraphicFlat", resourceCulture);
            }
        }
        
        public static string Resources_Chalk {
            get {
                return ResourceManager.GetString("Resources_Chalk", resourceCulture);
            }
        }
        
        public static string Resources_Checkerboard {
            get {
                return ResourceManager.GetString("Resources_Checkerboard", resourceCulture);
            }
        }
        
        public static string Resources_Chrome {
            get {
                return ResourceManager.GetString("Resources_Chrome", resourceCulture);
            }
        }
        
        public static string Resources_Copper {
            get {
                return ResourceManager.GetString("Resources_Copper", resourceCulture);
            }
        }
        
        public static string Resources_DiagonalLines {
            get {
                return ResourceManager.GetString("Resources_DiagonalLines", resourceCulture);
            }
        }
        
        public static string Resources_Dots {
            get {
                return ResourceManager.GetString("Resources_Dots", resourceCulture);
            }
        }
        
        public static string Resources_ForegroundToBackground {
            get {
                return ResourceManager.GetString("Resources_ForegroundToBackground", resourceCulture);
            }
        }
        
        public static string Resources_ForegroundToTransparent {
            get {
                return ResourceManager.GetString("Resources_ForegroundToTransparent", resourceCulture);
            }
        }
        
        public static string Resources_HardPixel {
            get {
                return ResourceManager.GetString("Resources_HardPixel", resourceCulture);
            }
        }
        
        public static string Resources_HardRound {
            get {
                return ResourceManager.GetString("Resources_HardRound", resourceCulture);
            }
        }
        
        public static string Resources_HardRoundPressure {
            get {
                return ResourceManager.GetString("Resources_HardRoundPressure", resourceCulture);
            }
        }
        
        public static string Resources_Hexagons {
            get {
                return ResourceManager.GetString("Resources_Hexagons", resourceCulture);
            }
        }
        
        public static string Resources_Ocean {
            get {
                return ResourceManager.GetString("Resources_Ocean", resourceCulture);
            }
        }
        
        public static string Resources_SoftRound {
            get {
                return ResourceManager.GetString("Resources_SoftRound", resourceCulture);
            }
        }
        
        public static string Resources_SoftRoundPressure {
            get {
                return ResourceManager.GetString("Resources_SoftRoundPressure", resourceCulture);
            }
        }
        
        public static string Resources_Spatter {
            get {
                return ResourceManager.GetString("Resources_Spatter", resourceCulture);
            }
        }
        
        public static string Resources_Spectrum {
            get {
                return ResourceManager.GetString("Resources_Spectrum", resourceCulture);
            }
        }
        
        public static string Resources_SquareHard {
            get {
                return ResourceManager.GetString("Resources_SquareHard", resourceCulture);
            }
        }
        
        public static string Resources_Sunset {
            get {
                return ResourceManager.GetString("Resources_Sunset", resourceCulture);
            }
        }
        
        public static string Resources_TransparentStripes {
            get {
                return ResourceManager.GetString("Resources_TransparentStripes", resourceCulture);
            }
        }
        
        public static string Resources_WoodGrain {
            get {
                return ResourceManager.GetString("Resources_WoodGrain", resourceCulture);
            }
        }
        
        public static string RetouchTools_ContentAwareMove {
            get {
                return ResourceManager.GetString("RetouchTools_ContentAwareMove", resourceCulture);
            }
        }
        
        public static string RetouchTools_ContentAwareMoveEllipsis {
            get {
                return ResourceManager.GetString("RetouchTools_ContentAwareMoveEllipsis", resourceCulture);
            }
        }
        
        public static string RetouchTools_ContentAwareMoveTool {
            get {
                return ResourceManager.GetString("RetouchTools_ContentAwareMoveTool", resourceCulture);
            }
        }
        
        public static string RetouchTools_DarkenAmountColon {
            get {
                return ResourceManager.GetString("RetouchTools_DarkenAmountColon", resourceCulture);
            }
        }
        
        public static string RetouchTools_Destination {
            get {
                return ResourceManager.GetString("RetouchTools_Destination", resourceCulture);
            }
        }
        
        public static string RetouchTools_DragSelectionHint {
            get {
                return ResourceManager.GetString("RetouchTools_DragSelectionHint", resourceCulture);
            }
        }
        
        public static string RetouchTools_Extend {
            get {
                return ResourceManager.GetString("RetouchTools_Extend", resourceCulture);
            }
        }
        
        public static string RetouchTools_Move {
            get {
                return ResourceManager.GetString("RetouchTools_Move", resourceCulture);
            }
        }
        
        public static string RetouchTools_Patch {
            get {
                return ResourceManager.GetString("RetouchTools_Patch", resourceCulture);
            }
        }
        
        public static string RetouchTools_PatchColon {
            get {
                return ResourceManager.GetString("RetouchTools_PatchColon", resourceCulture);
            }
        }
        
        public static string RetouchTools_PatchTool {
            get {
                return ResourceManager.GetString("RetouchTools_PatchTool", resourceCulture);
            }
        }
        
        public static string RetouchTools_PupilSizeColon {
            get {
                return ResourceManager.GetString("RetouchTools_PupilSizeColon", resourceCulture);
            }
        }
        
        public static string RetouchTools_RedEye {
            get {
                return ResourceManager.GetString("RetouchTools_RedEye", resourceCulture);
            }
        }
        
        public static string RetouchTools_RedEyeHint {
            get {
                return ResourceManager.GetString("RetouchTools_RedEyeHint", resourceCulture);
            }
        }
        
        public static string RetouchTools_RedEyeTool {
            get {
                return ResourceManager.GetString("RetouchTools_RedEyeTool", resourceCulture);
            }
        }
        
        public static string RetouchTools_Source {
            get {
                return ResourceManager.GetString("RetouchTools_Source", resourceCulture);
            }
        }
        
        public static string RetouchTools_StructureColon {
            get {
                return ResourceManager.GetString("RetouchTools_StructureColon", resourceCulture);
            }
        }
        
        public static string RulerTool_Hint {
            get {
                return ResourceManager.GetString("RulerTool_Hint", resourceCulture);
            }
        }
        
        public static string RulerTool_Name {
            get {
                return ResourceManager.GetString("RulerTool_Name", resourceCulture);
            }
        }
        
        public static string RulerTool_StraightenTip {
            get {
                return ResourceManager.GetString("RulerTool_StraightenTip", resourceCulture);
            }
        }
        
        public static string RulerTool_UseMeasurementScale {
            get {
                return ResourceManager.GetString("RulerTool_UseMeasurementScale", resourceCulture);
            }
        }
        
        public static string SamplingTools_ClearColorSamplers {
            get {
                return ResourceManager.GetString("SamplingTools_ClearColorSamplers", resourceCulture);
            }
        }
        
        public static string SamplingTools_ColorSampler {
            get {
                return ResourceManager.GetString("SamplingTools_ColorSampler", resourceCulture);
            }
        }
        
        public static string SamplingTools_ColorSamplerHint {
            get {
                return ResourceManager.GetString("SamplingTools_ColorSamplerHint", resourceCulture);
            }
        }
        
        public static string SamplingTools_ColorSamplerTool {
            get {
                return ResourceManager.GetString("SamplingTools_ColorSamplerTool", resourceCulture);
            }
        }
        
        public static string SamplingTools_CurrentLayer {
            get {
                return ResourceManager.GetString("SamplingTools_CurrentLayer", resourceCulture);
            }
        }
        
        public static string SamplingTools_DeleteColorSampler {
            get {
                return ResourceManager.GetString("SamplingTools_DeleteColorSampler", resourceCulture);
            }
        }
        
        public static string SamplingTools_EyedropperHint {
            get {
                return ResourceManager.GetString("SamplingTools_EyedropperHint", resourceCulture);
            }
        }
        
        public static string SamplingTools_EyedropperTool {
            get {
                return ResourceManager.GetString("SamplingTools_EyedropperTool", resourceCulture);
            }
        }
        
        public static string SamplingTools_MaxSamplers {
            get {
                return ResourceManager.GetString("SamplingTools_MaxSamplers", resourceCulture);
            }
        }
        
        public static string SamplingTools_MoveColorSampler {
            get {
                return ResourceManager.GetString("SamplingTools_MoveColorSampler", resourceCulture);
            }
        }
        
        public static string SamplingTools_SampleColon {
            get {
                return ResourceManager.GetString("SamplingTools_SampleColon", resourceCulture);
            }
        }
        
        public static string SamplingTools_ShowSamplingRing {
            get {
                return ResourceManager.GetString("SamplingTools_ShowSamplingRing", resourceCulture);
            }
        }
        
        public static string SelectionToolBase_MoveSelection {
            get {
                return ResourceManager.GetString("SelectionToolBase_MoveSelection", resourceCulture);
            }
        }
        
        public static string ShapeTools_Arrow {
            get {
                return ResourceManager.GetString("ShapeTools_Arrow", resourceCulture);
            }
        }
        
        public static string ShapeTools_CheckMark {
            get {
                return ResourceManager.GetString("ShapeTools_CheckMark", resourceCulture);
            }
        }
        
        public static string ShapeTools_Cloud {
            get {
                return ResourceManager.GetString("ShapeTools_Cloud", resourceCulture);
            }
        }
        
        public static string ShapeTools_Cross {
            get {
                return ResourceManager.GetString("ShapeTools_Cross", resourceCulture);
            }
        }
        
        public static string ShapeTools_Crown {
            get {
                return ResourceManager.GetString("ShapeTools_Crown", resourceCulture);
            }
        }
        
        public static string ShapeTools_CustomShapeTool {
            get {
                return ResourceManager.GetString("ShapeTools_CustomShapeTool", resourceCulture);
            }
        }
        
        public static string ShapeTools_Droplet {
            get {
                return ResourceManager.GetString("ShapeTools_Droplet", resourceCulture);
            }
        }
        
        public static string ShapeTools_EllipseTool {
            get {
                return ResourceManager.GetString("ShapeTools_EllipseTool", resourceCulture);
            }
        }
        
        public static string ShapeTools_EndArrow {
            get {
                return ResourceManager.GetString("ShapeTools_EndArrow", resourceCulture);
            }
        }
        
        public static string ShapeTools_FillColorTip {
            get {
                return ResourceManager.GetString("ShapeTools_FillColorTip", resourceCulture);
            }
        }
        
        public static string ShapeTools_Gear {
            get {
                return ResourceManager.GetString("ShapeTools_Gear", resourceCulture);
            }
        }
        
        public static string ShapeTools_Heart {
            get {
                return ResourceManager.GetString("ShapeTools_Heart", resourceCulture);
            }
        }
        
        public static string ShapeTools_LengthInfo {
            get {
                return ResourceManager.GetString("ShapeTools_LengthInfo", resourceCulture);
            }
        }
        
        public static string ShapeTools_Lightning {
            get {
                return ResourceManager.GetString("ShapeTools_Lightning", resourceCulture);
            }
        }
        
        public static string ShapeTools_LineHint {
            get {
                return ResourceManager.GetString("ShapeTools_LineHint", resourceCulture);
            }
        }
        
        public static string ShapeTools_LineTool {
            get {
                return ResourceManager.GetString("ShapeTools_LineTool", resourceCulture);
            }
        }
        
        public static string ShapeTools_PathOpColon {
            get {
                return ResourceManager.GetString("ShapeTools_PathOpColon", resourceCulture);
            }
        }
        
        public static string ShapeTools_PolygonTool {
            get {
                return ResourceManager.GetString("ShapeTools_PolygonTool", resourceCulture);
            }
        }
        
        public static string ShapeTools_Puzzle {
            get {
                return ResourceManager.GetString("ShapeTools_Puzzle", resourceCulture);
            }
        }
        
        public static string ShapeTools_RectangleTool {
            get {
                return ResourceManager.GetString("ShapeTools_RectangleTool", resourceCulture);
            }
        }
        
        public static string ShapeTools_ShapeColon {
            get {
                return ResourceManager.GetString("ShapeTools_ShapeColon", resourceCulture);
            }
        }
        
        public static string ShapeTools_ShapeHint {
            get {
                return ResourceManager.GetString("ShapeTools_ShapeHint", resourceCulture);
            }
        }
        
        public static string ShapeTools_SidesColon {
            get {
                return ResourceManager.GetString("ShapeTools_SidesColon", resourceCulture);
            }
        }
        
        public static string ShapeTools_SpeechBubble {
            get {
                return ResourceManager.GetString("ShapeTools_SpeechBubble", resourceCulture);
            }
        }
        
        public static string ShapeTools_Star {
            get {
                return ResourceManager.GetString("ShapeTools_Star", resourceCulture);
            }
        }
        
        public static string ShapeTools_StarRatioColon {
            get {
                return ResourceManager.GetString("ShapeTools_StarRatioColon", resourceCulture);
            }
        }
        
        public static string ShapeTools_StartArrow {
            get {
                return ResourceManager.GetString("ShapeTools_StartArrow", resourceCulture);
            }
        }
        
        public static string ShapeTools_StrokeColorTip {
            get {
                return ResourceManager.GetString("ShapeTools_StrokeColorTip", resourceCulture);
            }
        }
        
        public static string ShapeTools_TriangleTool {
            get {
                return ResourceManager.GetString("ShapeTools_TriangleTool", resourceCulture);
            }
        }
        
        public static string ShapeTools_WeightColon {
            get {
                return ResourceManager.GetString("ShapeTools_WeightColon", resourceCulture);
            }
        }
        
        public static string ShortcutsDialog_SearchCommands {
            get {
                return ResourceManager.GetString("ShortcutsDialog_SearchCommands", resourceCulture);
            }
        }
        
        public static string ShortcutsDialog_Title {
            get {
                return ResourceManager.GetString("ShortcutsDialog_Title", resourceCulture);
            }
        }
        
        public static string ShortcutsDialog_UseDefaults {
            get {
                return ResourceManager.GetString("ShortcutsDialog_UseDefaults", resourceCulture);
            }
        }
        
        public static string SliceTools_ClearSlices {
            get {
                return ResourceManager.GetString("SliceTools_ClearSlices", resourceCulture);
            }
        }
        
        public static string SliceTools_DeleteSlice {
            get {
                return ResourceManager.GetString("SliceTools_DeleteSlice", resourceCulture);
            }
        }
        
        public static string SliceTools_DivideEllipsis {
            get {
                return ResourceManager.GetString("SliceTools_DivideEllipsis", resourceCulture);
            }
        }
        
        public static string SliceTools_DivideSlice {
            get {
                return ResourceManager.GetString("SliceTools_DivideSlice", resourceCulture);
            }
        }
        
        public static string SliceTools_EditSlice {
            get {
                return ResourceManager.GetString("SliceTools_EditSlice", resourceCulture);
            }
        }
        
        public static string SliceTools_EditSliceOptions {
            get {
                return ResourceManager.GetString("SliceTools_EditSliceOptions", resourceCulture);
            }
        }
        
        public static string SliceTools_FixedWColon {
            get {
                return ResourceManager.GetString("SliceTools_FixedWColon", resourceCulture);
            }
        }
        
        public static string SliceTools_NoSliceSelected {
            get {
                return ResourceManager.GetString("SliceTools_NoSliceSelected", resourceCulture);
            }
        }
        
        public static string SliceTools_RowsColumnsPrompt {
            get {
                return ResourceManager.GetString("SliceTools_RowsColumnsPrompt", resourceCulture);
            }
        }
        
        public static string SliceTools_Slice {
            get {
                return ResourceManager.GetString("SliceTools_Slice", resourceCulture);
            }
        }
        
        public static string SliceTools_SliceHint {
            get {
                return ResourceManager.GetString("SliceTools_SliceHint", resourceCulture);
            }
        }
        
        public static string SliceTools_SliceOptions {
            get {
                return ResourceManager.GetString("SliceTools_SliceOptions", resourceCulture);
            }
        }
        
        public static string SliceTools_SliceSelectHint {
            get {
                return ResourceManager.GetString("SliceTools_SliceSelectHint", resourceCulture);
            }
        }
        
        public static string SliceTools_SliceSelectTool {
            get {
                return ResourceManager.GetString("SliceTools_SliceSelectTool", resourceCulture);
            }
        }
        
        public static string SliceTools_SlicesFromGuides {
            get {
                return ResourceManager.GetString("SliceTools_SlicesFromGuides", resourceCulture);
            }
        }
        
        public static string SliceTools_SliceTool {
            get {
                return ResourceManager.GetString("SliceTools_SliceTool", resourceCulture);
            }
        }
        
        public static string StampTools_Aligned {
            get {
                return ResourceManager.GetString("StampTools_Aligned", resourceCulture);
            }
        }
        
        public static string StampTools_CloneSourceInfo {
            get {
                return ResourceManager.GetString("StampTools_CloneSourceInfo", resourceCulture);
            }
        }
        
        public static string StampTools_CloneStampTool {
            get {
                return ResourceManager.GetString("StampTools_CloneStampTool", resourceCulture);
            }
        }
        
        public static string StampTools_Healing {
            get {
                return ResourceManager.GetString("StampTools_Healing", resourceCulture);
            }
        }
        
        public static string StampTools_HealingBrushTool {
            get {
                return ResourceManager.GetString("StampTools_HealingBrushTool", resourceCulture);
            }
        }
        
        public static string StampTools_Impressionist {
            get {
                return ResourceManager.GetString("StampTools_Impressionist", resourceCulture);
            }
        }
        
        public static string StampTools_NoCloneSource {
            get {
                return ResourceManager.GetString("StampTools_NoCloneSource", resourceCulture);
            }
        }
        
        public static string StampTools_PatternStampHint {
            get {
                return ResourceManager.GetString("StampTools_PatternStampHint", resourceCulture);
            }
        }
        
        public static string StampTools_PatternStampTool {
            get {
                return ResourceManager.GetString("StampTools_PatternStampTool", resourceCulture);
            }
        }
        
        public static string StampTools_RemoveHint {
            get {
                return ResourceManager.GetString("StampTools_RemoveHint", resourceCulture);
            }
        }
        
        public static string StampTools_RemoveTool {
            get {
                return ResourceManager.GetString("StampTools_RemoveTool", resourceCulture);
            }
        }
        
        public static string StampTools_Removing {
            get {
                return ResourceManager.GetString("StampTools_Removing", resourceCulture);
            }
        }
        
        public static string StampTools_SpotHealingBrushTool {
            get {
                return ResourceManager.GetString("StampTools_SpotHealingBrushTool", resourceCulture);
            }
        }
        
        public static string StampTools_SpotHealingHint {
            get {
                return ResourceManager.GetString("StampTools_SpotHealingHint", resourceCulture);
            }
        }
        
        public static string StampTools_TypeColon {
            get {
                return ResourceManager.GetString("StampTools_TypeColon", resourceCulture);
            }
        }
        
        public static string StartScreen_ClearRecentFiles {
            get {
                return ResourceManager.GetString("StartScreen_ClearRecentFiles", resourceCulture);
            }
        }
        
        public static string StartScreen_NewFile {
            get {
                return ResourceManager.GetString("StartScreen_NewFile", resourceCulture);
            }
        }
        
        public static string StartScreen_NewFromScreenshotRegion {
            get {
                return ResourceManager.GetString("StartScreen_NewFromScreenshotRegion", resourceCulture);
            }
        }
        
        public static string StartScreen_NoRecentFiles {
            get {
                return ResourceManager.GetString("StartScreen_NoRecentFiles", resourceCulture);
            }
        }
        
        public static string StartScreen_Recent {
            get {
                return ResourceManager.GetString("StartScreen_Recent", resourceCulture);
            }
        }
        
        public static string StartScreen_ShowAsListTip {
            get {
                return ResourceManager.GetString("StartScreen_ShowAsListTip", resourceCulture);
            }
        }
        
        public static string StartScreen_ShowAsTilesTip {
            get {
                return ResourceManager.GetString("StartScreen_ShowAsTilesTip", resourceCulture);
            }
        }
        
        public static string SwatchesPanel_NewSwatchTip {
            get {
                return ResourceManager.GetString("SwatchesPanel_NewSwatchTip", resourceCulture);
            }
        }
        
        public static string SwatchesPanel_SwatchTip {
            get {
                return ResourceManager.GetString("SwatchesPanel_SwatchTip", resourceCulture);
            }
        }
        
        public static string TextEditing_Hint {
            get {
                return ResourceManager.GetString("TextEditing_Hint", resourceCulture);
            }
        }
        
        public static string TextEditing_TypeTool {
            get {
                return ResourceManager.GetString("TextEditing_TypeTool", resourceCulture);
            }
        }
        
        public static string TitleBar_Maximize {
            get {
                return ResourceManager.GetString("TitleBar_Maximize", resourceCulture);
            }
        }
        
        public static string TitleBar_Minimize {
            get {
                return ResourceManager.GetString("TitleBar_Minimize", resourceCulture);
            }
        }
        
        public static string TitleBar_Restore {
            get {
                return ResourceManager.GetString("TitleBar_Restore", resourceCulture);
            }
        }
        
        public static string ToningTools_BlurHint {
            get {
                return ResourceManager.GetString("ToningTools_BlurHint", resourceCulture);
            }
        }
        
        public static string ToningTools_BlurTool {
            get {
                return ResourceManager.GetString("ToningTools_BlurTool", resourceCulture);
            }
        }
        
        public static string ToningTools_BurnHint {
            get {
                return ResourceManager.GetString("ToningTools_BurnHint", resourceCulture);
            }
        }
        
        public static string ToningTools_BurnTool {
            get {
                return ResourceManager.GetString("ToningTools_BurnTool", resourceCulture);
            }
        }
        
        public static string ToningTools_DodgeHint {
            get {
                return ResourceManager.GetString("ToningTools_DodgeHint", resourceCulture);
            }
        }
        
        public static string ToningTools_DodgeTool {
            get {
                return ResourceManager.GetString("ToningTools_DodgeTool", resourceCulture);
            }
        }
        
        public static string ToningTools_FingerPainting {
            get {
                return ResourceManager.GetString("ToningTools_FingerPainting", resourceCulture);
            }
        }
        
        public static string ToningTools_ProtectDetail {
            get {
                return ResourceManager.GetString("ToningTools_ProtectDetail", resourceCulture);
            }
        }
        
        public static string ToningTools_ProtectTones {
            get {
                return ResourceManager.GetString("ToningTools_ProtectTones", resourceCulture);
            }
        }
        
        public static string ToningTools_RangeColon {
            get {
                return ResourceManager.GetString("ToningTools_RangeColon", resourceCulture);
            }
        }
        
        public static string ToningTools_Saturate {
            get {
                return ResourceManager.GetString("ToningTools_Saturate", resourceCulture);
            }
        }
        
        public static string ToningTools_SharpenHint {
            get {
                return ResourceManager.GetString("ToningTools_SharpenHint", resourceCulture);
            }
        }
        
        public static string ToningTools_SharpenTool {
            get {
                return ResourceManager.GetString("ToningTools_SharpenTool", resourceCulture);
            }
        }
        
        public static string ToningTools_SmudgeHint {
            get {
                return ResourceManager.GetString("ToningTools_SmudgeHint", resourceCulture);
            }
        }
        
        public static string ToningTools_SmudgeTool {
            get {
                return ResourceManager.GetString("ToningTools_SmudgeTool", resourceCulture);
            }
        }
        
        public static string ToningTools_SpongeHint {
            get {
                return ResourceManager.GetString("ToningTools_SpongeHint", resourceCulture);
            }
        }
        
        public static string ToningTools_SpongeTool {
            get {
                return ResourceManager.GetString("ToningTools_SpongeTool", resourceCulture);
            }
        }
        
        public static string ToolbarControl_CollapseTip {
            get {
                return ResourceManager.GetString("ToolbarControl_CollapseTip", resourceCulture);
            }
        }
        
        public static string ToolbarControl_DefaultColorsTip {
            get {
                return ResourceManager.GetString("ToolbarControl_DefaultColorsTip", resourceCulture);
            }
        }
        
        public static string ToolbarControl_EditToolbarEllipsis {
            get {
                return ResourceManager.GetString("ToolbarControl_EditToolbarEllipsis", resourceCulture);
            }
        }
        
        public static string ToolbarControl_ExpandTip {
            get {
                return ResourceManager.GetString("ToolbarControl_ExpandTip", resourceCulture);
            }
        }
        
        public static string ToolbarControl_QuickMaskTip {
            get {
                return ResourceManager.GetString("ToolbarControl_QuickMaskTip", resourceCulture);
            }
        }
        
        public static string ToolbarControl_ScreenModeTip {
            get {
                return ResourceManager.GetString("ToolbarControl_ScreenModeTip", resourceCulture);
            }
        }
        
        public static string ToolbarControl_SetBackgroundColor {
            get {
                return ResourceManager.GetString("ToolbarControl_SetBackgroundColor", resourceCulture);
            }
        }
        
        public static string ToolbarControl_SetForegroundColor {
            get {
                return ResourceManager.GetString("ToolbarControl_SetForegroundColor", resourceCulture);
            }
        }
        
        public static string ToolbarControl_SwitchColorsTip {
            get {
                return ResourceManager.GetString("ToolbarControl_SwitchColorsTip", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_Description {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_Description", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_Done {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_Done", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_ExtraTools {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_ExtraTools", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_HideTool {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_HideTool", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_MergeWithGroupAbove {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_MergeWithGroupAbove", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_MoveEarlierInGroup {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_MoveEarlierInGroup", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_MoveGroupDown {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_MoveGroupDown", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_MoveGroupUp {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_MoveGroupUp", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_OwnGroup {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_OwnGroup", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_RestoreDefaults {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_RestoreDefaults", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_RestoreTip {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_RestoreTip", resourceCulture);
            }
        }
        
        public static string ToolbarCustomizeDialog_Title {
            get {
                return ResourceManager.GetString("ToolbarCustomizeDialog_Title", resourceCulture);
            }
        }
        
        public static string ToolBase_CannotUseHidden {
            get {
                return ResourceManager.GetString("ToolBase_CannotUseHidden", resourceCulture);
            }
        }
        
        public static string ToolBase_CannotUseLocked {
            get {
                return ResourceManager.GetString("ToolBase_CannotUseLocked", resourceCulture);
            }
        }
        
        public static string ToolBase_CannotUseNotPixelLayer {
            get {
                return ResourceManager.GetString("ToolBase_CannotUseNotPixelLayer", resourceCulture);
            }
        }
        
        public static string Tools_AntiAlias {
            get {
                return ResourceManager.GetString("Tools_AntiAlias", resourceCulture);
            }
        }
        
        public static string Tools_Commit {
            get {
                return ResourceManager.GetString("Tools_Commit", resourceCulture);
            }
        }
        
        public static string Tools_Contiguous {
            get {
                return ResourceManager.GetString("Tools_Contiguous", resourceCulture);
            }
        }
        
        public static string Tools_FlowColon {
            get {
                return ResourceManager.GetString("Tools_FlowColon", resourceCulture);
            }
        }
        
        public static string Tools_PointSample {
            get {
                return ResourceManager.GetString("Tools_PointSample", resourceCulture);
            }
        }
        
        public static string Tools_SampleAllLayers {
            get {
                return ResourceManager.GetString("Tools_SampleAllLayers", resourceCulture);
            }
        }
        
        public static string Tools_SampleAverage {
            get {
                return ResourceManager.GetString("Tools_SampleAverage", resourceCulture);
            }
        }
        
        public static string Tools_SampleSizeColon {
            get {
                return ResourceManager.GetString("Tools_SampleSizeColon", resourceCulture);
            }
        }
        
        public static string Tools_SizeInfo {
            get {
                return ResourceManager.GetString("Tools_SizeInfo", resourceCulture);
            }
        }
        
        public static string Tools_ToleranceColon {
            get {
                return ResourceManager.GetString("Tools_ToleranceColon", resourceCulture);
            }
        }
        
        public static string TransformTools_AlignBottomTip {
            get {
                return ResourceManager.GetString("TransformTools_AlignBottomTip", resourceCulture);
            }
        }
        
        public static string TransformTools_AlignHCenterTip {
            get {
                return ResourceManager.GetString("TransformTools_AlignHCenterTip", resourceCulture);
            }
        }
    }
}
