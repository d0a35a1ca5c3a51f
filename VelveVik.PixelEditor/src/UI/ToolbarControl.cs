/*
 * Builds the editor's left tool strip inside a scroll viewer: a column toggle, one button per tool
 * group laid out in WrapPanels, and a foreground/background colour widget drawn on a Canvas.
 * Rebuild recreates every group button and refills _buttons. RefreshActive then walks that map to
 * mark the group holding the active tool, refresh its icon and tooltip, and repaint the swatches.
 * Column mode comes from the saved setting or a session-only flag set by FitColumns on resize, and
 * each change runs ApplyColumns before Rebuild.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.Tools;
using VelveVik.Icons;
using Path = Avalonia.Controls.Shapes.Path;

namespace VelveVik.PixelEditor.UI;

// The left toolbar lists one button per tool group. Section changes are spaced apart, and the strip can switch
// to two columns so it fits without scrolling.
public sealed class ToolbarControl : UserControl
{
	private static readonly IBrush SwatchOutline = new SolidColorBrush(Color.FromRgb(24, 24, 24));
	/// <summary>
	/// ButtonWidth and ButtonHeight size the WrapPanel cells; the 32 by 29 buttons sit centred in
	/// them, leaving 1 px on each side. ButtonHeight also drives FitColumns' height estimate.
	/// </summary>
	private const double ButtonWidth = 34;
	private const double ButtonHeight = 31;
	private const double ColorWidgetWidth = 46;
	private readonly PixelEditorWindow _editor;
	private readonly StackPanel _sections;
	/// <summary>
	/// Cleared and refilled by every Rebuild, so RefreshActive only ever touches the buttons
	/// currently shown.
	/// </summary>
	private readonly Dictionary<ToolGroup, Button> _buttons = new Dictionary<ToolGroup, Button>();
	private readonly Button _columnsToggle;
	/// <summary>
	/// Set only by FitColumns and cleared by ToggleColumns; it is never written to the settings.
	/// </summary>
	private bool _autoTwo;
	/// <summary>
	/// Inner fill borders assigned through CreateSwatch's out parameter while BuildColorWidget
	/// runs; RefreshColors paints their Background.
	/// </summary>
	private Border _foreground;
	private Border _background;         // the ColorWidget's big fill = BackgroundColor
	private Control _colorWidget;

	private bool TwoColumns => _editor.Settings.ToolbarTwoColumns || _autoTwo;

	public ToolbarControl(PixelEditorWindow editor)
	{
		_editor = editor;

		_sections = new StackPanel { Spacing = 0, HorizontalAlignment = HorizontalAlignment.Center };

		_columnsToggle = new Button
		{
			Classes = { "icon" },
			Padding = new(6, 2),
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Left
		};
		_columnsToggle.Click += (_, _) => ToggleColumns();

		var panel = new StackPanel { Spacing = 0, Margin = new(0, 0, 0, 6) };
		panel.Children.Add(new Border { Child = _columnsToggle, Padding = new(2, 1), Margin = new(0, 0, 0, 4) });
		panel.Children.Add(_sections);
		// Same 9 px gap as the section spacers; FitColumns counts it as the lone "+ 9" term.
		panel.Children.Add(new Border { Height = 9 });
		_colorWidget = BuildColorWidget();
		panel.Children.Add(_colorWidget);

		// The vertical bar is hidden rather than disabled, so the strip can still scroll
		// vertically. Horizontal scrolling is disabled, so content is held to the toolbar width.
		var scrollViewer = new ScrollViewer
		{
			Content = panel,
			VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
			HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
		};
		Content = scrollViewer;

		// Sets the width and toggle icon before the buttons exist. Rebuild then ends in
		// RefreshActive, which repaints the colour widget already built above.
		ApplyColumns();
		Rebuild();
		_editor.Tools.ActiveChanged += RefreshActive;
		SizeChanged += (_, _) => FitColumns();
	}

	/// <summary>
	/// Wraps into two columns on its own when the strip is taller than the space it gets. Leaves the saved setting
	/// alone and only widens the strip for this session.
	/// </summary>
	private void FitColumns()
	{
		// Nothing to fit when the user already chose two columns. A zero height means layout has
		// not run yet.
		if (_editor.Settings.ToolbarTwoColumns || Bounds.Height <= 0)
		{
			return;
		}

		int sections = _editor.Tools.Groups.Select(group => group.Section).Distinct().Count();
		// A single-column estimate: one ButtonHeight per group, 9 px between sections, the
		// widget's measured height, the 6 px bottom margin and a fixed 36. Example: 10 groups in 3
		// sections with a widget measuring 53 gives 310 + 18 + 9 + 53 + 6 + 36 = 432, so any
		// height under 432 wraps.
		double needed = ButtonHeight * _editor.Tools.Groups.Count + (sections - 1) * 9 + 9 + _colorWidget.DesiredSize.Height + 6 + 36;
		bool shouldWrap = needed > Bounds.Height;
		// Returning when the result matches the current state means most resizes cost no rebuild.
		// Because the estimate is always for one column, the strip unwraps once the height grows
		// back past it.
		if (shouldWrap == _autoTwo)
		{
			return;
		}

		_autoTwo = shouldWrap;
		ApplyColumns();
		Rebuild();
	}

	public void ToggleColumns()
	{
		// This inverts the effective mode, not the stored flag. If the strip was auto-wrapped, one
		// click saves false and clears _autoTwo, giving one column until a later resize wraps it
		// again.
		_editor.Settings.ToolbarTwoColumns = !TwoColumns;
		_autoTwo = false;
		ApplyColumns();
		Rebuild();
	}

	private void ApplyColumns()
	{
		bool two = TwoColumns;
		// Two columns take 76 px for the 68 px rows. One column takes Math.Max(40, 48) = 48.
		Width = two ? 76 : Math.Max(ButtonWidth + 6, 48);
		_columnsToggle.Content = new IconView(two ? "pixel-editor/toolbar-collapse" : "pixel-editor/toolbar-expand", 12);
		ToolTip.SetTip(_columnsToggle, two ? Strings.Toolbar_Collapse : Strings.Toolbar_Expand);
	}

	public void Rebuild()
	{
		_sections.Children.Clear();
		_buttons.Clear();
		bool two = TwoColumns;

		WrapPanel? currentRow = null;
		int currentSection = -1;
		foreach (ToolGroup group in _editor.Tools.Groups)
		{
			// In two-column mode every group counts as section 0, so one WrapPanel holds all
			// buttons with no spacers. Otherwise a new block starts whenever a group's Section
			// differs from the previous group's.
			int section = two ? 0 : group.Section;
			if (currentRow is null || section != currentSection)
			{
				// Separate the sections.
				if (currentRow is not null)
				{
					_sections.Children.Add(new Border { Height = 9 });
				}

				// A width of 68 fits two 34 px cells, so the panel wraps after every second
				// button; one-column rows are exactly one cell wide.
				currentRow = new WrapPanel { Orientation = Orientation.Horizontal, ItemWidth = ButtonWidth, ItemHeight = ButtonHeight, Width = two ? 68 : ButtonWidth };
				_sections.Children.Add(currentRow);
				currentSection = section;
			}

			currentRow.Children.Add(CreateToolButton(group));
		}

		// The buttons are new, so their checked state, icons and tooltips must be applied again.
		RefreshActive();
	}

	private Button CreateToolButton(ToolGroup group)
	{
		var content = new Grid { Width = 32, Height = 29 };
		content.Children.Add(new ContentControl
		{
			Content = new IconView(group.Current.Icon, 20),
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center
		});
		// The arrow appears under the same rule ShowFlyout uses, so only buttons that can open a
		// flyout show it.
		if (group.Tools.Count > 1)
		{
			// A small flyout arrow on the lower-right corner
			content.Children.Add(new Path
			{
				Data = Geometry.Parse("M3 0 H4 V4 H0 V3 H1 V2 H2 V1 H3 Z"),
				Fill = new SolidColorBrush(Color.FromRgb(0xB8, 0xB8, 0xB8)),
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Bottom,
				Margin = new(0, 0, 3, 3)
			});
		}

		var button = new Button
		{
			Classes = { "tool" },
			Content = content,
			Width = 32,
			Height = 29,
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center
		};
		// Selects the tool the group currently shows, which the flyout can change.
		button.Click += (_, _) => _editor.Tools.Select(group.Current);

		// Touch has no right button to open the flyout, so holding the tool does the same
		DispatcherTimer? holdTimer = null;
		// A tunnelling handler sees the press before the Button processes it. A right press opens
		// the flyout at once and is marked handled. Any other press starts a fresh 450 ms timer,
		// whose tick stops itself so the flyout opens only once.
		button.AddHandler(InputElement.PointerPressedEvent, (_, e) =>
		{
			if (e.GetCurrentPoint(button).Properties.IsRightButtonPressed)
			{
				ShowFlyout(group, button);
				e.Handled = true;
				return;
			}

			holdTimer = new() { Interval = TimeSpan.FromMilliseconds(450) };
			holdTimer.Tick += (_, _) =>
			{
				holdTimer?.Stop();
				ShowFlyout(group, button);
			};
			holdTimer.Start();
		}, Avalonia.Interactivity.RoutingStrategies.Tunnel);
		// Releasing before the tick cancels the pending hold, leaving a plain click.
		button.AddHandler(InputElement.PointerReleasedEvent, (_, _) => holdTimer?.Stop(), Avalonia.Interactivity.RoutingStrategies.Tunnel);

		_buttons[group] = button;
		return button;
	}

	private static void UpdateTip(Button button, ToolBase tool)
	{
		var panel = new StackPanel { Spacing = 2, MaxWidth = 300 };
		// The title reads "Name (Shortcut)"; the hint line is added only when it is non-empty.
		panel.Children.Add(new TextBlock { Text = $"{tool.Name} ({tool.Shortcut})", FontWeight = FontWeight.SemiBold, Foreground = Brushes.Black });
		if (tool.Hint.Length > 0)
		{
			panel.Children.Add(new TextBlock { Text = tool.Hint, TextWrapping = TextWrapping.Wrap, Foreground = new SolidColorBrush(Color.FromRgb(64, 64, 64)) });
		}

		ToolTip.SetTip(button, panel);
		ToolTip.SetPlacement(button, PlacementMode.Right);
	}

	private void ShowFlyout(ToolGroup group, Button anchor)
	{
		if (group.Tools.Count < 2)
		{
			return;
		}

		var flyout = new MenuFlyout { Placement = PlacementMode.RightEdgeAlignedTop };
		foreach (ToolBase tool in group.Tools)
		{
			bool current = tool == group.Current;
			// The columns hold a 10 px slot for the current-tool dot, 22 px for the icon, a
			// stretching name, and the shortcut at its natural width.
			var row = new Grid { MinWidth = 200, ColumnDefinitions = new ColumnDefinitions("10,22,*,Auto") };
			if (current)
			{
				row.Children.Add(new Border { Width = 5, Height = 5, CornerRadius = new(3), Background = Brushes.White, VerticalAlignment = VerticalAlignment.Center });
			}

			Control glyph = new IconView(tool.Icon, 16);
			Grid.SetColumn(glyph, 1);
			var name = new TextBlock { Text = tool.Name, VerticalAlignment = VerticalAlignment.Center, Margin = new(6, 0, 16, 0) };
			Grid.SetColumn(name, 2);
			var shortcut = new TextBlock { Text = tool.Shortcut.ToString(), Classes = { "dim" }, VerticalAlignment = VerticalAlignment.Center };
			Grid.SetColumn(shortcut, 3);
			row.Children.Add(glyph);
			row.Children.Add(name);
			row.Children.Add(shortcut);

			var item = new MenuItem { Header = row, Height = 28 };
			ToolBase captured = tool;
			item.Click += (_, _) => _editor.Tools.Select(captured);
			flyout.Items.Add(item);
		}

		flyout.ShowAt(anchor);
	}

	public void RefreshActive()
	{
		foreach ((ToolGroup group, Button button) in _buttons)
		{
			// The group is checked when it contains the active tool, whether or not that tool is
			// the one it currently shows.
			button.Classes.Set("checked", group.Tools.Contains(_editor.Tools.Active));
			// Children[0] is the ContentControl that CreateToolButton adds first, ahead of the
			// optional arrow, so that order must hold.
			if (button.Content is Grid grid && grid.Children[0] is ContentControl contentControl)
			{
				// A group's shown tool can switch via the flyout
				contentControl.Content = new IconView(group.Current.Icon, 20);
			}

			UpdateTip(button, group.Current);
		}

		RefreshColors();
	}

	private Control BuildColorWidget()
	{
		// The out parameters store the inner fill borders in the fields; the returned outer
		// borders are what get clicked and placed.
		Border background = CreateSwatch(out _background, Strings.Toolbar_BackgroundColor);
		Border foreground = CreateSwatch(out _foreground, Strings.Toolbar_ForegroundColor);
		// A null result from the picker leaves the colour unchanged.
		foreground.PointerPressed += async (_, _) => { uint? c = await Ui.PickColorAsync(_editor, _editor.ForegroundColor, Strings.Toolbar_ForegroundColor); if (c is { } v) _editor.ForegroundColor = v; };
		background.PointerPressed += async (_, _) => { uint? c = await Ui.PickColorAsync(_editor, _editor.BackgroundColor, Strings.Toolbar_BackgroundColor); if (c is { } v) _editor.BackgroundColor = v; };

		var widget = new Canvas
		{
			Width = ColorWidgetWidth,
			Height = 45,
			HorizontalAlignment = HorizontalAlignment.Center,
			Margin = new(0, 4, 0, 4)
		};

		// Canvas draws children in order, so the foreground swatch overlaps the background one.
		// Each swatch is 26 px with its two borders, so background spans 17 to 43 and foreground
		// spans 2 to 28. The 11 px swap icon at x 35 ends at the 46 px width, and the 12 px
		// default icon at y 33 ends at the 45 px height.
		Place(widget, background, 17, 17);
		Place(widget, foreground, 2, 1);
		// Both buttons run editor commands by string id rather than changing colours here.
		Place(widget, CreateWidgetButton(CreateSwapIcon(), Strings.Toolbar_SwitchColors, () => _editor.Execute("color.swap")), 35, 0);
		Place(widget, CreateWidgetButton(CreateDefaultColorsIcon(), Strings.Toolbar_DefaultColors, () => _editor.Execute("color.default")), 0, 33);

		RefreshColors();

		return widget;
	}

	private static void Place(Canvas canvas, Control control, double left, double top)
	{
		Canvas.SetLeft(control, left);
		Canvas.SetTop(control, top);
		canvas.Children.Add(control);
	}

	private static Border CreateSwatch(out Border color, string tip)
	{
		// The colour border sits over a checker background inside a white ring, so a translucent
		// colour shows the pattern through it.
		color = new Border { Width = 22, Height = 22 };
		Border swatch = new()
		{
			BorderBrush = SwatchOutline,
			BorderThickness = new(1),
			Child = new Border { BorderBrush = Brushes.White, BorderThickness = new(1), Background = Ui.Checker(0xFFFFFFFF, 0xFFC8C8C8, 4), Child = color }
		};
		swatch.Cursor = new Cursor(StandardCursorType.Hand);
		ToolTip.SetTip(swatch, tip);

		return swatch;
	}

	private static Button CreateWidgetButton(Control icon, string tip, Action click)
	{
		var button = new Button
		{
			Classes = { "swatch-icon" },
			Content = icon,
			Padding = new(0),
			Width = icon.Width,
			Height = icon.Height
		};
		ToolTip.SetTip(button, tip);
		button.Click += (_, _) => click();
		return button;
	}

	// The switch and default-colours glyphs, sized to the widget corners.
	private static Control CreateSwapIcon()
	{
		var icon = new Canvas { Width = 11, Height = 11 };

		// Stroked paths get a 1.8 px outline and no fill; filled paths get no stroke.
		void Path(string data, bool stroked)
		{
			var path = new Path { Data = Geometry.Parse(data), StrokeThickness = stroked ? 1.8 : 0 };
			if (stroked)
			{
				path.Stroke = Ui.TextBrush;
			}
			else
			{
				path.Fill = Ui.TextBrush;
			}

			icon.Children.Add(path);
		}

		// Two filled arrowheads joined by a stroked curve, all painted in the text brush.
		Path("M-0.4 3 L3 -0.2 L3 6.2 Z", false);
		Path("M4.8 8 L11.2 8 L8 11.4 Z", false);
		Path("M2.5 3 H5 Q8 3 8 6 V8.5", true);

		return icon;
	}

	private static Control CreateDefaultColorsIcon()
	{
		var icon = new Canvas { Width = 12, Height = 12 };

		void Rect(double x, double y, double size, IBrush fill)
		{
			var rect = new Rectangle { Width = size, Height = size, Fill = fill };
			Canvas.SetLeft(rect, x);
			Canvas.SetTop(rect, y);
			icon.Children.Add(rect);
		}

		IBrush gray = new SolidColorBrush(Color.FromRgb(0xB6, 0xB6, 0xB6));
		// The rectangles are drawn in order, with later ones on top. Gray offsets sit behind, a
		// white square with a 1 px black edge forms the back swatch, and a solid black square
		// covers the front.
		Rect(0, 0, 9, gray);
		Rect(3, 3, 9, gray);
		Rect(4, 4, 7, Brushes.Black);
		Rect(5, 5, 5, Brushes.White);
		Rect(1, 1, 7, Brushes.Black);

		return icon;
	}

	public void RefreshColors()
	{
		// The null checks cover any call made before BuildColorWidget has assigned the fill
		// borders.
		if (_foreground is not null)
		{
			_foreground.Background = Ui.Brush(_editor.ForegroundColor);
		}

		if (_background is not null)
		{
			_background.Background = Ui.Brush(_editor.BackgroundColor);
		}
	}
}
