/*
 * Implements the layer commands of the photo editor: new groups, fill and adjustment layers,
 * copying or cutting pixels into a new layer, grouping and ungrouping, duplicating, deleting,
 * renaming, styling, masks, smart-object conversion, rasterizing and reordering. Each command
 * works on the window's document, changing its layer tree, active layer, selection and
 * mask-editing flag directly. Commands that complete call Commit with a localized history label as
 * their last document change, while early exits and cancelled dialogs return without one. Public
 * entry points that take an IEditorHost get the window through W, and ReplaceLayer is shared by
 * smart-object conversion and rasterizing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.UI.Dialogs;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.UI.Commands
{
    /// <summary>Editing and image commands.</summary>
    public static partial class EditorCommands
    {
        #region Layers

        public static void NewGroup(Tools.IEditorHost host)
        {
            var w = W(host);
            var doc = w.Document;
            // The group number is the count of existing GroupLayer instances in AllLayers plus
            // one, so a document that already has two groups gets a group numbered 3.
            var group = new GroupLayer(string.Format(Localization.Strings.EditorCommands_GroupNumber, doc.AllLayers.Count(l => l is GroupLayer) + 1));
            doc.AddLayer(group);
            w.Commit(Localization.Strings.EditorCommands_NewGroup);
        }

        private static void LayerVia(PhotoEditorWindow w, bool cut)
        {
            var doc = w.Document;
            // A non-raster active layer has no pixels to extract, so the command falls back to
            // duplicating the selected layers.
            if (doc.ActiveLayer is not RasterLayer src) { DuplicateLayer(w); return; }
            // bounds is in document coordinates. Crop shifts it into the layer's local pixels by
            // subtracting the offset, so a left edge of 100 with an offset X of 40 crops from
            // column 60. ExtractMasked is given the offset and selection to do that itself.
            var bounds = doc.SelectionBounds;
            SKBitmap piece;
            if (doc.Selection != null)
                piece = ImageOps.ExtractMasked(src.Surface.Bitmap, src.Offset, doc.Selection, bounds);
            else
                piece = ImageOps.Crop(src.Surface.Bitmap, SKRectI.Create(bounds.Left - src.Offset.X, bounds.Top - src.Offset.Y, bounds.Width, bounds.Height));
            if (cut)
            {
                if (!src.CanEditPixels)
                {
                    // The piece was already extracted but will not be given to a layer, so it is
                    // disposed before the message is shown.
                    piece.Dispose();
                    w.ShowMessage(Localization.Strings.EditorCommands_CannotCutLockedLayer);
                    return;
                }
                // With transparency locked, the cut area is painted with the background colour
                // instead of being erased, so alpha stays untouched.
                if (src.LockTransparency)
                {
                    uint bg = ColorMath.FromColor(w.Background);
                    LayerOps.CompositeMasked(doc, src, (_, _) => bg, null, 1f, LayerBlendMode.Normal);
                }
                else
                {
                    LayerOps.EraseMasked(doc, src, null);
                }
            }
            // The new layer sits at the bounds' top-left in document space, so the piece lands
            // where it was taken from. Its number is the raster-layer count plus one.
            var layer = new RasterLayer(string.Format(Localization.Strings.EditorCommands_LayerNumber, doc.AllLayers.Count(l => l is RasterLayer) + 1), new PixelSurface(piece),
                new SKPointI(bounds.Left, bounds.Top));
            // src is passed to AddLayer so the new layer is placed relative to the source layer.
            // The selection is then dropped before Commit, so the committed state holds no
            // selection.
            doc.AddLayer(layer, src);
            doc.SetSelectionLive(null);
            w.Commit(cut ? Localization.Strings.EditorCommands_LayerViaCut : Localization.Strings.EditorCommands_LayerViaCopy);
        }

        private static void GroupLayers(PhotoEditorWindow w)
        {
            var doc = w.Document;
            // The background layer is never moved into a group.
            var selected = doc.SelectedLayers.Where(l => !l.IsBackground).ToList();
            if (selected.Count == 0) return;
            var parent = selected[0].Parent ?? doc.Root;
            // The group goes just above the highest-indexed selected layer that shares the first
            // layer's parent. For example, selected layers at indices 1 and 4 put the group at 5.
            int index = selected.Where(l => l.Parent == parent).Max(l => parent.Children.IndexOf(l));
            var group = new GroupLayer(string.Format(Localization.Strings.EditorCommands_GroupNumber, doc.AllLayers.Count(l => l is GroupLayer) + 1));
            parent.Add(group, index + 1);
            // Layers are added in their AllLayers order, so their relative stacking inside the
            // group matches the order they had before.
            foreach (var layer in selected.OrderBy(l => doc.AllLayers.ToList().IndexOf(l)))
                group.Add(layer);
            doc.ActiveLayer = group;
            // The new group becomes both the active layer and the only selected layer.
            doc.SelectedLayerIds.Clear();
            doc.SelectedLayerIds.Add(group.Id);
            w.Commit(Localization.Strings.EditorCommands_GroupLayers);
        }

        private static void Ungroup(PhotoEditorWindow w)
        {
            var doc = w.Document;
            if (doc.ActiveLayer is not GroupLayer group) return;
            var parent = group.Parent ?? doc.Root;
            int index = parent.Children.IndexOf(group);
            // Children are reinserted in order starting at the group's own slot, and each insert
            // pushes the group one place up. With the group at 2 and three children, the children
            // land at 2, 3 and 4, the group is removed from 5, and index ends at 5. The child list
            // is copied first, so the loop does not enumerate a collection the moves may change.
            foreach (var child in group.Children.ToList())
                parent.Add(child, index++);
            parent.Remove(group);
            // In the three-child example, index - 1 = 4 makes the last moved child active. For an
            // empty group, Math.Max keeps the index at 0 or above, and ElementAtOrDefault gives
            // null if the parent is now empty.
            doc.ActiveLayer = parent.Children.ElementAtOrDefault(Math.Max(0, index - 1));
            w.Commit(Localization.Strings.EditorCommands_UngroupLayers);
        }

        private static void DuplicateLayer(PhotoEditorWindow w)
        {
            var doc = w.Document;
            // The selection is snapshotted with ToList because AddLayer changes the document while
            // the loop runs.
            foreach (var layer in doc.SelectedLayers.ToList())
            {
                var copy = layer.Duplicate();
                copy.Name = string.Format(Localization.Strings.LayerNames_Copy, layer.Name);
                // Copies are never background or position-locked. Copying the background also
                // clears transparency lock, so the copy behaves as an ordinary layer.
                copy.IsBackground = false; copy.LockPosition = false;
                if (layer.IsBackground) copy.LockTransparency = false;
                doc.AddLayer(copy, layer);
            }
            w.Commit(Localization.Strings.EditorCommands_DuplicateLayer);
        }

        public static void DeleteLayers(Tools.IEditorHost host)
        {
            var w = W(host);
            var doc = w.Document;
            var selected = doc.SelectedLayers.ToList();
            if (selected.Count == 0) return;
            // While a mask is being edited, delete removes the active layer's mask instead of any
            // layers. This is checked only after confirming that something is selected.
            if (doc.EditingMask && doc.ActiveLayer?.Mask != null) { DeleteMask(w); return; }
            foreach (var layer in selected)
                doc.RemoveLayer(layer);
            w.Commit(selected.Count > 1 ? Localization.Strings.EditorCommands_DeleteLayers : Localization.Strings.EditorCommands_DeleteLayer);
        }

        private static async Task RenameLayerAsync(PhotoEditorWindow w)
        {
            var layer = w.Document.ActiveLayer;
            // The prompt is prefilled with the current name. A null or blank answer, such as a
            // cancel or a cleared field, leaves the name unchanged and adds no history entry.
            var name = await DialogBuilder.PromptAsync(w, Localization.Strings.EditorCommands_LayerProperties, Localization.Strings.EditorCommands_NameColon, layer.Name);
            if (string.IsNullOrWhiteSpace(name)) return;
            layer.Name = name;
            w.Commit(Localization.Strings.EditorCommands_RenameLayer);
        }

        public static async Task LayerStyle(PhotoEditorWindow w)
        {
            var layer = w.Document?.ActiveLayer;
            if (layer == null) return;
            if (layer.IsBackground)
            {
                w.ShowMessage(Localization.Strings.EditorCommands_BackgroundCannotHaveStyles);
                return;
            }
            // The dialog edits the layer live, so style, opacity, fill opacity and blend mode are
            // captured first and restored if the dialog is cancelled.
            var before = layer.Style?.Clone();
            float beforeOpacity = layer.Opacity, beforeFill = layer.FillOpacity;
            var beforeMode = layer.BlendMode;
            // A style object is created if missing so the dialog always has one to edit. On OK, a
            // style with nothing enabled is turned back into null.
            layer.Style ??= new LayerStyle();
            if (await LayerStyleDialog.ShowAsync(w, layer))
            {
                if (layer.Style is { HasAny: false }) layer.Style = null;
                w.Commit(Localization.Strings.EditorCommands_LayerStyle);
            }
            else
            {
                layer.Style = before;
                layer.Opacity = beforeOpacity;
                layer.FillOpacity = beforeFill;
                layer.BlendMode = beforeMode;
                // A cancel restores the captured values and only redraws; it adds no history
                // entry.
                w.InvalidateCanvas();
            }
        }

        private static async Task NewFillLayerAsync(PhotoEditorWindow w, FillKind kind)
        {
            var doc = w.Document;
            // Solid colour and any unlisted kind share the colour-fill name.
            var layer = new FillLayer(kind switch
            {
                FillKind.Gradient => Localization.Strings.EditorCommands_GradientFill,
                FillKind.Pattern => Localization.Strings.EditorCommands_PatternFill,
                _ => Localization.Strings.EditorCommands_ColorFill
            });
            layer.FillKind = kind;
            switch (kind)
            {
                case FillKind.SolidColor:
                    var picked = await ColorPickerDialog.ShowAsync(w, w.Foreground, Localization.Strings.EditorCommands_SolidColor, w);
                    // Cancelling the colour or gradient dialog returns before the layer is added,
                    // so nothing changes.
                    if (picked == null) return;
                    layer.Color = picked.Value;
                    break;
                case FillKind.Gradient:
                    var gradient = await GradientEditorDialog.ShowAsync(w, w.Gradient, w);
                    if (gradient == null) return;
                    layer.Gradient = gradient;
                    break;
                default:
                    // Pattern fills use the current pattern, or the first library pattern if none
                    // is set.
                    layer.Pattern = w.Pattern ?? w.Patterns[0];
                    break;
            }
            // With a selection, its clone becomes the fill layer's mask, limiting the fill to the
            // selected area.
            if (doc.Selection != null) layer.Mask = doc.Selection.Clone();
            doc.AddLayer(layer);
            w.Commit(Localization.Strings.EditorCommands_NewFillLayer);
            w.Panels.ShowPanel("properties");
        }

        #endregion

        #region Adjustment layers

        public static void NewAdjustmentLayer(Tools.IEditorHost host, AdjustmentKind kind)
        {
            var w = W(host);
            var doc = w.Document;
            if (doc == null) return;
            var settings = new AdjustmentSettings(kind);
            // Gradient maps start with a default foreground-to-background gradient built from the
            // current colours.
            if (kind == AdjustmentKind.GradientMap)
                settings.Gradient = GradientDefinition.CreateDefault(w.Foreground, w.Background, "Foreground to Background");
            // The name always ends in " 1", whatever adjustment layers already exist.
            var layer = new AdjustmentLayer(AdjustmentSettings.GetName(kind) + " 1", settings);
            if (doc.Selection != null)
                layer.Mask = doc.Selection.Clone();
            else
                layer.Mask = PixelSurface.CreateMask(doc.Width, doc.Height, 255);
            doc.AddLayer(layer);
            w.Commit(string.Format(Localization.Strings.EditorCommands_NewAdjustmentLayerHistory, AdjustmentSettings.GetName(kind)));
            w.Panels.ShowPanel("properties");
        }

        public static MenuFlyout CreateAdjustmentFlyout(PhotoEditorWindow w)
        {
            var menu = new MenuFlyout();
            var fillItems = new (string id, string name)[]
            {
                ("layer.fill.solid", Localization.Strings.EditorCommands_SolidColorEllipsis),
                ("layer.fill.gradient", Localization.Strings.EditorCommands_GradientEllipsis),
                ("layer.fill.pattern", Localization.Strings.EditorCommands_PatternEllipsis)
            };
            // Fill items run through w.Execute with a command id, while adjustment items below
            // call NewAdjustmentLayer directly.
            for (int i = 0; i < fillItems.Length; i++)
            {
                var (id, name) = fillItems[i];
                var mi = new MenuItem { Header = name };
                mi.Click += (_, _) => w.Execute(id);
                menu.Items.Add(mi);
            }
            menu.Items.Add(new Separator());
            foreach (var group in AdjustmentLayerGroups)
            {
                // After the three fill items and the separator, the menu holds 4 entries, so the
                // first adjustment group gets no extra separator. Every later group is preceded by
                // one.
                if (menu.Items.Count > 4) menu.Items.Add(new Separator());
                foreach (var kind in group)
                {
                    var mi = new MenuItem { Header = AdjustmentSettings.GetName(kind) + "..." };
                    var captured = kind;
                    mi.Click += (_, _) => NewAdjustmentLayer(w, captured);
                    menu.Items.Add(mi);
                }
            }
            return menu;
        }

        #endregion

        #region Masks

        public static void AddMask(Tools.IEditorHost host, Panels.MaskMode mode)
        {
            var w = W(host);
            var doc = w.Document;
            var layer = doc.ActiveLayer;
            if (layer == null) return;
            if (layer.IsBackground) { w.ShowMessage(Localization.Strings.EditorCommands_BackgroundCannotHaveMask); return; }
            // If the layer already has a mask, Edit and HideAll only switch to mask editing and
            // keep the existing mask.
            if (layer.Mask != null && (mode == Panels.MaskMode.Edit || mode == Panels.MaskMode.HideAll))
            {
                doc.EditingMask = true;
                w.RefreshPanels();
                return;
            }
            PixelSurface mask;
            switch (mode)
            {
                case Panels.MaskMode.HideAll:
                    mask = PixelSurface.CreateMask(doc.Width, doc.Height, 0);
                    break;
                // Selection-based modes without a selection, and FromTransparency on a non-raster
                // layer, fall through to the default fully revealing mask.
                case Panels.MaskMode.RevealSelection when doc.Selection != null:
                    mask = doc.Selection.Clone();
                    break;
                case Panels.MaskMode.HideSelection when doc.Selection != null:
                    mask = doc.Selection.Clone();
                    MaskOps.Invert(mask);
                    break;
                case Panels.MaskMode.FromTransparency when layer is RasterLayer raster:
                    // The rendered bitmap is only needed to build the mask and is disposed right
                    // after.
                    using (var rendered = Compositor.RenderLayer(doc, raster))
                        mask = ImageOps.ToMask(rendered, true);
                    break;
                default:
                    mask = PixelSurface.CreateMask(doc.Width, doc.Height, 255);
                    break;
            }
            layer.Mask = mask;
            layer.MaskEnabled = true;
            doc.EditingMask = true;
            // The selection has been turned into the mask, so it is dropped only for the two modes
            // that used it.
            if (mode == Panels.MaskMode.RevealSelection || mode == Panels.MaskMode.HideSelection)
                doc.SetSelectionLive(null);
            w.Commit(Localization.Strings.EditorCommands_AddLayerMask);
        }

        private static void DeleteMask(PhotoEditorWindow w)
        {
            // Assumes an active layer exists. DeleteLayers reaches this only after confirming the
            // active layer has a mask.
            w.Document.ActiveLayer.Mask = null;
            w.Document.EditingMask = false;
            w.Commit(Localization.Strings.EditorCommands_DeleteLayerMask);
        }

        private static unsafe void ApplyMask(PhotoEditorWindow w)
        {
            var doc = w.Document;
            var layer = doc.ActiveLayer;
            if (layer is not RasterLayer raster || layer.Mask == null) return;
            // The layer is first grown to cover the document, so every document pixel has a layer
            // pixel to scale.
            raster.EnsureCovers(doc.Bounds);
            var surface = raster.GetWritableSurface();
            uint* px = (uint*)surface.Bitmap.GetPixels();
            // Pixels are 4-byte values, so dividing RowBytes by 4 gives the row stride in uint
            // units, which can exceed Width when rows are padded.
            int stride = surface.RowBytes / 4;
            for (int y = 0; y < surface.Height; y++)
            for (int x = 0; x < surface.Width; x++)
            {
                int dx = x + raster.Offset.X, dy = y + raster.Offset.Y;
                // A layer pixel is mapped to document space by adding the offset. With offset
                // (-10, 5), local (3, 0) becomes (-7, 5), which lies outside the document and is
                // treated as mask 255, leaving it unchanged.
                int m = dx < 0 || dy < 0 || dx >= doc.Width || dy >= doc.Height ? 255 : MaskOps.Get(raster.Mask!, dx, dy);
                // Fully revealed pixels (255) are skipped, and all others are scaled by the mask
                // value through ScalePixel.
                if (m < 255) px[y * stride + x] = ImageOps.ScalePixel(px[y * stride + x], m);
            }
            // Once the mask is baked into the pixels it is removed and mask editing ends.
            raster.Mask = null;
            doc.EditingMask = false;
            w.Commit(Localization.Strings.EditorCommands_ApplyLayerMask);
        }

        #endregion

        #region Smart objects & rasterize

        private static void ConvertToSmartObject(PhotoEditorWindow w)
        {
            var doc = w.Document;
            var layer = doc.ActiveLayer;
            if (layer is SmartObjectLayer) return;
            using var rendered = Compositor.RenderLayer(doc, layer);
            // The render is cropped to its opaque bounds, and Transform translates the crop back
            // to its original position. An empty render cannot be converted and only shows a
            // message.
            var bounds = ImageOps.GetOpaqueBounds(rendered);
            if (bounds.IsEmpty) { w.ShowMessage(Localization.Strings.EditorCommands_CannotConvertEmptyToSmartObject); return; }
            var smart = new SmartObjectLayer(layer.Name, new PixelSurface(ImageOps.Crop(rendered, bounds)))
            {
                Transform = SKMatrix.CreateTranslation(bounds.Left, bounds.Top),
                Opacity = layer.Opacity,
                BlendMode = layer.BlendMode == LayerBlendMode.PassThrough ? LayerBlendMode.Normal : layer.BlendMode,
                Mask = layer.Mask, Visible = layer.Visible, IsClipped = layer.IsClipped
            };
            ReplaceLayer(doc, layer, smart);
            w.Commit(Localization.Strings.EditorCommands_ConvertToSmartObject);
        }

        private static void ReplaceLayer(PhotoDocument doc, Layer old, Layer replacement)
        {
            var parent = old.Parent ?? doc.Root;
            // The index is read before removal so the replacement takes exactly the old slot. It
            // then becomes the active layer and the only selected layer.
            int index = parent.Children.IndexOf(old);
            parent.Remove(old);
            parent.Add(replacement, index);
            doc.ActiveLayer = replacement;
            doc.SelectedLayerIds.Clear();
            doc.SelectedLayerIds.Add(replacement.Id);
        }

        private static void Rasterize(PhotoEditorWindow w, bool styleOnly)
        {
            var doc = w.Document;
            var layer = doc.ActiveLayer;
            // Groups and adjustment layers are left alone.
            if (layer is GroupLayer or AdjustmentLayer) return;
            var style = layer.Style;
            float fill = layer.FillOpacity;
            // For a full rasterize, the render drops the style and uses fill 1, so only the
            // content is baked and the style and fill move to the new layer. For style-only, the
            // render keeps both, so the new layer gets no style and fill 1 to avoid applying them
            // twice.
            if (!styleOnly) layer.Style = null;
            layer.FillOpacity = styleOnly ? fill : 1f;
            using var rendered = Compositor.RenderLayer(doc, layer);
            // The original layer's style and fill are restored before its properties are copied
            // into the replacement.
            layer.Style = style;
            layer.FillOpacity = fill;
            var raster = new RasterLayer(layer.Name, PixelSurface.FromBitmap(rendered))
            {
                Opacity = layer.Opacity,
                FillOpacity = styleOnly ? 1f : fill,
                BlendMode = layer.BlendMode,
                Mask = layer.Mask, MaskEnabled = layer.MaskEnabled, IsClipped = layer.IsClipped, Visible = layer.Visible,
                Style = styleOnly ? null : style
            };
            ReplaceLayer(doc, layer, raster);
            w.Commit(styleOnly ? Localization.Strings.EditorCommands_RasterizeLayerStyle : Localization.Strings.EditorCommands_RasterizeLayer);
        }

        #endregion

        #region Arrange & move

        /// <summary>Moves the active layer up (+1) or down (-1) within its group.</summary>
        private static void Arrange(PhotoEditorWindow w, int delta)
        {
            var doc = w.Document;
            var layer = doc.ActiveLayer;
            var parent = layer.Parent ?? doc.Root;
            int index = parent.Children.IndexOf(layer);
            // In the root with a background at index 0, other layers may not go below index 1. The
            // background layer itself never moves.
            int floor = parent == doc.Root && parent.Children.FirstOrDefault()?.IsBackground == true && !layer.IsBackground ? 1 : 0;
            if (layer.IsBackground) return;
            // int.MaxValue and int.MinValue mean move to top and bottom. Other deltas are clamped:
            // with 4 children, a background at 0, and the layer at 2, delta -5 gives target 1.
            int target = delta == int.MaxValue ? parent.Children.Count - 1 :
                         delta == int.MinValue ? floor :
                         Math.Clamp(index + delta, floor, parent.Children.Count - 1);
            if (target == index) return;
            parent.Children.RemoveAt(index);
            parent.Children.Insert(target, layer);
            w.Commit(Localization.Strings.EditorCommands_ArrangeLayer);
        }

        /// <summary>Moves a layer before/after/inside a target layer (drag and drop).</summary>
        public static void MoveLayer(PhotoEditorWindow w, Layer layer, Layer? target, int position)
        {
            var doc = w.Document;
            // Moving a layer onto itself, into its own descendant, or moving the background is
            // ignored.
            if (ReferenceEquals(layer, target) || PhotoDocument.IsDescendant(target, layer) || layer.IsBackground) return;
            // Position 2 on a group moves the layer inside it and expands the group. Position 0
            // places the layer after the target's index, and position 1 at the target's index.
            if (position == 2 && target is GroupLayer intoTarget)
            {
                intoTarget.Add(layer);
                intoTarget.Expanded = true;
            }
            else
            {
                // target is assumed non-null on this path. Placing a layer at position 1 of the
                // background is refused.
                if (target!.IsBackground && position == 1) return;
                var parent = target.Parent ?? doc.Root;
                // The layer is removed before the target's index is read, because removal can
                // shift indices in a shared parent. With [A, B, C], moving A to position 0 of C
                // gives [B, C], C at 1, and A inserted at 2.
                layer.Parent?.Remove(layer);
                int index = parent.Children.IndexOf(target);
                parent.Add(layer, position == 0 ? index + 1 : index);
            }
            doc.ActiveLayer = layer;
            w.Commit(Localization.Strings.EditorCommands_MoveLayer);
        }
        #endregion
    }
}
