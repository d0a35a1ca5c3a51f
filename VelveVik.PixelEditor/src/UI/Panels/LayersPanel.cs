/*
 * Shows the sprite's layers as a list of rows, with a blend-mode combo and an opacity slider for
 * the active layer and a toolbar of layer commands. Refresh clears the list and rebuilds one row
 * per entry of sprite.Root.Rows(). It also loads the active layer's values into the footer while
 * _updating stops the control handlers from writing back. Opacity drags change the layer live but
 * record a single history entry when the slider is released, loses focus or gets a key-up. A left
 * press on a row captures the pointer on the list. A move past a threshold shows the drop line,
 * and the release passes the layer id and slot to DropLayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using VelveVik.Icons;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PhotoEditor.UI.Theme;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI.Commands;
using SkiaSharp;

namespace VelveVik.PixelEditor.UI.Panels;

/// <summary>Layer tree with thumbnails and drag reordering.</summary>
public sealed class LayersPanel : EditorPanel
{
	/// <summary>
	/// Nominal thumbnail frame size in pixels. The thumbnail bitmap is asked for at 26 so it fits
	/// inside the 1-pixel border.
	/// </summary>
	private const int ThumbSize = 28;

	private readonly StackPanel _list = new();
	private readonly ComboBox _blend;
	private readonly Slider _opacity = new() { Minimum = 0, Maximum = 255, MinWidth = 60, VerticalAlignment = VerticalAlignment.Center };
	private readonly TextBlock _opacityText = new() { Width = 34, VerticalAlignment = VerticalAlignment.Center, TextAlignment = global::Avalonia.Media.TextAlignment.Right, Classes = { "dim" } };
	/// <summary>
	/// Set while Refresh pushes layer values into the controls, so the combo and slider handlers
	/// ignore those programmatic changes instead of editing the layer and committing history.
	/// </summary>
	private bool _updating;
	/// <summary>
	/// Marks that the slider changed the layer since the last commit. CommitOpacity clears it, so
	/// several release, focus and key events after one drag still make one history entry.
	/// </summary>
	private bool _opacityChanged;

	public LayersPanel(PixelEditorWindow editor) : base(editor)
	{
		_blend = DialogBuilder.Combo<BlendMode>(EnumNames.BlendModes, BlendMode.Normal, mode =>
		{
			// Selecting the mode the layer already has does nothing, so no empty history entry is
			// recorded.
			if (_updating || Sprite?.ActiveLayer is not { } layer || layer.Blend == mode) return;
			layer.Blend = mode;
			Sprite.Touch();
			Editor.Commit(Strings.History_BlendMode);
		});
		_blend.MinWidth = 96;
		_opacity.ValueChanged += (_, e) =>
		{
			if (_updating || Sprite?.ActiveLayer is not { } layer) return;
			// The slider's 0–255 range maps straight onto layer opacity. The label uses integer
			// percent, so 128 shows as 128*100/255 = 50%.
			layer.Opacity = (int)Math.Round(e.NewValue);
			_opacityText.Text = $"{layer.Opacity * 100 / 255}%";
			_opacityChanged = true;
			Sprite.Touch();
			Editor.InvalidateCanvas();
		};
		// Commit on slider release instead of every drag sample.
		_opacity.AddHandler(InputElement.PointerReleasedEvent, (_, _) => CommitOpacity(), RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
		_opacity.LostFocus += (_, _) => CommitOpacity();
		_opacity.KeyUp += (_, _) => CommitOpacity();
		StackPanel buttons = new() { Orientation = Orientation.Horizontal, Spacing = 1, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 0, 4, 0) };
		void Btn(string icon, string commandId)
		{
			EditorCommand? cmd = CommandRegistry.Get(commandId);
			// Menu-style trailing "..." is stripped from the tooltip. If the command is not
			// registered, the tooltip falls back to the raw id.
			buttons.Children.Add(Ui.IconButton(icon, cmd?.Text.Replace("...", string.Empty) ?? commandId, () => Editor.Execute(commandId), 16));
		}
		Btn("pixel-editor/new-layer", "layer.new");
		Btn("pixel-editor/new-group", "layer.newGroup");
		Btn("pixel-editor/duplicate", "layer.duplicate");
		Btn("pixel-editor/merge-down", "layer.mergeDown");
		Btn("pixel-editor/arrow-up", "layer.moveUp");
		Btn("pixel-editor/arrow-down", "layer.moveDown");
		Btn("pixel-editor/trash", "layer.delete");
		Grid footer = new()
		{
			ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
			ColumnSpacing = 6,
			Margin = new Thickness(6, 5),
		};
		Grid.SetColumn(_opacity, 1);
		Grid.SetColumn(_opacityText, 2);
		footer.Children.Add(_blend);
		footer.Children.Add(_opacity);
		footer.Children.Add(_opacityText);

		Border toolbar = new() { Height = 28, Background = Ui.Deep, Child = buttons };

		DockPanel root = new();
		DockPanel.SetDock(footer, Dock.Top);
		DockPanel.SetDock(toolbar, Dock.Bottom);
		root.Children.Add(footer);
		root.Children.Add(toolbar);

		global::Avalonia.Controls.Canvas overlay = new() { IsHitTestVisible = false };
		overlay.Children.Add(_dropLine);
		Grid listHost = new();
		listHost.Children.Add(_list);
		listHost.Children.Add(overlay);
		root.Children.Add(new ScrollViewer { Content = listHost, HorizontalScrollBarVisibility = global::Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled, Background = Ui.Deep });
		Content = root;
		_list.Background = Brushes.Transparent;

		// Drag-reorder via pointer capture: gesture on a row, then move from the list
		_list.PointerMoved += (_, e) =>
		{
			// _dragLayerId of 0 means no press is pending. Moves are only tracked while the list
			// holds the capture taken in the row's press handler.
			if (_dragLayerId == 0 || !ReferenceEquals(e.Pointer.Captured, _list)) return;
			double y = e.GetPosition(_list).Y;
			// A drag starts only after the pointer travels 6 pixels vertically, so a plain click
			// to select a row never reorders.
			if (!_dragging && Math.Abs(y - _dragStartY) < 6) return;
			_dragging = true;
			_dropLine.IsVisible = true;
			_dropLine.Width = _list.Bounds.Width;
			// The line sits 1 pixel above the row boundary, so its 2-pixel height straddles the
			// edge between rows.
			global::Avalonia.Controls.Canvas.SetTop(_dropLine, DropSlot(y) * RowHeight - 1);
		};
		_list.PointerReleased += (_, e) =>
		{
			// State is copied before it is reset, because releasing capture can raise
			// PointerCaptureLost, which also clears it.
			e.Pointer.Capture(null);
			bool wasDragging = _dragging;
			int layerId = _dragLayerId;
			_dragging = false;
			_dragLayerId = 0;
			_dropLine.IsVisible = false;
			if (wasDragging) DropLayer(layerId, DropSlot(e.GetPosition(_list).Y));
		};
		_list.PointerCaptureLost += (_, _) => { _dragging = false; _dragLayerId = 0; _dropLine.IsVisible = false; };
	}

	/// <summary>
	/// Each row is 36 high plus a 1-pixel bottom border, so slot n begins at n*37 in list
	/// coordinates.
	/// </summary>
	private const double RowHeight = 37;

	/// <summary>
	/// Example: y = 50 gives 50/37 ≈ 1.35, so slot 1; y = 60 gives ≈ 1.62, so slot 2. The result
	/// runs from 0 to the row count, where the row count means after the last row.
	/// </summary>
	private int DropSlot(double y)
	{
		// The line is drawn at the top edge of its row; round to that edge.
		return Math.Clamp((int)Math.Round(y / RowHeight), 0, _list.Children.Count);
	}

	// The insertion-line marker, moved while dragging.
	private readonly Border _dropLine = new() { Height = 2, Background = PhotoEditorTheme.AccentBorderBrush, IsVisible = false };
	private int _dragLayerId;
	private double _dragStartY;
	private bool _dragging;

	/// <summary>Moves layer to the slot above the given row index in the visual layer list.</summary>
	private void DropLayer(int layerId, int slot)
	{
		// The layer is looked up again by id because the rows may have been rebuilt since the
		// press.
		if (Sprite is not { } sprite || sprite.FindLayer(layerId) is not { } layer) return;
		List<Layer> rows = [.. sprite.Root.Rows()];
		// A slot past the last row has no row below it, so before is null.
		Layer? before = slot < rows.Count ? rows[slot] : null;
		// Dropping onto itself, or dropping a group onto a row inside that group, is ignored; the
		// second case would nest the group in its own subtree.
		if (ReferenceEquals(before, layer) || (before is not null && layer is GroupLayer group && before.IsDescendantOf(group)))
			return;
		// No-op reorders: already at slot position.
		if (slot > 0 && ReferenceEquals(rows[slot - 1], layer) && (before is null || ReferenceEquals(before.Parent, layer.Parent)))
			return;

		// Any floating content is committed before the tree changes, so it is not applied to a
		// moved layer.
		Editor.CommitFloating();
		// Removal happens first, so the IndexOf below is measured after the layer has left its old
		// parent; within the same parent that index would otherwise be off by one.
		sprite.RemoveLayer(layer);
		if (before is null)
			sprite.InsertLayer(layer, sprite.Root, 0);
		else
		{
			GroupLayer parent = before.Parent ?? sprite.Root;
			// Inserting right after before among its parent's children places the layer in
			// before's group, at the row position the summary describes.
			sprite.InsertLayer(layer, parent, parent.Children.IndexOf(before) + 1);
		}
		sprite.ActiveLayer = layer;
		Editor.Commit(Strings.History_ReorderLayer);
	}

	public override string Id => "layers";
	public override string Title => Strings.Panel_Layers;

	private void CommitOpacity()
	{
		// A release, lost focus or key-up with no slider change records nothing.
		if (!_opacityChanged) return;
		_opacityChanged = false;
		Editor.Commit(Strings.History_Opacity);
	}

	public override void Refresh()
	{
		_list.Children.Clear();
		Sprite? sprite = Sprite;

		_updating = true;
		// With no sprite or no active layer, both footer controls are disabled and the percentage
		// label is cleared.
		_blend.IsEnabled = _opacity.IsEnabled = sprite?.ActiveLayer is not null;
		if (sprite?.ActiveLayer is { } active)
		{
			// BlendModes is searched by its mode value. If the layer's mode is not listed,
			// FindIndex returns -1, which Max turns into the first entry.
			_blend.SelectedIndex = Math.Max(0, EnumNames.BlendModes.ToList().FindIndex(b => b.Item2 == active.Blend));
			_opacity.Value = active.Opacity;
			_opacityText.Text = $"{active.Opacity * 100 / 255}%";
		}
		else _opacityText.Text = string.Empty;
		_updating = false;
		if (sprite is null) return;

		// Rows are added in Rows() order, and DropSlot and DropLayer index the same sequence, so
		// slot n is the nth row built here.
		foreach (Layer layer in sprite.Root.Rows())
			_list.Children.Add(BuildRow(sprite, layer));
	}

	private Control BuildRow(Sprite sprite, Layer layer)
	{
		bool active = ReferenceEquals(layer, sprite.ActiveLayer);

		Button visibility = Ui.IconButton(layer.Visible ? "pixel-editor/eye" : "pixel-editor/eye-off", Strings.Layers_ToggleVisibility,
			() => Commands.EditorCommands.ToggleLayerVisible(Editor, layer), 16);
		visibility.Opacity = layer.Visible ? 1 : 0.45;
		Button lockButton = Ui.IconButton(layer.Locked ? "pixel-editor/lock" : "pixel-editor/lock-open", Strings.Layers_ToggleLock,
			() => Commands.EditorCommands.ToggleLayerLocked(Editor, layer), 12);
		lockButton.Opacity = layer.Locked ? 1 : 0.3;

		Control thumb;
		if (layer is GroupLayer group)
		{
			Button expander = Ui.IconButton(group.Collapsed ? "pixel-editor/chevron-right" : "pixel-editor/chevron-down", Strings.Layers_ToggleGroup, () =>
			{
				group.Collapsed = !group.Collapsed;
				// Only the collapsed flag changes here, so the panels are refreshed to rebuild the
				// rows without recording history.
				Editor.RefreshPanels();
			}, 10);
			thumb = Ui.Row(0, expander, new IconView("pixel-editor/folder", 16) { VerticalAlignment = VerticalAlignment.Center });
		}
		else
		{
			// Non-group layers are treated as PixelLayer. With no buffer for the active frame, the
			// frame shows only the checkerboard.
			PixelBuffer? rendered = sprite.GetBuffer((PixelLayer)layer, sprite.ActiveFrame);
			Border frame = new()
			{
				Width = ThumbSize,
				Height = ThumbSize,
				Background = Ui.Checker(0xFF8C8C8Cu, 0xFFA6A6A6u, 4),
				BorderBrush = active ? Brushes.White : Ui.Gutter,
				BorderThickness = new Thickness(1),
				ClipToBounds = true,
			};
			if (rendered is not null)
			{
				Image image = new() { Source = Thumbnail(rendered, 26), Stretch = global::Avalonia.Media.Stretch.Uniform, };
				RenderOptions.SetBitmapInterpolationMode(image, global::Avalonia.Media.Imaging.BitmapInterpolationMode.None);
				frame.Child = image;
			}
			thumb = frame;
		}

		TextBlock name = new()
		{
			Text = layer.Name,
			VerticalAlignment = VerticalAlignment.Center,
			TextTrimming = global::Avalonia.Media.TextTrimming.CharacterEllipsis,
			Foreground = active ? Brushes.White : Ui.TextBrush,
			Margin = new Thickness(8, 0, 4, 0),
		};
		if (layer is PixelLayer { IsReference: true }) name.FontStyle = FontStyle.Italic;

		StackPanel badges = new() { Orientation = Orientation.Horizontal, Spacing = 2, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
		if (layer is PixelLayer pixelLayer)
		{
			if (pixelLayer.IsReference) badges.Children.Add(Badge("pixel-editor/reference", Strings.Layers_ReferenceBadge));
			if (pixelLayer.Tileset is { } tileset) badges.Children.Add(Badge("pixel-editor/grid", string.Format(Strings.Layers_TilemapBadge, tileset.TileWidth, tileset.TileHeight)));
			// The link badge reflects only the active frame, so it can change when the frame
			// changes.
			if (sprite.IsLinked(pixelLayer, sprite.ActiveFrame)) badges.Children.Add(Badge("pixel-editor/link", Strings.Layers_LinkedBadge));
		}
		if (layer.Opacity < 255) badges.Children.Add(new TextBlock { Text = $"{layer.Opacity * 100 / 255}%", FontSize = 10, Classes = { "dim" }, VerticalAlignment = VerticalAlignment.Center });

		// Each nesting level indents the thumbnail by 14 pixels.
		Border indent = new() { Width = layer.Depth * 14 };
		Grid row = new()
		{
			ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,*,Auto,Auto"),
			Height = 36,
		};
		Grid.SetColumn(indent, 1);
		Grid.SetColumn(thumb, 2);
		Grid.SetColumn(name, 3);
		Grid.SetColumn(badges, 4);
		Grid.SetColumn(lockButton, 5);
		thumb.VerticalAlignment = VerticalAlignment.Center;
		row.Children.Add(visibility);
		row.Children.Add(indent);
		row.Children.Add(thumb);
		row.Children.Add(name);
		row.Children.Add(badges);
		row.Children.Add(lockButton);

		Border container = new()
		{
			Child = row,
			Background = active ? Ui.RowSelected : Brushes.Transparent,
			BorderBrush = Ui.Gutter,
			BorderThickness = new Thickness(0, 0, 0, 1),
			Padding = new Thickness(2, 0)
		};
		container.PointerPressed += (_, e) =>
		{
			PointerPointProperties pointer = e.GetCurrentPoint(container).Properties;
			int layerId = layer.Id;
			double rowY = e.GetPosition(_list).Y;
			// Every press, of any button, first makes this row's layer active.
			Editor.SetActiveLayer(layer);
			// Double-click: a press on a child that steals pointer capture (icon
			// buttons) can drop the second press, so handle it on the container.
			if (pointer.IsLeftButtonPressed && e.ClickCount == 1)
			{
				// Left press starts a potential drag-reorder; capture so movement anywhere in the list tracks it.
				_dragLayerId = layerId;
				_dragStartY = rowY;
				_dragging = false;
				// Capture goes to the list rather than the row, so the list's move and release
				// handlers keep tracking while the pointer crosses other rows.
				e.Pointer.Capture(_list);
			}
			if (pointer.IsLeftButtonPressed && e.ClickCount == 2)
				Dispatcher.UIThread.Post(() => Editor.Execute("layer.properties"));
			else if (pointer.IsRightButtonPressed)
				Dispatcher.UIThread.Post(() => BuildMenu().Open(Editor.Canvas));
		};

		// The active row keeps its selected background; only other rows show the hover color.
		container.PointerEntered += (_, _) => { if (!active) container.Background = Ui.Hover; };
		container.PointerExited += (_, _) => { if (!active) container.Background = Brushes.Transparent; };
		return container;
	}

	private static Control Badge(string icon, string tip)
	{
		IconView view = new(icon, 12) { Foreground = PhotoEditorTheme.AccentTextBrush, VerticalAlignment = VerticalAlignment.Center };
		ToolTip.SetTip(view, tip);
		return view;
	}

	private ContextMenu BuildMenu()
	{
		ContextMenu menu = new() { Placement = PlacementMode.Pointer };
		// "-" entries become separators. Keys with no registered command are skipped.
		string[] keys = ["layer.properties", "-", "layer.new", "layer.newGroup", "layer.duplicate", "layer.delete", "-", "layer.mergeDown", "layer.flatten", "-", "layer.reference", "layer.moveToTop", "layer.moveToBottom"];
		foreach (string key in keys)
		{
			if (key == "-") { menu.Items.Add(new Separator()); continue; }
			EditorCommand? cmd = CommandRegistry.Get(key);
			if (cmd is null) continue;
			// Commands without a CanExecute check stay enabled. Checkable commands get a check box
			// that reflects their current state.
			MenuItem item = new() { Header = cmd.Text, IsEnabled = cmd.CanExecute?.Invoke(Editor) ?? true };
			if (cmd.IsChecked is not null)
			{
				item.ToggleType = MenuItemToggleType.CheckBox;
				item.IsChecked = cmd.IsChecked(Editor);
			}
			// The key is copied into a local, and that copy is what the click lambda captures.
			string captured = key;
			item.Click += (_, _) => Editor.Execute(captured);
			menu.Items.Add(item);
		}
		return menu;
	}

	// ---- thumbnails ---------------------------------------------------------

	public static global::Avalonia.Media.Imaging.WriteableBitmap Thumbnail(PixelBuffer buffer, int maxSize)
	{
		// The requested size is raised to at least 128, so the row's request for 26 yields a
		// bitmap up to 128 pixels that Stretch.Uniform shrinks into the frame.
		maxSize = Math.Max(maxSize, 128);
		// The ratio is capped at 1, so buffers are only shrunk. For example, 512×256 gives
		// min(0.25, 0.5) = 0.25 → 128×64, while 64×32 gives ratio 1 and is used as-is.
		double ratio = Math.Min(1d, Math.Min((double)maxSize / buffer.Width, (double)maxSize / buffer.Height));
		int width = Math.Max(1, (int)Math.Round(buffer.Width * ratio));
		int height = Math.Max(1, (int)Math.Round(buffer.Height * ratio));
		// Nearest-neighbour scaling is skipped when the size is unchanged; each dimension is kept
		// at least 1 pixel.
		return Ui.ToBitmap((width == buffer.Width && height == buffer.Height ? buffer : buffer.ScaleNearest(width, height)), null);
	}
}
