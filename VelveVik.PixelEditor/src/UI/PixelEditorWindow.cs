/*
 * Builds the whole editor window in code: a client-decorated title bar with the menu, an options
 * bar, a toolbar, the canvas with rulers and start screen, a tab strip, a timeline, a right-hand
 * panel dock, a status strip, and a command palette and busy overlay layered on top. The window
 * owns the list of open SpriteViews and the active one, and most edits pass through it: activating
 * views, turning finished edits into history steps, lifting and placing floating pixels,
 * timer-driven frame playback, and tunnelled key handling that sees keys before the focused
 * control. Settings loaded in the constructor supply colors, panel sizes and toggles, and
 * SaveSettings writes placement and sizes back to the same file. A second timer backs up open
 * sprites, and once the window opens, abandoned backups are offered for restore. Many methods call
 * CommitFloating first, so a pending move or paste becomes its own undo step before anything else
 * touches the sprite.
 */
using VelveVik.HelpersLib;
using VelveVik.Icons;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PhotoEditor.UI.Theme;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Integration;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.Tools;
using VelveVik.PixelEditor.UI.Commands;
using VelveVik.PixelEditor.UI.Panels;
using SkiaSharp;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Chrome;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Shapes = Avalonia.Controls.Shapes;
using WindowState = Avalonia.Controls.WindowState;

namespace VelveVik.PixelEditor.UI
{
    /// <summary>
    /// The editor window: title bar, menu, toolbar, dock panels and per-sprite tabs, all built in code.
    /// </summary>
    public sealed class PixelEditorWindow : Window
    {
        /// <summary>
        /// Used both as the extend-client-area title bar hint and as the height of the strip
        /// CreateTitleBar draws, so the area the window treats as title bar lines up with the drawn
        /// strip.
        /// </summary>
        private const double TitleBarHeight = 32;
        /// <summary>
        /// Path data for the maximize and restore icons, drawn in the caption button's 10-by-10
        /// box; UpdateMaximizeGlyph swaps between the two whenever the window state changes.
        /// </summary>
        private const string MaximizeGlyph = "M0.5 0.5 H9.5 V9.5 H0.5 Z";
        private const string RestoreGlyph = "M0.5 2.5 H7.5 V9.5 H0.5 Z M2.5 2.5 V0.5 H9.5 V7.5 H7.5";

        private Border _titleBar = null!;
        private Border _menuHost = null!;
        private TextBlock _titleText = null!;
        private Button _maximizeButton = null!;
        private Shapes.Path _maximizeGlyph = null!;
        /// <summary>
        /// Stays false until Opened fires, so QueueWindowPlacementSave ignores the Resized and
        /// PositionChanged events raised while the constructor and ApplySavedWindowState are still
        /// placing the window.
        /// </summary>
        private bool _windowPlacementApplied;
        /// <summary>
        /// Set while a placement save is posted and not yet run, so a burst of resize or move
        /// events queues one save instead of one per event.
        /// </summary>
        private bool _windowPlacementSavePending;
        /// <summary>
        /// Last state that wasn't Minimized, kept up to date by OnPropertyChanged; BringToFront
        /// uses it to un-minimize back to Maximized, Normal or FullScreen instead of always Normal.
        /// </summary>
        private WindowState _restoreWindowState = WindowState.Normal;

        public PixelEditorWindow(PixelEditorServices services)
        {
            Services = services;
            // The same settings path is handed to Recovery on the next line and written back by
            // SaveSettings, so settings and recovery data are kept at one location chosen by the
            // services.
            Settings = EditorSettings.Load(services.SettingsFilePath);
            _recovery = new Recovery(services.SettingsFilePath);
            // Colors are held as packed ARGB uints with alpha in the top byte; the stored strings
            // are the "#"+hex form that the color property setters write back into Settings.
            _foreground = EditorSettings.ParseColor(Settings.Foreground, Argb.Black);
            _background = EditorSettings.ParseColor(Settings.Background, Argb.White);

            Title = Strings.Window_Title;
            Width = 1400;
            Height = 880;
            MinWidth = 900;
            MinHeight = 600;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Runs after the default size and CenterScreen are set, so saved values override them;
            // a saved position on no current screen leaves CenterScreen in effect.
            ApplySavedWindowState();

            PhotoEditorTheme.Apply(this);

            // Created before the canvas and panels, which take the window and may reach Tools;
            // ActiveChanged routes every tool switch through OnToolChanged, which rebuilds the
            // options bar.
            Tools = new ToolManager(this);
            Tools.ActiveChanged += OnToolChanged;

            // Must run before CreateTitleBar below, which looks up the command palette's gesture
            // and builds the menu, and before any key reaches OnKeyDownTunnel, which matches keys
            // against the registry.
            CommandRegistry.EnsureInitialized();

            Canvas = new CanvasView(this);
            _toolbar = new ToolbarControl(this);
            _timeline = new Timeline(this);
            _dock = new PanelDock(this,
            [
                new ColorPanel(this),
                new PalettePanel(this),
                new LayersPanel(this),
                new PreviewPanel(this),
                new HistoryPanel(this),
                new TilesPanel(this)
            ]);

            // Also sets the client-decoration hints and assigns _menuHost, _titleText and the
            // maximize button fields, so it has to run before ApplyVisibility and UpdateTitle
            // touch them.
            _titleBar = CreateTitleBar();

            _startScreen = new StartScreen(this) { IsVisible = false };
            _rulerTop = new Ruler(this, false);
            _rulerLeft = new Ruler(this, true);
            _rulerCorner = new Border { Width = Ruler.Thickness, Height = Ruler.Thickness, Background = Ui.Gutter };
            // A 2-by-2 grid: the corner square at row 0 column 0, the top ruler at row 0 column 1,
            // the left ruler at row 1 column 0, and the canvas at row 1 column 1; the Auto row and
            // column collapse when ApplyVisibility hides the rulers.
            var canvasArea = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                RowDefinitions = new RowDefinitions("Auto,*"),
                Children = { _rulerCorner, _rulerTop, _rulerLeft, Canvas }
            };
            Grid.SetColumn(_rulerTop, 1);
            Grid.SetRow(_rulerLeft, 1);
            Grid.SetRow(Canvas, 1);
            Grid.SetColumn(Canvas, 1);

            // The start screen shares the canvas area's cell and sits above it; ApplyVisibility
            // shows it only while no sprite is open.
            var canvasAreaHost = new Grid { Children = { canvasArea, _startScreen } };

            // The tab strip scrolls sideways with its scrollbar hidden, so many open sprites don't
            // wrap onto a second row.
            _tabHost = new Border
            {
                Child = new ScrollViewer { Content = _tabs, HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled },
                Height = 28,
                Background = Ui.Deep
            };

            // The stored timeline height is clamped to 90–600, so a stored 40 opens at 90 and 1000
            // at 600; MinHeight 80 still lets the splitter drag it a little shorter than the clamp
            // allows on load. ApplyVisibility reapplies the same clamp.
            _timelineRow = new RowDefinition(new GridLength(Math.Clamp(Settings.TimelineHeight, 90, 600))) { MinHeight = 80 };
            // Rows from top to bottom: the tab strip (Auto), the canvas area taking the remaining
            // space, the splitter (Auto) and the timeline row, whose height ApplyVisibility sets
            // to zero when the timeline is hidden.
            _centerGrid = new Grid
            {
                RowDefinitions = new RowDefinitions { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto), _timelineRow }
            };

            _timelineSplitter = new GridSplitter { Height = 2, ResizeDirection = GridResizeDirection.Rows, Background = Ui.Gutter };
            Grid.SetRow(canvasAreaHost, 1);
            Grid.SetRow(_timelineSplitter, 2);
            Grid.SetRow(_timeline, 3);
            _centerGrid.Children.Add(_tabHost);
            _centerGrid.Children.Add(canvasAreaHost);
            _centerGrid.Children.Add(_timelineSplitter);
            _centerGrid.Children.Add(_timeline);

            _toolbarHost = new Border { Child = _toolbar, Margin = new Thickness(0, 0, 2, 0), Background = Ui.Chrome };

            // Same pattern as the timeline: the stored dock width is clamped to 220–600 on load,
            // and MinWidth 200 bounds splitter drags.
            _dockColumn = new ColumnDefinition(new GridLength(Math.Clamp(Settings.RightDockWidth, 220, 600))) { MinWidth = 200 };
            // Columns from left to right: the toolbar (Auto), the center grid taking the remaining
            // space, the splitter (Auto) and the dock column.
            _layout = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), _dockColumn }
            };

            _dockSplitter = new GridSplitter { Width = 2, ResizeDirection = GridResizeDirection.Columns, Background = Ui.Gutter };
            Grid.SetColumn(_centerGrid, 1);
            Grid.SetColumn(_dockSplitter, 2);
            Grid.SetColumn(_dock, 3);
            _layout.Children.Add(_toolbarHost);
            _layout.Children.Add(_centerGrid);
            _layout.Children.Add(_dockSplitter);
            _layout.Children.Add(_dock);

            _optionsHost.Background = Ui.Chrome;
            _optionsHost.Margin = new Thickness(0, 0, 0, 2);

            // Enter applies the typed zoom: "%" is stripped and the text trimmed, so "250%" or "
            // 250 " parses to 250 and zooms to 2.5 around the viewport center. Zero, negative or
            // unparsable input leaves the zoom as it was. Either way focus goes back to the
            // canvas, which also lets RefreshStatus write the box again, since it skips the box
            // while it has focus.
            _zoomBox.KeyDown += (_, e) =>
            {
                if (e.Key != Key.Enter || View == null) return;
                if (double.TryParse(_zoomBox.Text?.Replace("%", string.Empty).Trim(), out var percent) && percent > 0)
                {
                    View.ZoomTo(percent / 100, View.ViewportCenter);
                    InvalidateOverlay();
                }

                Canvas.Focus();
            };

            // The 0–1 range matches the float fractions that work passed to RunBusyAsync reports
            // through its IProgress.
            _busyProgress = new ProgressBar { Width = 260, Minimum = 0, Maximum = 1 };

            // Status strip at the bottom: zoom box, sprite info and the color and coordinates under the cursor.
            var status = new DockPanel { Height = 22, Margin = new Thickness(4, 0) };
            // The zoom box, sprite info and cursor info are docked left; _status, added after,
            // fills the rest of the strip and is trimmed with an ellipsis when it doesn't fit.
            var zoomRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            zoomRow.Children.Add(_zoomBox);
            zoomRow.Children.Add(_docInfo);
            zoomRow.Children.Add(_cursorInfo);
            DockPanel.SetDock(zoomRow, Dock.Left);
            status.Children.Add(zoomRow);
            status.Children.Add(_status);
            var statusHost = new Border { Child = status, Margin = new Thickness(0, 2, 0, 0), Background = Ui.Chrome };

            // DockPanel gives its last child the leftover space, so _layout, added after the title
            // bar, options bar and status strip, takes everything between them.
            var content = new DockPanel { Background = Ui.Gutter };
            DockPanel.SetDock(_titleBar, Dock.Top);
            DockPanel.SetDock(_optionsHost, Dock.Top);
            DockPanel.SetDock(statusHost, Dock.Bottom);
            content.Children.Add(_titleBar);
            content.Children.Add(_optionsHost);
            content.Children.Add(statusHost);
            content.Children.Add(_layout);

            var busyStack = new StackPanel { Spacing = 10, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            busyStack.Children.Add(_busyText);
            busyStack.Children.Add(_busyProgress);
            // A Border with a background takes pointer input, so while visible this translucent
            // layer catches clicks meant for the controls below it.
            _busy = new Border { IsVisible = false, Background = new SolidColorBrush(Color.FromArgb(0x78, 0, 0, 0)), Child = busyStack };
            var rootGrid = new Grid();

            // Children of rootGrid stack in the order added: the content, then the palette above
            // it, then the busy overlay above both.
            _palette = new CommandPalette(this);
            rootGrid.Children.Add(content);
            rootGrid.Children.Add(_palette);
            rootGrid.Children.Add(_busy);
            Content = rootGrid;

            // Tunnel routing lets the window see keys before the focused control does, which is
            // why OnKeyDownTunnel has to check for text inputs itself and leave their keys alone.
            AddHandler(KeyDownEvent, OnKeyDownTunnel, RoutingStrategies.Tunnel);
            AddHandler(KeyUpEvent, OnKeyUpTunnel, RoutingStrategies.Tunnel);
            AddHandler(DragDrop.DragOverEvent, OnDragOver);
            AddHandler(DragDrop.DropEvent, OnDrop);
            DragDrop.SetAllowDrop(this, true);

            // The playback timer is started only by StartPlayback. The auto-save timer is not
            // started here; RestartAutoSave starts it once the window has opened.
            _playTimer.Tick += (_, _) => AdvancePlayback();
            _autoSaveTimer.Tick += (_, _) => BackupSprites();

            // No view exists yet, so this first pass shows the start screen and hides the tabs,
            // rulers and timeline.
            ApplyVisibility();
            RefreshOptions();
            RefreshTabs();
            RefreshStatus();

            // OnClosing can cancel the close to prompt for unsaved sprites, and Closed only runs
            // once the window has actually gone.
            Closing += OnClosing;
            Closed += (_, _) =>
            {
                // Timers are stopped so no further tick runs against the closed window; the canvas
                // and preview panel stop their own timers as well.
                _playTimer.Stop();
                _autoSaveTimer.Stop();
                _recovery.Dispose();
                Canvas.StopTimers();
                (_dock.Get("preview") as PreviewPanel)?.Stop();
            };

            Opened += (_, _) =>
            {
                // From here on, resize and move events count as user placement changes worth
                // saving.
                _windowPlacementApplied = true;
                RestartAutoSave();
                // Posted at Background priority, so the recovery prompt appears after the window
                // has finished opening and not in the middle of the Opened handler.
                Dispatcher.UIThread.Post(() => _ = RestoreRecoveredAsync(), DispatcherPriority.Background);
            };
            Resized += (_, _) => QueueWindowPlacementSave();
            PositionChanged += (_, _) => QueueWindowPlacementSave();
        }

        public PixelEditorServices Services { get; }
        public EditorSettings Settings { get; }
        public CanvasView Canvas { get; }
        public PanelDock Panels => _dock;
        public ToolManager Tools { get; }

        /// <summary>Every open sprite, in tab order.</summary>
        public IReadOnlyList<SpriteView> Views => _views;

        /// <summary>The sprite currently shown in the canvas.</summary>
        public SpriteView? View => _view;

        /// <summary>Shorthand for the sprite of the current view.</summary>
        public Sprite? Sprite => _view?.Sprite;

        /// <summary>Modifier keys of the current key event; shared by key shortcuts and in-progress tool gestures.</summary>
        public KeyModifiers LastModifiers { get; private set; }

        /// <summary>Polygon points of the Custom tip; editable from the options bar.</summary>
        public SKPointI[]? CustomTip { get; set; }

        /// <summary>
        /// Holds the views in tab order; _view is either null, when no sprite is open, or one of
        /// these views.
        /// </summary>
        private readonly List<SpriteView> _views = [];
        private SpriteView? _view;

        private uint _foreground;
        private uint _background;

        private readonly Border _optionsHost = new() { Padding = new Thickness(6, 3), Height = 38 };
        private readonly StackPanel _tabs = new() { Orientation = Orientation.Horizontal };
        private readonly TextBlock _status = new() { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, FontSize = 11, Classes = { "dim" } };
        private readonly TextBlock _docInfo = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0), FontSize = 11, Classes = { "dim" } };
        private readonly TextBlock _cursorInfo = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0), MinWidth = 150, FontSize = 11, Classes = { "dim" } };
        private readonly TextBox _zoomBox = new()
        {
            Width = 54,
            MinHeight = 18,
            Height = 18,
            Padding = new Thickness(4, 0),
            FontSize = 11,
            VerticalContentAlignment = VerticalAlignment.Center,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent
        };
        private readonly Border _busy;
        private readonly CommandPalette _palette;
        private readonly Ruler _rulerTop, _rulerLeft;
        private readonly Border _rulerCorner;

        // The marching-ants overlay redraws on a timer, so the rulers are only refreshed when what they
        // show actually changed.
        private (double, double, double, int) _rulerState;
        private readonly TextBlock _busyText = new() { Foreground = Brushes.White, FontSize = 14 };
        private readonly ProgressBar _busyProgress;
        /// <summary>
        /// Text from SetStatus that takes priority over the active tool's hint; ActivateView and
        /// OnToolChanged clear it so an old message doesn't outlive its context.
        /// </summary>
        private string? _statusOverride;

        private readonly ToolbarControl _toolbar;
        private readonly PanelDock _dock;
        private readonly Timeline _timeline;
        private readonly Grid _layout, _centerGrid;
        private readonly ColumnDefinition _dockColumn;
        private readonly RowDefinition _timelineRow;
        private readonly GridSplitter _dockSplitter, _timelineSplitter;
        private readonly Border _toolbarHost, _tabHost;
        private readonly StartScreen _startScreen;

        private readonly DispatcherTimer _playTimer = new();
        /// <summary>
        /// Frame indices in the order they are played, as built by SpriteOps.PlaybackSequence;
        /// _playIndex is the position in this list, not a frame number.
        /// </summary>
        private List<int> _playSequence = [];
        private int _playIndex;

        private readonly DispatcherTimer _autoSaveTimer = new();
        private readonly Recovery _recovery;

        private bool _panelsHidden;
        /// <summary>
        /// Set after every dirty sprite has been closed through the prompts; Close is then called
        /// again, and the second OnClosing pass sees this flag and only saves settings.
        /// </summary>
        private bool _closingConfirmed;

        /// <summary>
        /// Zoom last written into the tab labels; RefreshStatus compares against it to decide
        /// whether the tabs need rebuilding.
        /// </summary>
        private double _shownZoom;
        /// <summary>
        /// Counts RunBusyAsync calls in progress, so an inner call finishing doesn't hide the
        /// overlay while an outer one is still running.
        /// </summary>
        private int _busyCount;
        /// <summary>
        /// Starts at 1; the SelectedTile setter clamps any value below 0 up to 0.
        /// </summary>
        private int _selectedTile = 1;
        /// <summary>
        /// The tool to switch back to when Alt is released; null means no spring-return is active.
        /// </summary>
        private ToolBase? _springReturn;

        /// <summary>True while a long operation is running.</summary>
        public bool IsBusy => _busyCount > 0;

        /// <summary>Runs a long operation, with a blocking progress overlay on top of the UI.</summary>
        public async Task RunBusyAsync(string message, Func<IProgress<float>, Task> work)
        {
            // The counter goes up before anything else so IsBusy is already true when work starts;
            // a nested call overwrites the message and resets the bar to 0.
            _busyCount++;
            _busyText.Text = message;
            _busyProgress.Value = 0;
            _busy.IsVisible = true;

            // Progress<T> posts its callback to the synchronization context current when it is
            // created, here the UI thread's, so work running elsewhere can report without touching
            // the bar directly.
            var progress = new Progress<float>(value => _busyProgress.Value = value);

            try
            {
                // A failure is shown as a message and not rethrown, so a caller awaiting
                // RunBusyAsync sees it complete normally either way.
                await work(progress);
            }
            catch (Exception e)
            {
                ShowMessage(string.Format(Strings.Message_OperationFailed, e.Message));
            }
            finally
            {
                // Runs on success and failure alike; the overlay hides only when the outermost
                // call finishes.
                _busyCount--;
                if (_busyCount == 0) _busy.IsVisible = false;
            }
        }

        public void ShowMessage(string text) => DialogBuilder.ShowMessageAsync(this, Strings.Window_Name, text);

        public Task<string?> PromptTextAsync(string title, string label, string initial) => DialogBuilder.PromptAsync(this, title, label, initial);

        /// <summary>Runs a registered command, after the checks and preparations it asks for.</summary>
        public void Execute(string commandId)
        {
            // An unknown id, or any command while busy, is ignored without a message; the
            // command's own CanExecute check follows.
            EditorCommand? command = CommandRegistry.Get(commandId);
            if (command == null || IsBusy) return;

            if (command.CanExecute != null && !command.CanExecute(this)) return;

            // Commands that don't keep a floating selection first cancel the active tool's pending
            // edit and then commit any floating pixels, so the command works on settled layer
            // contents and the move stays its own undo step.
            if (!command.KeepsFloating)
            {
                if (Tools.Active.HasPendingEdit) Tools.Active.Cancel();
                CommitFloating();
            }

            // Playback is stopped for commands that ask for it, before they run, since it shows a
            // different frame than the one being edited.
            if (command.StopsPlayback) StopPlayback();

            try
            {
                command.Execute(this);
            }
            catch (Exception e)
            {
                // The failure message names the command without its trailing "...", so a command
                // labelled "Resize..." is reported as "Resize".
                ShowMessage(string.Format(Strings.Message_CommandFailed, command.Text.Replace("...", string.Empty), e.Message));
            }
        }

        public void TogglePanels()
        {
            _panelsHidden = !_panelsHidden;
            ApplyVisibility();
        }

        public void ToggleFullScreen()
        {
            // From Normal or Maximized this enters full screen, and leaving full screen always
            // goes to Normal, so a window that was maximized comes back un-maximized.
            WindowState = WindowState == WindowState.FullScreen ? WindowState.Normal : WindowState.FullScreen;
            ApplyVisibility();
        }

        /// <summary>Shows or hides the bars, panels, rulers, timeline, tabs and start screen to match the settings and the open sprites.</summary>
        public void ApplyVisibility()
        {
            // Panels hidden with Tab hides the toolbar, options bar, dock and timeline; the tabs
            // and rulers depend only on an open sprite, and the title bar only on full screen.
            bool panels = !_panelsHidden;
            bool hasSprite = _view != null;

            _titleBar.IsVisible = WindowState != WindowState.FullScreen;
            _toolbarHost.IsVisible = panels && Settings.ToolbarVisible;
            _optionsHost.IsVisible = panels && Settings.OptionsVisible;
            _dock.IsVisible = panels && Settings.RightDockVisible;
            _dockSplitter.IsVisible = _dock.IsVisible;
            // A hidden dock collapses its column to width 0 and minimum 0; when shown, the width
            // is re-read from Settings.RightDockWidth with the same 220–600 clamp as in the
            // constructor.
            _dockColumn.Width = _dock.IsVisible ? new GridLength(Math.Clamp(Settings.RightDockWidth, 220, 600)) : new GridLength(0);
            _dockColumn.MinWidth = _dock.IsVisible ? 200 : 0;

            bool rulers = Settings.ShowRulers && hasSprite;
            _rulerTop.IsVisible = _rulerLeft.IsVisible = _rulerCorner.IsVisible = rulers;

            bool timeline = panels && Settings.TimelineVisible && hasSprite;
            _timeline.IsVisible = timeline;
            _timelineSplitter.IsVisible = timeline;
            _timelineRow.Height = timeline ? new GridLength(Math.Clamp(Settings.TimelineHeight, 90, 600)) : new GridLength(0);
            _timelineRow.MinHeight = timeline ? 80 : 0;

            _tabHost.IsVisible = hasSprite;

            bool showStart = !hasSprite;
            // The start screen is refreshed only on the transition from hidden to shown, not on
            // every call while it is already up.
            if (showStart && !_startScreen.IsVisible) _startScreen.Refresh();
            _startScreen.IsVisible = showStart;
        }

        public void RefreshStartScreen()
        {
            if (_startScreen.IsVisible) _startScreen.Refresh();
        }

        public void ToggleToolbarColumns() => _toolbar.ToggleColumns();

        /// <summary>Adds a sprite as a new tab and shows it.</summary>
        public void OpenSprite(Sprite sprite, string? historyName = null)
        {
            // The undo depth comes from settings, and a sprite with an empty palette gets a copy
            // of the default one before the history records its first state.
            sprite.History.MaxStates = Settings.HistoryStates;
            if (sprite.Palette.Count == 0) sprite.Palette = Palettes.Default.ToList();
            // The first history state is the sprite as opened, labelled with the given name or the
            // default open label; recovery passes its own label here.
            sprite.History.Initialize(historyName ?? Strings.History_Open);

            // The view is appended, so the new tab appears last and becomes the active one.
            var view = new SpriteView(sprite);
            _views.Add(view);
            ActivateView(view);
        }

        /// <summary>
        /// Makes a view the one the canvas, panels and tools work on; activating the view that is
        /// already active does nothing.
        /// </summary>
        public void ActivateView(SpriteView view)
        {
            if (_view == view) return;

            // The floating commit and the playback stop act on the current _view, so they have to
            // happen before it is replaced; the tool is deactivated before the swap and activated
            // after, so it detaches from the old sprite and attaches to the new one.
            CommitFloating();
            StopPlayback();
            Tools.Active.Deactivate();
            _view = view;
            Tools.Active.Activate();
            _statusOverride = null;

            ApplyVisibility();
            RefreshPanels();
            RefreshOptions();
            InvalidateCanvas();
        }

        /// <summary>
        /// Each setter stores the color, writes it into Settings as "#"+hex straight away (written
        /// to disk later by SaveSettings) and refreshes the toolbar swatches, the color panel and
        /// the palette's selection.
        /// </summary>
        public uint ForegroundColor
        {
            get => _foreground;
            set { _foreground = value; Settings.Foreground = "#" + Argb.ToHex(value); _toolbar.RefreshColors(); _dock.Get("color")?.Refresh(); (_dock.Get("palette") as PalettePanel)?.RefreshSelection(); }
        }

        public uint BackgroundColor
        {
            get => _background;
            set { _background = value; Settings.Background = "#" + Argb.ToHex(value); _toolbar.RefreshColors(); _dock.Get("color")?.Refresh(); (_dock.Get("palette") as PalettePanel)?.RefreshSelection(); }
        }

        /// <summary>
        /// Negative values clamp to 0, so -3 becomes 0; the options bar is rebuilt only when the
        /// tile stamp tool is active.
        /// </summary>
        public int SelectedTile
        {
            get => _selectedTile;
            set { _selectedTile = Math.Max(0, value); (_dock.Get("tiles") as TilesPanel)?.RefreshSelection(); if (Tools.Active.Id == ToolId.TileStamp) RefreshOptions(); }
        }

        public void ShowCommandPalette() => _palette.Open();

        public void AddRecentColor(uint color)
        {
            // Transparent isn't a paintable color, so it never goes into the history.
            if (color >> 24 == 0) return;
            // The list is kept most-recent-first with no duplicates, and it is edited in place
            // inside Settings.
            List<uint> recent = Settings.RecentColors;

            // A color already at the front leaves the list as it is, so picking the same color
            // repeatedly costs nothing.
            if (recent.Count > 0 && recent[0] == color) return;

            // A color further down is moved to the front: with [A, B, C], adding C gives [C, A,
            // B].
            recent.Remove(color);
            recent.Insert(0, color);

            // Entries past EditorSettings.MaxRecentColors are dropped from the end, so the oldest
            // color falls off first.
            if (recent.Count > EditorSettings.MaxRecentColors) recent.RemoveRange(EditorSettings.MaxRecentColors, recent.Count - EditorSettings.MaxRecentColors);

            _dock.Get("color")?.Refresh();
        }

        /// <summary>
        /// The tuple is built from the current values before either setter runs, so the two colors
        /// trade places and both setters save and refresh.
        /// </summary>
        public void SwapColors() => (ForegroundColor, BackgroundColor) = (BackgroundColor, ForegroundColor);

        public void InvalidateCanvas(SKRectI? area = null)
        {
            // The area, or null, is handed to the view before the canvas is asked to repaint.
            _view?.MarkDirty(area);

            Canvas.InvalidateVisual();
        }

        /// <summary>Refreshes the rulers; their ticks follow the viewport.</summary>
        public void InvalidateRulers()
        {
            // Repaints both rulers and the canvas at once, unlike SyncRulers, which skips the work
            // when nothing the rulers show has changed.
            _rulerTop.InvalidateVisual();
            _rulerLeft.InvalidateVisual();
            Canvas.InvalidateVisual();
        }

        /// <summary>
        /// Refreshes the rulers only when the viewport moved or a guide changed. Ants, the selection bounds
        /// and the cursor markers can all invalidate the canvas many times a second; the rulers don't.
        /// </summary>
        public void SyncRulers()
        {
            // Does nothing with no view or with the rulers hidden; otherwise the zoom, pan and
            // guide count are compared with the tuple stored last time.
            if (_view == null || !_rulerTop.IsVisible) return;
            var state = (_view.Zoom, _view.PanX, _view.PanY, _view.Guides.Count);
            if (state == _rulerState) return;
            _rulerState = state;
            // The repaint is posted to the dispatcher, so it runs after the current work is done
            // rather than inside it.
            Dispatcher.UIThread.Post(() =>
            {
                _rulerTop.InvalidateVisual();
                _rulerLeft.InvalidateVisual();
            });
        }

        /// <summary>
        /// Repaints the canvas and refreshes the status strip, without marking any sprite area
        /// dirty.
        /// </summary>
        public void InvalidateOverlay()
        {
            Canvas.InvalidateVisual();
            RefreshStatus();
        }

        public void RefreshPanels()
        {
            // Refreshes the visible dock panels, timeline, swatches, tabs, window title and
            // status, then repaints the canvas.
            _dock.RefreshVisible();
            _timeline.Refresh();
            _toolbar.RefreshColors();
            RefreshTabs();
            UpdateTitle();
            RefreshStatus();
            Canvas.InvalidateVisual();
        }

        public void RefreshTimeline() => _timeline.Refresh();

        /// <summary>
        /// Rebuilds the whole options bar from scratch on every call, which is why tool changes,
        /// view switches, floating edits and tile selection all call it.
        /// </summary>
        public void RefreshOptions()
        {
            var builder = new OptionsBuilder(this);

            // The tool entry shows the current tool next to a chevron; clicking it pops up its whole group,
            // and choosing an entry makes that tool the group's representative (Aseprite's tool button).
            var current = Tools.Active;
            // The button shows the active tool's icon and a chevron, and its flyout lists the
            // other tools in the same group.
            Button toolButton = new Button
            {
                Classes = { "icon" },
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 3,
                    Children = { new IconView(current.Icon, 20), new IconView("pixel-editor/chevron-down", 10) }
                },
                Padding = new Thickness(5, 3),
                VerticalAlignment = VerticalAlignment.Center
            };
            ToolTip.SetTip(toolButton, current.Name);
            var flyout = new MenuFlyout();
            // Each entry captures its own tool, so clicking selects that tool through
            // Tools.Select, which then raises ActiveChanged and rebuilds this bar.
            foreach (ToolBase tool in Tools.GroupOf(current).Tools)
            {
                var item = new MenuItem { Header = tool.Name, Icon = new IconView(tool.Icon, 16) };
                ToolBase captured = tool;
                item.Click += (_, _) => Tools.Select(captured);
                flyout.Items.Add(item);
            }

            toolButton.Flyout = flyout;

            var options = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
            options.Children.Add(toolButton);
            options.Children.Add(new Border { Classes = { "vsep" } });

            // If the tool fails to build its options, the exception message is shown as a label in
            // their place, so the rest of the bar still appears.
            try
            {
                current.BuildOptions(builder);
            }
            catch (Exception e)
            {
                builder.Label(e.Message);
            }

            options.Children.Add(builder.Root);

            // View toggles ride on the options bar, right-aligned — Aseprite has the icons on its options
            // bar rather than on a menu of their own.
            var view = new OptionsBuilder(this);
            // Each toggle shows the setting's value when the bar is built and, when clicked, runs
            // its command through Execute, so the usual busy and floating checks apply. With
            // Symmetry set to Both, both symmetry toggles show as on.
            view.Toggle("pixel-editor/symmetry-horizontal", Strings.Command_SymmetryHorizontal, Settings.Symmetry is SymmetryMode.Horizontal or SymmetryMode.Both, _ => Execute("view.symmetryHorizontal"));
            view.Toggle("pixel-editor/symmetry-vertical", Strings.Command_SymmetryVertical, Settings.Symmetry is SymmetryMode.Vertical or SymmetryMode.Both, _ => Execute("view.symmetryVertical"));
            view.Toggle("pixel-editor/tiled", Strings.Command_TiledMode, Settings.Tiled != TiledMode.None, _ => Execute("view.tiled"));
            view.Separator();
            view.Toggle("pixel-editor/pixel-grid", Strings.Command_PixelGrid, Settings.ShowPixelGrid, _ => Execute("view.pixelGrid"));
            view.Toggle("pixel-editor/grid", Strings.Command_Grid, Settings.ShowGrid, _ => Execute("view.grid"));
            view.Toggle("pixel-editor/snap-to-grid", Strings.Command_SnapToGrid, Settings.SnapToGrid, _ => Execute("view.snapToGrid"));
            view.Separator();
            view.Toggle("pixel-editor/onion-skin", Strings.Command_OnionSkin, Settings.OnionSkin, _ => Execute("frame.onionSkin"));
            view.Root.Margin = new Thickness(12, 0, 0, 0);
            var row = new DockPanel();
            // The view toggles are docked right and added first, so they keep their space; the
            // tool options fill the rest inside a scroll viewer with its scrollbar hidden.
            DockPanel.SetDock(view.Root, Dock.Right);
            row.Children.Add(view.Root);
            row.Children.Add(new ScrollViewer { Content = options, HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled });
            _optionsHost.Child = row;
        }

        /// <summary>
        /// Passing null drops the override and shows the active tool's hint again.
        /// </summary>
        public void SetStatus(string? text)
        {
            _statusOverride = text;
            _status.Text = text ?? Tools.Active.Hint;
        }

        /// <summary>Shows the pixel coordinates and the color under the cursor in the status bar.</summary>
        public void UpdateCursorStatus(int? x, int? y)
        {
            // A null coordinate means the cursor left the canvas: the readout and both ruler
            // markers are cleared.
            if (x == null || y == null)
            {
                _cursorInfo.Text = string.Empty;
                _rulerTop.SetMarker(null);
                _rulerLeft.SetMarker(null);
                return;
            }

            // The sample covers all layers, and the hex code is shown only when the color isn't
            // fully transparent, for example "X: 3  Y: 5   #FF0000FF".
            var color = SampleColor(x.Value, y.Value, allLayers: true);
            var text = color is uint c && c >> 24 != 0
                ? $"X: {x}  Y: {y}   #{Argb.ToHex(c)}"
                : $"X: {x}  Y: {y}";

            // While a selection exists, its bounding size is appended to the readout.
            if (Sprite is { Selection: { IsEmpty: false } selection })
            {
                text += "   " + string.Format(Strings.Status_Selection, selection.Bounds.Width, selection.Bounds.Height);
            }

            _cursorInfo.Text = text;

            // The markers sit at the pixel's center, so pixel 3 puts a marker at 3.5 on the ruler.
            _rulerTop.SetMarker(x.Value + 0.5);
            _rulerLeft.SetMarker(y.Value + 0.5);
        }

        public void RefreshStatus()
        {
            // With no open sprite the zoom box, sprite info and status are all blanked.
            if (View == null)
            {
                _zoomBox.Text = string.Empty;
                _docInfo.Text = string.Empty;
                _status.Text = string.Empty;
                return;
            }

            // Typing into the box is in progress; don't overwrite it.
            if (!_zoomBox.IsFocused) _zoomBox.Text = $"{View.Zoom * 100:0.##}%";

            // Zoom is the one thing here that changes without going through a sprite change, so the open
            // tab's percentage has to be refreshed when it does.
            if (View.Zoom != _shownZoom) RefreshTabs();

            // The frame is shown 1-based: with ShownFrame 0 of 4 frames, the text reads frame 1 of
            // 4, with that frame's duration.
            var sprite = View.Sprite;
            _docInfo.Text = string.Format(Strings.Status_SpriteInfo,
                sprite.Width, sprite.Height, View.ShownFrame + 1, sprite.Frames.Count, sprite.Frames[View.ShownFrame].Duration);

            _status.Text = _statusOverride ?? Tools.Active.Hint;
        }

        private void OnToolChanged()
        {
            // A new tool drops any override message and rebuilds the options bar; the status shows
            // the new tool's hint only while a sprite is open.
            _statusOverride = null;

            RefreshOptions();
            _status.Text = View != null ? Tools.Active.Hint : string.Empty;
            Canvas.UpdateCursor();
            Canvas.InvalidateVisual();
        }

        public async Task<bool> CloseViewAsync(SpriteView view)
        {
            // Returns false without closing when busy, when the save prompt is dismissed, or when
            // saving fails; true once the view is gone.
            if (IsBusy) return false;

            if (view.Sprite.IsDirty)
            {
                // The view is activated first so the prompt is about the sprite on screen, and
                // because SaveAsync is given only the window, so it saves whatever is active.
                ActivateView(view);

                bool? choice = await DialogBuilder.ConfirmAsync(this, Strings.Window_Name,
                    string.Format(Strings.Message_SaveChanges, view.Sprite.DisplayName),
                    Strings.Command_Save, Strings.Message_DontSave);

                if (choice == null) return false;  // cancel keeps the sprite open

                // An answer of true saves first and stops the close if the save doesn't succeed;
                // false closes without saving.
                if (choice == true && !await EditorCommands.SaveAsync(this, false)) return false;
            }

            // Floating pixels and playback belong to the active view, so they are settled before
            // that view is disposed.
            if (_view == view)
            {
                CommitFloating();
                StopPlayback();
            }

            // The index is read before removal so the neighbouring tab can be chosen below; the
            // sprite's recovery backup is removed along with the view.
            int index = _views.IndexOf(view);
            _views.Remove(view);
            _recovery.Remove(view.Sprite);
            view.Dispose();

            if (_view == view)
            {
                _view = null;

                // The tab that slid into the closed one's place is chosen, or the new last tab:
                // closing index 2 of [a, b, c] leaves count 2 and Math.Clamp(2, 0, 1) picks b,
                // while closing index 0 picks the old b at index 0.
                SpriteView? next = _views.Count > 0 ? _views[Math.Clamp(index, 0, _views.Count - 1)] : null;

                if (next != null)
                {
                    ActivateView(next);
                }
                else
                {
                    // With nothing left open, this shows the start screen, hides the tabs, rulers
                    // and timeline, and blanks the panels and options.
                    ApplyVisibility();
                    RefreshPanels();
                    RefreshOptions();
                }
            }

            RefreshTabs();
            InvalidateCanvas();
            return true;
        }

        private void RefreshTabs()
        {
            // Records the zoom being written so RefreshStatus knows when the labels are out of
            // date, then rebuilds every tab.
            _shownZoom = View?.Zoom ?? 0;
            _tabs.Children.Clear();

            foreach (SpriteView v in _views)
            {
                bool active = v == _view;
                SpriteView captured = v;

                var sprite = v.Sprite;
                // The label is the name, the zoom to one decimal and " *" when dirty: zoom 1.5
                // reads "150%" and 0.333 reads "33.3%".
                string name = $"{sprite.DisplayName} @ {v.Zoom * 100:0.#}%{(sprite.IsDirty ? " *" : string.Empty)}";

                var close = new Button
                {
                    Classes = { "icon" },
                    Content = new IconView("pixel-editor/close", 10),
                    Padding = new Thickness(3),
                    Width = 16,
                    Height = 16,
                    VerticalAlignment = VerticalAlignment.Center,
                    Opacity = active ? 1 : 0.6
                };
                ToolTip.SetTip(close, Strings.Command_Close);
                // The close button marks its Click handled so it doesn't bubble further, then
                // closes its own captured view, which may prompt to save.
                close.Click += async (_, e) =>
                {
                    e.Handled = true;
                    await CloseViewAsync(captured);
                };

                var label = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
                label.Children.Add(new TextBlock { Text = name, VerticalAlignment = VerticalAlignment.Center, Foreground = active ? Brushes.White : Ui.DimBrush });
                label.Children.Add(close);

                var tab = new Border
                {
                    Child = label,
                    Padding = new Thickness(12, 0, 6, 0),
                    Height = 28,
                    Margin = new Thickness(0, 0, 1, 0),
                    Background = active ? Ui.Chrome : new SolidColorBrush(Color.FromRgb(42, 42, 42)),
                    BorderBrush = active ? PhotoEditorTheme.AccentBorderBrush : Brushes.Transparent,
                    BorderThickness = new Thickness(0, active ? 2 : 0, 0, 0),
                    Cursor = new Cursor(StandardCursorType.Hand)
                };
                ToolTip.SetTip(tab, sprite.FilePath ?? sprite.Title);
                // Pressing a tab with the middle button closes it; any other button activates it.
                tab.PointerPressed += (_, e) =>
                {
                    // A middle click closes the document, like any editor tab.
                    if (e.GetCurrentPoint(tab).Properties.IsMiddleButtonPressed)
                    {
                        // The close is started and not awaited, since a pointer handler can't wait
                        // for the save prompt.
                        _ = CloseViewAsync(captured);
                    }
                    else
                    {
                        ActivateView(captured);
                    }
                };
                _tabs.Children.Add(tab);
            }
        }

        private void UpdateTitle()
        {
            // The window title uses the format string, while the drawn title bar text shows the
            // name with " *" when dirty, or the plain editor name.
            Title = Sprite != null ? string.Format(Strings.Window_TitleWithSprite, Sprite.DisplayName) : Strings.Window_Title;
            _titleText.Text = Sprite != null ? Sprite.DisplayName + (Sprite.IsDirty ? " *" : string.Empty) : Strings.Window_Name;
        }

        private async Task<IStorageFolder?> StartFolderAsync()
        {
            // Pickers start in the folder of the active sprite's file or, for an unsaved sprite or
            // none, the services' default folder; an empty result returns null and the picker uses
            // its own start.
            string? folder = Sprite?.FilePath != null ? Path.GetDirectoryName(Sprite.FilePath) : Services.DefaultFolder;

            return string.IsNullOrEmpty(folder) ? null : await StorageProvider.TryGetFolderFromPathAsync(folder);
        }

        public async Task<IReadOnlyList<string>> PickOpenFilesAsync(string title, bool multiple, params (string Name, string[] Extensions)[] types)
        {
            // Each type's extensions become patterns by prefixing "*", so ".png" becomes "*.png",
            // and an all-files filter is appended last.
            IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = title,
                AllowMultiple = multiple,
                SuggestedStartLocation = await StartFolderAsync(),
                FileTypeFilter = [.. types.Select(t => new FilePickerFileType(t.Name) { Patterns = t.Extensions.Select(e => "*" + e).ToArray() }), FilePickerFileTypes.All]
            });

            // Only items that have a local path are returned; any others are dropped from the
            // list.
            return files.Select(f => f.TryGetLocalPath()).Where(p => p != null).Select(p => p!).ToList();
        }

        public async Task<string?> PickSaveFileAsync(string title, string suggestedName, params (string Name, string[] Extensions)[] types)
        {
            // The suggested file type is the first whose extensions include the suggested name's
            // extension, ignoring case, so "sprite.PNG" matches a type listing ".png".
            var choices = types.Select(t => new FilePickerFileType(t.Name) { Patterns = t.Extensions.Select(e => "*" + e).ToArray() }).ToList();
            string extension = Path.GetExtension(suggestedName);
            // With no match, the default extension and the selected file type fall back to the
            // first type and its first extension.
            int match = Array.FindIndex(types, t => t.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase));

            IStorageFile? file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = title,
                SuggestedFileName = suggestedName,
                SuggestedStartLocation = await StartFolderAsync(),
                DefaultExtension = match >= 0 ? extension : types[0].Extensions[0],
                SuggestedFileType = match >= 0 ? choices[match] : choices[0],
                ShowOverwritePrompt = true,
                FileTypeChoices = choices
            });

            return file?.TryGetLocalPath();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // Every state change except a switch to Minimized is recorded, so _restoreWindowState
            // holds the state to return to.
            if (change.Property == WindowStateProperty && change.GetNewValue<WindowState>() is var state && state != WindowState.Minimized)
            {
                _restoreWindowState = state;
            }
        }

        /// <summary>Brings the editor to the front; used when <c>OpenFileAction</c> asks for the already-open editor.</summary>
        public void BringToFront()
        {
            // Shows a hidden window, restores a minimized one to its previous state, then
            // activates it.
            if (!IsVisible) Show();
            if (WindowState == WindowState.Minimized) WindowState = _restoreWindowState;
            Activate();
        }

        private async void OnClosing(object? sender, WindowClosingEventArgs e)
        {
            // Closing is refused while a long operation runs.
            if (IsBusy)
            {
                e.Cancel = true;
                return;
            }

            // The second pass, after every dirty view was closed through its prompt, only saves
            // settings and lets the close go ahead.
            if (_closingConfirmed)
            {
                SaveSettings();
                return;
            }

            // A floating move is committed first so it is counted as a change when the dirty check
            // runs.
            CommitFloating();

            if (_views.Any(v => v.Sprite.IsDirty))
            {
                // Cancel has to be set before the first await, since the async handler returns to
                // the caller at that point and the close has already been decided.
                e.Cancel = true;

                // A copy is walked because CloseViewAsync removes each view from _views; the first
                // cancelled or failed close stops the loop with the window still open.
                foreach (SpriteView v in _views.ToList())
                {
                    if (!await CloseViewAsync(v)) return;  // cancelled or failed — the editor stays open
                }

                // All views are closed by now; Close calls OnClosing again, which takes the
                // confirmed branch above.
                _closingConfirmed = true;
                Close();
            }
            else
            {
                // With nothing unsaved, settings are saved and the views disposed directly,
                // without any prompt.
                SaveSettings();

                _view = null;

                foreach (SpriteView v in _views)
                {
                    v.Dispose();
                }

                _views.Clear();
            }
        }

        public void RestartAutoSave()
        {
            // The timer is stopped first so a new interval takes effect; zero or a negative minute
            // count leaves auto-save off, and 5 runs a backup every five minutes.
            _autoSaveTimer.Stop();

            if (Settings.AutoSaveMinutes <= 0) return;

            _autoSaveTimer.Interval = TimeSpan.FromMinutes(Settings.AutoSaveMinutes);
            _autoSaveTimer.Start();
        }

        private void BackupSprites()
        {
            // Backups copy the sprite on this (UI) thread, so never take one while a stroke — or a long
            // operation — could be writing to it: the copy would be taken mid-stroke and saved as recovery.
            if (IsBusy || Canvas.IsToolPointerDown) return;

            // Every open sprite is handed over, in tab order.
            _recovery.Backup(_views.Select(v => v.Sprite));
        }

        /// <summary>Offers to reopen what was being edited when the editor last went away without closing.</summary>
        private async Task RestoreRecoveredAsync()
        {
            // Nothing found means no prompt.
            List<RecoveredSprite> found = _recovery.FindAbandoned();
            if (found.Count == 0) return;

            // At most eight entries are listed, each the original file name or the title when
            // there is no path, plus the save time in the general short format; the prompt's count
            // still gives the full number found.
            string list = string.Join(Environment.NewLine, found.Take(8).Select(r =>
                "• " + (string.IsNullOrEmpty(r.OriginalPath) ? r.Title : Path.GetFileName(r.OriginalPath)) + " (" + r.SavedAt.ToString("g") + ")"));

            bool? answer = await DialogBuilder.ConfirmAsync(this, Strings.Window_Name,
                string.Format(Strings.Recovery_Prompt, found.Count) + Environment.NewLine + Environment.NewLine + list,
                Strings.Recovery_Restore, Strings.Recovery_Discard);

            // Dismissing the prompt returns before DiscardAbandoned, so the backups are found
            // again on the next launch.
            if (answer == null) return;

            int restored = 0;

            if (answer == true)
            {
                foreach (RecoveredSprite record in found)
                {
                    try
                    {
                        // A record that fails to load is skipped and not counted; the rest still
                        // open.
                        Sprite sprite = SpriteFile.LoadProject(record.ProjectPath);
                        // An empty original path leaves the restored sprite without a file path.
                        sprite.FilePath = string.IsNullOrEmpty(record.OriginalPath) ? null : record.OriginalPath;
                        if (!string.IsNullOrEmpty(record.Title)) sprite.Title = record.Title;

                        OpenSprite(sprite, Strings.History_Recovered);
                        // Runs after OpenSprite, which initializes the history, so the restored
                        // sprite is marked as modified.
                        sprite.History.MarkModified();  // not yet saved at the original path
                        restored++;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Either way the offer is used up: an ignored restore must not come back next launch.
            _recovery.DiscardAbandoned();

            // Restored sprites get a fresh backup right away rather than waiting for the timer,
            // now that the abandoned records are discarded.
            if (restored > 0)
            {
                RefreshTabs();
                BackupSprites();
            }
        }

        private void ApplySavedWindowState()
        {
            // Nothing is applied unless remembering window state is turned on.
            if (!Settings.RememberWindowState) return;

            VelveVik.HelpersLib.WindowState state = Settings.WindowState;

            // An empty saved size keeps the constructor's 1400 by 880.
            if (!state.Size.IsEmpty)
            {
                Width = state.Size.Width;
                Height = state.Size.Height;
            }

            if (!state.Location.IsEmpty)
            {
                var position = new global::Avalonia.PixelPoint(state.Location.X, state.Location.Y);

                // The saved position is used only if some screen contains that point; otherwise
                // the window stays centered.
                if (Screens.ScreenFromPoint(position) != null)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Position = position;
                }
            }

            // Maximized is applied last; the size and position set above are the ones it returns
            // to when un-maximized.
            if (state.IsMaximized)
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void QueueWindowPlacementSave()
        {
            // Ignored before Opened and while a save is already posted.
            if (!_windowPlacementApplied || _windowPlacementSavePending) return;
            _windowPlacementSavePending = true;

            Dispatcher.UIThread.Post(() =>
            {
                _windowPlacementSavePending = false;
                SaveNormalWindowPlacement();
            }, DispatcherPriority.Background);
        }

        private void SaveNormalWindowPlacement()
        {
            // Only a visible window in the Normal state with a real size is recorded, so maximized
            // or full screen bounds don't replace the restore size.
            if (!Settings.RememberWindowState || WindowState != WindowState.Normal || !IsVisible || Bounds.Width <= 0 || Bounds.Height <= 0)
            {
                return;
            }

            // Bounds are rounded to whole pixels, so a width of 1399.6 is stored as 1400.
            Settings.WindowState.Size = new System.Drawing.Size((int)Math.Round(Bounds.Width), (int)Math.Round(Bounds.Height));
            Settings.WindowState.Location = new System.Drawing.Point(Position.X, Position.Y);
        }

        public void SaveSettings()
        {
            // The maximized flag is updated only in the Normal or Maximized state, so closing
            // while minimized or full screen keeps the flag from before.
            if (Settings.RememberWindowState)
            {
                SaveNormalWindowPlacement();
                WindowState state = WindowState;
                if (state is WindowState.Normal or WindowState.Maximized)
                {
                    Settings.WindowState.IsMaximized = WindowState == WindowState.Maximized;
                }
            }

            // The dock saves its own layout before the sizes below are read.
            _dock.SaveLayout();

            // Sizes are remembered from the user's own dragging, never from the panels being collapsed.
            if (_dock.IsVisible && _dockColumn.ActualWidth > 0) Settings.RightDockWidth = _dockColumn.ActualWidth;
            // Same rule as the dock width: the timeline height is saved only while it is visible
            // and has a real height.
            if (_timeline.IsVisible && _timelineRow.ActualHeight > 0) Settings.TimelineHeight = _timelineRow.ActualHeight;

            // Written to the same settings path the constructor loaded from.
            Settings.Save(Services.SettingsFilePath);
        }

        /// <summary>
        /// The window is client-decorated: one dark strip holds the icon, the menus, the title and the
        /// caption buttons.
        /// </summary>
        private Border CreateTitleBar()
        {
            // The client area extends into the title bar space and native decorations are reduced
            // to the border, so this strip stands in for the native caption.
            ExtendClientAreaToDecorationsHint = true;
            ExtendClientAreaTitleBarHeightHint = TitleBarHeight;
            WindowDecorations = WindowDecorations.BorderOnly;

            // The icon ignores hit testing, so pressing it counts as pressing the title bar.
            var icon = new Image
            {
                Width = 16,
                Height = 16,
                Margin = new Thickness(10, 0, 4, 0),
                Source = LoadTitleBarIcon(),
                IsHitTestVisible = false,
                VerticalAlignment = VerticalAlignment.Center
            };
            RenderOptions.SetBitmapInterpolationMode(icon, BitmapInterpolationMode.HighQuality);

            // The menu sits in a host border so RebuildMenu can swap in a new menu without
            // rebuilding the title bar.
            _menuHost = new Border { Child = CreateMenu(), VerticalAlignment = VerticalAlignment.Center };

            var leading = new StackPanel { Orientation = Orientation.Horizontal, Children = { icon, _menuHost } };
            _titleText = new TextBlock
            {
                Text = Strings.Window_Name,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(12, 0),
                Classes = { "dim" }
            };

            // Each caption button sets the window state or calls Close itself; close goes through
            // OnClosing, so the unsaved-changes prompts still apply.
            Button minimize = CreateCaptionButton(Strings.TitleBar_Minimize, "M0 5.5 H10", WindowDecorationsElementRole.MinimizeButton);
            minimize.Click += (_, _) => WindowState = WindowState.Minimized;
            Button maximize = CreateCaptionButton(Strings.TitleBar_Maximize, MaximizeGlyph, WindowDecorationsElementRole.MaximizeButton);
            _maximizeButton = maximize;
            // The cast holds because CreateCaptionButton puts a Path in the button's content.
            _maximizeGlyph = (Shapes.Path)maximize.Content!;
            maximize.Click += OnToggleMaximize;
            Button close = CreateCaptionButton(Strings.Command_Close, "M0 0 L10 10 M10 0 L0 10", WindowDecorationsElementRole.CloseButton);
            close.Classes.Add("close");
            close.Click += (_, _) => Close();

            // The tooltip carries the command palette's shortcut, when one is bound.
            string? paletteGesture = CommandRegistry.GetGesture("help.commandPalette", Settings);
            // The tooltip adds the bound gesture in parentheses, and no parentheses appear when
            // none is bound.
            Button palette = Ui.IconButton("pixel-editor/zoom",
                Strings.Command_CommandPalette.Replace("...", string.Empty) + (paletteGesture != null ? " (" + paletteGesture + ")" : string.Empty),
                ShowCommandPalette, 14);
            // Clicking it doesn't take keyboard focus away from the canvas.
            palette.Focusable = false;
            palette.VerticalAlignment = VerticalAlignment.Center;
            palette.Margin = new Thickness(0, 0, 6, 0);
            // Marked with the User role, like the menu, so it isn't treated as part of the
            // draggable title bar.
            WindowDecorationProperties.SetElementRole(palette, WindowDecorationsElementRole.User);

            var caption = new StackPanel { Orientation = Orientation.Horizontal, Children = { palette, minimize, maximize, close } };

            // The panel's arrange code reads its children by index, so the add order — leading,
            // title, caption — is required.
            var bar = new TitleBarPanel();
            bar.Children.Add(leading);
            bar.Children.Add(_titleText);
            bar.Children.Add(caption);

            var shell = new Border { Height = TitleBarHeight, Child = bar, Background = Ui.Chrome };

            // The role lets Avalonia hand the dragging and the double-click-to-maximize gesture over to
            // the window manager, so both work the same as on any native title bar.
            WindowDecorationProperties.SetElementRole(shell, WindowDecorationsElementRole.TitleBar);
            // The glyph follows every later state change; the call below covers a maximized state
            // already set by ApplySavedWindowState, which ran before this subscription existed.
            PropertyChanged += (_, e) =>
            {
                if (e.Property == WindowStateProperty) UpdateMaximizeGlyph();
            };
            UpdateMaximizeGlyph();
            return shell;
        }

        private void UpdateMaximizeGlyph()
        {
            // Maximized shows the restore glyph and tooltip; every other state shows the maximize
            // ones.
            bool maximized = WindowState == WindowState.Maximized;
            _maximizeGlyph.Data = Geometry.Parse(maximized ? RestoreGlyph : MaximizeGlyph);
            ToolTip.SetTip(_maximizeButton, maximized ? Strings.TitleBar_Restore : Strings.TitleBar_Maximize);
        }

        /// <summary>
        /// Toggles only between Maximized and Normal; from full screen it goes to Maximized.
        /// </summary>
        private void OnToggleMaximize(object? sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// A caption button declares what it does with a role as well as a Click, so the window manager
        /// knows it as that caption button.
        /// </summary>
        private static Button CreateCaptionButton(string tip, string glyph, WindowDecorationsElementRole role)
        {
            // Stretch.None draws the path at its own coordinates inside the 10-by-10 box.
            var path = new Shapes.Path { Data = Geometry.Parse(glyph), Width = 10, Height = 10, StrokeThickness = 1, Stretch = Stretch.None };
            var button = new Button { Classes = { "caption" }, Content = path, Focusable = false };
            ToolTip.SetTip(button, tip);
            WindowDecorationProperties.SetElementRole(button, role);
            return button;
        }

        /// <summary>
        /// Lays the title bar out: both ends are measured to their desired size first, and the title is
        /// centered in whatever space is left between them.
        /// </summary>
        private sealed class TitleBarPanel : Panel
        {
            /// <summary>
            /// Sums the children's natural widths and takes the tallest height.
            /// </summary>
            protected override Size MeasureOverride(Size availableSize)
            {
                double width = 0, height = 0;

                foreach (Control child in Children)
                {
                    // Children are measured with unlimited width so each reports its natural
                    // width, which ArrangeOverride then caps.
                    child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                    width += child.DesiredSize.Width;
                    height = Math.Max(height, child.DesiredSize.Height);
                }

                // An unlimited width gets the summed width; otherwise the panel takes all the
                // width it is given.
                return new Size(double.IsInfinity(availableSize.Width) ? width : availableSize.Width, height);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // The fixed indices match the order CreateTitleBar adds the children.
                Control leading = Children[0], title = Children[1], caption = Children[2];

                // The leading block is placed first and capped at the full width, and the caption
                // gets at most what is left, so the leading block wins when space runs short.
                double leadingWidth = Math.Min(leading.DesiredSize.Width, finalSize.Width);
                double captionWidth = Math.Min(caption.DesiredSize.Width, finalSize.Width - leadingWidth);

                leading.Arrange(new Rect(0, 0, leadingWidth, finalSize.Height));
                caption.Arrange(new Rect(finalSize.Width - captionWidth, 0, captionWidth, finalSize.Height));

                // The title is centered in the whole bar when that fits between the two ends, and
                // pushed aside when not: with 1000 wide, leading 300, caption 150 and title 200,
                // the space is 550 and left = Math.Clamp(400, 300, 650) = 400, centered; with
                // leading 500, left = Math.Clamp(400, 500, 650) = 500, right after the leading
                // block.
                double centerWidth = Math.Max(0, finalSize.Width - leadingWidth - captionWidth);
                double titleWidth = Math.Min(title.DesiredSize.Width, centerWidth);
                // The upper bound is never below the lower one, since titleWidth is capped at
                // centerWidth.
                double left = Math.Clamp((finalSize.Width - titleWidth) / 2, leadingWidth, leadingWidth + centerWidth - titleWidth);

                title.Arrange(new Rect(left, 0, titleWidth, finalSize.Height));
                return finalSize;
            }
        }

        /// <summary>Builds the main menu for the title bar.</summary>
        private Menu CreateMenu()
        {
            // A transparent background and the User role let the menus sit on the strip while
            // still taking clicks instead of dragging the window.
            Menu menu = MenuBuilder.Build(this);

            // The menus sit on the title strip's own background; their default panel fill would leave a
            // grey box behind the labels.
            menu.Background = Brushes.Transparent;
            WindowDecorationProperties.SetElementRole(menu, WindowDecorationsElementRole.User);
            return menu;
        }

        /// <summary>Rebuilds the title bar's menu, picking up anything installed since it was built.</summary>
        public void RebuildMenu() => _menuHost.Child = CreateMenu();

        private static Bitmap? LoadTitleBarIcon()
        {
            // The embedded bytes are decoded with Skia and re-encoded as PNG in memory, and the
            // Avalonia Bitmap is built from that stream before the usings dispose it.
            try
            {
                using SKBitmap bitmap = VelveVik.HelpersLib.SkiaImageHelpers.ByteArrayToBitmap(VelveVikResources.IconBytes)!;
                using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                using Stream stream = data.AsStream();
                return new Bitmap(stream);
            }
            catch
            {
                // Any failure leaves the title bar without an icon instead of failing window
                // construction.
                return null;
            }
        }

        public PixelLayer? EditableLayer(bool quiet = false)
        {
            // Returns the active layer only if it can be painted on; otherwise null, with the
            // reason shown as status unless quiet is set.
            Sprite? sprite = Sprite;
            if (sprite == null) return null;

            // The checks run in order — not a pixel layer, then locked, then hidden — and only the
            // first failing reason is reported.
            string? problem = sprite.ActiveLayer is not PixelLayer ? Strings.Status_SelectPixelLayer
                : sprite.ActiveLayer.IsEffectivelyLocked ? Strings.Status_LayerLocked
                : sprite.ActiveLayer.IsEffectivelyVisible ? null : Strings.Status_LayerHidden;

            if (problem != null)
            {
                if (!quiet) SetStatus(problem);
                return null;
            }

            return (PixelLayer)sprite.ActiveLayer!;
        }

        /// <summary>
        /// Builds the brush around the active layer's owned buffer for the frame being edited.
        /// The painter reads the untouched copy and mutates the original for the entire stroke.
        /// </summary>
        public Painter? CreatePainter(bool secondary)
        {
            // Returns null with no sprite, no editable layer or no view.
            Sprite? sprite = Sprite;
            if (sprite == null || EditableLayer() is not { } layer || _view is null) return null;

            // Playback and floating pixels are settled first, and the status is cleared of any
            // earlier message.
            StopPlayback();
            CommitFloating();
            SetStatus(null);
            // A layer with no buffer in this frame reads from a blank sprite-sized buffer.
            var baseBuffer = sprite.GetBuffer(layer, sprite.ActiveFrame);
            // A frozen buffer can't change under the stroke, so it is read as is; any other gets a private copy.
            var source = baseBuffer == null ? new PixelBuffer(sprite.Width, sprite.Height) : baseBuffer.Frozen ? baseBuffer : baseBuffer.Clone();
            // The writable buffer for this layer and frame is what the strokes change.
            var target = sprite.GetWritable(layer, sprite.ActiveFrame);
            // The secondary button paints with the background color. With lock-to-palette on,
            // fully transparent palette entries are left out of the colors to snap to.
            return new Painter(target, source)
            {
                Color = secondary ? BackgroundColor : ForegroundColor,
                Clip = sprite.Selection,
                Symmetry = Settings.Symmetry,
                TiledX = Settings.Tiled is TiledMode.Horizontal or TiledMode.Both,
                TiledY = Settings.Tiled is TiledMode.Vertical or TiledMode.Both,
                AxisX2 = _view.AxisX2,
                AxisY2 = _view.AxisY2,
                Palette = sprite.Palette,
                SnapPalette = Settings.LockToPalette ? sprite.Palette.Where(c => c >> 24 != 0).ToList() : null
            };
        }

        public void Commit(string historyName)
        {
            // With no sprite there is nothing to record.
            if (Sprite == null) return;

            // The buffer already holds the result; this only produces the undo record for it.
            Tilemaps.Sync(Sprite, Settings.TileEditsShared);
            // Tilemaps are synced before the push so the undo state includes their update.
            Sprite.History.Push(historyName);
            InvalidateCanvas();
            RefreshPanels();
        }

        /// <summary>Abandons the edit in progress, putting back the last history state.</summary>
        public void RevertEdit()
        {
            // Restores the last history state, dropping any pixels written since it was pushed.
            if (Sprite == null) return;
            Sprite.History.Revert();
            InvalidateCanvas();
        }

        /// <summary>Refreshes everything a history step may have changed under the tools.</summary>
        public void AfterHistoryChange()
        {
            // Floating is cleared first, then the canvas gesture is aborted and the tool cancelled
            // and reactivated, so none of them keeps working on data from before the history step.
            Floating = null;  // holds a preview pixel buffer, which the change has just replaced
            Canvas.AbortTool();
            Tools.Active.Cancel();  // the active tool may hold a shape in progress or a canvas snapshot
            // Reactivating lets the tool start again from the sprite as it is after the step.
            Tools.Active.Activate();
            InvalidateCanvas();
            RefreshPanels();
            RefreshOptions();
        }

        /// <summary>Replaces the selection as one undoable step. <see langword="null"/> deselects.</summary>
        public void SetSelection(SelectionMask? mask)
        {
            // Setting the same mask instance again is a no-op and adds no history step.
            if (Sprite == null || ReferenceEquals(Sprite.Selection, mask)) return;

            // The history label depends on the transition: null gives deselect, replacing an
            // existing selection gives modify, and a first selection gives select.
            bool wasSelected = Sprite.Selection != null;
            Sprite.Selection = mask;
            Sprite.History.Push(mask == null ? Strings.History_Deselect : wasSelected ? Strings.History_ModifySelection : Strings.History_Select);
            (_dock.Get("history") as HistoryPanel)?.Refresh();
            // Only the history panel is refreshed, and the title and tabs are redrawn, since the
            // dirty marker may change.
            UpdateTitle();
            RefreshTabs();
            Canvas.InvalidateVisual();
        }

        /// <summary>The color under a cursor position, or null outside the sprite.</summary>
        public uint? SampleColor(int x, int y, bool allLayers)
        {
            // Returns null with no sprite or no view.
            Sprite? sprite = Sprite;
            if (sprite == null || _view == null) return null;

            // In tiled modes the coordinate wraps into the sprite: with width 16, x = -1 gives (-1
            // % 16 + 16) % 16 = 15 and x = 17 gives 1; the extra + width is needed because C#'s %
            // keeps the sign of a negative left operand.
            if (Settings.Tiled is TiledMode.Horizontal or TiledMode.Both) x = (x % sprite.Width + sprite.Width) % sprite.Width;
            if (Settings.Tiled is TiledMode.Vertical or TiledMode.Both) y = (y % sprite.Height + sprite.Height) % sprite.Height;

            // A position still outside the sprite after wrapping has no color.
            if (!sprite.Bounds.Contains(x, y)) return null;

            // Sampling one layer reads the active pixel layer's buffer for the active frame, and a
            // frame with no buffer reads as 0, fully transparent. If the active layer isn't a
            // pixel layer, the composite is used.
            if (!allLayers && sprite.ActiveLayer is PixelLayer layer)
                return sprite.GetBuffer(layer, sprite.ActiveFrame)?[x, y] ?? 0;

            // All-layer sampling reads the view's composite.
            return _view.Composite[x, y];
        }

        // --- floating pixels (selection move / paste) ---------------------------------------

        public Floating? Floating { get; private set; }

        /// <summary>
        /// Lifts the selected pixels — or the layer's whole content when nothing is selected — into a
        /// movable floating layer. Returns false when there is nothing to move.
        /// </summary>
        public bool BeginFloating(bool copy)
        {
            // Fails without a sprite or an editable layer.
            Sprite? sprite = Sprite;
            if (sprite == null || EditableLayer() is not { } layer) return false;

            StopPlayback();

            // A layer with no buffer in this frame has nothing to lift.
            var buffer = sprite.GetBuffer(layer, sprite.ActiveFrame);
            if (buffer == null)
            {
                SetStatus(Strings.Status_NothingToMove);
                return false;
            }

            var selection = sprite.Selection;
            // The base is a copy of the layer; with copy false the lifted pixels are cleared from
            // it, with copy true they stay, so the float is a duplicate.
            var baseBuffer = buffer.Clone();
            bool[]? floatMask = null;
            PixelBuffer source;
            SKRectI rect;

            // With a selection, the float covers the selection's bounding box, and a mask marks
            // which of its pixels were actually selected.
            if (selection != null)
            {
                rect = selection.Bounds;
                source = new PixelBuffer(rect.Width, rect.Height);
                floatMask = new bool[rect.Width * rect.Height];

                // Pixels inside the bounds but outside the selection stay transparent in the
                // source and false in the mask.
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    for (int x = rect.Left; x < rect.Right; x++)
                    {
                        // i indexes the sprite-wide layer buffer and the selection data, j the
                        // float's own buffer: with sprite width 32 and bounds starting at (4, 2)
                        // and 5 wide, pixel (6, 3) gives i = 3*32+6 = 102 and j = 1*5+2 = 7.
                        int i = y * sprite.Width + x;

                        if (!selection.Data[i]) continue;

                        int j = (y - rect.Top) * rect.Width + (x - rect.Left);
                        floatMask[j] = true;
                        source.Pixels[j] = buffer.Pixels[i];

                        if (!copy) baseBuffer.Pixels[i] = 0;
                    }
                }
            }
            // No selection moves the layer's whole content.
            else if (buffer.ContentBounds() is { } content)
            {
                rect = content;
                source = buffer.Crop(rect);
                // Without a selection, the content bounds are cropped into the float and, unless
                // copying, the whole base is cleared; a layer with no content bounds has nothing
                // to move.
                if (!copy) baseBuffer.Clear();
            }
            else
            {
                SetStatus(Strings.Status_NothingToMove);
                return false;
            }

            // The float starts at the lifted area's top-left with its own size; Selects is true
            // only when it came from a selection.
            Floating = new Floating
            {
                Source = source,
                SourceMask = floatMask,
                Base = baseBuffer,
                Layer = layer,
                Frame = sprite.ActiveFrame,
                X = rect.Left,
                Y = rect.Top,
                Width = rect.Width,
                Height = rect.Height,
                Selects = selection != null,
                HistoryName = Strings.History_Move
            };

            // The first render writes the base plus the float back into the layer straight away,
            // at its starting place.
            RenderFloating();
            RefreshOptions();
            return true;
        }

        /// <summary>Turns a pasted image into a movable floating selection.</summary>
        public void PasteFloating(PixelBuffer image, int x, int y, string historyName)
        {
            Sprite? sprite = Sprite;
            // Does nothing without a sprite or an editable layer.
            if (sprite == null || EditableLayer() is not { } layer) return;

            // Any earlier float is committed first, so it gets its own undo step before the paste
            // replaces it.
            CommitFloating();
            StopPlayback();

            // Keep the current content as the base; the pasted image floats above it until it is committed.
            var buffer = sprite.GetBuffer(layer, sprite.ActiveFrame);

            // A layer with no buffer in this frame gets a blank sprite-sized base; Selects is
            // true, so the pasted area becomes the selection as it renders.
            Floating = new Floating
            {
                Source = image,
                Base = buffer?.Clone() ?? new PixelBuffer(sprite.Width, sprite.Height),
                Layer = layer,
                Frame = sprite.ActiveFrame,
                X = x,
                Y = y,
                Width = image.Width,
                Height = image.Height,
                Selects = true,
                HistoryName = historyName
            };

            RenderFloating();
            // Switching to the Move tool lets the paste be dragged right away.
            Tools.Select(ToolId.Move);
            RefreshOptions();
        }

        /// <summary>Rebuilds the layer from the base plus the transformed floating content.</summary>
        public void RenderFloating()
        {
            // Nothing to render without a sprite or a float.
            Sprite? sprite = Sprite;
            if (sprite == null || Floating is not { } f) return;

            // Each render starts from a full copy of the base, so earlier positions of the float
            // don't leave traces behind.
            var result = sprite.GetWritable(f.Layer, f.Frame);
            Array.Copy(f.Base.Pixels, result.Pixels, result.Pixels.Length);

            // When the float selects, DrawTransformed fills a sprite-sized mask with the pixels it
            // covers.
            var selection = f.Selects ? new bool[sprite.Width * sprite.Height] : null;

            // The upscaled copy is only made, and cached, when the angle isn't a multiple of 90°.
            bool smooth = Settings.SmoothRotation && Math.Abs(f.Angle % 90) > 0.01;

            // The smooth copy is made once and kept in f.Smooth for later renders. An angle of 45
            // gives 45 % 90 = 45 and uses it; 180 gives 0 and draws the plain source.
            if (smooth) f.Smooth ??= Effects.UpscaleForRotation(f.Source, f.SourceMask);

            Effects.DrawTransformed(result, f.Source, f.SourceMask, f.X, f.Y, f.Width, f.Height,
                f.Angle, f.FlipX, f.FlipY, selection, smooth ? f.Smooth!.Value.Item1 : null, smooth ? f.Smooth!.Value.Item2 : null);

            // A mask with no pixels set leaves the sprite with no selection instead of an empty
            // one.
            if (selection != null)
            {
                var mask = new SelectionMask(sprite.Width, sprite.Height, selection);
                sprite.Selection = mask.IsEmpty ? null : mask;
            }

            InvalidateCanvas();
        }

        /// <summary>Finishes a selection move / paste as a single undoable step.</summary>
        public void CommitFloating()
        {
            // Does nothing when no float is pending.
            if (Floating is not { } f) return;

            // The layer already holds the last render, so clearing the float and pushing history
            // through Commit is all that remains.
            Floating = null;
            Commit(f.HistoryName);
            RefreshOptions();
        }

        public void CancelFloating()
        {
            // Reverting to the last history state undoes the lift and every render since, since
            // none of them was pushed.
            if (Floating == null) return;

            Floating = null;
            RevertEdit();
            RefreshPanels();
            RefreshOptions();
        }

        // --- frames ---------------------------------------------------------------------

        public void GoToFrame(int frame, bool extendRange = false)
        {
            // Does nothing without a sprite.
            Sprite? sprite = Sprite;
            if (sprite == null) return;

            CommitFloating();
            // The float is committed first since it belongs to the frame being left; the index is
            // clamped, so 10 with 4 frames goes to 3 and -1 goes to 0.
            frame = Math.Clamp(frame, 0, sprite.Frames.Count - 1);
            sprite.SetActiveFrame(frame, extendRange);

            InvalidateCanvas();
            _timeline.Refresh();
            _timeline.ScrollToFrame(frame);
            (_dock.Get("layers") as LayersPanel)?.Refresh();
            RefreshStatus();
        }

        public void SetActiveLayer(Layer? layer)
        {
            // Choosing the layer that is already active does nothing, so no float is committed and
            // nothing is refreshed.
            Sprite? sprite = Sprite;
            if (sprite == null || ReferenceEquals(sprite.ActiveLayer, layer)) return;

            CommitFloating();
            sprite.ActiveLayer = layer;

            _dock.Get("layers")?.Refresh();
            _timeline.Refresh();
            Canvas.InvalidateVisual();
        }

        /// <summary>
        /// Playback state is the timer's own enabled flag, with no separate field to keep in step.
        /// </summary>
        public bool IsPlaying => _playTimer.IsEnabled;

        public void TogglePlayback()
        {
            if (IsPlaying) StopPlayback();
            else StartPlayback();
        }

        // --- playback -------------------------------------------------------------------

        /// <summary>Plays the sprite's playback sequence, starting from the active frame.</summary>
        public void StartPlayback()
        {
            // Needs a sprite, a view and at least two frames; otherwise nothing starts.
            Sprite? sprite = Sprite;
            if (sprite == null || _view == null || sprite.Frames.Count < 2) return;

            CommitFloating();

            // Playback begins at the active frame's position in the sequence, or at its start when
            // the active frame isn't in it, since IndexOf returns -1 and Math.Max lifts that to 0.
            _playSequence = SpriteOps.PlaybackSequence(sprite, Settings.PlayTagOnly);
            _playIndex = Math.Max(0, _playSequence.IndexOf(sprite.ActiveFrame));

            // PlayFrame sets which frame the view shows while playing; the sprite's active frame
            // is left as it was.
            _view.PlayFrame = _playSequence[_playIndex];
            // The timer runs at the frame's own duration in milliseconds, with a floor of 10, so a
            // duration of 0 plays at 10 ms.
            _playTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(10, sprite.Frames[_playSequence[_playIndex]].Duration));
            _playTimer.Start();
            _timeline.Refresh();
        }

        public void StopPlayback()
        {
            // Returns at once when not playing, which is why the many callers can call it freely.
            if (!_playTimer.IsEnabled) return;

            _playTimer.Stop();
            // Clearing PlayFrame ends the view's playback display, and the canvas, timeline and
            // status are then refreshed.
            if (_view != null) _view.PlayFrame = null;
            InvalidateCanvas();
            _timeline.Refresh();
            RefreshStatus();
        }

        private void AdvancePlayback()
        {
            // With no sprite, no view or an empty sequence, playback stops instead of advancing.
            Sprite? sprite = Sprite;
            if (sprite == null || _view == null || _playSequence.Count == 0)
            {
                StopPlayback();
                return;
            }

            _playIndex++;

            // Past the end, playback wraps to the start when looping is on and stops when it is
            // off.
            if (_playIndex >= _playSequence.Count)
            {
                if (!Settings.LoopPlayback)
                {
                    StopPlayback();
                    return;
                }

                _playIndex = 0;
            }

            // The frame index is clamped in case frames were removed while playing.
            int frame = Math.Clamp(_playSequence[_playIndex], 0, sprite.Frames.Count - 1);
            _view.PlayFrame = frame;
            // The interval is reset on each tick, so each frame keeps its own duration: frames of
            // 100 and 250 ms alternate the timer between them.
            _playTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(10, sprite.Frames[frame].Duration));

            InvalidateCanvas();
            // Only the playhead is redrawn on the timeline, not a full refresh.
            _timeline.InvalidatePlayhead();
            RefreshStatus();
        }

        // --- key handling ---------------------------------------------------------------

        /// <summary>
        /// The keys belong to the command registry, but a text box being typed into must keep Delete,
        /// backspace, ctrl+A and the arrows for itself — and a combo box with an open drop-down keeps them
        /// for its own.
        /// </summary>
        private static bool IsTextInput(object? source)
        {
            // Walks up from the event source through its parents, so a key sent to a part inside a
            // text box, numeric box or open combo box still counts.
            for (StyledElement? e = source as StyledElement; e != null; e = e.Parent)
            {
                if (e is TextBox or NumericUpDown) return true;
                if (e is ComboBox { IsDropDownOpen: true }) return true;
            }

            return false;
        }

        private void OnKeyDownTunnel(object? sender, KeyEventArgs e)
        {
            // Modifiers are recorded before any early return, so they stay current even for keys
            // typed into text boxes.
            LastModifiers = e.KeyModifiers;

            // Text inputs get their keys untouched, before any shortcut handling below.
            if (IsTextInput(e.Source))
            {
                return;
            }

            // While busy, every key is swallowed.
            if (IsBusy)
            {
                e.Handled = true;
                return;
            }

            // Nothing else — another tool's shortcut, a menu command — may start while a canvas gesture is
            // in progress. Enter, Escape, Space and the modifier keys are still let through.
            if (Canvas.IsToolPointerDown && e.Key is not (Key.Enter or Key.Escape or Key.Space or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift))
            {
                e.Handled = true;
                return;
            }

            // Holding space pans until it is released, like every other editor here.
            if (e.Key == Key.Space && !Canvas.SpaceHeld)
            {
                // The first Space press starts panning; held-key repeats hit the next check, which
                // swallows them so they don't reach commands.
                Canvas.SpaceHeld = true;
                e.Handled = true;
                return;
            }

            // A repeated Space press while already held is swallowed.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            // The panels' own shortcut is hard-wired, not bound: Tab alone hides and shows the panels.
            if (e.Key == Key.Tab && e.KeyModifiers == KeyModifiers.None)
            {
                // Only a bare Tab toggles the panels; Tab with any modifier falls through to the
                // bindings below.
                TogglePanels();
                e.Handled = true;
                return;
            }

            // Spring-return tool: holding Alt switches a paint tool to the Eyedropper and returns to the
            // previous tool on release. Ignored while a canvas gesture is in progress.
            switch (e.Key)
            {
                // The switch happens only for a paint tool and only when no spring-return is
                // already active, so key repeats don't replace the saved tool with the Eyedropper;
                // Alt is marked handled either way.
                case Key.LeftAlt or Key.RightAlt:
                    if (_springReturn == null && !Canvas.IsToolPointerDown && Tools.Active is PaintToolBase)
                    {
                        _springReturn = Tools.Active;
                        Tools.Select(ToolId.Eyedropper);
                    }
                    e.Handled = true;
                    return;
            }

            // The active tool sees the key before the stroke abort and the command bindings do.
            if (Tools.Active.KeyDown(e.Key, e.KeyModifiers))
            {
                e.Handled = true;
                return;
            }

            // Escape aborts the stroke in progress entirely, reverting it to the state at the pointer-down.
            if (e.Key == Key.Escape && Canvas.IsToolPointerDown)
            {
                // The stroke is aborted and the canvas repainted.
                Canvas.AbortTool();
                InvalidateCanvas();
                e.Handled = true;
                return;
            }

            // Keys left over are matched against command bindings using the current settings, and
            // then against tool shortcuts.
            EditorCommand? command = CommandRegistry.Match(e.Key, e.KeyModifiers, Settings);

            if (command != null)
            {
                Execute(command.Id);
                e.Handled = true;
                return;
            }

            // Tool selection shortcuts come last, after any command bound to the same key.
            if (Tools.HandleShortcut(e.Key, e.KeyModifiers)) e.Handled = true;
        }

        private void OnKeyUpTunnel(object? sender, KeyEventArgs e)
        {
            // Key-up is not filtered for text inputs; modifiers, Space and Alt releases are
            // handled wherever focus is.
            LastModifiers = e.KeyModifiers;

            // Releasing Space ends panning.
            if (e.Key == Key.Space && Canvas.SpaceHeld)
            {
                Canvas.SpaceHeld = false;
                e.Handled = true;
            }

            switch (e.Key)
            {
                // Releasing Alt returns to the tool saved on key-down; with no spring-return
                // active it is still marked handled.
                case Key.LeftAlt or Key.RightAlt:
                    if (_springReturn != null)
                    {
                        Tools.Select(_springReturn);
                        _springReturn = null;
                    }
                    e.Handled = true;
                    break;
            }
        }

        // --- drag & drop ----------------------------------------------------------------

        private void OnDragOver(object? sender, DragEventArgs e)
        {
            // Only drags carrying files are accepted, as a copy.
            e.DragEffects = e.DataTransfer.Formats.Contains(DataFormat.File) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void OnDrop(object? sender, DragEventArgs e)
        {
            // Only items with a local path are considered, files of unsupported types are skipped,
            // and each supported file is opened through EditorCommands.OpenFile.
            foreach (var path in (e.DataTransfer.TryGetFiles() ?? Array.Empty<IStorageItem>()).Select(f => f.TryGetLocalPath()).Where(p => !string.IsNullOrEmpty(p)).Select(p => p!))
            {
                if (SpriteFile.IsSupported(path)) EditorCommands.OpenFile(this, path);
            }
        }
    }
}
