using System;
using Avalonia;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using VelveVik.AvaloniaUI.Theming;

namespace VelveVik.AvaloniaUI.Integration;

/// <summary>
/// The application the suite runs in when no host application exists: Fluent, the ColorPicker theme and the
/// VelveVik theme, in the VelveVik dark variant.
/// </summary>
public sealed class VelveVikApplication : Application
{
    private static readonly Uri BaseUri = new("avares://VelveVik.Avalonia/");

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new StyleInclude(BaseUri) { Source = new Uri("avares://Avalonia.Controls.ColorPicker/Themes/Fluent/Fluent.xaml") });
        Styles.Add(new StyleInclude(BaseUri) { Source = new Uri("avares://VelveVik.Avalonia/src/VelveVikTheme.axaml") });
        RequestedThemeVariant = ThemeManager.VelveVikDark;
    }
}
