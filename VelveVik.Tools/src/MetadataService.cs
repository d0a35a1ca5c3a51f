using MetadataExtractor;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>One metadata tag as the viewer lists it; values that are web addresses can be opened.</summary>
    public sealed record MetadataEntry(string Name, string Value)
    {
        public bool HasUrl => Url is not null;

        public string? Url => Uri.TryCreate(Value.Trim(), UriKind.Absolute, out Uri? uri) && uri.Scheme is "http" or "https" ? uri.AbsoluteUri : null;
    }

    /// <summary>The tags of one metadata directory (Exif IFD0, XMP, PNG-tEXt ...).</summary>
    public sealed record MetadataGroup(string Name, IReadOnlyList<MetadataEntry> Entries);

    /// <summary>Reads every metadata directory of a file, and rewrites JPEG, PNG and WebP files without their non-essential metadata.</summary>
    public static class MetadataService
    {
        private static readonly string[] PngMetadataChunks = ["tEXt", "iTXt", "zTXt", "eXIf", "tIME"];

        public static IReadOnlyList<MetadataGroup> Read(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(Strings.MetadataService_Selected_file_not_found, filePath);
            }

            return ImageMetadataReader.ReadMetadata(filePath)
                .Select(directory => new MetadataGroup(directory.Name, directory.Tags
                    .Select(tag => new MetadataEntry(tag.Name, tag.Description ?? "")).ToList()))
                .Where(group => group.Entries.Count > 0)
                .ToList();
        }

        public static bool CanStrip(string filePath) => Path.GetExtension(filePath).ToLowerInvariant() is ".jpg" or ".jpeg" or ".jfif" or ".png" or ".webp";

        /// <summary>
        /// Rewrites the file in place. Kept: what the image needs to look the same (JPEG's JFIF and Adobe
        /// segments and ICC profile; PNG's colour chunks; WebP's ICC profile). Dropped: Exif, XMP, comments,
        /// text and time chunks.
        /// </summary>
        public static void Strip(string filePath)
        {
            byte[] data = File.ReadAllBytes(filePath);
            byte[] stripped = Path.GetExtension(filePath).ToLowerInvariant() switch
            {
                ".png" => StripPng(data),
                ".webp" => StripWebp(data),
                _ => StripJpeg(data)
            };
            File.WriteAllBytes(filePath, stripped);
        }

        private static byte[] StripJpeg(byte[] data)
        {
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                throw new InvalidDataException(Strings.MetadataViewModel_Unable_strip);
            }

            using MemoryStream output = new();
            output.Write(data, 0, 2);
            int position = 2;
            while (position + 4 <= data.Length && data[position] == 0xFF)
            {
                byte marker = data[position + 1];
                // Start of scan: the entropy-coded image and everything after it is copied as it is.
                if (marker == 0xDA)
                {
                    break;
                }

                int length = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(position + 2));
                int end = position + 2 + length;
                bool keep = marker switch
                {
                    0xE0 => true,
                    0xE2 => HasPrefix(data, position + 4, "ICC_PROFILE"),
                    0xEE => true,
                    >= 0xE1 and <= 0xEF or 0xFE => false,
                    _ => true
                };
                if (keep)
                {
                    output.Write(data, position, end - position);
                }

                position = end;
            }

            output.Write(data, position, data.Length - position);
            return output.ToArray();
        }

        private static byte[] StripPng(byte[] data)
        {
            using MemoryStream output = new();
            output.Write(data, 0, 8);
            for (int position = 8; position + 12 <= data.Length;)
            {
                int length = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(position));
                string type = Encoding.ASCII.GetString(data, position + 4, 4);
                int size = length + 12;
                if (!PngMetadataChunks.Contains(type))
                {
                    output.Write(data, position, size);
                }

                position += size;
            }

            return output.ToArray();
        }

        private static byte[] StripWebp(byte[] data)
        {
            using MemoryStream output = new();
            output.Write(data, 0, 12);
            for (int position = 12; position + 8 <= data.Length;)
            {
                string type = Encoding.ASCII.GetString(data, position, 4);
                int size = 8 + BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(position + 4));
                size += size & 1;
                if (type is "VP8X")
                {
                    // Clear the Exif (0x08) and XMP (0x04) flags of the extended header.
                    byte[] chunk = data[position..(position + size)];
                    chunk[8] &= 0xF3;
                    output.Write(chunk);
                }
                else if (type is not ("EXIF" or "XMP "))
                {
                    output.Write(data, position, Math.Min(size, data.Length - position));
                }

                position += size;
            }

            byte[] result = output.ToArray();
            BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan(4), result.Length - 8);
            return result;
        }

        private static bool HasPrefix(byte[] data, int offset, string prefix) =>
            offset + prefix.Length <= data.Length && Encoding.ASCII.GetString(data, offset, prefix.Length) == prefix;
    }
}
