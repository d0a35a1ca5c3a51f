/*
 * Builds tiny sprites in place and checks exact pixel values after the core jobs. These are layer
 * blending, an effect under a selection across linked frames, rotation, merge down, palette
 * remapping with dithering, and undo and redo. AddLayer creates a pixel layer, adds it and writes
 * the given ARGB pixels into its frame 0 cel. A later call stacks its layer above the earlier
 * ones, which the blend and merge tests rely on.
 */
using SkiaSharp;
using VelveVik.PixelEditor.Core;
using Xunit;

namespace VelveVik.Tests.PixelEditor;

/// <summary>The core jobs of the pixel editor, through Compositor, Effects, SpriteOps, Palettes and History.</summary>
public class CoreJobsTests
{
    private static PixelLayer AddLayer(Sprite sprite, string name, params (int X, int Y, uint Color)[] pixels)
    {
        PixelLayer layer = sprite.CreatePixelLayer(name);
        sprite.AddLayer(layer);
        foreach ((int x, int y, uint color) in pixels) sprite.GetWritable(layer, 0)[x, y] = color;
        return layer;
    }

    [Fact]
    public void Compositor_BlendsLayersByModeAndOpacity()
    {
        var sprite = new Sprite(2, 1);
        AddLayer(sprite, "base", (0, 0, 0xFF808080), (1, 0, 0xFF808080));
        PixelLayer top = AddLayer(sprite, "top", (0, 0, 0xFF808080));
        top.Blend = BlendMode.Multiply;

        PixelBuffer flat = Compositor.Flatten(sprite, 0);
        Assert.Equal(0xFF404040u, flat[0, 0]); // 128·128/255
        Assert.Equal(0xFF808080u, flat[1, 0]);

        // Layer and cel opacity multiply: 255 × 128 blends the product halfway in.
        top.Cels[0]!.Opacity = 128;
        // Worked: the multiplied 64 mixed into the base 128 at 128/255 gives about 128 − 64·0.502
        // ≈ 96, hence 0x60.
        Assert.Equal(0xFF606060u, Compositor.Flatten(sprite, 0)[0, 0]);

        // A hidden layer, or one the filter leaves out, does not draw.
        Assert.Equal(0xFF808080u, Compositor.Flatten(sprite, 0, false, l => l != top)[0, 0]);
    }

    [Fact]
    public void EffectOnCel_RespectsSelection_AndChangesLinkedFramesOnce()
    {
        Sprite sprite = Sprite.Create(2, 1, "t", "layer", 0xFF102030);
        sprite.InsertFrame(1, 0, linked: true);
        // The selection covers only the left pixel (0,0) of the 2×1 sprite, and frame 1 was
        // inserted linked to frame 0.
        sprite.Selection = SelectionMask.FromRect(2, 1, new SKRectI(0, 0, 1, 1));
        int calls = 0;

        bool changed = SpriteOps.Apply(sprite, CelScope.Layer, (buffer, mask) => { calls++; return Effects.Map(buffer, mask, Effects.Invert); });

        Assert.True(changed);
        // One call shows the linked cel was processed once, not once per frame; reading frame 1
        // below shows the change reached it through the link.
        Assert.Equal(1, calls);
        PixelLayer layer = sprite.PixelLayers.Single();
        // Each channel inverts as 255 − c: 0x10 → 0xEF, 0x20 → 0xDF, 0x30 → 0xCF; the right pixel
        // lies outside the selection and keeps its colour.
        Assert.Equal(0xFFEFDFCFu, sprite.GetBuffer(layer, 1)![0, 0]);
        Assert.Equal(0xFF102030u, sprite.GetBuffer(layer, 1)![1, 0]);
        // Doing nothing reports no change.
        Assert.False(SpriteOps.Apply(sprite, CelScope.Cel, (buffer, mask) => Effects.Map(buffer, mask, c => c)));
    }

    [Fact]
    public void RotateSprite_TurnsEveryCelClockwise_KeepsLinks()
    {
        Sprite sprite = Sprite.Create(3, 2, "t", "layer");
        PixelLayer layer = sprite.PixelLayers.Single();
        sprite.GetWritable(layer, 0)[0, 0] = Argb.White;
        sprite.InsertFrame(1, 0, linked: true);
        sprite.Slices.Add(new Slice { Name = "s", Bounds = new SKRectI(0, 0, 1, 1) });

        // One quarter turn clockwise: the 3×2 sprite becomes 2×3 and the top-left pixel moves to
        // the top-right (1,0), the exclusive rect (1,0,2,1); slices are dropped rather than
        // turned.
        SpriteOps.Rotate(sprite, 1);

        Assert.Equal((2, 3), (sprite.Width, sprite.Height));
        Assert.Equal(new SKRectI(1, 0, 2, 1), sprite.GetBuffer(layer, 0)!.ContentBounds());
        Assert.True(sprite.IsLinked(layer, 1));
        Assert.Empty(sprite.Slices);
    }

    [Fact]
    public void MergeDown_DrawsLowerCelAtItsOwnOpacityOnly()
    {
        var sprite = new Sprite(2, 1);
        PixelLayer lower = AddLayer(sprite, "lower", (0, 0, 0xFFFF0000));
        lower.Cels[0]!.Opacity = 128;
        lower.Opacity = 64;
        PixelLayer upper = AddLayer(sprite, "upper", (1, 0, 0xFF00FF00));

        // MergeDown returns the lower layer as the one that stays; its red pixel keeps the cel
        // opacity 128 as alpha 0x80, while the layer opacity of 64 is not baked in.
        Assert.Same(lower, SpriteOps.MergeDown(sprite, upper));

        Assert.Equal(new Layer[] { lower }, sprite.Root.Children);
        Assert.Equal(0x80FF0000u, lower.Cels[0]!.Buffer[0, 0]);
        Assert.Equal(0xFF00FF00u, lower.Cels[0]!.Buffer[1, 0]);
    }

    [Fact]
    public void PaletteRemap_DithersMidGreyIntoBothColours()
    {
        var grey = new PixelBuffer(8, 8);
        grey.Fill(0xFF808080);
        grey[0, 0] = 0;
        uint[] palette = [Argb.Black, Argb.White];

        // Mid grey 0x80 sits almost halfway between black and white, so without dither every
        // opaque pixel maps to one colour, while both dithers give roughly 32 whites in 64; the
        // ranges allow for the pattern, and the transparent pixel at (0,0) must stay 0.
        PixelBuffer plain = Palettes.Remap(grey, palette, RemapDither.None, false);
        PixelBuffer ordered = Palettes.Remap(grey, palette, RemapDither.Ordered, false);
        PixelBuffer diffused = Palettes.Remap(grey, palette, RemapDither.FloydSteinberg, false);

        Assert.Single(plain.Pixels.Skip(1).Distinct());
        Assert.InRange(ordered.Pixels.Count(p => p == Argb.White), 16, 48);
        Assert.InRange(diffused.Pixels.Count(p => p == Argb.White), 24, 40);
        Assert.All(new[] { plain, ordered, diffused }, b => Assert.Equal(0u, b[0, 0]));
        Assert.All(ordered.Pixels.Skip(1), p => Assert.Contains(p, palette));
    }

    [Fact]
    public void History_UndoRedo_AndFrozenSnapshotsStayUntouched()
    {
        Sprite sprite = Sprite.Create(2, 2, "t", "layer");
        PixelLayer layer = sprite.PixelLayers.Single();
        sprite.History.Initialize("New");

        sprite.GetWritable(layer, 0)[0, 0] = Argb.White;
        sprite.History.Push("Paint");
        Assert.True(sprite.IsDirty);
        // The stored state shares the buffer frozen, so the next write goes to a copy.
        sprite.GetWritable(layer, 0)[1, 1] = Argb.Black;
        // Revert returns to the last pushed state, dropping the black write, so (1,1) reads 0; the
        // layer is looked up again from the sprite before reading.
        sprite.History.Revert();
        layer = sprite.PixelLayers.Single();
        Assert.Equal(0u, sprite.GetBuffer(layer, 0)![1, 1]);

        Assert.True(sprite.History.Undo());
        // In the New state the layer has no cel on frame 0, so GetBuffer gives null; the last Redo
        // fails because Paint was the final step.
        Assert.Null(sprite.GetBuffer(sprite.PixelLayers.Single(), 0));
        Assert.Equal("Paint", sprite.History.RedoName);
        Assert.True(sprite.History.Redo());
        Assert.Equal(Argb.White, sprite.GetBuffer(sprite.PixelLayers.Single(), 0)![0, 0]);
        Assert.False(sprite.History.Redo());
    }
}
