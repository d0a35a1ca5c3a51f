/*
 * Builds the new-sprite dialog from the saved editor settings. Each field hands back a getter, and
 * the getters are read only after ShowAsync reports acceptance. On acceptance, the chosen values
 * are written back to the settings, and a sprite is then created and opened in the window.
 * Cancelling returns without changing the settings.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.UI.Dialogs;

public static class NewSpriteDialog
{
    private static readonly (int W, int H)[] Sizes = { (16, 16), (32, 32), (48, 48), (64, 64), (128, 128), (256, 256), (320, 180), (640, 360) };

    public static async Task ShowAsync(PixelEditorWindow w)
    {
        EditorSettings s = w.Settings;
        Form form = new(w);
        // The configure callbacks inside Number fill these before the chips are built, so the chip
        // click handlers below can rely on them.
        NumericUpDown? widthBox = null, heightBox = null;
        System.Func<int> width = form.Number(Strings.Options_Width, 1, Sprite.MaxSize, s.NewWidth, 1, b => widthBox = b);
        System.Func<int> height = form.Number(Strings.Options_Height, 1, Sprite.MaxSize, s.NewHeight, 1, b => heightBox = b);

        WrapPanel chips = new() { Orientation = Avalonia.Layout.Orientation.Horizontal };
        foreach ((int pw, int ph) in Sizes)
        {
            Button chip = new() { Content = $"{pw}×{ph}", Margin = new Thickness(0, 0, 4, 4), Padding = new Thickness(7, 2) };
            chip.Click += (_, _) => { widthBox!.Value = pw; heightBox!.Value = ph; };
            chips.Children.Add(chip);
        }
        form.AddRow(Strings.Dialog_Presets, chips);

        // Clamping keeps a stored frame count outside the box range from seeding the box; for
        // example, a saved 0 starts at 1.
        System.Func<int> frames = form.Number(Strings.Export_Frames, 1, 999, System.Math.Clamp(s.NewFrames, 1, 999));
        System.Func<bool> transparent = form.Check(Strings.Dialog_TransparentBackground, s.NewTransparent);
        System.Collections.Generic.List<(string Name, string Value)> palettes = Palettes.Presets
            .Select(p => ($"{p.Name} ({p.Colors.Length})", p.Name)).ToList();
        // Falls back to the first preset when the saved palette name matches none of the presets.
        System.Func<string> palette = form.Combo(Strings.Panel_Palette, palettes,
            palettes.Any(p => p.Value == s.NewPalette) ? s.NewPalette : palettes[0].Value);

        if (!await form.ShowAsync(Strings.Dialog_NewSprite, 400, okText: Strings.Dialog_Create))
        {
            return;
        }
        s.NewWidth = width();
        s.NewHeight = height();
        s.NewTransparent = transparent();
        s.NewPalette = palette();
        s.NewFrames = frames();

        // The number counts the views with no file path; with two unsaved views open, the new
        // sprite is numbered 3.
        int untitled = w.Views.Count(v => v.Sprite.FilePath is null) + 1;
        Sprite created = Sprite.Create(width(), height(), string.Format(Strings.Sprite_Untitled, untitled), DefaultLayerName(),
            transparent() ? Argb.Transparent : w.BackgroundColor);
        created.Palette = Palettes.Presets.First(p => p.Name == palette()).Colors.ToList();
        // Inserts one frame for each count above one, at indices 1 upward; a count of 3 inserts at
        // 1 and 2. The first frame is then made active.
        for (int extra = 1; extra < frames(); extra++)
        {
            created.InsertFrame(extra, 0, false);
        }
        created.SetActiveFrame(0);
        w.OpenSprite(created, Strings.History_New);
    }

    internal static string DefaultLayerName() => Strings.Layer_DefaultName + " 1";
}
