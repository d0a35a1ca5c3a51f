using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.Core;

public class BlendModeTests
{
    // Backdrop (200, 100, 52) opaque under the source (0.6, 0.2, 0.8) at full coverage; expected
    // values worked out by hand from each mode's formula.
    private const uint Backdrop = 0xFFC86434;

    [Theory]
    [InlineData(LayerBlendMode.Multiply, 0xFF78142Au)]   // darken family: cb * cs
    [InlineData(LayerBlendMode.Screen, 0xFFE983D6u)]     // lighten family: cb + cs - cb * cs
    [InlineData(LayerBlendMode.Overlay, 0xFFD32853u)]    // contrast family: hard light with roles swapped
    [InlineData(LayerBlendMode.Difference, 0xFF2F3198u)] // inversion family: |cb - cs|
    [InlineData(LayerBlendMode.Normal, 0xFF9933CCu)]
    public void SeparableModes_MatchTheirFormulas(LayerBlendMode mode, uint expected)
    {
        Assert.Equal(expected, BlendModes.CompositePixel(Backdrop, 0.6f, 0.2f, 0.8f, 1f, mode));
    }

    [Fact]
    public void ComponentModes_SwapHueAndLuminance()
    {
        // Grey backdrop 100: Luminosity takes the source's luminance 0.386, Color keeps the source
        // hue at the backdrop's luminance 100/255.
        Assert.Equal(0xFF626262u, BlendModes.CompositePixel(0xFF646464, 0.6f, 0.2f, 0.8f, 1f, LayerBlendMode.Luminosity));
        Assert.Equal(0xFF9B35CEu, BlendModes.CompositePixel(0xFF646464, 0.6f, 0.2f, 0.8f, 1f, LayerBlendMode.Color));
    }

    [Fact]
    public void Coverage_MixesWithTheBackdropAndAlphaModes()
    {
        // A quarter of the source over the backdrop: 0.25 * 153 + 0.75 * 200 = 188.25 and so on.
        Assert.Equal(0xFFBC585Au, BlendModes.CompositePixel(Backdrop, 0.6f, 0.2f, 0.8f, 0.25f, LayerBlendMode.Normal));
        // Behind fills only the transparent share: half-transparent red gets blue under it.
        Assert.Equal(0xFF80007Fu, BlendModes.CompositePixel(0x80800000, 0f, 0f, 1f, 1f, LayerBlendMode.Behind));
        // Clear at half strength halves colour and alpha alike.
        Assert.Equal(0x8064321Au, BlendModes.CompositePixel(Backdrop, 1f, 1f, 1f, 0.5f, LayerBlendMode.Clear));
        // Preserving alpha keeps a half-transparent backdrop at its own alpha.
        Assert.Equal(0x80000080u, BlendModes.CompositePixel(0x80800000, 0f, 0f, 1f, 1f, LayerBlendMode.Normal, preserveAlpha: true));
    }
}
