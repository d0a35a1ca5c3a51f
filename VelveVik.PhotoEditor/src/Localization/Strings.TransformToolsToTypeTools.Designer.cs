namespace VelveVik.PhotoEditor.Localization;

public partial class Strings {

    public static string TransformTools_AlignLeftTip {
        get { return ResourceManager.GetString("TransformTools_AlignLeftTip", resourceCulture); }
    }

    public static string TransformTools_AlignRightTip {
        get { return ResourceManager.GetString("TransformTools_AlignRightTip", resourceCulture); }
    }

    public static string TransformTools_AlignTopTip {
        get { return ResourceManager.GetString("TransformTools_AlignTopTip", resourceCulture); }
    }

    public static string TransformTools_AlignVCenterTip {
        get { return ResourceManager.GetString("TransformTools_AlignVCenterTip", resourceCulture); }
    }

    public static string TransformTools_AutoSelectColon {
        get { return ResourceManager.GetString("TransformTools_AutoSelectColon", resourceCulture); }
    }

    public static string TransformTools_AutoSelectTip {
        get { return ResourceManager.GetString("TransformTools_AutoSelectTip", resourceCulture); }
    }

    public static string TransformTools_CancelTip {
        get { return ResourceManager.GetString("TransformTools_CancelTip", resourceCulture); }
    }

    public static string TransformTools_CannotTransformEmpty {
        get { return ResourceManager.GetString("TransformTools_CannotTransformEmpty", resourceCulture); }
    }

    public static string TransformTools_CannotTransformLocked {
        get { return ResourceManager.GetString("TransformTools_CannotTransformLocked", resourceCulture); }
    }

    public static string TransformTools_CannotTransformSelection {
        get { return ResourceManager.GetString("TransformTools_CannotTransformSelection", resourceCulture); }
    }

    public static string TransformTools_CommitTip {
        get { return ResourceManager.GetString("TransformTools_CommitTip", resourceCulture); }
    }

    public static string TransformTools_DeleteGuide {
        get { return ResourceManager.GetString("TransformTools_DeleteGuide", resourceCulture); }
    }

    public static string TransformTools_Floating {
        get { return ResourceManager.GetString("TransformTools_Floating", resourceCulture); }
    }

    public static string TransformTools_FloatingSelection {
        get { return ResourceManager.GetString("TransformTools_FloatingSelection", resourceCulture); }
    }

    public static string TransformTools_FreeTransformHint {
        get { return ResourceManager.GetString("TransformTools_FreeTransformHint", resourceCulture); }
    }

    public static string TransformTools_Group {
        get { return ResourceManager.GetString("TransformTools_Group", resourceCulture); }
    }

    public static string TransformTools_InterpolationColon {
        get { return ResourceManager.GetString("TransformTools_InterpolationColon", resourceCulture); }
    }

    public static string TransformTools_LayerLocked {
        get { return ResourceManager.GetString("TransformTools_LayerLocked", resourceCulture); }
    }

    public static string TransformTools_MoveGuide {
        get { return ResourceManager.GetString("TransformTools_MoveGuide", resourceCulture); }
    }

    public static string TransformTools_MoveHint {
        get { return ResourceManager.GetString("TransformTools_MoveHint", resourceCulture); }
    }

    public static string TransformTools_MoveTool {
        get { return ResourceManager.GetString("TransformTools_MoveTool", resourceCulture); }
    }

    public static string TransformTools_Nudge {
        get { return ResourceManager.GetString("TransformTools_Nudge", resourceCulture); }
    }

    public static string TransformTools_ShowTransformControls {
        get { return ResourceManager.GetString("TransformTools_ShowTransformControls", resourceCulture); }
    }

    public static string TransformTools_UseFreeTransform {
        get { return ResourceManager.GetString("TransformTools_UseFreeTransform", resourceCulture); }
    }

    public static string TypeTools_AllCaps {
        get { return ResourceManager.GetString("TypeTools_AllCaps", resourceCulture); }
    }

    public static string TypeTools_BoldItalic {
        get { return ResourceManager.GetString("TypeTools_BoldItalic", resourceCulture); }
    }

    public static string TypeTools_CancelTip {
        get { return ResourceManager.GetString("TypeTools_CancelTip", resourceCulture); }
    }

    public static string TypeTools_CenterTip {
        get { return ResourceManager.GetString("TypeTools_CenterTip", resourceCulture); }
    }

    public static string TypeTools_CommitTip {
        get { return ResourceManager.GetString("TypeTools_CommitTip", resourceCulture); }
    }

    public static string TypeTools_FauxBold {
        get { return ResourceManager.GetString("TypeTools_FauxBold", resourceCulture); }
    }

    public static string TypeTools_FauxItalic {
        get { return ResourceManager.GetString("TypeTools_FauxItalic", resourceCulture); }
    }

    public static string TypeTools_Hint {
        get { return ResourceManager.GetString("TypeTools_Hint", resourceCulture); }
    }

    public static string TypeTools_HorizontalTypeMaskTool {
        get { return ResourceManager.GetString("TypeTools_HorizontalTypeMaskTool", resourceCulture); }
    }

    public static string TypeTools_HorizontalTypeTool {
        get { return ResourceManager.GetString("TypeTools_HorizontalTypeTool", resourceCulture); }
    }

    public static string TypeTools_LeftAlignTip {
        get { return ResourceManager.GetString("TypeTools_LeftAlignTip", resourceCulture); }
    }

    public static string TypeTools_MaskHint {
        get { return ResourceManager.GetString("TypeTools_MaskHint", resourceCulture); }
    }

    public static string TypeTools_Regular {
        get { return ResourceManager.GetString("TypeTools_Regular", resourceCulture); }
    }

    public static string TypeTools_RightAlignTip {
        get { return ResourceManager.GetString("TypeTools_RightAlignTip", resourceCulture); }
    }

    public static string TypeTools_SetAntiAlias {
        get { return ResourceManager.GetString("TypeTools_SetAntiAlias", resourceCulture); }
    }

    public static string TypeTools_SetFontStyle {
        get { return ResourceManager.GetString("TypeTools_SetFontStyle", resourceCulture); }
    }

    public static string TypeTools_Strikethrough {
        get { return ResourceManager.GetString("TypeTools_Strikethrough", resourceCulture); }
    }

    public static string TypeTools_TextColorTip {
        get { return ResourceManager.GetString("TypeTools_TextColorTip", resourceCulture); }
    }

    public static string TypeTools_ToggleOrientationTip {
        get { return ResourceManager.GetString("TypeTools_ToggleOrientationTip", resourceCulture); }
    }

    public static string TypeTools_TypeMask {
        get { return ResourceManager.GetString("TypeTools_TypeMask", resourceCulture); }
    }

    public static string TypeTools_VerticalTypeMaskTool {
        get { return ResourceManager.GetString("TypeTools_VerticalTypeMaskTool", resourceCulture); }
    }

    public static string TypeTools_VerticalTypeTool {
        get { return ResourceManager.GetString("TypeTools_VerticalTypeTool", resourceCulture); }
    }
}
