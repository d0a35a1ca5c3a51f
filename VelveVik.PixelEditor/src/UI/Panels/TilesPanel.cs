using System.Linq;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.UI.Theme;
using VelveVik.PixelEditor.Core;

namespace VelveVik.PixelEditor.UI.Panels;

public sealed class TilesPanel : EditorPanel
{
    private const double TileBox = 34;
    private readonly WrapPanel _tiles = new() { Orientation = Orientation.Horizontal, Margin = new(6) };
    private readonly TextBlock _info = new() { Classes = { "dim" }, FontSize = 11, VerticalAlignment = VerticalAlignment.Center, Margin = new(6, 0), TextTrimming = TextTrimming.CharacterEllipsis };
    private readonly StackPanel _empty = new() { Margin = new(10), Spacing = 8 };
    private readonly ScrollViewer _scroll;
    private readonly List<Border> _boxes = [];
    private readonly CheckBox _shared;
    private Tileset? _shownSet;
    private List<PixelBuffer>? _shownTiles;

    public TilesPanel(PixelEditorWindow editor) : base(editor)
    {
        _shared = new()
        {
            Content = VelveVik.PixelEditor.Localization.Strings.Tiles_EditsShared,
            Margin = new(6, 2), FontSize = 11,
        };
        // Panel actions: new tilemap layer, drop the tiles no linked cel uses. The catalogue's own
        // bar carries the rest – tile size and the tile count the counter shows.
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 1 };
        // The "..." is stripped because the button runs the command straight away and needs no
        // follow-up dialog.
        actions.Children.Add(Ui.IconButton("pixel-editor/new-layer", VelveVik.PixelEditor.Localization.Strings.Command_NewTilemapLayer.Replace("...", ""), () => editor.Execute("layer.newTilemap")));
        actions.Children.Add(Ui.IconButton("pixel-editor/trash", VelveVik.PixelEditor.Localization.Strings.Command_RemoveUnusedTiles, () => editor.Execute("tiles.removeUnused")));
        var bar = new DockPanel { Height = 26, Background = Ui.Deep };
        DockPanel.SetDock(actions, Dock.Right);
        bar.Children.Add(actions);
        bar.Children.Add(_info);
        // No tilemap layer: point at the two ways to get one – make the active pixel layer a
        // tilemap, or add a fresh tile-sized one.
        _empty.Children.Add(new TextBlock { Text = VelveVik.PixelEditor.Localization.Strings.Tiles_Empty, Classes = { "dim" }, TextWrapping = TextWrapping.Wrap });
        var newTilemap = new Button { Content = VelveVik.PixelEditor.Localization.Strings.Command_NewTilemapLayer.Replace("...", ""), HorizontalAlignment = HorizontalAlignment.Left };
        newTilemap.Click += (_, _) => editor.Execute("layer.newTilemap");
        var convert = new Button { Content = VelveVik.PixelEditor.Localization.Strings.Command_ConvertToTilemap.Replace("...", ""), HorizontalAlignment = HorizontalAlignment.Left };
        convert.Click += (_, _) => editor.Execute("layer.convertToTilemap");
        _empty.Children.Add(newTilemap);
        _empty.Children.Add(convert);
        // The View setting: edit one tile everywhere it's used, or only in the selected cel.
        _shared.IsChecked = editor.Settings.TileEditsShared;
        ToolTip.SetTip(_shared, VelveVik.PixelEditor.Localization.Strings.Tiles_EditsShared_Tip);
        _shared.IsCheckedChanged += (_, _) =>
        {
            // Refresh writes IsChecked from the settings, which raises this event; returning when
            // nothing differs keeps that echo from calling RefreshOptions again.
            if (editor.Settings.TileEditsShared == (_shared.IsChecked ?? false)) return;
            editor.Settings.TileEditsShared = _shared.IsChecked ?? false;
            editor.RefreshOptions();
        };
        _scroll = new() { Content = _tiles, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        var content = new DockPanel();
        DockPanel.SetDock(bar, Dock.Bottom);
        // Below the tile grid, so it stays visible (and reachable) when the grid scrolls.
        DockPanel.SetDock(_shared, Dock.Bottom);
        content.Children.Add(bar);
        content.Children.Add(_shared);
        content.Children.Add(_empty);
        // Added last, so the grid fills the space left after the bar and checkbox are docked to
        // the bottom; _empty and _scroll are never shown together.
        content.Children.Add(_scroll);
        Content = content;
    }

    public override string Id => "tiles";
    public override string Title => VelveVik.PixelEditor.Localization.Strings.Panel_Tiles;

    /// <summary>
    /// Only a pixel layer that carries a tileset counts as a tilemap; any other active layer, or no
    /// sprite at all, yields null.
    /// </summary>
    private Tileset? Set => Sprite?.ActiveLayer is PixelLayer layer ? layer.Tileset : null;

    public override void Refresh()
    {
        var set = Set;
        _shared.IsChecked = Editor.Settings.TileEditsShared;
        _shared.IsVisible = set is not null;
        _empty.IsVisible = set is null;
        _scroll.IsVisible = set is not null;
        // With no tilemap layer, clear the grid and forget the snapshot, so the next tileset
        // always gets a fresh build.
        if (set is null) { _info.Text = ""; _tiles.Children.Clear(); _boxes.Clear(); _shownSet = null; _shownTiles = null; return; }
        // The count leaves out tile 0, the empty prefix, so a set holding only that prefix reads
        // as zero tiles.
        _info.Text = string.Format(VelveVik.PixelEditor.Localization.Strings.Tiles_Info, set.Tiles.Count - 1, set.TileWidth, set.TileHeight);
        // Rebuilding every box on each refresh would be wasteful, so the grid is rebuilt only when
        // the tileset object changes or its tile list differs by reference from the snapshot taken
        // at the last build; a tile edited in place keeps the same buffer and so keeps its old
        // box.
        if (!ReferenceEquals(set, _shownSet) || _shownTiles is null || !_shownTiles.SequenceEqual(set.Tiles, ReferenceEqualityComparer.Instance))
        {
            _shownSet = set;
            // A copy, not the live list: comparing against set.Tiles itself would always match and
            // never trigger a rebuild.
            _shownTiles = set.Tiles.ToList();
            _tiles.Children.Clear();
            _boxes.Clear();
            for (var i = 0; i < set.Tiles.Count; i++) AddBox(set, i);
        }
        RefreshSelection();
    }

    private void AddBox(Tileset set, int index)
    {
        // Tile 0 is the always-empty prefix – show it as a cross, or it would look like a tile with
        // one pixel in it.
        Control image;
        if (index == 0)
        {
            image = new Avalonia.Controls.Shapes.Path { Data = Geometry.Parse("M0 0 L18 18 M18 0 L0 18"), Stroke = Ui.DimBrush, StrokeThickness = 1, Width = 18, Height = 18, Stretch = Stretch.Fill };
        }
        else
        {
            var tile = set.Tiles[index];
            // A tile is usually 8x8 or 16x16: blow it up to fill the box.
            var zoom = Math.Max(1, Math.Floor(28d / Math.Max(tile.Width, tile.Height)));
            // Tiles larger than 28 take a fractional scale so they still fit, e.g. 56x56 gets 0.5,
            // giving 28x28.
            if (Math.Max(tile.Width, tile.Height) > 28) zoom = 28d / Math.Max(tile.Width, tile.Height);
            image = new Avalonia.Controls.Image { Source = Ui.ToBitmap(tile), Width = tile.Width * zoom, Height = tile.Height * zoom };
            // Nearest-neighbour keeps the enlarged pixels hard-edged instead of blurring them.
            RenderOptions.SetBitmapInterpolationMode(image, Avalonia.Media.Imaging.BitmapInterpolationMode.None);
        }
        var box = new Border
        {
            Width = TileBox, Height = TileBox, Margin = new(0, 0, 2, 2),
            Background = index == 0 ? Ui.Deep : Ui.Checker(0xFF8C8C8C, 0xFFA6A6A6, 4),
            BorderThickness = new(2),
            Child = image,
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        image.HorizontalAlignment = HorizontalAlignment.Center;
        image.VerticalAlignment = VerticalAlignment.Center;
        ToolTip.SetTip(box, index == 0 ? VelveVik.PixelEditor.Localization.Strings.Tiles_EmptyTile : string.Format(VelveVik.PixelEditor.Localization.Strings.Tiles_Tile, index));
        box.PointerPressed += (_, e) =>
        {
            // The captured index is what gets selected, so the boxes must stay in tile order; that
            // is why any change to the tiles rebuilds the whole list.
            Editor.SelectedTile = index;
            // Single click arms the stamp, like the widget: pick a tile, then paint with it.
            if (Editor.Tools.Active.Id != Tools.ToolId.TileStamp) Editor.Tools.Select(Tools.ToolId.TileStamp);
            // Marks the press as handled so it goes no further up the visual tree.
            e.Handled = true;
        };
        _boxes.Add(box);
        _tiles.Children.Add(box);
    }

    /// <summary>The selected tile's border, without rebuilding the catalogue.</summary>
    public void RefreshSelection()
    {
        // _boxes holds one entry per tile index, so i lines up with Editor.SelectedTile; a
        // selection outside that range leaves every border transparent.
        for (var i = 0; i < _boxes.Count; i++) _boxes[i].BorderBrush = i == Editor.SelectedTile ? VelveVik.PhotoEditor.UI.Theme.PhotoEditorTheme.AccentBorderBrush : Brushes.Transparent;
    }
}
