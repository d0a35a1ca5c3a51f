/*
 * Holds export settings as mutable properties with defaults: scale 1, looping and metadata on,
 * eight columns, an empty frame list, and no layer filter.
 */
using System;
using System.Collections.Generic;

namespace VelveVik.PixelEditor.Core;

public sealed class ExportOptions
{
    public int Scale { get; set; } = 1;
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<int> Frames { get; set; } = new();
    public bool Loop { get; set; } = true;
    public SheetLayout Layout { get; set; }
    public int Columns { get; set; } = 8;
    public int Padding { get; set; }
    public int Spacing { get; set; }
    public bool SmoothScale { get; set; }
    public bool Trim { get; set; }
    public bool MergeDuplicates { get; set; }
    public bool WriteMetadata { get; set; } = true;
    public Func<Layer, bool>? LayerFilter { get; set; }
}
