namespace VelveVik.PhotoEditor.UI.Panels
{
    public enum MaskMode
    {
        /// <summary>
        /// Initial mask content: fully revealed, fully hidden, from the selection, or from
        /// transparency.
        /// </summary>
        RevealAll,
        HideAll,
        RevealSelection,
        HideSelection,
        FromTransparency,
        /// <summary>
        /// Switch into editing the existing mask; with no mask, a revealing one is added.
        /// </summary>
        Edit
    }
}
