/*
 * Builds the layers panel, which has three parts. A header holds a blend-mode combo, opacity and
 * fill percentage boxes, and lock toggles bound to the active layer. The middle is a scrolling
 * list with one row per layer, in GetLayerListTopDown order and indented by depth. A footer holds
 * icon buttons that call EditorCommands. Refresh rebuilds the header and every row. RefreshHeader
 * and SelectLayer restyle in place, using the _updating flag so that writing values into controls
 * does not fire commits. Rows handle visibility, mask and thumbnail clicks, modifier-key
 * selection, and drag-to-reorder or drag-to-trash through shared drag fields.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI.Theme;
using SkiaSharp;
using System.Runtime.CompilerServices;
using VelveVik.PhotoEditor.UI.Dialogs;
using SelectionMode = VelveVik.PhotoEditor.Imaging.SelectionMode;

namespace VelveVik.PhotoEditor.UI.Panels;

/// <summary>
/// Registered under the id "layers". Every edit made from this panel is finished with Editor.Commit
/// and a localized label.
/// </summary>
public sealed class LayersPanel : EditorPanel
{
    /// <summary>
    /// Shared by CreateRow and ApplySelectionVisuals, so newly built rows and restyled rows get the
    /// same highlight.
    /// </summary>
    private static readonly IBrush SelectedBrush = new SolidColorBrush(Color.FromRgb(75, 75, 75));
    /// <summary>
    /// Default thumbnail frame, used whenever the thumbnail or mask is not the highlighted target.
    /// </summary>
    private static readonly IBrush ThumbFrame = new SolidColorBrush(Color.FromRgb(26, 26, 26));

    /// <summary>
    /// Holds one Border per layer, with the layer in its Tag. UpdateDrop relies on that Tag to map
    /// a pointer position back to a layer.
    /// </summary>
    private readonly StackPanel _list = new();
    private readonly ComboBox _blend;
    private readonly NumericUpDown _opacity;
    private readonly NumericUpDown _fill;
    private readonly StackPanel _locks;
    private readonly Border _dropIndicator;
    /// <summary>
    /// True while code writes into the header controls. The blend, opacity and fill handlers check
    /// it and return instead of committing those programmatic values.
    /// </summary>
    private bool _updating;
    /// <summary>
    /// Set on a left press in a row and cleared by EndDrag. A non-null value means a drag may be
    /// starting.
    /// </summary>
    private Layer? _dragLayer;
    /// <summary>
    /// Press position relative to the panel, compared against later moves for the 6-pixel
    /// threshold.
    /// </summary>
    private Point _dragStart;
    private bool _dragging;
    /// <summary>
    /// Current drop target and zone: 0 is above the target, 1 is below it, and 2 is into a group.
    /// It is null when no row is under the pointer.
    /// </summary>
    private (Layer Target, int Zone)? _drop;
    private bool _overTrash;
    private readonly Button _trash;
    /// <summary>
    /// Maps each displayed layer to the controls that ApplySelectionVisuals restyles. Refresh
    /// clears it together with _list so the two stay in step.
    /// </summary>
    private readonly Dictionary<Layer, RowParts> _rows = new();

    public override string Id => "layers";

    public override string Title => Localization.Strings.EditorCommands_Layers;

    /// <summary>
    /// Integer percentages from 0 to 100. The handlers divide by 100 to get the layer's 0–1 value,
    /// so 75 becomes 0.75f.
    /// </summary>
    private static NumericUpDown PercentBox() => new()
    {
        Minimum = 0,
        Maximum = 100,
        Increment = 1,
        FormatString = "0",
        Width = 42,
        ShowButtonSpinner = false,
    };

    public LayersPanel(PhotoEditorWindow editor)
        : base(editor)
    {
        _blend = new ComboBox { MinWidth = 110, HorizontalAlignment = HorizontalAlignment.Stretch };

        // PassThrough is listed first, ahead of the regular layer modes. Each item carries its
        // mode in Tag for the handler and for RefreshHeader's lookup.
        foreach (LayerBlendMode mode in BlendModes.LayerModes.Prepend(LayerBlendMode.PassThrough))
        {
            _blend.Items.Add(
                new ComboBoxItem
                {
                    Content = BlendModes.GetName(mode),
                    Tag = mode,
                });
        }

        _blend.SelectionChanged += (_, _) =>
        {
            // PassThrough is applied only to group layers. Picking it for any other layer returns
            // without changing the layer or committing.
            if (_updating
                || Doc?.ActiveLayer is not Layer layer
                || _blend.SelectedItem is not ComboBoxItem { Tag: LayerBlendMode mode }
                || (mode == LayerBlendMode.PassThrough && layer is not GroupLayer))
            {
                return;
            }
            layer.BlendMode = mode;
            Editor.Commit(Localization.Strings.LayersPanel_BlendingChange);
        };

        _opacity = PercentBox();
        _opacity.ValueChanged += (_, e) =>
        {
            // NewValue is null when the box is cleared. That case is ignored, so the layer keeps
            // its previous opacity.
            if (_updating || Doc?.ActiveLayer is not Layer layer || !e.NewValue.HasValue)
            {
                return;
            }
            layer.Opacity = (float)e.NewValue!.Value / 100f;
            Editor.Commit(Localization.Strings.LayersPanel_OpacityChange);
        };

        _fill = PercentBox();
        _fill.ValueChanged += (_, e) =>
        {
            if (_updating || Doc?.ActiveLayer is not Layer layer || !e.NewValue.HasValue)
            {
                return;
            }
            layer.FillOpacity = (float)e.NewValue!.Value / 100f;
            Editor.Commit(Localization.Strings.LayersPanel_FillOpacityChange);
        };

        // Refilled by RefreshHeader with one button per lock kind for the current active layer.
        _locks = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 0 };

        // A 2-pixel accent line shown during a drag. Hit testing is off so it never intercepts
        // pointer events meant for the rows under it.
        _dropIndicator = new Border
        {
            Height = 2,
            Background = PhotoEditorTheme.AccentBorderBrush,
            IsVisible = false,
            IsHitTestVisible = false,
        };

        StackPanel panelChildren = new() { Spacing = 5, Margin = new Thickness(8, 6, 8, 6) };
        Grid upperFrame;
        TextBlock opacityLabel;
        TextBlock opacityPercent;
        Grid optionsRow;
        TextBlock lockLabel;
        TextBlock fillLabel;
        TextBlock fillPercent;
        StackPanel newLayers;
        Button newFillOrAdjustmentButton;
        // The blend combo has no column set, so it sits in the star column 0 and stretches. The
        // label, box and % sign take the Auto columns.
        upperFrame = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
            ColumnSpacing = 4,
        };
        opacityLabel = EditorPanel.Text(Localization.Strings.EditorCommands_OpacityColon, 12);
        opacityPercent = new TextBlock { Text = "%" }.Class("dim");
        opacityPercent.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(opacityLabel, 1);
        Grid.SetColumn(_opacity, 2);
        Grid.SetColumn(opacityPercent, 3);
        upperFrame.Children.Add(_blend);
        upperFrame.Children.Add(opacityLabel);
        upperFrame.Children.Add(_opacity);
        upperFrame.Children.Add(opacityPercent);
        panelChildren.Children.Add(upperFrame);

        // Lock buttons fill the star column between the "Lock" label and the fill controls.
        optionsRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto"), ColumnSpacing = 4 };
        lockLabel = EditorPanel.Text(Localization.Strings.LayersPanel_LockColon, 12);
        fillLabel = EditorPanel.Text(Localization.Strings.PropertiesPanel_FillColon, 12);
        fillPercent = new TextBlock { Text = "%" }.Class("dim");
        fillPercent.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(_locks, 1);
        Grid.SetColumn(fillLabel, 2);
        Grid.SetColumn(_fill, 3);
        Grid.SetColumn(fillPercent, 4);
        optionsRow.Children.Add(lockLabel);
        optionsRow.Children.Add(_locks);
        optionsRow.Children.Add(fillLabel);
        optionsRow.Children.Add(_fill);
        optionsRow.Children.Add(fillPercent);
        panelChildren.Children.Add(optionsRow);

        newLayers = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(4, 2),
        };

        newLayers.Children.Add(EditorPanel.IconButton("photo-editor/link", Localization.Strings.LayersPanel_LinkTip, () => EditorCommands.ToggleLinkLayers(Editor)));
        newLayers.Children.Add(EditorPanel.IconButton("photo-editor/effects", Localization.Strings.LayersPanel_AddLayerStyleTip, () => EditorCommands.LayerStyle(Editor)));
        // The mask mode is chosen at click time: RevealSelection when the document has a
        // selection, otherwise RevealAll.
        newLayers.Children.Add(EditorPanel.IconButton("photo-editor/mask", Localization.Strings.LayersPanel_AddLayerMaskTip, () => EditorCommands.AddMask(Editor, Doc?.Selection != null ? MaskMode.RevealSelection : MaskMode.RevealAll)));
        // The click action does nothing; the button's Flyout shows the fill/adjustment menu
        // instead.
        newFillOrAdjustmentButton = EditorPanel.IconButton("photo-editor/adjustment", Localization.Strings.LayersPanel_NewFillOrAdjustmentTip, () => { });
        newFillOrAdjustmentButton.Flyout = EditorCommands.CreateAdjustmentFlyout(Editor);
        newLayers.Children.Add(newFillOrAdjustmentButton);
        newLayers.Children.Add(EditorPanel.IconButton("photo-editor/folder", Localization.Strings.LayersPanel_NewGroupTip, () => EditorCommands.NewGroup(Editor)));
        newLayers.Children.Add(EditorPanel.IconButton("photo-editor/new-layer", Localization.Strings.LayersPanel_NewLayerTip, () => EditorCommands.NewLayer(Editor)));
        // Kept in a field because the drag code hit-tests its bounds and toggles its "checked"
        // class while a row is over it.
        _trash = EditorPanel.IconButton("photo-editor/trash", Localization.Strings.LayersPanel_DeleteLayerTip, () => EditorCommands.DeleteLayers(Editor));
        newLayers.Children.Add(_trash);

        // The list and the indicator canvas share one grid cell. Row bounds measured in _list
        // therefore line up with positions on the overlay canvas.
        Grid listHost = new();
        listHost.Children.Add(_list);
        listHost.Children.Add(new Canvas { IsHitTestVisible = false, Children = { _dropIndicator } });

        // The last child of the DockPanel, the scroll viewer, fills the space left between the
        // header border and the footer.
        DockPanel dock = new();
        Border upperFrameBorder = new()
        {
            Child = panelChildren,
            BorderBrush = new SolidColorBrush(Color.FromRgb(40, 40, 40)),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        Border bottomFrame = new()
        {
            Child = newLayers,
            BorderBrush = new SolidColorBrush(Color.FromRgb(40, 40, 40)),
            BorderThickness = new Thickness(0, 1, 0, 0),
        };
        DockPanel.SetDock(upperFrameBorder, Dock.Top);
        DockPanel.SetDock(bottomFrame, Dock.Bottom);
        dock.Children.Add(upperFrameBorder);
        dock.Children.Add(bottomFrame);
        dock.Children.Add(new ScrollViewer
        {
            Content = listHost,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Background = new SolidColorBrush(Color.FromRgb(43, 43, 43)),
        });

        Content = dock;
    }

    /// <summary>
    /// The "checked" class shows the lock state when the button is built. A click flips the flag
    /// through toggle and then commits. The button's look changes only when RefreshHeader builds
    /// new lock buttons.
    /// </summary>
    private Button LockButton(string tip, bool active, Action toggle, string icon)
    {
        Button button = new Button
        {
            Content = new IconView(icon, 16),
            Width = 24,
            Height = 22,
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center
        }.Class("icon");
        button.Classes.Set("checked", active);
        ToolTip.SetTip(button, tip);
        button.Click += (_, _) =>
        {
            toggle();
            Editor.Commit(Localization.Strings.LayersPanel_ChangeLayerLock);
        };
        return button;
    }

    /// <summary>
    /// Updates the header, then throws away and rebuilds every row. Expander clicks and any
    /// external caller go through this full rebuild.
    /// </summary>
    public override void Refresh()
    {
        RefreshHeader();
        _updating = true;
        _list.Children.Clear();
        _rows.Clear();

        PhotoDocument? doc = Doc;
        if (doc != null)
        {
            // Depth from the layer list becomes the row's indent in CreateRow.
            foreach ((Layer layer, int depth) in doc.GetLayerListTopDown())
            {
                _list.Children.Add(CreateRow(doc, layer, depth));
            }
        }

        _updating = false;
    }

    /// <summary>
    /// Re-creates the lock buttons on every call, so their toggle lambdas capture the current
    /// active layer rather than a stale one.
    /// </summary>
    private void RefreshHeader()
    {
        _updating = true;
        _locks.Children.Clear();

        PhotoDocument? doc = Doc;
        Layer? active = doc?.ActiveLayer;
        // With no document the whole panel is disabled. The header controls then keep whatever
        // values they last showed.
        IsEnabled = doc != null;
        if (active != null)
        {
            // FirstOrDefault yields null if no item matches, which clears the combo selection.
            _blend.SelectedItem = _blend.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (LayerBlendMode)i.Tag! == active.BlendMode);
            // Rounded to whole percent; an opacity of 0.333 shows as 33.
            _opacity.Value = (decimal)System.Math.Round(active.Opacity * 100f);
            _fill.Value = (decimal)System.Math.Round(active.FillOpacity * 100f);
            _locks.Children.Add(LockButton(Localization.Strings.LayersPanel_LockTransparentPixels, active.LockTransparency,
                () => active.LockTransparency = !active.LockTransparency, "photo-editor/lock-transparency"));
            _locks.Children.Add(LockButton(Localization.Strings.LayersPanel_LockImagePixels, active.LockPixels,
                () => active.LockPixels = !active.LockPixels, "photo-editor/lock-pixels"));
            _locks.Children.Add(LockButton(Localization.Strings.LayersPanel_LockPosition, active.LockPosition,
                () => active.LockPosition = !active.LockPosition, "photo-editor/lock-position"));
            _locks.Children.Add(LockButton(Localization.Strings.LayersPanel_LockAll, active.LockAll,
                () => active.LockAll = !active.LockAll, "photo-editor/lock"));
        }

        _updating = false;
    }

    private Control CreateRow(PhotoDocument doc, Layer layer, int depth)
    {
        // A layer counts as selected when it is the active layer or its id is in SelectedLayerIds;
        // IsSelected applies the same rule.
        bool selected = layer == doc.ActiveLayer || doc.SelectedLayerIds.Contains(layer.Id);
        Border row = new()
        {
            Background = selected ? SelectedBrush : Brushes.Transparent,
            BorderBrush = new SolidColorBrush(Color.FromRgb(36, 36, 36)),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Tag = layer,
            Height = 38,
        };

        // Columns: a fixed 28-pixel eye cell, auto-sized thumbnails, a star column for the name,
        // and auto-sized badges.
        Grid grid = new() { ColumnDefinitions = new ColumnDefinitions("28,Auto,*,Auto") };
        Border visibility = new()
        {
            Width = 28,
            Background = Brushes.Transparent,
            BorderBrush = new SolidColorBrush(Color.FromRgb(36, 36, 36)),
            BorderThickness = new Thickness(0, 0, 1, 0),
            Child = layer.Visible ? new IconView("photo-editor/eye", 16) : null,
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        ToolTip.SetTip(visibility, Localization.Strings.LayersPanel_ToggleVisibilityTip);
        visibility.PointerPressed += (_, e) =>
        {
            // Marked handled so the row's own press handler does not also select the layer or
            // start a drag from an eye click.
            e.Handled = true;
            if (e.KeyModifiers.HasFlag(KeyModifiers.Alt))
            {
                // alt-click solos the layer among its siblings
                List<Layer> siblings = doc.AllLayers.Where(l => l.Parent == layer.Parent && l != layer).ToList();
                // True only when the layer is already soloed, meaning it is visible and every
                // sibling is hidden; then siblings are shown again. If siblings A and B are
                // visible, this is false and both are hidden; a second alt-click sees them hidden
                // and shows them. With no siblings, All returns true, and the loop does nothing.
                bool soloOthers = siblings.All(l => !l.Visible) && layer.Visible;
                foreach (Layer sibling in siblings)
                {
                    sibling.Visible = soloOthers;
                }
                // After an alt-click the clicked layer ends up visible in both branches.
                layer.Visible = true;
            }
            else
            {
                layer.Visible = !layer.Visible;
            }
            // The label follows the layer's final visibility, so a solo reads as "show".
            Editor.Commit(layer.Visible ? Localization.Strings.LayersPanel_ShowLayer : Localization.Strings.LayersPanel_HideLayer);
        };
        grid.Children.Add(visibility);

        StackPanel thumbColumn = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(6 + depth * 16, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(thumbColumn, 1);

        if (layer.IsClipped)
        {
            thumbColumn.Children.Add(new IconView("photo-editor/clipping-mask", 12));
        }
        GroupLayer? group = layer as GroupLayer;
        if (group != null)
        {
            Button expander = new Button
            {
                Content = new IconView(group.Expanded ? "photo-editor/chevron-down" : "photo-editor/chevron-right", 10),
                Padding = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Center,
            }.Class("icon");
            // Flips the group's Expanded flag and rebuilds the whole list, which also redraws the
            // chevron.
            expander.Click += (_, _) =>
            {
                group.Expanded = !group.Expanded;
                Refresh();
            };
            thumbColumn.Children.Add(expander);
        }

        // Pixel content / mask thumbnail.
        bool editingMask = doc.EditingMask && layer == doc.ActiveLayer;
        // Artboard groups are tested before plain groups so they get the artboard icon. Only
        // layers matching none of the types get a pixel thumbnail.
        Control content = group is { IsArtboard: true } ? new IconView("photo-editor/artboard", 20)
            : group != null ? new IconView("photo-editor/folder", 16)
            : layer is TextLayer ? new IconView("photo-editor/horizontal-type", 20)
            : layer is AdjustmentLayer ? new IconView("photo-editor/adjustment", 16)
            : CreateThumbnail(doc, layer);

        // Icon content sits in a 26-pixel box without a frame. Pixel thumbnails get 32 pixels with
        // a 1-pixel frame that shows selection.
        bool showsIcon = layer is GroupLayer or TextLayer or AdjustmentLayer;
        Border contentBorder = new()
        {
            Width = showsIcon ? 26 : 32,
            Height = showsIcon ? 26 : 32,
            BorderThickness = new Thickness(showsIcon ? 0 : 1),
            BorderBrush = selected && !editingMask ? Brushes.White : ThumbFrame,
            Child = content,
            Cursor = new Cursor(StandardCursorType.Hand),
            VerticalAlignment = VerticalAlignment.Center,
        };
        ToolTip.SetTip(contentBorder, "Ctrl-click loads the layer transparency as a selection");
        contentBorder.PointerPressed += (_, e) =>
        {
            // Ctrl-click loads the layer's transparency as a selection. Shift makes it Add and Alt
            // makes it Subtract, with Shift taking precedence when both are held; otherwise it is
            // Replace.
            if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
            {
                EditorCommands.LoadLayerTransparency(Editor, layer,
                    e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? SelectionMode.Add
                    : e.KeyModifiers.HasFlag(KeyModifiers.Alt) ? SelectionMode.Subtract : SelectionMode.Replace);
                e.Handled = true;
                return;
            }

            // A plain click is left unhandled, so it bubbles on to the row's handler. EditingMask
            // is cleared first so the pixel content becomes the edit target.
            doc.EditingMask = false;
        };
        thumbColumn.Children.Add(contentBorder);

        Border? maskBorder = null;
        // The mask thumbnail appears only for layers with a mask. It is dimmed to 0.4 opacity
        // while the mask is disabled.
        if (layer.Mask != null)
        {
            thumbColumn.Children.Add(new IconView("photo-editor/link", 12));
            maskBorder = new Border
            {
                Width = 32,
                Height = 32,
                BorderThickness = new Thickness(1),
                BorderBrush = editingMask ? Brushes.White : ThumbFrame,
                Opacity = layer.MaskEnabled ? 1 : 0.4,
                Child = new Image { Source = MaskThumbnail(layer.Mask) },
                VerticalAlignment = VerticalAlignment.Center,
            };
            ToolTip.SetTip(maskBorder, Localization.Strings.LayersPanel_MaskThumbnailTip);
            // Shift toggles the mask on or off; Ctrl loads a clone of the mask as the selection.
            // Any other click makes this the active layer with mask editing on. The event is
            // always handled, so the row's SelectLayer, which resets EditingMask to false, does
            // not run afterwards.
            maskBorder.PointerPressed += (_, e) =>
            {
                if (e.KeyModifiers.HasFlag(KeyModifiers.Shift))
                {
                    layer.MaskEnabled = !layer.MaskEnabled;
                    Editor.Commit(layer.MaskEnabled
                        ? Localization.Strings.EditorCommands_EnableLayerMask
                        : Localization.Strings.EditorCommands_DisableLayerMask);
                }
                else if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
                {
                    doc.SetSelection(layer.Mask.Clone());
                    Editor.Commit(Localization.Strings.EditorCommands_LoadSelection);
                }
                else
                {
                    doc.ActiveLayer = layer;
                    doc.EditingMask = true;
                    Editor.RefreshPanels();
                }

                e.Handled = true;
            };
            thumbColumn.Children.Add(maskBorder);
        }

        grid.Children.Add(thumbColumn);

        // Background layers are shown in italics. Names of layers that are not effectively visible
        // are dimmed to 0.55.
        TextBlock name = new()
        {
            Text = layer.Name,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 4, 0),
            FontStyle = layer.IsBackground ? FontStyle.Italic : FontStyle.Normal,
            Foreground = selected ? Brushes.White : new SolidColorBrush(Color.FromRgb(208, 208, 208)),
            Opacity = layer.IsEffectivelyVisible ? 1 : 0.55,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(name, 2);
        grid.Children.Add(name);

        StackPanel badges = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // A LinkId of 0 means the layer is unlinked, so no link badge is shown.
        if (layer.LinkId != 0)
        {
            badges.Children.Add(new IconView("photo-editor/link", 12));
        }
        if (layer.Style?.HasAny ?? false)
        {
            badges.Children.Add(new IconView("photo-editor/effects", 12));
        }
        if (layer is SmartObjectLayer)
        {
            badges.Children.Add(new IconView("photo-editor/smart-object", 12));
        }
        // Any single lock flag is enough to show the badge; CreateLockBadge picks the tooltip.
        if (layer.LockAll || layer.LockPixels || layer.LockPosition || layer.LockTransparency)
        {
            badges.Children.Add(CreateLockBadge(doc, layer));
        }
        Grid.SetColumn(badges, 3);
        grid.Children.Add(badges);

        row.Child = grid;
        // Registered after the row is built, so ApplySelectionVisuals can later reach these exact
        // controls.
        _rows[layer] = new RowParts(row, name, contentBorder, maskBorder);
        row.PointerPressed += (_, e) =>
        {
            // A right-click keeps an existing multi-selection. The layer is reselected alone only
            // if it was not already selected, and then the menu opens on the row.
            if (e.GetCurrentPoint(row).Properties.IsRightButtonPressed)
            {
                if (!IsSelected(doc, layer))
                {
                    SelectLayer(doc, layer, KeyModifiers.None);
                }

                ShowContextMenu(row);
                e.Handled = true;
                return;
            }

            // A double-click opens the rename prompt without awaiting it and does not arm a drag.
            if (e.ClickCount >= 2)
            {
                _ = Rename(layer);
                return;
            }

            // The press selects first, then arms a possible drag. Capturing the pointer keeps move
            // and release events coming to this row after the pointer leaves it.
            SelectLayer(doc, layer, e.KeyModifiers);
            _dragLayer = layer;
            _dragStart = e.GetPosition(this);
            _dragging = false;
            e.Pointer.Capture(row);
        };
        row.PointerMoved += (_, e) =>
        {
            if (_dragLayer == null)
            {
                return;
            }

            Point now = e.GetPosition(this);
            // Until the pointer has moved 6 pixels vertically from the press point, the gesture
            // still counts as a click.
            if (!_dragging && System.Math.Abs(now.Y - _dragStart.Y) < 6)
            {
                return;
            }

            _dragging = true;
            // The pointer position is taken in the trash button's own coordinates and tested
            // against a rectangle of the button's size at the origin.
            SetOverTrash(new Rect(_trash.Bounds.Size).Contains(e.GetPosition(_trash)));
            if (_overTrash)
            {
                _drop = null;
                _dropIndicator.IsVisible = false;
            }
            else
            {
                UpdateDrop(e.GetPosition(_list));
            }
        };
        row.PointerReleased += (_, e) =>
        {
            // The drag state is copied into locals before EndDrag clears it. A press that never
            // crossed the threshold leaves dragged null and does nothing more.
            Layer? dragged = _dragging ? _dragLayer : null;
            bool trash = _overTrash;
            (Layer Target, int Zone)? drop = _drop;
            EndDrag();
            e.Pointer.Capture(null);

            if (dragged is null)
            {
                return;
            }

            if (trash)
            {
                // DeleteLayers receives only the editor, not the dragged layer. The dragged layer
                // was made selected when it was pressed.
                EditorCommands.DeleteLayers(Editor);
            }
            else if (drop is { Target: { } target, Zone: var zone })
            {
                EditorCommands.MoveLayer(Editor, dragged, target, zone);
            }
        };
        // Losing capture ends the drag without moving or deleting anything.
        row.PointerCaptureLost += (_, _) => EndDrag();
        return row;
    }

    /// <summary>
    /// The transparent background makes the whole badge area clickable. Only background raster
    /// layers get the hand cursor and the click that selects the layer and runs
    /// "layer.fromBackground".
    /// </summary>
    private Border CreateLockBadge(PhotoDocument doc, Layer layer)
    {
        Border badge = new()
        {
            Child = new IconView("photo-editor/lock", 16),
            Background = Brushes.Transparent
        };
        // LockAll gives the fully-locked tooltip; any other lock combination gives the partial
        // one.
        ToolTip.SetTip(badge, layer.LockAll ? Localization.Strings.LayersPanel_FullyLockedTip : Localization.Strings.LayersPanel_PartiallyLockedTip);
        if (layer is RasterLayer && layer.IsBackground)
        {
            badge.Cursor = new Cursor(StandardCursorType.Hand);
            badge.PointerPressed += (_, e) =>
            {
                // Only the left button converts the layer. Other buttons return unhandled and fall
                // through to the row.
                if (!e.GetCurrentPoint(badge).Properties.IsLeftButtonPressed)
                {
                    return;
                }
                e.Handled = true;
                SelectLayer(doc, layer, KeyModifiers.None);
                Editor.Execute("layer.fromBackground");
            };
        }
        return badge;
    }

    /// <summary>
    /// ConditionalWeakTable compares keys by reference and holds them weakly. An entry lives only
    /// as long as its surface and does not keep the surface alive.
    /// </summary>
    private static readonly ConditionalWeakTable<PixelSurface, CachedThumb> LayerThumbs = new();
    private static readonly ConditionalWeakTable<PixelSurface, CachedThumb> MaskThumbs = new();
    /// <summary>
    /// For layer thumbnails, Key is (offset X, offset Y, document width, document height). Mask
    /// entries store default because they do not check a key.
    /// </summary>
    private sealed record CachedThumb((int, int, int, int) Key, Bitmap Image);

    /// <summary>
    /// Only frozen masks are cached; any other mask gets a new 30-pixel bitmap on each call. A
    /// cached mask entry is reused without a key check.
    /// </summary>
    private static Bitmap MaskThumbnail(PixelSurface mask)
    {
        // Frozen masks are cached by identity so a fresh Bitmap
        // isn't allocated on every refresh.
        if (mask.Frozen && MaskThumbs.TryGetValue(mask, out CachedThumb hit))
        {
            return hit.Image;
        }
        using SKBitmap map = BitmapHelper.MaskThumbnail(mask, 30);
        Bitmap image = BitmapHelper.ToAvalonia(map)!;
        if (mask.Frozen)
        {
            MaskThumbs.AddOrUpdate(mask, new CachedThumb(default, image));
        }
        return image;
    }

    /// <summary>
    /// Thumbnails of frozen raster surfaces are cached per surface. The cache is rebuilt when the
    /// layer offset or document size changes the key, for example after a move. All other layers
    /// render a fresh 34-pixel thumbnail. Any exception yields an empty Border, so one failing
    /// layer still gets a row.
    /// </summary>
    private Control CreateThumbnail(PhotoDocument doc, Layer layer)
    {
        try
        {
            if (layer is RasterLayer raster
                && raster.Surface is { Frozen: true } surface)
            {
                (int, int, int, int) key = (raster.Offset.X, raster.Offset.Y,
                    doc.Width, doc.Height);
                if (!LayerThumbs.TryGetValue(surface, out CachedThumb? cached)
                    || cached.Key != key)
                {
                    using SKBitmap fresh = BitmapHelper.LayerThumbnail(doc, layer, 34);
                    cached = new CachedThumb(key, BitmapHelper.ToAvalonia(fresh)!);
                    LayerThumbs.AddOrUpdate(surface, cached);
                }
                return new Image { Source = cached.Image, Stretch = Stretch.Uniform };
            }
            using SKBitmap map = BitmapHelper.LayerThumbnail(doc, layer, 34);
            return new Image { Source = BitmapHelper.ToAvalonia(map)!, Stretch = Stretch.Uniform };
        }
        catch (System.Exception)
        {
            return new Border();
        }
    }

    /// <summary>
    /// Clears every drag field, hides the indicator and unhighlights the trash. It is called on
    /// release and on capture loss.
    /// </summary>
    private void EndDrag()
    {
        _dragLayer = null;
        _dragging = false;
        _drop = null;
        _dropIndicator.IsVisible = false;
        SetOverTrash(false);
    }

    /// <summary>
    /// The trash button's "checked" class is kept in step with the flag.
    /// </summary>
    private void SetOverTrash(bool over)
    {
        _overTrash = over;
        _trash.Classes.Set("checked", over);
    }

    /// <summary>
    /// Position is in _list coordinates. The first row whose vertical span contains it, other than
    /// the dragged layer's own row, becomes the target. If no row matches, _drop stays null and the
    /// indicator stays hidden.
    /// </summary>
    private void UpdateDrop(Point position)
    {
        _drop = null;
        _dropIndicator.IsVisible = false;

        foreach (Control control in _list.Children)
        {
            if (control is not Border row || row.Tag is not Layer target || target == _dragLayer)
            {
                continue;
            }

            Rect bounds = row.Bounds;
            if (position.Y < bounds.Top || position.Y > bounds.Bottom)
            {
                continue;
            }

            // The divisor is at least 1, so a row with zero height cannot cause a division by
            // zero.
            double fraction = (position.Y - bounds.Top) / System.Math.Max(1, bounds.Height);
            // In a 38-pixel row, a point 10 pixels down has fraction 0.26, giving zone 0 (above).
            // A point 19 pixels down has fraction 0.5, giving zone 2 for a group and zone 1
            // (below) for any other layer. Only the middle 30–70% band of a group drops into it.
            int zone = target is GroupLayer && fraction > 0.3 && fraction < 0.7
                ? 2   // into a group
                : fraction < 0.5 ? 0 : 1;   // above / below
            _drop = (target, zone);

            _dropIndicator.Width = bounds.Width;
            Canvas.SetLeft(_dropIndicator, 0);
            // The line sits 1 pixel above the row's top edge or bottom edge, or across the row's
            // center for a drop into a group.
            Canvas.SetTop(_dropIndicator, zone == 1 ? bounds.Bottom - 1 : zone == 0 ? bounds.Top - 1 : bounds.Center.Y);
            _dropIndicator.IsVisible = true;
            return;
        }
    }

    private void SelectLayer(PhotoDocument doc, Layer layer, KeyModifiers modifiers)
    {
        // Ctrl toggles the clicked id: if Add finds it already present, it is removed. The
        // previous active layer's id is then added back so it stays selected. Ctrl-clicking the
        // active layer itself therefore leaves it selected.
        if (modifiers.HasFlag(KeyModifiers.Control))
        {
            if (!doc.SelectedLayerIds.Add(layer.Id))
            {
                doc.SelectedLayerIds.Remove(layer.Id);
            }
            if (doc.ActiveLayer != null)
            {
                doc.SelectedLayerIds.Add(doc.ActiveLayer.Id);
            }

            doc.ActiveLayer = layer;
        }
        else if (modifiers.HasFlag(KeyModifiers.Shift) && doc.ActiveLayer != null)
        {
            // Shift adds every layer between the active layer and the clicked one, in top-down
            // list order, to the existing set. If the active layer is not in the list, from is set
            // to to, so only the clicked layer is added.
            List<Layer> order = doc.GetLayerListTopDown().Select(x => x.Layer).ToList();
            int from = order.IndexOf(doc.ActiveLayer), to = order.IndexOf(layer);
            if (from < 0)
            {
                from = to;
            }
            for (int i = System.Math.Min(from, to); i <= System.Math.Max(from, to); i++)
            {
                doc.SelectedLayerIds.Add(order[i].Id);
            }

            doc.ActiveLayer = layer;
        }
        else
        {
            // A plain click replaces the selection with just this layer.
            doc.SelectedLayerIds.Clear();
            doc.SelectedLayerIds.Add(layer.Id);
            doc.ActiveLayer = layer;
        }

        // Every path ends by clearing mask editing and the active channel. Rows are restyled in
        // place rather than rebuilt, so the pressed row that captures the pointer next stays in
        // the tree.
        doc.EditingMask = false;
        doc.ActiveChannel = null;
        ApplySelectionVisuals(doc);
        RefreshHeader();
        // Other panels are refreshed, but not this one, which has already been updated above.
        Editor.RefreshPanelsExcept(this);
        Editor.RefreshOptions();
        Editor.Canvas.InvalidateOutline();
        Editor.InvalidateOverlay();
    }

    private static bool IsSelected(PhotoDocument doc, Layer layer) =>
        layer == doc.ActiveLayer || doc.SelectedLayerIds.Contains(layer.Id);

    /// <summary>
    /// Reapplies the same selected and mask-editing styling that CreateRow uses, for every row
    /// recorded in _rows.
    /// </summary>
    private void ApplySelectionVisuals(PhotoDocument doc)
    {
        foreach ((Layer layer, RowParts parts) in _rows)
        {
            bool selected = IsSelected(doc, layer);
            bool editingMask = doc.EditingMask && layer == doc.ActiveLayer;

            parts.Row.Background = selected ? SelectedBrush : Brushes.Transparent;
            parts.Name.Foreground = selected ? Brushes.White : new SolidColorBrush(Color.FromRgb(208, 208, 208));

            // Thumbnail frame mirrors selection, except while the mask is being edited
            parts.Thumbnail.BorderBrush = selected && !editingMask ? Brushes.White : ThumbFrame;
            if (parts.Mask is { } mask)
            {
                mask.BorderBrush = editingMask ? Brushes.White : ThumbFrame;
            }
        }
    }

    private async System.Threading.Tasks.Task Rename(Layer layer)
    {
        // The prompt starts with the current name. A null or whitespace-only answer, as on cancel,
        // leaves the name unchanged and commits nothing.
        string? name = await DialogBuilder.PromptAsync(Editor, Localization.Strings.EditorCommands_RenameLayer, Localization.Strings.EditorCommands_NameColon, layer.Name);
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        layer.Name = name;
        Editor.Commit(Localization.Strings.EditorCommands_RenameLayer);
    }

    private void ShowContextMenu(Control anchor)
    {
        // Each item runs its command id through Editor.Execute when clicked. Enabling and
        // availability checks are left to those commands.
        ContextMenu menu = new();

        void Item(string header, string commandId)
        {
            MenuItem item = new() { Header = header };
            item.Click += (_, _) => Editor.Execute(commandId);
            menu.Items.Add(item);
        }

        // The from-background item and its separator appear only when the active layer is a
        // background raster layer.
        if (Doc?.ActiveLayer is RasterLayer { IsBackground: true })
        {
            Item(Localization.Strings.EditorCommands_LayerFromBackground, "layer.fromBackground");
            menu.Items.Add(new Separator());
        }
        // The layer-properties item runs the "layer.rename" command.
        Item(Localization.Strings.LayersPanel_LayerPropertiesEllipsis, "layer.rename");
        Item(Localization.Strings.LayersPanel_BlendingOptionsEllipsis, "layer.style");
        menu.Items.Add(new Separator());
        Item(Localization.Strings.LayersPanel_DuplicateLayerEllipsis, "layer.duplicate");
        Item(Localization.Strings.EditorCommands_DeleteLayer, "layer.delete");
        Item(Localization.Strings.LayersPanel_GroupFromLayersEllipsis, "layer.group");
        menu.Items.Add(new Separator());
        Item(Localization.Strings.EditorCommands_ConvertToSmartObject, "layer.smart.convert");
        Item(Localization.Strings.EditorCommands_RasterizeLayer, "layer.rasterize");
        Item(Localization.Strings.EditorCommands_RasterizeLayerStyle, "layer.rasterizeStyle");
        menu.Items.Add(new Separator());
        Item(Localization.Strings.EditorCommands_AddLayerMask, "layer.mask.revealAll");
        Item(Localization.Strings.EditorCommands_ApplyLayerMask, "layer.mask.apply");
        Item(Localization.Strings.EditorCommands_DeleteLayerMask, "layer.mask.delete");
        Item(Localization.Strings.EditorCommands_CreateClippingMask, "layer.clip");
        menu.Items.Add(new Separator());
        Item(Localization.Strings.EditorCommands_CopyLayerStyle, "layer.style.copy");
        Item(Localization.Strings.EditorCommands_PasteLayerStyle, "layer.style.paste");
        Item(Localization.Strings.EditorCommands_ClearLayerStyle, "layer.style.clear");
        menu.Items.Add(new Separator());
        Item(Localization.Strings.EditorCommands_LinkUnlinkLayers, "layer.link");
        menu.Items.Add(new Separator());
        Item(Localization.Strings.EditorCommands_MergeDown, "layer.mergeDown");
        Item(Localization.Strings.EditorCommands_MergeVisible, "layer.mergeVisible");
        Item(Localization.Strings.EditorCommands_FlattenImage, "layer.flatten");

        menu.Open(anchor);
    }

    /// <summary>
    /// Holds the controls ApplySelectionVisuals restyles. Mask is null for layers without a mask.
    /// </summary>
    private sealed record RowParts(Border Row, TextBlock Name, Border Thumbnail, Border? Mask);
}
