/*
 * Keeps a sprite's layer tree, frames, tags, slices, palette, selection and the active layer,
 * frame and frame range. Capture copies these into a SpriteState and Restore rebuilds the sprite
 * from one; History calls both. Each pixel layer's Cels list holds one slot per frame, null
 * meaning empty. Frame insertion, removal and moves, CreatePixelLayer and Adopt keep those lists
 * the same length as Frames. Cels whose CelImage is the same object act as linked frames, and
 * ReplaceContent, IsLinked and InsertFrame handle that sharing. Structural and pixel changes call
 * Touch, which bumps Version.
 */
using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

/// <summary>
/// Everything an undo state needs to restore. Pixel data is shared with the live sprite, and the
/// layer tree is a deep copy, so capturing one around an operation is cheap.
/// </summary>
public sealed class SpriteState
{
    public int Width;
    public int Height;
    public GroupLayer Root = new();
    public List<FrameInfo> Frames = [];
    public List<Tag> Tags = [];
    public List<Slice> Slices = [];
    public List<uint> Palette = [];
    public SelectionMask? Selection;
    public int ActiveLayerId;
    public int ActiveFrame;
    public int RangeFrom;
    public int RangeTo;

    /// <summary>
    /// A shared buffer is yielded once for each cel that holds it, which is why History.MemoryUse
    /// skips repeats.
    /// </summary>
    public IEnumerable<PixelBuffer> Buffers()
    {
        foreach (var layer in Root.Descendants())
        {
            if (layer is not PixelLayer pixel) continue;
            foreach (var cel in pixel.Cels)
            {
                if (cel != null) yield return cel.Buffer;
            }
        }
    }
}

/// <summary>
/// A pixel sprite: a tree of layers, a timeline of frames, and the history of edits to arrive at
/// the current state.
/// </summary>
public sealed class Sprite
{
    /// <summary>
    /// Width and height are clamped to 1..MaxSize here and in ReplaceContent.
    /// </summary>
    public const int MaxSize = 8192;

    /// <summary>
    /// A new sprite has one frame and no layers. History is created here but holds no entries until
    /// its Initialize is called.
    /// </summary>
    public Sprite(int width, int height)
    {
        Width = Math.Clamp(width, 1, MaxSize);
        Height = Math.Clamp(height, 1, MaxSize);
        Frames.Add(new FrameInfo());
        History = new History(this);
    }

    public int Width { get; private set; }
    public int Height { get; private set; }
    public GroupLayer Root { get; private set; } = new();
    public List<FrameInfo> Frames { get; private set; } = [];
    public List<Tag> Tags { get; private set; } = [];
    public List<Slice> Slices { get; private set; } = [];
    public List<uint> Palette { get; set; } = [];
    public SelectionMask? Selection { get; set; }
    public Layer? ActiveLayer { get; set; }
    public int ActiveFrame { get; private set; }
    public int RangeFrom { get; private set; }
    public int RangeTo { get; private set; }
    public string? FilePath { get; set; }
    public string Title { get; set; } = string.Empty;
    public History History { get; }
    public bool IsDirty => History.IsModified;
    /// <summary>
    /// A changed value means Touch ran since the value was last read.
    /// </summary>
    public int Version { get; private set; }
    public SKRectI Bounds => new(0, 0, Width, Height);
    public string DisplayName => string.IsNullOrEmpty(FilePath) ? Title : Path.GetFileName(FilePath);
    public PixelLayer? ActivePixelLayer => ActiveLayer as PixelLayer;
    public IEnumerable<Layer> AllLayers => Root.Descendants();
    public IEnumerable<PixelLayer> PixelLayers => Root.Descendants().OfType<PixelLayer>();

    public void Touch()
    {
        Version++;
    }

    public void SetActiveFrame(int frame, bool extendRange = false)
    {
        frame = Math.Clamp(frame, 0, Frames.Count - 1);
        if (extendRange)
        {
            // The end of the range away from the active frame is the anchor. With range 2..5 and
            // active frame 2, extending to 7 anchors at 5 and gives 5..7. With active frame 5,
            // extending to 0 anchors at 2 and gives 0..2.
            int anchor = ActiveFrame == RangeFrom ? RangeTo : RangeFrom;
            RangeFrom = Math.Min(anchor, frame);
            RangeTo = Math.Max(anchor, frame);
        }
        else
        {
            RangeFrom = RangeTo = frame;
        }
        ActiveFrame = frame;
    }

    public void SetRange(int from, int to, int active)
    {
        // from and to may come in either order, and the active frame is pulled inside the range.
        // With 8 frames, (6, 3, 9) gives range 3..6 with active frame 6.
        RangeFrom = Math.Clamp(Math.Min(from, to), 0, Frames.Count - 1);
        RangeTo = Math.Clamp(Math.Max(from, to), 0, Frames.Count - 1);
        ActiveFrame = Math.Clamp(active, RangeFrom, RangeTo);
    }

    public void InsertFrame(int index, int? copyFrom = null, bool linked = false)
    {
        index = Math.Clamp(index, 0, Frames.Count);
        // index may equal Count, which appends. A blank frame takes the duration of the frame
        // before the slot, or of the first frame at index 0. copyFrom is read before the insert,
        // so it is an index into the old list.
        Frames.Insert(index, copyFrom is int source ? Frames[source].Clone()
            : new FrameInfo { Duration = Frames.Count > 0 ? Frames[Math.Clamp(index - 1, 0, Frames.Count - 1)].Duration : 100 });
        foreach (var layer in PixelLayers)
        {
            Cel? cel = null;
            if (copyFrom is int sourceFrame)
            {
                var original = layer.Cels[sourceFrame];
                if (original != null)
                    cel = new Cel(linked ? original.Image : original.Image.Share()) { Opacity = original.Opacity };
            }

            layer.Cels.Insert(index, cel);
        }

        // A tag spanning the slot grows by one and later tags shift. For a tag at 2..4: inserting
        // at 3 gives 2..5, at 2 gives 3..5, and at 5 leaves it unchanged.
        foreach (var tag in Tags)
        {
            if (tag.From >= index) tag.From++;
            if (tag.To >= index) tag.To++;
        }

        Touch();
    }

    public void RemoveFrames(int from, int to)
    {
        from = Math.Clamp(from, 0, Frames.Count - 1);
        to = Math.Clamp(to, from, Frames.Count - 1);
        int count = to - from + 1;
        // This case arises only for the whole timeline, from 0 to Count - 1. All frames but the
        // last are removed, and the last frame's cels are cleared, so one empty frame remains.
        if (count >= Frames.Count)
        {
            count = Frames.Count - 1;
            to = from + count - 1;
            foreach (var layer in PixelLayers)
            {
                layer.Cels[^1] = null;
            }

            if (count <= 0)
            {
                Touch();
                return;
            }
        }

        Frames.RemoveRange(from, count);
        foreach (var layer in PixelLayers)
        {
            layer.Cels.RemoveRange(from, count);
        }

        // The walk runs backwards so RemoveAt does not skip a tag. Tags after the range shift
        // left, tags that start inside it start at from, and tags that end inside it end at from -
        // 1. Removing 3..5: tag 2..7 becomes 2..4, 4..8 becomes 3..5, and 4..5 ends below its
        // start and is dropped.
        for (int i = Tags.Count - 1; i >= 0; i--)
        {
            var tag = Tags[i];
            int start = tag.From > to ? tag.From - count : Math.Min(tag.From, from);
            int end = tag.To > to ? tag.To - count : tag.To >= from ? from - 1 : tag.To;
            if (end < start)
            {
                Tags.RemoveAt(i);
            }
            else
            {
                tag.From = start;
                tag.To = end;
            }
        }

        SetActiveFrame(Math.Min(from, Frames.Count - 1));
        Touch();
    }

    public void MoveFrames(int from, int to, int target)
    {
        int count = to - from + 1;
        // from and to are not clamped. target is where the block starts after the move. With 6
        // frames, moving 1..2 to target 3 gives the order 0, 3, 4, 1, 2, 5, and the moved block
        // becomes the range.
        target = Math.Clamp(target, 0, Frames.Count - count);
        if (target == from) return;

        var frames = Frames.GetRange(from, count);
        Frames.RemoveRange(from, count);
        Frames.InsertRange(target, frames);
        foreach (var layer in PixelLayers)
        {
            var cels = layer.Cels.GetRange(from, count);
            layer.Cels.RemoveRange(from, count);
            layer.Cels.InsertRange(target, cels);
        }

        SetRange(target, target + count - 1, target);
        Touch();
    }

    public void ReverseFrames(int from, int to)
    {
        // from and to are inclusive and are not clamped here.
        Frames.Reverse(from, to - from + 1);
        foreach (var layer in PixelLayers)
        {
            layer.Cels.Reverse(from, to - from + 1);
        }

        Touch();
    }

    public int TotalDuration => Frames.Sum(f => f.Duration);

    /// <summary>The innermost tag that contains a frame.</summary>
    public Tag? TagAt(int frame)
    {
        // The shortest span wins, and ties go to the earlier tag because OrderBy is stable. A
        // frame with no tag gives null.
        return Tags.Where(t => frame >= t.From && frame <= t.To).OrderBy(t => t.To - t.From).FirstOrDefault();
    }

    public PixelLayer CreatePixelLayer(string name)
    {
        // The layer gets one empty cel per existing frame but is not yet in the tree; AddLayer or
        // InsertLayer places it.
        var layer = new PixelLayer { Id = _nextLayerId++, Name = name };
        for (int i = 0; i < Frames.Count; i++)
        {
            layer.Cels.Add(null);
        }

        return layer;
    }

    public GroupLayer CreateGroup(string name)
    {
        return new GroupLayer { Id = _nextLayerId++, Name = name };
    }

    public void AddLayer(Layer layer, Layer? above = null)
    {
        // With no anchor, the layer goes to the end of Root's children. Otherwise it goes directly
        // after the anchor within the anchor's own parent.
        var parent = above?.Parent ?? Root;
        int index = above == null ? parent.Children.Count : parent.Children.IndexOf(above) + 1;
        InsertLayer(layer, parent, index);
    }

    public void InsertLayer(Layer layer, GroupLayer parent, int index)
    {
        layer.Parent = parent;
        parent.Children.Insert(Math.Clamp(index, 0, parent.Children.Count), layer);
        Touch();
    }

    public void RemoveLayer(Layer layer)
    {
        layer.Parent?.Children.Remove(layer);
        layer.Parent = null;
        // The layer is detached first, so the replacement active layer comes from the remaining
        // tree. If nothing remains, the active layer becomes null.
        if (ActiveLayer == layer || (layer is GroupLayer group && ActiveLayer?.IsDescendantOf(group) == true))
        {
            ActiveLayer = Root.Rows(true).FirstOrDefault();
        }

        Touch();
    }

    /// <summary>
    /// Renumbers the layer and its whole subtree from the counter, so a copied subtree gets ids no
    /// other layer holds.
    /// </summary>
    public void AssignNewIds(Layer layer)
    {
        layer.Id = _nextLayerId++;
        if (layer is GroupLayer group)
        {
            foreach (var child in group.Children)
            {
                AssignNewIds(child);
            }
        }
    }

    public Layer? FindLayer(int id)
    {
        return AllLayers.FirstOrDefault(l => l.Id == id);
    }

    /// <summary>
    /// Starts at 1, and 0 stands for no active layer in Capture. Restore only ever raises it, so
    /// ids already handed out are not issued again.
    /// </summary>
    private int _nextLayerId = 1;

    public Cel? GetCel(PixelLayer layer, int frame)
    {
        // An out-of-range frame, negative ones included through the uint cast, gives null instead
        // of throwing.
        return (uint)frame < (uint)layer.Cels.Count ? layer.Cels[frame] : null;
    }

    /// <summary>Pixels of a layer at a frame, empty where there is no cel.</summary>
    public PixelBuffer? GetBuffer(PixelLayer layer, int frame)
    {
        return GetCel(layer, frame)?.Buffer;
    }

    /// <summary>
    /// The cel's own pixels for drawing into: a fresh transparent cel is created for an empty slot,
    /// and the pixels are copied first when linked frames share them.
    /// </summary>
    public PixelBuffer GetWritable(PixelLayer layer, int frame)
    {
        var cel = layer.Cels[frame];
        if (cel == null)
        {
            cel = new Cel(new CelImage(new PixelBuffer(Width, Height)));
            layer.Cels[frame] = cel;
        }
        else if (cel.Buffer.Frozen)
        {
            // The clone goes into the shared CelImage, so every frame linked to that image draws
            // into the new buffer. The frozen buffer stays with whatever else still references it.
            cel.Image.Buffer = cel.Buffer.Clone();
        }

        Touch();
        return cel.Buffer;
    }

    /// <summary>
    /// A non-null buffer on an existing cel replaces its image's buffer, and so changes every frame
    /// linked to that image.
    /// </summary>
    public void SetBuffer(PixelLayer layer, int frame, PixelBuffer? buffer)
    {
        var cel = layer.Cels[frame];
        if (buffer == null)
        {
            layer.Cels[frame] = null;
        }
        else if (cel == null)
        {
            layer.Cels[frame] = new Cel(new CelImage(buffer));
        }
        else
        {
            cel.Image.Buffer = buffer;
        }

        Touch();
    }

    /// <summary>Whether a cel is also the pixels of another frame, as a linked cel is.</summary>
    public bool IsLinked(PixelLayer layer, int frame)
    {
        var cel = GetCel(layer, frame);
        // Linked means another cel in the same layer holds the same CelImage object. Finding it
        // scans every frame.
        return cel != null && layer.Cels.Count(c => c != null && c.Image == cel.Image) > 1;
    }

    public SpriteState Capture()
    {
        var images = new Dictionary<CelImage, CelImage>();
        return new SpriteState
        {
            Width = Width,
            Height = Height,
            Root = (GroupLayer)Root.Clone(images),
            Frames = Frames.Select(f => f.Clone()).ToList(),
            Tags = Tags.Select(t => t.Clone()).ToList(),
            Slices = Slices.Select(s => s.Clone()).ToList(),
            Palette = Palette.ToList(),
            Selection = Selection,
            ActiveLayerId = ActiveLayer?.Id ?? 0,
            ActiveFrame = ActiveFrame,
            RangeFrom = RangeFrom,
            RangeTo = RangeTo,
        };
    }

    public void Restore(SpriteState state)
    {
        var images = new Dictionary<CelImage, CelImage>();
        Width = state.Width;
        Height = state.Height;
        // Each list is copied again rather than taken from the state, so later edits to the sprite
        // do not reach the stored state.
        Root = (GroupLayer)state.Root.Clone(images);
        Frames = state.Frames.Select(f => f.Clone()).ToList();
        Tags = state.Tags.Select(t => t.Clone()).ToList();
        Slices = state.Slices.Select(s => s.Clone()).ToList();
        Palette = state.Palette.ToList();
        Selection = state.Selection;
        ActiveLayer = FindLayer(state.ActiveLayerId) ?? Root.Rows(true).FirstOrDefault();
        ActiveFrame = Math.Clamp(state.ActiveFrame, 0, Frames.Count - 1);
        // The range is widened to include the active frame. A state with range 4..6 but active
        // frame 2 restores as 2..6.
        RangeFrom = Math.Clamp(state.RangeFrom, 0, ActiveFrame);
        RangeTo = Math.Clamp(state.RangeTo, ActiveFrame, Frames.Count - 1);
        // DefaultIfEmpty yields 0 when there are no layers, so the counter stays at least 1.
        _nextLayerId = Math.Max(_nextLayerId, AllLayers.Select(l => l.Id).DefaultIfEmpty().Max() + 1);
        Touch();
    }

    public void ReplaceContent(int width, int height, Func<PixelBuffer, PixelBuffer> transform, Func<SelectionMask?, SelectionMask?>? selection = null)
    {
        // Each CelImage is transformed once and every cel on it gets the same result. Linked
        // frames therefore stay linked, and the transform runs once per image.
        var done = new Dictionary<CelImage, PixelBuffer>();
        foreach (var layer in PixelLayers)
        {
            foreach (var cel in layer.Cels)
            {
                if (cel != null)
                {
                    if (!done.TryGetValue(cel.Image, out var buffer))
                    {
                        buffer = transform(cel.Buffer);
                        done[cel.Image] = buffer;
                    }

                    cel.Image.Buffer = buffer;
                }
            }
        }

        Width = Math.Clamp(width, 1, MaxSize);
        Height = Math.Clamp(height, 1, MaxSize);
        // Without a selection function, the selection is cleared.
        Selection = selection?.Invoke(Selection);
        Touch();
    }

    /// <summary>
    /// The lists are used as passed, not copied. Every layer gets a fresh id, cel lists are padded
    /// with empty slots or cut to the frame count, and the first pixel layer becomes active, or the
    /// first row when there is none.
    /// </summary>
    public void Adopt(GroupLayer root, List<FrameInfo> frames, List<Tag> tags, List<Slice>? slices = null)
    {
        Root = root;
        Frames = frames.Count > 0 ? frames : [new FrameInfo()];
        Tags = tags;
        Slices = slices ?? [];
        foreach (var layer in AllLayers)
        {
            layer.Id = _nextLayerId++;
        }
        foreach (var layer in PixelLayers)
        {
            while (layer.Cels.Count < Frames.Count) layer.Cels.Add(null);
            if (layer.Cels.Count > Frames.Count) layer.Cels.RemoveRange(Frames.Count, layer.Cels.Count - Frames.Count);
        }

        ActiveLayer = Root.Rows(true).FirstOrDefault(l => l is PixelLayer) ?? Root.Rows(true).FirstOrDefault();
        SetActiveFrame(0);
        Touch();
    }

    public static Sprite Create(int width, int height, string title, string layerName, uint background = 0)
    {
        var sprite = new Sprite(width, height) { Title = title };
        var layer = sprite.CreatePixelLayer(layerName);
        sprite.AddLayer(layer);
        sprite.ActiveLayer = layer;
        // Only a colour whose top byte is non-zero is painted; otherwise the cel slot stays empty.
        // GetWritable creates the cel before the fill.
        if (background >> 24 != 0)
        {
            sprite.GetWritable(layer, 0).Fill(background);
        }

        return sprite;
    }

    public static Sprite FromBuffer(PixelBuffer buffer, string title, string layerName)
    {
        var sprite = new Sprite(buffer.Width, buffer.Height) { Title = title };
        var layer = sprite.CreatePixelLayer(layerName);
        sprite.AddLayer(layer);
        sprite.ActiveLayer = layer;
        // The given buffer becomes frame 0's pixels directly.
        layer.Cels[0] = new Cel(new CelImage(buffer));
        return sprite;
    }
}
