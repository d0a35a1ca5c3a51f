/*
 * A layer kind that carries only adjustment settings; it reports empty content bounds and draws
 * nothing itself.
 */
using VelveVik.PhotoEditor.Imaging;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Core
{
    public sealed class AdjustmentLayer(string name, AdjustmentSettings settings) : Layer(name)
    {
        public override LayerKind Kind => LayerKind.Adjustment;
        public AdjustmentSettings Settings { get; set; } = settings;

        /// <summary>
        /// The copy gets a cloned settings object instead of sharing this layer's reference.
        /// </summary>
        protected override Layer CreateShallowCopy() => new AdjustmentLayer(Name, Settings.Clone());

        public override SKRect GetContentBounds() => SKRect.Empty;
        public override void RenderContent(SKCanvas canvas, RenderContext context) { }
    }
}
