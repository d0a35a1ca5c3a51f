/*
 * Converts a PhotoDocument to and from a zip archive that holds one document.json entry plus
 * numbered PNG entries. Save walks the layer tree recursively and turns each layer into a flat
 * LayerDto. Every bitmap-bearing field in that DTO holds an archive entry name rather than pixels,
 * and the local Add helper writes those PNGs into the same archive. Load reads document.json first
 * and checks its version, then rebuilds layers in the same depth-first order, pulling PNGs by
 * entry name from the still-open archive. Points, rectangles, matrices and colours pass through
 * the converters in Options, so any new property of a SkiaSharp type needs a matching converter.
 */
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace VelveVik.PhotoEditor.Core;

/// <summary>
/// Saves and loads the full layered document as a .spj project archive: layer pixels, effects,
/// tagged text, vector shapes, smart-object recipes, selections, channels and guides.
/// </summary>
public static class ProjectSerializer
{
    /// <summary>
    /// Written into every saved document. Load rejects an archive whose Version is greater than
    /// this value, but reads equal or lower values, including 0 when document.json omits the field.
    /// </summary>
    public const int FormatVersion = 1;

    /// <summary>
    /// Shared by Save and Load so both sides agree on the format. Null properties are skipped when
    /// writing, which keeps the unused per-kind LayerDto fields out of the JSON. When reading,
    /// absent properties keep the DTO initializer defaults. Enums are written as their names, so
    /// renaming an enum member makes older projects unreadable for that value.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = 
        {
            new JsonStringEnumConverter(),
            new ColorConverter(),
            new PointConverter(),
            new SizeConverter(),
            new RectConverter(),
            new RectIConverter(),
            new MatrixConverter()
        }
    };

    /// <summary>
    /// Root object of document.json. Image data such as the selection, channels and layer pixels is
    /// referenced by archive entry name, not embedded. The collections start non-null, so Load can
    /// call AddRange on them even when the JSON omits a list.
    /// </summary>
    private sealed class DocumentDto
    {
        public int Version { get; set; }
        public string Application { get; set; } = "VelveVik Photo editor";
        public int Width { get; set; }
        public int Height { get; set; }
        public float Resolution { get; set; }
        /// <summary>
        /// Position of the active layer in doc.AllLayers order at save time, or -1 when no layer
        /// was active. Load resolves it against the rebuilt tree, so both sides must enumerate
        /// layers in the same order.
        /// </summary>
        public int ActiveLayerIndex { get; set; }
        /// <summary>
        /// Entry name of the selection mask PNG, or null when the document had no selection.
        /// </summary>
        public string? Selection { get; set; }
        public List<LayerDto> Layers { get; set; } = new();
        public List<ChannelDto> Channels { get; set; } = new();
        public List<Guide> Guides { get; set; } = new();
        public List<NoteItem> Notes { get; set; } = new();
        public List<CountItem> Counts { get; set; } = new();
        public List<CountGroup> CountGroups { get; set; } = new();
        public List<ColorSamplerPoint> Samplers { get; set; } = new();
        public List<SliceItem> Slices { get; set; } = new();
        public List<NamedPathDto> Paths { get; set; } = new();
        public PathDto? WorkPath { get; set; }
    }

    /// <summary>
    /// Saved form of a smart filter. Save writes only filters that carry a Recipe, and Load hands
    /// these four values to SmartFilterFactory.Restore.
    /// </summary>
    private sealed class SmartFilterDto
    {
        public string Name { get; set; } = string.Empty;
        public string Key { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
        public SmartFilterRecipe Recipe { get; set; } = new();
    }

    /// <summary>
    /// File is the archive entry name of the channel's grayscale mask PNG.
    /// </summary>
    private sealed class ChannelDto
    {
        public string Name { get; set; } = string.Empty;
        public string File { get; set; } = string.Empty;
    }

    private sealed class NamedPathDto
    {
        public string Name { get; set; } = string.Empty;
        public PathDto Path { get; set; } = new();
    }

    /// <summary>
    /// Vector path stored as a list of subpaths made of anchor arrays. The same shape is used for
    /// shape layers, named paths and the work path.
    /// </summary>
    private sealed class PathDto
    {
        public SKPathFillType FillType { get; set; }
        public List<SubPathDto> SubPaths { get; set; } = new();

        /// <summary>
        /// Each anchor becomes seven floats: point X and Y, in-handle X and Y, out-handle X and Y,
        /// then 1 or 0 for Smooth. For example, a smooth anchor at (10,20) with handles at (5,20)
        /// and (15,20) becomes [10,20,5,20,15,20,1].
        /// </summary>
        public static PathDto From(VectorPath path) => new()
        {
            FillType = path.FillType,
            SubPaths = path.SubPaths.Select(s => new SubPathDto
            {
                Closed = s.Closed,
                Anchors = s.Anchors.Select(a => new[]
                {
                    a.Point.X, a.Point.Y, a.In.X, a.In.Y, a.Out.X, a.Out.Y, a.Smooth ? 1f : 0f
                }).ToList()
            }).ToList()
        };

        /// <summary>
        /// Reverses From. An anchor with fewer than seven values is dropped silently while the rest
        /// of its subpath is kept. Values after the seventh are ignored, and any positive seventh
        /// value counts as smooth.
        /// </summary>
        public VectorPath ToPath()
        {
            VectorPath path = new() { FillType = FillType };
            foreach (SubPathDto sub in SubPaths)
            {
                SubPath target = new() { Closed = sub.Closed };
                foreach (float[] a in sub.Anchors.Where(a => a.Length >= 7))
                {
                    target.Anchors.Add(new PathAnchor(new SKPoint(a[0], a[1]), new SKPoint(a[2], a[3]),
                        new SKPoint(a[4], a[5]), a[6] > 0));
                }
                path.SubPaths.Add(target);
            }
            return path;
        }
    }

    private sealed class SubPathDto
    {
        public bool Closed { get; set; }
        /// <summary>
        /// Flat float arrays keep the JSON compact. The seven-slot layout is defined by
        /// PathDto.From and read back by ToPath.
        /// </summary>
        public List<float[]> Anchors { get; set; } = new();
    }

    /// <summary>
    /// One DTO shape serves every layer kind: the common properties are always set, and only the
    /// fields for the layer's own kind are filled. Color is shared by text and fill layers, and
    /// StrokeColor and StrokeWidth by shape and frame layers. Visible, Opacity, FillOpacity,
    /// MaskEnabled and PatternScale keep their non-default initial values when the JSON lacks them.
    /// </summary>
    private sealed class LayerDto
    {
        /// <summary>
        /// Selects the class Load constructs. Any value without its own arm there is rebuilt as a
        /// raster layer and then requires Pixels.
        /// </summary>
        public LayerKind Kind { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool Visible { get; set; } = true;
        public float Opacity { get; set; } = 1f;
        public float FillOpacity { get; set; } = 1f;
        public LayerBlendMode BlendMode { get; set; }
        public bool Clipped { get; set; }
        public bool LockTransparency { get; set; }
        public bool LockPixels { get; set; }
        public bool LockPosition { get; set; }
        public bool LockAll { get; set; }
        public int LinkId { get; set; }
        public bool Background { get; set; }
        /// <summary>
        /// Archive entry name of the layer mask PNG; null means the layer had no mask.
        /// </summary>
        public string? Mask { get; set; }
        public bool MaskEnabled { get; set; } = true;
        public LayerStyle? Style { get; set; }
        public SKColor? LabelColor { get; set; }
        /// <summary>
        /// Entry name of a raster layer's PNG, placed in the document by OffsetX and OffsetY.
        /// </summary>
        public string? Pixels { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public string? Text { get; set; }
        public string? FontFamily { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool FauxBold { get; set; }
        public bool FauxItalic { get; set; }
        public bool Underline { get; set; }
        public bool Strikethrough { get; set; }
        public bool AllCaps { get; set; }
        public float FontSize { get; set; }
        public SKColor? Color { get; set; }
        public TextAlignment Alignment { get; set; }
        public bool Vertical { get; set; }
        public SKPoint Position { get; set; }
        public SKSize BoxSize { get; set; }
        public float Tracking { get; set; }
        public float Leading { get; set; }
        public TextAntiAlias AntiAlias { get; set; }
        /// <summary>
        /// Shared by text and smart-object layers; Load falls back to the identity matrix when it
        /// is absent.
        /// </summary>
        public SKMatrix? Transform { get; set; }
        public PathDto? Path { get; set; }
        public SKColor? FillColor { get; set; }
        public SKColor? StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
        public StrokePosition StrokeAlignment { get; set; }
        public bool Dashed { get; set; }
        /// <summary>
        /// Nested layers of a group, written recursively in child order.
        /// </summary>
        public List<LayerDto>? Children { get; set; }
        public bool Expanded { get; set; }
        public SKRectI? Artboard { get; set; }
        public SKColor? ArtboardBackground { get; set; }
        public AdjustmentSettings? Adjustment { get; set; }
        public FillKind FillKind { get; set; }
        public GradientDefinition? Gradient { get; set; }
        public string? PatternName { get; set; }
        /// <summary>
        /// Holds the tile's entry name, while PatternName holds its display name. Load rebuilds a
        /// pattern only when this field is present.
        /// </summary>
        public string? Pattern { get; set; }
        public float PatternScale { get; set; } = 1f;
        /// <summary>
        /// Entry name of a smart object's source bitmap. It is required for that kind, and Load
        /// throws when it is missing.
        /// </summary>
        public string? Source { get; set; }
        public List<SmartFilterDto>? SmartFilters { get; set; }
        public SKRect Frame { get; set; }
        public bool Ellipse { get; set; }
        /// <summary>
        /// Entry name of a frame's placed image, or null for an empty frame.
        /// </summary>
        public string? Content { get; set; }
        public SKRect ContentRect { get; set; }
    }

    /// <summary>
    /// Base for converters that store a struct as a JSON array of numbers, with each subclass
    /// supplying both directions. If deserialization yields null, Read passes an empty array, so
    /// Create falls back to its default value instead of failing.
    /// </summary>
    private abstract class FloatArrayConverter<T> : JsonConverter<T>
    {
        protected abstract T Create(float[] values);
        protected abstract float[] Values(T value);

        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return Create(JsonSerializer.Deserialize<float[]>(ref reader) ?? Array.Empty<float>());
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, Values(value));
        }
    }

    /// <summary>
    /// Colours are stored as "#" followed by the ColorMath.ToHex text. Read falls back to black for
    /// any string TryParseHex rejects, so one bad colour does not stop the load.
    /// </summary>
    private sealed class ColorConverter : JsonConverter<SKColor>
    {
        public override SKColor Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return ColorMath.TryParseHex(reader.GetString(), out SKColor color) ? color : SKColors.Black;
        }

        public override void Write(Utf8JsonWriter writer, SKColor value, JsonSerializerOptions options)
        {
            writer.WriteStringValue("#" + ColorMath.ToHex(value, true));
        }
    }

    private sealed class PointConverter : FloatArrayConverter<SKPoint>
    {
        /// <summary>
        /// Fewer than two values gives SKPoint.Empty rather than an exception; extra values are
        /// ignored.
        /// </summary>
        protected override SKPoint Create(float[] v) => v.Length < 2 ? SKPoint.Empty : new SKPoint(v[0], v[1]);
        protected override float[] Values(SKPoint p) => new[] { p.X, p.Y };
    }

    private sealed class SizeConverter : FloatArrayConverter<SKSize>
    {
        protected override SKSize Create(float[] v) => v.Length < 2 ? SKSize.Empty : new SKSize(v[0], v[1]);
        protected override float[] Values(SKSize s) => new[] { s.Width, s.Height };
    }

    private sealed class RectConverter : FloatArrayConverter<SKRect>
    {
        /// <summary>
        /// Stored as left, top, right, bottom, not as x, y, width, height. Fewer than four values
        /// gives SKRect.Empty.
        /// </summary>
        protected override SKRect Create(float[] v) => v.Length < 4 ? SKRect.Empty : new SKRect(v[0], v[1], v[2], v[3]);
        protected override float[] Values(SKRect r) => new[] { r.Left, r.Top, r.Right, r.Bottom };
    }

    private sealed class RectIConverter : FloatArrayConverter<SKRectI>
    {
        /// <summary>
        /// The coordinates are written as floats and cast back to int on read.
        /// </summary>
        protected override SKRectI Create(float[] v) => v.Length < 4 ? SKRectI.Empty : new SKRectI((int)v[0], (int)v[1], (int)v[2], (int)v[3]);
        /// <summary>
        /// The leading float cast makes the array a float[]; the other three values convert
        /// implicitly.
        /// </summary>
        protected override float[] Values(SKRectI r) => new[] { (float)r.Left, r.Top, r.Right, r.Bottom };
    }

    private sealed class MatrixConverter : FloatArrayConverter<SKMatrix>
    {
        /// <summary>
        /// SKMatrix.Values has nine entries, and any shorter array restores the identity matrix.
        /// </summary>
        protected override SKMatrix Create(float[] v) => v.Length < 9 ? SKMatrix.Identity : new SKMatrix(v);
        protected override float[] Values(SKMatrix m) => m.Values;
    }

    #region Save

    /// <summary>
    /// Writes the image entries while the DTO tree is being built and writes document.json last,
    /// all into path plus ".tmp". Only then does it move the archive over the target path.
    /// </summary>
    public static void Save(PhotoDocument doc, string path)
    {
        // Written to a temp file and moved into place so a crash or disk error can never
        // replace the previous project with an empty archive.
        string temp = path + ".tmp";
        try
        {
            using (FileStream file = new(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            using (ZipArchive zip = new(file, ZipArchiveMode.Create))
            {
                // Shared by every Add call, so each PNG gets a unique, increasing number across
                // all folders. For the first layer, its mask is added in the initializer before
                // its pixels, which gives "masks/0000.png" and then "layers/0001.png".
                int counter = 0;

                string Add(SKBitmap bitmap, string folder)
                {
                    // The format pads to at least four digits, and names stay unique past 9999
                    // because the counter only grows. Image entries use Fastest compression
                    // because the PNG data is already compressed.
                    string name = $"{folder}/{counter++:0000}.png";
                    using Stream stream = zip.CreateEntry(name, CompressionLevel.Fastest).Open();
                    using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                    data.SaveTo(stream);
                    return name;
                }

                // Turns the mask into a grayscale bitmap through ImageOps.MaskToGray. Load
                // reverses this with ImageOps.ToMask using useAlpha false.
                string AddMask(PixelSurface mask, string folder)
                {
                    using SKBitmap gray = ImageOps.MaskToGray(mask);
                    return Add(gray, folder);
                }

                // Recursive local converter. It fills the common properties, including the mask,
                // then the kind-specific ones through type patterns. The first matching case wins,
                // and a layer that matches no case is saved with its common fields only.
                LayerDto Write(Layer layer)
                {
                    LayerDto dto = new()
                    {
                        Kind = layer.Kind,
                        Name = layer.Name,
                        Visible = layer.Visible,
                        Opacity = layer.Opacity,
                        FillOpacity = layer.FillOpacity,
                        BlendMode = layer.BlendMode,
                        Clipped = layer.IsClipped,
                        LockTransparency = layer.LockTransparency,
                        LockPixels = layer.LockPixels,
                        LockPosition = layer.LockPosition,
                        LockAll = layer.LockAll,
                        LinkId = layer.LinkId,
                        Background = layer.IsBackground,
                        MaskEnabled = layer.MaskEnabled,
                        Style = layer.Style,
                        LabelColor = layer.LabelColor,
                        Mask = layer.Mask != null ? AddMask(layer.Mask, "masks") : null
                    };

                    switch (layer)
                    {
                        case RasterLayer raster:
                            dto.Pixels = Add(raster.Surface.Bitmap, "layers");
                            dto.OffsetX = raster.Offset.X;
                            dto.OffsetY = raster.Offset.Y;
                            break;
                        case TextLayer text:
                            dto.Text = text.Text;
                            dto.FontFamily = text.FontFamily;
                            dto.Bold = text.Bold;
                            dto.Italic = text.Italic;
                            dto.FauxBold = text.FauxBold;
                            dto.FauxItalic = text.FauxItalic;
                            dto.Underline = text.Underline;
                            dto.Strikethrough = text.Strikethrough;
                            dto.AllCaps = text.AllCaps;
                            dto.FontSize = text.FontSize;
                            dto.Color = text.Color;
                            dto.Alignment = text.Alignment;
                            dto.Vertical = text.Vertical;
                            dto.Position = text.Position;
                            dto.BoxSize = text.BoxSize;
                            dto.Tracking = text.Tracking;
                            dto.Leading = text.Leading;
                            dto.AntiAlias = text.AntiAlias;
                            dto.Transform = text.Transform;
                            break;
                        case ShapeLayer shape:
                            dto.Path = PathDto.From(shape.Path);
                            dto.FillColor = shape.FillColor;
                            dto.StrokeColor = shape.StrokeColor;
                            dto.StrokeWidth = shape.StrokeWidth;
                            dto.StrokeAlignment = shape.StrokeAlignment;
                            dto.Dashed = shape.Dashed;
                            break;
                        case GroupLayer group:
                            // Children are written depth-first through Write itself, so their
                            // images get counter numbers in tree order.
                            dto.Children = group.Children.Select(Write).ToList();
                            dto.Expanded = group.Expanded;
                            dto.Artboard = group.ArtboardBounds;
                            dto.ArtboardBackground = group.ArtboardBackground;
                            break;
                        case AdjustmentLayer adjustment:
                            dto.Adjustment = adjustment.Settings;
                            break;
                        case FillLayer fill:
                            dto.FillKind = fill.FillKind;
                            dto.Color = fill.Color;
                            dto.Gradient = fill.Gradient;
                            dto.PatternName = fill.Pattern?.Name;
                            dto.Pattern = fill.Pattern != null ? Add(fill.Pattern.Tile, "patterns") : null;
                            dto.PatternScale = fill.PatternScale;
                            break;
                        case SmartObjectLayer smart:
                            dto.Source = Add(smart.Source.Bitmap, "smart");
                            dto.Transform = smart.Transform;
                            // Filters without a Recipe are left out and are therefore absent after
                            // a reload.
                            dto.SmartFilters = smart.Filters.Where(f => f.Recipe != null)
                                .Select(f => new SmartFilterDto { Name = f.Name, Key = f.Key, Enabled = f.Enabled, Recipe = f.Recipe! })
                                .ToList();
                            break;
                        case FrameLayer frame:
                            dto.Frame = frame.Frame;
                            dto.Ellipse = frame.Ellipse;
                            dto.ContentRect = frame.ContentRect;
                            dto.Content = frame.Content != null ? Add(frame.Content.Bitmap, "frames") : null;
                            dto.StrokeColor = frame.StrokeColor;
                            dto.StrokeWidth = frame.StrokeWidth;
                            break;
                    }
                    return dto;
                }

                // Flattened here only to turn the active layer into an index. Load rebuilds the
                // same list to resolve that index.
                List<Layer> all = doc.AllLayers.ToList();
                DocumentDto documentDto = new()
                {
                    Version = FormatVersion,
                    Width = doc.Width,
                    Height = doc.Height,
                    Resolution = doc.Resolution,
                    ActiveLayerIndex = doc.ActiveLayer != null ? all.IndexOf(doc.ActiveLayer) : -1,
                    Layers = doc.Root.Children.Select(Write).ToList(),
                    Selection = doc.Selection != null ? AddMask(doc.Selection, "selection") : null,
                    Channels = doc.Channels.Select(c => new ChannelDto { Name = c.Name, File = AddMask(c.Mask, "channels") }).ToList(),
                    Guides = doc.Guides,
                    Notes = doc.Notes,
                    Counts = doc.Counts,
                    CountGroups = doc.CountGroups,
                    Samplers = doc.Samplers,
                    Slices = doc.Slices,
                    Paths = doc.Paths.Select(p => new NamedPathDto { Name = p.Name, Path = PathDto.From(p.Path) }).ToList(),
                    WorkPath = doc.WorkPath != null ? PathDto.From(doc.WorkPath) : null
                };

                // Written after the image entries so that every entry name referenced by the DTO
                // already exists. It uses Optimal compression because JSON text compresses well.
                using (Stream stream = zip.CreateEntry("document.json", CompressionLevel.Optimal).Open())
                {
                    JsonSerializer.Serialize(stream, documentDto, Options);
                }
            }
            // Reached only after the using blocks have finished and closed the archive. Any
            // existing project at path is overwritten.
            File.Move(temp, path, true);
        }
        finally
        {
            // After a successful move the temp file is gone and nothing happens here. After a
            // failure this removes the partial archive, and the exception still propagates.
            if (File.Exists(temp))
            {
                File.Delete(temp);
            }
        }
    }

    #endregion

    #region Load

    /// <summary>
    /// Opens a project archive. Throws an InvalidDataException or IO failure for corrupt input,
    /// and DocumentOpenException when the archive came from a newer build.
    /// </summary>
    public static PhotoDocument Load(string path)
    {
        using FileStream file = File.OpenRead(path);
        using ZipArchive zip = new(file, ZipArchiveMode.Read);

        // Entries are read synchronously and fully detached - no stream can outlive the archive.
        DocumentDto dto;
        // The manifest is read first because every other entry is located through the names it
        // holds.
        using (Stream stream = zip.GetEntry("document.json")?.Open()
            ?? throw new InvalidDataException("The project file is missing document.json."))
        {
            dto = JsonSerializer.Deserialize<DocumentDto>(stream, Options)
                ?? throw new InvalidDataException("The project file is damaged.");
        }

        // Lower versions are accepted and read into the current DTO, and any missing fields take
        // their DTO defaults.
        if (dto.Version > FormatVersion)
        {
            // A project written by a newer build is rejected rather than half-read.
            throw new DocumentOpenException(Strings.ProjectSerializer_NewerVersion);
        }

        PhotoDocument doc = new(dto.Width, dto.Height, dto.Resolution);

        // Copies the entry into memory before decoding and returns what ImageOps.Convert produces
        // from the decoded bitmap. A missing entry or undecodable data throws
        // InvalidDataException, which aborts the whole load.
        SKBitmap LoadPng(string name)
        {
            using Stream stream = zip.GetEntry(name)?.Open()
                ?? throw new InvalidDataException($"The project file is missing {name}.");
            using MemoryStream buffer = new();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            using SKBitmap source = SKBitmap.Decode(buffer) ?? throw new InvalidDataException($"Could not decode {name}.");
            return ImageOps.Convert(source);
        }

        // Mirror of AddMask, turning the grayscale PNG back into a mask surface.
        PixelSurface LoadMask(string name)
        {
            using SKBitmap bitmap = LoadPng(name);
            return ImageOps.ToMask(bitmap, useAlpha: false);
        }

        // Builds the class chosen by Kind and applies per-kind fallbacks for missing values. It
        // then adds group children or restores smart filters, and finally applies the common
        // properties and mask to every kind.
        Layer Read(LayerDto d)
        {
            Layer layer = d.Kind switch
            {
                LayerKind.Text => new TextLayer(d.Name)
                {
                    Text = d.Text ?? string.Empty,
                    FontFamily = d.FontFamily ?? "Segoe UI",
                    Bold = d.Bold,
                    Italic = d.Italic,
                    FauxBold = d.FauxBold,
                    FauxItalic = d.FauxItalic,
                    Underline = d.Underline,
                    Strikethrough = d.Strikethrough,
                    AllCaps = d.AllCaps,
                    FontSize = d.FontSize > 0 ? d.FontSize : 12,
                    Color = d.Color ?? SKColors.Black,
                    Alignment = d.Alignment,
                    Vertical = d.Vertical,
                    Position = d.Position,
                    BoxSize = d.BoxSize,
                    Tracking = d.Tracking,
                    Leading = d.Leading > 0 ? d.Leading : 1.2f,
                    AntiAlias = d.AntiAlias,
                    Transform = d.Transform ?? SKMatrix.Identity
                },
                LayerKind.Shape => new ShapeLayer(d.Name, d.Path?.ToPath() ?? new VectorPath())
                {
                    FillColor = d.FillColor,
                    StrokeColor = d.StrokeColor,
                    StrokeWidth = d.StrokeWidth,
                    StrokeAlignment = d.StrokeAlignment,
                    Dashed = d.Dashed
                },
                LayerKind.Group => new GroupLayer(d.Name)
                {
                    Expanded = d.Expanded,
                    ArtboardBounds = d.Artboard,
                    ArtboardBackground = d.ArtboardBackground ?? SKColors.White
                },
                LayerKind.Adjustment => new AdjustmentLayer(d.Name, d.Adjustment ?? new AdjustmentSettings(AdjustmentKind.BrightnessContrast)),
                LayerKind.Fill => new FillLayer(d.Name)
                {
                    FillKind = d.FillKind,
                    Color = d.Color ?? SKColors.Gray,
                    Gradient = d.Gradient ?? GradientDefinition.CreateDefault(SKColors.Black, SKColors.White, "Foreground to Background"),
                    Pattern = d.Pattern != null ? new PatternDefinition(d.PatternName ?? Strings.EditorCommands_Pattern, LoadPng(d.Pattern)) : null,
                    PatternScale = d.PatternScale
                },
                LayerKind.SmartObject => new SmartObjectLayer(d.Name, new PixelSurface(LoadPng(d.Source
                    ?? throw new InvalidDataException("Smart object source is missing."))))
                {
                    Transform = d.Transform ?? SKMatrix.Identity
                },
                LayerKind.Frame => new FrameLayer(d.Name, d.Frame, d.Ellipse)
                {
                    ContentRect = d.ContentRect,
                    Content = d.Content != null ? new PixelSurface(LoadPng(d.Content)) : null,
                    StrokeColor = d.StrokeColor ?? SKColors.Transparent,
                    StrokeWidth = d.StrokeWidth
                },
                _ => new RasterLayer(d.Name, new PixelSurface(LoadPng(d.Pixels
                    ?? throw new InvalidDataException("Layer pixels are missing."))), new SKPointI(d.OffsetX, d.OffsetY))
            };

            // Children are added in saved order, which keeps AllLayers order the same as at save
            // time.
            if (layer is GroupLayer group)
            {
                foreach (LayerDto child in d.Children ?? new List<LayerDto>())
                {
                    group.Add(Read(child));
                }
            }
            else if (layer is SmartObjectLayer smart)
            {
                foreach (SmartFilterDto filterDto in d.SmartFilters ?? new List<SmartFilterDto>())
                {
                    // Restore returns null for a filter it cannot rebuild. Such a filter is
                    // skipped rather than failing the load.
                    SmartFilter? filter = SmartFilterFactory.Restore(filterDto.Name, filterDto.Key, filterDto.Enabled, filterDto.Recipe);
                    if (filter != null)
                    {
                        smart.Filters.Add(filter);
                    }
                }
            }

            // Applied after construction and after children are added, so constructor defaults are
            // overwritten for every kind.
            layer.Visible = d.Visible;
            layer.Opacity = d.Opacity;
            layer.FillOpacity = d.FillOpacity;
            layer.BlendMode = d.BlendMode;
            layer.IsClipped = d.Clipped;
            layer.LockTransparency = d.LockTransparency;
            layer.LockPixels = d.LockPixels;
            layer.LockPosition = d.LockPosition;
            layer.LockAll = d.LockAll;
            layer.LinkId = d.LinkId;
            layer.IsBackground = d.Background;
            layer.MaskEnabled = d.MaskEnabled;
            layer.Style = d.Style;
            layer.LabelColor = d.LabelColor;
            // A mask is loaded only when an entry name was saved; MaskEnabled is restored
            // independently of it.
            if (d.Mask != null) layer.Mask = LoadMask(d.Mask);
            return layer;
        }

        // Top-level layers go into Root in saved order, which recreates the tree Save walked.
        foreach (LayerDto layerDto in dto.Layers)
        {
            doc.Root.Add(Read(layerDto));
        }

        List<Layer> all = doc.AllLayers.ToList();
        // An out-of-range index selects the last layer in AllLayers order, or null when there are
        // no layers. This includes -1, saved when no layer was active. For example, with three
        // layers and index 5 the result is all[2].
        doc.ActiveLayer = dto.ActiveLayerIndex >= 0 && dto.ActiveLayerIndex < all.Count
            ? all[dto.ActiveLayerIndex]
            : all.LastOrDefault();
        if (dto.Selection != null) doc.SetSelectionLive(LoadMask(dto.Selection));
        doc.Channels.AddRange(dto.Channels.Select(c => new AlphaChannel(c.Name, LoadMask(c.File))));
        doc.Guides.AddRange(dto.Guides);
        doc.Notes.AddRange(dto.Notes);
        doc.Counts.AddRange(dto.Counts);
        // Replaced only when the file holds groups; otherwise the groups the new document already
        // has are kept.
        if (dto.CountGroups.Count > 0)
        {
            doc.CountGroups.Clear();
            doc.CountGroups.AddRange(dto.CountGroups);
        }
        doc.Samplers.AddRange(dto.Samplers);
        doc.Slices.AddRange(dto.Slices);
        // Named paths are rebuilt through PathDto.ToPath, so its seven-value anchor rule applies
        // here too.
        doc.Paths.AddRange(dto.Paths.Select(p => new NamedPath(p.Name, p.Path.ToPath())));
        doc.WorkPath = dto.WorkPath?.ToPath();
        // The title is the file name of path, extension included.
        doc.Title = Path.GetFileName(path);
        return doc;
    }

    #endregion
}
