/*
 * Builds a panel listing the document's colour channels and its saved channels, clearing and
 * rebuilding all rows on every Refresh. The four fixed rows (composite, red, green, blue) each
 * show a visibility eye, a thumbnail derived from the editor view's composite and a shortcut
 * label; clicking one clears any active saved channel and sets the view through EditorCommands.
 * Saved channels follow, each with an overlay checkbox and click handling for renaming, loading as
 * selection and activation. Header buttons hand their work to EditorCommands.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI.Dialogs;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Panels;

public sealed class ChannelsPanel : EditorPanel
{
    /// <summary>
    /// Shared by the highlighted fixed row, the active saved channel and the quick mask banner.
    /// </summary>
    private static readonly IBrush SelectedBrush = new SolidColorBrush(Color.FromRgb(75, 75, 75));
    private readonly StackPanel _list = new();

    public ChannelsPanel(PhotoEditorWindow editor) : base(editor)
    {
        // The header is added to the dock before the scroll viewer because a DockPanel's last
        // child fills the remaining space by default, so the list takes everything above the
        // buttons.
        var header = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 2, Margin = new Thickness(4) };
        header.Children.Add(IconButton("photo-editor/selection", Strings.ChannelsPanel_LoadAsSelectionTip, () => EditorCommands.LoadChannelSelection(Editor)));
        header.Children.Add(IconButton("photo-editor/mask", Strings.ChannelsPanel_SaveSelectionTip, () => EditorCommands.SaveSelectionToChannel(Editor)));
        header.Children.Add(IconButton("photo-editor/new-layer", Strings.ChannelsPanel_NewChannelTip, () => EditorCommands.NewChannel(Editor)));
        header.Children.Add(IconButton("photo-editor/trash", Strings.ChannelsPanel_DeleteChannelTip, () => EditorCommands.DeleteChannel(Editor)));
        var dock = new DockPanel();
        DockPanel.SetDock(header, Dock.Bottom);
        dock.Children.Add(header);
        dock.Children.Add(new ScrollViewer { Content = _list });
        Content = dock;
    }

    public override string Id => "channels";
    public override string Title => Strings.EditorCommands_Channels;

    /// <summary>
    /// Builds a same-sized opaque bitmap: the composite view keeps the colour and forces alpha to
    /// 0xFF, so 0x80123456 becomes 0xFF123456. Any other view copies one byte into all three colour
    /// bytes as a grey.
    /// </summary>
    private static SKBitmap ChannelThumbnail(SKBitmap source, ChannelView view)
    {
        var result = ImageOps.CreateBitmap(source.Width, source.Height);
        unsafe
        {
            uint* s = (uint*)source.GetPixels(), d = (uint*)result.GetPixels();
            // Stride is counted in 32-bit pixels, and the result is indexed with the source stride
            // too, so both bitmaps are expected to share one row layout.
            int stride = source.RowBytes / 4;
            for (int y = 0; y < source.Height; y++)
                for (int x = 0; x < source.Width; x++)
                {
                    uint p = s[y * stride + x];
                    if (view == ChannelView.Composite) d[y * stride + x] = p | 0xFF000000;
                    else
                    {
                        // Red reads bits 16 to 23 and green bits 8 to 15. Every other view, blue
                        // included, reads the lowest byte, so 0x00FF4020 gives 0xFF for red and
                        // 0x20 for blue.
                        uint m = view switch { ChannelView.Red => (p >> 16) & 0xFF, ChannelView.Green => (p >> 8) & 0xFF, _ => p & 0xFF };
                        d[y * stride + x] = 0xFF000000 | (m << 16) | (m << 8) | m;
                    }
                }
        }
        return result;
    }

    public override void Refresh()
    {
        _list.Children.Clear();
        var doc = Doc;
        // With no document the list stays empty after the clear above.
        if (doc is null) return;
        (ChannelView View, string Name, string Shortcut)[] rows = [(ChannelView.Composite, "RGB", "Ctrl+2"), (ChannelView.Red, Strings.EditorCommands_Red, "Ctrl+3"), (ChannelView.Green, Strings.EditorCommands_Green, "Ctrl+4"), (ChannelView.Blue, Strings.EditorCommands_Blue, "Ctrl+5")];
        // The view is updated before its composite is read so the thumbnails match the current
        // document.
        Editor.View?.Update(true);
        var composite = Editor.View?.Composite;
        // Scales the longer side to 30 pixels and keeps the aspect ratio: 1200x600 gives 30x15.
        // Math.Max keeps at least one pixel, so 3000x50 gives 30x1 instead of 30x0. The scaled
        // image is disposed when Refresh returns, and each row builds its own thumbnail from it.
        using var thumb = composite is null ? null : ImageOps.Resize(composite, Math.Max(1, (int)(30f * composite.Width / Math.Max(composite.Width, composite.Height))), Math.Max(1, (int)(30f * composite.Height / Math.Max(composite.Width, composite.Height))), ResampleMethod.Bilinear);
        foreach (var row in rows)
        {
            // Fixed rows are highlighted only while no saved channel is active. In composite view
            // all four rows light up, otherwise only the matching one.
            bool isSelected = doc.ActiveChannel is null && (doc.ChannelView == row.View || doc.ChannelView == ChannelView.Composite);
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("28,Auto,*,Auto") };
            grid.Children.Add(new Border
            {
                Width = 28,
                BorderBrush = new SolidColorBrush(Color.FromRgb(36, 36, 36)),
                BorderThickness = new Thickness(0, 0, 1, 0),
                Child = doc.ChannelView == row.View || doc.ChannelView == ChannelView.Composite ? new IconView("photo-editor/eye", 16) : null
            });
            // An empty border still fills column 1 when there is no composite to draw.
            Control swatch = thumb is null
                ? new Border()
                : new Border { Width = 32, Height = 32, BorderBrush = new SolidColorBrush(Color.FromRgb(26, 26, 26)), BorderThickness = new Thickness(1), Margin = new Thickness(6, 0, 0, 0), Child = new Image { Source = ChannelThumbnail(thumb, row.View).ToAvalonia() } };
            Grid.SetColumn(swatch, 1);
            grid.Children.Add(swatch);
            var name = Text(row.Name);
            name.Margin = new Thickness(8, 0, 0, 0);
            Grid.SetColumn(name, 2);
            grid.Children.Add(name);
            var shortcut = new TextBlock { Text = row.Shortcut };
            shortcut.Classes.Add("dim");
            shortcut.VerticalAlignment = VerticalAlignment.Center;
            shortcut.Margin = new Thickness(0, 0, 10, 0);
            Grid.SetColumn(shortcut, 3);
            grid.Children.Add(shortcut);
            var element = new Border
            {
                Height = 38,
                BorderBrush = new SolidColorBrush(Color.FromRgb(36, 36, 36)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Background = isSelected ? SelectedBrush : Brushes.Transparent,
                Child = grid
            };
            element.PointerPressed += (_, _) =>
            {
                doc.ActiveChannel = null;
                EditorCommands.SetChannelView(Editor, row.View);
            };
            _list.Children.Add(element);
        }
        // The quick mask banner sits between the fixed rows and the saved channels.
        if (doc.QuickMask)
            _list.Children.Add(new Border { Padding = new Thickness(6, 4), Background = SelectedBrush, Child = Text(Strings.ChannelsPanel_QuickMask, 12, true) });
        foreach (var channel in doc.Channels)
        {
            var visible = new CheckBox { IsChecked = channel.Visible };
            ToolTip.SetTip(visible, Strings.ChannelsPanel_ShowOverlayTip);
            // Toggling the overlay only redraws the canvas. Unlike renaming, it does not call
            // Commit.
            visible.IsCheckedChanged += (_, _) => { channel.Visible = visible.IsChecked == true; Editor.InvalidateCanvas(); };
            var element = new Border
            {
                Padding = new Thickness(6, 4),
                Background = doc.ActiveChannel == channel ? SelectedBrush : Brushes.Transparent,
                Child = Row(visible, Text(channel.Name))
            };
            element.PointerPressed += async (_, e) =>
            {
                // Presses whose source is the checkbox are ignored, so toggling the overlay does
                // not also change the active channel.
                if (e.Source is CheckBox) return;
                // The first press of a double-click has already run the activation toggle below,
                // since its click count was 1. A blank or whitespace name leaves the channel
                // unchanged.
                if (e.ClickCount >= 2)
                {
                    var name = await DialogBuilder.PromptAsync(Editor, Strings.ChannelsPanel_ChannelOptions, Strings.EditorCommands_NameColon, channel.Name);
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        channel.Name = name;
                        Editor.Commit(Strings.ChannelsPanel_ChannelOptions);
                    }
                    return;
                }
                if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
                {
                    // Ctrl-click replaces the selection with the channel mask's Clone and commits,
                    // without touching which channel is active.
                    doc.SetSelection(channel.Mask.Clone());
                    Editor.Commit(Strings.EditorCommands_LoadSelection);
                    return;
                }
                // Clicking the active channel deactivates it. Activating a channel also makes its
                // overlay visible.
                doc.ActiveChannel = doc.ActiveChannel == channel ? null : channel;
                if (doc.ActiveChannel is not null) channel.Visible = true;
                Editor.RefreshPanels();
                Editor.InvalidateCanvas();
            };
            _list.Children.Add(element);
        }
    }
}
