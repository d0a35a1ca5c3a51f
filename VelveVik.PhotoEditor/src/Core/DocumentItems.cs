/*
 * Plain data types for document items that are not layers: guides, notes, count markers and their
 * groups, color sampler points, slices and alpha channels. Each Clone makes a shallow copy. That
 * fully separates the copies for classes holding only value types and strings, but an AlphaChannel
 * copy shares the original's Mask surface.
 */
using System;
using SkiaSharp;
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.Core
{
    public sealed record Guide(bool Horizontal, float Position);

    public sealed class NoteItem
    {
        /// <summary>
        /// A new note is attributed to the operating-system user running the process.
        /// </summary>
        public string Author { get; set; } = Environment.UserName;

        public string Text { get; set; } = string.Empty;

        public SKColor Color { get; set; } = new(255, 215, 64);

        public SKPoint Position { get; set; }

        public NoteItem Clone() => (NoteItem)MemberwiseClone();
    }

    public sealed class CountItem
    {
        public SKPoint Position { get; set; }

        public int Group { get; set; }

        public CountItem Clone() => (CountItem)MemberwiseClone();
    }

    public sealed class CountGroup
    {
        /// <summary>
        /// The default name comes from the localized string resources.
        /// </summary>
        public string Name { get; set; } = Strings.DocumentItems_CountGroup1;

        public SKColor Color { get; set; } = new(46, 155, 255);

        public float MarkerSize { get; set; } = 6f;

        public float LabelSize { get; set; } = 12f;

        public bool Visible { get; set; } = true;

        public CountGroup Clone() => (CountGroup)MemberwiseClone();
    }

    public sealed class ColorSamplerPoint
    {
        public SKPoint Position { get; set; }

        public ColorSamplerPoint Clone() => (ColorSamplerPoint)MemberwiseClone();
    }

    public sealed class SliceItem
    {
        public SKRectI Bounds { get; set; }

        public string Name { get; set; } = string.Empty;

        public bool UserSlice { get; set; } = true;

        public string Url { get; set; } = string.Empty;

        public SliceItem Clone() => (SliceItem)MemberwiseClone();
    }

    public sealed class AlphaChannel
    {
        public AlphaChannel(string name, PixelSurface mask)
        {
            Name = name;
            Mask = mask;
        }

        public string Name { get; set; }

        public PixelSurface Mask { get; set; }

        /// <summary>
        /// A newly constructed channel is hidden until Visible is set.
        /// </summary>
        public bool Visible { get; set; }

        public AlphaChannel Clone() => new(Name, Mask) { Visible = Visible };
    }
}
