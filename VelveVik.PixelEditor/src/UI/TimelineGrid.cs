/*
 * Draws and drives a frame-by-layer animation timeline inside a single Avalonia control. Render
 * paints four regions in a fixed order: the scrolling cel grid, the tag and frame-number strip,
 * the layer-name column, and finally the corner, separators and frame-drop marker. Every region is
 * placed from the shared Timeline scroll offsets and the editor's cell size. Pointer handlers turn
 * positions into (row, frame) through Hit. They then act at once, post a context menu, or start
 * one of three drags whose state lives in the _drag fields until release or capture loss. Dropped
 * frames and cels change the sprite and are committed to the editor's history.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using VelveVik.PhotoEditor.UI.Theme;
using VelveVik.PixelEditor;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI.Commands;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VelveVik.PixelEditor.UI
{
    /// <summary>
    /// The whole timeline drawn by hand in one control: layer rows, frame numbers, tags and cels, so paint
    /// stays cheap no matter how many cels there are, and the drag cursors come from the same Timeline
    /// that holds the scroll position.
    /// </summary>
    public sealed class TimelineGrid : Control
    {
        /// <summary>
        /// X where frame column 0 begins before horizontal scrolling; Hit and OnPointerPressed
        /// treat anything left of it as the layer column.
        /// </summary>
        public const double HeaderWidth = 176;
        private const double TagHeight = 16;
        private const double NumberHeight = 20;
        /// <summary>
        /// 16 + 20 = 36: the tag strip sits above the number strip, and layer row 0 begins at this
        /// Y before vertical scrolling.
        /// </summary>
        public const double TopHeight = TagHeight + NumberHeight;
        /// <summary>
        /// A frame or cel drag only counts as moved once the pointer has gone at least 4 px on
        /// either axis from the press point. A shorter motion ends as a plain click on the pressed
        /// frame.
        /// </summary>
        private const double DragThreshold = 4;

        private readonly PixelEditorWindow _editor;
        private readonly Timeline _timeline;
        /// <summary>
        /// Sprite and history state that _thumbs was filled under; PruneThumbnails clears the cache
        /// as soon as either differs.
        /// </summary>
        private Sprite _thumbSprite;
        private object _thumbState;
        /// <summary>
        /// Keyed by reference rather than content, so equal-looking buffers get separate entries,
        /// while a buffer shared by linked cels is rendered once.
        /// </summary>
        private readonly Dictionary<PixelBuffer, WriteableBitmap> _thumbs = new(ReferenceEqualityComparer.Instance);

        private DragMode _drag = DragMode.None;
        private Point _pressPoint;
        private bool _dragMoved;
        /// <summary>
        /// Frame under the press, used by OnPointerReleased when a drag ends without crossing the
        /// threshold.
        /// </summary>
        private int _pressFrame;
        /// <summary>
        /// Distance of the grabbed frame from RangeFrom, so a dragged cel range keeps the same cell
        /// under the pointer.
        /// </summary>
        private int _grabOffset;
        /// <summary>
        /// For frame drags, an insertion index from 0 to Frames.Count. For cel drags, the first
        /// target frame.
        /// </summary>
        private int _dropFrame;
        /// <summary>
        /// Target row for cel drags; -1 until the first move past the threshold, which keeps the
        /// drop preview hidden.
        /// </summary>
        private int _dropRow;

        public TimelineGrid(PixelEditorWindow editor, Timeline timeline)
        {
            _editor = editor;
            _timeline = timeline;
            // Clipping keeps cells that are scrolled partly out of view from painting outside the
            // control.
            ClipToBounds = true;
            Focusable = false;
        }

        /// <summary>
        /// Read from settings on every access; each method copies it into a local once, so one pass
        /// uses a single size.
        /// </summary>
        private int Cell => _editor.Settings.TimelineCellSize;

        /// <summary>
        /// Builds text with the current culture and left-to-right flow, picking the semibold
        /// typeface when bold is set.
        /// </summary>
        private static FormattedText Text(string text, IBrush brush, double size = 11, bool bold = false)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                bold ? BoldFont : Font, size, brush);
        }

        public override void Render(DrawingContext context)
        {
            // The background is filled before the null-sprite check, so a timeline with no sprite
            // still shows a plain panel.
            Rect bounds = new(Bounds.Size);
            context.FillRectangle(Ui.Deep, bounds);
            Sprite sprite = _editor.Sprite;
            if (sprite == null) return;

            int cell = Cell;
            double scrollX = _timeline.ScrollX, scrollY = _timeline.ScrollY;
            List<Layer> rows = sprite.Root.Rows().ToList();
            // Visible column range. Example: cell 20, ScrollX 50, width 376 gives first = 2 and
            // last = min(Count - 1, 250 / 20 = 12). With no frames, last becomes -1 and every
            // column loop is skipped.
            int firstColumn = Math.Max(0, (int)(scrollX / cell));
            int lastColumn = Math.Min(sprite.Frames.Count - 1, (int)((scrollX + bounds.Width - HeaderWidth) / cell));
            // During playback the view's shown frame can differ from ActiveFrame; without a view
            // it falls back to ActiveFrame.
            int shownFrame = _editor.View?.ShownFrame ?? sprite.ActiveFrame;
            IBrush accent = PhotoEditorTheme.AccentBorderBrush;
            // thumbnails only from 18px cells up; a cel smaller than that is drawn as a dot
            bool drawThumbnails = _editor.Settings.TimelineThumbnails && cell >= 18;
            if (drawThumbnails) PruneThumbnails(sprite);

            // Grid area right of the header and below the top strip; Math.Max keeps the clip size
            // from going negative when the control is smaller than the header.
            using (context.PushClip(new Rect(HeaderWidth, TopHeight, Math.Max(0, bounds.Width - HeaderWidth), Math.Max(0, bounds.Height - TopHeight))))
            {
                for (int row = 0; row < rows.Count; row++)
                {
                    double top = TopHeight + row * cell - scrollY;
                    // Rows wholly above the strip or below the bottom are skipped. Example: cell
                    // 20, ScrollY 30 puts row 0 at top 6, so it ends at 26 < 36 and is skipped;
                    // row 1 spans 26 to 46 and is drawn partly.
                    if (top + cell < TopHeight || top > bounds.Height) continue;
                    Layer layer = rows[row];
                    bool isActive = layer == sprite.ActiveLayer;
                    for (int frame = firstColumn; frame <= lastColumn; frame++)
                    {
                        double left = HeaderWidth + frame * cell - scrollX;
                        // The cell is one pixel smaller than its pitch, so the Deep background
                        // shows through as grid lines.
                        Rect cellRect = new Rect(left, top, cell - 1, cell - 1);
                        bool inSelection = frame >= sprite.RangeFrom && frame <= sprite.RangeTo;

                        // The range highlight appears only on the active layer's row; every other
                        // cell alternates shade by frame parity.
                        context.FillRectangle((isActive && inSelection) ? RangeBrush : ((frame % 2 == 0) ? CellEven : CellOdd), cellRect);
                        Point center = cellRect.Center;

                        if (layer is PixelLayer pixelLayer)
                        {
                            // Indexed by frame, so this relies on each pixel layer holding a Cels
                            // entry for every frame; a null entry means no cel there.
                            Cel cel = pixelLayer.Cels[frame];
                            if (cel == null)
                            {
                                context.DrawEllipse(null, new Pen(EmptyBrush), center, 2.5, 2.5);
                            }
                            else
                            {
                                // Neighbours count as linked when they share the same Image
                                // reference. Each side draws a half bar, so a run of linked cels
                                // joins into one line, and left - 1 bridges the one-pixel gap.
                                bool linkedBefore = frame > 0 && pixelLayer.Cels[frame - 1]?.Image == cel.Image;
                                bool linkedAfter = frame < pixelLayer.Cels.Count - 1 && pixelLayer.Cels[frame + 1]?.Image == cel.Image;
                                if (drawThumbnails)
                                {
                                    Rect inner = cellRect.Deflate(3);
                                    context.FillRectangle(ThumbBackground, inner);
                                    WriteableBitmap thumb = Thumbnail(sprite, cel.Buffer, (int)inner.Width, (int)inner.Height);
                                    // The thumbnail keeps the canvas aspect ratio and can be
                                    // shorter than the inner box on one axis, so it is centred in
                                    // that box.
                                    Rect imageRect = new Rect(inner.X + (inner.Width - thumb.PixelSize.Width) / 2,
                                        inner.Y + (inner.Height - thumb.PixelSize.Height) / 2,
                                        thumb.PixelSize.Width, thumb.PixelSize.Height);
                                    // Layers that are not effectively visible are drawn at 40%
                                    // opacity. Nearest-neighbour interpolation keeps the
                                    // thumbnail's pixels hard-edged.
                                    using (context.PushOpacity(layer.IsEffectivelyVisible ? 1 : 0.4))
                                    using (context.PushRenderOptions(new RenderOptions { BitmapInterpolationMode = BitmapInterpolationMode.None }))
                                        context.DrawImage(thumb, imageRect);
                                    if (linkedBefore) context.FillRectangle(CelBrush, new Rect(left - 1, cellRect.Bottom - 2, cell / 2.0 + 1, 2));
                                    if (linkedAfter) context.FillRectangle(CelBrush, new Rect(center.X, cellRect.Bottom - 2, cell / 2.0, 2));
                                }
                                else
                                {
                                    // minimap: linked cels become a bar through the row
                                    IBrush fill = layer.IsEffectivelyVisible ? CelBrush : EmptyBrush;
                                    if (linkedBefore) context.FillRectangle(fill, new Rect(left - 1, center.Y - 1, cell / 2.0 + 1, 2));
                                    if (linkedAfter) context.FillRectangle(fill, new Rect(center.X, center.Y - 1, cell / 2.0, 2));
                                    context.DrawEllipse(fill, null, center, 4.5, 4.5);
                                }
                            }
                        }
                        else
                        {
                            // groups have no cels, but frames still separate
                            context.FillRectangle(EmptyBrush, new Rect(left + 3, center.Y - 0.5, cell - 7, 1));
                        }

                        // The active cel gets a 2 px accent outline, inset by 1 so the stroke
                        // stays inside the cell.
                        if (isActive && frame == sprite.ActiveFrame)
                        {
                            context.DrawRectangle(null, new Pen(accent, 2), cellRect.Deflate(1));
                        }
                    }
                }
                // Cel-drop preview spanning as many frames as the current range. The outline turns
                // red over a row that is not a pixel layer, the same rows DropCels refuses.
                if (_drag == DragMode.Cels && _dragMoved && _dropRow >= 0)
                {
                    int width = sprite.RangeTo - sprite.RangeFrom + 1;
                    double top = TopHeight + _dropRow * cell - scrollY;
                    double left = HeaderWidth + _dropFrame * cell - scrollX;
                    bool allowed = _dropRow < rows.Count && rows[_dropRow] is PixelLayer;
                    context.DrawRectangle(new SolidColorBrush(PhotoEditorTheme.AccentBrush.Color, 0.25), new Pen(allowed ? accent : Brushes.IndianRed, 2),
                        new Rect(left + 1, top + 1, width * cell - 3, cell - 3));
                }
                // Translucent column over the frame being shown during playback, running from the
                // top of the grid down.
                if (_editor.IsPlaying)
                {
                    double left = HeaderWidth + shownFrame * cell - scrollX;
                    context.FillRectangle(new SolidColorBrush(PhotoEditorTheme.AccentBrush.Color, 0.25), new Rect(left, TopHeight, cell - 1, bounds.Height));
                }
            }

            // header and the layer names stay put when the grid scrolls
            using (context.PushClip(new Rect(HeaderWidth, 0, Math.Max(0, bounds.Width - HeaderWidth), TopHeight)))
            {
                // Frame indices are 0-based, but the labels drawn below show index + 1.
                context.FillRectangle(HeaderBrush, new Rect(HeaderWidth, 0, bounds.Width, TopHeight));
                for (int frame = firstColumn; frame <= lastColumn; frame++)
                {
                    double left = HeaderWidth + frame * cell - scrollX;
                    bool isCurrent = frame == sprite.ActiveFrame;
                    bool inSelection = frame >= sprite.RangeFrom && frame <= sprite.RangeTo;
                    if (inSelection)
                    {
                        // Inside the selected range, the current frame gets the accent fill and
                        // the others the range fill.
                        context.FillRectangle(isCurrent ? accent : RangeBrush, new Rect(left, TagHeight, cell - 1, NumberHeight - 1));
                    }
                    // During playback the shown frame's number cell gets a half-opaque accent wash
                    // on top.
                    if (_editor.IsPlaying && frame == shownFrame)
                    {
                        context.FillRectangle(new SolidColorBrush(PhotoEditorTheme.AccentBrush.Color, 0.5), new Rect(left, TagHeight, cell - 1, NumberHeight - 1));
                    }
                    FormattedText number = Text((frame + 1).ToString(CultureInfo.CurrentCulture), isCurrent ? Brushes.White : Ui.DimBrush, 11, isCurrent);
                    // Centred in the cell's drawn width of cell - 1, both across and within the
                    // number strip.
                    context.DrawText(number, new Point(left + (cell - 1 - number.Width) / 2, TagHeight + (NumberHeight - number.Height) / 2));
                }
                foreach (Tag tag in sprite.Tags)
                {
                    double left = HeaderWidth + tag.From * cell - scrollX;
                    // Tags cover From..To inclusive, so the right edge is the start of column To +
                    // 1 less one pixel. Example: From 2, To 4, cell 20, no scroll gives left 216,
                    // right 275. Math.Max keeps very narrow tags at least 4 px wide.
                    double right = HeaderWidth + (tag.To + 1) * cell - scrollX - 1;
                    Color color = Argb.ToAvalonia(tag.Color);
                    Rect tagRect = new Rect(left, 2, Math.Max(4, right - left), 13);
                    context.DrawRectangle(new SolidColorBrush(color), null, new RoundedRect(tagRect, 2));
                    // A luma above 150 picks black text on a light tag, and white otherwise.
                    FormattedText label = Text(tag.Name, Argb.Luma(tag.Color) > 150 ? Brushes.Black : Brushes.White, 10);
                    using (context.PushClip(tagRect))
                        context.DrawText(label, new Point(Math.Max(tagRect.X, HeaderWidth) + 4, tagRect.Y + (tagRect.Height - label.Height) / 2));
                }
            }

            // Layer column, using the same ScrollY as the grid so each name lines up with its row.
            using (context.PushClip(new Rect(0, TopHeight, HeaderWidth, Math.Max(0, bounds.Height - TopHeight))))
            {
                for (int row = 0; row < rows.Count; row++)
                {
                    double top = TopHeight + row * cell - scrollY;
                    if (top + cell < TopHeight || top > bounds.Height) continue;
                    Layer layer = rows[row];
                    bool isActive = layer == sprite.ActiveLayer;
                    context.FillRectangle(isActive ? Ui.RowSelected : HeaderBrush, new Rect(0, top, HeaderWidth - 1, cell - 1));

                    double centerY = top + (cell - 1) / 2;
                    // The eye is filled from the layer's own Visible flag, while the name below
                    // dims by IsEffectivelyVisible.
                    if (layer.Visible)
                    {
                        context.DrawEllipse(Ui.TextBrush, null, new Point(11, centerY), 3.5, 3.5);
                    }
                    else
                    {
                        context.DrawEllipse(null, new Pen(EmptyBrush), new Point(11, centerY), 3.5, 3.5);
                    }
                    // The eye sits near x 11 and the lock between x 24 and 32; OnPointerPressed
                    // hit-tests them as x < 21 and x < 38.
                    if (layer.Locked)
                    {
                        context.FillRectangle(Ui.TextBrush, new Rect(24, centerY - 1, 8, 6));
                        context.DrawEllipse(null, new Pen(Ui.TextBrush, 1.4), new Point(28, centerY - 1.5), 2.3, 3);
                    }
                    else
                    {
                        context.DrawRectangle(null, new Pen(EmptyBrush), new Rect(24.5, centerY - 0.5, 7, 5));
                    }
                    // Indented 10 px per depth level; group names get a triangle showing whether
                    // they are collapsed.
                    double nameX = 42 + layer.Depth * 10;
                    string caption = layer is GroupLayer group ? (group.Collapsed ? "▸ " : "▾ ") + layer.Name : layer.Name;
                    FormattedText name = Text(caption, isActive ? Brushes.White : (layer.IsEffectivelyVisible ? Ui.TextBrush : Ui.DimBrush), 12);
                    // Names are clipped 6 px short of the column edge so long names do not run
                    // into the separator.
                    using (context.PushClip(new Rect(nameX, top, HeaderWidth - nameX - 6, cell)))
                        context.DrawText(name, new Point(nameX, centerY - name.Height / 2));
                }
            }

            // corner over both panels with its label, then the separators
            context.FillRectangle(HeaderBrush, new Rect(0, 0, HeaderWidth - 1, TopHeight));
            // The corner is outside the three earlier clips, so only its fill and this label are
            // drawn there.
            FormattedText layersLabel = Text(Strings.Timeline_Layers, Ui.DimBrush, 11);
            context.DrawText(layersLabel, new Point(10, TagHeight + (NumberHeight - layersLabel.Height) / 2));
            context.FillRectangle(RowLine, new Rect(HeaderWidth - 1, 0, 1, bounds.Height));
            context.FillRectangle(RowLine, new Rect(0, TopHeight - 1, bounds.Width, 1));

            // Drawn last and unclipped, so the marker spans the number strip and the grid. It is
            // hidden once column _dropFrame scrolls left of the header, with 2 px of slack.
            if (_drag == DragMode.Frames && _dragMoved)
            {
                double insert = HeaderWidth + _dropFrame * cell - scrollX - 1;
                if (insert >= HeaderWidth - 2) context.FillRectangle(accent, new Rect(insert - 1, TagHeight, 3, bounds.Height - TagHeight));
            }
        }

        /// <summary>
        /// Thumbnails are cached per buffer: the cache is thrown away whenever the sprite or its history moves
        /// on, since stale thumbnails are the worse bug, and capped so it cannot grow without bound.
        /// </summary>
        private void PruneThumbnails(Sprite sprite)
        {
            // The cache is kept only when the sprite and history state are unchanged and it holds
            // fewer than 2000 entries; otherwise it is emptied and retagged. Render calls this
            // once per paint, before any thumbnail is fetched.
            object state = sprite.History.CurrentState;
            if (sprite == _thumbSprite && state == _thumbState && _thumbs.Count < 2000) return;
            _thumbs.Clear();
            _thumbSprite = sprite;
            _thumbState = state;
        }

        private WriteableBitmap Thumbnail(Sprite sprite, PixelBuffer buffer, int width, int height)
        {
            // A cached bitmap is returned whatever width and height are asked for.
            if (_thumbs.TryGetValue(buffer, out WriteableBitmap cached)) return cached;
            // scaled off the whole canvas, not the buffer, so a drawing smaller than the canvas must not fill its cell
            double zoom = Math.Min(width / (double)sprite.Width, height / (double)sprite.Height);
            // Held between 1 px and the box size, so rounding can never overflow the cell.
            int thumbWidth = Math.Clamp((int)Math.Round(sprite.Width * zoom), 1, Math.Max(1, width));
            int thumbHeight = Math.Clamp((int)Math.Round(sprite.Height * zoom), 1, Math.Max(1, height));
            WriteableBitmap bitmap = Ui.ToBitmap(Shrink(buffer, thumbWidth, thumbHeight));
            _thumbs[buffer] = bitmap;
            return bitmap;
        }

        /// <summary>
        /// Keeps the most opaque source pixel of each block instead of the middle one, so thin strokes do not
        /// vanish from the thumbnail. Enlarging, and blocks bigger than 8x8, fall back to nearest sampling.
        /// </summary>
        private static PixelBuffer Shrink(PixelBuffer source, int width, int height)
        {
            // Falls back unless both axes strictly shrink and the source area is at most 64 times
            // the target area, which means blocks average 8x8 or less. Example: 64x64 to 16x16 is
            // 4096 ≤ 16384, so the max-alpha path is used; 256x256 to 16x16 is 65536 > 16384, so
            // nearest sampling is used.
            if (width >= source.Width || height >= source.Height
                || (long)source.Width * source.Height > (long)width * height * 64)
            {
                return source.ScaleNearest(width, height);
            }
            PixelBuffer result = new PixelBuffer(width, height);
            for (int y = 0; y < height; y++)
            {
                // Block bounds come from integer division, and Math.Max guarantees at least one
                // source row. Example: source height 10 into 4 gives rows 0–2, 2–5, 5–7 and 7–10.
                int top = y * source.Height / height;
                int bottom = Math.Max(top + 1, (y + 1) * source.Height / height);
                for (int x = 0; x < width; x++)
                {
                    int left = x * source.Width / width;
                    int right = Math.Max(left + 1, (x + 1) * source.Width / width);
                    // Starts at 0, fully transparent. Only a strictly larger top byte replaces it,
                    // so ties keep the first pixel in scan order and a fully transparent block
                    // stays 0.
                    uint best = 0;
                    for (int by = top; by < bottom; by++)
                        for (int bx = left; bx < right; bx++)
                        {
                            uint candidate = source.Pixels[by * source.Width + bx];
                            if (candidate >> 24 > best >> 24) best = candidate;
                        }
                    result.Pixels[y * width + x] = best;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns -1 for points in the top strip or the header column, with no upper bound;
        /// callers check the result against the row and frame counts.
        /// </summary>
        private (int row, int frame) Hit(Point p)
        {
            int cell = Cell;
            int row = p.Y < TopHeight ? -1 : (int)((p.Y - TopHeight + _timeline.ScrollY) / cell);
            int frame = p.X < HeaderWidth ? -1 : (int)((p.X - HeaderWidth + _timeline.ScrollX) / cell);
            return (row, frame);
        }

        // ---- input ----
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            Sprite sprite = _editor.Sprite;
            // Presses are ignored while there is no sprite or the editor reports busy.
            if (sprite == null || _editor.IsBusy) return;
            Point point = e.GetPosition(this);
            PointerPointProperties properties = e.GetCurrentPoint(this).Properties;
            var hit = Hit(point);
            List<Layer> rows = sprite.Root.Rows().ToList();
            // Null for presses in the top strip or below the last row.
            Layer layer = hit.row >= 0 && hit.row < rows.Count ? rows[hit.row] : null;
            bool onFrame = hit.frame >= 0 && hit.frame < sprite.Frames.Count;
            bool right = properties.IsRightButtonPressed;
            bool shift = e.KeyModifiers.HasFlag(KeyModifiers.Shift);

            if (point.X < HeaderWidth)
            {
                // layer column; eye and lock first, then the row itself
                if (layer == null) return;
                // Left clicks on the eye or lock zones toggle and stop there. Right clicks fall
                // through to selecting the row and opening its menu.
                if (point.X < 21 && !right) { EditorCommands.ToggleLayerVisible(_editor, layer); return; }
                if (point.X < 38 && !right) { EditorCommands.ToggleLayerLocked(_editor, layer); return; }
                _editor.SetActiveLayer(layer);
                // A double click on a group toggles collapse and refreshes the panels; a double
                // click on any other row opens layer properties.
                if (layer is GroupLayer group && e.ClickCount == 2)
                {
                    group.Collapsed = !group.Collapsed;
                    _editor.RefreshPanels();
                    return;
                }
                if (e.ClickCount == 2)
                {
                    // deferred until the click has been handled
                    Dispatcher.UIThread.Post(() => _editor.Execute("layer.properties"));
                }
                else if (right)
                {
                    // Empty ids become separators in OpenMenu.
                    Dispatcher.UIThread.Post(() => OpenMenu(new[] { "layer.properties", "", "layer.new", "layer.newGroup", "layer.duplicate", "layer.delete", "", "layer.mergeDown", "layer.flatten" }));
                }
                return;
            }
            // Outside the header, presses beyond the last frame do nothing.
            if (!onFrame) return;

            if (point.Y < TagHeight)
            {
                // When tags nest, the shortest one containing the frame wins.
                Tag tag = sprite.Tags.Where(t => hit.frame >= t.From && hit.frame <= t.To).OrderBy(t => t.To - t.From).FirstOrDefault();
                if (tag == null) return;
                _editor.CommitFloating();
                // The first SetRange clamps the active frame into the tag. The range is set again
                // after GoToFrame, which is called with extend false, so the tag span stays
                // selected.
                sprite.SetRange(tag.From, tag.To, Math.Clamp(sprite.ActiveFrame, tag.From, tag.To));
                _editor.GoToFrame(sprite.ActiveFrame, false);
                sprite.SetRange(tag.From, tag.To, sprite.ActiveFrame);
                _editor.RefreshTimeline();
                if (e.ClickCount == 2) Dispatcher.UIThread.Post(() => _editor.Execute("frame.tagProperties"));
                else if (right) Dispatcher.UIThread.Post(() => OpenMenu(new[] { "frame.tagProperties", "frame.removeTag", "", "frame.reverse", "file.export" }));
                return;
            }

            // A drag only starts from inside the selected range. A number-strip press drags
            // frames; a grid press drags cels, but only on the active pixel layer and over a cel
            // that exists.
            bool insideSelection = hit.frame >= sprite.RangeFrom && hit.frame <= sprite.RangeTo;
            bool inNumbers = point.Y < TopHeight;
            // dragging a cel range only makes sense inside its own layer; anywhere else starts a normal pick
            bool celDrag = !right && !shift && insideSelection
                && (inNumbers || (layer is PixelLayer pl && layer == sprite.ActiveLayer && pl.Cels[hit.frame] != null));
            // The active layer is left alone for cel drags, because DropCels takes the source from
            // ActiveLayer.
            if (layer != null && !celDrag) _editor.SetActiveLayer(layer);

            if (celDrag)
            {
                _drag = inNumbers ? DragMode.Frames : DragMode.Cels;
                _pressPoint = point;
                _pressFrame = hit.frame;
                _grabOffset = hit.frame - sprite.RangeFrom;
                _dragMoved = false;
                _dropRow = -1;
                // Capture keeps move and release events arriving even after the pointer leaves the
                // control.
                e.Pointer.Capture(this);
                return;
            }
            // A right click inside the selection keeps the range, so the menu applies to all of
            // it; Shift extends the selection instead of replacing it.
            if (!right || !insideSelection) _editor.GoToFrame(hit.frame, shift);
            if (right)
            {
                // The number strip offers frame-level commands, and the grid adds cel commands.
                string[] items = point.Y < TopHeight
                    ? new[] { "frame.new", "frame.newEmpty", "frame.delete", "", "frame.copy", "frame.paste", "", "frame.properties", "frame.reverse", "frame.moveLeft", "frame.moveRight", "", "frame.newTag" }
                    : new[] { "frame.new", "frame.newEmpty", "frame.delete", "", "cel.clear", "cel.link", "cel.unlink", "cel.properties", "", "frame.properties", "frame.newTag" };
                Dispatcher.UIThread.Post(() => OpenMenu(items));
                return;
            }
            else if (e.ClickCount == 2 && point.Y < TopHeight)
            {
                Dispatcher.UIThread.Post(() => _editor.Execute("frame.properties"));
                return;
            }
            // A plain left press starts a range drag, which OnPointerMoved extends by calling
            // GoToFrame with extend set.
            _drag = DragMode.Range;
            e.Pointer.Capture(this);
        }

        private void OpenMenu(string[] ids)
        {
            // A fresh menu is built on each open and placed at the pointer.
            ContextMenu menu = new ContextMenu { Placement = PlacementMode.Pointer };
            var items = menu.Items;
            foreach (string id in ids)
            {
                if (id.Length == 0) { items.Add(new Separator()); continue; }
                // Unknown ids are skipped without error; a command with no CanExecute is always
                // enabled.
                EditorCommand command = CommandRegistry.Get(id);
                if (command == null) continue;
                var entry = new MenuItem
                {
                    Header = command.Text,
                    IsEnabled = command.CanExecute?.Invoke(_editor) ?? true
                };
                string gesture = CommandRegistry.GetGesture(id, _editor.Settings);
                // The shortcut shown comes from the user's settings through CommandRegistry.
                if (gesture != null) entry.InputGesture = CommandRegistry.ParseGesture(gesture);
                entry.Click += (_, _) => _editor.Execute(id);
                items.Add(entry);
            }
            menu.Open(this);
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            Sprite sprite = _editor.Sprite;
            if (_drag == DragMode.None || sprite == null) return;
            Point point = e.GetPosition(this);

            if (_drag == DragMode.Range)
            {
                int frame = Hit(point).frame;
                frame = Math.Clamp(frame, 0, sprite.Frames.Count - 1);
                if (frame != sprite.ActiveFrame) _editor.GoToFrame(frame, true);
                return;
            }
            // The threshold is checked only until the first real move; after that every move
            // updates the drop target.
            if (!_dragMoved && Math.Abs(point.X - _pressPoint.X) < DragThreshold && Math.Abs(point.Y - _pressPoint.Y) < DragThreshold) return;
            _dragMoved = true;
            Cursor = new Cursor(StandardCursorType.DragMove);
            int cell = Cell;
            if (_drag == DragMode.Frames)
            {
                // Rounds to the nearest column boundary. Example: cell 20, grid x 47 gives 2.35,
                // so 2; grid x 52 gives 2.6, so 3. The upper bound of Frames.Count allows dropping
                // after the last frame.
                _dropFrame = Math.Clamp((int)Math.Round((point.X - HeaderWidth + _timeline.ScrollX) / cell), 0, sprite.Frames.Count);
            }
            else
            {
                var hit = Hit(point);
                int width = sprite.RangeTo - sprite.RangeFrom + 1;
                // The start is shifted back by the grab offset and clamped so the whole range
                // fits. Example: 10 frames, width 3: pointer on frame 1 with offset 2 gives -1, so
                // 0; pointer on frame 9 with offset 0 is clamped to 7.
                _dropFrame = Math.Clamp(hit.frame - _grabOffset, 0, Math.Max(0, sprite.Frames.Count - width));
                // A pointer over the top strip gives row -1, which is clamped to 0.
                _dropRow = Math.Clamp(hit.row, 0, Math.Max(0, sprite.Root.Rows().Count() - 1));
            }
            AutoScroll(point);
            InvalidateVisual();
        }

        private void AutoScroll(Point p)
        {
            // Scrolls half a cell per move event near the edges: within 8 px of either horizontal
            // edge of the grid, within a thin band around the top strip's lower edge, and within 6
            // px of the bottom. Scrolling only happens when the pointer moves.
            double stepX = p.X < HeaderWidth + 8 ? -Cell / 2.0 : p.X > Bounds.Width - 8 ? Cell / 2.0 : 0;
            double stepY = p.Y < TopHeight + 4 && p.Y > TopHeight - 2 ? -Cell / 2.0 : p.Y > Bounds.Height - 6 ? Cell / 2.0 : 0;
            if (stepX != 0 || stepY != 0) _timeline.ScrollBy(stepX, stepY);
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            // The drag state is copied and reset before acting, so drop code never runs while a
            // drag still looks active.
            DragMode drag = _drag;
            bool moved = _dragMoved;
            _drag = DragMode.None;
            _dragMoved = false;
            Cursor = null;
            e.Pointer.Capture(null);
            Sprite sprite = _editor.Sprite;
            // Range drags have already done their work during the moves.
            if (sprite == null || drag == DragMode.None || drag == DragMode.Range) return;
            // A press on the selection that never crossed the threshold acts as a click: it jumps
            // to the pressed frame and collapses the range.
            if (!moved)
            {
                _editor.GoToFrame(_pressFrame, false);
                InvalidateVisual();
                return;
            }
            // Ctrl held at release, not at press, decides between copy and move.
            bool copy = e.KeyModifiers.HasFlag(KeyModifiers.Control);
            if (drag == DragMode.Frames) DropFrames(sprite, copy);
            else DropCels(sprite, copy);
            InvalidateVisual();
        }

        protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
        {
            base.OnPointerCaptureLost(e);
            // Losing capture cancels a frame or cel drag without dropping anything, and clears its
            // preview.
            if (_drag == DragMode.Frames || _drag == DragMode.Cels)
            {
                _drag = DragMode.None;
                _dragMoved = false;
                Cursor = null;
                InvalidateVisual();
            }
            else
            {
                _drag = DragMode.None;
            }
        }

        private void DropFrames(Sprite sprite, bool copy)
        {
            int from = sprite.RangeFrom, to = sprite.RangeTo;
            int width = to - from + 1;
            int target = _dropFrame;
            // Any floating content is committed and playback stopped before the frame list
            // changes.
            _editor.CommitFloating();
            _editor.StopPlayback();
            if (copy)
            {
                SpriteOps.CopyFrames(sprite, from, to, target);
                _editor.GoToFrame(sprite.ActiveFrame, false);
                // After a copy, the copied block becomes the selection, with its first frame
                // active.
                sprite.SetRange(target, target + width - 1, target);
                _editor.Commit(Strings.History_CopyFrames);
                return;
            }
            // Dropping inside the range or on the boundary just after it would not move anything,
            // so it does nothing.
            if (target >= from && target <= to + 1) return;
            // The target is shifted back by the range width when it lies after the range. Example:
            // frames 2..4 dropped at 8 move to start 5, so they end just before the old frame 8.
            // The new start is then read back from RangeFrom.
            sprite.MoveFrames(from, to, target > to ? target - width : target);
            int newStart = sprite.RangeFrom;
            _editor.GoToFrame(newStart, false);
            sprite.SetRange(newStart, newStart + width - 1, newStart);
            _editor.Commit(Strings.History_MoveFrames);
        }

        private void DropCels(Sprite sprite, bool copy)
        {
            List<Layer> rows = sprite.Root.Rows().ToList();
            PixelLayer source = sprite.ActiveLayer as PixelLayer;
            // The source is always the active layer. Drops onto rows that are not pixel layers are
            // ignored silently.
            if (source == null || _dropRow < 0 || _dropRow >= rows.Count || rows[_dropRow] is not PixelLayer target) return;
            // Dropping a range back onto its own layer and start frame does nothing.
            if (target == source && _dropFrame == sprite.RangeFrom) return;
            // A locked target always blocks the drop, but a locked source blocks only a move,
            // since a copy leaves the source untouched.
            if (target.IsEffectivelyLocked || (!copy && source.IsEffectivelyLocked)) { _editor.SetStatus(Strings.Status_LayerLocked); return; }
            int from = sprite.RangeFrom, to = sprite.RangeTo;
            int width = to - from + 1;
            _editor.CommitFloating();
            _editor.StopPlayback();
            SpriteOps.MoveCels(sprite, source, from, to, target, _dropFrame, copy);
            // The new start and end are clamped to the frame count before selecting the moved cels
            // on the target layer.
            int newStart = Math.Clamp(_dropFrame, 0, sprite.Frames.Count - 1);
            _editor.SetActiveLayer(target);
            _editor.GoToFrame(newStart, false);
            sprite.SetRange(newStart, Math.Min(sprite.Frames.Count - 1, newStart + width - 1), newStart);
            _editor.Commit(copy ? Strings.History_CopyCels : Strings.History_MoveCels);
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            base.OnPointerWheelChanged(e);
            // shift turns the vertical wheel into frame scrolling
            if (e.KeyModifiers.HasFlag(KeyModifiers.Shift)) _timeline.ScrollBy(-e.Delta.Y * Cell * 2, 0);
            else _timeline.ScrollBy(-e.Delta.X * Cell * 2, -e.Delta.Y * Cell);
            e.Handled = true;
        }

        // ---- constants ----
        private static readonly Typeface Font = new Typeface("Segoe UI");
        private static readonly Typeface BoldFont = new Typeface("Segoe UI", FontStyle.Normal, FontWeight.SemiBold);
        /// <summary>
        /// Static brushes and typefaces are shared by every instance. Render only creates brushes
        /// for translucent accent fills and tag colours.
        /// </summary>
        private static readonly IBrush RowLine = new SolidColorBrush(Color.FromRgb(30, 30, 30));
        private static readonly IBrush CellEven = new SolidColorBrush(Color.FromRgb(43, 43, 43));
        private static readonly IBrush CellOdd = new SolidColorBrush(Color.FromRgb(47, 47, 47));
        private static readonly IBrush HeaderBrush = new SolidColorBrush(Color.FromRgb(50, 50, 50));
        private static readonly IBrush RangeBrush = new SolidColorBrush(Color.FromRgb(69, 69, 69));
        private static readonly IBrush CelBrush = new SolidColorBrush(Color.FromRgb(200, 200, 200));
        private static readonly IBrush EmptyBrush = new SolidColorBrush(Color.FromRgb(74, 74, 74));
        private static readonly IBrush ThumbBackground = new SolidColorBrush(Color.FromRgb(60, 60, 60));

        /// <summary>
        /// Range extends the selection while moving. Frames and Cels wait for the threshold and
        /// drop on release.
        /// </summary>
        private enum DragMode { None, Range, Frames, Cels }
    }
}
