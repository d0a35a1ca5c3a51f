using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;

namespace VelveVik.AvaloniaUI.Theming;

/// <summary>
/// The suite's two theme variants and the accent colours derived for each. The variants inherit Dark and
/// Light, so Fluent's and the VelveVik theme's Dark/Light dictionaries serve them.
/// </summary>
public static class ThemeManager
{
    /// <summary>Keys of the .axaml ThemeDictionaries; a window shows them through RequestedThemeVariant.</summary>
    public static readonly ThemeVariant VelveVikDark = new("VelveVikDark", ThemeVariant.Dark);
    public static readonly ThemeVariant VelveVikLight = new("VelveVikLight", ThemeVariant.Light);

#pragma warning disable CS0067 // Raised by a host that lets the user change the accent; nothing here does.
    /// <summary>Gives the new accent colour; derived brushes re-read their palette.</summary>
    public static event EventHandler<Color>? AccentColorChanged;
#pragma warning restore CS0067

    /// <summary>The variant matching the running application's theme: VelveVikLight for a light app, else VelveVikDark.</summary>
    public static ThemeVariant GetCurrentTheme()
    {
        return Inherits(Application.Current?.ActualThemeVariant, ThemeVariant.Light) ? VelveVikLight : VelveVikDark;
    }

    /// <summary>
    /// The accent colours the theme defines for the variant (VelveVik.Color.Accent.Text and .Border), or null
    /// without a running application or when the theme lacks them.
    /// </summary>
    public static AccentPalette? GetAccentPalette(ThemeVariant theme)
    {
        Application? application = Application.Current;
        if (application is not null
            && application.TryFindResource("VelveVik.Color.Accent.Text", theme, out object? text) && text is Color textColor
            && application.TryFindResource("VelveVik.Color.Accent.Border", theme, out object? border) && border is Color borderColor)
        {
            return new AccentPalette(textColor, borderColor);
        }

        return null;
    }

    private static bool Inherits(ThemeVariant? variant, ThemeVariant ancestor)
    {
        for (; variant is not null; variant = variant.InheritVariant)
        {
            if (variant == ancestor)
            {
                return true;
            }
        }

        return false;
    }
}
