using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

/// <summary>
/// Operations on the sprite. They all act on one level, given a scope. The
/// level is a pixel layer and a frame, and the scope says which ones.
/// </summary>
public enum CelScope
{
    /// <summary>Just the active cel.</summary>
    Cel,
    /// <summary>The active layer over the selected frame range.</summary>
    SelectedFrames,
    /// <summary>The active layer over every frame.</summary>
    Layer,
    /// <summary>Every pixel layer over every frame.</summary>
    Sprite
}

public static class SpriteOps
{
    /// <summary>The levels a scope covers.</summary>
    public static IEnumerable<(PixelLayer Layer, int Frame)> Cels(Sprite sprite, CelScope scope)
    {
        // The whole-sprite scope ignores the active layer, so it still yields every cel when the
        // active layer is a group or missing.
        if (scope == CelScope.Sprite)
        {
            foreach (PixelLayer layer in sprite.PixelLayers)
            {
                for (int frame = 0; frame < sprite.Frames.Count; frame++)
                    yield return (layer, frame);
            }
            yield break;
        }

        // Narrower scopes need a pixel layer to be active; otherwise they yield nothing.
        if (sprite.ActiveLayer is not PixelLayer active)
            yield break;

        int from, to;
        if (scope == CelScope.Cel)
        {
            from = to = sprite.ActiveFrame;
        }
        else if (scope == CelScope.SelectedFrames)
        {
            from = sprite.RangeFrom;
            to = sprite.RangeTo;
        }
        else
        {
            from = 0;
            to = sprite.Frames.Count - 1;
        }

        // When the range runs backwards, or the sprite has no frames in the Layer scope, this loop
        // yields nothing.
        for (int frame = from; frame <= to; frame++)
            yield return (active, frame);
    }

    /// <summary>Applies a pixel transformation, respecting selection. Does one undo step.</summary>
    public static bool Apply(Sprite sprite, CelScope scope, Func<PixelBuffer, bool[]?, PixelBuffer> effect)
    {
        var processed = new HashSet<CelImage>();
        bool changed = false;
        bool[]? selection = sprite.Selection?.Data;

        // The list is materialized before any cel is rewritten, so SetBuffer cannot disturb the
        // enumeration.
        foreach ((PixelLayer layer, int frame) in Cels(sprite, scope).ToList())
        {
            // Locked layers are skipped silently and do not make the result false on their own.
            if (layer.IsEffectivelyLocked) continue;
            Cel? cel = sprite.GetCel(layer, frame);
            // Linked cels share one image; that image is transformed once, not once per frame it
            // appears in.
            if (cel is null || !processed.Add(cel.Image))
                continue;

            PixelBuffer result = effect(cel.Buffer, selection);
            // Returns false when no cel actually changed, so callers can tell a no-op apart.
            if (result.ContentEquals(cel.Buffer)) continue;

            sprite.SetBuffer(layer, frame, result);
            changed = true;
        }
        return changed;
    }

    /// <summary>Resizes the sprite, stretching its content.</summary>
    public static void Resize(Sprite sprite, int width, int height, ResizeMethod method)
    {
        int oldWidth = sprite.Width, oldHeight = sprite.Height;
        sprite.ReplaceContent(width, height, buffer => Effects.Resize(buffer, width, height, method),
            _ => null);

        foreach (Slice slice in sprite.Slices)
        {
            SKRectI b = slice.Bounds;
            // Slice edges scale with integer division and each side is kept at least one pixel.
            // Example: width 10 to 4 maps left 3 to 1 and right 4 to 1, so right becomes 2.
            slice.Bounds = new SKRectI(b.Left * width / oldWidth, b.Top * height / oldHeight,
                Math.Max(b.Left * width / oldWidth + 1, b.Right * width / oldWidth),
                Math.Max(b.Top * height / oldHeight + 1, b.Bottom * height / oldHeight));
        }
    }

    /// <summary>Resizes the canvas without scaling, placing the old content at an offset.</summary>
    public static void ResizeCanvas(Sprite sprite, int width, int height, int offsetX, int offsetY)
    {
        // Content keeps its pixel size; anything shifted past the new edges is clipped by the
        // blit.
        sprite.ReplaceContent(width, height, buffer =>
        {
            var result = new PixelBuffer(width, height);
            result.Blit(buffer, offsetX, offsetY);
            return result;
        }, selection => selection?.Resized(width, height, offsetX, offsetY));

        // Slices move with the content but are not clipped to the new canvas.
        foreach (Slice slice in sprite.Slices)
        {
            SKRectI bounds = slice.Bounds;
            bounds.Offset(offsetX, offsetY);
            slice.Bounds = bounds;
        }
    }

    /// <summary>Crops the sprite to a rectangle given in current coordinates.</summary>
    public static void Crop(Sprite sprite, SKRectI area) =>
        ResizeCanvas(sprite, area.Width, area.Height, -area.Left, -area.Top);

    /// <summary>Bounding box of all visible content. Empty when the sprite is.</summary>
    public static SKRectI? ContentBounds(Sprite sprite)
    {
        SKRectI? result = null;
        // Each buffer is measured once, even when several cels share it.
        var seen = new HashSet<PixelBuffer>();
        foreach (PixelLayer layer in sprite.PixelLayers)
        {
            foreach (Cel? cel in layer.Cels)
            {
                if (cel is null || !seen.Add(cel.Buffer)) continue;
                if (cel.Buffer.ContentBounds() is SKRectI bounds)
                    result = result is SKRectI r ? SKRectI.Union(r, bounds) : bounds;
            }
        }
        return result;
    }

    public static void Flip(Sprite sprite, bool horizontal) =>
        sprite.ReplaceContent(sprite.Width, sprite.Height,
            buffer => horizontal ? buffer.FlipHorizontal() : buffer.FlipVertical(),
            _ => null);

    public static void Rotate(Sprite sprite, int quarterTurns)
    {
        // An odd number of quarter turns swaps width and height; an even number keeps them.
        bool swapped = (quarterTurns & 1) != 0;
        sprite.ReplaceContent(swapped ? sprite.Height : sprite.Width, swapped ? sprite.Width : sprite.Height,
            buffer => buffer.Rotate90(quarterTurns), _ => null);
        // Slices are dropped here rather than rotated.
        sprite.Slices.Clear();
    }

    /// <summary>Merges a pixel layer onto the one below it, which becomes the result.</summary>
    public static PixelLayer? MergeDown(Sprite sprite, Layer upper)
    {
        if (upper.Parent is not { } parent)
            return null;

        int i = parent.Children.IndexOf(upper);
        // Only a pixel layer directly below within the same parent can take the merge; the top
        // child and group neighbours return null.
        if (i <= 0 || parent.Children[i - 1] is not PixelLayer lower)
            return null;

        for (int frame = 0; frame < sprite.Frames.Count; frame++)
        {
            // The merged buffer starts transparent. The lower cel goes in at its own opacity only,
            // and the upper layer is blended on top with its own opacity and mode.
            var merged = new PixelBuffer(sprite.Width, sprite.Height);

            Cel? lowerCel = lower.Cels[frame];
            if (lowerCel is not null)
                Compositor.BlendBuffer(merged, lowerCel.Buffer, merged.Bounds, lowerCel.Opacity, BlendMode.Normal);

            ComposeLayer(sprite, upper, frame, merged);

            // A fully transparent result stores no cel. Every new cel gets a fresh image, so the
            // lower layer's links are broken.
            lower.Cels[frame] = merged.IsEmpty ? null : new Cel(new CelImage(merged));
        }

        sprite.RemoveLayer(upper);
        sprite.ActiveLayer = lower;
        return lower;
    }

    private static void ComposeLayer(Sprite sprite, Layer layer, int frame, PixelBuffer target)
    {
        switch (layer)
        {
            case PixelLayer pixelLayer:
                if (pixelLayer.Cels[frame] is { } cel)
                    Compositor.BlendBuffer(target, cel.Buffer, target.Bounds,
                        (pixelLayer.Opacity * cel.Opacity + 127) / 255, pixelLayer.Blend);
                break;

            case GroupLayer group:
                // A group's children are composed in isolation first, so the group's own opacity
                // and blend apply once to their combined result.
                var groupPixels = new PixelBuffer(sprite.Width, sprite.Height);
                foreach (Layer child in group.Children)
                {
                    // Hidden children are skipped, but the layer passed in is composed whether or
                    // not it is visible.
                    if (child.Visible) ComposeLayer(sprite, child, frame, groupPixels);
                }
                Compositor.BlendBuffer(target, groupPixels, target.Bounds, group.Opacity, group.Blend);
                break;
        }
    }

    /// <summary>A new pixel layer holding a group's composite, in its place.</summary>
    public static PixelLayer FlattenGroup(Sprite sprite, GroupLayer group)
    {
        PixelLayer result = sprite.CreatePixelLayer(group.Name);
        result.Visible = group.Visible;

        for (int frame = 0; frame < sprite.Frames.Count; frame++)
        {
            var merged = new PixelBuffer(sprite.Width, sprite.Height);
            ComposeLayer(sprite, group, frame, merged);
            result.Cels[frame] = merged.IsEmpty ? null : new Cel(new CelImage(merged));
        }

        // The index is read before removal so the flattened layer takes the group's place.
        GroupLayer owner = group.Parent ?? sprite.Root;
        int index = owner.Children.IndexOf(group);
        sprite.RemoveLayer(group);
        sprite.InsertLayer(result, owner, index);
        sprite.ActiveLayer = result;
        return result;
    }

    /// <summary>Collapses every layer into one pixel layer.</summary>
    public static void Flatten(Sprite sprite, string layerName)
    {
        PixelLayer flat = sprite.CreatePixelLayer(layerName);
        for (int frame = 0; frame < sprite.Frames.Count; frame++)
        {
            PixelBuffer merged = Compositor.Flatten(sprite, frame);
            flat.Cels[frame] = merged.IsEmpty ? null : new Cel(new CelImage(merged));
        }

        // The loop works on a copy because RemoveLayer changes the children list.
        foreach (Layer layer in sprite.Root.Children.ToList())
            sprite.RemoveLayer(layer);

        sprite.AddLayer(flat);
        sprite.ActiveLayer = flat;
    }

    /// <summary>Duplicates a layer.</summary>
    public static Layer Duplicate(Sprite sprite, Layer layer, string name)
    {
        // The empty map is passed so the clone's images are built from scratch rather than shared
        // with the source.
        Layer copy = layer.Clone(new Dictionary<CelImage, CelImage>());
        sprite.AssignNewIds(copy);
        copy.Name = name;
        sprite.AddLayer(copy, layer);
        sprite.ActiveLayer = copy;
        return copy;
    }

    /// <summary>The frame sequence of a tag's range in its direction.</summary>
    public static List<int> FrameSequence(int from, int to, TagDirection direction)
    {
        var result = new List<int>();
        for (int frame = from; frame <= to; frame++)
            result.Add(frame);

        switch (direction)
        {
            case TagDirection.Reverse:
                result.Reverse();
                break;
            case TagDirection.PingPong:
                // Ping-pong leaves out both end frames on the way back so they are not shown twice
                // in a loop. From 2 to 5 this gives 2,3,4,5,4,3.
                for (int frame = to - 1; frame > from; frame--)
                    result.Add(frame);
                break;
            case TagDirection.PingPongReverse:
                result.Reverse();
                // For reverse ping-pong, 2 to 5 gives 5,4,3,2,3,4.
                for (int frame = from + 1; frame < to; frame++)
                    result.Add(frame);
                break;
        }
        return result;
    }

    /// <summary>
    /// Copies frame durations and cels into new frames, inserted at the given index.
    /// </summary>
    public static void CopyFrames(Sprite sprite, int from, int to, int insertAt)
    {
        int count = to - from + 1;
        // Only the insertion point is clamped; from and to must already lie within the frames.
        insertAt = Math.Clamp(insertAt, 0, sprite.Frames.Count);

        // Durations and cels are captured before inserting, because insertion can shift the source
        // range.
        var durations = sprite.Frames.GetRange(from, count).Select(f => f.Clone()).ToList();
        var cels = sprite.PixelLayers.Select(l => (layer: l, cels: l.Cels.GetRange(from, count).ToArray())).ToList();

        for (int i = 0; i < count; i++)
        {
            sprite.InsertFrame(insertAt + i);
            sprite.Frames[insertAt + i] = durations[i];
        }
        foreach ((PixelLayer layer, Cel?[] layerCels) in cels)
        {
            for (int i = 0; i < count; i++)
                layer.Cels[insertAt + i] = CopyCel(layerCels[i]);
        }

        sprite.SetRange(insertAt, insertAt + count - 1, insertAt);
        sprite.Touch();
    }

    /// <summary>
    /// Moves cels from a source layer and range to a target layer, overwriting
    /// what was there. Empty source cels leave empties behind when moving.
    /// </summary>
    public static void MoveCels(Sprite sprite, PixelLayer source, int from, int to,
        PixelLayer target, int targetFrame, bool copy)
    {
        int count = to - from + 1;
        Cel?[] moved = source.Cels.GetRange(from, count).ToArray();

        // Sources are cleared before writing, so an overlapping move on the same layer is not
        // wiped after it lands.
        if (!copy)
        {
            for (int i = 0; i < count; i++)
                source.Cels[from + i] = null;
        }

        for (int i = 0; i < count; i++)
        {
            int destination = targetFrame + i;
            // Destinations outside the frame list are dropped, so part of the moved range can be
            // lost.
            if (destination < 0 || destination >= sprite.Frames.Count) continue;
            target.Cels[destination] = copy ? CopyCel(moved[i]) : moved[i];
        }

        // The new range is clamped to the existing frames even when part of the move fell off the
        // ends.
        int last = Math.Clamp(targetFrame + count - 1, 0, sprite.Frames.Count - 1);
        sprite.SetRange(Math.Clamp(targetFrame, 0, last), last, Math.Clamp(targetFrame, 0, last));
        sprite.Touch();
    }

    private static Cel? CopyCel(Cel? cel) =>
        cel is null ? null : new Cel(cel.Image.Share()) { Opacity = cel.Opacity };

    /// <summary>
    /// The frame order animation players should use: tags play in order, the
    /// tag repeat count and loop direction apply, frames outside tags play once.
    /// </summary>
    public static List<int> AnimationSequence(Sprite sprite)
    {
        var result = new List<int>();
        for (int frame = 0; frame < sprite.Frames.Count;)
        {
            // A tag starting at this frame wins when it is the longest one. Inverted tags are
            // ignored, and tags that start inside another tag's span are never reached.
            Tag? tag = sprite.Tags.Where(t => t.From == frame && t.To >= t.From)
                .OrderByDescending(t => t.To).FirstOrDefault();
            if (tag is null)
            {
                result.Add(frame++);
                continue;
            }

            // A tag running past the last frame is cut off there.
            int to = Math.Min(tag.To, sprite.Frames.Count - 1);
            List<int> sequence = FrameSequence(frame, to, tag.Direction);
            // A repeat of zero or less still plays the tag once.
            for (int repeat = 0; repeat < Math.Max(1, tag.Repeat); repeat++)
                result.AddRange(sequence);
            frame = to + 1;
        }
        return result;
    }

    /// <summary>The sequence a player should show now: one tag or the whole sprite.</summary>
    public static List<int> PlaybackSequence(Sprite sprite, bool tagOnly)
    {
        // With no tag under the active frame this falls back to the whole sprite's order.
        Tag? tag = tagOnly ? sprite.TagAt(sprite.ActiveFrame) : null;
        if (tag is null)
            return AnimationSequence(sprite);

        int to = Math.Min(tag.To, sprite.Frames.Count - 1);
        return FrameSequence(tag.From, to, tag.Direction);
    }

    /// <summary>Makes the cel at the given level owned, copying its image if it was shared.</summary>
    public static void Unlink(Sprite sprite, PixelLayer layer, int frame)
    {
        Cel? cel = sprite.GetCel(layer, frame);
        if (cel is null) return;
        // Share is trusted to give this cel an image of its own when the image is shared.
        cel.Image = cel.Image.Share();
        sprite.Touch();
    }

    /// <summary>Makes the cels over a range of frames on a layer share one image.</summary>
    public static void Link(Sprite sprite, PixelLayer layer, int from, int to)
    {
        Cel? source = null;
        for (int frame = from; frame <= to; frame++)
        {
            // The first non-empty cel in the range becomes the image that all the others share.
            if ((source = sprite.GetCel(layer, frame)) is not null) break;
        }
        if (source is null) return;

        for (int frame = from; frame <= to; frame++)
            layer.Cels[frame] = new Cel(source.Image) { Opacity = source.Opacity };
        sprite.Touch();
    }
}
