/*
 * Shows a modal form for resizing an image and returns the chosen width, height, resolution and
 * resample method, or null when the dialog is cancelled. The width, height and percent spinners
 * are linked through ValueChanged handlers, and a shared updating flag stops one edit from echoing
 * back through the others.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public static class ImageSizeDialog
{
    public static async Task<Result?> ShowAsync(Window owner, int width, int height, float resolution, ResampleMethod method)
    {
        var w = DialogBuilder.Number(1, 30000, width, 1, "0");
        var h = DialogBuilder.Number(1, 30000, height, 1, "0");
        var percent = DialogBuilder.Number(1, 10000, 100, 1, "0.##");
        var dpi = DialogBuilder.Number(1, 10000, resolution, 1, "0");
        var constrain = true;
        var link = new CheckBox { Content = Strings.ImageSizeDialog_ConstrainProportions, IsChecked = true };
        var updating = false;
        // While an action runs, updating stays set, so the ValueChanged events it raises on other
        // spinners return early instead of recursing.
        void Sync(System.Action action) { if (updating) return; updating = true; action(); updating = false; }
        // For an 800×600 image, typing 400 sets height to round(400·600/800) = 300 when
        // proportions are constrained, and always sets percent to 50.
        w.ValueChanged += (_, e) => Sync(() => { var v = e.NewValue ?? width; if (constrain) h.Value = System.Math.Max(1, System.Math.Round((v * height) / width)); percent.Value = System.Math.Round(v * 100m / width, 2); });
        h.ValueChanged += (_, e) => Sync(() => { var v = e.NewValue ?? height; if (constrain) w.Value = System.Math.Max(1, System.Math.Round((v * width) / height)); });
        // Percent scales both dimensions from the original size whatever the checkbox says: 50% of
        // 800×600 gives 400×300, and Max keeps each at least 1.
        percent.ValueChanged += (_, e) => Sync(() => { var p = e.NewValue ?? 100m; w.Value = System.Math.Max(1, System.Math.Round(width * p / 100)); h.Value = System.Math.Max(1, System.Math.Round(height * p / 100)); });
        link.IsCheckedChanged += (_, _) => constrain = link.IsChecked == true;
        var grid = DialogBuilder.Form();
        DialogBuilder.AddFull(grid, new TextBlock { Text = string.Format(Strings.CanvasSizeDialog_CurrentSize, width, height), Opacity = 0.8 });
        DialogBuilder.AddRow(grid, Strings.EditorCommands_WidthPxColon, w);
        DialogBuilder.AddRow(grid, Strings.ExportDialog_HeightPxColon, h);
        DialogBuilder.AddRow(grid, Strings.ImageSizeDialog_PercentColon, percent);
        DialogBuilder.AddFull(grid, link);
        DialogBuilder.AddRow(grid, Strings.NewDocumentDialog_ResolutionColon, dpi);
        // The combo callback writes the selection back into the method parameter, which the
        // returned Result then reads.
        DialogBuilder.AddRow(grid, Strings.ImageSizeDialog_ResampleColon, DialogBuilder.Combo(System.Enum.GetValues<ResampleMethod>().Select(m => (l: EnumNames.Get(m), v: m)), method, v => method = v));
        if (!await DialogBuilder.ShowAsync(owner, Strings.EditorCommands_ImageSize, grid, 420)) return null;
        // Any empty spinner falls back to the size or resolution passed in.
        return new Result((int)(w.Value ?? width), (int)(h.Value ?? height), (float)(dpi.Value ?? (decimal)resolution), method);
    }

    public sealed record Result(int Width, int Height, float Resolution, ResampleMethod Method);
}
