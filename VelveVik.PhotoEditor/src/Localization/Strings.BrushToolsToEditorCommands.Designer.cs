namespace VelveVik.PhotoEditor.Localization {
    public partial class Strings {
        
        public static string BrushTools_ColorReplacementTool {
            get {
                return ResourceManager.GetString("BrushTools_ColorReplacementTool", resourceCulture);
            }
        }
        
        public static string BrushTools_LoadColon {
            get {
                return ResourceManager.GetString("BrushTools_LoadColon", resourceCulture);
            }
        }
        
        public static string BrushTools_LoadColorTip {
            get {
                return ResourceManager.GetString("BrushTools_LoadColorTip", resourceCulture);
            }
        }
        
        public static string BrushTools_MixColon {
            get {
                return ResourceManager.GetString("BrushTools_MixColon", resourceCulture);
            }
        }
        
        public static string BrushTools_MixerBrushHint {
            get {
                return ResourceManager.GetString("BrushTools_MixerBrushHint", resourceCulture);
            }
        }
        
        public static string BrushTools_MixerBrushTool {
            get {
                return ResourceManager.GetString("BrushTools_MixerBrushTool", resourceCulture);
            }
        }
        
        public static string BrushTools_NewLayerPerStroke {
            get {
                return ResourceManager.GetString("BrushTools_NewLayerPerStroke", resourceCulture);
            }
        }
        
        public static string BrushTools_PencilHint {
            get {
                return ResourceManager.GetString("BrushTools_PencilHint", resourceCulture);
            }
        }
        
        public static string BrushTools_PencilTool {
            get {
                return ResourceManager.GetString("BrushTools_PencilTool", resourceCulture);
            }
        }
        
        public static string BrushTools_SamplingColon {
            get {
                return ResourceManager.GetString("BrushTools_SamplingColon", resourceCulture);
            }
        }
        
        public static string BrushTools_WetColon {
            get {
                return ResourceManager.GetString("BrushTools_WetColon", resourceCulture);
            }
        }
        
        public static string CanvasSizeDialog_AnchorColon {
            get {
                return ResourceManager.GetString("CanvasSizeDialog_AnchorColon", resourceCulture);
            }
        }
        
        public static string CanvasSizeDialog_CurrentSize {
            get {
                return ResourceManager.GetString("CanvasSizeDialog_CurrentSize", resourceCulture);
            }
        }
        
        public static string CanvasSizeDialog_ExtensionColorColon {
            get {
                return ResourceManager.GetString("CanvasSizeDialog_ExtensionColorColon", resourceCulture);
            }
        }
        
        public static string CanvasSizeDialog_Foreground {
            get {
                return ResourceManager.GetString("CanvasSizeDialog_Foreground", resourceCulture);
            }
        }
        
        public static string CanvasSizeDialog_Gray {
            get {
                return ResourceManager.GetString("CanvasSizeDialog_Gray", resourceCulture);
            }
        }
        
        public static string CanvasSizeDialog_Relative {
            get {
                return ResourceManager.GetString("CanvasSizeDialog_Relative", resourceCulture);
            }
        }
        
        public static string CanvasView_EditCancelled {
            get {
                return ResourceManager.GetString("CanvasView_EditCancelled", resourceCulture);
            }
        }
        
        public static string CanvasView_EmptyHint {
            get {
                return ResourceManager.GetString("CanvasView_EmptyHint", resourceCulture);
            }
        }
        
        public static string ChannelsPanel_ChannelOptions {
            get {
                return ResourceManager.GetString("ChannelsPanel_ChannelOptions", resourceCulture);
            }
        }
        
        public static string ChannelsPanel_DeleteChannelTip {
            get {
                return ResourceManager.GetString("ChannelsPanel_DeleteChannelTip", resourceCulture);
            }
        }
        
        public static string ChannelsPanel_LoadAsSelectionTip {
            get {
                return ResourceManager.GetString("ChannelsPanel_LoadAsSelectionTip", resourceCulture);
            }
        }
        
        public static string ChannelsPanel_NewChannelTip {
            get {
                return ResourceManager.GetString("ChannelsPanel_NewChannelTip", resourceCulture);
            }
        }
        
        public static string ChannelsPanel_QuickMask {
            get {
                return ResourceManager.GetString("ChannelsPanel_QuickMask", resourceCulture);
            }
        }
        
        public static string ChannelsPanel_SaveSelectionTip {
            get {
                return ResourceManager.GetString("ChannelsPanel_SaveSelectionTip", resourceCulture);
            }
        }
        
        public static string ChannelsPanel_ShowOverlayTip {
            get {
                return ResourceManager.GetString("ChannelsPanel_ShowOverlayTip", resourceCulture);
            }
        }
        
        public static string ColorLookupEditor_CouldNotLoad {
            get {
                return ResourceManager.GetString("ColorLookupEditor_CouldNotLoad", resourceCulture);
            }
        }
        
        public static string ColorLookupEditor_LoadLut {
            get {
                return ResourceManager.GetString("ColorLookupEditor_LoadLut", resourceCulture);
            }
        }
        
        public static string ColorLookupEditor_LoadLutEllipsis {
            get {
                return ResourceManager.GetString("ColorLookupEditor_LoadLutEllipsis", resourceCulture);
            }
        }
        
        public static string ColorLookupEditor_LutFileColon {
            get {
                return ResourceManager.GetString("ColorLookupEditor_LutFileColon", resourceCulture);
            }
        }
        
        public static string ColorLookupEditor_LutFiles {
            get {
                return ResourceManager.GetString("ColorLookupEditor_LutFiles", resourceCulture);
            }
        }
        
        public static string ColorLut_1DNotSupported {
            get {
                return ResourceManager.GetString("ColorLut_1DNotSupported", resourceCulture);
            }
        }
        
        public static string ColorLut_DataSizeMismatch {
            get {
                return ResourceManager.GetString("ColorLut_DataSizeMismatch", resourceCulture);
            }
        }
        
        public static string ColorLut_InvalidDomain {
            get {
                return ResourceManager.GetString("ColorLut_InvalidDomain", resourceCulture);
            }
        }
        
        public static string ColorLut_NoSizeEntry {
            get {
                return ResourceManager.GetString("ColorLut_NoSizeEntry", resourceCulture);
            }
        }
        
        public static string ColorLut_SizeNotSupported {
            get {
                return ResourceManager.GetString("ColorLut_SizeNotSupported", resourceCulture);
            }
        }
        
        public static string ColorPanel_BackgroundColor {
            get {
                return ResourceManager.GetString("ColorPanel_BackgroundColor", resourceCulture);
            }
        }
        
        public static string ColorPanel_BackgroundTip {
            get {
                return ResourceManager.GetString("ColorPanel_BackgroundTip", resourceCulture);
            }
        }
        
        public static string ColorPanel_ForegroundColor {
            get {
                return ResourceManager.GetString("ColorPanel_ForegroundColor", resourceCulture);
            }
        }
        
        public static string ColorPanel_ForegroundTip {
            get {
                return ResourceManager.GetString("ColorPanel_ForegroundTip", resourceCulture);
            }
        }
        
        public static string ColorPickerDialog_AddToSwatches {
            get {
                return ResourceManager.GetString("ColorPickerDialog_AddToSwatches", resourceCulture);
            }
        }
        
        public static string ColorPickerDialog_NotWebColorTip {
            get {
                return ResourceManager.GetString("ColorPickerDialog_NotWebColorTip", resourceCulture);
            }
        }
        
        public static string ColorPickerDialog_OnlyWebColors {
            get {
                return ResourceManager.GetString("ColorPickerDialog_OnlyWebColors", resourceCulture);
            }
        }
        
        public static string ColorPickerDialog_Reset {
            get {
                return ResourceManager.GetString("ColorPickerDialog_Reset", resourceCulture);
            }
        }
        
        public static string ColorPickerDialog_RestoreCurrentTip {
            get {
                return ResourceManager.GetString("ColorPickerDialog_RestoreCurrentTip", resourceCulture);
            }
        }
        
        public static string ColorPickerDialog_Title {
            get {
                return ResourceManager.GetString("ColorPickerDialog_Title", resourceCulture);
            }
        }
        
        public static string ColorPickerDialog_TitleWith {
            get {
                return ResourceManager.GetString("ColorPickerDialog_TitleWith", resourceCulture);
            }
        }
        
        public static string CropTools_CropHint {
            get {
                return ResourceManager.GetString("CropTools_CropHint", resourceCulture);
            }
        }
        
        public static string CropTools_CropInfo {
            get {
                return ResourceManager.GetString("CropTools_CropInfo", resourceCulture);
            }
        }
        
        public static string CropTools_CropTool {
            get {
                return ResourceManager.GetString("CropTools_CropTool", resourceCulture);
            }
        }
        
        public static string CropTools_DeleteCroppedPixels {
            get {
                return ResourceManager.GetString("CropTools_DeleteCroppedPixels", resourceCulture);
            }
        }
        
        public static string CropTools_HColon {
            get {
                return ResourceManager.GetString("CropTools_HColon", resourceCulture);
            }
        }
        
        public static string CropTools_OriginalRatio {
            get {
                return ResourceManager.GetString("CropTools_OriginalRatio", resourceCulture);
            }
        }
        
        public static string CropTools_PerspectiveCrop {
            get {
                return ResourceManager.GetString("CropTools_PerspectiveCrop", resourceCulture);
            }
        }
        
        public static string CropTools_PerspectiveCropHint {
            get {
                return ResourceManager.GetString("CropTools_PerspectiveCropHint", resourceCulture);
            }
        }
        
        public static string CropTools_PerspectiveCropTool {
            get {
                return ResourceManager.GetString("CropTools_PerspectiveCropTool", resourceCulture);
            }
        }
        
        public static string CropTools_Ratio {
            get {
                return ResourceManager.GetString("CropTools_Ratio", resourceCulture);
            }
        }
        
        public static string CropTools_RatioColon {
            get {
                return ResourceManager.GetString("CropTools_RatioColon", resourceCulture);
            }
        }
        
        public static string CropTools_RatioSquare {
            get {
                return ResourceManager.GetString("CropTools_RatioSquare", resourceCulture);
            }
        }
        
        public static string CropTools_RuleOfThirds {
            get {
                return ResourceManager.GetString("CropTools_RuleOfThirds", resourceCulture);
            }
        }
        
        public static string CropTools_ShowGrid {
            get {
                return ResourceManager.GetString("CropTools_ShowGrid", resourceCulture);
            }
        }
        
        public static string CropTools_SwapTip {
            get {
                return ResourceManager.GetString("CropTools_SwapTip", resourceCulture);
            }
        }
        
        public static string CropTools_WColon {
            get {
                return ResourceManager.GetString("CropTools_WColon", resourceCulture);
            }
        }
        
        public static string DialogBuilder_Cancel {
            get {
                return ResourceManager.GetString("DialogBuilder_Cancel", resourceCulture);
            }
        }
        
        public static string DialogBuilder_No {
            get {
                return ResourceManager.GetString("DialogBuilder_No", resourceCulture);
            }
        }
        
        public static string DialogBuilder_OK {
            get {
                return ResourceManager.GetString("DialogBuilder_OK", resourceCulture);
            }
        }
        
        public static string DialogBuilder_Yes {
            get {
                return ResourceManager.GetString("DialogBuilder_Yes", resourceCulture);
            }
        }
        
        public static string DocumentItems_CountGroup1 {
            get {
                return ResourceManager.GetString("DocumentItems_CountGroup1", resourceCulture);
            }
        }
        
        public static string EditorCommands_90Clockwise {
            get {
                return ResourceManager.GetString("EditorCommands_90Clockwise", resourceCulture);
            }
        }
        
        public static string EditorCommands_90CounterClockwise {
            get {
                return ResourceManager.GetString("EditorCommands_90CounterClockwise", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionApplyAdjustment {
            get {
                return ResourceManager.GetString("EditorCommands_ActionApplyAdjustment", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionChangeCanvasSize {
            get {
                return ResourceManager.GetString("EditorCommands_ActionChangeCanvasSize", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionClear {
            get {
                return ResourceManager.GetString("EditorCommands_ActionClear", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionCropImage {
            get {
                return ResourceManager.GetString("EditorCommands_ActionCropImage", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionEqualize {
            get {
                return ResourceManager.GetString("EditorCommands_ActionEqualize", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionFill {
            get {
                return ResourceManager.GetString("EditorCommands_ActionFill", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionFillPath {
            get {
                return ResourceManager.GetString("EditorCommands_ActionFillPath", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionFlipCanvas {
            get {
                return ResourceManager.GetString("EditorCommands_ActionFlipCanvas", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionResizeImage {
            get {
                return ResourceManager.GetString("EditorCommands_ActionResizeImage", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionRevealAll {
            get {
                return ResourceManager.GetString("EditorCommands_ActionRevealAll", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionRotateCanvas {
            get {
                return ResourceManager.GetString("EditorCommands_ActionRotateCanvas", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionRunFilter {
            get {
                return ResourceManager.GetString("EditorCommands_ActionRunFilter", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionStroke {
            get {
                return ResourceManager.GetString("EditorCommands_ActionStroke", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionStrokePath {
            get {
                return ResourceManager.GetString("EditorCommands_ActionStrokePath", resourceCulture);
            }
        }
        
        public static string EditorCommands_ActionTrimImage {
            get {
                return ResourceManager.GetString("EditorCommands_ActionTrimImage", resourceCulture);
            }
        }
        
        public static string EditorCommands_AddLayerMask {
            get {
                return ResourceManager.GetString("EditorCommands_AddLayerMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_AddVectorMask {
            get {
                return ResourceManager.GetString("EditorCommands_AddVectorMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_Adjustments {
            get {
                return ResourceManager.GetString("EditorCommands_Adjustments", resourceCulture);
            }
        }
        
        public static string EditorCommands_Again {
            get {
                return ResourceManager.GetString("EditorCommands_Again", resourceCulture);
            }
        }
        
        public static string EditorCommands_Align {
            get {
                return ResourceManager.GetString("EditorCommands_Align", resourceCulture);
            }
        }
        
        public static string EditorCommands_All {
            get {
                return ResourceManager.GetString("EditorCommands_All", resourceCulture);
            }
        }
        
        public static string EditorCommands_AllLayers {
            get {
                return ResourceManager.GetString("EditorCommands_AllLayers", resourceCulture);
            }
        }
        
        public static string EditorCommands_AlphaNumber {
            get {
                return ResourceManager.GetString("EditorCommands_AlphaNumber", resourceCulture);
            }
        }
        
        public static string EditorCommands_AngleDegreesColon {
            get {
                return ResourceManager.GetString("EditorCommands_AngleDegreesColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_AntiAlias {
            get {
                return ResourceManager.GetString("EditorCommands_AntiAlias", resourceCulture);
            }
        }
        
        public static string EditorCommands_Apply {
            get {
                return ResourceManager.GetString("EditorCommands_Apply", resourceCulture);
            }
        }
        
        public static string EditorCommands_ApplyLayerMask {
            get {
                return ResourceManager.GetString("EditorCommands_ApplyLayerMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_ArbitraryEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_ArbitraryEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_Arrange {
            get {
                return ResourceManager.GetString("EditorCommands_Arrange", resourceCulture);
            }
        }
        
        public static string EditorCommands_ArrangeLayer {
            get {
                return ResourceManager.GetString("EditorCommands_ArrangeLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_AutoColor {
            get {
                return ResourceManager.GetString("EditorCommands_AutoColor", resourceCulture);
            }
        }
        
        public static string EditorCommands_AutoContrast {
            get {
                return ResourceManager.GetString("EditorCommands_AutoContrast", resourceCulture);
            }
        }
        
        public static string EditorCommands_AutoTone {
            get {
                return ResourceManager.GetString("EditorCommands_AutoTone", resourceCulture);
            }
        }
        
        public static string EditorCommands_BackgroundCannotHaveMask {
            get {
                return ResourceManager.GetString("EditorCommands_BackgroundCannotHaveMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_BackgroundCannotHaveStyles {
            get {
                return ResourceManager.GetString("EditorCommands_BackgroundCannotHaveStyles", resourceCulture);
            }
        }
        
        public static string EditorCommands_BackgroundFromLayer {
            get {
                return ResourceManager.GetString("EditorCommands_BackgroundFromLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_BasedOnColon {
            get {
                return ResourceManager.GetString("EditorCommands_BasedOnColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_Blue {
            get {
                return ResourceManager.GetString("EditorCommands_Blue", resourceCulture);
            }
        }
        
        public static string EditorCommands_Blues {
            get {
                return ResourceManager.GetString("EditorCommands_Blues", resourceCulture);
            }
        }
        
        public static string EditorCommands_Border {
            get {
                return ResourceManager.GetString("EditorCommands_Border", resourceCulture);
            }
        }
        
        public static string EditorCommands_BorderEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_BorderEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_BottomEdges {
            get {
                return ResourceManager.GetString("EditorCommands_BottomEdges", resourceCulture);
            }
        }
        
        public static string EditorCommands_BottomRightPixelColor {
            get {
                return ResourceManager.GetString("EditorCommands_BottomRightPixelColor", resourceCulture);
            }
        }
        
        public static string EditorCommands_BringForward {
            get {
                return ResourceManager.GetString("EditorCommands_BringForward", resourceCulture);
            }
        }
        
        public static string EditorCommands_BringToFront {
            get {
                return ResourceManager.GetString("EditorCommands_BringToFront", resourceCulture);
            }
        }
        
        public static string EditorCommands_Brushes {
            get {
                return ResourceManager.GetString("EditorCommands_Brushes", resourceCulture);
            }
        }
        
        public static string EditorCommands_BrushName {
            get {
                return ResourceManager.GetString("EditorCommands_BrushName", resourceCulture);
            }
        }
        
        public static string EditorCommands_CannotActionLayerLocked {
            get {
                return ResourceManager.GetString("EditorCommands_CannotActionLayerLocked", resourceCulture);
            }
        }
        
        public static string EditorCommands_CannotActionNoActiveLayer {
            get {
                return ResourceManager.GetString("EditorCommands_CannotActionNoActiveLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_CannotActionNotPixelLayer {
            get {
                return ResourceManager.GetString("EditorCommands_CannotActionNotPixelLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_CannotConvertEmptyToSmartObject {
            get {
                return ResourceManager.GetString("EditorCommands_CannotConvertEmptyToSmartObject", resourceCulture);
            }
        }
        
        public static string EditorCommands_CannotCutLockedLayer {
            get {
                return ResourceManager.GetString("EditorCommands_CannotCutLockedLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_CannotFade {
            get {
                return ResourceManager.GetString("EditorCommands_CannotFade", resourceCulture);
            }
        }
        
        public static string EditorCommands_CannotMergeDownNoLayerBelow {
            get {
                return ResourceManager.GetString("EditorCommands_CannotMergeDownNoLayerBelow", resourceCulture);
            }
        }
        
        public static string EditorCommands_CannotMergeDownNotPixelLayer {
            get {
                return ResourceManager.GetString("EditorCommands_CannotMergeDownNotPixelLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_CanvasSize {
            get {
                return ResourceManager.GetString("EditorCommands_CanvasSize", resourceCulture);
            }
        }
        
        public static string EditorCommands_CanvasSizeEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_CanvasSizeEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_Center {
            get {
                return ResourceManager.GetString("EditorCommands_Center", resourceCulture);
            }
        }
        
        public static string EditorCommands_ChangeTextAntiAliasing {
            get {
                return ResourceManager.GetString("EditorCommands_ChangeTextAntiAliasing", resourceCulture);
            }
        }
        
        public static string EditorCommands_ChangeTextOrientation {
            get {
                return ResourceManager.GetString("EditorCommands_ChangeTextOrientation", resourceCulture);
            }
        }
        
        public static string EditorCommands_Channel {
            get {
                return ResourceManager.GetString("EditorCommands_Channel", resourceCulture);
            }
        }
        
        public static string EditorCommands_Channels {
            get {
                return ResourceManager.GetString("EditorCommands_Channels", resourceCulture);
            }
        }
        
        public static string EditorCommands_Clear {
            get {
                return ResourceManager.GetString("EditorCommands_Clear", resourceCulture);
            }
        }
        
        public static string EditorCommands_ClearGuides {
            get {
                return ResourceManager.GetString("EditorCommands_ClearGuides", resourceCulture);
            }
        }
        
        public static string EditorCommands_ClearLayerStyle {
            get {
                return ResourceManager.GetString("EditorCommands_ClearLayerStyle", resourceCulture);
            }
        }
        
        public static string EditorCommands_ClearRecentFileList {
            get {
                return ResourceManager.GetString("EditorCommands_ClearRecentFileList", resourceCulture);
            }
        }
        
        public static string EditorCommands_Clipboard {
            get {
                return ResourceManager.GetString("EditorCommands_Clipboard", resourceCulture);
            }
        }
        
        public static string EditorCommands_ClipboardHasNoImage {
            get {
                return ResourceManager.GetString("EditorCommands_ClipboardHasNoImage", resourceCulture);
            }
        }
        
        public static string EditorCommands_Clockwise {
            get {
                return ResourceManager.GetString("EditorCommands_Clockwise", resourceCulture);
            }
        }
        
        public static string EditorCommands_Close {
            get {
                return ResourceManager.GetString("EditorCommands_Close", resourceCulture);
            }
        }
        
        public static string EditorCommands_CloseAll {
            get {
                return ResourceManager.GetString("EditorCommands_CloseAll", resourceCulture);
            }
        }
        
        public static string EditorCommands_Color {
            get {
                return ResourceManager.GetString("EditorCommands_Color", resourceCulture);
            }
        }
        
        public static string EditorCommands_ColorColon {
            get {
                return ResourceManager.GetString("EditorCommands_ColorColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_ColorFill {
            get {
                return ResourceManager.GetString("EditorCommands_ColorFill", resourceCulture);
            }
        }
        
        public static string EditorCommands_ColorRange {
            get {
                return ResourceManager.GetString("EditorCommands_ColorRange", resourceCulture);
            }
        }
        
        public static string EditorCommands_ColorRangeEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_ColorRangeEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_ColorRangeTip {
            get {
                return ResourceManager.GetString("EditorCommands_ColorRangeTip", resourceCulture);
            }
        }
        
        public static string EditorCommands_ColumnsColon {
            get {
                return ResourceManager.GetString("EditorCommands_ColumnsColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_ContentAwareFill {
            get {
                return ResourceManager.GetString("EditorCommands_ContentAwareFill", resourceCulture);
            }
        }
        
        public static string EditorCommands_ContentAwareFillEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_ContentAwareFillEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_Contract {
            get {
                return ResourceManager.GetString("EditorCommands_Contract", resourceCulture);
            }
        }
        
        public static string EditorCommands_ContractByPxColon {
            get {
                return ResourceManager.GetString("EditorCommands_ContractByPxColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_ContractEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_ContractEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_ContrastColon {
            get {
                return ResourceManager.GetString("EditorCommands_ContrastColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_ConvertForSmartFilters {
            get {
                return ResourceManager.GetString("EditorCommands_ConvertForSmartFilters", resourceCulture);
            }
        }
        
        public static string EditorCommands_ConvertToShape {
            get {
                return ResourceManager.GetString("EditorCommands_ConvertToShape", resourceCulture);
            }
        }
        
        public static string EditorCommands_ConvertToSmartObject {
            get {
                return ResourceManager.GetString("EditorCommands_ConvertToSmartObject", resourceCulture);
            }
        }
        
        public static string EditorCommands_Copy {
            get {
                return ResourceManager.GetString("EditorCommands_Copy", resourceCulture);
            }
        }
        
        public static string EditorCommands_CopyLayerStyle {
            get {
                return ResourceManager.GetString("EditorCommands_CopyLayerStyle", resourceCulture);
            }
        }
        
        public static string EditorCommands_CopyMerged {
            get {
                return ResourceManager.GetString("EditorCommands_CopyMerged", resourceCulture);
            }
        }
        
        public static string EditorCommands_CouldNotActionReason {
            get {
                return ResourceManager.GetString("EditorCommands_CouldNotActionReason", resourceCulture);
            }
        }
        
        public static string EditorCommands_CouldNotCreateDocument {
            get {
                return ResourceManager.GetString("EditorCommands_CouldNotCreateDocument", resourceCulture);
            }
        }
        
        public static string EditorCommands_CouldNotExport {
            get {
                return ResourceManager.GetString("EditorCommands_CouldNotExport", resourceCulture);
            }
        }
        
        public static string EditorCommands_CouldNotExportLayers {
            get {
                return ResourceManager.GetString("EditorCommands_CouldNotExportLayers", resourceCulture);
            }
        }
        
        public static string EditorCommands_CouldNotPlaceUnsupported {
            get {
                return ResourceManager.GetString("EditorCommands_CouldNotPlaceUnsupported", resourceCulture);
            }
        }
        
        public static string EditorCommands_CouldNotRevert {
            get {
                return ResourceManager.GetString("EditorCommands_CouldNotRevert", resourceCulture);
            }
        }
        
        public static string EditorCommands_CouldNotSave {
            get {
                return ResourceManager.GetString("EditorCommands_CouldNotSave", resourceCulture);
            }
        }
        
        public static string EditorCommands_CouldNotSaveFile {
            get {
                return ResourceManager.GetString("EditorCommands_CouldNotSaveFile", resourceCulture);
            }
        }
        
        public static string EditorCommands_CouldNotSaveSlices {
            get {
                return ResourceManager.GetString("EditorCommands_CouldNotSaveSlices", resourceCulture);
            }
        }
        
        public static string EditorCommands_Count {
            get {
                return ResourceManager.GetString("EditorCommands_Count", resourceCulture);
            }
        }
        
        public static string EditorCommands_CounterClockwise {
            get {
                return ResourceManager.GetString("EditorCommands_CounterClockwise", resourceCulture);
            }
        }
        
        public static string EditorCommands_CreateClippingMask {
            get {
                return ResourceManager.GetString("EditorCommands_CreateClippingMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_CreateWorkPath {
            get {
                return ResourceManager.GetString("EditorCommands_CreateWorkPath", resourceCulture);
            }
        }
        
        public static string EditorCommands_Crop {
            get {
                return ResourceManager.GetString("EditorCommands_Crop", resourceCulture);
            }
        }
        
        public static string EditorCommands_Cut {
            get {
                return ResourceManager.GetString("EditorCommands_Cut", resourceCulture);
            }
        }
        
        public static string EditorCommands_CycleScreenMode {
            get {
                return ResourceManager.GetString("EditorCommands_CycleScreenMode", resourceCulture);
            }
        }
        
        public static string EditorCommands_DecreaseFontSize {
            get {
                return ResourceManager.GetString("EditorCommands_DecreaseFontSize", resourceCulture);
            }
        }
        
        public static string EditorCommands_DefaultColors {
            get {
                return ResourceManager.GetString("EditorCommands_DefaultColors", resourceCulture);
            }
        }
        
        public static string EditorCommands_DefineBrushPresetEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_DefineBrushPresetEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_DefineCustomShapeEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_DefineCustomShapeEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_DefinePatternEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_DefinePatternEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_Delete {
            get {
                return ResourceManager.GetString("EditorCommands_Delete", resourceCulture);
            }
        }
        
        public static string EditorCommands_DeleteChannel {
            get {
                return ResourceManager.GetString("EditorCommands_DeleteChannel", resourceCulture);
            }
        }
        
        public static string EditorCommands_DeleteLayer {
            get {
                return ResourceManager.GetString("EditorCommands_DeleteLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_DeleteLayerMask {
            get {
                return ResourceManager.GetString("EditorCommands_DeleteLayerMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_DeleteLayers {
            get {
                return ResourceManager.GetString("EditorCommands_DeleteLayers", resourceCulture);
            }
        }
        
        public static string EditorCommands_DeletePath {
            get {
                return ResourceManager.GetString("EditorCommands_DeletePath", resourceCulture);
            }
        }
        
        public static string EditorCommands_Deselect {
            get {
                return ResourceManager.GetString("EditorCommands_Deselect", resourceCulture);
            }
        }
        
        public static string EditorCommands_DirectionColon {
            get {
                return ResourceManager.GetString("EditorCommands_DirectionColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_Disable {
            get {
                return ResourceManager.GetString("EditorCommands_Disable", resourceCulture);
            }
        }
        
        public static string EditorCommands_DisableLayerMask {
            get {
                return ResourceManager.GetString("EditorCommands_DisableLayerMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_Distort {
            get {
                return ResourceManager.GetString("EditorCommands_Distort", resourceCulture);
            }
        }
        
        public static string EditorCommands_DocumentBounds {
            get {
                return ResourceManager.GetString("EditorCommands_DocumentBounds", resourceCulture);
            }
        }
        
        public static string EditorCommands_DuplicateEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_DuplicateEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_DuplicateImage {
            get {
                return ResourceManager.GetString("EditorCommands_DuplicateImage", resourceCulture);
            }
        }
        
        public static string EditorCommands_DuplicateLayer {
            get {
                return ResourceManager.GetString("EditorCommands_DuplicateLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_EditInQuickMaskMode {
            get {
                return ResourceManager.GetString("EditorCommands_EditInQuickMaskMode", resourceCulture);
            }
        }
        
        public static string EditorCommands_EditMask {
            get {
                return ResourceManager.GetString("EditorCommands_EditMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_EffectNotAvailable {
            get {
                return ResourceManager.GetString("EditorCommands_EffectNotAvailable", resourceCulture);
            }
        }
    }
}
