#pragma warning disable 1591

namespace VelveVik.PhotoEditor.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Strings {
        
        public static string FillTools_PaintBucket {
            get {
                return ResourceManager.GetString("FillTools_PaintBucket", resourceCulture);
            }
        }
        
        public static string FillTools_PaintBucketHint {
            get {
                return ResourceManager.GetString("FillTools_PaintBucketHint", resourceCulture);
            }
        }
        
        public static string FillTools_PaintBucketTool {
            get {
                return ResourceManager.GetString("FillTools_PaintBucketTool", resourceCulture);
            }
        }
        
        public static string FillTools_Transparency {
            get {
                return ResourceManager.GetString("FillTools_Transparency", resourceCulture);
            }
        }
        
        public static string Filters_AddNoise {
            get {
                return ResourceManager.GetString("Filters_AddNoise", resourceCulture);
            }
        }
        
        public static string Filters_Average {
            get {
                return ResourceManager.GetString("Filters_Average", resourceCulture);
            }
        }
        
        public static string Filters_Blur {
            get {
                return ResourceManager.GetString("Filters_Blur", resourceCulture);
            }
        }
        
        public static string Filters_BlurMore {
            get {
                return ResourceManager.GetString("Filters_BlurMore", resourceCulture);
            }
        }
        
        public static string Filters_BoxBlur {
            get {
                return ResourceManager.GetString("Filters_BoxBlur", resourceCulture);
            }
        }
        
        public static string Filters_CategoryBlur {
            get {
                return ResourceManager.GetString("Filters_CategoryBlur", resourceCulture);
            }
        }
        
        public static string Filters_CategoryDistort {
            get {
                return ResourceManager.GetString("Filters_CategoryDistort", resourceCulture);
            }
        }
        
        public static string Filters_CategoryNoise {
            get {
                return ResourceManager.GetString("Filters_CategoryNoise", resourceCulture);
            }
        }
        
        public static string Filters_CategoryOther {
            get {
                return ResourceManager.GetString("Filters_CategoryOther", resourceCulture);
            }
        }
        
        public static string Filters_CategoryPixelate {
            get {
                return ResourceManager.GetString("Filters_CategoryPixelate", resourceCulture);
            }
        }
        
        public static string Filters_CategoryRender {
            get {
                return ResourceManager.GetString("Filters_CategoryRender", resourceCulture);
            }
        }
        
        public static string Filters_CategorySharpen {
            get {
                return ResourceManager.GetString("Filters_CategorySharpen", resourceCulture);
            }
        }
        
        public static string Filters_CategoryStylize {
            get {
                return ResourceManager.GetString("Filters_CategoryStylize", resourceCulture);
            }
        }
        
        public static string Filters_Clouds {
            get {
                return ResourceManager.GetString("Filters_Clouds", resourceCulture);
            }
        }
        
        public static string Filters_Crystallize {
            get {
                return ResourceManager.GetString("Filters_Crystallize", resourceCulture);
            }
        }
        
        public static string Filters_Despeckle {
            get {
                return ResourceManager.GetString("Filters_Despeckle", resourceCulture);
            }
        }
        
        public static string Filters_DifferenceClouds {
            get {
                return ResourceManager.GetString("Filters_DifferenceClouds", resourceCulture);
            }
        }
        
        public static string Filters_Diffuse {
            get {
                return ResourceManager.GetString("Filters_Diffuse", resourceCulture);
            }
        }
        
        public static string Filters_DustScratches {
            get {
                return ResourceManager.GetString("Filters_DustScratches", resourceCulture);
            }
        }
        
        public static string Filters_Emboss {
            get {
                return ResourceManager.GetString("Filters_Emboss", resourceCulture);
            }
        }
        
        public static string Filters_Facet {
            get {
                return ResourceManager.GetString("Filters_Facet", resourceCulture);
            }
        }
        
        public static string Filters_Fibers {
            get {
                return ResourceManager.GetString("Filters_Fibers", resourceCulture);
            }
        }
        
        public static string Filters_FindEdges {
            get {
                return ResourceManager.GetString("Filters_FindEdges", resourceCulture);
            }
        }
        
        public static string Filters_GaussianBlur {
            get {
                return ResourceManager.GetString("Filters_GaussianBlur", resourceCulture);
            }
        }
        
        public static string Filters_HighPass {
            get {
                return ResourceManager.GetString("Filters_HighPass", resourceCulture);
            }
        }
        
        public static string Filters_LightingVignette {
            get {
                return ResourceManager.GetString("Filters_LightingVignette", resourceCulture);
            }
        }
        
        public static string Filters_Maximum {
            get {
                return ResourceManager.GetString("Filters_Maximum", resourceCulture);
            }
        }
        
        public static string Filters_Median {
            get {
                return ResourceManager.GetString("Filters_Median", resourceCulture);
            }
        }
        
        public static string Filters_Minimum {
            get {
                return ResourceManager.GetString("Filters_Minimum", resourceCulture);
            }
        }
        
        public static string Filters_Mosaic {
            get {
                return ResourceManager.GetString("Filters_Mosaic", resourceCulture);
            }
        }
        
        public static string Filters_MotionBlur {
            get {
                return ResourceManager.GetString("Filters_MotionBlur", resourceCulture);
            }
        }
        
        public static string Filters_Offset {
            get {
                return ResourceManager.GetString("Filters_Offset", resourceCulture);
            }
        }
        
        public static string Filters_OilPaint {
            get {
                return ResourceManager.GetString("Filters_OilPaint", resourceCulture);
            }
        }
        
        public static string Filters_OptionGaussian {
            get {
                return ResourceManager.GetString("Filters_OptionGaussian", resourceCulture);
            }
        }
        
        public static string Filters_OptionLarge {
            get {
                return ResourceManager.GetString("Filters_OptionLarge", resourceCulture);
            }
        }
        
        public static string Filters_OptionMedium {
            get {
                return ResourceManager.GetString("Filters_OptionMedium", resourceCulture);
            }
        }
        
        public static string Filters_OptionOff {
            get {
                return ResourceManager.GetString("Filters_OptionOff", resourceCulture);
            }
        }
        
        public static string Filters_OptionOn {
            get {
                return ResourceManager.GetString("Filters_OptionOn", resourceCulture);
            }
        }
        
        public static string Filters_OptionPolarToRectangular {
            get {
                return ResourceManager.GetString("Filters_OptionPolarToRectangular", resourceCulture);
            }
        }
        
        public static string Filters_OptionRectangularToPolar {
            get {
                return ResourceManager.GetString("Filters_OptionRectangularToPolar", resourceCulture);
            }
        }
        
        public static string Filters_OptionSmall {
            get {
                return ResourceManager.GetString("Filters_OptionSmall", resourceCulture);
            }
        }
        
        public static string Filters_OptionSpin {
            get {
                return ResourceManager.GetString("Filters_OptionSpin", resourceCulture);
            }
        }
        
        public static string Filters_OptionUniform {
            get {
                return ResourceManager.GetString("Filters_OptionUniform", resourceCulture);
            }
        }
        
        public static string Filters_OptionZoom {
            get {
                return ResourceManager.GetString("Filters_OptionZoom", resourceCulture);
            }
        }
        
        public static string Filters_ParamAmount {
            get {
                return ResourceManager.GetString("Filters_ParamAmount", resourceCulture);
            }
        }
        
        public static string Filters_ParamAmplitude {
            get {
                return ResourceManager.GetString("Filters_ParamAmplitude", resourceCulture);
            }
        }
        
        public static string Filters_ParamAngle {
            get {
                return ResourceManager.GetString("Filters_ParamAngle", resourceCulture);
            }
        }
        
        public static string Filters_ParamCellSize {
            get {
                return ResourceManager.GetString("Filters_ParamCellSize", resourceCulture);
            }
        }
        
        public static string Filters_ParamDistance {
            get {
                return ResourceManager.GetString("Filters_ParamDistance", resourceCulture);
            }
        }
        
        public static string Filters_ParamDistribution {
            get {
                return ResourceManager.GetString("Filters_ParamDistribution", resourceCulture);
            }
        }
        
        public static string Filters_ParamHeight {
            get {
                return ResourceManager.GetString("Filters_ParamHeight", resourceCulture);
            }
        }
        
        public static string Filters_ParamHorizontal {
            get {
                return ResourceManager.GetString("Filters_ParamHorizontal", resourceCulture);
            }
        }
        
        public static string Filters_ParamLevels {
            get {
                return ResourceManager.GetString("Filters_ParamLevels", resourceCulture);
            }
        }
        
        public static string Filters_ParamMaximumOffsetPercent {
            get {
                return ResourceManager.GetString("Filters_ParamMaximumOffsetPercent", resourceCulture);
            }
        }
        
        public static string Filters_ParamMethod {
            get {
                return ResourceManager.GetString("Filters_ParamMethod", resourceCulture);
            }
        }
        
        public static string Filters_ParamMode {
            get {
                return ResourceManager.GetString("Filters_ParamMode", resourceCulture);
            }
        }
        
        public static string Filters_ParamMonochromatic {
            get {
                return ResourceManager.GetString("Filters_ParamMonochromatic", resourceCulture);
            }
        }
        
        public static string Filters_ParamNumberOfTiles {
            get {
                return ResourceManager.GetString("Filters_ParamNumberOfTiles", resourceCulture);
            }
        }
        
        public static string Filters_ParamPreserveDetails {
            get {
                return ResourceManager.GetString("Filters_ParamPreserveDetails", resourceCulture);
            }
        }
        
        public static string Filters_ParamRadius {
            get {
                return ResourceManager.GetString("Filters_ParamRadius", resourceCulture);
            }
        }
        
        public static string Filters_ParamReduceNoise {
            get {
                return ResourceManager.GetString("Filters_ParamReduceNoise", resourceCulture);
            }
        }
        
        public static string Filters_ParamSize {
            get {
                return ResourceManager.GetString("Filters_ParamSize", resourceCulture);
            }
        }
        
        public static string Filters_ParamStrength {
            get {
                return ResourceManager.GetString("Filters_ParamStrength", resourceCulture);
            }
        }
        
        public static string Filters_ParamThreshold {
            get {
                return ResourceManager.GetString("Filters_ParamThreshold", resourceCulture);
            }
        }
        
        public static string Filters_ParamVariance {
            get {
                return ResourceManager.GetString("Filters_ParamVariance", resourceCulture);
            }
        }
        
        public static string Filters_ParamVertical {
            get {
                return ResourceManager.GetString("Filters_ParamVertical", resourceCulture);
            }
        }
        
        public static string Filters_ParamWavelength {
            get {
                return ResourceManager.GetString("Filters_ParamWavelength", resourceCulture);
            }
        }
        
        public static string Filters_Pinch {
            get {
                return ResourceManager.GetString("Filters_Pinch", resourceCulture);
            }
        }
        
        public static string Filters_Pointillize {
            get {
                return ResourceManager.GetString("Filters_Pointillize", resourceCulture);
            }
        }
        
        public static string Filters_PolarCoordinates {
            get {
                return ResourceManager.GetString("Filters_PolarCoordinates", resourceCulture);
            }
        }
        
        public static string Filters_RadialBlur {
            get {
                return ResourceManager.GetString("Filters_RadialBlur", resourceCulture);
            }
        }
        
        public static string Filters_ReduceNoise {
            get {
                return ResourceManager.GetString("Filters_ReduceNoise", resourceCulture);
            }
        }
        
        public static string Filters_Ripple {
            get {
                return ResourceManager.GetString("Filters_Ripple", resourceCulture);
            }
        }
        
        public static string Filters_Sharpen {
            get {
                return ResourceManager.GetString("Filters_Sharpen", resourceCulture);
            }
        }
        
        public static string Filters_SharpenEdges {
            get {
                return ResourceManager.GetString("Filters_SharpenEdges", resourceCulture);
            }
        }
        
        public static string Filters_SharpenMore {
            get {
                return ResourceManager.GetString("Filters_SharpenMore", resourceCulture);
            }
        }
        
        public static string Filters_SmartSharpen {
            get {
                return ResourceManager.GetString("Filters_SmartSharpen", resourceCulture);
            }
        }
        
        public static string Filters_Solarize {
            get {
                return ResourceManager.GetString("Filters_Solarize", resourceCulture);
            }
        }
        
        public static string Filters_Spherize {
            get {
                return ResourceManager.GetString("Filters_Spherize", resourceCulture);
            }
        }
        
        public static string Filters_SurfaceBlur {
            get {
                return ResourceManager.GetString("Filters_SurfaceBlur", resourceCulture);
            }
        }
        
        public static string Filters_Tiles {
            get {
                return ResourceManager.GetString("Filters_Tiles", resourceCulture);
            }
        }
        
        public static string Filters_Twirl {
            get {
                return ResourceManager.GetString("Filters_Twirl", resourceCulture);
            }
        }
        
        public static string Filters_UnsharpMask {
            get {
                return ResourceManager.GetString("Filters_UnsharpMask", resourceCulture);
            }
        }
        
        public static string Filters_Wave {
            get {
                return ResourceManager.GetString("Filters_Wave", resourceCulture);
            }
        }
        
        public static string FrameTool_ClearFrame {
            get {
                return ResourceManager.GetString("FrameTool_ClearFrame", resourceCulture);
            }
        }
        
        public static string FrameTool_ClearFrameContent {
            get {
                return ResourceManager.GetString("FrameTool_ClearFrameContent", resourceCulture);
            }
        }
        
        public static string FrameTool_EllipticalTip {
            get {
                return ResourceManager.GetString("FrameTool_EllipticalTip", resourceCulture);
            }
        }
        
        public static string FrameTool_FrameNumber {
            get {
                return ResourceManager.GetString("FrameTool_FrameNumber", resourceCulture);
            }
        }
        
        public static string FrameTool_Hint {
            get {
                return ResourceManager.GetString("FrameTool_Hint", resourceCulture);
            }
        }
        
        public static string FrameTool_Name {
            get {
                return ResourceManager.GetString("FrameTool_Name", resourceCulture);
            }
        }
        
        public static string FrameTool_PlaceImageTip {
            get {
                return ResourceManager.GetString("FrameTool_PlaceImageTip", resourceCulture);
            }
        }
        
        public static string FrameTool_RectangularTip {
            get {
                return ResourceManager.GetString("FrameTool_RectangularTip", resourceCulture);
            }
        }
        
        public static string GradientEditorDialog_AddStop {
            get {
                return ResourceManager.GetString("GradientEditorDialog_AddStop", resourceCulture);
            }
        }
        
        public static string GradientEditorDialog_Custom {
            get {
                return ResourceManager.GetString("GradientEditorDialog_Custom", resourceCulture);
            }
        }
        
        public static string GradientEditorDialog_Location {
            get {
                return ResourceManager.GetString("GradientEditorDialog_Location", resourceCulture);
            }
        }
        
        public static string GradientEditorDialog_Presets {
            get {
                return ResourceManager.GetString("GradientEditorDialog_Presets", resourceCulture);
            }
        }
        
        public static string GradientEditorDialog_StopColor {
            get {
                return ResourceManager.GetString("GradientEditorDialog_StopColor", resourceCulture);
            }
        }
        
        public static string GradientEditorDialog_Title {
            get {
                return ResourceManager.GetString("GradientEditorDialog_Title", resourceCulture);
            }
        }
        
        public static string HdrToning_PresetDefault {
            get {
                return ResourceManager.GetString("HdrToning_PresetDefault", resourceCulture);
            }
        }
        
        public static string HdrToning_PresetFlat {
            get {
                return ResourceManager.GetString("HdrToning_PresetFlat", resourceCulture);
            }
        }
        
        public static string HdrToning_PresetMonochromatic {
            get {
                return ResourceManager.GetString("HdrToning_PresetMonochromatic", resourceCulture);
            }
        }
        
        public static string HdrToning_PresetPhotorealistic {
            get {
                return ResourceManager.GetString("HdrToning_PresetPhotorealistic", resourceCulture);
            }
        }
        
        public static string HdrToning_PresetSaturated {
            get {
                return ResourceManager.GetString("HdrToning_PresetSaturated", resourceCulture);
            }
        }
        
        public static string HdrToning_PresetSurrealistic {
            get {
                return ResourceManager.GetString("HdrToning_PresetSurrealistic", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_Advanced {
            get {
                return ResourceManager.GetString("HdrToningEditor_Advanced", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_DetailColon {
            get {
                return ResourceManager.GetString("HdrToningEditor_DetailColon", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_EdgeGlow {
            get {
                return ResourceManager.GetString("HdrToningEditor_EdgeGlow", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_EqualizeHistogram {
            get {
                return ResourceManager.GetString("HdrToningEditor_EqualizeHistogram", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_ExposureAndGamma {
            get {
                return ResourceManager.GetString("HdrToningEditor_ExposureAndGamma", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_HighlightColon {
            get {
                return ResourceManager.GetString("HdrToningEditor_HighlightColon", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_HighlightCompression {
            get {
                return ResourceManager.GetString("HdrToningEditor_HighlightCompression", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_LocalAdaptation {
            get {
                return ResourceManager.GetString("HdrToningEditor_LocalAdaptation", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_MethodColon {
            get {
                return ResourceManager.GetString("HdrToningEditor_MethodColon", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_NoOptions {
            get {
                return ResourceManager.GetString("HdrToningEditor_NoOptions", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_PresetColon {
            get {
                return ResourceManager.GetString("HdrToningEditor_PresetColon", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_RadiusColon {
            get {
                return ResourceManager.GetString("HdrToningEditor_RadiusColon", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_ResetCurve {
            get {
                return ResourceManager.GetString("HdrToningEditor_ResetCurve", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_ShadowColon {
            get {
                return ResourceManager.GetString("HdrToningEditor_ShadowColon", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_SmoothEdges {
            get {
                return ResourceManager.GetString("HdrToningEditor_SmoothEdges", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_StrengthColon {
            get {
                return ResourceManager.GetString("HdrToningEditor_StrengthColon", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_ToneAndDetail {
            get {
                return ResourceManager.GetString("HdrToningEditor_ToneAndDetail", resourceCulture);
            }
        }
        
        public static string HdrToningEditor_ToningCurveAndHistogram {
            get {
                return ResourceManager.GetString("HdrToningEditor_ToningCurveAndHistogram", resourceCulture);
            }
        }
        
        public static string History_SnapshotNumber {
            get {
                return ResourceManager.GetString("History_SnapshotNumber", resourceCulture);
            }
        }
        
        public static string HistoryBrushTools_AreaColon {
            get {
                return ResourceManager.GetString("HistoryBrushTools_AreaColon", resourceCulture);
            }
        }
        
        public static string HistoryBrushTools_ArtHistoryBrushHint {
            get {
                return ResourceManager.GetString("HistoryBrushTools_ArtHistoryBrushHint", resourceCulture);
            }
        }
        
        public static string HistoryBrushTools_ArtHistoryBrushTool {
            get {
                return ResourceManager.GetString("HistoryBrushTools_ArtHistoryBrushTool", resourceCulture);
            }
        }
        
        public static string HistoryBrushTools_CanvasSizeMismatch {
            get {
                return ResourceManager.GetString("HistoryBrushTools_CanvasSizeMismatch", resourceCulture);
            }
        }
        
        public static string HistoryBrushTools_HistoryBrushHint {
            get {
                return ResourceManager.GetString("HistoryBrushTools_HistoryBrushHint", resourceCulture);
            }
        }
        
        public static string HistoryBrushTools_HistoryBrushTool {
            get {
                return ResourceManager.GetString("HistoryBrushTools_HistoryBrushTool", resourceCulture);
            }
        }
        
        public static string HistoryBrushTools_SetSourceFirst {
            get {
                return ResourceManager.GetString("HistoryBrushTools_SetSourceFirst", resourceCulture);
            }
        }
        
        public static string HistoryPanel_DeleteSnapshot {
            get {
                return ResourceManager.GetString("HistoryPanel_DeleteSnapshot", resourceCulture);
            }
        }
        
        public static string HistoryPanel_DeleteStatesTip {
            get {
                return ResourceManager.GetString("HistoryPanel_DeleteStatesTip", resourceCulture);
            }
        }
        
        public static string HistoryPanel_HistoryBrushSourceTip {
            get {
                return ResourceManager.GetString("HistoryPanel_HistoryBrushSourceTip", resourceCulture);
            }
        }
        
        public static string HistoryPanel_NewDocumentTip {
            get {
                return ResourceManager.GetString("HistoryPanel_NewDocumentTip", resourceCulture);
            }
        }
        
        public static string HistoryPanel_NewSnapshotTip {
            get {
                return ResourceManager.GetString("HistoryPanel_NewSnapshotTip", resourceCulture);
            }
        }
        
        public static string HistoryPanel_RenameSnapshot {
            get {
                return ResourceManager.GetString("HistoryPanel_RenameSnapshot", resourceCulture);
            }
        }
        
        public static string HistoryPanel_RenameSnapshotEllipsis {
            get {
                return ResourceManager.GetString("HistoryPanel_RenameSnapshotEllipsis", resourceCulture);
            }
        }
        
        public static string ImageIO_AllSupportedImages {
            get {
                return ResourceManager.GetString("ImageIO_AllSupportedImages", resourceCulture);
            }
        }
        
        public static string ImageIO_CouldNotOpenReason {
            get {
                return ResourceManager.GetString("ImageIO_CouldNotOpenReason", resourceCulture);
            }
        }
        
        public static string ImageIO_FileDoesNotExist {
            get {
                return ResourceManager.GetString("ImageIO_FileDoesNotExist", resourceCulture);
            }
        }
        
        public static string ImageIO_InvalidProject {
            get {
                return ResourceManager.GetString("ImageIO_InvalidProject", resourceCulture);
            }
        }
        
        public static string ImageIO_ProjectFormat {
            get {
                return ResourceManager.GetString("ImageIO_ProjectFormat", resourceCulture);
            }
        }
        
        public static string ImageIO_TiffRequiresWindows {
            get {
                return ResourceManager.GetString("ImageIO_TiffRequiresWindows", resourceCulture);
            }
        }
        
        public static string ImageIO_UnsupportedImage {
            get {
                return ResourceManager.GetString("ImageIO_UnsupportedImage", resourceCulture);
            }
        }
        
        public static string ImageIO_WebPEncodingFailed {
            get {
                return ResourceManager.GetString("ImageIO_WebPEncodingFailed", resourceCulture);
            }
        }
        
        public static string ImageSizeDialog_ConstrainProportions {
            get {
                return ResourceManager.GetString("ImageSizeDialog_ConstrainProportions", resourceCulture);
            }
        }
        
        public static string ImageSizeDialog_PercentColon {
            get {
                return ResourceManager.GetString("ImageSizeDialog_PercentColon", resourceCulture);
            }
        }
        
        public static string ImageSizeDialog_ResampleColon {
            get {
                return ResourceManager.GetString("ImageSizeDialog_ResampleColon", resourceCulture);
            }
        }
        
        public static string LassoTools_FrequencyColon {
            get {
                return ResourceManager.GetString("LassoTools_FrequencyColon", resourceCulture);
            }
        }
        
        public static string LassoTools_LassoHint {
            get {
                return ResourceManager.GetString("LassoTools_LassoHint", resourceCulture);
            }
        }
        
        public static string LassoTools_LassoTool {
            get {
                return ResourceManager.GetString("LassoTools_LassoTool", resourceCulture);
            }
        }
        
        public static string LassoTools_MagneticLasso {
            get {
                return ResourceManager.GetString("LassoTools_MagneticLasso", resourceCulture);
            }
        }
        
        public static string LassoTools_MagneticLassoHint {
            get {
                return ResourceManager.GetString("LassoTools_MagneticLassoHint", resourceCulture);
            }
        }
        
        public static string LassoTools_MagneticLassoTool {
            get {
                return ResourceManager.GetString("LassoTools_MagneticLassoTool", resourceCulture);
            }
        }
        
        public static string LassoTools_PolygonalLasso {
            get {
                return ResourceManager.GetString("LassoTools_PolygonalLasso", resourceCulture);
            }
        }
        
        public static string LassoTools_PolygonalLassoHint {
            get {
                return ResourceManager.GetString("LassoTools_PolygonalLassoHint", resourceCulture);
            }
        }
        
        public static string LassoTools_PolygonalLassoTool {
            get {
                return ResourceManager.GetString("LassoTools_PolygonalLassoTool", resourceCulture);
            }
        }
        
        public static string LayerNames_Background {
            get {
                return ResourceManager.GetString("LayerNames_Background", resourceCulture);
            }
        }
        
        public static string LayerNames_Copy {
            get {
                return ResourceManager.GetString("LayerNames_Copy", resourceCulture);
            }
        }
        
        public static string LayerNames_Layer0 {
            get {
                return ResourceManager.GetString("LayerNames_Layer0", resourceCulture);
            }
        }
        
        public static string LayerNames_LayerSet1 {
            get {
                return ResourceManager.GetString("LayerNames_LayerSet1", resourceCulture);
            }
        }
        
        public static string LayerNames_NewTypeLayer {
            get {
                return ResourceManager.GetString("LayerNames_NewTypeLayer", resourceCulture);
            }
        }
        
        public static string LayerNames_Text {
            get {
                return ResourceManager.GetString("LayerNames_Text", resourceCulture);
            }
        }
        
        public static string LayersPanel_AddLayerMaskTip {
            get {
                return ResourceManager.GetString("LayersPanel_AddLayerMaskTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_AddLayerStyleTip {
            get {
                return ResourceManager.GetString("LayersPanel_AddLayerStyleTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_BlendingChange {
            get {
                return ResourceManager.GetString("LayersPanel_BlendingChange", resourceCulture);
            }
        }
        
        public static string LayersPanel_BlendingOptionsEllipsis {
            get {
                return ResourceManager.GetString("LayersPanel_BlendingOptionsEllipsis", resourceCulture);
            }
        }
        
        public static string LayersPanel_ChangeLayerLock {
            get {
                return ResourceManager.GetString("LayersPanel_ChangeLayerLock", resourceCulture);
            }
        }
        
        public static string LayersPanel_DeleteLayerTip {
            get {
                return ResourceManager.GetString("LayersPanel_DeleteLayerTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_DuplicateLayerEllipsis {
            get {
                return ResourceManager.GetString("LayersPanel_DuplicateLayerEllipsis", resourceCulture);
            }
        }
        
        public static string LayersPanel_FillOpacityChange {
            get {
                return ResourceManager.GetString("LayersPanel_FillOpacityChange", resourceCulture);
            }
        }
        
        public static string LayersPanel_FullyLockedTip {
            get {
                return ResourceManager.GetString("LayersPanel_FullyLockedTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_GroupFromLayersEllipsis {
            get {
                return ResourceManager.GetString("LayersPanel_GroupFromLayersEllipsis", resourceCulture);
            }
        }
        
        public static string LayersPanel_HideLayer {
            get {
                return ResourceManager.GetString("LayersPanel_HideLayer", resourceCulture);
            }
        }
        
        public static string LayersPanel_LayerPropertiesEllipsis {
            get {
                return ResourceManager.GetString("LayersPanel_LayerPropertiesEllipsis", resourceCulture);
            }
        }
        
        public static string LayersPanel_LinkTip {
            get {
                return ResourceManager.GetString("LayersPanel_LinkTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_LockAll {
            get {
                return ResourceManager.GetString("LayersPanel_LockAll", resourceCulture);
            }
        }
        
        public static string LayersPanel_LockColon {
            get {
                return ResourceManager.GetString("LayersPanel_LockColon", resourceCulture);
            }
        }
        
        public static string LayersPanel_LockImagePixels {
            get {
                return ResourceManager.GetString("LayersPanel_LockImagePixels", resourceCulture);
            }
        }
        
        public static string LayersPanel_LockPosition {
            get {
                return ResourceManager.GetString("LayersPanel_LockPosition", resourceCulture);
            }
        }
        
        public static string LayersPanel_LockTransparentPixels {
            get {
                return ResourceManager.GetString("LayersPanel_LockTransparentPixels", resourceCulture);
            }
        }
        
        public static string LayersPanel_MaskThumbnailTip {
            get {
                return ResourceManager.GetString("LayersPanel_MaskThumbnailTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_NewFillOrAdjustmentTip {
            get {
                return ResourceManager.GetString("LayersPanel_NewFillOrAdjustmentTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_NewGroupTip {
            get {
                return ResourceManager.GetString("LayersPanel_NewGroupTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_NewLayerTip {
            get {
                return ResourceManager.GetString("LayersPanel_NewLayerTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_OpacityChange {
            get {
                return ResourceManager.GetString("LayersPanel_OpacityChange", resourceCulture);
            }
        }
        
        public static string LayersPanel_PartiallyLockedTip {
            get {
                return ResourceManager.GetString("LayersPanel_PartiallyLockedTip", resourceCulture);
            }
        }
        
        public static string LayersPanel_ShowLayer {
            get {
                return ResourceManager.GetString("LayersPanel_ShowLayer", resourceCulture);
            }
        }
        
        public static string LayersPanel_ToggleVisibilityTip {
            get {
                return ResourceManager.GetString("LayersPanel_ToggleVisibilityTip", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_AngleColon {
            get {
                return ResourceManager.GetString("LayerStyleDialog_AngleColon", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_BlendingOptions {
            get {
                return ResourceManager.GetString("LayerStyleDialog_BlendingOptions", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_BlendModeColon {
            get {
                return ResourceManager.GetString("LayerStyleDialog_BlendModeColon", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_ColorOverlay {
            get {
                return ResourceManager.GetString("LayerStyleDialog_ColorOverlay", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_DistanceColon {
            get {
                return ResourceManager.GetString("LayerStyleDialog_DistanceColon", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_DropShadow {
            get {
                return ResourceManager.GetString("LayerStyleDialog_DropShadow", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_FillOpacityColon {
            get {
                return ResourceManager.GetString("LayerStyleDialog_FillOpacityColon", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_GlowColor {
            get {
                return ResourceManager.GetString("LayerStyleDialog_GlowColor", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_InnerShadow {
            get {
                return ResourceManager.GetString("LayerStyleDialog_InnerShadow", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_InnerShadowColor {
            get {
                return ResourceManager.GetString("LayerStyleDialog_InnerShadowColor", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_OuterGlow {
            get {
                return ResourceManager.GetString("LayerStyleDialog_OuterGlow", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_OverlayColor {
            get {
                return ResourceManager.GetString("LayerStyleDialog_OverlayColor", resourceCulture);
            }
        }
        
        public static string LayerStyleDialog_PositionColon {
            get {
                return ResourceManager.GetString("LayerStyleDialog_PositionColon", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
