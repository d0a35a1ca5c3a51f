/*
 * Moves or duplicates the selected pixels of a raster layer by the drag offset and repairs the
 * area they leave. Perform gets the offset from the drag base class and builds a shifted copy of
 * the bitmap plus the selection mask at the old and new positions in layer space. On a background
 * task it patch-fills the old area (Move mode only) and then blends the shifted copy in.
 * Afterwards it shifts the selection by the same offset, records history and repaints.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using System;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>Content aware move — cut and paste a selection, the hole is patch filled.</summary>
    public sealed class ContentAwareMoveTool : SelectionDragToolBase
    {
        public int Structure { get; set; } = 4;

        public ContentAwareMoveTool(IEditorHost host) : base(host) { }

        public override ToolId Id => ToolId.ContentAwareMove;
        public override string Name => Strings.RetouchTools_ContentAwareMoveTool;

        public bool Extend { get; set; }

        protected override async void Perform(RasterLayer layer, int dx, int dy)
        {
            var doc = Doc;
            layer.EnsureCovers(doc.Bounds);
            var surface = layer.GetWritableSurface();
            var bitmap = surface.Bitmap;
            using var moved = Shifted(bitmap, dx, dy);
            // Both masks are built before the background task starts and are disposed only after
            // it has been awaited, because the task reads them.
            var originalMask = ToLayerSpace(doc.Selection, layer, 0, 0);
            var movedMask = ToLayerSpace(doc.Selection, layer, dx, dy);
            // Maps the 1–7 Structure option to a patch size of 2–6: Structure 4 gives 3, 1 gives 0
            // and is raised to 2, 7 gives 6.
            int patch = Math.Clamp(Structure - 1, 2, 6);
            await Host.RunBusyAsync(Strings.RetouchTools_ContentAwareMoveEllipsis, progress => Task.Run(() =>
            {
                // In Extend mode the fill is skipped, so the original pixels stay and the blended
                // copy duplicates them.
                if (!Extend)
                {
                    using var hole = MaskOps.Morph(originalMask, 2f);
                    // The predicate is true only where the moved mask is zero, which separates
                    // pixels outside the pasted area from those inside it.
                    Inpainting.Fill(bitmap, hole, patch,
                        (x, y) => MaskOps.Get(movedMask, x, y) == 0,
                        progress);
                }
                PoissonBlend.Blend(bitmap, moved, movedMask);
            }));
            originalMask.Dispose();
            movedMask.Dispose();
            // The translation uses the current selection before it is replaced, so the new
            // selection lands exactly over the moved content.
            doc.SetSelection(MaskOps.Transform(
                doc.Selection, SKMatrix.CreateTranslation(dx, dy), doc.Width, doc.Height, false));
            PushHistory(Strings.RetouchTools_ContentAwareMove);
            Host.InvalidateCanvas();
        }

        public override void BuildOptions(OptionsBuilder options)
        {
            options.Combo(Strings.EditorCommands_ModeColon, new[]
            {
                (Strings.RetouchTools_Move, false),
                (Strings.RetouchTools_Extend, true)
            }, () => Extend, v => Extend = v);
            options.Number(Strings.RetouchTools_StructureColon, 1, 7,
                () => Structure, v => Structure = (int)v);
        }
    }
}
