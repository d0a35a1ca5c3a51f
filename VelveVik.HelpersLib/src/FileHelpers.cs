using System.Buffers;

namespace VelveVik.HelpersLib
{
    public static class FileHelpers
    {
        private static readonly string[] ImageFileExtensions =
            ["png", "jpg", "jpeg", "jpe", "jfif", "gif", "bmp", "ico", "tif", "tiff", "webp", "heic", "heif", "avif"];

        private static readonly string[] TextFileExtensions =
            ["txt", "log", "nfo", "md", "csv", "json", "xml", "html", "htm", "css", "js", "ts", "cs", "c", "cpp", "h", "hpp",
             "java", "py", "php", "sh", "bat", "ps1", "ini", "cfg", "yml", "yaml", "sql"];

        private static readonly SearchValues<char> Letters =
            SearchValues.Create("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ");

        /// <summary>
        /// Returns the extension of a file name or path, or "" when it has none. A short second
        /// extension of letters only (1 to 3 of them, as in "tar.gz") is taken with the last one
        /// when checkSecondExtension is set.
        /// </summary>
        public static string GetFileNameExtension(string filePath, bool includeDot = false, bool checkSecondExtension = true)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return "";
            }

            string fileName = filePath[(filePath.LastIndexOfAny(['/', '\\']) + 1)..];
            int dot = fileName.LastIndexOf('.');

            // A leading dot names a hidden file, not an extension.
            if (dot <= 0 || dot == fileName.Length - 1)
            {
                return "";
            }

            if (checkSecondExtension)
            {
                int secondDot = fileName.LastIndexOf('.', dot - 1);
                int length = dot - secondDot - 1;

                if (secondDot > 0 && length is >= 1 and <= 3 && !fileName.AsSpan(secondDot + 1, length).ContainsAnyExcept(Letters))
                {
                    dot = secondDot;
                }
            }

            return includeDot ? fileName[dot..] : fileName[(dot + 1)..];
        }

        public static void CreateDirectoryFromFilePath(string filePath)
        {
            string? directory = Path.GetDirectoryName(filePath);

            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public static bool IsImageFile(string filePath) => HasExtension(filePath, ImageFileExtensions);

        public static bool IsTextFile(string filePath) => HasExtension(filePath, TextFileExtensions);

        public static bool IsVideoFile(string filePath) => HasExtension(filePath, Enum.GetNames<VideoFileExtensions>());

        /// <summary>
        /// Compares the last extension, ignoring case. A URL is judged by its path, so a query
        /// string or fragment after the file name does not hide the extension.
        /// </summary>
        private static bool HasExtension(string filePath, string[] extensions)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            if (filePath.Contains("://") && Uri.TryCreate(filePath, UriKind.Absolute, out Uri? uri))
            {
                filePath = uri.AbsolutePath;
            }

            string extension = GetFileNameExtension(filePath, false, false);
            return extensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }
    }
}
