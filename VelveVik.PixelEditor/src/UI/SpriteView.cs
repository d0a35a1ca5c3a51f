/*
 * Keeps a sprite's on-screen bitmap and its zoom/pan view in step with the document. Callers
 * report changed rectangles through MarkDirty. Update then recomposes only that area, or the whole
 * frame when the size, shown frame, onion state or cached onion layer changes. It blends the
 * onion-skin ghosts over the result and writes premultiplied pixels into a WriteableBitmap. Zoom
 * and pan map document coordinates to screen coordinates; PanBy, ZoomTo and FitArea pass the pan
 * through ClampPan.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using VelveVik.PixelEditor.Core;
using SkiaSharp;

namespace VelveVik.PixelEditor.UI;

public sealed class SpriteView : System.IDisposable
{
    /// <summary>
    /// Ascending preset zoom steps. ZoomStep moves between neighbours, ZoomTo clamps to the first
    /// and last entries, and the fit methods take the largest entry that fits.
    /// </summary>
    public static readonly double[] ZoomLevels =
    {
        0.125, 0.25, 0.5, 1, 2, 3, 4, 5, 6, 8, 10, 12, 16, 20, 24, 32, 48, 64
    };

    private PixelBuffer _composite;
    private PixelBuffer? _onion;
    /// <summary>
    /// Cache key for the onion layer; a change in any element (frame, sprite version, history state
    /// or an onion setting) forces BuildOnion to run again.
    /// </summary>
    private (int frame, int version, object state, int previous, int next, int opacity, bool tint, (bool tagOnly, bool loop)) _onionKey;
    private bool _shownOnion;
    /// <summary>
    /// Union of all areas passed to MarkDirty since the last Update, in document pixels; ignored
    /// when _dirtyAll is set.
    /// </summary>
    private SKRectI _dirty = SKRectI.Empty;
    private bool _dirtyAll = true;
    /// <summary>
    /// Frame last written to Display; -1 means nothing has been shown yet.
    /// </summary>
    private int _shownFrame = -1;

    public SpriteView(Sprite sprite)
    {
        Sprite = sprite;
        _composite = new PixelBuffer(sprite.Width, sprite.Height);
        // Doubled axis values equal to the sprite size put each axis at the centre, e.g. width 32
        // gives AxisX2 32, the edge at x = 16.
        AxisX2 = sprite.Width;
        AxisY2 = sprite.Height;
    }

    public Sprite Sprite { get; }
    public double Zoom { get; private set; } = 1;
    public double PanX { get; private set; }
    public double PanY { get; private set; }
    public Size Viewport { get; set; }
    public bool NeedsFit { get; set; } = true;

    /// <summary>Symmetry axis positions, stored doubled so they can sit on pixel edges.</summary>
    public int AxisX2 { get; set; }
    public int AxisY2 { get; set; }

    public int AntsPhase { get; set; }
    public List<Guide> Guides { get; } = new();

    /// <summary>While playing, the frame being previewed; null while editing.</summary>
    public int? PlayFrame { get; set; }

    public int ShownFrame => Math.Clamp(PlayFrame ?? Sprite.ActiveFrame, 0, Sprite.Frames.Count - 1);

    /// <summary>The on-screen composite for the current state.</summary>
    public PixelBuffer Composite => _composite;

    public WriteableBitmap? Display { get; private set; }

    /// <summary>
    /// Scales by Zoom and then translates by the pan, the same mapping ToScreen computes.
    /// </summary>
    public Matrix Matrix => Matrix.CreateScale(Zoom, Zoom) * Matrix.CreateTranslation(PanX, PanY);

    public Point ToScreen(double x, double y) => new(x * Zoom + PanX, y * Zoom + PanY);
    /// <summary>
    /// Inverse of ToScreen: with zoom 4 and PanX 10, document x 3 maps to screen 22, and (22 - 10)
    /// / 4 gives 3 back.
    /// </summary>
    public (double x, double y) ToDocument(Point p) => ((p.X - PanX) / Zoom, (p.Y - PanY) / Zoom);

    /// <summary>
    /// A null area means the whole frame must be redrawn.
    /// </summary>
    public void MarkDirty(SKRectI? area)
    {
        if (area is { } a)
            _dirty = _dirty.IsEmpty ? a : SKRectI.Union(_dirty, a);
        else
            _dirtyAll = true;
    }

    /// <summary>Refreshes only what changed since the last call: the composite
    /// re-renders the dirty area (or whole frame) and only those rows are
    /// converted into the display bitmap.</summary>
    public unsafe void Update(EditorSettings settings)
    {
        var sprite = Sprite;
        // A resized sprite invalidates the composite, the bitmap and the symmetry axes, which are
        // reset to the new centre.
        if (_composite.Width != sprite.Width || _composite.Height != sprite.Height)
        {
            _composite = new PixelBuffer(sprite.Width, sprite.Height);
            Display?.Dispose();
            Display = null;
            _dirtyAll = true;
            AxisX2 = sprite.Width;
            AxisY2 = sprite.Height;
        }

        var frame = ShownFrame;
        // Ghosts appear only while editing, with more than one frame and at least one neighbour
        // requested.
        var onion = settings.OnionSkin && PlayFrame == null && sprite.Frames.Count > 1
                    && (settings.OnionPrevious > 0 || settings.OnionNext > 0);
        if (frame != _shownFrame || onion != _shownOnion)
            _dirtyAll = true;

        if (onion)
        {
            var onionKey = (frame, sprite.Version, sprite.History.CurrentState,
                settings.OnionPrevious, settings.OnionNext, settings.OnionOpacity,
                settings.OnionTint, (settings.OnionTagOnly, settings.OnionLoop));
            if (_onion == null || onionKey != _onionKey)
            {
                _onion = BuildOnion(sprite, frame, settings);
                _onionKey = onionKey;
                _dirtyAll = true;
            }
        }
        else
        {
            _onion = null;
        }

        if (Display == null)
        {
            Display = new WriteableBitmap(new PixelSize(sprite.Width, sprite.Height),
                new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
            _dirtyAll = true;
        }
        // Nothing changed, so the bitmap is left untouched.
        if (!_dirtyAll && _dirty.IsEmpty) return;

        // Clip keeps a partial area inside the composite's bounds.
        var area = _dirtyAll ? sprite.Bounds : _composite.Clip(_dirty);
        _dirtyAll = false;
        // Dirty state is reset before the empty-area return, so an empty rectangle does not
        // trigger work again.
        _dirty = SKRectI.Empty;
        _shownFrame = frame;
        _shownOnion = onion;
        if (area.IsEmpty) return;

        Compositor.Compose(sprite, frame, _composite, area);

        using var locked = Display.Lock();
        for (int y = area.Top; y < area.Bottom; y++)
        {
            // Rows are addressed through RowBytes because the bitmap stride can exceed width * 4.
            var dst = (uint*)((byte*)locked.Address + y * locked.RowBytes);
            int row = y * _composite.Width;
            for (int x = area.Left; x < area.Right; x++)
            {
                var px = _composite.Pixels[row + x];
                if (_onion != null)
                {
                    var o = _onion.Pixels[row + x];
                    // Ghost pixels are drawn over the composite only where they have any alpha.
                    if (Argb.A(o) != 0) px = Argb.Over(o, px);
                }
                // The bitmap was created with AlphaFormat.Premul, so each pixel is premultiplied
                // on the way in.
                dst[x] = Argb.Premultiply(px);
            }
        }
    }

    /// <summary>Ghosts of nearby frames — previous frames tinted red, next ones
    /// blue, fading with distance — optionally confined to the tag the current
    /// frame belongs to.</summary>
    private static PixelBuffer BuildOnion(Sprite sprite, int frame, EditorSettings settings)
    {
        var result = new PixelBuffer(sprite.Width, sprite.Height);
        var tag = settings.OnionTagOnly ? sprite.TagAt(frame) : null;
        int from = tag?.From ?? 0;
        int to = Math.Min(tag?.To ?? sprite.Frames.Count - 1, sprite.Frames.Count - 1);
        int span = to - from + 1;
        // Seeding with the current frame stops it from being ghosted. Wrapped duplicates are drawn
        // once, by the first call, which is the farthest distance because both loops count down.
        var used = new HashSet<int> { frame };

        void Ghost(int f, int distance, uint tint)
        {
            if (settings.OnionLoop && span > 1)
                f = from + ((f - from) % span + span) % span;
            if (f < from || f > to || !used.Add(f)) return;
            var flat = Compositor.Flatten(sprite, f, false);
            // Integer fade by distance: opacity 50 gives 50 * 255 / 100 = 127, and at distance 2
            // that becomes 63.
            int opacity = settings.OnionOpacity * 255 / 100 / distance;
            for (int i = 0; i < flat.Pixels.Length; i++)
            {
                uint p = flat.Pixels[i];
                if (Argb.A(p) == 0) continue;
                if (settings.OnionTint)
                    p = Argb.WithAlpha(Argb.Lerp(Argb.Opaque(p), tint, 0.55f), Argb.A(p));
                result.Pixels[i] = Argb.Over(result.Pixels[i], p, opacity);
            }
        }

        for (int n = settings.OnionPrevious; n >= 1; n--) Ghost(frame - n, n, 0xFFFF3B30);
        for (int n = settings.OnionNext; n >= 1; n--) Ghost(frame + n, n, 0xFF2F80FF);

        return result;
    }

    public void PanBy(double dx, double dy)
    {
        PanX += dx;
        PanY += dy;
        ClampPan();
    }

    /// <summary>Keeps the canvas from drifting entirely out of reach: at least
    /// 40 screen pixels of it stay inside the viewport.</summary>
    private void ClampPan()
    {
        // No viewport size yet, so there are no bounds to clamp against.
        if (Viewport.Width <= 0 || Viewport.Height <= 0) return;
        double w = Sprite.Width * Zoom, h = Sprite.Height * Zoom;
        const double m = 40;
        // E.g. sprite width 320 on screen and viewport 800 allow PanX between -280 and 760.
        PanX = Math.Clamp(PanX, m - w, Viewport.Width - m);
        PanY = Math.Clamp(PanY, m - h, Viewport.Height - m);
    }

    public void ZoomTo(double zoom, Point anchor)
    {
        zoom = Math.Clamp(zoom, ZoomLevels[0], ZoomLevels[^1]);
        // The document point under the anchor is found at the old zoom. Pan is then solved so that
        // point stays under the anchor, rounded to whole screen pixels.
        var (dx, dy) = ToDocument(anchor);
        Zoom = zoom;
        PanX = Math.Round(anchor.X - dx * zoom);
        PanY = Math.Round(anchor.Y - dy * zoom);
        ClampPan();
    }

    public void ZoomStep(bool zoomIn, Point anchor)
    {
        // The 0.1% tolerance keeps floating error from reselecting the current level; at either
        // end the zoom stays at the limit.
        double target = zoomIn
            ? ZoomLevels.FirstOrDefault(z => z > Zoom * 1.001, ZoomLevels[^1])
            : ZoomLevels.LastOrDefault(z => z < Zoom * 0.999, ZoomLevels[0]);
        ZoomTo(target, anchor);
    }

    public void ZoomAtDocument(double x, double y, bool zoomIn) =>
        ZoomStep(zoomIn, ToScreen(x, y));

    public Point ViewportCenter => new(Viewport.Width / 2, Viewport.Height / 2);

    public void Fit()
    {
        if (Viewport.Width <= 0 || Viewport.Height <= 0) return;
        // Leaves a 48-pixel margin. A viewport of 800x600 with a 64x64 sprite gives min(11.75,
        // 8.625), so zoom 8 is chosen.
        double available = Math.Min((Viewport.Width - 48) / Sprite.Width, (Viewport.Height - 48) / Sprite.Height);
        // If even 0.125 is too large, the smallest level is used anyway.
        Zoom = ZoomLevels.LastOrDefault(z => z <= available, ZoomLevels[0]);
        Center();
        NeedsFit = false;
    }

    public void FitArea(SKRectI area)
    {
        if (Viewport.Width <= 0 || Viewport.Height <= 0 || area.Width <= 0 || area.Height <= 0) return;
        double available = Math.Min((Viewport.Width - 48) / area.Width, (Viewport.Height - 48) / area.Height);
        Zoom = ZoomLevels.LastOrDefault(z => z <= available, ZoomLevels[0]);
        // Places the centre of the area at the centre of the viewport.
        PanX = Math.Round(Viewport.Width / 2 - (area.Left + area.Width / 2.0) * Zoom);
        PanY = Math.Round(Viewport.Height / 2 - (area.Top + area.Height / 2.0) * Zoom);
        ClampPan();
        NeedsFit = false;
    }

    public void Center()
    {
        // Unlike the other pan setters, this does not clamp.
        PanX = Math.Round((Viewport.Width - Sprite.Width * Zoom) / 2);
        PanY = Math.Round((Viewport.Height - Sprite.Height * Zoom) / 2);
    }

    public void Dispose()
    {
        // Update creates a new bitmap if it is called after this.
        Display?.Dispose();
        Display = null;
    }
}

/// <summary>
/// A guideline: orientation is fixed at creation, and Position can be moved later.
/// </summary>
public sealed class Guide
{
    public bool Vertical { get; init; }
    public int Position { get; set; }
}
