/*
 * Holds the parameters of one image adjustment: its kind, a string-keyed table of numeric values,
 * four point curves, a color, a gradient, a lookup table and lists of sampled and excluded colors.
 * The constructor seeds kind-specific defaults, readers use Get with a fallback for keys never
 * written, and Clone produces a copy for editing. GetName maps a kind to its localized display
 * name.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace VelveVik.PhotoEditor.Imaging;

public sealed class AdjustmentSettings
{
    /// <summary>
    /// Property initializers run before this body, so Values and the four-slot Curves array already
    /// exist when the defaults below are written.
    /// </summary>
    public AdjustmentSettings(AdjustmentKind kind)
    {
        Kind = kind;

        if (kind is AdjustmentKind.Curves or AdjustmentKind.HdrToning)
        {
            // Only Curves and HdrToning fill the curve slots; other kinds leave all four entries
            // null, which Clone turns into empty lists.
            for (int i = 0; i < Curves.Length; i++)
            {
                // Each curve starts as the identity line from (0,0) to (255,255).
                Curves[i] = [new(), new(255, 255)];
            }
        }

        if (kind == AdjustmentKind.BlackAndWhite)
        {
            Values["reds"] = 40;
            Values["yellows"] = 60;
            Values["greens"] = 40;
            Values["cyans"] = 60;
            Values["blues"] = 20;
            Values["magentas"] = 80;
        }
        else if (kind == AdjustmentKind.ChannelMixer)
        {
            Values["r.r"] = 100;
            Values["g.g"] = 100;
            Values["b.b"] = 100;
        }
        else if (kind == AdjustmentKind.PhotoFilter)
        {
            Color = new(236, 138, 0);
            Values["density"] = 25;
            Values["preserve"] = 1;
        }
        else if (kind == AdjustmentKind.HdrToning)
        {
            // The curve slots are already filled when preset 0 is applied.
            HdrToning.ApplyPreset(this, 0);
        }
        else if (kind == AdjustmentKind.ReplaceColor)
        {
            Values["fuzziness"] = 40;
        }
        else if (kind == AdjustmentKind.MatchColor)
        {
            Values["luminance"] = 100;
            Values["intensity"] = 100;
        }
        else if (kind == AdjustmentKind.Posterize)
        {
            Values["levels"] = 4;
        }
        else if (kind == AdjustmentKind.Threshold)
        {
            Values["level"] = 128;
        }
        else if (kind == AdjustmentKind.ColorBalance)
        {
            Values["preserve"] = 1;
        }
        else if (kind == AdjustmentKind.Exposure)
        {
            Values["gamma"] = 1;
        }
        else if (kind == AdjustmentKind.Levels)
        {
            // Writes three keys per channel, e.g. "r.inWhite" = 255, "r.gamma" = 1 and
            // "r.outWhite" = 255; any other Levels key reads as 0 through Get unless a default is
            // passed.
            foreach (string channel in LevelsChannels)
            {
                Values[channel + ".inWhite"] = 255;
                Values[channel + ".gamma"] = 1;
                Values[channel + ".outWhite"] = 255;
            }
        }
    }

    public AdjustmentKind Kind { get; set; }
    public Dictionary<string, float> Values { get; set; } = new();
    public List<SKPoint>[] Curves { get; set; } = new List<SKPoint>[4];
    public SKColor Color { get; set; } = SKColors.Gray;
    public GradientDefinition Gradient { get; set; }
    public ColorLut Lut { get; set; }
    public List<SKColor> SampleColors { get; set; } = new();
    public List<SKColor> ExcludedColors { get; set; } = new();

    /// <summary>
    /// Missing keys return defaultValue without being added, so on a fresh Threshold setting
    /// Get("level") yields 128 while Get("levels") yields 0.
    /// </summary>
    public float Get(string key, float defaultValue = 0f) => Values.TryGetValue(key, out float value) ? value : defaultValue;
    public void Set(string key, float value) => Values[key] = value;

    public AdjustmentSettings Clone()
    {
        // The constructor reapplies the kind's defaults first, then the initializer replaces each
        // property with new lists and a new dictionary built from this instance. Gradient goes
        // through its own Clone, and Lut is assigned as is.
        return new AdjustmentSettings(Kind)
        {
            Values = new(Values),
            Curves = Curves.Select(c => c?.ToList() ?? new()).ToArray(),
            Color = Color,
            Gradient = Gradient?.Clone(),
            Lut = Lut,
            SampleColors = SampleColors.ToList(),
            ExcludedColors = ExcludedColors.ToList()
        };
    }

    /// <summary>
    /// These names are the prefixes of the Levels keys, e.g. "rgb.gamma".
    /// </summary>
    public static readonly string[] LevelsChannels = ["rgb", "r", "g", "b"];

    /// <summary>
    /// Kinds with no case here fall back to the enum member's name.
    /// </summary>
    public static string GetName(AdjustmentKind kind) => kind switch
    {
        AdjustmentKind.BrightnessContrast => Strings.Adjustments_BrightnessContrast,
        AdjustmentKind.Levels => Strings.Adjustments_Levels,
        AdjustmentKind.Curves => Strings.Adjustments_Curves,
        AdjustmentKind.Exposure => Strings.Adjustments_Exposure,
        AdjustmentKind.Vibrance => Strings.Adjustments_Vibrance,
        AdjustmentKind.HueSaturation => Strings.Adjustments_HueSaturation,
        AdjustmentKind.ColorBalance => Strings.Adjustments_ColorBalance,
        AdjustmentKind.BlackAndWhite => Strings.Adjustments_BlackAndWhite,
        AdjustmentKind.PhotoFilter => Strings.Adjustments_PhotoFilter,
        AdjustmentKind.ChannelMixer => Strings.Adjustments_ChannelMixer,
        AdjustmentKind.ColorLookup => Strings.Adjustments_ColorLookup,
        AdjustmentKind.Invert => Strings.Adjustments_Invert,
        AdjustmentKind.Posterize => Strings.Adjustments_Posterize,
        AdjustmentKind.Threshold => Strings.Adjustments_Threshold,
        AdjustmentKind.GradientMap => Strings.Adjustments_GradientMap,
        AdjustmentKind.SelectiveColor => Strings.Adjustments_SelectiveColor,
        AdjustmentKind.HdrToning => Strings.Adjustments_HdrToning,
        AdjustmentKind.Desaturate => Strings.Adjustments_Desaturate,
        AdjustmentKind.MatchColor => Strings.Adjustments_MatchColor,
        AdjustmentKind.ReplaceColor => Strings.Adjustments_ReplaceColor,
        _ => kind.ToString()
    };
}
