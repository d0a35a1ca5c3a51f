using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sdcb.SimdCodecs.Gif;
using SkiaSharp;
using VelveVik.HelpersLib;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.Core;

/// <summary>
/// Every file the pixel editor reads or writes: .sxpixel projects, images (an animated GIF or WebP
/// opens as frames), animated GIF and PNG, frame sequences and sprite sheets.
/// </summary>
/// <remarks>
/// A project is a zip holding <c>sprite.json</c> (layer tree, cels, frames, tags, slices, palette)
/// and one PNG per distinct cel image and per tileset, so linked cels stay one image.
/// </remarks>
public static class SpriteFile
{
    private const string ProjectExtension = ".sxpixel";
    private const string ProjectEntry = "sprite.json";
    private const string ProjectFormat = "sxpixel";
    private const int TilesetColumns = 16;

    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        Converters = { new StringEnumConverter() },
    };

    public static string[] ImageExtensions { get; } = [".png", ".gif", ".webp", ".jpg", ".jpeg", ".bmp"];

    public static bool IsProject(string path) =>
        Path.GetExtension(path).Equals(ProjectExtension, StringComparison.OrdinalIgnoreCase);

    public static bool IsSupported(string path) =>
        IsProject(path) || ImageExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A project, or an image as a one-layer sprite (one frame per frame of an animation). The sprite
    /// remembers the path so saving goes back to it.
    /// </summary>
    public static Sprite Load(string path, string? layerName = null)
    {
        Sprite sprite = IsProject(path) ? LoadProject(path) : LoadImage(path, layerName ?? Strings.Layer_DefaultName);
        sprite.FilePath = path;
        return sprite;
    }

    private static Sprite LoadImage(string path, string layerName)
    {
        using SKData data = SKData.Create(path) ?? throw new FileNotFoundException(null, path);
        using SKCodec codec = SKCodec.Create(data) ?? throw new InvalidDataException(Path.GetFileName(path));
        int width = codec.Info.Width, height = codec.Info.Height;
        if (width > Sprite.MaxSize || height > Sprite.MaxSize)
        {
            throw new InvalidDataException(string.Format(Strings.Message_TooLarge, Sprite.MaxSize));
        }

        string title = Path.GetFileNameWithoutExtension(path);
        SKCodecFrameInfo[] frames = codec.FrameInfo;
        if (frames.Length <= 1)
        {
            return Sprite.FromBuffer(Decode(codec, new SKCodecOptions(0)), title, layerName);
        }

        // Each animation frame is decoded onto a copy of the frame it builds on, so every cel is
        // the whole picture as a viewer shows it.
        var sprite = new Sprite(width, height) { Title = title };
        var layer = new PixelLayer { Name = layerName };
        var buffers = new PixelBuffer[frames.Length];
        var timing = new List<FrameInfo>();
        for (int i = 0; i < frames.Length; i++)
        {
            int prior = frames[i].RequiredFrame;
            buffers[i] = prior >= 0 && prior < i ? buffers[prior].Clone() : new PixelBuffer(width, height);
            Decode(codec, new SKCodecOptions(i, prior < i ? prior : -1), buffers[i]);
            layer.Cels.Add(buffers[i].IsEmpty ? null : new Cel(new CelImage(buffers[i])));
            // A delay of 0 is shown as 100 ms by browsers; the editor does the same.
            timing.Add(new FrameInfo { Duration = frames[i].Duration > 0 ? frames[i].Duration : 100 });
        }

        var root = new GroupLayer();
        layer.Parent = root;
        root.Children.Add(layer);
        sprite.Adopt(root, timing, []);
        return sprite;
    }

    /// <summary>Decodes straight to unpremultiplied pixels, so PNG colours under partial alpha come back exactly.</summary>
    private static unsafe PixelBuffer Decode(SKCodec codec, SKCodecOptions options, PixelBuffer? into = null)
    {
        var buffer = into ?? new PixelBuffer(codec.Info.Width, codec.Info.Height);
        var info = new SKImageInfo(buffer.Width, buffer.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
        SKCodecResult result;
        fixed (uint* pixels = buffer.Pixels)
        {
            result = codec.GetPixels(info, (IntPtr)pixels, buffer.Width * 4, options);
        }

        // A truncated file still gives the rows it has.
        if (result is not (SKCodecResult.Success or SKCodecResult.IncompleteInput))
        {
            throw new InvalidDataException(result.ToString());
        }

        return buffer;
    }

    private static PixelBuffer DecodePng(byte[] bytes)
    {
        using SKData data = SKData.CreateCopy(bytes);
        using SKCodec codec = SKCodec.Create(data) ?? throw new InvalidDataException();
        return Decode(codec, new SKCodecOptions(0));
    }

    public static Sprite LoadProject(string path)
    {
        using ZipArchive zip = ZipFile.OpenRead(path);
        byte[] Read(string name)
        {
            ZipArchiveEntry entry = zip.GetEntry(name) ?? throw new InvalidDataException(name);
            using Stream stream = entry.Open();
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }

        ProjectData data = JsonConvert.DeserializeObject<ProjectData>(Encoding.UTF8.GetString(Read(ProjectEntry)), JsonSettings)
                           ?? throw new InvalidDataException();
        if (data.Format != ProjectFormat)
        {
            throw new InvalidDataException(Path.GetFileName(path));
        }

        var sprite = new Sprite(data.Width, data.Height) { Title = Path.GetFileNameWithoutExtension(path) };
        var images = new CelImage?[data.Images.Count];
        CelImage Image(int index)
        {
            if (images[index] is { } known)
            {
                return known;
            }

            ImageData image = data.Images[index];
            var loaded = new CelImage(DecodePng(Read(image.File))) { Map = image.Map };
            // A tilemap cel saved in step with its map stays so, and Tilemaps.Sync leaves it be.
            if (image.Rendered)
            {
                loaded.Rendered = loaded.Buffer;
            }

            return images[index] = loaded;
        }

        var tilesets = new Tileset[data.Tilesets.Count];
        for (int i = 0; i < tilesets.Length; i++)
        {
            TilesetData set = data.Tilesets[i];
            tilesets[i] = new Tileset(set.TileWidth, set.TileHeight);
            PixelBuffer atlas = DecodePng(Read(set.File));
            // Slot zero is created empty by the tileset itself.
            for (int t = 1; t < set.Count; t++)
            {
                PixelBuffer tile = atlas.Crop(SKRectI.Create(t % TilesetColumns * set.TileWidth, t / TilesetColumns * set.TileHeight, set.TileWidth, set.TileHeight));
                tile.Frozen = true;
                tilesets[i].Tiles.Add(tile);
            }
        }

        Layer Build(LayerData layer)
        {
            Layer result;
            if (layer.Children is { } children)
            {
                var group = new GroupLayer { Collapsed = layer.Collapsed };
                foreach (LayerData child in children)
                {
                    Layer built = Build(child);
                    built.Parent = group;
                    group.Children.Add(built);
                }

                result = group;
            }
            else
            {
                var pixel = new PixelLayer { IsReference = layer.Reference, Tileset = layer.Tileset is int t ? tilesets[t] : null };
                foreach (CelData? cel in layer.Cels ?? [])
                {
                    pixel.Cels.Add(cel is null ? null : new Cel(Image(cel.Image)) { Opacity = cel.Opacity });
                }

                result = pixel;
            }

            result.Name = layer.Name;
            result.Visible = layer.Visible;
            result.Locked = layer.Locked;
            result.Opacity = layer.Opacity;
            result.Blend = layer.Blend;
            return result;
        }

        var root = (GroupLayer)Build(data.Root);
        sprite.Adopt(root, [.. data.Durations.Select(d => new FrameInfo { Duration = d })], data.Tags,
            [.. data.Slices.Select(s => s.ToSlice())]);
        sprite.Palette = data.Palette;
        return sprite;
    }

    /// <summary>Writes the whole sprite as a project. The sprite itself is only read, never changed.</summary>
    public static void SaveProject(Sprite sprite, string path)
    {
        using FileStream stream = File.Create(path);
        using var zip = new ZipArchive(stream, ZipArchiveMode.Create);
        void Write(string name, byte[] bytes, CompressionLevel level)
        {
            using Stream entry = zip.CreateEntry(name, level).Open();
            entry.Write(bytes);
        }

        var data = new ProjectData
        {
            Width = sprite.Width,
            Height = sprite.Height,
            Durations = [.. sprite.Frames.Select(f => f.Duration)],
            Tags = [.. sprite.Tags.Select(t => t.Clone())],
            Slices = [.. sprite.Slices.Select(SliceData.From)],
            Palette = [.. sprite.Palette],
        };
        // Keyed by reference: cels sharing one image (links) share one entry.
        var images = new Dictionary<CelImage, int>();
        var tilesets = new Dictionary<Tileset, int>();

        LayerData Save(Layer layer)
        {
            var result = new LayerData
            {
                Name = layer.Name,
                Visible = layer.Visible,
                Locked = layer.Locked,
                Opacity = layer.Opacity,
                Blend = layer.Blend,
            };
            if (layer is GroupLayer group)
            {
                result.Collapsed = group.Collapsed;
                result.Children = [.. group.Children.Select(Save)];
                return result;
            }

            var pixel = (PixelLayer)layer;
            result.Reference = pixel.IsReference;
            if (pixel.Tileset is { } set)
            {
                if (!tilesets.TryGetValue(set, out int index))
                {
                    index = tilesets[set] = data.Tilesets.Count;
                    string file = $"tilesets/{index}.png";
                    var atlas = new PixelBuffer(TilesetColumns * set.TileWidth, (set.Tiles.Count + TilesetColumns - 1) / TilesetColumns * set.TileHeight);
                    for (int t = 0; t < set.Tiles.Count; t++)
                    {
                        atlas.Blit(set.Tiles[t], t % TilesetColumns * set.TileWidth, t / TilesetColumns * set.TileHeight);
                    }

                    Write(file, EncodeImage(atlas, ".png", 100), CompressionLevel.NoCompression);
                    data.Tilesets.Add(new TilesetData { TileWidth = set.TileWidth, TileHeight = set.TileHeight, Count = set.Tiles.Count, File = file });
                }

                result.Tileset = index;
            }

            result.Cels = [];
            foreach (Cel? cel in pixel.Cels)
            {
                if (cel is null)
                {
                    result.Cels.Add(null);
                    continue;
                }

                if (!images.TryGetValue(cel.Image, out int index))
                {
                    index = images[cel.Image] = data.Images.Count;
                    string file = $"images/{index}.png";
                    Write(file, EncodeImage(cel.Buffer, ".png", 100), CompressionLevel.NoCompression);
                    data.Images.Add(new ImageData
                    {
                        File = file,
                        Map = cel.Image.Map,
                        Rendered = cel.Image.Map is not null && ReferenceEquals(cel.Image.Rendered, cel.Image.Buffer),
                    });
                }

                result.Cels.Add(new CelData { Image = index, Opacity = cel.Opacity });
            }

            return result;
        }

        data.Root = Save(sprite.Root);
        Write(ProjectEntry, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, Formatting.Indented, JsonSettings)), CompressionLevel.Optimal);
    }

    /// <summary>A frame flattened as exported: the chosen layers, scaled by the export scale.</summary>
    private static PixelBuffer Render(Sprite sprite, int frame, ExportOptions options) =>
        Scale(Compositor.Flatten(sprite, frame, false, options.LayerFilter), options);

    private static PixelBuffer Scale(PixelBuffer image, ExportOptions options)
    {
        int scale = Math.Max(1, options.Scale);
        if (scale == 1)
        {
            return image;
        }

        return options.SmoothScale
            ? Effects.Resize(image, image.Width * scale, image.Height * scale, ResizeMethod.Smooth)
            : image.ScaleNearest(image.Width * scale, image.Height * scale);
    }

    /// <summary>The frames to export: the chosen ones, or every frame when none are given.</summary>
    private static List<int> Frames(Sprite sprite, ExportOptions options) =>
        options.Frames.Count > 0 ? options.Frames : [.. Enumerable.Range(0, sprite.Frames.Count)];

    /// <summary>One frame as a still image, in the format the extension names.</summary>
    public static void ExportImage(Sprite sprite, string path, int frame, ExportOptions options, int quality = 95)
    {
        File.WriteAllBytes(path, EncodeImage(Render(sprite, frame, options), Path.GetExtension(path), quality));
    }

    /// <summary>
    /// Encodes to PNG, WebP (lossless, so it keeps pixel art exact), JPEG (flattened on white),
    /// GIF (at most 256 colours, alpha below half transparent) or BMP.
    /// </summary>
    public static byte[] EncodeImage(PixelBuffer image, string extension, int quality)
    {
        switch (extension.ToLowerInvariant())
        {
            case ".png":
            case ".apng":
            {
                using SKBitmap bitmap = image.ToBitmap();
                using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                return data.ToArray();
            }
            case ".webp":
            {
                using SKBitmap bitmap = image.ToBitmap();
                using SKPixmap pixmap = bitmap.PeekPixels();
                using SKData? data = pixmap.Encode(new SKWebpEncoderOptions(SKWebpEncoderCompression.Lossless, quality));
                return data?.ToArray() ?? throw new NotSupportedException(extension);
            }
            case ".jpg":
            case ".jpeg":
            {
                // JPEG has no alpha, so the image is put on white first.
                var opaque = new PixelBuffer(image.Width, image.Height);
                opaque.Fill(Argb.White);
                opaque.Blit(image, 0, 0, true);
                using SKBitmap bitmap = opaque.ToBitmap();
                using SKData data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality);
                return data.ToArray();
            }
            case ".gif":
            {
                using SKBitmap bitmap = ForGif([image])[0].ToBitmap();
                using var stream = new MemoryStream();
                SkiaImageHelpers.Save(bitmap, stream, SKEncodedImageFormat.Gif, quality);
                return stream.ToArray();
            }
            case ".bmp":
            {
                using SKBitmap bitmap = image.ToBitmap();
                using var stream = new MemoryStream();
                SkiaImageHelpers.SaveBMP(bitmap, stream);
                return stream.ToArray();
            }
            default:
                throw new NotSupportedException(extension);
        }
    }

    /// <summary>
    /// Frames reduced for GIF: 1-bit alpha and one shared palette from Palettes (255 colours beside
    /// the transparent index when there is transparency), so the codec stores them without loss.
    /// </summary>
    private static List<PixelBuffer> ForGif(IReadOnlyList<PixelBuffer> frames)
    {
        bool transparent = frames.Any(f => f.Pixels.Any(p => Argb.A(p) < 128));
        List<uint> palette = Palettes.FromImages(frames, transparent ? 255 : 256);
        return [.. frames.Select(f => Palettes.Remap(f, palette, RemapDither.None, true))];
    }

    /// <summary>An animated GIF of the chosen frames with their delays, looping forever or playing once.</summary>
    public static void ExportGif(Sprite sprite, string path, ExportOptions options, IProgress<float>? progress)
    {
        List<int> frames = Frames(sprite, options);
        var images = new List<PixelBuffer>();
        foreach (int frame in frames)
        {
            images.Add(Render(sprite, frame, options));
            progress?.Report(0.5f * images.Count / frames.Count);
        }

        List<PixelBuffer> reduced = ForGif(images);
        progress?.Report(0.6f);
        var animation = new List<GifAnimationFrame>();
        for (int i = 0; i < reduced.Count; i++)
        {
            animation.Add(new GifAnimationFrame(ToRgba(reduced[i]), TimeSpan.FromMilliseconds(sprite.Frames[frames[i]].Duration)));
        }

        // LoopCount counts plays: 0 loops forever, 1 writes no loop extension.
        File.WriteAllBytes(path, GifEncoder.EncodeAnimation(animation, images[0].Width, images[0].Height, 4,
            new GifEncodeOptions { LoopCount = options.Loop ? 0 : 1, Dither = false }));
        progress?.Report(1f);
    }

    private static byte[] ToRgba(PixelBuffer image)
    {
        var rgba = new byte[image.Pixels.Length * 4];
        for (int i = 0; i < image.Pixels.Length; i++)
        {
            uint p = image.Pixels[i];
            rgba[i * 4] = (byte)(p >> 16);
            rgba[i * 4 + 1] = (byte)(p >> 8);
            rgba[i * 4 + 2] = (byte)p;
            rgba[i * 4 + 3] = (byte)(p >> 24);
        }

        return rgba;
    }

    /// <summary>
    /// An animated PNG: the frames are encoded as ordinary PNGs and their image data re-wrapped, the
    /// first as IDAT (what a plain viewer shows), the rest as fdAT, each after its fcTL.
    /// </summary>
    public static void ExportApng(Sprite sprite, string path, ExportOptions options, IProgress<float>? progress)
    {
        List<int> frames = Frames(sprite, options);
        using var output = new MemoryStream();
        output.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        uint sequence = 0;
        byte[]? header = null;
        for (int i = 0; i < frames.Count; i++)
        {
            PixelBuffer image = Render(sprite, frames[i], options);
            List<(string Type, byte[] Data)> chunks = PngChunks(EncodeImage(image, ".png", 100));
            if (header is null)
            {
                header = chunks[0].Data;
                // The first PNG's header and colour chunks are the file's own; acTL follows IHDR.
                var acTL = new byte[8];
                BinaryPrimitives.WriteUInt32BigEndian(acTL, (uint)frames.Count);
                BinaryPrimitives.WriteUInt32BigEndian(acTL.AsSpan(4), options.Loop ? 0u : 1u);
                WriteChunk(output, "IHDR", header);
                WriteChunk(output, "acTL", acTL);
                foreach ((string type, byte[] data) in chunks.Skip(1).TakeWhile(c => c.Type != "IDAT"))
                {
                    WriteChunk(output, type, data);
                }
            }
            else if (!chunks[0].Data.AsSpan().SequenceEqual(header))
            {
                throw new InvalidDataException("APNG frames differ in format.");
            }

            // fcTL: sequence, size, offset (0, 0), delay as a fraction of a second, no disposal,
            // the frame replaces the canvas.
            var fcTL = new byte[26];
            BinaryPrimitives.WriteUInt32BigEndian(fcTL, sequence++);
            BinaryPrimitives.WriteUInt32BigEndian(fcTL.AsSpan(4), (uint)image.Width);
            BinaryPrimitives.WriteUInt32BigEndian(fcTL.AsSpan(8), (uint)image.Height);
            BinaryPrimitives.WriteUInt16BigEndian(fcTL.AsSpan(20), (ushort)Math.Clamp(sprite.Frames[frames[i]].Duration, 0, ushort.MaxValue));
            BinaryPrimitives.WriteUInt16BigEndian(fcTL.AsSpan(22), 1000);
            WriteChunk(output, "fcTL", fcTL);
            foreach ((_, byte[] data) in chunks.Where(c => c.Type == "IDAT"))
            {
                if (i == 0)
                {
                    WriteChunk(output, "IDAT", data);
                    continue;
                }

                var fdAT = new byte[data.Length + 4];
                BinaryPrimitives.WriteUInt32BigEndian(fdAT, sequence++);
                data.CopyTo(fdAT, 4);
                WriteChunk(output, "fdAT", fdAT);
            }

            progress?.Report((i + 1f) / frames.Count);
        }

        WriteChunk(output, "IEND", []);
        File.WriteAllBytes(path, output.ToArray());
    }

    private static List<(string Type, byte[] Data)> PngChunks(byte[] png)
    {
        var chunks = new List<(string, byte[])>();
        for (int offset = 8; offset + 12 <= png.Length;)
        {
            int length = (int)BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(offset));
            chunks.Add((Encoding.ASCII.GetString(png, offset + 4, 4), png.AsSpan(offset + 8, length).ToArray()));
            offset += length + 12;
        }

        return chunks;
    }

    private static void WriteChunk(Stream output, string type, byte[] data)
    {
        var chunk = new byte[data.Length + 12];
        BinaryPrimitives.WriteUInt32BigEndian(chunk, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
        data.CopyTo(chunk, 8);
        // The CRC covers the type and the data.
        BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(data.Length + 8), Crc32(chunk.AsSpan(4, data.Length + 4)));
        output.Write(chunk);
    }

    private static readonly uint[] CrcTable = [.. Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        return c;
    })];

    private static uint Crc32(ReadOnlySpan<byte> bytes)
    {
        uint crc = 0xFFFFFFFFu;
        foreach (byte b in bytes) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        return crc ^ 0xFFFFFFFFu;
    }

    /// <summary>
    /// One PNG per chosen frame beside <paramref name="path"/>, numbered from 1 in export order:
    /// "walk.png" gives walk_001.png, walk_002.png ...
    /// </summary>
    public static void ExportSequence(Sprite sprite, string path, ExportOptions options)
    {
        List<int> frames = Frames(sprite, options);
        string stem = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, Path.GetFileNameWithoutExtension(path));
        int digits = Math.Max(3, frames.Count.ToString(System.Globalization.CultureInfo.InvariantCulture).Length);
        for (int i = 0; i < frames.Count; i++)
        {
            File.WriteAllBytes($"{stem}_{(i + 1).ToString(new string('0', digits), System.Globalization.CultureInfo.InvariantCulture)}.png",
                EncodeImage(Render(sprite, frames[i], options), ".png", 100));
        }
    }

    /// <summary>
    /// A sheet layout: its size, the distinct images placed on it, and for each exported frame the
    /// image it shows and the part of the sprite that image covers.
    /// </summary>
    public sealed class SheetPlan
    {
        public int Width { get; init; }
        public int Height { get; init; }
        public IReadOnlyList<SheetImage> Images { get; init; } = [];
        public IReadOnlyList<SheetCell> Cells { get; init; } = [];
    }

    /// <summary>Unscaled pixels and where they go on the sheet (scaled).</summary>
    public sealed record SheetImage(PixelBuffer Pixels, SKRectI Rect);

    /// <summary>An exported frame: its image, its sprite frame and the source box (trimmed, unscaled).</summary>
    public sealed record SheetCell(int Image, int Frame, SKRectI Source);

    /// <summary>Lays out the chosen frames: trimmed to their content and merged when identical, if asked.</summary>
    public static SheetPlan PlanSheet(Sprite sprite, ExportOptions options)
    {
        int scale = Math.Max(1, options.Scale), padding = Math.Max(0, options.Padding), spacing = Math.Max(0, options.Spacing);
        var pixels = new List<PixelBuffer>();
        var cells = new List<SheetCell>();
        var rendered = new Dictionary<int, int>();
        var byHash = new Dictionary<int, List<int>>();
        foreach (int frame in Frames(sprite, options))
        {
            // A frame played twice (ping-pong) is only flattened once when merging.
            if (options.MergeDuplicates && rendered.TryGetValue(frame, out int seen))
            {
                cells.Add(cells[seen]);
                continue;
            }

            PixelBuffer flat = Compositor.Flatten(sprite, frame, false, options.LayerFilter);
            // An empty frame trims to a single transparent pixel.
            SKRectI source = options.Trim ? flat.ContentBounds() ?? new SKRectI(0, 0, 1, 1) : flat.Bounds;
            PixelBuffer image = options.Trim ? flat.Crop(source) : flat;
            int index = -1;
            if (options.MergeDuplicates)
            {
                int hash = HashCode.Combine(image.Width, image.Height, Hash(image.Pixels));
                List<int> candidates = byHash.TryGetValue(hash, out List<int>? list) ? list : byHash[hash] = [];
                index = candidates.FirstOrDefault(i => pixels[i].ContentEquals(image), -1);
                if (index < 0)
                {
                    candidates.Add(pixels.Count);
                }

                rendered[frame] = cells.Count;
            }

            if (index < 0)
            {
                index = pixels.Count;
                pixels.Add(image);
            }

            cells.Add(new SheetCell(index, frame, source));
        }

        var rects = new SKRectI[pixels.Count];
        int count = pixels.Count;
        if (count > 0 && options.Layout == SheetLayout.Packed)
        {
            // Shelf packing, tallest first, in rows about as wide as the images' square root.
            int[] order = [.. Enumerable.Range(0, count).OrderByDescending(i => pixels[i].Height).ThenByDescending(i => pixels[i].Width)];
            long area = pixels.Sum(p => (long)(p.Width * scale + spacing) * (p.Height * scale + spacing));
            int rowWidth = Math.Max(pixels.Max(p => p.Width) * scale, (int)Math.Ceiling(Math.Sqrt(area)));
            int x = padding, y = padding, shelf = 0;
            foreach (int i in order)
            {
                int w = pixels[i].Width * scale, h = pixels[i].Height * scale;
                if (x > padding && x + w > padding + rowWidth)
                {
                    x = padding;
                    y += shelf + spacing;
                    shelf = 0;
                }

                rects[i] = SKRectI.Create(x, y, w, h);
                x += w + spacing;
                shelf = Math.Max(shelf, h);
            }
        }
        else if (count > 0)
        {
            // Uniform cells as large as the largest image.
            int cellWidth = pixels.Max(p => p.Width) * scale, cellHeight = pixels.Max(p => p.Height) * scale;
            int columns = options.Layout switch
            {
                SheetLayout.Vertical => 1,
                SheetLayout.Grid => Math.Clamp(options.Columns, 1, count),
                _ => count
            };
            for (int i = 0; i < count; i++)
            {
                rects[i] = SKRectI.Create(padding + i % columns * (cellWidth + spacing), padding + i / columns * (cellHeight + spacing),
                    pixels[i].Width * scale, pixels[i].Height * scale);
            }

            // The sheet holds whole cells, even where the last row is short.
            int rows = (count + columns - 1) / columns;
            return new SheetPlan
            {
                Width = padding * 2 + columns * cellWidth + (columns - 1) * spacing,
                Height = padding * 2 + rows * cellHeight + (rows - 1) * spacing,
                Images = [.. pixels.Select((p, i) => new SheetImage(p, rects[i]))],
                Cells = cells,
            };
        }

        return new SheetPlan
        {
            Width = Math.Max(1, rects.Select(r => r.Right).DefaultIfEmpty(0).Max() + padding),
            Height = Math.Max(1, rects.Select(r => r.Bottom).DefaultIfEmpty(0).Max() + padding),
            Images = [.. pixels.Select((p, i) => new SheetImage(p, rects[i]))],
            Cells = cells,
        };
    }

    private static int Hash(uint[] pixels)
    {
        var hash = new HashCode();
        hash.AddBytes(System.Runtime.InteropServices.MemoryMarshal.AsBytes(pixels.AsSpan()));
        return hash.ToHashCode();
    }

    /// <summary>
    /// Writes the sheet (PNG or WebP by extension) and, when asked, a JSON file beside it with each
    /// frame's rectangle, source box and duration, the tags and the slices.
    /// </summary>
    public static void ExportSheet(Sprite sprite, string path, ExportOptions options)
    {
        SheetPlan plan = PlanSheet(sprite, options);
        var sheet = new PixelBuffer(plan.Width, plan.Height);
        foreach (SheetImage image in plan.Images)
        {
            sheet.Blit(Scale(image.Pixels, options), image.Rect.Left, image.Rect.Top);
        }

        File.WriteAllBytes(path, EncodeImage(sheet, Path.GetExtension(path), 100));
        if (!options.WriteMetadata)
        {
            return;
        }

        int scale = Math.Max(1, options.Scale);
        object Box(SKRectI r) => new { x = r.Left, y = r.Top, w = r.Width, h = r.Height };
        List<int> order = [.. plan.Cells.Select(c => c.Frame)];
        var metadata = new
        {
            frames = plan.Cells.Select((cell, i) => new
            {
                filename = $"{sprite.Title} {cell.Frame}",
                frame = Box(plan.Images[cell.Image].Rect),
                rotated = false,
                trimmed = options.Trim,
                spriteSourceSize = Box(SKRectI.Create(cell.Source.Left * scale, cell.Source.Top * scale, cell.Source.Width * scale, cell.Source.Height * scale)),
                sourceSize = new { w = sprite.Width * scale, h = sprite.Height * scale },
                duration = sprite.Frames[cell.Frame].Duration,
            }),
            meta = new
            {
                app = "VelveVik",
                image = Path.GetFileName(path),
                size = new { w = plan.Width, h = plan.Height },
                scale = scale.ToString(System.Globalization.CultureInfo.InvariantCulture),
                // Tags are given in sheet frame positions; a tag whose frames weren't exported is left out.
                frameTags = sprite.Tags.Where(t => order.Contains(t.From) && order.Contains(t.To)).Select(t => new
                {
                    name = t.Name,
                    from = order.IndexOf(t.From),
                    to = order.LastIndexOf(t.To),
                    direction = t.Direction.ToString(),
                    color = "#" + Argb.ToHex(t.Color),
                    repeat = t.Repeat,
                }),
                slices = sprite.Slices.Select(s => new
                {
                    name = s.Name,
                    color = "#" + Argb.ToHex(s.Color),
                    bounds = Box(SKRectI.Create(s.Bounds.Left * scale, s.Bounds.Top * scale, s.Bounds.Width * scale, s.Bounds.Height * scale)),
                    center = s.Center is SKRectI c ? Box(SKRectI.Create(c.Left * scale, c.Top * scale, c.Width * scale, c.Height * scale)) : null,
                    pivot = s.Pivot is SKPointI p ? new { x = p.X * scale, y = p.Y * scale } : null,
                }),
            },
        };
        File.WriteAllText(Path.ChangeExtension(path, ".json"), JsonConvert.SerializeObject(metadata, Formatting.Indented));
    }

    /// <summary>
    /// Cuts a sheet into frames of one cell each, row by row: cells start after the padding and are
    /// separated by the spacing. Fully transparent cells are left out when <paramref name="skipEmpty"/>.
    /// </summary>
    public static Sprite FromSheet(PixelBuffer sheet, int cellWidth, int cellHeight, int padding, int spacing, bool skipEmpty,
        string title, string layerName, int duration)
    {
        int columns = Math.Max(0, (sheet.Width - padding * 2 + spacing) / (cellWidth + spacing));
        int rows = Math.Max(0, (sheet.Height - padding * 2 + spacing) / (cellHeight + spacing));
        var sprite = new Sprite(cellWidth, cellHeight) { Title = title };
        var layer = new PixelLayer { Name = layerName };
        var frames = new List<FrameInfo>();
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                PixelBuffer cell = sheet.Crop(SKRectI.Create(padding + column * (cellWidth + spacing), padding + row * (cellHeight + spacing), cellWidth, cellHeight));
                if (skipEmpty && cell.IsEmpty)
                {
                    continue;
                }

                layer.Cels.Add(cell.IsEmpty ? null : new Cel(new CelImage(cell)));
                frames.Add(new FrameInfo { Duration = duration });
            }
        }

        var root = new GroupLayer();
        layer.Parent = root;
        root.Children.Add(layer);
        // With no cell at all, Adopt keeps the single empty frame a sprite always has.
        sprite.Adopt(root, frames, []);
        sprite.Frames[0].Duration = duration;
        return sprite;
    }

    private sealed class ProjectData
    {
        public string Format { get; set; } = ProjectFormat;
        public int Version { get; set; } = 1;
        public int Width { get; set; }
        public int Height { get; set; }
        public List<int> Durations { get; set; } = [];
        public LayerData Root { get; set; } = new();
        public List<ImageData> Images { get; set; } = [];
        public List<TilesetData> Tilesets { get; set; } = [];
        public List<Tag> Tags { get; set; } = [];
        public List<SliceData> Slices { get; set; } = [];
        public List<uint> Palette { get; set; } = [];
    }

    /// <summary>A layer; a group has <see cref="Children"/>, a pixel layer <see cref="Cels"/>.</summary>
    private sealed class LayerData
    {
        public string Name { get; set; } = string.Empty;
        public bool Visible { get; set; } = true;
        public bool Locked { get; set; }
        public int Opacity { get; set; } = 255;
        public BlendMode Blend { get; set; }
        public bool Collapsed { get; set; }
        public bool Reference { get; set; }
        public int? Tileset { get; set; }
        public List<CelData?>? Cels { get; set; }
        public List<LayerData>? Children { get; set; }
    }

    private sealed class CelData
    {
        public int Image { get; set; }
        public int Opacity { get; set; } = 255;
    }

    private sealed class ImageData
    {
        public string File { get; set; } = string.Empty;
        public int[]? Map { get; set; }
        public bool Rendered { get; set; }
    }

    private sealed class TilesetData
    {
        public int TileWidth { get; set; }
        public int TileHeight { get; set; }
        public int Count { get; set; }
        public string File { get; set; } = string.Empty;
    }

    /// <summary>A slice with its rectangles as [left, top, right, bottom] and the pivot as [x, y].</summary>
    private sealed class SliceData
    {
        public string Name { get; set; } = string.Empty;
        public int[] Bounds { get; set; } = [];
        public uint Color { get; set; }
        public int[]? Center { get; set; }
        public int[]? Pivot { get; set; }

        public static SliceData From(Slice s) => new()
        {
            Name = s.Name,
            Bounds = [s.Bounds.Left, s.Bounds.Top, s.Bounds.Right, s.Bounds.Bottom],
            Color = s.Color,
            Center = s.Center is SKRectI c ? [c.Left, c.Top, c.Right, c.Bottom] : null,
            Pivot = s.Pivot is SKPointI p ? [p.X, p.Y] : null,
        };

        public Slice ToSlice() => new()
        {
            Name = Name,
            Bounds = new SKRectI(Bounds[0], Bounds[1], Bounds[2], Bounds[3]),
            Color = Color,
            Center = Center is { } c ? new SKRectI(c[0], c[1], c[2], c[3]) : null,
            Pivot = Pivot is { } p ? new SKPointI(p[0], p[1]) : null,
        };
    }
}
