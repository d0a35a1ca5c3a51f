using SkiaSharp;
using System.Threading.Tasks;
using VelveVik.PhotoEditor.Imaging;

namespace VelveVik.PhotoEditor.UI.Commands;

public sealed partial class PreviewSession
{
    /// <summary>Adjustment dialogs: the settings are copied, so later edits in the dialog do not race the render.</summary>
    public void Preview(AdjustmentSettings settings) => Preview(Adjust(settings.Clone()));

    public Task CommitAsync(AdjustmentSettings settings, string historyName) => CommitAsync(Adjust(settings.Clone()), historyName);

    /// <summary>Effects that change the crop in place.</summary>
    public void Preview(Action<SKBitmap> apply) => Preview(InPlace(apply));

    public Task CommitAsync(Action<SKBitmap> apply, string historyName) => CommitAsync(InPlace(apply), historyName);

    /// <summary>Ends the live preview (the dialog's preview box was cleared): the layer shows its own pixels again.</summary>
    public void Destroy()
    {
        _debounce.Stop();
        ++_version;
        PreviewEnabled = false;
        Restore();
    }

    private static Func<SKBitmap, SKBitmap> Adjust(AdjustmentSettings settings) => InPlace(crop => Adjustments.Apply(settings, crop, new SKRectI(0, 0, crop.Width, crop.Height)));

    private static Func<SKBitmap, SKBitmap> InPlace(Action<SKBitmap> apply) => crop =>
    {
        // The crop belongs to Compute, so the work is done on a copy that the caller disposes.
        SKBitmap copy = crop.Copy();
        apply(copy);
        return copy;
    };

    /// <summary>
    /// Puts the filtered crop into the layer over the region, mixed with the original pixels by
    /// the selection, so the margin of context and the unselected pixels stay as they were.
    /// </summary>
    private unsafe void WriteBack(SKBitmap result)
    {
        if (_layer.Surface.IsDisposed || _backupReleased) return;
        SKBitmap target = _layer.Surface.Bitmap;
        int ox = _layer.Offset.X, oy = _layer.Offset.Y;
        for (int y = _region.Top; y < _region.Bottom; y++)
        {
            uint* dst = (uint*)((byte*)target.GetPixels() + y * target.RowBytes);
            uint* src = (uint*)((byte*)result.GetPixels() + (y - _region.Top) * result.RowBytes);
            uint* orig = (uint*)((byte*)_backup.GetPixels() + y * _backup.RowBytes);
            for (int x = _region.Left; x < _region.Right; x++)
                dst[x] = ColorMath.LerpPremul(orig[x], src[x - _region.Left], _doc.SelectionAt(x + ox, y + oy));
        }
        SKRectI dirty = _region;
        dirty.Offset(ox, oy);
        _editor.InvalidateCanvas(dirty);
    }
}
