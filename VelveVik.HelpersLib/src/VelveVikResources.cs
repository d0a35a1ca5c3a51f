using System.Reflection;
using SkiaSharp;

namespace VelveVik.HelpersLib
{
    public static class VelveVikResources
    {
        private static readonly Lazy<byte[]> iconBytes = new Lazy<byte[]>(CreateIcon);

        /// <summary>
        /// The program's version, from the started program (or this library when there is none).
        /// </summary>
        public static string Version => (Assembly.GetEntryAssembly() ?? typeof(VelveVikResources).Assembly).GetName().Version?.ToString(3) ?? "";

        /// <summary>
        /// The application icon as PNG bytes. Its artwork is missing, so this is a blank
        /// (transparent) placeholder of the icon's size.
        /// </summary>
        public static byte[] IconBytes => iconBytes.Value;

        private static byte[] CreateIcon()
        {
            using SKBitmap bitmap = new SKBitmap(256, 256, SKColorType.Bgra8888, SKAlphaType.Premul);
            bitmap.Erase(SKColors.Transparent);
            using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }
    }
}
