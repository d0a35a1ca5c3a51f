/*
 * Holds an ordered list of child layers and can also act as an artboard with fixed integer bounds
 * and a background color. Add and Remove keep each child's Parent in step with the list it belongs
 * to. Surfaces, Translate and GetContentBounds recurse into the children. Copying comes in two
 * steps: CreateShallowCopy clones the children with shared surfaces, and DetachSurfaces later
 * swaps them for Duplicate copies. RenderContent draws nothing for the group itself.
 */
using SkiaSharp;

namespace VelveVik.PhotoEditor.Core
{
    public sealed class GroupLayer : Layer
    {
        public GroupLayer(string name) : base(name)
        {
            // Groups default to pass-through blending rather than the base layer's mode.
            BlendMode = LayerBlendMode.PassThrough;
        }

        public override LayerKind Kind => LayerKind.Group;
        public List<Layer> Children { get; } = new List<Layer>();
        public bool Expanded { get; set; } = true;
        public SKRectI? ArtboardBounds { get; set; }
        public SKColor ArtboardBackground { get; set; } = SKColors.White;
        public bool IsArtboard => ArtboardBounds != null;
        /// <summary>
        /// The group's own surfaces come first, followed by those of every descendant, gathered
        /// through each child's recursive Surfaces.
        /// </summary>
        public override IEnumerable<PixelSurface> Surfaces => base.Surfaces.Concat(Children.SelectMany(c => c.Surfaces));

        public void Add(Layer layer, int? index = null)
        {
            // Removing the layer from its old parent first keeps it in at most one Children list.
            // When the layer is re-added to this same group, it is removed before the index is
            // applied, so the index counts positions without it.
            layer.Parent?.Children.Remove(layer);
            layer.Parent = this;
            // The index is clamped to 0..Count, so out-of-range values prepend or append; with 3
            // children, index 10 inserts at 3.
            if (index.HasValue)
                Children.Insert(Math.Clamp(index.Value, 0, Children.Count), layer);
            else
                Children.Add(layer);
        }

        public void Remove(Layer layer)
        {
            // Parent is cleared only when the layer really was a child of this group.
            if (Children.Remove(layer))
                layer.Parent = null;
        }

        protected override Layer CreateShallowCopy()
        {
            GroupLayer copy = new GroupLayer(Name) {  Expanded = Expanded , ArtboardBounds = ArtboardBounds, ArtboardBackground = ArtboardBackground };
            // Each child is cloned with CloneShared, and Add then sets the clone's Parent to the
            // copy.
            foreach (Layer child in Children)
                copy.Add(child.CloneShared());
            return copy;
        }

        protected override void DetachSurfaces()
        {
            base.DetachSurfaces();
            // The list is copied before Clear because Add below writes back into Children.
            List<Layer> children = Children.ToList();
            Children.Clear();
            // Each child is swapped for its Duplicate, so the group no longer holds the child
            // instances it shared with its copies.
            foreach (Layer child in children)
                Add(child.Duplicate());
        }

        public override void Translate(float dx, float dy)
        {
            foreach (Layer child in Children)
                child.Translate(dx, dy);
            if (ArtboardBounds is SKRectI b)
            {
                // Artboard bounds are integer, so the offsets are rounded with MathF.Round's
                // to-even rule: dx 2.5 moves by 2 and dx 3.5 moves by 4.
                b.Offset((int)MathF.Round(dx), (int)MathF.Round(dy));
                ArtboardBounds = b;
            }
        }

        public override SKRect GetContentBounds()
        {
            // An artboard reports its own bounds whatever its children cover.
            if (ArtboardBounds is SKRectI artboard)
                return artboard;
            // Adjustment layers are excluded
            SKRect bounds = SKRect.Empty;
            // Empty child bounds are skipped, because SKRect.Empty sits at (0,0) and a union with
            // it would stretch the result to the origin. For example, Empty union (10,10,20,20)
            // would give (0,0,20,20).
            foreach (Layer child in Children.Where(c => c.Visible && c is not AdjustmentLayer))
            {
                SKRect childBounds = child.GetContentBounds();
                if (childBounds.IsEmpty)
                    continue;
                bounds = bounds.IsEmpty ? childBounds : SKRect.Union(bounds, childBounds);
            }
            return bounds;
        }

        /// <summary>
        /// The group draws nothing itself; this method does not render its children.
        /// </summary>
        public override void RenderContent(SKCanvas canvas, RenderContext context)
        {
        }

        /// <summary>
        /// Depth-first pre-order: each child is yielded before its own descendants.
        /// </summary>
        public IEnumerable<Layer> Descendants()
        {
            foreach (Layer child in Children)
            {
                yield return child;
                if (child is GroupLayer group)
                    foreach (Layer d in group.Descendants())
                        yield return d;
            }
        }
    }
}
