/*
 * Pairs enum values with display text from Strings so the UI can fill choice lists. Each property
 * is expression-bodied, so every read builds a new collection and reads the Strings properties
 * again. Tuple order is the order shown, and an enum member left out of a list never appears in
 * it. Callers read each item through its Name and Value fields.
 */
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using System;
using System.Collections.Generic;

namespace VelveVik.PixelEditor.UI
{
    public static class EnumNames
    {
        public static IEnumerable<(string Name, Ink Value)> Inks => [(Strings.Ink_Normal, Ink.Normal), (Strings.Ink_Replace, Ink.Replace), (Strings.Ink_LockAlpha, Ink.LockAlpha), (Strings.Ink_Behind, Ink.Behind), (Strings.Ink_Lighten, Ink.Lighten), (Strings.Ink_Darken, Ink.Darken)];

        public static IEnumerable<(string Name, BrushPattern Value)> Patterns => [(Strings.Pattern_Solid, BrushPattern.Solid), (Strings.Pattern_Checker, BrushPattern.Checker), (Strings.Pattern_Sparse, BrushPattern.Sparse), (Strings.Pattern_Dense, BrushPattern.Dense), (Strings.Pattern_HorizontalLines, BrushPattern.HorizontalLines), (Strings.Pattern_VerticalLines, BrushPattern.VerticalLines), (Strings.Pattern_Diagonal, BrushPattern.Diagonal), (Strings.Pattern_Dots, BrushPattern.Dots)];

        /// <summary>
        /// Shares Strings.Dither_None with RemapDithers, so both lists show the same text for their
        /// none option.
        /// </summary>
        public static IEnumerable<(string Name, DitherMode Value)> Dithers => [(Strings.Dither_None, DitherMode.None), (Strings.Dither_Bayer4, DitherMode.Bayer4), (Strings.Dither_Bayer8, DitherMode.Bayer8)];

        /// <summary>
        /// A separate enum from DitherMode; these values are offered for remapping colours, not for
        /// the gradient setting.
        /// </summary>
        public static IEnumerable<(string Name, RemapDither Value)> RemapDithers => [(Strings.Dither_None, RemapDither.None), (Strings.Dither_Ordered, RemapDither.Ordered), (Strings.Dither_FloydSteinberg, RemapDither.FloydSteinberg)];

        public static IEnumerable<(string Name, BlendMode Value)> BlendModes => [(Strings.Blend_Normal, BlendMode.Normal), (Strings.Blend_Darken, BlendMode.Darken), (Strings.Blend_Multiply, BlendMode.Multiply), (Strings.Blend_ColorBurn, BlendMode.ColorBurn), (Strings.Blend_Lighten, BlendMode.Lighten), (Strings.Blend_Screen, BlendMode.Screen), (Strings.Blend_ColorDodge, BlendMode.ColorDodge), (Strings.Blend_Addition, BlendMode.Addition), (Strings.Blend_Overlay, BlendMode.Overlay), (Strings.Blend_SoftLight, BlendMode.SoftLight), (Strings.Blend_HardLight, BlendMode.HardLight), (Strings.Blend_Difference, BlendMode.Difference), (Strings.Blend_Exclusion, BlendMode.Exclusion), (Strings.Blend_Subtract, BlendMode.Subtract), (Strings.Blend_Divide, BlendMode.Divide), (Strings.Blend_Hue, BlendMode.Hue), (Strings.Blend_Saturation, BlendMode.Saturation), (Strings.Blend_Color, BlendMode.Color), (Strings.Blend_Luminosity, BlendMode.Luminosity)];

        public static IEnumerable<(string Name, TagDirection Value)> Directions => [(Strings.Direction_Forward, TagDirection.Forward), (Strings.Direction_Reverse, TagDirection.Reverse), (Strings.Direction_PingPong, TagDirection.PingPong), (Strings.Direction_PingPongReverse, TagDirection.PingPongReverse)];

        public static IEnumerable<(string Name, CelScope Value)> Scopes => [(Strings.Scope_Cel, CelScope.Cel), (Strings.Scope_SelectedFrames, CelScope.SelectedFrames), (Strings.Scope_Layer, CelScope.Layer), (Strings.Scope_Sprite, CelScope.Sprite)];

        /// <summary>
        /// ResizeMethod.PixelArtScale is labelled with the Resize_PixelArt key, whose name differs
        /// from the member name.
        /// </summary>
        public static IEnumerable<(string Name, ResizeMethod Value)> ResizeMethods => [(Strings.Resize_Nearest, ResizeMethod.Nearest), (Strings.Resize_PixelArt, ResizeMethod.PixelArtScale), (Strings.Resize_Smooth, ResizeMethod.Smooth)];

        /// <summary>
        /// Lists all four layouts; SheetColumns in EditorSettings is stored next to the chosen
        /// layout, but this list does not link the two.
        /// </summary>
        public static IEnumerable<(string Name, SheetLayout Value)> SheetLayouts => [(Strings.Sheet_Horizontal, SheetLayout.Horizontal), (Strings.Sheet_Vertical, SheetLayout.Vertical), (Strings.Sheet_Grid, SheetLayout.Grid), (Strings.Sheet_Packed, SheetLayout.Packed)];
    }
}
