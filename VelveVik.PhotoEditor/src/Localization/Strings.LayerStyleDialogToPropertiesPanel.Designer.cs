namespace VelveVik.PhotoEditor.Localization {
    public partial class Strings {
        
        public static string LayerStyleDialog_ShadowColor {
            get {
                return ResourceManager.GetString("LayerStyleDialog_ShadowColor", resourceCulture);
            }
        }

        public static string MarqueeTools_EllipticalMarquee {
            get {
                return ResourceManager.GetString("MarqueeTools_EllipticalMarquee", resourceCulture);
            }
        }
        
        public static string MarqueeTools_EllipticalMarqueeTool {
            get {
                return ResourceManager.GetString("MarqueeTools_EllipticalMarqueeTool", resourceCulture);
            }
        }
        
        public static string MarqueeTools_Hint {
            get {
                return ResourceManager.GetString("MarqueeTools_Hint", resourceCulture);
            }
        }
        
        public static string MarqueeTools_RectangularMarquee {
            get {
                return ResourceManager.GetString("MarqueeTools_RectangularMarquee", resourceCulture);
            }
        }
        
        public static string MarqueeTools_RectangularMarqueeTool {
            get {
                return ResourceManager.GetString("MarqueeTools_RectangularMarqueeTool", resourceCulture);
            }
        }
        
        public static string MarqueeTools_RefineEdgeTip {
            get {
                return ResourceManager.GetString("MarqueeTools_RefineEdgeTip", resourceCulture);
            }
        }
        
        public static string MarqueeTools_SingleColumnHint {
            get {
                return ResourceManager.GetString("MarqueeTools_SingleColumnHint", resourceCulture);
            }
        }
        
        public static string MarqueeTools_SingleColumnMarqueeTool {
            get {
                return ResourceManager.GetString("MarqueeTools_SingleColumnMarqueeTool", resourceCulture);
            }
        }
        
        public static string MarqueeTools_SingleRowHint {
            get {
                return ResourceManager.GetString("MarqueeTools_SingleRowHint", resourceCulture);
            }
        }
        
        public static string MarqueeTools_SingleRowMarqueeTool {
            get {
                return ResourceManager.GetString("MarqueeTools_SingleRowMarqueeTool", resourceCulture);
            }
        }
        
        public static string MarqueeTools_StyleColon {
            get {
                return ResourceManager.GetString("MarqueeTools_StyleColon", resourceCulture);
            }
        }

        public static string MatchColorEditor_ColorIntensityColon {
            get {
                return ResourceManager.GetString("MatchColorEditor_ColorIntensityColon", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_DestinationImage {
            get {
                return ResourceManager.GetString("MatchColorEditor_DestinationImage", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_FadeColon {
            get {
                return ResourceManager.GetString("MatchColorEditor_FadeColon", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_ImageStatistics {
            get {
                return ResourceManager.GetString("MatchColorEditor_ImageStatistics", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_LayerColon {
            get {
                return ResourceManager.GetString("MatchColorEditor_LayerColon", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_LuminanceColon {
            get {
                return ResourceManager.GetString("MatchColorEditor_LuminanceColon", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_Neutralize {
            get {
                return ResourceManager.GetString("MatchColorEditor_Neutralize", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_SourceColon {
            get {
                return ResourceManager.GetString("MatchColorEditor_SourceColon", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_TargetColon {
            get {
                return ResourceManager.GetString("MatchColorEditor_TargetColon", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_UseSourceSelection {
            get {
                return ResourceManager.GetString("MatchColorEditor_UseSourceSelection", resourceCulture);
            }
        }
        
        public static string MatchColorEditor_UseTargetSelection {
            get {
                return ResourceManager.GetString("MatchColorEditor_UseTargetSelection", resourceCulture);
            }
        }

        public static string MenuBuilder_Empty {
            get {
                return ResourceManager.GetString("MenuBuilder_Empty", resourceCulture);
            }
        }

        public static string NavigationTools_FitScreen {
            get {
                return ResourceManager.GetString("NavigationTools_FitScreen", resourceCulture);
            }
        }
        
        public static string NavigationTools_HandHint {
            get {
                return ResourceManager.GetString("NavigationTools_HandHint", resourceCulture);
            }
        }
        
        public static string NavigationTools_HandTool {
            get {
                return ResourceManager.GetString("NavigationTools_HandTool", resourceCulture);
            }
        }
        
        public static string NavigationTools_ResetView {
            get {
                return ResourceManager.GetString("NavigationTools_ResetView", resourceCulture);
            }
        }
        
        public static string NavigationTools_RotateViewHint {
            get {
                return ResourceManager.GetString("NavigationTools_RotateViewHint", resourceCulture);
            }
        }
        
        public static string NavigationTools_RotateViewTool {
            get {
                return ResourceManager.GetString("NavigationTools_RotateViewTool", resourceCulture);
            }
        }
        
        public static string NavigationTools_RotationAngleColon {
            get {
                return ResourceManager.GetString("NavigationTools_RotationAngleColon", resourceCulture);
            }
        }
        
        public static string NavigationTools_ScrubbyZoom {
            get {
                return ResourceManager.GetString("NavigationTools_ScrubbyZoom", resourceCulture);
            }
        }
        
        public static string NavigationTools_ZoomHint {
            get {
                return ResourceManager.GetString("NavigationTools_ZoomHint", resourceCulture);
            }
        }
        
        public static string NavigationTools_ZoomInTip {
            get {
                return ResourceManager.GetString("NavigationTools_ZoomInTip", resourceCulture);
            }
        }
        
        public static string NavigationTools_ZoomOutTip {
            get {
                return ResourceManager.GetString("NavigationTools_ZoomOutTip", resourceCulture);
            }
        }
        
        public static string NavigationTools_ZoomTool {
            get {
                return ResourceManager.GetString("NavigationTools_ZoomTool", resourceCulture);
            }
        }

        public static string NewDocumentDialog_Black {
            get {
                return ResourceManager.GetString("NewDocumentDialog_Black", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_Create {
            get {
                return ResourceManager.GetString("NewDocumentDialog_Create", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_PresetA4 {
            get {
                return ResourceManager.GetString("NewDocumentDialog_PresetA4", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_PresetDefault {
            get {
                return ResourceManager.GetString("NewDocumentDialog_PresetDefault", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_PresetIcon {
            get {
                return ResourceManager.GetString("NewDocumentDialog_PresetIcon", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_PresetLetter {
            get {
                return ResourceManager.GetString("NewDocumentDialog_PresetLetter", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_PresetSquare {
            get {
                return ResourceManager.GetString("NewDocumentDialog_PresetSquare", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_PresetWeb {
            get {
                return ResourceManager.GetString("NewDocumentDialog_PresetWeb", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_ResolutionColon {
            get {
                return ResourceManager.GetString("NewDocumentDialog_ResolutionColon", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_Title {
            get {
                return ResourceManager.GetString("NewDocumentDialog_Title", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_Transparent {
            get {
                return ResourceManager.GetString("NewDocumentDialog_Transparent", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_Untitled {
            get {
                return ResourceManager.GetString("NewDocumentDialog_Untitled", resourceCulture);
            }
        }
        
        public static string NewDocumentDialog_White {
            get {
                return ResourceManager.GetString("NewDocumentDialog_White", resourceCulture);
            }
        }

        public static string OptionsBuilder_AddToSelectionTip {
            get {
                return ResourceManager.GetString("OptionsBuilder_AddToSelectionTip", resourceCulture);
            }
        }
        
        public static string OptionsBuilder_BrushPresetPickerTip {
            get {
                return ResourceManager.GetString("OptionsBuilder_BrushPresetPickerTip", resourceCulture);
            }
        }
        
        public static string OptionsBuilder_HardnessColon {
            get {
                return ResourceManager.GetString("OptionsBuilder_HardnessColon", resourceCulture);
            }
        }
        
        public static string OptionsBuilder_IntersectWithSelectionTip {
            get {
                return ResourceManager.GetString("OptionsBuilder_IntersectWithSelectionTip", resourceCulture);
            }
        }
        
        public static string OptionsBuilder_NewSelectionTip {
            get {
                return ResourceManager.GetString("OptionsBuilder_NewSelectionTip", resourceCulture);
            }
        }
        
        public static string OptionsBuilder_NoColor {
            get {
                return ResourceManager.GetString("OptionsBuilder_NoColor", resourceCulture);
            }
        }
        
        public static string OptionsBuilder_SubtractFromSelectionTip {
            get {
                return ResourceManager.GetString("OptionsBuilder_SubtractFromSelectionTip", resourceCulture);
            }
        }

        public static string PanelDock_CloseTabGroup {
            get {
                return ResourceManager.GetString("PanelDock_CloseTabGroup", resourceCulture);
            }
        }
        
        public static string PanelDock_CollapsePanelGroup {
            get {
                return ResourceManager.GetString("PanelDock_CollapsePanelGroup", resourceCulture);
            }
        }
        
        public static string PanelDock_ExpandPanelGroup {
            get {
                return ResourceManager.GetString("PanelDock_ExpandPanelGroup", resourceCulture);
            }
        }
        
        public static string PanelDock_MoveToGroupWith {
            get {
                return ResourceManager.GetString("PanelDock_MoveToGroupWith", resourceCulture);
            }
        }
        
        public static string PanelDock_MoveToNewGroup {
            get {
                return ResourceManager.GetString("PanelDock_MoveToNewGroup", resourceCulture);
            }
        }
        
        public static string PanelDock_PanelMenuTip {
            get {
                return ResourceManager.GetString("PanelDock_PanelMenuTip", resourceCulture);
            }
        }

        public static string PathEditTools_AddAnchorPoint {
            get {
                return ResourceManager.GetString("PathEditTools_AddAnchorPoint", resourceCulture);
            }
        }
        
        public static string PathEditTools_AddAnchorPointHint {
            get {
                return ResourceManager.GetString("PathEditTools_AddAnchorPointHint", resourceCulture);
            }
        }
        
        public static string PathEditTools_AddAnchorPointTool {
            get {
                return ResourceManager.GetString("PathEditTools_AddAnchorPointTool", resourceCulture);
            }
        }
        
        public static string PathEditTools_Combine {
            get {
                return ResourceManager.GetString("PathEditTools_Combine", resourceCulture);
            }
        }
        
        public static string PathEditTools_CombineTip {
            get {
                return ResourceManager.GetString("PathEditTools_CombineTip", resourceCulture);
            }
        }
        
        public static string PathEditTools_ConvertPoint {
            get {
                return ResourceManager.GetString("PathEditTools_ConvertPoint", resourceCulture);
            }
        }
        
        public static string PathEditTools_ConvertPointHint {
            get {
                return ResourceManager.GetString("PathEditTools_ConvertPointHint", resourceCulture);
            }
        }
        
        public static string PathEditTools_ConvertPointTool {
            get {
                return ResourceManager.GetString("PathEditTools_ConvertPointTool", resourceCulture);
            }
        }
        
        public static string PathEditTools_DeleteAnchorPoint {
            get {
                return ResourceManager.GetString("PathEditTools_DeleteAnchorPoint", resourceCulture);
            }
        }
        
        public static string PathEditTools_DeleteAnchorPointHint {
            get {
                return ResourceManager.GetString("PathEditTools_DeleteAnchorPointHint", resourceCulture);
            }
        }
        
        public static string PathEditTools_DeleteAnchorPointTool {
            get {
                return ResourceManager.GetString("PathEditTools_DeleteAnchorPointTool", resourceCulture);
            }
        }
        
        public static string PathEditTools_DirectSelectionHint {
            get {
                return ResourceManager.GetString("PathEditTools_DirectSelectionHint", resourceCulture);
            }
        }
        
        public static string PathEditTools_DirectSelectionTool {
            get {
                return ResourceManager.GetString("PathEditTools_DirectSelectionTool", resourceCulture);
            }
        }
        
        public static string PathEditTools_DragAnchor {
            get {
                return ResourceManager.GetString("PathEditTools_DragAnchor", resourceCulture);
            }
        }
        
        public static string PathEditTools_Exclude {
            get {
                return ResourceManager.GetString("PathEditTools_Exclude", resourceCulture);
            }
        }
        
        public static string PathEditTools_Intersect {
            get {
                return ResourceManager.GetString("PathEditTools_Intersect", resourceCulture);
            }
        }
        
        public static string PathEditTools_MovePath {
            get {
                return ResourceManager.GetString("PathEditTools_MovePath", resourceCulture);
            }
        }
        
        public static string PathEditTools_NudgeAnchor {
            get {
                return ResourceManager.GetString("PathEditTools_NudgeAnchor", resourceCulture);
            }
        }
        
        public static string PathEditTools_PathSelectionHint {
            get {
                return ResourceManager.GetString("PathEditTools_PathSelectionHint", resourceCulture);
            }
        }
        
        public static string PathEditTools_PathSelectionTool {
            get {
                return ResourceManager.GetString("PathEditTools_PathSelectionTool", resourceCulture);
            }
        }
        
        public static string PathEditTools_SubtractTip {
            get {
                return ResourceManager.GetString("PathEditTools_SubtractTip", resourceCulture);
            }
        }

        public static string PathNames_WorkPath {
            get {
                return ResourceManager.GetString("PathNames_WorkPath", resourceCulture);
            }
        }

        public static string PathsPanel_AddVectorMaskTip {
            get {
                return ResourceManager.GetString("PathsPanel_AddVectorMaskTip", resourceCulture);
            }
        }
        
        public static string PathsPanel_DeletePathTip {
            get {
                return ResourceManager.GetString("PathsPanel_DeletePathTip", resourceCulture);
            }
        }
        
        public static string PathsPanel_FillPathTip {
            get {
                return ResourceManager.GetString("PathsPanel_FillPathTip", resourceCulture);
            }
        }
        
        public static string PathsPanel_LoadAsSelectionTip {
            get {
                return ResourceManager.GetString("PathsPanel_LoadAsSelectionTip", resourceCulture);
            }
        }
        
        public static string PathsPanel_MakeWorkPathTip {
            get {
                return ResourceManager.GetString("PathsPanel_MakeWorkPathTip", resourceCulture);
            }
        }
        
        public static string PathsPanel_NewPathTip {
            get {
                return ResourceManager.GetString("PathsPanel_NewPathTip", resourceCulture);
            }
        }
        
        public static string PathsPanel_RenamePath {
            get {
                return ResourceManager.GetString("PathsPanel_RenamePath", resourceCulture);
            }
        }
        
        public static string PathsPanel_SavePath {
            get {
                return ResourceManager.GetString("PathsPanel_SavePath", resourceCulture);
            }
        }
        
        public static string PathsPanel_ShapePathName {
            get {
                return ResourceManager.GetString("PathsPanel_ShapePathName", resourceCulture);
            }
        }
        
        public static string PathsPanel_StrokePathTip {
            get {
                return ResourceManager.GetString("PathsPanel_StrokePathTip", resourceCulture);
            }
        }

        public static string PenTools_AutoAddDelete {
            get {
                return ResourceManager.GetString("PenTools_AutoAddDelete", resourceCulture);
            }
        }
        
        public static string PenTools_ClosePath {
            get {
                return ResourceManager.GetString("PenTools_ClosePath", resourceCulture);
            }
        }
        
        public static string PenTools_CurvaturePen {
            get {
                return ResourceManager.GetString("PenTools_CurvaturePen", resourceCulture);
            }
        }
        
        public static string PenTools_CurvaturePenHint {
            get {
                return ResourceManager.GetString("PenTools_CurvaturePenHint", resourceCulture);
            }
        }
        
        public static string PenTools_CurvaturePenTool {
            get {
                return ResourceManager.GetString("PenTools_CurvaturePenTool", resourceCulture);
            }
        }
        
        public static string PenTools_CurveFitColon {
            get {
                return ResourceManager.GetString("PenTools_CurveFitColon", resourceCulture);
            }
        }
        
        public static string PenTools_FreeformPen {
            get {
                return ResourceManager.GetString("PenTools_FreeformPen", resourceCulture);
            }
        }
        
        public static string PenTools_FreeformPenHint {
            get {
                return ResourceManager.GetString("PenTools_FreeformPenHint", resourceCulture);
            }
        }
        
        public static string PenTools_FreeformPenTool {
            get {
                return ResourceManager.GetString("PenTools_FreeformPenTool", resourceCulture);
            }
        }
        
        public static string PenTools_Magnetic {
            get {
                return ResourceManager.GetString("PenTools_Magnetic", resourceCulture);
            }
        }
        
        public static string PenTools_MakeColon {
            get {
                return ResourceManager.GetString("PenTools_MakeColon", resourceCulture);
            }
        }
        
        public static string PenTools_Mask {
            get {
                return ResourceManager.GetString("PenTools_Mask", resourceCulture);
            }
        }
        
        public static string PenTools_Pen {
            get {
                return ResourceManager.GetString("PenTools_Pen", resourceCulture);
            }
        }
        
        public static string PenTools_PenHint {
            get {
                return ResourceManager.GetString("PenTools_PenHint", resourceCulture);
            }
        }
        
        public static string PenTools_PenTool {
            get {
                return ResourceManager.GetString("PenTools_PenTool", resourceCulture);
            }
        }
        
        public static string PenTools_RubberBand {
            get {
                return ResourceManager.GetString("PenTools_RubberBand", resourceCulture);
            }
        }
        
        public static string PenTools_SelectionEllipsis {
            get {
                return ResourceManager.GetString("PenTools_SelectionEllipsis", resourceCulture);
            }
        }

        public static string PhotoDocument_UntitledNumber {
            get {
                return ResourceManager.GetString("PhotoDocument_UntitledNumber", resourceCulture);
            }
        }

        public static string PhotoEditorWindow_CouldNotComplete {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_CouldNotComplete", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_DocumentInfo {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_DocumentInfo", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_DocumentWindowTitle {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_DocumentWindowTitle", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_DontSave {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_DontSave", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_ModeLayerMask {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_ModeLayerMask", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_ModeQuickMask {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_ModeQuickMask", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_NoDocumentOpen {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_NoDocumentOpen", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_OperationFailed {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_OperationFailed", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_OptionsUnavailable {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_OptionsUnavailable", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_PhotoEditor {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_PhotoEditor", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_SaveChangesPrompt {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_SaveChangesPrompt", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_ViewRotation {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_ViewRotation", resourceCulture);
            }
        }
        
        public static string PhotoEditorWindow_WindowTitle {
            get {
                return ResourceManager.GetString("PhotoEditorWindow_WindowTitle", resourceCulture);
            }
        }

        public static string PreferencesDialog_GridlineEveryColon {
            get {
                return ResourceManager.GetString("PreferencesDialog_GridlineEveryColon", resourceCulture);
            }
        }
        
        public static string PreferencesDialog_GridSubdivisionsColon {
            get {
                return ResourceManager.GetString("PreferencesDialog_GridSubdivisionsColon", resourceCulture);
            }
        }
        
        public static string PreferencesDialog_GuideColorColon {
            get {
                return ResourceManager.GetString("PreferencesDialog_GuideColorColon", resourceCulture);
            }
        }
        
        public static string PreferencesDialog_HistoryStatesColon {
            get {
                return ResourceManager.GetString("PreferencesDialog_HistoryStatesColon", resourceCulture);
            }
        }
        
        public static string PreferencesDialog_ImageInterpolationColon {
            get {
                return ResourceManager.GetString("PreferencesDialog_ImageInterpolationColon", resourceCulture);
            }
        }
        
        public static string PreferencesDialog_RememberWindow {
            get {
                return ResourceManager.GetString("PreferencesDialog_RememberWindow", resourceCulture);
            }
        }
        
        public static string PreferencesDialog_Title {
            get {
                return ResourceManager.GetString("PreferencesDialog_Title", resourceCulture);
            }
        }
        
        public static string PreferencesDialog_TransparencyGridSizeColon {
            get {
                return ResourceManager.GetString("PreferencesDialog_TransparencyGridSizeColon", resourceCulture);
            }
        }

        public static string ProjectSerializer_NewerVersion {
            get {
                return ResourceManager.GetString("ProjectSerializer_NewerVersion", resourceCulture);
            }
        }

        public static string PropertiesPanel_AddMask {
            get {
                return ResourceManager.GetString("PropertiesPanel_AddMask", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_AlignColon {
            get {
                return ResourceManager.GetString("PropertiesPanel_AlignColon", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_AlignText {
            get {
                return ResourceManager.GetString("PropertiesPanel_AlignText", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ApplyMask {
            get {
                return ResourceManager.GetString("PropertiesPanel_ApplyMask", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Artboard {
            get {
                return ResourceManager.GetString("PropertiesPanel_Artboard", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ArtboardBackground {
            get {
                return ResourceManager.GetString("PropertiesPanel_ArtboardBackground", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_BackgroundColon {
            get {
                return ResourceManager.GetString("PropertiesPanel_BackgroundColon", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Bold {
            get {
                return ResourceManager.GetString("PropertiesPanel_Bold", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ChangeFill {
            get {
                return ResourceManager.GetString("PropertiesPanel_ChangeFill", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Character {
            get {
                return ResourceManager.GetString("PropertiesPanel_Character", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ClippingMask {
            get {
                return ResourceManager.GetString("PropertiesPanel_ClippingMask", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ClipToLayerBelow {
            get {
                return ResourceManager.GetString("PropertiesPanel_ClipToLayerBelow", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ContainsImage {
            get {
                return ResourceManager.GetString("PropertiesPanel_ContainsImage", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ConvertToLayer {
            get {
                return ResourceManager.GetString("PropertiesPanel_ConvertToLayer", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Dashed {
            get {
                return ResourceManager.GetString("PropertiesPanel_Dashed", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_DeleteMask {
            get {
                return ResourceManager.GetString("PropertiesPanel_DeleteMask", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_DeleteSmartFilter {
            get {
                return ResourceManager.GetString("PropertiesPanel_DeleteSmartFilter", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_DeleteSmartFilterTip {
            get {
                return ResourceManager.GetString("PropertiesPanel_DeleteSmartFilterTip", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Document {
            get {
                return ResourceManager.GetString("PropertiesPanel_Document", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_DocumentSize {
            get {
                return ResourceManager.GetString("PropertiesPanel_DocumentSize", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_EditTypeLayer {
            get {
                return ResourceManager.GetString("PropertiesPanel_EditTypeLayer", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_EmptyFrame {
            get {
                return ResourceManager.GetString("PropertiesPanel_EmptyFrame", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_EmptyLayer {
            get {
                return ResourceManager.GetString("PropertiesPanel_EmptyLayer", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Enable {
            get {
                return ResourceManager.GetString("PropertiesPanel_Enable", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_FeatherMask {
            get {
                return ResourceManager.GetString("PropertiesPanel_FeatherMask", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_FillColon {
            get {
                return ResourceManager.GetString("PropertiesPanel_FillColon", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_FillLayer {
            get {
                return ResourceManager.GetString("PropertiesPanel_FillLayer", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_FontColon {
            get {
                return ResourceManager.GetString("PropertiesPanel_FontColon", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Frame {
            get {
                return ResourceManager.GetString("PropertiesPanel_Frame", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_FrameStroke {
            get {
                return ResourceManager.GetString("PropertiesPanel_FrameStroke", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Invert {
            get {
                return ResourceManager.GetString("PropertiesPanel_Invert", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_InvertMask {
            get {
                return ResourceManager.GetString("PropertiesPanel_InvertMask", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Italic {
            get {
                return ResourceManager.GetString("PropertiesPanel_Italic", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_LeadingColon {
            get {
                return ResourceManager.GetString("PropertiesPanel_LeadingColon", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_LoadAsSelection {
            get {
                return ResourceManager.GetString("PropertiesPanel_LoadAsSelection", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_MaskEditHint {
            get {
                return ResourceManager.GetString("PropertiesPanel_MaskEditHint", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ModifyAdjustment {
            get {
                return ResourceManager.GetString("PropertiesPanel_ModifyAdjustment", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_NoDocument {
            get {
                return ResourceManager.GetString("PropertiesPanel_NoDocument", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_None {
            get {
                return ResourceManager.GetString("PropertiesPanel_None", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Paragraph {
            get {
                return ResourceManager.GetString("PropertiesPanel_Paragraph", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_PixelLayer {
            get {
                return ResourceManager.GetString("PropertiesPanel_PixelLayer", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_PlaceImageEllipsis {
            get {
                return ResourceManager.GetString("PropertiesPanel_PlaceImageEllipsis", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_RadiusPxColon {
            get {
                return ResourceManager.GetString("PropertiesPanel_RadiusPxColon", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_RasterizeType {
            get {
                return ResourceManager.GetString("PropertiesPanel_RasterizeType", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ResetTransform {
            get {
                return ResourceManager.GetString("PropertiesPanel_ResetTransform", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ResizeArtboard {
            get {
                return ResourceManager.GetString("PropertiesPanel_ResizeArtboard", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_Resolution {
            get {
                return ResourceManager.GetString("PropertiesPanel_Resolution", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SetFill {
            get {
                return ResourceManager.GetString("PropertiesPanel_SetFill", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SetFont {
            get {
                return ResourceManager.GetString("PropertiesPanel_SetFont", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SetLeading {
            get {
                return ResourceManager.GetString("PropertiesPanel_SetLeading", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SetStroke {
            get {
                return ResourceManager.GetString("PropertiesPanel_SetStroke", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SetStrokeAlignment {
            get {
                return ResourceManager.GetString("PropertiesPanel_SetStrokeAlignment", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SetStrokeType {
            get {
                return ResourceManager.GetString("PropertiesPanel_SetStrokeType", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SetStrokeWidth {
            get {
                return ResourceManager.GetString("PropertiesPanel_SetStrokeWidth", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SetTextColor {
            get {
                return ResourceManager.GetString("PropertiesPanel_SetTextColor", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SetTracking {
            get {
                return ResourceManager.GetString("PropertiesPanel_SetTracking", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_ShapeProperties {
            get {
                return ResourceManager.GetString("PropertiesPanel_ShapeProperties", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SizeColon {
            get {
                return ResourceManager.GetString("PropertiesPanel_SizeColon", resourceCulture);
            }
        }
        
        public static string PropertiesPanel_SmartFilters {
            get {
                return ResourceManager.GetString("PropertiesPanel_SmartFilters", resourceCulture);
            }
        }
    }
}
