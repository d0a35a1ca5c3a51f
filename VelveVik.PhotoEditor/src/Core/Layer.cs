using SkiaSharp;
namespace VelveVik.PhotoEditor.Core;
/// <summary>Base class for all layer kinds. Coordinates are always absolute canvas space; a
/// layer's content offset is folded in by the concrete layer kinds.</summary>
public abstract class Layer
{
    /// <summary>
    /// Shared by every layer kind; incremented atomically so layers created on different threads
    /// never get the same id.
    /// </summary>
    static int _nextId;

    protected Layer(string name)
    {
        Id = Interlocked.Increment(ref _nextId);
        Name = name;
    }

    public int Id { get; private set; }
    public string Name { get; set; }
    public bool Visible { get; set; } = true;
    public float Opacity { get; set; } = 1f;
    /// <summary>Fill (interior) opacity used by effect layers; distinct from layer opacity.</summary>
    public float FillOpacity { get; set; } = 1f;
    public LayerBlendMode BlendMode { get; set; }
    public bool IsClipped { get; set; }
    public bool LockTransparency { get; set; }
    public bool LockPixels { get; set; }
    public bool LockPosition { get; set; }
    public bool LockAll { get; set; }
    public bool IsBackground { get; set; }
    public int LinkId { get; set; }
    public PixelSurface Mask { get; set; }
    public bool MaskEnabled { get; set; } = true;
    public LayerStyle Style { get; set; }
    public GroupLayer Parent { get; internal set; }
    public abstract LayerKind Kind { get; }
    public SKColor? LabelColor { get; set; }

    public bool CanEditPixels => !LockAll && !LockPixels;
    public bool CanMove => !LockAll && !LockPosition;

    public abstract SKRect GetContentBounds();

    public abstract void RenderContent(SKCanvas canvas, RenderContext context);

    /// <summary>Every backing surface of this layer (used for copy-on-write freezing).</summary>
    public virtual IEnumerable<PixelSurface> Surfaces
    {
        get { if (Mask != null) yield return Mask; }
    }

    protected abstract Layer CreateShallowCopy();

    /// <summary>
    /// Copy that keeps this layer's id and shares its surfaces, so a history snapshot can be
    /// matched back to the live layer by id.
    /// </summary>
    public Layer CloneShared()
    {
        var copy = CreateShallowCopy();
        CopyBaseTo(copy);
        // The id must survive the copy; restoring active-layer and selection state looks layers up
        // by it.
        copy.Id = Id;
        return copy;
    }

    /// <summary>
    /// Independent copy: fresh id, no link group, and its own surfaces, so editing it never touches
    /// the original.
    /// </summary>
    public Layer Duplicate()
    {
        var copy = CloneShared();
        copy.Id = Interlocked.Increment(ref _nextId);
        // Clearing the link keeps the duplicate from moving together with the original's link
        // group.
        copy.LinkId = 0;
        copy.DetachSurfaces();
        return copy;
    }

    /// <summary>
    /// Copy that keeps the ids of this layer and its children but owns all of its surfaces, so it
    /// can be edited on another thread while the original stays as it was.
    /// </summary>
    internal Layer CloneDetached()
    {
        var copy = CloneShared();
        if (copy is GroupLayer group)
        {
            // DetachSurfaces would give the children new ids through Duplicate.
            if (group.Mask != null) group.Mask = group.Mask.Clone();
            var children = group.Children.ToList();
            group.Children.Clear();
            foreach (var child in children) group.Add(child.CloneDetached());
        }
        else copy.DetachSurfaces();
        return copy;
    }

    /// <summary>
    /// Overrides must clone every surface they own as well as call this, or the duplicate and the
    /// original will share pixels.
    /// </summary>
    protected virtual void DetachSurfaces()
    {
        if (Mask != null) Mask = Mask.Clone();
    }

    void CopyBaseTo(Layer copy)
    {
        copy.Name = Name;
        copy.Visible = Visible;
        copy.Opacity = Opacity;
        copy.FillOpacity = FillOpacity;
        copy.BlendMode = BlendMode;
        copy.IsClipped = IsClipped;
        copy.LockTransparency = LockTransparency;
        copy.LockPixels = LockPixels;
        copy.LockPosition = LockPosition;
        copy.LockAll = LockAll;
        copy.IsBackground = IsBackground;
        copy.LinkId = LinkId;
        // The mask is shared, not cloned; Duplicate detaches it afterwards, while CloneShared
        // keeps it shared for snapshots.
        copy.Mask = Mask;
        copy.MaskEnabled = MaskEnabled;
        // Style is a plain value object, so it is cloned here rather than shared between copies.
        copy.Style = Style?.Clone();
        copy.LabelColor = LabelColor;
    }

    /// <summary>Marks all surfaces as shared so subsequent edits clone-on-write (undo safety).</summary>
    public void FreezeSurfaces()
    {
        foreach (var surface in Surfaces) surface.Freeze();
    }

    /// <summary>
    /// Call before writing to the mask: creates a fully opaque mask when none exists, and clones a
    /// frozen one so snapshot pixels stay intact.
    /// </summary>
    public PixelSurface GetWritableMask(int width, int height)
    {
        if (Mask == null) Mask = PixelSurface.CreateMask(width, height, 255);
        else if (Mask.Frozen) Mask = Mask.Clone();
        return Mask;
    }

    /// <summary>Moves vector/shape content by the supplied delta.</summary>
    public virtual void Translate(float dx, float dy) { }

    public bool IsEffectivelyVisible
    {
        get
        {
            // A layer is hidden when it or any ancestor group is hidden.
            for (Layer layer = this; layer != null; layer = layer.Parent)
                if (!layer.Visible) return false;
            return true;
        }
    }

    public override string ToString() => Name;
}

public sealed class RenderContext
{
    public RenderContext(int documentWidth, int documentHeight)
    {
        DocumentWidth = documentWidth;
        DocumentHeight = documentHeight;
    }
    public int DocumentWidth { get; }
    public int DocumentHeight { get; }
    /// <summary>When set, layers may restrict re-rendering to this area (dirty-region optimization).</summary>
    public SKRectI Area { get; set; }
    public SKSamplingOptions Sampling { get; set; } = new SKSamplingOptions(SKCubicResampler.Mitchell);
}
