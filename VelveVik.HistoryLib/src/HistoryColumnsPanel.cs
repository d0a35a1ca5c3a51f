/*
 * Lays out the cells of a history row side by side. Each cell is placed by the column attached to
 * it and sized from a shared HistoryColumnLayout. While attached to the visual tree, the panel
 * listens to the layout's Changed event, and any layout, child or column change recomputes which
 * children are visible. Measure and arrange skip hidden children, give other columns their layout
 * width and give the fill column whatever width is left.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;
using System;
using System.Collections.Specialized;

namespace VelveVik.HistoryLib
{
    public sealed class HistoryColumnsPanel : Panel
    {
        /// <summary>
        /// When null, only Icon cells stay visible, and measuring and arranging fall back to the
        /// base Panel behaviour.
        /// </summary>
        public static readonly StyledProperty<HistoryColumnLayout> LayoutProperty =
            AvaloniaProperty.Register<HistoryColumnsPanel, HistoryColumnLayout>(nameof(Layout));

        /// <summary>
        /// Gap between adjacent visible cells, with none before the first or after the last;
        /// defaults to 8.
        /// </summary>
        public static readonly StyledProperty<double> SpacingProperty =
            AvaloniaProperty.Register<HistoryColumnsPanel, double>(nameof(Spacing), 8);

        /// <summary>
        /// Cells with no column set count as Icon, the one column kept visible when no layout is
        /// assigned.
        /// </summary>
        public static readonly AttachedProperty<HistoryColumn> ColumnProperty =
            AvaloniaProperty.RegisterAttached<HistoryColumnsPanel, Control, HistoryColumn>("Column", HistoryColumn.Icon);

        /// <summary>
        /// Remembers which layout carries this panel's Changed handler, so the handler can be
        /// removed from that same instance when Layout changes or the panel detaches.
        /// </summary>
        private HistoryColumnLayout _subscribedLayout;

        public HistoryColumnLayout Layout
        {
            get => GetValue(LayoutProperty);
            set => SetValue(LayoutProperty, value);
        }

        public double Spacing
        {
            get => GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        public static HistoryColumn GetColumn(Control control)
        {
            return control.GetValue(ColumnProperty);
        }

        public static void SetColumn(Control control, HistoryColumn value)
        {
            control.SetValue(ColumnProperty, value);
        }

        static HistoryColumnsPanel()
        {
            AffectsMeasure<HistoryColumnsPanel>(LayoutProperty, SpacingProperty);
            // A child's column decides its width, so changing it must re-measure the parent panel.
            AffectsParentMeasure<HistoryColumnsPanel>(ColumnProperty);
            // A cell's visibility depends on its column, so it is recomputed when the column changes.
            ColumnProperty.Changed.AddClassHandler<Control, HistoryColumn>((control, e) =>
            {
                if (control.Parent is HistoryColumnsPanel panel)
                {
                    panel.UpdateChildVisibility();
                }
            });
            // Clipping is on by default because the fill width never drops below MinColumnWidth,
            // so cells can reach past a narrow panel's bounds.
            ClipToBoundsProperty.OverrideDefaultValue<HistoryColumnsPanel>(true);
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            // Layout may have been set while detached, when OnPropertyChanged skipped subscribing,
            // so the current value is picked up here.
            Subscribe(Layout);
            UpdateChildVisibility();
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            Subscribe(null);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == LayoutProperty)
            {
                // Subscribes only while attached, so a detached panel holds no handler;
                // OnAttachedToVisualTree subscribes later.
                if (VisualRoot != null)
                {
                    Subscribe(Layout);
                }

                UpdateChildVisibility();
            }
        }

        protected override void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.ChildrenChanged(sender, e);
            UpdateChildVisibility();
        }

        private void Subscribe(HistoryColumnLayout layout)
        {
            // Returning on the same instance keeps the handler from being added twice, which would
            // run OnLayoutChanged twice per change.
            if (ReferenceEquals(_subscribedLayout, layout))
            {
                return;
            }

            if (_subscribedLayout != null)
            {
                _subscribedLayout.Changed -= OnLayoutChanged;
            }

            _subscribedLayout = layout;

            if (_subscribedLayout != null)
            {
                _subscribedLayout.Changed += OnLayoutChanged;
            }
        }

        private void OnLayoutChanged(object sender, EventArgs e)
        {
            UpdateChildVisibility();
            // Widths can change even when visibility does not, so a new measure pass is forced.
            InvalidateMeasure();
        }

        private void UpdateChildVisibility()
        {
            HistoryColumnLayout layout = Layout;

            foreach (Control child in Children)
            {
                // Without a layout, only Icon cells are shown.
                child.IsVisible = layout?.IsVisible(GetColumn(child)) ?? GetColumn(child) == HistoryColumn.Icon;
            }
        }

        private double GetCellWidth(Control child, HistoryColumnLayout layout, double fillWidth)
        {
            HistoryColumn column = GetColumn(child);
            return layout.FillColumn == column ? fillWidth : layout.GetWidth(column);
        }

        /// <summary>
        /// Example: available 500, visible cells with layout widths 100 and 60 plus the fill cell,
        /// spacing 8: used = 160 + 2 × 8 = 176, fill = 324.
        /// </summary>
        private double GetFillWidth(HistoryColumnLayout layout, double availableWidth)
        {
            if (layout.FillColumn == null)
            {
                return 0;
            }

            // With unbounded width there is no remainder to share, so the fill column uses its own
            // layout width.
            if (double.IsInfinity(availableWidth))
            {
                return layout.GetWidth(layout.FillColumn.Value);
            }

            double usedWidth = 0;
            int visibleCount = 0;

            foreach (Control child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                HistoryColumn column = GetColumn(child);

                // The fill cell adds no width but still counts toward visibleCount, so its spacing
                // is reserved.
                if (column != layout.FillColumn)
                {
                    usedWidth += layout.GetWidth(column);
                }

                visibleCount++;
            }

            usedWidth += Math.Max(0, visibleCount - 1) * Spacing;

            return Math.Max(HistoryColumnLayout.MinColumnWidth, availableWidth - usedWidth);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            HistoryColumnLayout layout = Layout;

            if (layout == null)
            {
                return base.MeasureOverride(availableSize);
            }

            double fillWidth = GetFillWidth(layout, availableSize.Width);
            double totalWidth = 0;
            double maxHeight = 0;
            int visibleCount = 0;

            foreach (Control child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                double width = GetCellWidth(child, layout, fillWidth);
                // The full available height is offered, and the row takes the tallest visible
                // cell's desired height.
                child.Measure(new Size(width, availableSize.Height));

                totalWidth += width;
                maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
                visibleCount++;
            }

            totalWidth += Math.Max(0, visibleCount - 1) * Spacing;

            // Clamps the total, since the fill column's minimum can push the sum past the
            // available width.
            if (!double.IsInfinity(availableSize.Width))
            {
                totalWidth = Math.Min(totalWidth, availableSize.Width);
            }

            return new Size(totalWidth, maxHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            HistoryColumnLayout layout = Layout;

            if (layout == null)
            {
                return base.ArrangeOverride(finalSize);
            }

            // Recomputed against the final width, which can differ from the width offered during
            // measure.
            double fillWidth = GetFillWidth(layout, finalSize.Width);
            double x = 0;

            foreach (Control child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                double width = GetCellWidth(child, layout, fillWidth);
                child.Arrange(new Rect(x, 0, width, finalSize.Height));
                // Spacing added after the last cell is never used.
                x += width + Spacing;
            }

            return finalSize;
        }
    }
}
