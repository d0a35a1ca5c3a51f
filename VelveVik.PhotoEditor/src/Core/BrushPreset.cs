/*
 * Holds the settings of one painting brush tip as plain mutable properties, whose defaults
 * describe a soft round tip 30 units across with PressureOpacity on. Clone gives a separate preset
 * object for editing. CreateDefaults builds a fresh list of ready-made presets on each call.
 */
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System.Collections.Generic;

namespace VelveVik.PhotoEditor.Core;

public sealed class BrushPreset
{
    public string Name { get; set; } = Strings.Resources_SoftRound;
    public float Size { get; set; } = 30;
    /// <summary>
    /// Defaults to 0, matching the soft-round name. The default list uses 0 and 1 as the extremes,
    /// with in-between values for the textured tips.
    /// </summary>
    public float Hardness { get; set; }
    public float Spacing { get; set; } = 0.1f;
    /// <summary>Minor/major axis ratio, 0–1; 1 gives a circle.</summary>
    public float Roundness { get; set; } = 1;
    public float Angle { get; set; }
    public BrushTipShape Shape { get; set; }
    /// <summary>
    /// This is a reference type, so a preset and its Clone point at the same bitmap, and disposing
    /// it through one affects the other.
    /// </summary>
    public SKBitmap? SampledTip { get; set; }
    public bool PressureSize { get; set; }
    public bool PressureOpacity { get; set; } = true;
    /// <summary>0–1 scale randomness per dab.</summary>
    public float SizeJitter { get; set; }
    /// <summary>Spray radius in brush sizes — scatters a stamp's dabs.</summary>
    public float Scatter { get; set; }

    /// <summary>
    /// MemberwiseClone copies every property value directly. All of them are values or strings
    /// except SampledTip, which stays shared by reference.
    /// </summary>
    public BrushPreset Clone() => (BrushPreset)MemberwiseClone();

    /// <summary>
    /// New presets are built on every call, so edits to one returned list never reach another. Each
    /// initializer sets only the named properties, and the rest keep the defaults above. For
    /// example, Spatter keeps Roundness 1 and PressureOpacity true.
    /// </summary>
    public static List<BrushPreset> CreateDefaults() => new()
    {
        new BrushPreset { Name = Strings.Resources_SoftRound, Size = 30, Hardness = 0 },
        new BrushPreset { Name = Strings.Resources_HardRound, Size = 30, Hardness = 1 },
        new BrushPreset { Name = Strings.Resources_SoftRoundPressure, Size = 45, Hardness = 0, PressureSize = true },
        new BrushPreset { Name = Strings.Resources_HardRoundPressure, Size = 19, Hardness = 1, PressureSize = true },
        new BrushPreset { Name = Strings.Resources_AirbrushSoft, Size = 100, Hardness = 0, Spacing = 0.05f },
        new BrushPreset { Name = Strings.Resources_CalligraphicFlat, Size = 25, Hardness = 1, Roundness = 0.25f, Angle = 45 },
        new BrushPreset { Name = Strings.Resources_SquareHard, Size = 20, Hardness = 1, Shape = BrushTipShape.Square },
        new BrushPreset { Name = Strings.Resources_Spatter, Size = 40, Hardness = 0.6f, Spacing = 0.5f, SizeJitter = 0.8f, Scatter = 1.2f },
        new BrushPreset { Name = Strings.Resources_Chalk, Size = 36, Hardness = 0.8f, Spacing = 0.15f, SizeJitter = 0.3f, Scatter = 0.15f, Roundness = 0.7f },
        new BrushPreset() { Name = Strings.Resources_HardPixel, Size = 1, Hardness = 1, Shape = BrushTipShape.Square, Spacing = 0.05f }
    };
}
