/*
 * Declares three screen modes: Standard 0, FullWithMenu 1, Full 2.
 */
namespace VelveVik.PhotoEditor.UI
{
    public enum ScreenMode
    {
        Standard,
        FullWithMenu,
        Full
    }
}
