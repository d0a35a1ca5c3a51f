namespace VelveVik.PhotoEditor.Imaging
{
    /// <summary>
    /// Processes one dab of a brush stroke.
    /// </summary>
    public delegate void DabProcessor(
        BrushStroke stroke,
        SkiaSharp.SKRectI dabRect,
        float[] alpha,
        SkiaSharp.SKPoint center);

    /// <summary>
    /// Canvas resampling for resize and rotate.
    /// </summary>
    public enum ResampleMethod
    {
        /// <summary>
        /// Values follow declaration order starting at zero.
        /// </summary>
        NearestNeighbor,
        Bilinear,
        Bicubic,
        BicubicSmoother,
        BicubicSharper,
        Lanczos,
    }

    /// <summary>HDR Toning's methods.</summary>
    public enum HdrMethod
    {
        /// <summary>
        /// Values follow declaration order starting at zero.
        /// </summary>
        LocalAdaptation,
        EqualizeHistogram,
        ExposureAndGamma,
        HighlightCompression,
    }

    /// <summary>Selection combine modes.</summary>
    public enum SelectionMode
    {
        /// <summary>
        /// Replace discards the existing selection; the others combine with it.
        /// </summary>
        Replace,
        Add,
        Subtract,
        Intersect,
    }

    /// <summary>How a paint stroke is accumulated.</summary>
    public enum StrokeMode
    {
        /// <summary>
        /// Stamp dabs into a per-stroke mask, then composite the whole stroke over the
        /// layer at the end.
        /// </summary>
        Accumulate,

        /// <summary>
        /// Each dab is written straight onto its destination as it is stamped.
        /// </summary>
        Direct,
    }
}
