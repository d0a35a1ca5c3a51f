/*
 * Opens and saves documents. Project files go through ProjectSerializer, while any other image is
 * decoded into a single-layer document. Decoding tries SkiaSharp and, on Windows, falls back to
 * System.Drawing; TIFF uses System.Drawing both for reading and writing. Saving an image flattens
 * the document and encodes it by file extension into a temporary file that replaces the target
 * only after encoding finishes. The Formats table drives the extension checks and the open-dialog
 * filter.
 */
using VelveVik.HelpersLib;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.Json;

namespace VelveVik.PhotoEditor.Core
{
    public sealed record FileFormatInfo(string Name, string[] Extensions, bool CanSave);

    public sealed class DocumentOpenException : Exception
    {
        public DocumentOpenException(string message) : base(message)
        {
        }
    }

    public static class ImageIO
    {
        /// <summary>
        /// CanSave false marks the formats that can only be decoded, here ICO and the HEIF family.
        /// </summary>
        public static IReadOnlyList<FileFormatInfo> Formats { get; } =
        [
            new FileFormatInfo(Strings.ImageIO_ProjectFormat, [".sxpe"], true),
            new FileFormatInfo("PNG", [".png"], true),
            new FileFormatInfo("JPEG", [".jpg", ".jpeg", ".jpe", ".jfif"], true),
            new FileFormatInfo("WebP", [".webp"], true),
            new FileFormatInfo("BMP", [".bmp"], true),
            new FileFormatInfo("GIF", [".gif"], true),
            new FileFormatInfo("TIFF", [".tif", ".tiff"], true),
            new FileFormatInfo("ICO", [".ico"], false),
            // Decodable only
            new FileFormatInfo("HEIF", [".heic", ".heif", ".avif"], false)
        ];

        /// <summary>
        /// This matches the extension of the first Formats entry.
        /// </summary>
        public const string ProjectExtension = ".sxpe";

        /// <summary>
        /// The comparison ignores case, so "photo.SXPE" counts as a project.
        /// </summary>
        public static bool IsProject(string path) => string.Equals(Path.GetExtension(path), ProjectExtension, StringComparison.OrdinalIgnoreCase);

        public static bool IsSupported(string path)
        {
            string extension = Path.GetExtension(path);
            // Path.GetExtension keeps the leading dot and compares without case; a path with no
            // extension yields "" and matches no format.
            return Formats.Any(f => f.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
        }

        public static PhotoDocument Open(string path)
        {
            // A missing file raises FileNotFoundException, not DocumentOpenException.
            if (!File.Exists(path))
                throw new FileNotFoundException(Strings.ImageIO_FileDoesNotExist, path);

            if (IsProject(path))
            {
                PhotoDocument document;
                try
                {
                    document = ProjectSerializer.Load(path);
                }
                catch (DocumentOpenException ex)
                {
                    // The error is wrapped again so the message names the file while keeping the
                    // inner reason.
                    throw new DocumentOpenException(string.Format(Strings.ImageIO_CouldNotOpenReason, Path.GetFileName(path), ex.Message));
                }
                catch (Exception ex) when (ex is InvalidDataException or JsonException or KeyNotFoundException or NotSupportedException or FormatException)
                {
                    // Only the listed parse errors become the generic invalid-project message; any
                    // other exception propagates unchanged.
                    throw new DocumentOpenException(string.Format(Strings.ImageIO_InvalidProject, Path.GetFileName(path)));
                }
                // FilePath is set here after loading, and the title is left as the serializer
                // produced it.
                document.FilePath = path;
                return document;
            }

            using SKBitmap bitmap = DecodeImage(path) ?? throw new DocumentOpenException(string.Format(Strings.ImageIO_UnsupportedImage, Path.GetFileName(path)));
            PhotoDocument doc = FromBitmap(bitmap, Path.GetFileNameWithoutExtension(path));
            doc.FilePath = path;
            // The title is overwritten with the full file name including its extension, replacing
            // the extensionless title passed to FromBitmap.
            doc.Title = Path.GetFileName(path);
            return doc;
        }

        /// <summary>
        /// Decodes an image file. TIFF is decoded through System.Drawing first; any other
        /// decode failure falls back to System.Drawing as well.
        /// </summary>
        public static SKBitmap DecodeImage(string path)
        {
            // The extension is lowercased so the pattern checks below ignore case.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext is ".tif" or ".tiff")
            {
                // For TIFF, System.Drawing is tried first; a null result falls through to the
                // SkiaSharp decode.
                SKBitmap tiff = DecodeWithSystemDrawing(path);
                if (tiff != null)
                    return tiff;
            }

            try
            {
                using FileStream stream = File.OpenRead(path);
                // Only a thrown exception triggers the fallback; a null returned by the decode is
                // passed on as is.
                return SkiaImageHelpers.Decode(stream, true);
            }
            catch (Exception)
            {
                return DecodeWithSystemDrawing(path);
            }
        }

        /// <summary>
        /// Fallback image decode path which re-encodes the image through PNG and decodes with SkiaSharp.
        /// </summary>
        private static SKBitmap DecodeWithSystemDrawing(string path)
        {
            // Off Windows this returns null, so callers treat the file as undecodable.
            if (!OperatingSystem.IsWindows())
                return null;
            try
            {
                using System.Drawing.Image image = System.Drawing.Image.FromFile(path);
                using MemoryStream stream = new MemoryStream();
                // The image is re-encoded as PNG into memory, and the stream is rewound so
                // SkiaSharp reads from the start.
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return SKBitmap.Decode(stream);
            }
            catch (Exception)
            {
                // Any failure here yields null instead of an exception.
                return null;
            }
        }

        public static PhotoDocument FromBitmap(SKBitmap bitmap, string title = null)
        {
            PhotoDocument doc = new PhotoDocument(bitmap.Width, bitmap.Height);
            PixelSurface surface = PixelSurface.FromBitmap(bitmap);
            // A fully opaque image becomes a locked background layer. One pixel with alpha below
            // 255 makes it an ordinary, unlocked layer instead.
            bool opaque = IsOpaque(surface.Bitmap);
            RasterLayer layer = new RasterLayer(opaque ? Strings.LayerNames_Background : Strings.LayerNames_Layer0, surface)
            {
                IsBackground = opaque,
                LockPosition = opaque,
                LockTransparency = opaque
            };
            doc.Root.Add(layer);
            doc.ActiveLayer = layer;
            if (title != null)
                doc.Title = title;
            return doc;
        }

        private static unsafe bool IsOpaque(SKBitmap bitmap)
        {
            // Each pixel is read as a 32-bit value with alpha in its top 8 bits. RowBytes/4
            // handles row padding; for example, 416 row bytes give a stride of 104 pixels even if
            // the width is 100.
            uint* pixels = (uint*)bitmap.GetPixels();
            int rowPixels = bitmap.RowBytes / 4;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    if ((pixels[y * rowPixels + x] >> 24) != 255)
                        return false;
            return true;
        }

        public static void Save(PhotoDocument doc, string path, int quality = 90)
        {
            if (IsProject(path))
            {
                ProjectSerializer.Save(doc, path);
                return;
            }
            using SKBitmap canvas = Compositor.Flatten(doc);
            // The flattened bitmap is disposed once the save returns.
            SaveBitmap(canvas, path, quality);
        }

        public static void SaveBitmap(SKBitmap bitmap, string path, int quality = 90, bool lossless = false)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            // Encoding writes to a sibling temp file, so an existing target is replaced only after
            // the encoder succeeds.
            string tempFile = path + ".tmp";
            try
            {
                using (FileStream stream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    switch (extension)
                    {
                        case ".jpg" or ".jpe" or ".jpeg" or ".jfif":
                            // JPEG stores no alpha, so the image is first composited onto white
                            // and transparent areas come out white.
                            using (SKBitmap opaque = FlattenOnto(bitmap, SKColors.White))
                                SkiaImageHelpers.Save(opaque, stream, SKEncodedImageFormat.Jpeg, quality);
                            break;
                        case ".webp":
                            // The lossless WebP path encodes the pixmap directly and ignores the
                            // quality argument. A null encode result throws.
                            if (lossless)
                            {
                                // Explicit VP8L lossless
                                using SKPixmap pixmap = bitmap.PeekPixels();
                                using SKData data = pixmap.Encode(new SKWebpEncoderOptions(SKWebpEncoderCompression.Lossless, 75)) ?? throw new InvalidOperationException(Strings.ImageIO_WebPEncodingFailed);
                                data.SaveTo(stream);
                            }
                            else
                            {
                                SkiaImageHelpers.Save(bitmap, stream, SKEncodedImageFormat.Webp, quality);
                            }
                            break;
                        case ".bmp":
                            // BMP goes through its own helper rather than the generic encoder.
                            SkiaImageHelpers.SaveBMP(bitmap, stream);
                            break;
                        case ".gif":
                            // GIF is always written at quality 100, whatever quality was
                            // requested.
                            SkiaImageHelpers.Save(bitmap, stream, SKEncodedImageFormat.Gif, 100);
                            break;
                        case ".tif" or ".tiff":
                            SaveTiff(bitmap, stream);
                            break;
                        default:
                            // Any other extension, including .png and ones not listed in Formats,
                            // gets PNG bytes.
                            SkiaImageHelpers.Save(bitmap, stream, SKEncodedImageFormat.Png, 100);
                            break;
                    }
                }
                // Move only after the encoder has closed the file.
                File.Move(tempFile, path, true);
            }
            finally
            {
                // After a successful move the temp file is gone. After a failure its partial data
                // is deleted, and the exception still propagates.
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Saves TIFF through System.Drawing (Windows only), re-encoding the image through PNG first.
        /// </summary>
        private static void SaveTiff(SKBitmap bitmap, Stream stream)
        {
            // TIFF saving throws off Windows instead of silently writing another format.
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException(Strings.ImageIO_TiffRequiresWindows);

            using MemoryStream png = new MemoryStream();
            // PNG serves as the bridge into System.Drawing, and the stream is rewound before it is
            // read back.
            SkiaImageHelpers.Save(bitmap, png, SKEncodedImageFormat.Png, 100);
            png.Position = 0;
            using System.Drawing.Image image = System.Drawing.Image.FromStream(png);
            image.Save(stream, ImageFormat.Tiff);
        }

        public static SKBitmap FlattenOnto(SKBitmap bitmap, SKColor background)
        {
            SKBitmap result = ImageOps.CreateBitmap(bitmap.Width, bitmap.Height);
            using SKCanvas canvas = new SKCanvas(result);
            // The source is drawn at the origin over the solid background, so partly transparent
            // pixels blend with that color.
            canvas.Clear(background);
            canvas.DrawBitmap(bitmap, 0, 0);
            return result;
        }

        public static string BuildOpenFilter()
        {
            // The filter uses the "label|patterns" dialog form, for example "*.sxpe;*.png;*.jpg",
            // and includes the decode-only extensions.
            return "All supported images|" + string.Join(";", Formats.SelectMany(f => f.Extensions).Select(e => "*" + e));
        }
    }
}
