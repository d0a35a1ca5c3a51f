/*
 * Document layer tree and per-frame layer data. A Cel pairs a CelImage with its own opacity, and
 * several cels can point at the same CelImage. Layers form a tree through GroupLayer.Children and
 * Parent, and the effective visibility, lock state and depth of any layer are worked out by
 * walking up Parent. Cloning copies the tree but shares pixel buffers, using one map for the whole
 * clone so images that were shared stay shared. The small Tag, Slice and FrameInfo types clone by
 * copying their fields.
 */
using System.Collections;
using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

public sealed class CelImage
{
    public PixelBuffer Buffer { get; set; }

    public int[]? Map { get; set; }

    public PixelBuffer? Rendered { get; set; }

    public CelImage(PixelBuffer buffer) => Buffer = buffer;

    /// <summary>
    /// Duplicates an image for a copied cel. The copy shares the pixels instead of duplicating them,
    /// so the buffer is frozen to keep either side from changing it in place.
    /// </summary>
    public CelImage Share()
    {
        Buffer.Frozen = true;
        // Map and Rendered are passed by reference, so the copy shares those objects as well.
        return new CelImage(Buffer) { Map = Map, Rendered = Rendered };
    }
}

public sealed class Cel(CelImage image)
{
    public CelImage Image { get; set; } = image;

    public PixelBuffer Buffer => Image.Buffer;

    public int Opacity { get; set; } = 255;
}

public abstract class Layer
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public bool Visible { get; set; } = true;

    public bool Locked { get; set; }

    public int Opacity { get; set; } = 255;

    public BlendMode Blend { get; set; }

    public GroupLayer? Parent { get; set; }

    /// <summary>Visible here and in every enclosing group.</summary>
    public bool IsEffectivelyVisible => Visible && (Parent?.IsEffectivelyVisible ?? true);

    /// <summary>
    /// A layer counts as locked if it or any ancestor group is locked.
    /// </summary>
    public bool IsEffectivelyLocked => Locked || (Parent?.IsEffectivelyLocked ?? false);

    public int Depth
    {
        get
        {
            // Starts at −1 so the outermost group is not counted. A layer with no parent, or whose
            // parent has no parent, is at depth 0, and each further group level adds 1.
            int depth = -1;
            for (GroupLayer? p = Parent; p is not null; p = p.Parent)
            {
                depth++;
            }

            return Math.Max(0, depth);
        }
    }

    public bool IsDescendantOf(GroupLayer group)
    {
        // Walks up Parent comparing references; a group is not its own descendant, so passing the
        // layer itself returns false.
        for (GroupLayer? p = Parent; p is not null; p = p.Parent)
        {
            if (ReferenceEquals(p, group))
            {
                return true;
            }
        }

        return false;
    }

    protected void CopyTo(Layer target)
    {
        // Id is kept and Parent is not copied; whoever places the copy sets Parent, as
        // GroupLayer.Clone does.
        target.Id = Id;
        target.Name = Name;
        target.Visible = Visible;
        target.Locked = Locked;
        target.Opacity = Opacity;
        target.Blend = Blend;
    }

    /// <summary><paramref name="map"/> keeps cels that shared an image sharing one in the copy too.</summary>
    public abstract Layer Clone(Dictionary<CelImage, CelImage> map);
}

public sealed class PixelLayer : Layer
{
    public bool IsReference { get; set; }

    /// <summary>Present only on a tileset layer.</summary>
    public Tileset? Tileset { get; set; }

    public List<Cel?> Cels { get; } = [];

    public override Layer Clone(Dictionary<CelImage, CelImage> map)
    {
        // The tileset is cloned per layer, while cel images are shared through map.
        PixelLayer layer = new() { IsReference = IsReference, Tileset = Tileset?.Clone() };
        CopyTo(layer);
        foreach (Cel? cel in Cels)
        {
            if (cel is null)
            {
                // Null entries are kept so every cel stays at the same index in the copy.
                layer.Cels.Add(null);
                continue;
            }

            // The first cel seen with a given image freezes and shares it. Later cels with the
            // same image, in this layer or in any other layer cloned with the same map, reuse that
            // shared copy.
            if (!map.TryGetValue(cel.Image, out CelImage? shared))
            {
                shared = cel.Image.Share();
                map[cel.Image] = shared;
            }

            layer.Cels.Add(new Cel(shared) { Opacity = cel.Opacity });
        }

        return layer;
    }
}

public sealed class GroupLayer : Layer
{
    /// <summary>Display state.</summary>
    public bool Collapsed { get; set; }

    /// <summary>Bottom to top.</summary>
    public List<Layer> Children { get; } = [];

    /// <summary>Bottom to top; a group comes after its own descendants.</summary>
    public IEnumerable<Layer> Descendants()
    {
        foreach (Layer child in Children)
        {
            if (child is GroupLayer group)
            {
                foreach (Layer descendant in group.Descendants())
                {
                    yield return descendant;
                }
            }

            yield return child;
        }
    }

    /// <summary>Top to bottom. Collapsed subtrees are skipped unless <paramref name="includeCollapsed"/> is set.</summary>
    public IEnumerable<Layer> Rows(bool includeCollapsed = false)
    {
        for (int i = Children.Count - 1; i >= 0; i--)
        {
            Layer child = Children[i];
            // A group is yielded before its children, the reverse of Descendants, so a group's row
            // sits above its contents.
            yield return child;
            if (child is GroupLayer group && (includeCollapsed || !group.Collapsed))
            {
                foreach (Layer nested in group.Rows(includeCollapsed))
                {
                    yield return nested;
                }
            }
        }
    }

    public override Layer Clone(Dictionary<CelImage, CelImage> map)
    {
        GroupLayer group = new() { Collapsed = Collapsed };
        CopyTo(group);
        foreach (Layer child in Children)
        {
            Layer copy = child.Clone(map);
            // Only child copies get Parent here; the returned group's own Parent is left for the
            // caller to set.
            copy.Parent = group;
            group.Children.Add(copy);
        }

        return group;
    }
}

public sealed class FrameInfo
{
    public int Duration { get; set; } = 100;

    public FrameInfo Clone() => new() { Duration = Duration };
}

public sealed class Tag
{
    public string Name { get; set; } = string.Empty;

    public int From { get; set; }

    public int To { get; set; }

    public uint Color { get; set; } = 0xFF4A90D9;

    public TagDirection Direction { get; set; }

    public int Repeat { get; set; }

    public Tag Clone() => new() { Name = Name, From = From, To = To, Color = Color, Direction = Direction, Repeat = Repeat };
}

public sealed class Slice
{
    public string Name { get; set; } = string.Empty;

    public SKRectI Bounds { get; set; }

    public uint Color { get; set; } = 0xFF3FB950;

    public SKRectI? Center { get; set; }

    public SKPointI? Pivot { get; set; }

    /// <summary>
    /// SKRectI and SKPointI are structs, so the copy holds independent values.
    /// </summary>
    public Slice Clone() => new() { Name = Name, Bounds = Bounds, Color = Color, Center = Center, Pivot = Pivot };
}
