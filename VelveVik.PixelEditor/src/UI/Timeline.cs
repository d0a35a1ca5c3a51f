/*
 * Builds the animation timeline panel: a 30 px top row holds playback, frame-editing and toggle
 * buttons, a frame-duration box and an info text, and below it a TimelineGrid sits with its own
 * horizontal and vertical scroll bars. Each button runs its command id through editor.Execute.
 * Toggle buttons also store a predicate whose result Refresh applies as the "checked" class.
 * Refresh is meant to run after the sprite or settings change: it resizes the scroll ranges, swaps
 * the play/pause icon and writes the duration and info text under the _updating guard. Moving
 * either scroll bar only repaints the grid.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using VelveVik.Icons;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI.Commands;

namespace VelveVik.PixelEditor.UI;

public sealed class Timeline : UserControl
{
    private readonly PixelEditorWindow _editor;
    private readonly TimelineGrid _grid;
    private readonly ScrollBar _horizontal = new() { Orientation = Avalonia.Layout.Orientation.Horizontal, Visibility = ScrollBarVisibility.Visible };
    private readonly ScrollBar _vertical = new() { Orientation = Avalonia.Layout.Orientation.Vertical, Visibility = ScrollBarVisibility.Visible };
    private readonly Button _play;
    /// <summary>
    /// The value is shown with format "0" and cast to int before it is applied, so durations are
    /// whole milliseconds from 1 to 65535.
    /// </summary>
    private readonly NumericUpDown _duration = new() { Minimum = 1, Maximum = 65535, Increment = 10, FormatString = "0", Width = 56, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
    private readonly TextBlock _info = new() { Classes = { "dim" }, FontSize = 11, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Margin = new Avalonia.Thickness(8, 0) };
    private readonly List<(Button Button, Func<bool> IsChecked)> _toggles = [];
    /// <summary>
    /// True while Refresh writes _duration, so that change is not taken as a user edit and written
    /// back through SetFrameDuration.
    /// </summary>
    private bool _updating;

    public Timeline(PixelEditorWindow editor)
    {
        _editor = editor;
        _grid = new TimelineGrid(editor, this);

        StackPanel bar = new() { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 1, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Margin = new Avalonia.Thickness(4, 0) };

        Button Add(string icon, string commandId)
        {
            // The "..." is stripped from the registered command text, and the command id itself is
            // used when no command is registered under it.
            string? label = CommandRegistry.Get(commandId)?.Text.Replace("...", string.Empty) ?? commandId;
            // When a gesture exists, the tooltip reads "label (gesture)"; otherwise it shows the
            // label alone.
            string? gesture = CommandRegistry.GetGesture(commandId, editor.Settings);
            Button button = Ui.IconButton(icon, gesture is null ? label : $"{label} ({gesture})",
                () => editor.Execute(commandId));
            bar.Children.Add(button);
            return button;
        }

        // The button runs its command like any other, and its predicate is kept so Refresh can
        // mark the button as checked.
        void Toggle(string icon, string commandId, Func<bool> isChecked) => _toggles.Add((Add(icon, commandId), isChecked));
        void Sep() => bar.Children.Add(new Border { Classes = { "vsep" } });

        Add("pixel-editor/frame-first", "frame.first");
        Add("pixel-editor/frame-previous", "frame.previous");
        // Kept so Refresh can swap this button's IconView between the play and pause icons.
        _play = Add("pixel-editor/play", "frame.play");
        Add("pixel-editor/frame-next", "frame.next");
        Add("pixel-editor/frame-last", "frame.last");
        Sep();
        Add("pixel-editor/new-frame", "frame.new");
        Add("pixel-editor/new-empty-frame", "frame.newEmpty");
        Add("pixel-editor/trash", "frame.delete");
        Add("pixel-editor/tag", "frame.newTag");
        Sep();
        Toggle("pixel-editor/onion-skin", "frame.onionSkin", () => editor.Settings.OnionSkin);
        Toggle("pixel-editor/loop", "frame.loop", () => editor.Settings.LoopPlayback);
        Toggle("pixel-editor/play-tag", "frame.playTagOnly", () => editor.Settings.PlayTagOnly);
        Toggle("pixel-editor/thumbnails", "view.timelineThumbnails", () => editor.Settings.TimelineThumbnails);
        Sep();
        bar.Children.Add(new TextBlock { Text = Strings.Timeline_Duration, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Margin = new Avalonia.Thickness(2, 0, 5, 0) });
        bar.Children.Add(_duration);
        bar.Children.Add(new TextBlock { Text = "ms", VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Classes = { "dim" }, Margin = new Avalonia.Thickness(4, 0) });
        ToolTip.SetTip(_duration, Strings.Timeline_Duration_Tip);
        _duration.ValueChanged += (_, e) =>
        {
            // The new duration goes to every frame from RangeFrom to RangeTo, not just the active
            // frame. The handler ignores changes made by Refresh and does nothing when no sprite
            // is open.
            if (!_updating && e.NewValue is { } value && editor.Sprite is { } sprite)
                Commands.EditorCommands.SetFrameDuration(editor, sprite.RangeFrom, sprite.RangeTo, (int)value);
        };

        // One 30 px row: the button bar on the left, the clip indicator on the right.
        // When there is not room for both, the bar keeps its start and the indicator is
        // hidden — clipping the bar instead would cut buttons in half below the strip.
        Grid top = new() { Height = 30, Background = Ui.Chrome, ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        bar.ClipToBounds = true;
        Grid.SetColumn(_info, 1);
        top.Children.Add(bar);
        top.Children.Add(_info);
        // A resize can change whether the info text still fits beside the bar.
        top.SizeChanged += (_, _) => FitInfo(top, bar);
        _info.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBlock.TextProperty)
                // The text is measured on the next pass, not in this one.
                Avalonia.Threading.Dispatcher.UIThread.Post(() => FitInfo(top, bar));
        };

        // Both bars only repaint the grid on a change; no layout pass is needed.
        _horizontal.ValueChanged += (_, _) => _grid.InvalidateVisual();
        _vertical.ValueChanged += (_, _) => _grid.InvalidateVisual();

        Grid view = new()
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("*,Auto"),
        };
        Grid.SetColumn(_vertical, 1);
        Grid.SetRow(_horizontal, 1);
        view.Children.Add(_grid);
        view.Children.Add(_vertical);
        view.Children.Add(_horizontal);

        DockPanel panel = new() { Background = Ui.Deep };
        DockPanel.SetDock(top, Avalonia.Controls.Dock.Top);
        panel.Children.Add(top);
        panel.Children.Add(view);
        Content = panel;

        // A new grid size changes the viewport, so the scroll ranges must be recomputed.
        _grid.SizeChanged += (_, _) => UpdateScrollBars();
    }

    /// <summary>
    /// The bar's width is its margins, plus the desired widths of its visible children, plus one
    /// Spacing for each gap between children. The info text shows when it fits with 4 px to spare;
    /// while hidden, a fixed 160 px allowance is checked as well. For example, with a bar of 500 px
    /// and info of 200 px, visible info stays shown while the top row is at least 704 px wide.
    /// </summary>
    private void FitInfo(Grid top, StackPanel bar)
    {
        double needed = bar.Margin.Left + bar.Margin.Right + bar.Children.Sum(c => c.IsVisible ? c.DesiredSize.Width : 0) +
            bar.Spacing * Math.Max(0, bar.Children.Count - 1);
        _info.IsVisible = top.Bounds.Width >= needed + _info.DesiredSize.Width + 4 ||
            (!_info.IsVisible && top.Bounds.Width >= needed + 160);
    }

    /// <summary>Grid scroll offset, used to keep the playhead under the cursor while zooming.</summary>
    public double ScrollX => _horizontal.Value;
    public double ScrollY => _vertical.Value;
    /// <summary>
    /// Each axis is clamped to 0..Maximum, so an overshooting delta stops at the edge.
    /// </summary>
    public void ScrollBy(double dx, double dy)
    {
        _horizontal.Value = Math.Clamp(_horizontal.Value + dx, 0, _horizontal.Maximum);
        _vertical.Value = Math.Clamp(_vertical.Value + dy, 0, _vertical.Maximum);
    }

    private void UpdateScrollBars()
    {
        Sprite? sprite = _editor.Sprite;
        int cell = _editor.Settings.TimelineCellSize;
        // The content is frames × cell wide and visible rows × cell tall, and rows under collapsed
        // groups are not counted. For example, 40 frames at a 20 px cell give 800 px.
        double width = (sprite?.Frames.Count ?? 0) * cell;
        double height = (sprite?.Root.Rows(includeCollapsed: false).Count() ?? 0) * cell;
        // The grid reserves a column on the left for layer names and a strip at the top for the
        // frame header; ScrollToFrame must use the same offset.
        double viewportWidth = Math.Max(0, _grid.Bounds.Width - TimelineGrid.HeaderWidth);
        double viewportHeight = Math.Max(0, _grid.Bounds.Height - TimelineGrid.TopHeight);

        // Maximum is content minus viewport, floored at 0. With 800 px of content and a 600 px
        // viewport it is 200; content smaller than the viewport gives 0.
        _horizontal.Maximum = Math.Max(0, width - viewportWidth);
        _horizontal.ViewportSize = viewportWidth;
        // Paging moves one viewport less one cell, so one cell stays in view, and a page never
        // moves less than one cell.
        _horizontal.LargeChange = Math.Max(cell, viewportWidth - cell);
        _horizontal.SmallChange = cell;

        _vertical.Maximum = Math.Max(0, height - viewportHeight);
        _vertical.ViewportSize = viewportHeight;
        _vertical.LargeChange = Math.Max(cell, viewportHeight - cell);
        _vertical.SmallChange = cell;

        // A shrinking range can leave the old offset past the new Maximum, so it is clamped back.
        _horizontal.Value = Math.Clamp(_horizontal.Value, 0, _horizontal.Maximum);
        _vertical.Value = Math.Clamp(_vertical.Value, 0, _vertical.Maximum);
    }

    /// <summary>Scrolls horizontally so the given frame column is fully visible.</summary>
    public void ScrollToFrame(int frame)
    {
        int cell = _editor.Settings.TimelineCellSize;
        // The viewport is at least one cell wide, so a grid that has not been laid out still gets
        // a usable width.
        double viewportWidth = Math.Max(cell, _grid.Bounds.Width - TimelineGrid.HeaderWidth);
        double x = frame * cell;
        // For example, with a 20 px cell, frame 35 sits at x = 700. With the value at 0 and a 600
        // px viewport, 720 > 600, so the value becomes min(Maximum, 120).
        if (x < _horizontal.Value)
            _horizontal.Value = x;
        else if (x + cell > _horizontal.Value + viewportWidth)
            _horizontal.Value = Math.Min(_horizontal.Maximum, x + cell - viewportWidth);
    }

    /// <summary>Repaints the grid for a cheap playhead move during scrubbing and playback.</summary>
    public void InvalidatePlayhead() => _grid.InvalidateVisual();

    public void Refresh()
    {
        Sprite? sprite = _editor.Sprite;
        UpdateScrollBars();
        ((IconView)_play.Content!).Icon = _editor.IsPlaying ? "pixel-editor/pause" : "pixel-editor/play";
        foreach ((Button button, Func<bool> isChecked) in _toggles)
            button.Classes.Set("checked", isChecked());

        _updating = true;
        _duration.IsEnabled = sprite is not null;
        if (sprite is not null)
        {
            // The box shows the active frame's duration, even though an edit applies to the whole
            // selected range.
            _duration.Value = (decimal)sprite.Frames[sprite.ActiveFrame].Duration;
            int total = sprite.TotalDuration;
            // The range is shown one-based and only when it covers more than one frame; the three
            // spaces separate it from the info text.
            string range = sprite.RangeFrom != sprite.RangeTo ? string.Format(Strings.Timeline_Range, sprite.RangeFrom + 1, sprite.RangeTo + 1) + "   " : string.Empty;
            // The info text holds the frame count, the total in seconds and the average rate,
            // frames × 1000 / total, with total floored at 1. For example, 12 frames over 1200 ms
            // give 1.2 s and 10.
            _info.Text = range + string.Format(Strings.Timeline_Info, sprite.Frames.Count, total / 1000.0, sprite.Frames.Count * 1000.0 / Math.Max(1, total));
        }
        else
        {
            _info.Text = string.Empty;
        }
        _updating = false;
        // Repaints the grid after the settings and range shown above have changed.
        _grid.InvalidateVisual();
    }
}
