/*
 * Builds the editor's tool palette as an Avalonia control and keeps it in step with the editor's
 * tool manager, settings and colors. Rebuild walks the editor's tool groups in order and puts each
 * group's button into wrap panels, which the one-column layout splits into sections with gaps
 * between them. It records each button in a dictionary keyed by its group. RefreshActive, hooked
 * to the manager's ActiveChanged event and also run at the end of Rebuild, uses that dictionary to
 * mark the button holding the active tool, show each group's current icon and tooltip, and then
 * repaint the color swatches and the quick-mask state. Flyout rows, the color widget and the small
 * buttons hand their choices back to the editor rather than changing the palette themselves.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI.Dialogs;
using System;
using System.Collections.Generic;
using Avalonia.Input;

namespace VelveVik.PhotoEditor.UI
{
    /// <summary>
    /// The vertical tool palette: one button per tool group, with a small
    /// triangle marking groups that hold more than one tool. Pressing and
    /// holding (or right-clicking) a marked button opens a flyout listing
    /// every tool in the group - the Photoshop behaviour.
    /// </summary>
    public sealed class ToolbarControl : UserControl
    {
        // Matches the Photoshop toolbox rhythm: each tool sits in a
        // 34x31 grid slot, laid out in one or two columns.
        private const double ButtonWidth = 34;
        private const double ButtonHeight = 31;

        private readonly PhotoEditorWindow _editor;
        private readonly StackPanel _sections;
        /// <summary>
        /// Maps each group to its button so RefreshActive can restyle buttons without rebuilding
        /// them. It is cleared and refilled on every Rebuild, and the indexer assignment means a
        /// group seen twice keeps only its last button.
        /// </summary>
        private readonly Dictionary<ToolGroup, Button> _buttons;
        private readonly Button _columnsToggle;

        public ToolbarControl(PhotoEditorWindow editor)
        {
            _sections = new StackPanel { Spacing = 0, HorizontalAlignment = HorizontalAlignment.Center };
            _buttons = new Dictionary<ToolGroup, Button>();

            _editor = editor;
            // The content and tooltip are left empty here; ApplyColumns fills them once it has
            // read the column setting.
            _columnsToggle = new Button
            {
                Classes = { "icon" },
                Padding = new Thickness(6, 2),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            _columnsToggle.Click += (_, _) => ToggleColumns();

            StackPanel container = new StackPanel { Spacing = 0, Margin = new Thickness(0, 0, 0, 6) };
            container.Children.Add(new Border { Child = _columnsToggle, Padding = new Thickness(2, 1), Margin = new Thickness(0, 0, 0, 4) });
            container.Children.Add(_sections);
            // The dialog's ShowAsync task is discarded by the Action, so the click returns at once
            // and the palette does not wait for the dialog to close.
            container.Children.Add(SmallButton("photo-editor/edit-toolbar", Strings.ToolbarControl_EditToolbarEllipsis, () => ToolbarCustomizeDialog.ShowAsync(_editor)));
            container.Children.Add(BuildColorWidget());
            // BuildColorWidget, one line up, already calls RefreshColors while _quickMask is still
            // null. The null-conditional there skips the toggle, and the refresh at the end of
            // Rebuild below styles it once it is assigned.
            _quickMask = SmallButton("photo-editor/quick-mask", Strings.ToolbarControl_QuickMaskTip, () => EditorCommands.ToggleQuickMask(_editor));
            container.Children.Add(_quickMask);
            container.Children.Add(SmallButton("photo-editor/screen-mode", Strings.ToolbarControl_ScreenModeTip, () => _editor.CycleScreenMode()));
            // The vertical scroll bar is hidden but the palette still scrolls when it is taller
            // than the window. Disabling horizontal scrolling keeps the content constrained to the
            // width set by ApplyColumns.
            Content = new ScrollViewer
            {
                Content = container,
                VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Hidden,
                HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled
            };

            // ApplyColumns sets the width and the toggle's icon. Rebuild then lays out the buttons
            // and, through RefreshActive, marks the active tool and paints the colors for the
            // first time.
            ApplyColumns();
            Rebuild();
            // From here on, a change of active tool only restyles the existing buttons; it does
            // not rebuild them.
            _editor.Tools.ActiveChanged += RefreshActive;
        }

        private static Control Separator()
        {
            // The separator is only an empty 9 px tall border placed between section panels, which
            // leaves a gap.
            return new Border { Height = 9, Margin = new Thickness(0) };
        }

        public void ToggleColumns()
        {
            // The setting is the only record of the layout. ApplyColumns and Rebuild both read it
            // back, so it must be flipped before either runs.
            _editor.Settings.ToolbarTwoColumns = !_editor.Settings.ToolbarTwoColumns;
            ApplyColumns();
            Rebuild();
        }

        private void ApplyColumns()
        {
            bool two = _editor.Settings.ToolbarTwoColumns;
            // For two columns the width is 34 * 2 + 8 = 76. For one column it is Max(40, 34 + 14)
            // = 48.
            Width = two ? ButtonWidth * 2 + 8 : Math.Max(40, ButtonWidth + 14);
            _columnsToggle.Content = new IconView(two ? "photo-editor/toolbar-collapse" : "photo-editor/toolbar-expand", 12);
            ToolTip.SetTip(_columnsToggle, two ? Strings.ToolbarControl_CollapseTip : Strings.ToolbarControl_ExpandTip);
        }

        private Button SmallButton(string icon, string tip, Action click)
        {
            Button button = new Button
            {
                Classes = { "tool" },
                Content = new IconView(icon, 20),
                HorizontalAlignment = HorizontalAlignment.Center,
                Width = 32,
                Height = 28
            };
            ToolTip.SetTip(button, tip);
            button.Click += (_, _) => click();
            return button;
        }

        private static int SectionOf(ToolGroup group)
        {
            // The section depends only on the group's first tool, so Tools must hold at least one
            // entry. Section 1 covers the retouching and painting tools, 2 the pen, type,
            // path-selection and shape tools, 3 the navigation tools, and any other tool falls to
            // 0.
            return group.Tools[0].Id switch
            {
                ToolId.SpotHealingBrush or ToolId.HealingBrush or ToolId.Patch or
                    ToolId.ContentAwareMove or ToolId.RedEye or ToolId.Remove or
                    ToolId.Brush or ToolId.Pencil or ToolId.ColorReplacement or
                    ToolId.MixerBrush or ToolId.AdjustmentBrush or ToolId.CloneStamp or
                    ToolId.PatternStamp or ToolId.HistoryBrush or ToolId.ArtHistoryBrush or
                    ToolId.Eraser or ToolId.BackgroundEraser or ToolId.MagicEraser or
                    ToolId.Gradient or ToolId.PaintBucket or ToolId.Blur or ToolId.Sharpen or
                    ToolId.Smudge or ToolId.Dodge or ToolId.Burn or ToolId.Sponge => 1,
                ToolId.Pen or ToolId.FreeformPen or ToolId.CurvaturePen or
                    ToolId.AddAnchorPoint or ToolId.DeleteAnchorPoint or ToolId.ConvertPoint or
                    ToolId.HorizontalType or ToolId.VerticalType or
                    ToolId.HorizontalTypeMask or ToolId.VerticalTypeMask or
                    ToolId.PathSelection or ToolId.DirectSelection or
                    ToolId.Rectangle or ToolId.Ellipse or ToolId.Triangle or
                    ToolId.Polygon or ToolId.Line or ToolId.CustomShape => 2,
                ToolId.Hand or ToolId.RotateView or ToolId.Zoom => 3,
                _ => 0
            };
        }

        public void Rebuild()
        {
            _sections.Children.Clear();
            _buttons.Clear();
            bool twoColumns = _editor.Settings.ToolbarTwoColumns;
            WrapPanel? panel = null;
            int currentSection = -1;
            foreach (ToolGroup group in _editor.Tools.Groups)
            {
                // In two-column mode every group gets section 0, so a single wrap panel holds all
                // the buttons and no separator appears. In one-column mode a new panel starts
                // whenever the section differs from the previous group's. Groups are not sorted
                // first, so a group order with sections 0, 1, 0 gives three panels and two
                // separators.
                int section = twoColumns ? 0 : SectionOf(group);
                if (panel == null || section != currentSection)
                {
                    // The classic section break, grouping the
                    // toolbox by what the tools do to pixels.
                    if (panel != null)
                    {
                        _sections.Children.Add(Separator());
                    }
                    // The panel's width is one or two slot widths, which makes the WrapPanel break
                    // its row after one or two buttons. Each 32x29 button is centred in its 34x31
                    // slot.
                    panel = new WrapPanel
                    {
                        Orientation = Orientation.Horizontal,
                        ItemWidth = ButtonWidth,
                        ItemHeight = ButtonHeight,
                        Width = twoColumns ? ButtonWidth * 2 : ButtonWidth
                    };
                    _sections.Children.Add(panel);
                    currentSection = section;
                }

                panel.Children.Add(CreateToolButton(group));
            }

            // The new buttons start unchecked, so the checked state, icons and tips are applied
            // again here.
            RefreshActive();
        }

        private Button CreateToolButton(ToolGroup group)
        {
            // A 20 px icon in a 32x29 grid slot: the classic
            // Photoshop toolbox proportions.
            Grid content = new Grid { Width = 32, Height = 29 };
            // The icon is wrapped in a ContentControl and added as the grid's first child.
            // RefreshActive relies on that position (Children[0]) when it swaps the icon.
            ContentControl icon = new ContentControl
            {
                Content = new IconView(IconMap.ForTool(group.Current.Id), 20),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            content.Children.Add(icon);

            // Only groups with two or more tools get the marker, matching ShowFlyout's check.
            if (group.Tools.Count > 1)
            {
                // The classic tiny triangle in the corner.
                content.Children.Add(new Avalonia.Controls.Shapes.Path
                {
                    Data = Geometry.Parse("M3 0 H4 V4 H0 V3 H1 V2 H2 V1 H3 Z"),
                    Fill = new SolidColorBrush(Color.FromRgb(184, 184, 184)),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Margin = new Thickness(0, 0, 3, 3)
                });
            }

            Button button = new Button
            {
                Classes = { "tool" },
                Content = content,
                Width = 32,
                Height = 29,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            UpdateTip(button, group.Current);

            // The lambda captures the group and reads group.Current when the click happens, so it
            // selects whichever tool is current at that moment, not the one shown when the button
            // was built.
            button.Click += (_, _) => _editor.Tools.Select(group.Current);

            // The press and release handlers share this per-button timer through the closure.
            DispatcherTimer? holdTimer = null;
            // Tunnel routing lets these handlers see the press before the button's own bubbling
            // handlers do.
            button.AddHandler(InputElement.PointerPressedEvent, (_, e) =>
            {
                if (e.GetCurrentPoint(button).Properties.IsRightButtonPressed)
                {
                    ShowFlyout(group, button);
                    e.Handled = true;
                    return;
                }

                // A press creates a new 450 ms timer. If the release comes first, the timer is
                // stopped and only the Click selection happens; if the button is held past the
                // interval, the flyout opens.
                holdTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(450) };
                holdTimer.Tick += (_, _) =>
                {
                    // Stopping inside Tick makes the timer fire only once per press.
                    holdTimer?.Stop();
                    ShowFlyout(group, button);
                };
                holdTimer.Start();
            }, RoutingStrategies.Tunnel);
            button.AddHandler(InputElement.PointerReleasedEvent, (_, _) => holdTimer?.Stop(), RoutingStrategies.Tunnel);
            _buttons[group] = button;
            return button;
        }

        private static void UpdateTip(Button button, ToolBase tool)
        {
            // The title reads the tool name followed by the shortcut in parentheses, for example
            // "Name (X)", or just the name when the tool has no shortcut.
            char? shortcut = ToolManager.GetShortcut(tool.Id);
            StackPanel tip = new StackPanel { Spacing = 2, MaxWidth = 300 };
            tip.Children.Add(new TextBlock
            {
                Text = tool.Name + (shortcut.HasValue ? $" ({shortcut})" : string.Empty),
                FontWeight = FontWeight.SemiBold,
                Foreground = Brushes.Black
            });
            // The hint row is added only when the hint text is non-empty.
            if (tool.Hint.Length > 0)
            {
                tip.Children.Add(new TextBlock
                {
                    Text = tool.Hint,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush(Color.FromRgb(64, 64, 64))
                });
            }
            ToolTip.SetTip(button, tip);
            // Placing the tip to the right keeps it from covering the palette itself.
            ToolTip.SetPlacement(button, PlacementMode.Right);
        }

        private void ShowFlyout(ToolGroup group, Button anchor)
        {
            // Single-tool groups get no flyout. A right-click on one is still marked handled by
            // the caller but shows nothing.
            if (group.Tools.Count < 2)
            {
                return;
            }

            // A new flyout is built on every open, so the active-dot and shortcut rows reflect the
            // state at that moment.
            MenuFlyout flyout = new MenuFlyout
            {
                Placement = PlacementMode.RightEdgeAlignedTop
            };
            foreach (ToolBase tool in group.Tools)
            {
                char? shortcut = ToolManager.GetShortcut(tool.Id);
                // The active dot marks the group's current tool, compared with ==, even when
                // another group holds the editor's active tool.
                bool isActive = tool == group.Current;

                // Photoshop's flyout rows: a leading dot for the
                // active tool, the icon, the name and the shortcut.
                Grid row = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("10,22,*,Auto"),
                    MinWidth = 220
                };
                if (isActive)
                {
                    // The dot sets no column, so it lands in column 0, the 10 px column of the
                    // "10,22,*,Auto" layout.
                    row.Children.Add(new Border
                    {
                        Width = 5,
                        Height = 5,
                        CornerRadius = new CornerRadius(3),
                        Background = Brushes.White,
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }
                Control icon = new IconView(IconMap.ForTool(tool.Id), 16)
                {
                    [Grid.ColumnProperty] = 1
                };
                TextBlock name = new TextBlock
                {
                    Text = tool.Name,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(6, 0, 16, 0),
                    [Grid.ColumnProperty] = 2
                };
                // A tool without a shortcut gets an empty string, so the Auto column shrinks to
                // nothing for that row.
                TextBlock code = new TextBlock
                {
                    Text = shortcut?.ToString() ?? string.Empty,
                    [Grid.ColumnProperty] = 3,
                    Classes = { "dim" },
                    VerticalAlignment = VerticalAlignment.Center
                };
                row.Children.Add(icon);
                row.Children.Add(name);
                row.Children.Add(code);

                MenuItem item = new MenuItem
                {
                    Header = row,
                    Height = 28
                };
                // Each menu item selects its own tool through the editor's tool manager.
                ToolBase captured = tool;
                item.Click += (_, _) => _editor.Tools.Select(captured);
                flyout.Items.Add(item);
            }

            flyout.ShowAt(anchor);
        }

        public void RefreshActive()
        {
            foreach (KeyValuePair<ToolGroup, Button> entry in _buttons)
            {
                // Classes.Set adds or removes "checked" according to whether this group contains
                // the editor's active tool.
                entry.Value.Classes.Set("checked", entry.Key.Tools.Contains(_editor.Tools.Active));
                // The pattern match depends on the grid-with-icon-first layout built in
                // CreateToolButton; buttons with any other content keep their icon.
                if (entry.Value.Content is Grid content && content.Children[0] is ContentControl icon)
                {
                    icon.Content = new IconView(IconMap.ForTool(entry.Key.Current.Id), 20);
                }

                // Tips are rebuilt for every group on every refresh, so they always follow the
                // group's current tool.
                UpdateTip(entry.Value, entry.Key.Current);
            }

            // Colors are repainted on every tool change as well as on Rebuild.
            RefreshColors();
        }

        /// <summary>
        /// These are filled in BuildColorWidget (the swatches through out parameters) and stay null
        /// until then, hence the null checks in RefreshColors.
        /// </summary>
        private Border? _foreground;
        private Border? _background;
        private Button? _quickMask;

        // The swatch outline: a dark border around a white one.
        private static readonly IBrush SwatchOutline = new SolidColorBrush(Color.FromRgb(24, 24, 24));
        /// <summary>
        /// The width fits the placements: the switch button at left 35 is 11 wide (35 + 11 = 46).
        /// The defaults icon at top 33 is 12 tall, which fits the 45 px height exactly.
        /// </summary>
        private const double ColorWidgetWidth = 46;

        /// <summary>
        /// The foreground/background square with the switch and
        /// default arrows tucked in its corners - the Photoshop
        /// toolbox widget under the tool rows.
        /// </summary>
        private Control BuildColorWidget()
        {
            // CreateSwatch returns the outlined frame for layout and hands out the inner colored
            // border, which is the one RefreshColors paints.
            Border foreground = CreateSwatch(out _foreground, Strings.ToolbarControl_SetForegroundColor);
            Border background = CreateSwatch(out _background, Strings.ToolbarControl_SetBackgroundColor);

            foreground.PointerPressed += async (_, _) =>
            {
                // A cancelled picker yields no value, and the editor's color is then left
                // unchanged.
                var picked = await ColorPickerDialog.ShowAsync(_editor, _editor.Foreground, Strings.ColorPanel_ForegroundColor, _editor);
                if (picked.HasValue) _editor.Foreground = picked.Value;
            };
            background.PointerPressed += async (_, _) =>
            {
                var picked = await ColorPickerDialog.ShowAsync(_editor, _editor.Background, Strings.ColorPanel_BackgroundColor, _editor);
                if (picked.HasValue) _editor.Background = picked.Value;
            };

            Canvas widget = new Canvas
            {
                Width = ColorWidgetWidth,
                Height = 45,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 4)
            };
            // Canvas children draw in the order they are added, so the foreground swatch, added
            // second, covers the background swatch where they overlap. Each swatch is 26 px (22 +
            // 2 * 1 + 2 * 1), so the foreground spans 2 to 28 and the background 17 to 43.
            Place(widget, background, 17, 17);
            Place(widget, foreground, 2, 1);

            Button switchButton = CreateWidgetButton(CreateSwapIcon(), Strings.ToolbarControl_SwitchColorsTip, () => EditorCommands.SwapColors(_editor));
            Button defaults = CreateWidgetButton(CreateDefaultColorsIcon(), Strings.ToolbarControl_DefaultColorsTip, () => EditorCommands.ResetColors(_editor));
            Place(widget, switchButton, 35, 0);
            Place(widget, defaults, 0, 33);

            RefreshColors();
            return widget;
        }

        private static void Place(Canvas canvas, Control control, double left, double top)
        {
            // The attached position is set before the control is added; the canvas reads it at
            // layout time.
            Canvas.SetLeft(control, left);
            Canvas.SetTop(control, top);
            canvas.Children.Add(control);
        }

        private static Border CreateSwatch(out Border color, string tip)
        {
            // The colored square is 22x22. With two 1 px borders around it, the swatch occupies
            // 26x26.
            color = new Border { Width = 22, Height = 22 };
            Border outline = new Border
            {
                BorderBrush = SwatchOutline,
                BorderThickness = new Thickness(1),
                Child = new Border
                {
                    BorderBrush = Brushes.White,
                    BorderThickness = new Thickness(1),
                    Child = color
                },
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            ToolTip.SetTip(outline, tip);
            return outline;
        }

        private static Button CreateWidgetButton(Control icon, string tip, Action click)
        {
            Button button = new Button
            {
                Classes = { "swatch-icon" },
                Content = icon,
                Padding = new Thickness(0),
                Width = icon.Width,
                Height = icon.Height
            };
            ToolTip.SetTip(button, tip);
            button.Click += (_, _) => click();
            return button;
        }

        private static Control CreateSwapIcon()
        {
            Canvas icon = new Canvas { Width = 11, Height = 11 };
            void Add(string data, bool stroked)
            {
                Avalonia.Controls.Shapes.Path path = new Avalonia.Controls.Shapes.Path
                {
                    Data = Geometry.Parse(data),
                    StrokeThickness = stroked ? 1.8 : 0
                };
                // Theme-tracked, so the light theme's arrows are
                // as visible as the black ones in the stock icon.
                path.Bind(stroked ? Avalonia.Controls.Shapes.Shape.StrokeProperty : Avalonia.Controls.Shapes.Shape.FillProperty, path.GetResourceObservable("VelveVik.Brush.Text"));
                icon.Children.Add(path);
            }
            Add("M-0.4 3 L3 -0.2 L3 6.2 Z", false);
            Add("M4.8 8 L11.2 8 L8 11.4 Z", false);
            Add("M2.5 3 H5 Q8 3 8 6 V8.5", true);
            return icon;
        }

        private static Control CreateDefaultColorsIcon()
        {
            Canvas icon = new Canvas { Width = 12, Height = 12 };
            void Rect(double x, double y, double size, IBrush fill)
            {
                Avalonia.Controls.Shapes.Rectangle rect = new Avalonia.Controls.Shapes.Rectangle { Width = size, Height = size, Fill = fill };
                Canvas.SetLeft(rect, x);
                Canvas.SetTop(rect, y);
                icon.Children.Add(rect);
            }
            IBrush white = new SolidColorBrush(Color.FromRgb(182, 182, 182));
            // Later rectangles paint over earlier ones. The two 9 px squares form the light rims,
            // then a black square with a white centre makes the rear square, and the final black
            // square is drawn last so it sits in front.
            Rect(0, 0, 9, white);
            Rect(3, 3, 9, white);
            Rect(4, 4, 7, Brushes.Black);
            Rect(5, 5, 5, Brushes.White);
            Rect(1, 1, 7, Brushes.Black);
            return icon;
        }

        public void RefreshColors()
        {
            if (_foreground != null)
            {
                // Alpha is forced to 255 so the swatch shows the color fully opaque even when the
                // editor's color is partly transparent.
                _foreground.Background = DialogBuilder.ToBrush(_editor.Foreground.WithAlpha(255));
            }
            if (_background != null)
            {
                _background.Background = DialogBuilder.ToBrush(_editor.Background.WithAlpha(255));
            }

            // The quick-mask toggle lights up while the mask is live.
            _quickMask?.Classes.Set("checked", _editor.Document?.QuickMask == true);
        }
    }
}
