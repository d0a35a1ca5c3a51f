using Avalonia.Threading;
using SkiaSharp;
using System.Threading.Tasks;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;

namespace VelveVik.PhotoEditor.UI.Commands;

/// <summary>
/// The live dialog preview: crop the active layer's region of interest, apply the dialog's current
/// filter to the crop on a background task, write it back, repaint. Only the region is filtered —
/// whole-layer filtering per keystroke would be unusable on large inputs. OK commits, Cancel reverts.
/// The region keeps a <c>margin</c> of context beyond the selection (the filter's
/// natural edge extension), so on a full-image or global filter this is a full-layer preview.
/// </summary>
public sealed partial class PreviewSession
{
    private readonly PhotoEditorWindow _editor;
    private readonly PhotoDocument _doc;
    private readonly RasterLayer _layer;
    private readonly SKBitmap _backup;
    private readonly SKRectI _region;
    private readonly DispatcherTimer _debounce;

    // Toggled by the dialog's preview check box; Preview() then reverts to the backup instead of
    // painting.
    public bool PreviewEnabled { get; set; } = true;

    public PreviewSession(PhotoEditorWindow editor, RasterLayer layer, int margin = 64)
    {
        _editor = editor;
        _doc = editor.Document;
        _layer = layer;
        // Grow the layer to cover the canvas before taking the backup.
        layer.EnsureCovers(_doc.Bounds);
        PixelSurface surface = layer.GetWritableSurface();
        _backup = surface.Bitmap.Copy();
        SKRectI target = _doc.SelectionBounds; // canvas
        // The selection is in canvas coordinates; subtracting the layer offset puts it in the
        // layer's own pixel space, where the region is cut.
        target.Offset(-layer.Offset.X, -layer.Offset.Y); // layer-local
        Target = target;
        SKRectI region = target;
        region.Inflate(margin, margin);
        // With a margin of 64, a 10 x 10 selection at (0, 0) becomes (-64, -64, 74, 74) and is
        // then clipped to the layer, giving (0, 0, 74, 74).
        region.Intersect(new SKRectI(0, 0, surface.Width, surface.Height));
        _region = region;
        _debounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
        _debounce.Tick += (_, _) =>
        {
            _debounce.Stop();
            if (_pending != null) _ = RunAsync(_pending);
        };
    }

    public SKRectI Target { get; }

    private Func<SKBitmap, SKBitmap>? _pending;
    private int _version;
    private bool _finished;
    // Cancel restores the backup while a debounced preview computes from it on a
    // background task — the reader count lets the backup be disposed only after the last reader
    // is done, whichever side that is.
    private int _backupReaders;
    private bool _backupReleased;
    private readonly object _backupLock = new();

    /// <summary>Debounced live preview; repeated calls coalesce into one render per 120 ms burst.</summary>
    public void Preview(Func<SKBitmap, SKBitmap> filter)
    {
        _pending = filter;
        if (!PreviewEnabled) { Restore(); return; }
        _debounce.Stop();
        _debounce.Start();
    }

    private async Task RunAsync(Func<SKBitmap, SKBitmap> filter)
    {
        // Each run takes a fresh version number; only the latest run may write its result back.
        int version = ++_version;
        SKBitmap? result = await Task.Run(() => Compute(filter));
        if (result == null) return;
        // A newer preview, a commit or a cancel has advanced _version or set _finished since this
        // render began, so this stale result is discarded.
        if (version != _version || _finished) { result.Dispose(); return; }
        WriteBack(result);
        result.Dispose();
    }

    /// <summary>
    /// Runs on a background task. Returns null when the backup is already released or the filter
    /// throws, and callers treat null as nothing to paint.
    /// </summary>
    private SKBitmap? Compute(Func<SKBitmap, SKBitmap> filter)
    {
        lock (_backupLock)
        {
            if (_backupReleased) return null;
            _backupReaders++;
        }
        try
        {
            using SKBitmap crop = ImageOps.Crop(_backup, _region);
            SKBitmap processed = filter(crop);
            // The filter may return a different size or pixel format; the result is stretched onto
            // a crop-sized Bgra8888 premultiplied bitmap so WriteBack receives the layout it
            // expects.
            if (processed.Width != crop.Width || processed.Height != crop.Height ||
                processed.ColorType != SKColorType.Bgra8888 || processed.AlphaType != SKAlphaType.Premul)
            {
                SKBitmap fit = ImageOps.CreateBitmap(crop.Width, crop.Height);
                fit.Erase(SKColors.Transparent); // sheared shapes keep their transparency, not black
                using (var canvas = new SKCanvas(fit))
                    canvas.DrawBitmap(processed, SKRect.Create(processed.Width, processed.Height),
                        SKRect.Create(crop.Width, crop.Height));
                processed.Dispose(); // only the fitted bitmap lives on (Cancel/dispose would double-dispose it)
                processed = fit;
            }
            return processed;
        }
        catch (Exception) { return null; }
        finally
        {
            lock (_backupLock)
            {
                // Whichever side finishes last disposes the backup: the last reader here, or
                // ReleaseBackup when no reader is active.
                if (--_backupReaders == 0 && _backupReleased) _backup.Dispose();
            }
        }
    }

    private void ReleaseBackup()
    {
        lock (_backupLock)
        {
            _backupReleased = true;
            if (_backupReaders == 0) _backup.Dispose();
        }
    }

    /// <summary>Restores the layer from the backup (preview off, Cancel reverts).</summary>
    public void Restore()
    {
        // After release, or when the surface or backup is already disposed, there is nothing to
        // restore from.
        if (_backupReleased || _layer.Surface.IsDisposed || _backup.Handle == IntPtr.Zero) return;
        using var canvas = new SKCanvas(_layer.Surface.Bitmap);
        using var paint = new SKPaint { BlendMode = SKBlendMode.Src };
        canvas.DrawBitmap(_backup, 0, 0, paint);
        var dirty = _region;
        // The region is layer-local, so it is shifted back into canvas coordinates for
        // invalidation.
        dirty.Offset(_layer.Offset.X, _layer.Offset.Y);
        _editor.InvalidateCanvas(dirty);
    }

    /// <summary>
    /// OK path: one last render on a background task (busy overlay, UI thread not blocked), commit
    /// the layer stroke, push the undo step. No synchronous double-render on the UI thread.
    /// </summary>
    public async Task CommitAsync(Func<SKBitmap, SKBitmap> filter, string historyName)
    {
        _debounce.Stop();
        ++_version; // an in-flight preview must not write over the committed result
        SKBitmap? result = null;
        await _editor.RunBusyAsync(historyName + "...", _ => Task.Run(() => result = Compute(filter)));

        // _finished is set only after the final render, so a preview still in flight finds it set
        // and discards its result.
        _finished = true;
        if (result != null)
        {
            WriteBack(result);
            result.Dispose();
        }
        // The backup is released before the commit, and Compute's reader count delays disposal
        // until any preview still reading it finishes.
        ReleaseBackup();
        _editor.Commit(historyName);
    }

    /// <summary>Cancel path: revert to the pre-dialog pixels.</summary>
    public void Cancel()
    {
        _debounce.Stop();
        ++_version;
        _finished = true;
        // Restore runs before ReleaseBackup because it returns early once the backup is released.
        Restore();
        ReleaseBackup();
    }
}
