/*
 * Two animated image formats; PNG is 0 and is the default value.
 */
namespace VelveVik.HelpersLib
{
    public enum AnimatedImageFormat
    {
        PNG,
        GIF
    }
}
