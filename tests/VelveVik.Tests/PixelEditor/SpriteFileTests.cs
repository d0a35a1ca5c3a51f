/*
 * Saves, loads, imports and exports sprites through SpriteFile in a temporary folder and checks
 * the results pixel for pixel. It covers whole projects, PNG and WebP images, GIF and APNG
 * animations, sprite sheets with JSON metadata, numbered sequences, palette files and BMP. A
 * tilemap export runs through the editor window and its save picker. Animation supplies a known
 * three-frame sprite, Flattened its composited frames, and Describe turns every stored property
 * into text so a sprite compares in one assertion. xUnit makes a new instance per test, so each
 * test gets its own folder, deleted recursively in Dispose.
 */
using System.Buffers.Binary;
using System.Text;
using Avalonia.Headless.XUnit;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using VelveVik.HelpersLib;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.UI;
using VelveVik.Tests.PixelEditor.UI;
using Xunit;

namespace VelveVik.Tests.PixelEditor;

public class SpriteFileTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("sxpixel").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private string PathOf(string name) => Path.Combine(_folder, name);

    /// <summary>A 4×3 sprite, one layer, three frames of distinct pixels (frame 2 transparent but for one pixel).</summary>
    private static Sprite Animation()
    {
        // Frames 0 and 1 are dark grey with one coloured pixel at (f,1); frame 2 is transparent
        // but for blue at (2,1), which the trim check relies on. Durations are 100, 200 and 300.
        Sprite sprite = Sprite.Create(4, 3, "anim", "layer");
        PixelLayer layer = sprite.PixelLayers.Single();
        sprite.InsertFrame(1);
        sprite.InsertFrame(2);
        uint[] colours = [0xFFFF0000, 0xFF00FF00, 0xFF0000FF];
        for (int f = 0; f < 3; f++)
        {
            PixelBuffer buffer = sprite.GetWritable(layer, f);
            if (f < 2) buffer.Fill(0xFF202020);
            buffer[f, 1] = colours[f];
            sprite.Frames[f].Duration = 100 * (f + 1);
        }
        return sprite;
    }

    private static List<PixelBuffer> Flattened(Sprite sprite) =>
        [.. Enumerable.Range(0, sprite.Frames.Count).Select(f => Compositor.Flatten(sprite, f))];

    /// <summary>Everything a project stores, as text, so two sprites compare in one assertion.</summary>
    private static string Describe(Sprite s)
    {
        // A header line holds the size, frame durations and palette. Each layer then gets one line
        // indented by its depth, listing every cel as opacity, pixels and tile map (a null cel as
        // '-'), then an L or U per frame for linked or not, then the tiles. Tags and slices
        // follow.
        var text = new StringBuilder($"{s.Width}x{s.Height} [{string.Join(",", s.Frames.Select(f => f.Duration))}] pal {string.Join(",", s.Palette)}\n");
        foreach (Layer l in s.Root.Rows(true))
        {
            text.Append($"{new string(' ', l.Depth)}{l.Name} v{l.Visible} l{l.Locked} o{l.Opacity} {l.Blend}");
            if (l is GroupLayer g) text.Append($" collapsed {g.Collapsed}");
            if (l is PixelLayer p)
            {
                text.Append($" ref {p.IsReference} tiles {p.Tileset?.Tiles.Count}");
                foreach (Cel? cel in p.Cels)
                    text.Append(cel is null ? " -" : $" {cel.Opacity}:{string.Join(",", cel.Buffer.Pixels)}:{string.Join(",", cel.Image.Map ?? [])}");
                for (int f = 0; f < p.Cels.Count; f++) text.Append(s.IsLinked(p, f) ? " L" : " U");
                foreach (PixelBuffer tile in p.Tileset?.Tiles ?? []) text.Append($" t{string.Join(",", tile.Pixels)}");
            }
            text.Append('\n');
        }
        foreach (Tag t in s.Tags) text.Append($"tag {t.Name} {t.From}-{t.To} {t.Color} {t.Direction} {t.Repeat}\n");
        foreach (Slice sl in s.Slices) text.Append($"slice {sl.Name} {sl.Bounds} {sl.Color} {sl.Center} {sl.Pivot}\n");
        return text.ToString();
    }

    [Fact]
    public void SaveProject_LoadProject_RoundTripsTheWholeSprite_WithoutTouchingIt()
    {
        Sprite sprite = Animation();
        PixelLayer layer = sprite.PixelLayers.Single();
        // The link covers frames 1 and 2 of the layer, which Describe shows as L.
        SpriteOps.Link(sprite, layer, 1, 2);
        layer.Cels[1]!.Opacity = 90;
        layer.Cels[2]!.Opacity = 90;
        layer.IsReference = true;
        layer.Locked = true;

        GroupLayer group = sprite.CreateGroup("group");
        group.Opacity = 128;
        group.Blend = BlendMode.Screen;
        group.Collapsed = true;
        sprite.AddLayer(group);
        PixelLayer tiles = sprite.CreatePixelLayer("tiles");
        tiles.Tileset = new Tileset(2, 2);
        tiles.Visible = false;
        sprite.InsertLayer(tiles, group, 0);
        sprite.GetWritable(tiles, 0)[0, 0] = 0x80123456;
        sprite.GetWritable(tiles, 0)[3, 2] = Argb.White;
        // Sync brings the tiles layer's tileset and map in step with its pixels before saving, so
        // tiles and maps are part of what must round-trip.
        Tilemaps.Sync(sprite, false);

        sprite.Tags.Add(new Tag { Name = "walk", From = 0, To = 2, Color = 0xFF112233, Direction = TagDirection.PingPong, Repeat = 2 });
        sprite.Slices.Add(new Slice { Name = "hit", Bounds = new SKRectI(1, 1, 3, 2), Center = new SKRectI(1, 1, 2, 2), Pivot = new SKPointI(2, 1) });
        sprite.Palette = [0xFF000000, 0x80FFFFFF];
        string before = Describe(sprite);
        int version = sprite.Version;
        // The version and each cel buffer's frozen flag are captured so the test can show saving
        // neither edits the sprite nor changes its buffers' frozen state.
        bool[] frozen = [.. sprite.PixelLayers.SelectMany(l => l.Cels).Select(c => c?.Buffer.Frozen ?? false)];

        string path = PathOf("p.sxpixel");
        SpriteFile.SaveProject(sprite, path);
        Sprite loaded = SpriteFile.Load(path, "layer");

        Assert.Equal(before, Describe(sprite));
        Assert.Equal(version, sprite.Version);
        Assert.Equal(frozen, sprite.PixelLayers.SelectMany(l => l.Cels).Select(c => c?.Buffer.Frozen ?? false));
        Assert.Equal(before, Describe(loaded));
        // The loaded sprite takes the saved path, and the file name without extension as its
        // title.
        Assert.Equal((path, "p"), (loaded.FilePath, loaded.Title));
        // The tilemap cel comes back in step with its map: a sync changes nothing.
        PixelLayer loadedTiles = loaded.PixelLayers.Single(l => l.Tileset is not null);
        PixelBuffer rendered = loadedTiles.Cels[0]!.Buffer;
        Tilemaps.Sync(loaded, false);
        // Same instance: after loading, Sync finds nothing to render again and keeps the cel's
        // buffer.
        Assert.Same(rendered, loadedTiles.Cels[0]!.Buffer);
    }

    [Fact]
    public void LoadImage_ExportsBackPixelEqual()
    {
        var image = new PixelBuffer(3, 2);
        image.Pixels[0] = 0x80FF8040;
        image.Pixels[1] = 0x01020304;
        image.Pixels[5] = 0xFF00FF00;
        foreach (string extension in new[] { ".png", ".webp" })
        {
            string path = PathOf("in" + extension), output = PathOf("out" + extension);
            File.WriteAllBytes(path, SpriteFile.EncodeImage(image, extension, 100));

            Sprite sprite = SpriteFile.Load(path, "Pixels");
            // The second argument of Load names the single layer an image becomes. The alpha-1 and
            // translucent pixels must survive import and export unchanged.
            Assert.Equal((path, "in", "Pixels"), (sprite.FilePath, sprite.Title, sprite.Root.Children.Single().Name));
            SpriteFile.ExportImage(sprite, output, 0, new ExportOptions());

            Assert.Equal(image.Pixels, SpriteFile.Load(output, "layer").PixelLayers.Single().Cels[0]!.Buffer.Pixels);
        }

        // Scaled ×2 nearest, and JPEG lands on white.
        SpriteFile.ExportImage(SpriteFile.Load(PathOf("in.png"), "layer"), PathOf("big.png"), 0, new ExportOptions { Scale = 2 });
        // Scale 2 doubles each pixel, so the 3×2 image exports as 6×4 and equals its
        // nearest-neighbour scale.
        Assert.True(Compositor.Flatten(SpriteFile.Load(PathOf("big.png"), "layer"), 0).ContentEquals(image.ScaleNearest(6, 4)));
        SpriteFile.ExportImage(Sprite.Create(8, 8, "empty", "layer"), PathOf("flat.jpg"), 0, new ExportOptions(), 100);
        // An empty, transparent sprite exported as JPEG must come back opaque and near white; 250
        // leaves room for lossy rounding.
        Assert.All(Compositor.Flatten(SpriteFile.Load(PathOf("flat.jpg"), "layer"), 0).Pixels, p => Assert.True(Argb.A(p) == 255 && Math.Min(Argb.R(p), Math.Min(Argb.G(p), Argb.B(p))) >= 250, p.ToString("X8")));
    }

    [Fact]
    public void ExportGif_KeepsFramesDelaysLoopAndTransparency()
    {
        Sprite sprite = Animation();
        string path = PathOf("a.gif");
        var reports = new List<float>();

        // SyncProgress hands each report straight to the list; the last report must be 1.
        SpriteFile.ExportGif(sprite, path, new ExportOptions { Frames = [0, 1, 2] }, new SyncProgress(reports.Add));

        using (SKCodec codec = SKCodec.Create(path))
        {
            Assert.Equal(3, codec.FrameCount);
            Assert.Equal([100, 200, 300], codec.FrameInfo.Select(f => f.Duration));
            Assert.Equal(-1, codec.RepetitionCount); // forever
        }
        Assert.Equal(1f, reports[^1]);
        Sprite loaded = SpriteFile.Load(path, "layer");
        Assert.Equal([100, 200, 300], loaded.Frames.Select(f => f.Duration));
        // The reloaded GIF matches every composited frame, including frame 2's transparent
        // background.
        for (int f = 0; f < 3; f++)
            Assert.True(Flattened(sprite)[f].ContentEquals(Compositor.Flatten(loaded, f)), $"frame {f}");

        // Frames can be picked in any order and number; with Loop off the repetition count is 0,
        // so the GIF plays once.
        SpriteFile.ExportGif(sprite, path, new ExportOptions { Frames = [2, 0], Loop = false }, null);
        using SKCodec once = SKCodec.Create(path);
        Assert.Equal((2, 0), (once.FrameCount, once.RepetitionCount));
    }

    [Fact]
    public void ExportApng_WrapsEachFrameInSequencedChunks()
    {
        Sprite sprite = Animation();
        string path = PathOf("a.png");

        SpriteFile.ExportApng(sprite, path, new ExportOptions { Frames = [0, 1, 2], Scale = 2, Loop = false }, null);

        byte[] png = File.ReadAllBytes(path);
        var chunks = new List<(string Type, byte[] Data)>();
        // A PNG starts with an 8-byte signature; each chunk is a 4-byte big-endian length, a
        // 4-byte type, the data and a 4-byte CRC, hence the step of length + 12.
        for (int o = 8; o < png.Length; o += BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(o)) + 12)
            chunks.Add((Encoding.ASCII.GetString(png, o + 4, 4), png.AsSpan(o + 8, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(o))).ToArray()));

        List<string> types = [.. chunks.Select(c => c.Type)];
        Assert.Equal(["IHDR", "acTL"], types.Take(2));
        // The first fcTL comes before the IDAT data, making frame 0 the default image; later
        // frames follow as fdAT chunks.
        Assert.True(types.IndexOf("fcTL") < types.IndexOf("IDAT") && types.LastIndexOf("IDAT") < types.IndexOf("fdAT"));
        // acTL holds the frame count, 3, then the play count, which is 1 with Loop off.
        Assert.Equal((3u, 1u), (BinaryPrimitives.ReadUInt32BigEndian(chunks[1].Data), BinaryPrimitives.ReadUInt32BigEndian(chunks[1].Data.AsSpan(4))));
        var frameControls = chunks.Where(c => c.Type == "fcTL").Select(c => c.Data).ToList();
        // In fcTL the 16-bit delay numerator sits at byte 20, after sequence, width, height and
        // the two offsets, and carries the frame's duration; the width at byte 4 is 4 × 2 = 8 from
        // Scale 2.
        Assert.Equal([100, 200, 300], frameControls.Select(d => (int)BinaryPrimitives.ReadUInt16BigEndian(d.AsSpan(20))));
        Assert.All(frameControls, d => Assert.Equal(8u, BinaryPrimitives.ReadUInt32BigEndian(d.AsSpan(4))));
        // Sequence numbers run through fcTL and fdAT without a gap.
        var sequence = chunks.Where(c => c.Type is "fcTL" or "fdAT").Select(c => BinaryPrimitives.ReadUInt32BigEndian(c.Data)).ToList();
        Assert.Equal(Enumerable.Range(0, sequence.Count).Select(i => (uint)i), sequence);
        Assert.Equal("IEND", chunks[^1].Type);
        // A plain PNG reader sees the first frame.
        Assert.True(Compositor.Flatten(SpriteFile.Load(path, "layer"), 0).ContentEquals(Flattened(sprite)[0].ScaleNearest(8, 6)));
    }

    [Fact]
    public void ExportSheet_CutsBackIntoTheSameFrames_AndWritesMetadata()
    {
        Sprite sprite = Animation();
        sprite.Tags.Add(new Tag { Name = "idle", From = 1, To = 2 });
        string path = PathOf("sheet.png");
        var options = new ExportOptions { Frames = [0, 1, 2], Layout = SheetLayout.Grid, Columns = 2, Padding = 1, Spacing = 2 };

        SpriteFile.ExportSheet(sprite, path, options);

        PixelBuffer sheet = Compositor.Flatten(SpriteFile.Load(path, "layer"), 0);
        // Three frames in two columns make two rows: 1 + 4 + 2 + 4 + 1 = 12 wide and 1 + 3 + 2 + 3
        // + 1 = 10 high, with padding 1 at the edge and spacing 2 between cells.
        Assert.Equal((1 + 4 + 2 + 4 + 1, 1 + 3 + 2 + 3 + 1), (sheet.Width, sheet.Height));
        // FromSheet cuts 4×3 cells with the same padding and spacing and drops the empty fourth
        // cell; each frame gets 80 as its duration, and the result has no file path.
        Sprite cut = SpriteFile.FromSheet(sheet, 4, 3, 1, 2, true, "cut", "layer", 80);
        Assert.Equal(3, cut.Frames.Count); // the fourth cell is empty
        Assert.All(cut.Frames, f => Assert.Equal(80, f.Duration));
        Assert.Null(cut.FilePath);
        for (int f = 0; f < 3; f++)
            Assert.True(Flattened(sprite)[f].ContentEquals(Compositor.Flatten(cut, f)), $"frame {f}");

        JObject meta = JObject.Parse(File.ReadAllText(PathOf("sheet.json")));
        Assert.Equal(3, ((JArray)meta["frames"]!).Count);
        // Frame 1 sits in column 1: x = padding 1 + width 4 + spacing 2 = 7; its duration, 200,
        // comes from the sprite.
        Assert.Equal(7, (int)meta["frames"]![1]!["frame"]!["x"]!);
        Assert.Equal(200, (int)meta["frames"]![1]!["duration"]!);
        Assert.Equal(("idle", 1, 2), ((string)meta["meta"]!["frameTags"]![0]!["name"]!, (int)meta["meta"]!["frameTags"]![0]!["from"]!, (int)meta["meta"]!["frameTags"]![0]!["to"]!));

        // Merging and trimming: a repeated frame shares one image, frame 2 trims to its one pixel.
        SpriteFile.SheetPlan plan = SpriteFile.PlanSheet(sprite, new ExportOptions { Frames = [0, 1, 2, 1], MergeDuplicates = true, Trim = true, Layout = SheetLayout.Packed });
        Assert.Equal(3, plan.Images.Count);
        // Trim reduces frame 2 to its one blue pixel, the exclusive rect (2,1,3,2). Frame 1 listed
        // twice shares one image, so 4 cells need 3 images. Without merging, the horizontal plan
        // keeps all 4.
        Assert.Equal(new SKRectI(2, 1, 3, 2), plan.Cells[2].Source);
        Assert.Equal(plan.Cells[1].Image, plan.Cells[3].Image);
        Assert.Equal(4, SpriteFile.PlanSheet(sprite, new ExportOptions { Frames = [0, 1, 2, 1], Layout = SheetLayout.Horizontal }).Images.Count);
    }

    [Fact]
    public void ExportSequence_WritesNumberedPngsBesideThePath()
    {
        SpriteFile.ExportSequence(Animation(), PathOf("walk.png"), new ExportOptions { Frames = [2, 0] });

        // Files are numbered from 001 in export order, so walk_001.png holds frame 2; only the
        // numbered files exist, not walk.png itself.
        Assert.Equal(["walk_001.png", "walk_002.png"], Directory.GetFiles(_folder).Select(Path.GetFileName).Order());
        Assert.True(Flattened(Animation())[2].ContentEquals(Compositor.Flatten(SpriteFile.Load(PathOf("walk_001.png"), "layer"), 0)));
    }

    [Fact]
    public void Load_RejectsFilesThatAreNoImageOrProject()
    {
        string text = PathOf("notes.png"), project = PathOf("broken.sxpixel");
        File.WriteAllText(text, "not an image");
        File.WriteAllText(project, "not a zip");

        Assert.Throws<InvalidDataException>(() => SpriteFile.Load(text, "layer"));
        // ThrowsAny also accepts types derived from InvalidDataException; the extension checks
        // ignore case.
        Assert.ThrowsAny<InvalidDataException>(() => SpriteFile.Load(project, "layer"));
        Assert.True(SpriteFile.IsProject("A.SXPIXEL") && SpriteFile.IsSupported("b.Gif"));
        Assert.False(SpriteFile.IsSupported("c.txt"));
    }

    [Fact]
    public void PaletteFiles_RoundTripThroughSaveAndLoad()
    {
        uint[] colours = [0xFF102030, 0xFFFFFFFF, 0xFF000000, 0xFFAB00CD];
        foreach (string extension in new[] { ".gpl", ".pal", ".hex", ".png" })
        {
            string path = PathOf("palette" + extension);
            Palettes.Save(path, colours, "palette");
            // Each format must give back the four opaque colours exactly and in order.
            Assert.Equal(colours, Palettes.Load(path));
        }
    }

    [Fact]
    public void LoadBmp_ReadsItsPixels()
    {
        string path = PathOf("a.bmp");
        using (SKBitmap image = new(new SKImageInfo(3, 2, SKColorType.Rgba8888, SKAlphaType.Unpremul)))
        using (FileStream file = File.Create(path))
        {
            // SKColor(0x20, 0x40, 0x60) is opaque, so it loads as ARGB 0xFF204060; the transparent
            // pixel must load as 0.
            image.Erase(new SKColor(0x20, 0x40, 0x60));
            image.SetPixel(2, 1, SKColors.Transparent);
            SkiaImageHelpers.SaveBMP(image, file);
        }

        Assert.True(SpriteFile.IsSupported(path));
        PixelBuffer loaded = SpriteFile.Load(path, "layer").PixelLayers.Single().Cels[0]!.Buffer;
        Assert.Equal((3, 2, 0xFF204060u, 0u), (loaded.Width, loaded.Height, loaded[0, 0], loaded[2, 1]));
    }

    [AvaloniaFact]
    public async Task ExportTilemap_ToThePickedFile_WritesTheAtlasAndTheMapsBesideIt()
    {
        // A 6×2 tilemap layer of 2×1 tiles: three tiles in the top row; the first, an empty cell and the first below.
        Sprite sprite = Sprite.Create(6, 2, "map", "layer");
        PixelLayer layer = sprite.PixelLayers.Single();
        uint[] pixels = [1, 1, 2, 2, 3, 3, 1, 1, 0, 0, 1, 1];
        // Zero stays transparent, and every other value becomes an opaque colour with that low
        // byte, so tile pixels are told apart by number.
        pixels.Select(p => p == 0 ? 0 : 0xFF000000 | p).ToArray().CopyTo(sprite.GetWritable(layer, 0).Pixels, 0);
        sprite.InsertFrame(1);
        // Frame 1 stays empty and gets its own duration, so the second map in the JSON is all
        // zeros with 250.
        sprite.Frames[1].Duration = 250;
        PixelEditorWindow w = PixelEditorWindowTests.Open(_folder, sprite);
        layer.Tileset = new Tileset(2, 1);
        w.Commit("tilemap");
        string path = Path.Combine(Directory.CreateDirectory(PathOf("export")).FullName, "tiles.png"), json = Path.ChangeExtension(path, ".json");

        w.Execute("file.exportTilemap");
        // Answer types the path into the save picker the command opens and waits until the JSON
        // beside the atlas exists.
        await Pickers.Answer(w, path, () => File.Exists(json));
        w.Close();

        // Tile 0 (empty) is left out, the atlas is about √3 = 2 tiles wide.
        PixelBuffer atlas = Compositor.Flatten(SpriteFile.Load(path, "layer"), 0);
        // Three 2×1 tiles in 2 columns make a 4×2 atlas; the fourth slot, at (2,1), stays
        // transparent.
        Assert.Equal((4, 2), (atlas.Width, atlas.Height));
        Assert.Equal([0xFF000001u, 0xFF000002u, 0xFF000003u, 0u], new[] { atlas[0, 0], atlas[2, 0], atlas[0, 1], atlas[2, 1] });
        JObject meta = JObject.Parse(File.ReadAllText(json));
        Assert.Equal(("tiles.png", 2, 1, 3, 2, 3, 2), ((string)meta["image"]!, (int)meta["tileWidth"]!, (int)meta["tileHeight"]!,
            (int)meta["tiles"]!, (int)meta["atlasColumns"]!, (int)meta["mapColumns"]!, (int)meta["mapRows"]!));
        // Frame 0's duration was never set, so 100 is the sprite's default; its map lists tile
        // numbers row by row, with 0 for the empty cell.
        Assert.Equal([(0, 100, "1,2,3,1,0,1"), (1, 250, "0,0,0,0,0,0")], meta["frames"]!.Select(f =>
            ((int)f["frame"]!, (int)f["duration"]!, string.Join(",", f["map"]!.Values<int>()))));
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, which can post reports through a captured synchronization context,
    /// this calls the action at once on the reporting thread, so the list is complete when the
    /// export returns.
    /// </summary>
    private sealed class SyncProgress(Action<float> report) : IProgress<float>
    {
        public void Report(float value) => report(value);
    }
}
