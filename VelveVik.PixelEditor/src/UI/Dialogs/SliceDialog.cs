/*
 * Edits one slice's name, color, bounds, optional nine-slice center and optional pivot, then
 * writes them to the slice and commits a history step. It returns false if there is no sprite, if
 * the form is cancelled, or if the sprite or the slice went away while the form was open.
 */
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using SkiaSharp;

namespace VelveVik.PixelEditor.UI.Dialogs;

public static class SliceDialog
{
    public static async Task<bool> ShowAsync(PixelEditorWindow w, Slice slice)
    {
        var sprite = w.Sprite;
        if (sprite == null) return false;
        var f = new Form(w);
        var rect = slice.Bounds;
        var name = f.Text(Strings.Dialog_Name, slice.Name);
        var color = f.Color(Strings.Dialog_Color, slice.Color);
        var x = f.Number("X", -8192, 8192, rect.Left);
        var y = f.Number("Y", -8192, 8192, rect.Top);
        var width = f.Number(Strings.Options_Width, 1, 8192, rect.Width);
        var height = f.Number(Strings.Options_Height, 1, 8192, rect.Height);
        // Without a center, the fields are prefilled with the middle third. For a 10x9 slice that
        // gives left 3, top 3, width 10-6=4 and height 9-6=3.
        var center = slice.Center ?? SKRectI.Create(
            Math.Max(0, rect.Width / 3), Math.Max(0, rect.Height / 3),
            Math.Max(1, rect.Width - rect.Width / 3 * 2), Math.Max(1, rect.Height - rect.Height / 3 * 2));
        var nine = f.Check(Strings.Slice_NineSlice, slice.Center != null);
        var cx = f.Number(Strings.Slice_CenterX, 0, 8192, center.Left);
        var cy = f.Number(Strings.Slice_CenterY, 0, 8192, center.Top);
        var cw = f.Number(Strings.Slice_CenterWidth, 1, 8192, center.Width);
        var ch = f.Number(Strings.Slice_CenterHeight, 1, 8192, center.Height);
        // The default pivot is bottom center, for example (5, 9) for a 10x9 slice.
        var pivot = slice.Pivot ?? new SKPointI(rect.Width / 2, rect.Height);
        var hasPivot = f.Check(Strings.Slice_Pivot, slice.Pivot != null);
        var px = f.Number(Strings.Slice_PivotX, -8192, 8192, pivot.X);
        var py = f.Number(Strings.Slice_PivotY, -8192, 8192, pivot.Y);
        f.Note(Strings.Slice_Note);
        if (!await f.ShowAsync(Strings.Slice_Properties, 380) || w.Sprite != sprite ||
            !sprite.Slices.Contains(slice)) return false;
        // A blank name keeps the old one.
        if (!string.IsNullOrWhiteSpace(name())) slice.Name = name().Trim();
        slice.Color = Argb.Opaque(color());
        slice.Bounds = SKRectI.Create(x(), y(), width(), height());
        // Keeps the center inside the new bounds. Its origin is limited to width-1 and height-1,
        // and its size to what remains, never below 1. With width 10 and center X 12, X becomes 9
        // and the center width becomes 1.
        slice.Center = nine()
            ? SKRectI.Create(Math.Min(cx(), width() - 1), Math.Min(cy(), height() - 1),
                Math.Clamp(cw(), 1, width() - Math.Min(cx(), width() - 1)),
                Math.Clamp(ch(), 1, height() - Math.Min(cy(), height() - 1)))
            : null;
        slice.Pivot = hasPivot() ? new SKPointI(px(), py()) : null;
        w.Commit(Strings.History_RenameSlice);
        return true;
    }
}
