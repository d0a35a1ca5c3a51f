using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Styling;
using VelveVik.AvaloniaUI.Theming;
using Xunit;

namespace VelveVik.Tests.AvaloniaUI;

public partial class ThemeTests
{
    /// <summary>
    /// At least one segment must follow the kind, e.g. "VelveVik.Brush.Text.Secondary".
    /// </summary>
    [GeneratedRegex(@"VelveVik\.(Brush|Color|FontSize|FontFamily)(\.[A-Za-z]+)+")]
    private static partial Regex ThemeKey();

    /// <summary>Every theme key that any part's .axaml or code reads.</summary>
    private static IEnumerable<string> KeysReadByTheParts()
    {
        DirectoryInfo root = new(AppContext.BaseDirectory);
        // Walks up from the test output folder to the solution root. If no parent holds the file,
        // Parent! is null and the loop fails.
        while (!File.Exists(Path.Combine(root.FullName, "VelveVik.slnx")))
        {
            root = root.Parent!;
        }

        // Only top-level folders named VelveVik.* are scanned.
        return root.EnumerateDirectories("VelveVik.*").SelectMany(part => part.EnumerateFiles("*.*", SearchOption.AllDirectories))
            .Where(file => file.Extension is ".cs" or ".axaml")
            .SelectMany(file => ThemeKey().Matches(File.ReadAllText(file.FullName)).Select(match => match.Value))
            .Distinct();
    }

    [AvaloniaFact]
    public void EveryKeyThePartsRead_ResolvesInDarkAndLight_WithItsKindOfValue()
    {
        List<string> keys = KeysReadByTheParts().ToList();
        // Guards against a scan that finds nothing, which would let the loops below pass with no
        // checks.
        Assert.Contains("VelveVik.Brush.Text.Secondary", keys);

        foreach (ThemeVariant variant in new[] { ThemeVariant.Dark, ThemeVariant.Light, ThemeManager.VelveVikDark, ThemeManager.VelveVikLight })
        {
            foreach (string key in keys)
            {
                Assert.True(Application.Current!.TryFindResource(key, variant, out object? value), $"{key} ({variant})");
                // The kind is the second segment. The regex admits only FontFamily for the last
                // branch.
                Type expected = key.Split('.')[1] switch
                {
                    "Brush" => typeof(IBrush),
                    "Color" => typeof(Color),
                    "FontSize" => typeof(double),
                    _ => typeof(FontFamily),
                };
                Assert.IsAssignableFrom(expected, value);
            }
        }
    }

    [AvaloniaFact]
    public void TheVariants_DifferAndGiveTheirAccentPalettes()
    {
        Application.Current!.TryFindResource("VelveVik.Brush.Background.Main", ThemeManager.VelveVikDark, out object? dark);
        Application.Current!.TryFindResource("VelveVik.Brush.Background.Main", ThemeManager.VelveVikLight, out object? light);
        Application.Current!.TryFindResource("VelveVik.Color.Accent.Text", ThemeManager.VelveVikLight, out object? lightAccentText);

        Assert.NotEqual(((ISolidColorBrush)dark!).Color, ((ISolidColorBrush)light!).Color);
        // The test app starts in the dark variant; a test that changes the theme would break this.
        Assert.Equal(ThemeManager.VelveVikDark, ThemeManager.GetCurrentTheme());
        Assert.Equal(lightAccentText, ThemeManager.GetAccentPalette(ThemeManager.VelveVikLight)!.Text);
        Assert.NotEqual(ThemeManager.GetAccentPalette(ThemeManager.VelveVikDark)!.Text, ThemeManager.GetAccentPalette(ThemeManager.VelveVikLight)!.Text);
    }

    [AvaloniaFact]
    public void SharedStyleClasses_ApplyInAWindow()
    {
        Border panel = new() { Classes = { "tool-panel" } };
        Button filter = new() { Classes = { "filter-button", "active" } };
        Window window = new() { RequestedThemeVariant = ThemeManager.VelveVikLight, Content = new StackPanel { Children = { panel, filter } } };
        window.Show();

        // Looked up with the window's own variant, so the values are the light ones the styles
        // use.
        window.TryFindResource("VelveVik.Brush.Background.Panel", window.ActualThemeVariant, out object? panelBrush);
        window.TryFindResource("VelveVik.Brush.Accent", window.ActualThemeVariant, out object? accent);
        // Same instance: the style must use the resource itself, not a copy of its colour.
        Assert.Same(panelBrush, panel.Background);
        Assert.Same(accent, filter.Background);
        window.Close();
    }

    [AvaloniaFact]
    public void AccentPalette_PicksContrastByLuminance()
    {
        Assert.Equal(Colors.White, AccentPalette.GetHaloColor(new SolidColorBrush(Color.FromRgb(30, 30, 120))));
        Assert.Equal(Colors.Black, AccentPalette.GetHaloColor(Brushes.Yellow));
        Assert.Equal(Colors.Black, AccentPalette.GetHaloColor(new LinearGradientBrush()));
        // Grey 128 is the first level that gets black text; 127 still gets white.
        Assert.Equal(Colors.Black, AccentPalette.GetTextColorOn(Color.FromRgb(128, 128, 128)));
        Assert.Equal(Colors.White, AccentPalette.GetTextColorOn(Color.FromRgb(127, 127, 127)));
    }
}
