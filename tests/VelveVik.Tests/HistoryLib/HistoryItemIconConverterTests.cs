/*
 * Checks that HistoryItemIconConverter turns a history item into an icon key by its Type, ignoring
 * case: a missing Type gets the link icon, a favourite gets the star whatever its type, and a
 * value that is not a HistoryItem gets the file icon.
 */
using System.Globalization;
using VelveVik.HistoryLib;
using Xunit;

namespace VelveVik.Tests.HistoryLib;

public class HistoryItemIconConverterTests
{
    [Theory]
    [InlineData("Image", false, "app/image")]
    [InlineData("TEXT", false, "app/file-text")]
    [InlineData("file", false, "app/file")]
    [InlineData("URL", false, "app/link")]
    [InlineData(null, false, "app/link")]
    [InlineData("Image", true, "app/star")]
    public void ItemsGetTheIconOfTheirTypeOrTheStar(string? type, bool favorite, string icon)
    {
        Assert.Equal(icon, new HistoryItemIconConverter().Convert(new HistoryItem { Type = type, Favorite = favorite }, typeof(string), null!, CultureInfo.InvariantCulture));
    }

    [Fact]
    public void NonItemsGetTheFileIcon()
    {
        Assert.Equal("app/file", new HistoryItemIconConverter().Convert("x", typeof(string), null!, CultureInfo.InvariantCulture));
    }
}
