/*
 * Describes gradients as lists of positioned color stops and turns them into colors in two ways:
 * point samples and a 256-entry table for per-pixel work, or SkiaSharp shaders for drawing. The
 * two "Foreground to …" presets are matched by name, and their stops are rebuilt from the current
 * colors by ResolveColors. Pattern tiles are drawn once into small premultiplied bitmaps. Sample
 * then reads them with wrap-around coordinates, so a tile repeats endlessly in both directions.
 */
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelveVik.PhotoEditor.Core;

public sealed record GradientStop(float Position, SKColor Color);

public sealed class GradientDefinition
{
    /// <summary>
    /// These English names are the canonical identifiers: IsDynamic, ResolveColors and DisplayName
    /// all compare against them, so changing a value changes which gradients follow the current
    /// colors.
    /// </summary>
    public const string ForegroundToBackground = "Foreground to Background";
    public const string ForegroundToTransparent = "Foreground to Transparent";

    public string Name { get; set; } = Strings.GradientEditorDialog_Custom;
    public List<GradientStop> Stops { get; set; } = new();
    public GradientType Type { get; set; }
    public float Angle { get; set; } = 90;
    public bool Reverse { get; set; }
    public bool Dither { get; set; } = true;

    /// <summary>
    /// Copies the stop list into a new list so edits to the clone's list leave this instance alone;
    /// the positional GradientStop records themselves are immutable.
    /// </summary>
    public GradientDefinition Clone()
    {
        return new GradientDefinition
        {
            Name = Name,
            Stops = Stops.ToList(),
            Type = Type,
            Angle = Angle,
            Reverse = Reverse,
            Dither = Dither
        };
    }

    public static GradientDefinition CreateDefault(SKColor start, SKColor end, string name = ForegroundToBackground)
    {
        return new GradientDefinition { Name = name, Stops = new List<GradientStop> { new(0, start), new(1, end) } };
    }

    /// <summary>
    /// Localized name for display. The canonical <see cref="Name"/> keeps the English constants.
    /// </summary>
    public string DisplayName => Name switch
    {
        ForegroundToBackground => Strings.Resources_ForegroundToBackground,
        ForegroundToTransparent => Strings.Resources_ForegroundToTransparent,
        "Black, White" => Strings.Resources_BlackWhite,
        "Spectrum" => Strings.Resources_Spectrum,
        "Sunset" => Strings.Resources_Sunset,
        "Ocean" => Strings.Resources_Ocean,
        "Copper" => Strings.Resources_Copper,
        "Chrome" => Strings.Resources_Chrome,
        "Transparent Stripes" => Strings.Resources_TransparentStripes,
        _ => Name
    };

    /// <summary>
    /// Decided by name alone, so any definition carrying one of these names is treated as dynamic
    /// whatever its stored stops are.
    /// </summary>
    public bool IsDynamic => Name is ForegroundToBackground or ForegroundToTransparent;

    /// <summary>
    /// Non-dynamic gradients come back as this same instance, not a copy. Dynamic ones are cloned,
    /// so Type, Angle, Reverse and Dither carry over, and only the two stops are replaced.
    /// </summary>
    public GradientDefinition ResolveColors(SKColor foreground, SKColor background)
    {
        if (!IsDynamic)
        {
            return this;
        }

        GradientDefinition definition = Clone();
        definition.Stops = Name == ForegroundToBackground
            ? new List<GradientStop> { new(0, foreground), new(1, background) }
            : new List<GradientStop> { new(0, foreground), new(1, foreground.WithAlpha(0)) };
        return definition;
    }

    /// <summary>
    /// Only the first two presets depend on the passed colors; the rest use fixed stops.
    /// </summary>
    public static IReadOnlyList<GradientDefinition> CreatePresets(SKColor foreground, SKColor background)
    {
        return
        [
            CreateDefault(foreground, background),
            CreateDefault(foreground, foreground.WithAlpha(0), ForegroundToTransparent),
            CreateDefault(SKColors.Black, SKColors.White, "Black, White"),
            new GradientDefinition
            {
                Name = "Spectrum",
                Stops = new List<GradientStop>
                {
                    new(0, SKColors.Red), new(0.17f, SKColors.Yellow), new(0.33f, SKColors.Lime),
                    new(0.50f, SKColors.Cyan), new(0.67f, SKColors.Blue), new(0.83f, SKColors.Magenta),
                    new(1, SKColors.Red)
                }
            },
            new GradientDefinition
            {
                Name = "Sunset",
                Stops = new List<GradientStop> { new(0, new SKColor(43, 27, 79)), new(0.5f, new SKColor(226, 74, 106)), new(1, new SKColor(255, 200, 87)) }
            },
            new GradientDefinition
            {
                Name = "Ocean",
                Stops = new List<GradientStop> { new(0, new SKColor(2, 27, 58)), new(0.6f, new SKColor(30, 136, 229)), new(1, new SKColor(179, 229, 252)) }
            },
            new GradientDefinition
            {
                Name = "Copper",
                Stops = new List<GradientStop> { new(0, new SKColor(59, 30, 10)), new(0.5f, new SKColor(200, 119, 58)), new(1, new SKColor(255, 224, 178)) }
            },
            new GradientDefinition
            {
                Name = "Chrome",
                Stops = new List<GradientStop>
                {
                    new(0, new SKColor(48, 48, 48)), new(0.45f, SKColors.White), new(0.5f, new SKColor(96, 96, 96)), new(1, new SKColor(224, 224, 224))
                }
            },
            new GradientDefinition
            {
                Name = "Transparent Stripes",
                Stops = new List<GradientStop>
                {
                    new(0, SKColors.Black), new(0.2f, SKColors.Transparent), new(0.4f, SKColors.Black),
                    new(0.6f, SKColors.Transparent), new(0.8f, SKColors.Black), new(1, SKColors.Transparent)
                }
            }
        ];
    }

    /// <summary>
    /// Samples the gradient at the normalized position (0-1), honoring Reverse.
    /// </summary>
    public SKColor Sample(float t)
    {
        // Reversal happens before clamping, so t = 1.2 with Reverse becomes -0.2 and then 0.
        if (Reverse)
        {
            t = 1 - t;
        }

        t = Math.Clamp(t, 0, 1);
        if (Stops.Count == 0)
        {
            return SKColors.Transparent;
        }

        // Stops may be stored in any order, so they are sorted on every call.
        List<GradientStop> ordered = Stops.OrderBy(s => s.Position).ToList();
        // Positions before the first stop take its color, e.g. stops starting at 0.2 give that
        // color for t = 0.1.
        if (t <= ordered[0].Position)
        {
            return ordered[0].Color;
        }

        for (int i = 1; i < ordered.Count; i++)
        {
            if (t <= ordered[i].Position)
            {
                float span = ordered[i].Position - ordered[i - 1].Position;
                // With stops (0,A), (0.5,B), (1,C) and t = 0.75, the loop stops at i = 2, span is
                // 0.5 and local is 0.5, giving the midpoint of B and C. Two stops at the same
                // position give span 0, and the earlier stop's color is used.
                float local = span <= 0 ? 0 : (t - ordered[i - 1].Position) / span;
                return ColorMath.Lerp(ordered[i - 1].Color, ordered[i].Color, local);
            }
        }

        // Reached only when t lies past the last stop's position.
        return ordered[^1].Color;
    }

    /// <summary>
    /// 256-entry gradient lookup table.
    /// </summary>
    public uint[] BuildLut()
    {
        // Entry i samples t = i / 255, so entry 0 is the gradient's start and entry 255 its end,
        // each packed by ColorMath.FromColor.
        var lut = new uint[256];
        for (int i = 0; i < 256; i++)
        {
            lut[i] = ColorMath.FromColor(Sample(i / 255f));
        }

        return lut;
    }

    public SKShader CreateShader(SKRect area)
    {
        // Angle is in degrees with 0 pointing right. The Y component is negated, so 90 points up
        // on a Y-down canvas. extent is half the rectangle's projection onto that direction, so
        // the rectangle's corners land on the gradient's ends. For 90° on a 200×100 area, extent
        // is 50, and the gradient runs from the bottom edge midpoint to the top edge midpoint.
        float radians = Angle * MathF.PI / 180f;
        var center = new SKPoint(area.MidX, area.MidY);
        float extent = (MathF.Abs(MathF.Cos(radians)) * area.Width + MathF.Abs(MathF.Sin(radians)) * area.Height) / 2;
        var direction = new SKPoint(MathF.Cos(radians), -MathF.Sin(radians));
        SKPoint start = center - new SKPoint(direction.X * extent, direction.Y * extent);
        SKPoint end = center + new SKPoint(direction.X * extent, direction.Y * extent);
        return CreateShader(start, end);
    }

    public SKShader CreateShader(SKPoint start, SKPoint end)
    {
        // Skia expects positions in ascending order, matching the sorted order used by Sample.
        List<GradientStop> orderedStops = Stops.OrderBy(s => s.Position).ToList();
        SKColor[] colors = orderedStops.Select(s => s.Color).ToArray();
        float[] positions = orderedStops.Select(s => s.Position).ToArray();
        if (Reverse)
        {
            Array.Reverse(colors);
            // Mirroring positions with 1 - p after reversing keeps them ascending: positions 0,
            // 0.3, 1 become 0, 0.7, 1 with the colors in reverse order.
            positions = positions.Reverse().Select(p => 1 - p).ToArray();
        }

        float dist = SKPoint.Distance(start, end);

        // start is the center for Radial and Angle; end only sets the radius or the sweep's
        // rotation. Any type not listed falls through to a plain linear gradient.
        return Type switch
        {
            GradientType.Radial => SKShader.CreateRadialGradient(start, Math.Max(0.5f, dist), colors, positions, SKShaderTileMode.Clamp),
            GradientType.Angle =>
                SKShader.CreateSweepGradient(
                    start,
                    colors,
                    positions,
                    SKShaderTileMode.Clamp,
                    0,
                    360,
                    // rotate so the sweep starts along the start-to-end direction
                    SKMatrix.CreateRotationDegrees((MathF.Atan2(end.Y - start.Y, end.X - start.X)) * 180f / MathF.PI, start.X, start.Y)),
            GradientType.Reflected => CreateReflected(start, end, colors, positions),
            _ => SKShader.CreateLinearGradient(start, end, colors, positions, SKShaderTileMode.Clamp)
        };
    }

    /// <summary>
    /// The linear gradient runs from start mirrored through to end, so start sits at the halfway
    /// point. The first half holds the colors reversed, and the second half holds them in order.
    /// Skip(1) avoids duplicating the shared start color. For colors A, B at 0 and 1, this yields B
    /// at 0, A at 0.5 and B at 1.
    /// </summary>
    private static SKShader CreateReflected(SKPoint start, SKPoint end, SKColor[] colors, float[] positions)
    {
        // Mirror the gradient on either side of the start point (both directions)
        var extStart = start - (end - start);
        var mirroredColors = colors.Reverse().Concat(colors.Skip(1)).ToList();
        var mirroredPos = positions.Reverse().Select(x => (1 - x) / 2).Concat(positions.Skip(1).Select(x => 0.5f + x / 2)).ToList();
        return SKShader.CreateLinearGradient(extStart, end, mirroredColors.ToArray(), mirroredPos.ToArray(), SKShaderTileMode.Clamp);
    }
}

/// <summary>
/// Pattern tile tiled by the pattern (bucket) tool.
/// </summary>
public sealed class PatternDefinition
{
    /// <summary>
    /// Filled from Tile on the first Sample and reused afterwards.
    /// </summary>
    private uint[]? _pixels;

    public PatternDefinition(string name, SKBitmap tile)
    {
        Name = name;
        Tile = tile;
    }

    public string Name { get; }

    public SKBitmap Tile { get; }

    public uint Sample(int x, int y)
    {
        _pixels ??= Imaging.ImageOps.ToPremulArray(Tile);
        // The double modulo wraps negative coordinates as well: x = -1 on a 16-wide tile gives -1
        // % 16 = -1, then +16 = 15, and 15 % 16 = 15.
        int tx = ((x % Tile.Width) + Tile.Width) % Tile.Width;
        int ty = ((y % Tile.Height) + Tile.Height) % Tile.Height;
        // Row-major index into the tile's pixel array.
        return _pixels[((ty * Tile.Width) + tx)];
    }

    /// <summary>
    /// Each call draws fresh bitmaps, so callers receive their own tile instances.
    /// </summary>
    public static List<PatternDefinition> CreateDefaults()
    {
        return new List<PatternDefinition>
        {
            Create(Strings.Resources_Checkerboard, 16, (canvas, size) =>
            {
                canvas.Clear(SKColors.White);
                using var dark = new SKPaint { Color = new SKColor(204, 204, 204) };
                // Two dark quadrants on one diagonal, so adjacent tiles form a seamless
                // checkerboard.
                canvas.DrawRect(0, 0, size / 2, size / 2, dark);
                canvas.DrawRect(size / 2, size / 2, size / 2, size / 2, dark);
            }),
            Create(Strings.Resources_DiagonalLines, 12, (canvas, size) =>
            {
                canvas.Clear(SKColors.White);
                using var line = new SKPaint { Color = SKColors.Black, StrokeWidth = 2, IsAntialias = true };
                canvas.DrawLine(0, size, size, 0, line);
                // Parallel diagonals through the top-left and bottom-right corners continue the
                // stroke's width in those corners, so the lines join across tile edges.
                canvas.DrawLine(-size / 2f, size / 2f, size / 2f, -size / 2f, line);
                canvas.DrawLine(size / 2f, size * 1.5f, size * 1.5f, size / 2f, line);
            }),
            Create(Strings.Resources_Dots, 14, (canvas, size) =>
            {
                canvas.Clear(SKColors.White);
                using var dot = new SKPaint { Color = SKColors.Black, IsAntialias = true };
                canvas.DrawCircle(size / 2f, size / 2f, size / 5f, dot);
            }),
            Create(Strings.EditorCommands_Grid, 20, (canvas, size) =>
            {
                canvas.Clear(SKColors.White);
                using var line = new SKPaint { Color = new SKColor(128, 128, 128), StrokeWidth = 1 };
                // The 0.5 offset centers each 1-pixel line on pixel row 0 and column 0.
                canvas.DrawLine(0, 0.5f, size, 0.5f, line);
                canvas.DrawLine(0.5f, 0, 0.5f, size, line);
            }),
            Create(Strings.Resources_Bricks, 32, (canvas, size) =>
            {
                canvas.Clear(new SKColor(181, 74, 50));
                using var mortar = new SKPaint { Color = new SKColor(216, 208, 192), StrokeWidth = 2 };
                float half = size / 2f;
                // The upper course has its vertical joint at the middle, and the lower course has
                // its joint at the tile edge, giving the half-brick offset between rows.
                canvas.DrawLine(0, 1, size, 1, mortar);
                canvas.DrawLine(0, half + 1, size, half + 1, mortar);
                canvas.DrawLine(half, 0, half, half, mortar);
                canvas.DrawLine(1, half, 1, size, mortar);
            }),
            Create(Strings.Filters_CategoryNoise, 64, (canvas, size) =>
            {
                // The fixed seed makes the noise tile identical on every call.
                var random = new Random(7);
                using var paint = new SKPaint();
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        byte value = (byte)random.Next(96, 224);
                        paint.Color = new SKColor(value, value, value);
                        canvas.DrawPoint(x, y, paint);
                    }
                }
            }),
            Create(Strings.Resources_WoodGrain, 64, (canvas, size) =>
            {
                using var paint = new SKPaint();
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        // The x position is bent by a sine of y to make wavy grain. blend maps the
                        // wave from -1..1 to 0..1 between the dark and light browns.
                        float wave = MathF.Sin((x + (6 * MathF.Sin(y * 0.2f))) * 0.6f);
                        float blend = 0.5f + (0.5f * wave);
                        paint.Color = ColorMath.Lerp(new SKColor(139, 90, 43), new SKColor(200, 146, 90), blend);
                        canvas.DrawPoint(x, y, paint);
                    }
                }
            }),
            Create(Strings.Resources_Hexagons, 28, (canvas, size) =>
            {
                canvas.Clear(new SKColor(240, 240, 240));
                using var paint = new SKPaint { Color = new SKColor(64, 64, 64), Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f, IsAntialias = true };
                using var path = new SKPath();
                for (int i = 0; i < 6; i++)
                {
                    float angle = MathF.PI / 3f * i;
                    // A radius of size / 2.3 keeps the hexagon and its stroke inside the tile.
                    var point = new SKPoint(size / 2f + MathF.Cos(angle) * size / 2.3f, size / 2f + MathF.Sin(angle) * size / 2.3f);
                    if (i == 0)
                    {
                        path.MoveTo(point);
                    }
                    else
                    {
                        path.LineTo(point);
                    }
                }

                path.Close();
                canvas.DrawPath(path, paint);
            })
        };
    }

    private static PatternDefinition Create(string name, int size, Action<SKCanvas, int> draw)
    {
        // The tile is Bgra8888 premultiplied, and the canvas is disposed before the bitmap is
        // wrapped, so drawing is finished when Create returns.
        var bitmap = new SKBitmap(new SKImageInfo(size, size, SKColorType.Bgra8888, SKAlphaType.Premul));
        using (var canvas = new SKCanvas(bitmap))
        {
            draw(canvas, size);
        }

        return new PatternDefinition(name, bitmap);
    }
}
