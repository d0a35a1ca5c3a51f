/*
 * Pairs a position value with an Avalonia bitmap as an immutable record.
 */
using Avalonia.Media.Imaging;

namespace VelveVik.Tools
{
    public sealed record VideoTrimmerThumbnail(double Position, Bitmap Image);
}
