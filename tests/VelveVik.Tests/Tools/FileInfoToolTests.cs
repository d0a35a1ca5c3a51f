/*
 * Tests the metadata viewer and stripper and the directory indexer. One PNG gets a tEXt chunk
 * spliced in by hand, and a JPEG gets comment and Exif segments inserted after its start marker.
 * The tests check that the tags are listed, searched and stripped while the pixels survive. Small
 * folder trees are indexed into text, XML, JSON and HTML, and their sizes, nesting, depth limit,
 * folders-only option and folder name are checked.
 */
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Avalonia.Headless.XUnit;
using SkiaSharp;
using VelveVik.Tools;
using Xunit;

namespace VelveVik.Tests.Tools;

public class FileInfoToolTests
{
    /// <summary>A PNG with a text chunk (tEXt "Author" = "Tester") before its image data.</summary>
    private static string PngWithText(ToolFiles files)
    {
        byte[] png = File.ReadAllBytes(files.Solid("meta.png", 4, 4, SKColors.Red));
        // A tEXt chunk's data is the keyword, a NUL byte, then the text.
        byte[] data = System.Text.Encoding.ASCII.GetBytes("Author\0Tester");
        // A chunk is a 4-byte length, a 4-byte type, the data and a 4-byte CRC, hence 12 extra
        // bytes. It is spliced in at offset 33, which is the 8-byte signature plus IHDR (4 + 4 +
        // 13 data + 4).
        byte[] chunk = new byte[12 + data.Length];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
        System.Text.Encoding.ASCII.GetBytes("tEXt").CopyTo(chunk, 4);
        data.CopyTo(chunk, 8);
        // The CRC covers the type and the data, but not the length, and is stored big-endian after
        // the data.
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), Crc32(chunk.AsSpan(4, 4 + data.Length)));
        // After the signature (8) and IHDR (25 bytes).
        File.WriteAllBytes(files.Path("meta.png"), [.. png[..33], .. chunk, .. png[33..]]);
        return files.Path("meta.png");
    }

    /// <summary>
    /// Bitwise CRC-32 with the reflected polynomial 0xEDB88320, starting from all ones and inverted
    /// at the end, as PNG requires.
    /// </summary>
    private static uint Crc32(ReadOnlySpan<byte> bytes)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in bytes)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
        }

        return ~crc;
    }

    [AvaloniaFact]
    public async Task Metadata_ListsFiltersAndStripsTheFilesTags()
    {
        using ToolFiles files = new();
        string path = PngWithText(files);
        bool played = false;
        // The callback only sets a flag; the test expects it to have run once stripping is done.
        MetadataWindow window = new(path, () => played = true);
        MetadataViewModel viewModel = (MetadataViewModel)window.DataContext!;

        // The groups are empty until this load is awaited.
        await viewModel.LoadAsync();
        Assert.Contains(viewModel.FilteredGroups.SelectMany(g => g.Entries), e => e.Value.Contains("Tester"));
        // The lowercase "tester" still matches "Tester", so the search is expected to ignore case
        // and keep only the group that holds it.
        viewModel.SearchText = "tester";
        Assert.Single(viewModel.FilteredGroups);
        viewModel.SearchText = "no such tag";
        Assert.False(viewModel.HasVisibleGroups);
        Assert.Equal("No metadata matches your search.", viewModel.EmptyStateText);

        Assert.True(viewModel.CanStripMetadata);
        await viewModel.StripMetadataCommand.ExecuteAsync(null);

        Assert.True(played);
        // The file is read as text just to confirm the keyword's text is gone, and the decode
        // below confirms the pixels are unchanged.
        Assert.DoesNotContain("Tester", File.ReadAllText(path));
        using SKBitmap image = SKBitmap.Decode(path);
        Assert.Equal(SKColors.Red, image.GetPixel(1, 1));
    }

    [Fact]
    public void MetadataStrip_KeepsTheJpegImageAndDropsExifAndComments()
    {
        using ToolFiles files = new();
        using SKBitmap bitmap = new(8, 8);
        bitmap.Erase(SKColors.Blue);
        byte[] jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
        // COM marker 0xFFFE, with length 9: the two length bytes plus the seven bytes of
        // "secret!".
        byte[] comment = [0xFF, 0xFE, 0, 9, .. "secret!"u8];
        // APP1 marker 0xFFE1, with length 8: the two length bytes plus the six bytes of
        // "Exif\0\0".
        byte[] exif = [0xFF, 0xE1, 0, 8, .. "Exif\0\0"u8];
        string path = files.Path("photo.jpg");
        // Both segments go straight after the 2-byte start-of-image marker.
        File.WriteAllBytes(path, [.. jpeg[..2], .. exif, .. comment, .. jpeg[2..]]);

        MetadataService.Strip(path);

        byte[] stripped = File.ReadAllBytes(path);
        // The 21 injected bytes must be gone and the output must match the length of Skia's
        // original encoding.
        Assert.Equal(jpeg.Length, stripped.Length);
        // JPEG is lossy, so blue is checked within a range rather than exactly.
        Assert.InRange(SKBitmap.Decode(stripped).GetPixel(4, 4).Blue, 240, 255);
    }

    [AvaloniaFact]
    public async Task DirectoryIndexer_IndexesTheFolderAndSavesOrUploads()
    {
        using ToolFiles files = new();
        Directory.CreateDirectory(files.Path("root/sub/deep"));
        Directory.CreateDirectory(files.Path("root/.hidden"));
        File.WriteAllText(files.Path("root/a.txt"), "12345");
        File.WriteAllText(files.Path("root/sub/b.txt"), "1");
        // Expected sizes: root 7 B (5 + 1 + 1), sub 2 B, deep 1 B. The hidden folder is expected
        // not to appear.
        File.WriteAllText(files.Path("root/sub/deep/c.txt"), "1");
        (string Content, IndexerOutput Output)? uploaded = null;
        DirectoryIndexerWindow window = new(new IndexerSettings { Output = IndexerOutput.Txt, IndentationText = "--", AddFooter = false },
            (content, output) => { uploaded = (content, output); return Task.CompletedTask; });
        DirectoryIndexerViewModel viewModel = (DirectoryIndexerViewModel)window.DataContext!;

        // Indexing runs after SetFolder returns, so the test polls HasOutput.
        viewModel.SetFolder(files.Path("root"));
        await ToolFiles.Until(() => viewModel.HasOutput);

        // Folders are listed before files at each level, and each level adds one "--". Lines are
        // joined with "|" so the whole tree is compared in one string.
        Assert.Equal("root (7 B)|--sub (2 B)|----deep (1 B)|------c.txt (1 B)|----b.txt (1 B)|--a.txt (5 B)", string.Join("|", viewModel.Output.TrimEnd().Split(Environment.NewLine)));
        Assert.True(viewModel.IsTextPreviewVisible);
        // The delegate given to the window receives the content and the output format, which is
        // checked in place of a real upload.
        await viewModel.UploadCommand.ExecuteAsync(null);
        Assert.Equal(IndexerOutput.Txt, uploaded!.Value.Output);
    }

    [Fact]
    public void DirectoryIndexer_DepthFoldersOnlyAndTheStructuredFormats()
    {
        using ToolFiles files = new();
        Directory.CreateDirectory(files.Path("r/s/t"));
        File.WriteAllText(files.Path("r/s/x.bin"), "12");

        // Read from the UTF-8 bytes that Save as and Upload write, as an XML reader gets them.
        XElement xml = XElement.Load(new MemoryStream(Encoding.UTF8.GetBytes(DirectoryIndexer.Index(files.Path("r"), new IndexerSettings { Output = IndexerOutput.Xml, MaxDepthLevel = 1 }))));
        using JsonDocument json = JsonDocument.Parse(DirectoryIndexer.Index(files.Path("r"), new IndexerSettings { Output = IndexerOutput.Json }));
        string html = DirectoryIndexer.Index(files.Path("r"), new IndexerSettings { Output = IndexerOutput.Html, FoldersOnly = true });

        Assert.Equal("s", xml.Element("Folder")!.Attribute("Name")!.Value);
        Assert.Empty(xml.Element("Folder")!.Elements());
        Assert.Equal("x.bin", json.RootElement.GetProperty("folders")[0].GetProperty("files")[0].GetProperty("name").GetString());
        // The root size of 2 is the two bytes of x.bin, counted through the nested folder.
        Assert.Equal(2, json.RootElement.GetProperty("size").GetInt32());
        Assert.Contains("Index for r", html);
        Assert.DoesNotContain("x.bin", html);
    }

    [Fact]
    public void DirectoryIndexer_FolderPickedWithATrailingSeparatorKeepsItsName()
    {
        using ToolFiles files = new();
        Directory.CreateDirectory(files.Path("r"));

        // The trailing separator must not leave the heading with an empty folder name.
        string html = DirectoryIndexer.Index(files.Path("r") + Path.DirectorySeparatorChar, new IndexerSettings { DisplayPath = true, DisplayPathLimited = true });

        Assert.Contains("<h1>Index for r</h1>", html);
    }
}
