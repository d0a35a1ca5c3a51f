/*
 * Draws the palette, or a default palette when there is no sprite, as a wrapping grid of swatches
 * with a header that holds a colour count and buttons. Refresh rebuilds the swatches only when the
 * palette contents differ from the last snapshot. Otherwise it only updates the count text and the
 * foreground/background highlighting. Left-press picks the foreground colour and, when a sprite
 * exists, arms a drag: moves pick a drop slot from grid geometry, and release writes the reordered
 * palette through EditorCommands.SetPalette. Context menus are built fresh each time they open, so
 * their enabled and checked states match the editor at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.UI.Theme;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI.Commands;

namespace VelveVik.PixelEditor.UI.Panels
{
    /// <summary>
    /// The palette as swatches; swatches can be picked, dragged to reorder and edited from a menu.
    /// </summary>
    public sealed class PalettePanel : EditorPanel
    {
        private const double SwatchSize = 20;

        private readonly WrapPanel _swatches;
        private readonly TextBlock _count;
        /// <summary>
        /// Kept in the same order as the wrap panel's children, so position i is palette index i;
        /// the stored colour drives highlighting.
        /// </summary>
        private readonly List<(Border Swatch, uint Color)> _items = new List<(Border Swatch, uint Color)>();
        /// <summary>
        /// Snapshot of the last rendered palette; null forces the first build.
        /// </summary>
        private IReadOnlyList<uint> _shown;
        /// <summary>
        /// Palette index of the pressed swatch, or -1 when no drag is armed.
        /// </summary>
        private int _dragIndex = -1;
        /// <summary>
        /// Target slot of the drag; it stays -1 until the pointer leaves the dead zone.
        /// </summary>
        private int _dropIndex = -1;
        /// <summary>
        /// Press position in the wrap panel's coordinates, used for the dead-zone test.
        /// </summary>
        private Point _dragStart;

        public PalettePanel(PixelEditorWindow editor) : base(editor)
        {
            _swatches = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(6) };
            _count = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0),
            };
            _count.Classes.Add("dim");

            // The button's own action is a no-op; the Click handler needs the button as the menu
            // anchor and rebuilds the menu on each open.
            Button menu = Ui.IconButton("pixel-editor/panel-menu", Strings.Palette_Menu, () => { }, 12);
            menu.Click += (_, _) => BuildMenu().Open(menu);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 1 };
            buttons.Children.Add(Ui.IconButton("pixel-editor/plus", Strings.Palette_AddColor, () => Editor.Execute("palette.addForeground"), 12));
            buttons.Children.Add(Ui.IconButton("pixel-editor/minus", Strings.Palette_RemoveColor, () => Editor.Execute("palette.removeForeground"), 12));
            buttons.Children.Add(Ui.IconButton("pixel-editor/ramp", Strings.Palette_Ramp, () => Editor.Execute("palette.ramp"), 12));
            buttons.Children.Add(menu);

            var header = new DockPanel { Height = 26, Background = Ui.Deep };
            DockPanel.SetDock(buttons, Dock.Right);
            header.Children.Add(buttons);
            header.Children.Add(_count);

            var root = new DockPanel();
            // The header is docked to the bottom and added first, so the scroll viewer, as the
            // last child, fills the remaining space.
            DockPanel.SetDock(header, Dock.Bottom);
            root.Children.Add(header);
            root.Children.Add(new ScrollViewer { Content = _swatches, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled });
            Content = root;
        }

        public override string Id => "palette";

        public override string Title => Strings.Panel_Palette;

        /// <summary>
        /// With no sprite, the default palette is shown so the panel is never empty; actions that
        /// need a sprite check for one separately.
        /// </summary>
        private IReadOnlyList<uint> Colors => (IReadOnlyList<uint>?)Sprite?.Palette ?? Palettes.Default;

        private ContextMenu BuildMenu()
        {
            var menu = new ContextMenu();

            // Unregistered command ids are skipped. A command without CanExecute is enabled, and
            // one with IsChecked becomes a checkbox item.
            void AddCommand(string commandId)
            {
                EditorCommand command = CommandRegistry.Get(commandId);
                if (command is null)
                    return;
                var item = new MenuItem
                {
                    Header = command.Text,
                    IsEnabled = command.CanExecute?.Invoke(Editor) ?? true,
                };
                if (command.IsChecked is not null)
                {
                    item.ToggleType = MenuItemToggleType.CheckBox;
                    item.IsChecked = command.IsChecked(Editor);
                }
                item.Click += (_, _) => Editor.Execute(commandId);
                menu.Items.Add(item);
            }

            var presets = new MenuItem { Header = Strings.Palette_Presets };
            foreach (PalettePreset preset in Palettes.Presets)
            {
                // The header shows the preset's colour count, for example "Name (16)".
                var item = new MenuItem { Header = $"{preset.Name} ({preset.Colors.Length})" };
                PalettePreset captured = preset;
                item.Click += (_, _) => EditorCommands.SetPalette(Editor, captured.Colors, Strings.History_LoadPalette);
                presets.Items.Add(item);
            }
            menu.Items.Add(presets);

            AddCommand("palette.load");
            AddCommand("palette.save");
            menu.Items.Add(new Separator());
            AddCommand("palette.fromSprite");
            AddCommand("palette.remapSprite");
            menu.Items.Add(new Separator());
            AddCommand("palette.sortHue");
            AddCommand("palette.sortBrightness");
            AddCommand("palette.sortSaturation");
            AddCommand("palette.reverse");
            menu.Items.Add(new Separator());
            AddCommand("palette.ramp");
            AddCommand("palette.lock");
            AddCommand("palette.removeUnused");
            return menu;
        }

        private ContextMenu SwatchMenu(int index)
        {
            var menu = new ContextMenu();

            void Add(string header, Action click)
            {
                // Items are disabled when there is no sprite at the time the menu is built.
                var item = new MenuItem { Header = header, IsEnabled = Sprite is not null };
                item.Click += (_, _) => click();
                menu.Items.Add(item);
            }

            Add(Strings.Palette_EditColor, () => EditorCommands.EditPaletteColor(Editor, index));
            Add(Strings.Palette_ReplaceWithForeground, () => EditorCommands.ReplacePaletteColor(Editor, index, Editor.ForegroundColor));
            // The colour is read when the item is clicked, not when the menu is built.
            Add(Strings.Palette_SelectPixels, () => EditorCommands.SelectByColor(Editor, Colors[index]));
            menu.Items.Add(new Separator());
            Add(Strings.Palette_RemoveColor, () => EditorCommands.RemovePaletteColor(Editor, index));
            return menu;
        }

        public override void Refresh()
        {
            IReadOnlyList<uint> colors = Colors;
            // The comparison is by value, so swatches and their handlers are recreated only when
            // the colours or their order change.
            if (_shown is null || !_shown.SequenceEqual(colors))
            {
                // The snapshot is a new collection, so later changes to the source list are still
                // detected.
                _shown = [.. colors];
                _swatches.Children.Clear();
                _items.Clear();
                for (int i = 0; i < colors.Count; i++)
                {
                    uint color = colors[i];
                    int index = i;
                    // A non-opaque colour is painted on the inner border over a checker
                    // background, so its transparency shows; an opaque colour fills the outer
                    // border directly.
                    bool opaque = Argb.A(color) == 255;
                    var swatch = new Border
                    {
                        Width = SwatchSize,
                        Height = SwatchSize,
                        Background = opaque ? Ui.Brush(color) : Ui.Checker(0xFFFFFFFF, 0xFFC8C8C8, 4),
                        BorderThickness = new Thickness(1),
                        Child = new Border
                        {
                            Background = opaque ? null : Ui.Brush(color),
                            BorderThickness = new Thickness(1),
                        },
                    };
                    ToolTip.SetTip(swatch, $"{index}: #{Argb.ToHex(color)}" + Environment.NewLine + Strings.Palette_SwatchTip);

                    swatch.PointerPressed += (_, e) =>
                    {
                        PointerPointProperties props = e.GetCurrentPoint(swatch).Properties;
                        if (props.IsLeftButtonPressed)
                        {
                            // A double click without a sprite falls through to the plain pick. The
                            // first click of a double click has already set the foreground colour
                            // and armed a drag.
                            if (e.ClickCount == 2 && Sprite is not null)
                            {
                                EditorCommands.EditPaletteColor(Editor, index);
                            }
                            else
                            {
                                Editor.ForegroundColor = color;
                                if (Sprite is not null)
                                {
                                    // A drag is armed only with a sprite, because the reorder
                                    // writes the sprite's palette. Capturing the pointer keeps
                                    // move and release events on this swatch even outside it.
                                    _dragIndex = index;
                                    _dropIndex = -1;
                                    _dragStart = e.GetPosition(_swatches);
                                    e.Pointer.Capture(swatch);
                                }
                            }
                        }
                        else if (props.IsRightButtonPressed && e.KeyModifiers.HasFlag(KeyModifiers.Control))
                        {
                            SwatchMenu(index).Open(swatch);
                        }
                        else if (props.IsRightButtonPressed)
                        {
                            Editor.BackgroundColor = color;
                        }
                        else if (props.IsMiddleButtonPressed)
                        {
                            SwatchMenu(index).Open(swatch);
                        }
                        // Every press is marked handled, including presses that match no branch.
                        e.Handled = true;
                    };

                    swatch.PointerMoved += (_, e) =>
                    {
                        if (_dragIndex < 0)
                            return;
                        Point position = e.GetPosition(_swatches);
                        // Movement under 4 pixels on both axes is ignored only until a drop slot
                        // exists; after that, any move re-evaluates the slot.
                        if (_dropIndex < 0 && Math.Abs(position.X - _dragStart.X) < 4 && Math.Abs(position.Y - _dragStart.Y) < 4)
                            return;
                        int drop = DropIndex(position);
                        if (drop == _dropIndex)
                            return;
                        _dropIndex = drop;
                        // All borders are reset first, then only the current target gets the
                        // accent border.
                        RefreshSelection();
                        if (_dropIndex >= 0 && _dropIndex < _items.Count)
                            _items[_dropIndex].Swatch.BorderBrush = PhotoEditorTheme.AccentBorderBrush;
                    };

                    swatch.PointerReleased += (_, e) =>
                    {
                        int from = _dragIndex;
                        int to = _dropIndex;
                        // Drag state is cleared before capture is released, so the
                        // PointerCaptureLost handler sees no drag and returns early.
                        _dragIndex = _dropIndex = -1;
                        e.Pointer.Capture(null);
                        if (from >= 0 && to >= 0 && from != to && Sprite is not null)
                        {
                            // Example with [A,B,C,D]: from 0 to 2 removes A to give [B,C,D], then
                            // inserts at 2 to give [B,C,A,D]. From 3 to 1 gives [A,D,B,C]. Either
                            // way the moved colour lands on the target slot.
                            List<uint> palette = Sprite.Palette.ToList();
                            uint moved = palette[from];
                            palette.RemoveAt(from);
                            palette.Insert(Math.Clamp(to, 0, palette.Count), moved);
                            EditorCommands.SetPalette(Editor, palette, Strings.History_ReorderPalette);
                            return;
                        }
                        // A click without a drag, or a drop on the same slot, only clears the
                        // accent border.
                        RefreshSelection();
                    };

                    // Losing capture for any other reason cancels an armed drag and restores
                    // borders.
                    swatch.PointerCaptureLost += (_, _) =>
                    {
                        if (_dragIndex < 0)
                            return;
                        _dragIndex = _dropIndex = -1;
                        RefreshSelection();
                    };

                    _items.Add((swatch, color));
                    _swatches.Children.Add(swatch);
                }
            }

            // This runs on every Refresh, so lock-state changes show even when the swatches are
            // not rebuilt.
            _count.Text = string.Format(Strings.Palette_Count, colors.Count) + (Editor.Settings.LockToPalette ? "  ·  " + Strings.Palette_Locked : string.Empty);
            RefreshSelection();
        }

        /// <summary>
        /// Treats the swatches as a uniform grid of SwatchSize cells starting at the first swatch,
        /// with the column count taken from the panel width. Example: width 130 gives 6 columns,
        /// and a point 45 right and 25 below the first swatch gives column 2, row 1, so slot 8. The
        /// result is clamped to the last swatch. Points left of or above the grid map to column 0
        /// or row 0.
        /// </summary>
        private int DropIndex(Point p)
        {
            if (_items.Count == 0)
                return -1;
            Rect first = _items[0].Swatch.Bounds;
            int columns = Math.Max(1, (int)Math.Floor(_swatches.Bounds.Width / SwatchSize));
            int column = Math.Clamp((int)Math.Floor((p.X - first.X) / SwatchSize), 0, columns - 1);
            int row = Math.Max(0, (int)Math.Floor((p.Y - first.Y) / SwatchSize));
            return Math.Clamp(row * columns + column, 0, _items.Count - 1);
        }

        /// <summary>
        /// The foreground match gets a white outer and black inner border, and the background match
        /// the reverse. Foreground wins when both colours are equal. Every swatch holding a
        /// matching colour is highlighted, so duplicates all light up.
        /// </summary>
        public void RefreshSelection()
        {
            foreach ((Border swatch, uint color) in _items)
            {
                bool isForeground = color == Editor.ForegroundColor;
                bool isBackground = color == Editor.BackgroundColor;
                swatch.BorderBrush = isForeground ? Brushes.White : isBackground ? Brushes.Black : Ui.Gutter;
                if (swatch.Child is Border inner)
                    inner.BorderBrush = isForeground ? Brushes.Black : isBackground ? Brushes.White : Brushes.Transparent;
            }
        }
    }
}
