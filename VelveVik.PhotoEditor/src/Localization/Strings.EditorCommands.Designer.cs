namespace VelveVik.PhotoEditor.Localization {
    public partial class Strings {
        
        public static string EditorCommands_EffectsLibrary {
            get {
                return ResourceManager.GetString("EditorCommands_EffectsLibrary", resourceCulture);
            }
        }
        
        public static string EditorCommands_EnableLayerMask {
            get {
                return ResourceManager.GetString("EditorCommands_EnableLayerMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_EnterQuickMask {
            get {
                return ResourceManager.GetString("EditorCommands_EnterQuickMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_Equalize {
            get {
                return ResourceManager.GetString("EditorCommands_Equalize", resourceCulture);
            }
        }
        
        public static string EditorCommands_Exit {
            get {
                return ResourceManager.GetString("EditorCommands_Exit", resourceCulture);
            }
        }
        
        public static string EditorCommands_ExitQuickMask {
            get {
                return ResourceManager.GetString("EditorCommands_ExitQuickMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_Expand {
            get {
                return ResourceManager.GetString("EditorCommands_Expand", resourceCulture);
            }
        }
        
        public static string EditorCommands_ExpandByPxColon {
            get {
                return ResourceManager.GetString("EditorCommands_ExpandByPxColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_ExpandEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_ExpandEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_Export {
            get {
                return ResourceManager.GetString("EditorCommands_Export", resourceCulture);
            }
        }
        
        public static string EditorCommands_ExportAs {
            get {
                return ResourceManager.GetString("EditorCommands_ExportAs", resourceCulture);
            }
        }
        
        public static string EditorCommands_ExportAsEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_ExportAsEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_ExportedLayersTo {
            get {
                return ResourceManager.GetString("EditorCommands_ExportedLayersTo", resourceCulture);
            }
        }
        
        public static string EditorCommands_ExportedPath {
            get {
                return ResourceManager.GetString("EditorCommands_ExportedPath", resourceCulture);
            }
        }
        
        public static string EditorCommands_Extras {
            get {
                return ResourceManager.GetString("EditorCommands_Extras", resourceCulture);
            }
        }
        
        public static string EditorCommands_Fade {
            get {
                return ResourceManager.GetString("EditorCommands_Fade", resourceCulture);
            }
        }
        
        public static string EditorCommands_FadeEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_FadeEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_FadeName {
            get {
                return ResourceManager.GetString("EditorCommands_FadeName", resourceCulture);
            }
        }
        
        public static string EditorCommands_Feather {
            get {
                return ResourceManager.GetString("EditorCommands_Feather", resourceCulture);
            }
        }
        
        public static string EditorCommands_FeatherColon {
            get {
                return ResourceManager.GetString("EditorCommands_FeatherColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_FeatherEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_FeatherEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_FeatherRadiusPxColon {
            get {
                return ResourceManager.GetString("EditorCommands_FeatherRadiusPxColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_Fill {
            get {
                return ResourceManager.GetString("EditorCommands_Fill", resourceCulture);
            }
        }
        
        public static string EditorCommands_FillEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_FillEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_FillPath {
            get {
                return ResourceManager.GetString("EditorCommands_FillPath", resourceCulture);
            }
        }
        
        public static string EditorCommands_FillScreen {
            get {
                return ResourceManager.GetString("EditorCommands_FillScreen", resourceCulture);
            }
        }
        
        public static string EditorCommands_FillWithBackground {
            get {
                return ResourceManager.GetString("EditorCommands_FillWithBackground", resourceCulture);
            }
        }
        
        public static string EditorCommands_FillWithForeground {
            get {
                return ResourceManager.GetString("EditorCommands_FillWithForeground", resourceCulture);
            }
        }
        
        public static string EditorCommands_FitOnScreen {
            get {
                return ResourceManager.GetString("EditorCommands_FitOnScreen", resourceCulture);
            }
        }
        
        public static string EditorCommands_Flatten {
            get {
                return ResourceManager.GetString("EditorCommands_Flatten", resourceCulture);
            }
        }
        
        public static string EditorCommands_FlattenImage {
            get {
                return ResourceManager.GetString("EditorCommands_FlattenImage", resourceCulture);
            }
        }
        
        public static string EditorCommands_FlipCanvasHorizontal {
            get {
                return ResourceManager.GetString("EditorCommands_FlipCanvasHorizontal", resourceCulture);
            }
        }
        
        public static string EditorCommands_FlipCanvasVertical {
            get {
                return ResourceManager.GetString("EditorCommands_FlipCanvasVertical", resourceCulture);
            }
        }
        
        public static string EditorCommands_FlipHorizontal {
            get {
                return ResourceManager.GetString("EditorCommands_FlipHorizontal", resourceCulture);
            }
        }
        
        public static string EditorCommands_FlipVertical {
            get {
                return ResourceManager.GetString("EditorCommands_FlipVertical", resourceCulture);
            }
        }
        
        public static string EditorCommands_FormatDoesNotSupportLayers {
            get {
                return ResourceManager.GetString("EditorCommands_FormatDoesNotSupportLayers", resourceCulture);
            }
        }
        
        public static string EditorCommands_FreeTransform {
            get {
                return ResourceManager.GetString("EditorCommands_FreeTransform", resourceCulture);
            }
        }
        
        public static string EditorCommands_FromTransparency {
            get {
                return ResourceManager.GetString("EditorCommands_FromTransparency", resourceCulture);
            }
        }
        
        public static string EditorCommands_FuzzinessColon {
            get {
                return ResourceManager.GetString("EditorCommands_FuzzinessColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_GradientEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_GradientEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_GradientFill {
            get {
                return ResourceManager.GetString("EditorCommands_GradientFill", resourceCulture);
            }
        }
        
        public static string EditorCommands_Grayscale {
            get {
                return ResourceManager.GetString("EditorCommands_Grayscale", resourceCulture);
            }
        }
        
        public static string EditorCommands_Green {
            get {
                return ResourceManager.GetString("EditorCommands_Green", resourceCulture);
            }
        }
        
        public static string EditorCommands_Greens {
            get {
                return ResourceManager.GetString("EditorCommands_Greens", resourceCulture);
            }
        }
        
        public static string EditorCommands_Grid {
            get {
                return ResourceManager.GetString("EditorCommands_Grid", resourceCulture);
            }
        }
        
        public static string EditorCommands_GroupLayers {
            get {
                return ResourceManager.GetString("EditorCommands_GroupLayers", resourceCulture);
            }
        }
        
        public static string EditorCommands_GroupNumber {
            get {
                return ResourceManager.GetString("EditorCommands_GroupNumber", resourceCulture);
            }
        }
        
        public static string EditorCommands_Grow {
            get {
                return ResourceManager.GetString("EditorCommands_Grow", resourceCulture);
            }
        }
        
        public static string EditorCommands_Guides {
            get {
                return ResourceManager.GetString("EditorCommands_Guides", resourceCulture);
            }
        }
        
        public static string EditorCommands_GutterPxColon {
            get {
                return ResourceManager.GetString("EditorCommands_GutterPxColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_HeightPercentColon {
            get {
                return ResourceManager.GetString("EditorCommands_HeightPercentColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_HideAll {
            get {
                return ResourceManager.GetString("EditorCommands_HideAll", resourceCulture);
            }
        }
        
        public static string EditorCommands_HideLayers {
            get {
                return ResourceManager.GetString("EditorCommands_HideLayers", resourceCulture);
            }
        }
        
        public static string EditorCommands_HideSelection {
            get {
                return ResourceManager.GetString("EditorCommands_HideSelection", resourceCulture);
            }
        }
        
        public static string EditorCommands_Highlights {
            get {
                return ResourceManager.GetString("EditorCommands_Highlights", resourceCulture);
            }
        }
        
        public static string EditorCommands_History {
            get {
                return ResourceManager.GetString("EditorCommands_History", resourceCulture);
            }
        }
        
        public static string EditorCommands_Horizontal {
            get {
                return ResourceManager.GetString("EditorCommands_Horizontal", resourceCulture);
            }
        }
        
        public static string EditorCommands_HorizontalCenters {
            get {
                return ResourceManager.GetString("EditorCommands_HorizontalCenters", resourceCulture);
            }
        }
        
        public static string EditorCommands_ImageOptions {
            get {
                return ResourceManager.GetString("EditorCommands_ImageOptions", resourceCulture);
            }
        }
        
        public static string EditorCommands_ImageRotation {
            get {
                return ResourceManager.GetString("EditorCommands_ImageRotation", resourceCulture);
            }
        }
        
        public static string EditorCommands_ImageSize {
            get {
                return ResourceManager.GetString("EditorCommands_ImageSize", resourceCulture);
            }
        }
        
        public static string EditorCommands_ImageSizeEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_ImageSizeEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_IncreaseFontSize {
            get {
                return ResourceManager.GetString("EditorCommands_IncreaseFontSize", resourceCulture);
            }
        }
        
        public static string EditorCommands_Info {
            get {
                return ResourceManager.GetString("EditorCommands_Info", resourceCulture);
            }
        }
        
        public static string EditorCommands_Inside {
            get {
                return ResourceManager.GetString("EditorCommands_Inside", resourceCulture);
            }
        }
        
        public static string EditorCommands_Inverse {
            get {
                return ResourceManager.GetString("EditorCommands_Inverse", resourceCulture);
            }
        }
        
        public static string EditorCommands_KeyboardShortcutsEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_KeyboardShortcutsEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_LastFilter {
            get {
                return ResourceManager.GetString("EditorCommands_LastFilter", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayerFromBackground {
            get {
                return ResourceManager.GetString("EditorCommands_LayerFromBackground", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayerMask {
            get {
                return ResourceManager.GetString("EditorCommands_LayerMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayerNumber {
            get {
                return ResourceManager.GetString("EditorCommands_LayerNumber", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayerProperties {
            get {
                return ResourceManager.GetString("EditorCommands_LayerProperties", resourceCulture);
            }
        }
        
        public static string EditorCommands_Layers {
            get {
                return ResourceManager.GetString("EditorCommands_Layers", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayersToFiles {
            get {
                return ResourceManager.GetString("EditorCommands_LayersToFiles", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayersToFilesEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_LayersToFilesEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayerStyle {
            get {
                return ResourceManager.GetString("EditorCommands_LayerStyle", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayerStyleEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_LayerStyleEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayerViaCopy {
            get {
                return ResourceManager.GetString("EditorCommands_LayerViaCopy", resourceCulture);
            }
        }
        
        public static string EditorCommands_LayerViaCut {
            get {
                return ResourceManager.GetString("EditorCommands_LayerViaCut", resourceCulture);
            }
        }
        
        public static string EditorCommands_LeftEdges {
            get {
                return ResourceManager.GetString("EditorCommands_LeftEdges", resourceCulture);
            }
        }
        
        public static string EditorCommands_LinkLayers {
            get {
                return ResourceManager.GetString("EditorCommands_LinkLayers", resourceCulture);
            }
        }
        
        public static string EditorCommands_LinkUnlinkLayers {
            get {
                return ResourceManager.GetString("EditorCommands_LinkUnlinkLayers", resourceCulture);
            }
        }
        
        public static string EditorCommands_LoadSelection {
            get {
                return ResourceManager.GetString("EditorCommands_LoadSelection", resourceCulture);
            }
        }
        
        public static string EditorCommands_LoadSelectionEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_LoadSelectionEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_LocationColon {
            get {
                return ResourceManager.GetString("EditorCommands_LocationColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_LockAll {
            get {
                return ResourceManager.GetString("EditorCommands_LockAll", resourceCulture);
            }
        }
        
        public static string EditorCommands_LockGuides {
            get {
                return ResourceManager.GetString("EditorCommands_LockGuides", resourceCulture);
            }
        }
        
        public static string EditorCommands_LockLayer {
            get {
                return ResourceManager.GetString("EditorCommands_LockLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_MakeSelection {
            get {
                return ResourceManager.GetString("EditorCommands_MakeSelection", resourceCulture);
            }
        }
        
        public static string EditorCommands_MakeSelectionFirst {
            get {
                return ResourceManager.GetString("EditorCommands_MakeSelectionFirst", resourceCulture);
            }
        }
        
        public static string EditorCommands_MakeWorkPath {
            get {
                return ResourceManager.GetString("EditorCommands_MakeWorkPath", resourceCulture);
            }
        }
        
        public static string EditorCommands_MarginPxColon {
            get {
                return ResourceManager.GetString("EditorCommands_MarginPxColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_MenuEdit {
            get {
                return ResourceManager.GetString("EditorCommands_MenuEdit", resourceCulture);
            }
        }
        
        public static string EditorCommands_MenuFile {
            get {
                return ResourceManager.GetString("EditorCommands_MenuFile", resourceCulture);
            }
        }
        
        public static string EditorCommands_MenuFilter {
            get {
                return ResourceManager.GetString("EditorCommands_MenuFilter", resourceCulture);
            }
        }
        
        public static string EditorCommands_MenuImage {
            get {
                return ResourceManager.GetString("EditorCommands_MenuImage", resourceCulture);
            }
        }
        
        public static string EditorCommands_MenuLayer {
            get {
                return ResourceManager.GetString("EditorCommands_MenuLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_MenuSelect {
            get {
                return ResourceManager.GetString("EditorCommands_MenuSelect", resourceCulture);
            }
        }
        
        public static string EditorCommands_MenuType {
            get {
                return ResourceManager.GetString("EditorCommands_MenuType", resourceCulture);
            }
        }
        
        public static string EditorCommands_MenuView {
            get {
                return ResourceManager.GetString("EditorCommands_MenuView", resourceCulture);
            }
        }
        
        public static string EditorCommands_MenuWindow {
            get {
                return ResourceManager.GetString("EditorCommands_MenuWindow", resourceCulture);
            }
        }
        
        public static string EditorCommands_Merged {
            get {
                return ResourceManager.GetString("EditorCommands_Merged", resourceCulture);
            }
        }
        
        public static string EditorCommands_MergeDown {
            get {
                return ResourceManager.GetString("EditorCommands_MergeDown", resourceCulture);
            }
        }
        
        public static string EditorCommands_MergeGroup {
            get {
                return ResourceManager.GetString("EditorCommands_MergeGroup", resourceCulture);
            }
        }
        
        public static string EditorCommands_MergeVisible {
            get {
                return ResourceManager.GetString("EditorCommands_MergeVisible", resourceCulture);
            }
        }
        
        public static string EditorCommands_Midtones {
            get {
                return ResourceManager.GetString("EditorCommands_Midtones", resourceCulture);
            }
        }
        
        public static string EditorCommands_Mode {
            get {
                return ResourceManager.GetString("EditorCommands_Mode", resourceCulture);
            }
        }
        
        public static string EditorCommands_ModeColon {
            get {
                return ResourceManager.GetString("EditorCommands_ModeColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_Modify {
            get {
                return ResourceManager.GetString("EditorCommands_Modify", resourceCulture);
            }
        }
        
        public static string EditorCommands_ModifySelectionTitle {
            get {
                return ResourceManager.GetString("EditorCommands_ModifySelectionTitle", resourceCulture);
            }
        }
        
        public static string EditorCommands_MoveLayer {
            get {
                return ResourceManager.GetString("EditorCommands_MoveLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_NameColon {
            get {
                return ResourceManager.GetString("EditorCommands_NameColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_Navigator {
            get {
                return ResourceManager.GetString("EditorCommands_Navigator", resourceCulture);
            }
        }
        
        public static string EditorCommands_New {
            get {
                return ResourceManager.GetString("EditorCommands_New", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewAdjustmentLayer {
            get {
                return ResourceManager.GetString("EditorCommands_NewAdjustmentLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewAdjustmentLayerHistory {
            get {
                return ResourceManager.GetString("EditorCommands_NewAdjustmentLayerHistory", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewChannel {
            get {
                return ResourceManager.GetString("EditorCommands_NewChannel", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_NewEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewFillLayer {
            get {
                return ResourceManager.GetString("EditorCommands_NewFillLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewFromClipboard {
            get {
                return ResourceManager.GetString("EditorCommands_NewFromClipboard", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewFromScreenshotFullScreen {
            get {
                return ResourceManager.GetString("EditorCommands_NewFromScreenshotFullScreen", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewFromScreenshotRegionEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_NewFromScreenshotRegionEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewGroup {
            get {
                return ResourceManager.GetString("EditorCommands_NewGroup", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewGuide {
            get {
                return ResourceManager.GetString("EditorCommands_NewGuide", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewGuideEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_NewGuideEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewGuideLayout {
            get {
                return ResourceManager.GetString("EditorCommands_NewGuideLayout", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewGuideLayoutEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_NewGuideLayoutEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewGuidesFromShape {
            get {
                return ResourceManager.GetString("EditorCommands_NewGuidesFromShape", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewLayer {
            get {
                return ResourceManager.GetString("EditorCommands_NewLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewLayerEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_NewLayerEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewPath {
            get {
                return ResourceManager.GetString("EditorCommands_NewPath", resourceCulture);
            }
        }
        
        public static string EditorCommands_NewShapeLayer {
            get {
                return ResourceManager.GetString("EditorCommands_NewShapeLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_NextDocument {
            get {
                return ResourceManager.GetString("EditorCommands_NextDocument", resourceCulture);
            }
        }
        
        public static string EditorCommands_NoPathForSelection {
            get {
                return ResourceManager.GetString("EditorCommands_NoPathForSelection", resourceCulture);
            }
        }
        
        public static string EditorCommands_NoSavedSelections {
            get {
                return ResourceManager.GetString("EditorCommands_NoSavedSelections", resourceCulture);
            }
        }
        
        public static string EditorCommands_Notes {
            get {
                return ResourceManager.GetString("EditorCommands_Notes", resourceCulture);
            }
        }
        
        public static string EditorCommands_OffsetXColon {
            get {
                return ResourceManager.GetString("EditorCommands_OffsetXColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_OffsetYColon {
            get {
                return ResourceManager.GetString("EditorCommands_OffsetYColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_OpacityColon {
            get {
                return ResourceManager.GetString("EditorCommands_OpacityColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_Open {
            get {
                return ResourceManager.GetString("EditorCommands_Open", resourceCulture);
            }
        }
        
        public static string EditorCommands_OpenEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_OpenEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_OpenRecent {
            get {
                return ResourceManager.GetString("EditorCommands_OpenRecent", resourceCulture);
            }
        }
        
        public static string EditorCommands_Options {
            get {
                return ResourceManager.GetString("EditorCommands_Options", resourceCulture);
            }
        }
        
        public static string EditorCommands_Orientation {
            get {
                return ResourceManager.GetString("EditorCommands_Orientation", resourceCulture);
            }
        }
        
        public static string EditorCommands_OrientationColon {
            get {
                return ResourceManager.GetString("EditorCommands_OrientationColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_Outside {
            get {
                return ResourceManager.GetString("EditorCommands_Outside", resourceCulture);
            }
        }
        
        public static string EditorCommands_Panels {
            get {
                return ResourceManager.GetString("EditorCommands_Panels", resourceCulture);
            }
        }
        
        public static string EditorCommands_Paste {
            get {
                return ResourceManager.GetString("EditorCommands_Paste", resourceCulture);
            }
        }
        
        public static string EditorCommands_PasteAsNewDocument {
            get {
                return ResourceManager.GetString("EditorCommands_PasteAsNewDocument", resourceCulture);
            }
        }
        
        public static string EditorCommands_Pasted {
            get {
                return ResourceManager.GetString("EditorCommands_Pasted", resourceCulture);
            }
        }
        
        public static string EditorCommands_PasteInPlace {
            get {
                return ResourceManager.GetString("EditorCommands_PasteInPlace", resourceCulture);
            }
        }
        
        public static string EditorCommands_PasteInto {
            get {
                return ResourceManager.GetString("EditorCommands_PasteInto", resourceCulture);
            }
        }
        
        public static string EditorCommands_PasteLayerStyle {
            get {
                return ResourceManager.GetString("EditorCommands_PasteLayerStyle", resourceCulture);
            }
        }
        
        public static string EditorCommands_PasteSpecial {
            get {
                return ResourceManager.GetString("EditorCommands_PasteSpecial", resourceCulture);
            }
        }
        
        public static string EditorCommands_PathNumber {
            get {
                return ResourceManager.GetString("EditorCommands_PathNumber", resourceCulture);
            }
        }
        
        public static string EditorCommands_Paths {
            get {
                return ResourceManager.GetString("EditorCommands_Paths", resourceCulture);
            }
        }
        
        public static string EditorCommands_Pattern {
            get {
                return ResourceManager.GetString("EditorCommands_Pattern", resourceCulture);
            }
        }
        
        public static string EditorCommands_PatternEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_PatternEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_PatternFill {
            get {
                return ResourceManager.GetString("EditorCommands_PatternFill", resourceCulture);
            }
        }
        
        public static string EditorCommands_PatternName {
            get {
                return ResourceManager.GetString("EditorCommands_PatternName", resourceCulture);
            }
        }
        
        public static string EditorCommands_PatternNumber {
            get {
                return ResourceManager.GetString("EditorCommands_PatternNumber", resourceCulture);
            }
        }
        
        public static string EditorCommands_Perspective {
            get {
                return ResourceManager.GetString("EditorCommands_Perspective", resourceCulture);
            }
        }
        
        public static string EditorCommands_PinToScreen {
            get {
                return ResourceManager.GetString("EditorCommands_PinToScreen", resourceCulture);
            }
        }
        
        public static string EditorCommands_PixelGrid {
            get {
                return ResourceManager.GetString("EditorCommands_PixelGrid", resourceCulture);
            }
        }
        
        public static string EditorCommands_PlaceEmbedded {
            get {
                return ResourceManager.GetString("EditorCommands_PlaceEmbedded", resourceCulture);
            }
        }
        
        public static string EditorCommands_PlaceEmbeddedEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_PlaceEmbeddedEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_PlaceImageIntoFrame {
            get {
                return ResourceManager.GetString("EditorCommands_PlaceImageIntoFrame", resourceCulture);
            }
        }
        
        public static string EditorCommands_PlaceIntoFrame {
            get {
                return ResourceManager.GetString("EditorCommands_PlaceIntoFrame", resourceCulture);
            }
        }
        
        public static string EditorCommands_PositionPxColon {
            get {
                return ResourceManager.GetString("EditorCommands_PositionPxColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_PreferencesEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_PreferencesEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_Preview {
            get {
                return ResourceManager.GetString("EditorCommands_Preview", resourceCulture);
            }
        }
        
        public static string EditorCommands_PreviousDocument {
            get {
                return ResourceManager.GetString("EditorCommands_PreviousDocument", resourceCulture);
            }
        }
        
        public static string EditorCommands_PrintEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_PrintEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_Properties {
            get {
                return ResourceManager.GetString("EditorCommands_Properties", resourceCulture);
            }
        }
        
        public static string EditorCommands_Purge {
            get {
                return ResourceManager.GetString("EditorCommands_Purge", resourceCulture);
            }
        }
        
        public static string EditorCommands_PurgeClipboard {
            get {
                return ResourceManager.GetString("EditorCommands_PurgeClipboard", resourceCulture);
            }
        }
        
        public static string EditorCommands_PurgeHistories {
            get {
                return ResourceManager.GetString("EditorCommands_PurgeHistories", resourceCulture);
            }
        }
        
        public static string EditorCommands_QualityColon {
            get {
                return ResourceManager.GetString("EditorCommands_QualityColon", resourceCulture);
            }
        }
        
        public static string EditorCommands_QuickExportAsPng {
            get {
                return ResourceManager.GetString("EditorCommands_QuickExportAsPng", resourceCulture);
            }
        }
        
        public static string EditorCommands_Rasterize {
            get {
                return ResourceManager.GetString("EditorCommands_Rasterize", resourceCulture);
            }
        }
        
        public static string EditorCommands_RasterizeLayer {
            get {
                return ResourceManager.GetString("EditorCommands_RasterizeLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_RasterizeLayerStyle {
            get {
                return ResourceManager.GetString("EditorCommands_RasterizeLayerStyle", resourceCulture);
            }
        }
        
        public static string EditorCommands_RasterizeTypeLayer {
            get {
                return ResourceManager.GetString("EditorCommands_RasterizeTypeLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_Red {
            get {
                return ResourceManager.GetString("EditorCommands_Red", resourceCulture);
            }
        }
        
        public static string EditorCommands_Redo {
            get {
                return ResourceManager.GetString("EditorCommands_Redo", resourceCulture);
            }
        }
        
        public static string EditorCommands_Reds {
            get {
                return ResourceManager.GetString("EditorCommands_Reds", resourceCulture);
            }
        }
        
        public static string EditorCommands_ReleaseClippingMask {
            get {
                return ResourceManager.GetString("EditorCommands_ReleaseClippingMask", resourceCulture);
            }
        }
        
        public static string EditorCommands_RenameLayer {
            get {
                return ResourceManager.GetString("EditorCommands_RenameLayer", resourceCulture);
            }
        }
        
        public static string EditorCommands_RenameLayerEllipsis {
            get {
                return ResourceManager.GetString("EditorCommands_RenameLayerEllipsis", resourceCulture);
            }
        }
        
        public static string EditorCommands_Reselect {
            get {
                return ResourceManager.GetString("EditorCommands_Reselect", resourceCulture);
            }
        }
        
        public static string EditorCommands_ResetEssentials {
            get {
                return ResourceManager.GetString("EditorCommands_ResetEssentials", resourceCulture);
            }
        }
        
        public static string EditorCommands_ResetViewRotation {
            get {
                return ResourceManager.GetString("EditorCommands_ResetViewRotation", resourceCulture);
            }
        }
        
        public static string EditorCommands_RevealAll {
            get {
                return ResourceManager.GetString("EditorCommands_RevealAll", resourceCulture);
            }
        }
        
        public static string EditorCommands_RevealSelection {
            get {
                return ResourceManager.GetString("EditorCommands_RevealSelection", resourceCulture);
            }
        }
        
        public static string EditorCommands_Revert {
            get {
                return ResourceManager.GetString("EditorCommands_Revert", resourceCulture);
            }
        }
        
        public static string EditorCommands_RightEdges {
            get {
                return ResourceManager.GetString("EditorCommands_RightEdges", resourceCulture);
            }
        }
        
        public static string EditorCommands_Rotate {
            get {
                return ResourceManager.GetString("EditorCommands_Rotate", resourceCulture);
            }
        }
        
        public static string EditorCommands_Rotate180 {
            get {
                return ResourceManager.GetString("EditorCommands_Rotate180", resourceCulture);
            }
        }
        
        public static string EditorCommands_Rotate90Clockwise {
            get {
                return ResourceManager.GetString("EditorCommands_Rotate90Clockwise", resourceCulture);
            }
        }
        
        public static string EditorCommands_Rotate90CounterClockwise {
            get {
                return ResourceManager.GetString("EditorCommands_Rotate90CounterClockwise", resourceCulture);
            }
        }
        
        public static string EditorCommands_RotateCanvas {
            get {
                return ResourceManager.GetString("EditorCommands_RotateCanvas", resourceCulture);
            }
        }
        
        public static string EditorCommands_RotateCanvasDegrees {
            get {
                return ResourceManager.GetString("EditorCommands_RotateCanvasDegrees", resourceCulture);
            }
        }
    }
}
