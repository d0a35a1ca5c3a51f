using System;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using SkiaSharp;
using VelveVik.PhotoEditor.Core;

namespace VelveVik.PhotoEditor;

/// <summary>
/// One open document tab: the view state (zoom, pan, rotation) and the rendered composite.
/// Pan is the offset of the document centre from the viewport centre, in screen pixels, so the
/// view rotates around the document centre and stays centred when the viewport resizes.
/// </summary>
public sealed class DocumentView : IDisposable
{
    private static readonly double[] ZoomSteps =
    {
        0.01, 0.02, 0.03, 0.05, 0.0625, 0.0833, 0.125, 0.1667, 0.25, 0.3333, 0.5, 0.6667, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 32, 64
    };

    private SKBitmap? _composite;
    private WriteableBitmap? _display;
    private SKRectI _dirty = SKRectI.Empty;
    private bool _dirtyAll = true;
    private double _zoom = 1;

    public DocumentView(PhotoDocument document)
    {
        Document = document;
        document.Invalidated += MarkDirty;
    }

    public PhotoDocument Document { get; }

    public double Zoom
    {
        get => _zoom;
        set => _zoom = Math.Clamp(value, 0.01, 64);
    }

    public Vector Pan { get; set; }

    /// <summary>Degrees, clockwise.</summary>
    public double Rotation { get; set; }

    public Size Viewport { get; set; }

    public double RenderScaling { get; set; } = 1;

    public bool NeedsFit { get; private set; } = true;

    /// <summary>Dash offset of the marching ants.</summary>
    public int AntsPhase { get; set; }

    /// <summary>The flattened document, brought up to date by Update.</summary>
    public SKBitmap Composite
    {
        get
        {
            if (_composite == null) Update();
            return _composite!;
        }
    }

    /// <summary>What the canvas draws: the composite, or the viewed channel, with the quick-mask and visible alpha-channel tints.</summary>
    public IImage? Display => _display;

    public Matrix DocToScreenMatrix =>
        Matrix.CreateTranslation(-Document.Width / 2.0, -Document.Height / 2.0)
        * Matrix.CreateScale(Zoom, Zoom)
        * Matrix.CreateRotation(Rotation * Math.PI / 180)
        * Matrix.CreateTranslation(Viewport.Width / 2 + Pan.X, Viewport.Height / 2 + Pan.Y);

    public Point DocToScreen(SKPoint p) => new Point(p.X, p.Y).Transform(DocToScreenMatrix);

    public SKPoint ScreenToDoc(Point p)
    {
        Point d = p.Transform(DocToScreenMatrix.Invert());
        return new SKPoint((float)d.X, (float)d.Y);
    }

    public void MarkDirty(SKRectI? area = null)
    {
        if (area is { } a)
            _dirty = _dirty.IsEmpty ? a : SKRectI.Union(_dirty, a);
        else
            _dirtyAll = true;
    }

    /// <summary>
    /// Recomposites the dirty area (everything when forced or after a size change) and copies it
    /// into the display bitmap.
    /// </summary>
    public unsafe void Update(bool forceRecompose = false)
    {
        PhotoDocument doc = Document;
        if (_composite == null || _composite.Width != doc.Width || _composite.Height != doc.Height)
        {
            _composite?.Dispose();
            _composite = new SKBitmap(new SKImageInfo(doc.Width, doc.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            _composite.Erase(SKColors.Transparent);
            _display?.Dispose();
            _display = null;
            _dirtyAll = true;
        }
        if (_display == null)
        {
            _display = new WriteableBitmap(new PixelSize(doc.Width, doc.Height), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
            _dirtyAll = true;
        }
        if (forceRecompose) _dirtyAll = true;
        if (!_dirtyAll && _dirty.IsEmpty) return;

        SKRectI area = _dirtyAll ? doc.Bounds : SKRectI.Intersect(_dirty, doc.Bounds);
        _dirtyAll = false;
        _dirty = SKRectI.Empty;
        if (area.IsEmpty) return;

        Compositor.Render(doc, _composite, area);

        ChannelView channel = doc.ChannelView;
        PixelSurface? quickMask = doc.QuickMask ? doc.Selection : null;
        // Each alpha channel whose eye is on in the Channels panel is tinted like the quick mask.
        PixelSurface[] overlays = doc.Channels.Where(c => c.Visible).Select(c => c.Mask).ToArray();
        using ILockedFramebuffer locked = _display.Lock();
        for (int y = area.Top; y < area.Bottom; y++)
        {
            uint* src = (uint*)((byte*)_composite.GetPixels() + y * _composite.RowBytes);
            uint* dst = (uint*)((byte*)locked.Address + y * locked.RowBytes);
            for (int x = area.Left; x < area.Right; x++)
            {
                uint p = src[x];
                if (channel != ChannelView.Composite)
                {
                    // One channel alone shows as an opaque grey image of that channel.
                    uint a = p >> 24;
                    uint v = channel switch { ChannelView.Red => (p >> 16) & 0xFF, ChannelView.Green => (p >> 8) & 0xFF, _ => p & 0xFF };
                    if (a > 0) v = Math.Min(255, v * 255 / a);
                    p = 0xFF000000u | (v << 16) | (v << 8) | v;
                }
                if (doc.QuickMask)
                {
                    // Quick mask: a half-opaque red over what is not selected (everything when
                    // there is no selection is selected, so nothing is tinted).
                    p = Tint(p, quickMask == null ? 0u : 255u - ((byte*)quickMask.Pixels)[y * quickMask.RowBytes + x]);
                }
                foreach (PixelSurface overlay in overlays)
                    p = Tint(p, 255u - ((byte*)overlay.Pixels)[y * overlay.RowBytes + x]);
                dst[x] = p;
            }
        }
    }

    /// <summary>Lays half-opaque red over a premultiplied pixel, in proportion to how unselected (0..255) it is.</summary>
    private static uint Tint(uint p, uint unselected)
    {
        uint t = unselected / 2;
        uint inv = 255 - t;
        uint a = ((p >> 24) * inv + 255 * t) / 255;
        uint r = (((p >> 16) & 0xFF) * inv + 255 * t) / 255;
        uint g = ((p >> 8) & 0xFF) * inv / 255;
        uint b = (p & 0xFF) * inv / 255;
        return (a << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>The first layout fits the document to the viewport.</summary>
    public void FitInitial()
    {
        NeedsFit = false;
        FitOnScreen();
        // A small document opens at 100% rather than enlarged.
        Zoom = Math.Min(Zoom, 1);
    }

    /// <summary>Keeps the document point under the anchor fixed while zooming.</summary>
    public void ZoomAt(double zoom, Point anchor)
    {
        SKPoint docPoint = ScreenToDoc(anchor);
        Zoom = zoom;
        Point moved = DocToScreen(docPoint);
        Pan += anchor - moved;
    }

    public void ZoomStep(bool zoomIn, Point anchor)
    {
        double next = Zoom;
        if (zoomIn)
        {
            foreach (double step in ZoomSteps)
                if (step > Zoom * 1.0001) { next = step; break; }
        }
        else
        {
            for (int i = ZoomSteps.Length - 1; i >= 0; i--)
                if (ZoomSteps[i] < Zoom / 1.0001) { next = ZoomSteps[i]; break; }
        }
        ZoomAt(next, anchor);
    }

    /// <summary>The whole document in view, with a small margin.</summary>
    public void FitOnScreen()
    {
        if (Viewport.Width <= 0 || Viewport.Height <= 0) { NeedsFit = true; return; }
        Zoom = Math.Min((Viewport.Width - 40) / Document.Width, (Viewport.Height - 40) / Document.Height);
        Pan = default;
    }

    /// <summary>The document covers the viewport.</summary>
    public void FillScreen()
    {
        if (Viewport.Width <= 0 || Viewport.Height <= 0) return;
        Zoom = Math.Max(Viewport.Width / Document.Width, Viewport.Height / Document.Height);
        Pan = default;
    }

    /// <summary>100%, about the viewport centre.</summary>
    public void ActualPixels() => ZoomAt(1, new Point(Viewport.Width / 2, Viewport.Height / 2));

    public void Dispose()
    {
        Document.Invalidated -= MarkDirty;
        _display?.Dispose();
        _display = null;
        _composite?.Dispose();
        _composite = null;
    }
}
