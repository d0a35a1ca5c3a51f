namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>
    /// Alignment targets for layers.
    /// </summary>
    public enum LayerAlignment
    {
        /// <summary>
        /// Values follow declaration order starting at zero.
        /// </summary>
        Left,

        HorizontalCenter,

        Right,

        Top,

        VerticalCenter,

        Bottom,
    }
}
