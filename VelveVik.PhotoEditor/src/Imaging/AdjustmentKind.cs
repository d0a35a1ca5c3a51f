/*
 * Declares the twenty colour and tone adjustment kinds. Each member's value is implicit and counts
 * up from zero in the order written, so BrightnessContrast is 0 and ReplaceColor is 19.
 */
namespace VelveVik.PhotoEditor.Imaging
{
    /// <summary>
    /// Non-destructive colour and tone adjustments.
    /// </summary>
    public enum AdjustmentKind
    {
        BrightnessContrast,
        Levels,
        Curves,
        Exposure,
        Vibrance,
        HueSaturation,
        ColorBalance,
        BlackAndWhite,
        PhotoFilter,
        ChannelMixer,
        ColorLookup,
        Invert,
        Posterize,
        Threshold,
        GradientMap,
        SelectiveColor,
        HdrToning,
        Desaturate,
        MatchColor,
        /// <summary>
        /// A member added after this one leaves every earlier value unchanged.
        /// </summary>
        ReplaceColor,
    }
}
