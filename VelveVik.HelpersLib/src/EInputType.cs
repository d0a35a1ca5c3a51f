/*
 * Input sources, with None as 0, so an unset value means None.
 */
namespace VelveVik.HelpersLib
{
    public enum EInputType
    {
        None, Clipboard, FileSystem, Screenshot
    }
}
