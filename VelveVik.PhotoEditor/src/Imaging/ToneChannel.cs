namespace VelveVik.PhotoEditor.Imaging
{
    /// <summary>
    /// Curve channels; the value is the index into AdjustmentSettings.Curves.
    /// </summary>
    public enum ToneChannel
    {
        Master,
        Red,
        Green,
        Blue,
    }
}
