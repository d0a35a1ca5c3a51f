/*
 * Tests for the FileHelpers path helpers: reading a file name's extension with options for a
 * leading dot and two-part extensions, classing paths and URLs as image, text or video files, and
 * creating the parent folders of a file path.
 */
using VelveVik.HelpersLib;
using Xunit;

namespace VelveVik.Tests.HelpersLib;

public class FileHelpersTests
{
    /// <summary>
    /// The cases pin down the two-part rule: tar and sql are joined to gz, while 05 (digits) and
    /// holiday (long) are not; dots in folder names, a leading dot and a trailing dot give no
    /// extension, and the case of the letters is kept.
    /// </summary>
    [Theory]
    [InlineData("photo.png", "png")]
    [InlineData("/home/me/dir.v2/Shot.PNG", "PNG")]
    [InlineData("archive.tar.gz", "tar.gz")]
    [InlineData("backup.sql.gz", "sql.gz")]
    [InlineData("Screenshot 2024.01.05.png", "png")]
    [InlineData("my.holiday.jpg", "jpg")]
    [InlineData("README", "")]
    [InlineData("dir.d/README", "")]
    [InlineData(".gitignore", "")]
    [InlineData("ends.with.", "")]
    public void GetFileNameExtension_TakesLastAndShortLetterSecondExtension(string path, string expected)
    {
        Assert.Equal(expected, FileHelpers.GetFileNameExtension(path, false, true));
    }

    [Fact]
    public void GetFileNameExtension_DotAndSecondExtensionOptions()
    {
        // The second argument adds the leading dot; when the third is left out tar.gz is still
        // returned, while false gives only the last part.
        Assert.Equal(".tar.gz", FileHelpers.GetFileNameExtension("archive.tar.gz", true));
        Assert.Equal("gz", FileHelpers.GetFileNameExtension("archive.tar.gz", false, false));
        Assert.Equal("", FileHelpers.GetFileNameExtension("README", true));
    }

    /// <summary>
    /// A URL's query and fragment are ignored, so only the path decides: view.php is not an image
    /// even though its query names cat.png, and tar.gz is not an image either.
    /// </summary>
    [Theory]
    [InlineData("/tmp/a.JPG", true)]
    [InlineData("https://example.com/i/cat.png?width=200&v=3#top", true)]
    [InlineData("https://example.com/view.php?file=cat.png", false)]
    [InlineData("https://example.com/cat", false)]
    [InlineData("archive.tar.gz", false)]
    [InlineData("", false)]
    public void IsImageFile_JudgesPathOfUrlsWithoutQuery(string path, bool expected)
    {
        Assert.Equal(expected, FileHelpers.IsImageFile(path));
    }

    [Fact]
    public void IsTextFileAndIsVideoFile_UseTheirExtensionLists()
    {
        Assert.True(FileHelpers.IsTextFile("notes.TXT"));
        Assert.False(FileHelpers.IsTextFile("photo.png"));
        Assert.True(FileHelpers.IsVideoFile("clip.mp4"));
        Assert.True(FileHelpers.IsVideoFile("https://example.com/clip.M4V?t=10"));
        Assert.False(FileHelpers.IsVideoFile("clip.gif"));
    }

    [Fact]
    public void CreateDirectoryFromFilePath_CreatesParentsAndIgnoresBareNames()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        string file = Path.Combine(root, "a", "b", "History.json");

        FileHelpers.CreateDirectoryFromFilePath(file);
        // A bare file name has no folder part and must pass without error; only folders are made,
        // never the file itself.
        FileHelpers.CreateDirectoryFromFilePath("History.json");

        Assert.True(Directory.Exists(Path.Combine(root, "a", "b")));
        Assert.False(File.Exists(file));
    }
}
