using System.Globalization;
using System.Reflection;
using System.Resources;
using Xunit;

namespace VelveVik.Tests.Localization;

/// <summary>Checks shared by each part's Strings tests.</summary>
internal static class ResourceChecks
{
    /// <summary>Every static string property of a generated Strings class returns a non-empty value.</summary>
    public static void AllPropertiesHaveValues(Type strings)
    {
        List<string> empty = strings.GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(property => property.PropertyType == typeof(string))
            .Where(property => string.IsNullOrEmpty((string?)property.GetValue(null)))
            .Select(property => property.Name)
            .ToList();

        Assert.Empty(empty);
    }

    /// <summary>Each key formats with exactly the number of arguments its callers pass: every argument appears and none beyond.</summary>
    public static void FormatsWithArgumentCounts(ResourceManager resources, IEnumerable<(string Key, int Count)> keys)
    {
        foreach ((string key, int count) in keys)
        {
            string? format = resources.GetString(key, CultureInfo.InvariantCulture);
            Assert.False(string.IsNullOrEmpty(format), key);

            object[] markers = Enumerable.Range(0, count).Select(i => (object)$"\u0001{i}\u0001").ToArray();
            string text = string.Format(CultureInfo.InvariantCulture, format, markers);

            foreach (object marker in markers)
            {
                Assert.True(text.Contains((string)marker), $"{key} drops an argument: {format}");
            }

            // One argument fewer must fail, so the format holds no placeholder beyond the callers' count.
            if (count > 0)
            {
                Assert.Throws<FormatException>(() => string.Format(CultureInfo.InvariantCulture, format, markers[..^1]));
            }
        }
    }
}
