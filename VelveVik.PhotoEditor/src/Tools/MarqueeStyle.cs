namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>
    /// The rectangular marquee's Style menu.
    /// </summary>
    public enum MarqueeStyle
    {
        /// <summary>
        /// Values follow declaration order starting at zero.
        /// </summary>
        Normal,
        FixedRatio,
        FixedSize,
    }
}
