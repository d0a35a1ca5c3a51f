/*
 * Keeps text and its styling as properties and turns them into glyph positions, outlines and a
 * cached raster on demand. Layout splits the text into lines, then either word-wraps them in
 * paragraph mode or stacks single characters into right-to-left columns in vertical mode. The
 * measuring, drawing, outline and bounds methods all build on its result. Transform is applied
 * about the block's own centre. RenderContent draws the text once into a bitmap sized to the
 * transformed bounds and reuses it until a key built from every styling property changes.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelveVik.PhotoEditor.Core;

/// <summary>
/// Editable text. Keeping the string and styling instead of flattening means
/// the text can be re-edited at any time — the main reason this layer exists.
/// </summary>
public sealed class TextLayer : Layer
{
    /// <summary>
    /// The cached raster, its canvas-space pixel rectangle and the key it was drawn for. They are
    /// replaced together in RenderContent.
    /// </summary>
    private SKBitmap? _cache;
    private SKRectI _cacheBounds;
    /// <summary>
    /// RenderContent also compares a freshly built key, so a style change is caught even when
    /// Invalidate was not called.
    /// </summary>
    private string? _cacheKey;

    public TextLayer(string name) : base(name)
    {
    }

    public override LayerKind Kind => LayerKind.Text;
    public string Text { get; set; } = string.Empty;
    public string FontFamily { get; set; } = "Segoe UI";
    public bool Bold { get; set; }
    public bool Italic { get; set; }

    /// <summary>
    /// These are synthesised in CreateFont, by emboldening and by skewing the glyphs. They are
    /// independent of the typeface's real Bold and Italic styles.
    /// </summary>
    public bool FauxBold { get; set; }
    public bool FauxItalic { get; set; }

    public bool Underline { get; set; }
    public bool Strikethrough { get; set; }
    public bool AllCaps { get; set; }

    public float FontSize { get; set; } = 48;
    public SKColor Color { get; set; } = SKColors.Black;
    public TextAlignment Alignment { get; set; }
    public bool Vertical { get; set; }
    /// <summary>Block top-left in top-to-bottom mode (the block grows to the left).</summary>
    public SKPoint Position { get; set; }
    /// <summary>Box extent for paragraph text (wrapped and clipped); empty = auto-sizing block.</summary>
    public SKSize BoxSize { get; set; }
    /// <summary>Letter spacing in thousandths of an em.</summary>
    public float Tracking { get; set; }
    /// <summary>Line height as a multiple of the font size.</summary>
    public float Leading { get; set; } = 1.2f;
    public TextAntiAlias AntiAlias { get; set; } = TextAntiAlias.Smooth;
    public SKMatrix Transform { get; set; } = SKMatrix.Identity;

    /// <summary>
    /// Paragraph mode needs both dimensions positive, so a box with zero height falls back to an
    /// auto-sizing block.
    /// </summary>
    public bool IsParagraph => BoxSize.Width > 0 && BoxSize.Height > 0;

    protected override Layer CreateShallowCopy()
    {
        // Only styling is copied; the cache fields start empty, so the copy rasterises on its own
        // first render.
        TextLayer copy = new(Name);
        CopyTextPropertiesTo(copy);
        return copy;
    }

    /// <summary>
    /// Copies every text and styling property but not the name or the cache. The target's next
    /// render notices the new values through its key comparison.
    /// </summary>
    public void CopyTextPropertiesTo(TextLayer copy)
    {
        copy.Text = Text;
        copy.FontFamily = FontFamily;
        copy.Bold = Bold;
        copy.Italic = Italic;
        copy.FauxBold = FauxBold;
        copy.FauxItalic = FauxItalic;
        copy.Underline = Underline;
        copy.Strikethrough = Strikethrough;
        copy.AllCaps = AllCaps;
        copy.FontSize = FontSize;
        copy.Color = Color;
        copy.Alignment = Alignment;
        copy.Vertical = Vertical;
        copy.Position = Position;
        copy.BoxSize = BoxSize;
        copy.Tracking = Tracking;
        copy.Leading = Leading;
        copy.AntiAlias = AntiAlias;
        copy.Transform = Transform;
    }

    public override void Translate(float dx, float dy)
    {
        // Moving changes Position rather than Transform, so the block centre used by
        // GetTransformAroundBlock moves with the text.
        Position = new SKPoint(Position.X + dx, Position.Y + dy);
        Invalidate();
    }

    /// <summary>Call after changing any styling property.</summary>
    public void Invalidate() => _cacheKey = null;

    public SKFont CreateFont()
    {
        // If the family lookup returns null, the default typeface is used so a font can always be
        // built.
        SKTypeface typeface = SKTypeface.FromFamilyName(FontFamily,
            Bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
            Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright) ?? SKTypeface.Default;

        // A negative SkewX of 0.25 slants the glyph tops to the right. TextAntiAlias.None turns
        // off both antialiasing and subpixel positioning. Sharp and Crisp get full hinting and the
        // other modes get slight hinting.
        return new SKFont(typeface, FontSize, 1, 0)
        {
            Embolden = FauxBold,
            SkewX = FauxItalic ? -0.25f : 0,
            Edging = AntiAlias == TextAntiAlias.None ? SKFontEdging.Alias : SKFontEdging.Antialias,
            Subpixel = AntiAlias != TextAntiAlias.None,
            Hinting = AntiAlias is TextAntiAlias.Sharp or TextAntiAlias.Crisp
                ? SKFontHinting.Full : SKFontHinting.Slight
        };
    }

    /// <summary>
    /// Upper-casing happens only for display, so Text keeps its original case and turning AllCaps
    /// off restores it.
    /// </summary>
    private string DisplayText => AllCaps ? Text.ToUpperInvariant() : Text;

    /// <summary>Baseline position of each glyph run, in block-local coordinates.</summary>
    public List<(string run, SKPoint origin, float width)> Layout(SKFont font)
    {
        // Ascent is negative in font metrics, so it is negated to give the height above the
        // baseline. With FontSize 48 and Leading 1.2, each line or column is 57.6 units apart.
        List<(string, SKPoint, float)> runs = new();
        SKFontMetrics metrics = font.Metrics;
        float lineHeight = FontSize * Leading;
        float ascent = -metrics.Ascent;

        // CRLF is normalised first so no stray '\r' is left on a line. Empty text still yields one
        // empty line.
        string[] lines = DisplayText.Replace("\r\n", "\n").Split('\n');

        if (Vertical)
        {
            // Columns run right to left. A paragraph starts one column in from the box's right
            // edge, and an auto block starts at Position.X and grows leftward.
            float x = Position.X + (IsParagraph ? BoxSize.Width - lineHeight : 0);

            foreach (string line in lines)
            {
                // Every source line starts a new column at the top of the block.
                float y = Position.Y + ascent;

                foreach (char c in line)
                {
                    string run = c.ToString();
                    float w = font.MeasureText(run);

                    // Clip by column: start a new one rather than clipping mid-glyph,
                    // which would show a cut-off "half" character.
                    if (IsParagraph && y - ascent + lineHeight > Position.Y + BoxSize.Height && y > Position.Y + ascent)
                    {
                        // A glyph moves to the next column only if its cell would cross the box
                        // bottom and it is not already first in its column, so one oversized glyph
                        // is still placed. In a box 100 tall with FontSize 48, the second glyph's
                        // cell would reach 48 + 57.6 = 105.6 and wraps.
                        x -= lineHeight;
                        y = Position.Y + ascent;
                    }

                    // Center CJK-sized glyphs; letters sit on the column centre too.
                    runs.Add((run, new SKPoint(x + (lineHeight - w) / 2f, y), w));
                    // The vertical step depends only on size and tracking, not on the glyph's
                    // width. At size 48 with tracking 100, each glyph advances 52.8.
                    y += FontSize * (1 + Tracking / 1000f);
                }

                // Each source line ends its column, and the next line starts one line height
                // further left.
                x -= lineHeight;
            }

            return runs;
        }

        List<string> flat = new();

        foreach (string line in lines)
        {
            if (!IsParagraph)
            {
                flat.Add(line);
                continue;
            }

            // Word-wrap to the box width.
            string current = string.Empty;
            // Only single spaces split words, so a run of spaces yields empty words that keep the
            // extra spacing. A word wider than the box stays alone on a line, because wrapping
            // needs a non-empty current line.
            foreach (string word in line.Split(' '))
            {
                string test = current.Length == 0 ? word : current + " " + word;

                if (current.Length > 0 && MeasureLine(font, test) > BoxSize.Width)
                {
                    flat.Add(current);
                    current = word;
                }
                else
                {
                    current = test;
                }
            }

            // The last partial line is always added, so a blank input line keeps its own line
            // height.
            flat.Add(current);
        }

        // An auto block has zero width, so Position.X acts as an anchor. A 100-wide line at X 200
        // starts at 150 when centred and at 100 when right-aligned. In a 300-wide box, a centred
        // line starts at X + 100.
        float width = IsParagraph ? BoxSize.Width : 0;
        float baseline = Position.Y + ascent;

        foreach (string line in flat)
        {
            float w = MeasureLine(font, line);
            float x = Alignment switch
            {
                TextAlignment.Center => IsParagraph ? Position.X + (width - w) / 2 : Position.X - w / 2,
                TextAlignment.Right => IsParagraph ? Position.X + width - w : Position.X - w,
                _ => Position.X
            };

            runs.Add((line, new SKPoint(x, baseline), w));
            // Lines are stacked by line height from the first baseline, which sits one ascent
            // below the block top.
            baseline += lineHeight;
        }

        return runs;
    }

    public float MeasureLine(SKFont font, string line)
    {
        // An empty line returns 0 so the tracking term below, which uses Length - 1, never goes
        // negative.
        if (line.Length == 0)
        {
            return 0;
        }

        float width = font.MeasureText(line);
        if (Tracking != 0)
        {
            // Tracking goes only between character pairs. "abc" at size 48 with tracking 50 gets 2
            // gaps of 2.4, adding 4.8.
            width += FontSize * Tracking / 1000f * (line.Length - 1);
        }

        return width;
    }

    /// <summary>DrawText with a per-pair letter gap (SKTextBlob has no tracking API).</summary>
    private void DrawRun(SKCanvas canvas, SKFont font, string text, SKPoint origin, SKPaint paint)
    {
        // Without tracking, the whole run is drawn at once.
        if (Tracking == 0)
        {
            canvas.DrawText(text, origin.X, origin.Y, font, paint);
            return;
        }

        // With tracking, each character is drawn and measured on its own, then followed by the
        // gap, matching the width MeasureLine reports.
        float x = origin.X;
        float gap = FontSize * Tracking / 1000f;

        foreach (char c in text)
        {
            string g = c.ToString();
            canvas.DrawText(g, x, origin.Y, font, paint);
            x += font.MeasureText(g) + gap;
        }
    }

    /// <summary>Glyph outlines in block-local coordinates.</summary>
    public SKPath GetTextPath()
    {
        using SKFont font = CreateFont();
        // Outlines are collected in block-local coordinates. Underline and strikethrough lines are
        // not included.
        SKPath path = new();

        foreach ((string run, SKPoint origin, _) in Layout(font))
        {
            // Empty runs come from blank lines and contribute no outlines.
            if (string.IsNullOrEmpty(run))
            {
                continue;
            }

            if (Tracking == 0)
            {
                using SKPath glyphs = font.GetTextPath(run, origin);
                path.AddPath(glyphs);
                continue;
            }

            // Uses the same per-character stepping as DrawRun, so the outlines line up with the
            // drawn glyphs.
            float x = origin.X;
            float gap = FontSize * Tracking / 1000f;
            foreach (char c in run)
            {
                string g = c.ToString();
                using SKPath glyphs = font.GetTextPath(g, new SKPoint(x, origin.Y));
                path.AddPath(glyphs);
                x += font.MeasureText(g) + gap;
            }
        }

        if (!Transform.IsIdentity)
        {
            // The same centre-conjugated matrix used for rendering is applied, so the path matches
            // what appears on screen.
            path.Transform(GetTransformAroundBlock());
        }

        return path;
    }

    /// <summary>Axis-aligned bounds of the laid-out text block, in block-local space.</summary>
    public SKRect GetBlockBounds()
    {
        // Fixed-size paragraph box — this is also the resize-handle frame.
        if (IsParagraph)
        {
            // A paragraph's bounds are the box itself, whether or not the text overflows or
            // underfills it.
            return SKRect.Create(Position, BoxSize);
        }

        using SKFont font = CreateFont();
        var lines = Layout(font);
        SKFontMetrics metrics = font.Metrics;

        // Only vertical layout can return no runs, for example for empty text. That case gets a
        // placeholder 1 wide and one font size tall.
        if (lines.Count == 0)
        {
            return SKRect.Create(Position.X, Position.Y, 1, FontSize);
        }

        float left = lines.Min(l => l.origin.X);
        // Each run counts as at least 1 wide, so blank lines still span a pixel.
        float right = lines.Max(l => l.origin.X + Math.Max(l.width, 1));
        // Ascent is negative and Descent positive, so the box extends from above the first
        // baseline to below the last one.
        float top = lines.Min(l => l.origin.Y) + metrics.Ascent;
        float bottom = lines.Max(l => l.origin.Y) + metrics.Descent;

        return new SKRect(left, top, right, bottom);
    }

    /// <summary>Block transform conjugated about the block's own centre, so text
    /// distorts in place. Block-local space.</summary>
    public SKMatrix GetTransformAroundBlock()
    {
        // The identity shortcut skips laying out the text just to find its centre.
        if (Transform.IsIdentity)
        {
            return SKMatrix.Identity;
        }

        SKRect block = GetBlockBoundsRaw();
        SKPoint center = new(block.MidX, block.MidY);

        // The matrix moves the centre to the origin, applies Transform, then moves it back. With
        // centre (100,50) and a 2× scale, (150,50) becomes (50,0), then (100,0), then (200,50),
        // while the centre itself stays put.
        SKMatrix m = SKMatrix.CreateTranslation(-center.X, -center.Y);
        m = m.PostConcat(Transform);
        return m.PostConcat(SKMatrix.CreateTranslation(center.X, center.Y));
    }

    private SKRect GetBlockBoundsRaw()
    {
        // Transform is restored before returning, so the layer's state is unchanged afterwards.
        SKMatrix saved = Transform;
        Transform = SKMatrix.Identity;
        SKRect bounds = GetBlockBounds();
        Transform = saved;
        return bounds;
    }

    public override SKRect GetContentBounds()
    {
        SKRect bounds = GetBlockBounds();
        // Antialias / hint padding.
        bounds.Inflate(FontSize * 0.25f, FontSize * 0.25f);

        // At size 48 the pad is 12 on each side. A transformed block reports the axis-aligned box
        // of its mapped rectangle.
        return Transform.IsIdentity ? bounds : GetTransformAroundBlock().MapRect(bounds);
    }

    public override void RenderContent(SKCanvas canvas, RenderContext context)
    {
        // The key covers every styling property, Position and the transform values, so any of them
        // changing forces a new raster.
        string key = $"{Text}|{FontFamily}|{Bold}|{Italic}|{FauxBold}|{FauxItalic}|{Underline}|{Strikethrough}|{AllCaps}|{FontSize}|{Color}|{Alignment}|{Vertical}|{Position}|{BoxSize}|{Tracking}|{Leading}|{AntiAlias}|{Transform.Values.Sum()}|{string.Join(",", Transform.Values)}";

        if (_cache is null || _cacheKey != key)
        {
            _cache?.Dispose();

            // The bitmap covers the padded, transformed bounds in canvas pixels, rounded outward
            // to whole pixels.
            SKRectI bounds = SKRectI.Ceiling(GetContentBounds());
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                // Degenerate bounds fall back to 1×1 at Position, so the bitmap is always created
                // with a positive size.
                bounds = SKRectI.Create((int)Position.X, (int)Position.Y, 1, 1);
            }

            _cacheBounds = bounds;
            _cache = new SKBitmap(new SKImageInfo(bounds.Width, bounds.Height, SKColorType.Bgra8888, SKAlphaType.Premul));

            using SKCanvas offscreen = new(_cache);
            offscreen.Clear(SKColors.Transparent);
            // The top-left of the bounds maps to bitmap pixel (0,0). Drawing the cache back at
            // that same offset returns the text to its canvas position.
            offscreen.Translate(-bounds.Left, -bounds.Top);
            offscreen.Concat(GetTransformAroundBlock());
            DrawText(offscreen);

            _cacheKey = key;
        }

        canvas.DrawBitmap(_cache, _cacheBounds.Left, _cacheBounds.Top);
    }

    private void DrawText(SKCanvas canvas)
    {
        using SKFont font = CreateFont();
        using SKPaint paint = new() { Color = Color, IsAntialias = AntiAlias != TextAntiAlias.None };

        foreach ((string run, SKPoint origin, float width) in Layout(font))
        {
            DrawRun(canvas, font, run, origin, paint);

            // Vertical runs are single characters, and they get no underline or strikethrough.
            if (Vertical)
            {
                continue;
            }

            if ((Underline || Strikethrough) && width > 0)
            {
                // Line thickness is one fifteenth of the size, with a minimum of 1. At 48 the
                // thickness is 3.2, the underline sits 6.4 below the baseline and the
                // strikethrough 14.4 above it. The width used includes the tracking gaps.
                float thickness = Math.Max(1, FontSize / 15);
                using SKPaint linePaint = new()
                {
                    Color = Color,
                    StrokeWidth = thickness,
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke
                };

                if (Underline)
                {
                    canvas.DrawLine(origin.X, origin.Y + thickness * 2, origin.X + width, origin.Y + thickness * 2, linePaint);
                }

                if (Strikethrough)
                {
                    canvas.DrawLine(origin.X, origin.Y - FontSize * 0.3f, origin.X + width, origin.Y - FontSize * 0.3f, linePaint);
                }
            }
        }
    }
}
