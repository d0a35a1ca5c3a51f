namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>
    /// The shape tools' mode selector. Shape renders a layer; Path makes a work path;
    /// Pixels rasterises into the active layer.
    /// </summary>
    public enum ShapeToolMode
    {
        /// <summary>
        /// Values follow declaration order, so keep it stable if persisted.
        /// </summary>
        Shape,
        Path,
        Pixels,
    }
}
