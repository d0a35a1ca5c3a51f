/*
 * Holds three static accent brushes that are created once and recoloured in place whenever
 * ThemeManager raises AccentColorChanged. It also has Apply, which prepares an editor window.
 * AccentBrush reads the accent colour from an application resource and falls back to white. The
 * text and border brushes take their colours from the dark accent palette and fall back to
 * AccentBrush's colour. Apply forces the dark variant, adds the editor stylesheet, binds the
 * chrome background, sets the font, and attaches the common icon pack.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.Icons;
using System;

namespace VelveVik.PhotoEditor.UI.Theme
{
    public static class PhotoEditorTheme
    {
        private static readonly Uri BaseUri = new("avares://VelveVik.PhotoEditor/");
        private static readonly Uri ThemeUri = new("avares://VelveVik.PhotoEditor/UI/Theme/PhotoEditorTheme.axaml");

        /// <summary>
        /// This must stay declared first: static initializers run in textual order, and the palette
        /// fallback in GetDarkPaletteColor reads AccentBrush.Color.
        /// </summary>
        public static SolidColorBrush AccentBrush { get; } = CreateAccentBrush();

        public static SolidColorBrush AccentTextBrush { get; } = CreatePaletteBrush(palette => palette.Text);

        public static SolidColorBrush AccentBorderBrush { get; } = CreatePaletteBrush(palette => palette.Border);

        private static SolidColorBrush CreateAccentBrush()
        {
            object? resource = null;
            // With no current Application, or a resource that is not a Color, resource stays
            // unusable and the brush starts white.
            Application.Current?.TryFindResource("VelveVik.Color.Accent.Start", ThemeManager.GetCurrentTheme(),
                out resource);
            SolidColorBrush brush = new(resource is Color color ? color : Colors.White);

            // This handler uses the colour carried by the event directly.
            ThemeManager.AccentColorChanged += (_, accent) => brush.Color = accent;

            return brush;
        }

        private static SolidColorBrush CreatePaletteBrush(Func<AccentPalette, Color> select)
        {
            SolidColorBrush brush = new(GetDarkPaletteColor(select));

            // This handler ignores the event's colour and re-reads the dark palette on every
            // change.
            ThemeManager.AccentColorChanged += (_, _) => brush.Color = GetDarkPaletteColor(select);

            return brush;
        }

        private static Color GetDarkPaletteColor(Func<AccentPalette, Color> select)
        {
            // It always reads the VelveVikDark palette, whatever the current theme is, which
            // matches Apply forcing the dark variant.
            AccentPalette? palette = ThemeManager.GetAccentPalette(ThemeManager.VelveVikDark);

            if (palette == null)
            {
                return AccentBrush.Color;
            }

            return select(palette);
        }

        /// <summary>
        /// Scoped to the <see cref="Window"/>, so our own palette never leaks into the host app's Window elements.
        /// </summary>
        public static void Apply(Window window)
        {
            window.RequestedThemeVariant = ThemeVariant.Dark;
            // The base URI lets relative references inside the stylesheet resolve against this
            // assembly.
            window.Styles.Add(new StyleInclude(BaseUri) { Source = ThemeUri });

            // Binding to the resource observable, rather than reading the resource once, keeps the
            // background in step if the resource changes.
            window.Bind(TemplatedControl.BackgroundProperty, window.GetResourceObservable("PE.Brush.Chrome"));
            window.FontFamily = new FontFamily("Segoe UI");
            window.FontSize = 12;

            IconPackScope.SetPack(window, IconPack.Common);
        }
    }
}
