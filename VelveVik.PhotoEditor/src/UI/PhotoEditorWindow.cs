/*
 * Hosts the photo editor's main window: it builds the custom title bar, options bar, document
 * tabs, rulers, canvas, tool column, dock panels and status bar, and implements IEditorHost so
 * tools, panels and commands can call back into one shared editor state. Open documents live as
 * DocumentView objects in a tab-ordered list, with at most one active view; closing the last one
 * brings up the start screen. Keyboard input is caught on the tunnel route and passed, in a fixed
 * order, through in-place text editing, temporary tools, the active tool's keys, registered
 * command shortcuts and tool shortcuts. Edits reach the screen through InvalidateCanvas, Commit
 * and the Refresh methods. Window placement, colors and dock width are written into EditorSettings
 * and saved when the window closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Integration;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PhotoEditor.UI.Panels;
using VelveVik.PhotoEditor.UI.Theme;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.UI
{
    /// <summary>
    /// Photoshop tarzı ana pencere: menü + araç ayarları + belge sekmeleri + araç çubuğu + dock paneller.
    /// </summary>
    public sealed class PhotoEditorWindow : Window, IEditorHost
    {
        /// <summary>Özel başlık çubuğu yüksekliği (pencere dekorasyonu sistem başlığının yerine geçer).</summary>
        const double TitleBarHeight = 32;

        /// <summary>
        /// Title bar parts are created in CreateTitleBar; UpdateTitle writes to _titleText and
        /// UpdateMaximizeGlyph swaps the glyph, so both need CreateTitleBar to have run first.
        /// </summary>
        Border _titleBar;
        Border _menuHost;
        TextBlock _titleText;
        Button _maximizeButton;
        Avalonia.Controls.Shapes.Path _maximizeGlyph;
        /// <summary>
        /// Path geometry for the maximize caption button, parsed with Geometry.Parse and drawn in a
        /// 10×10 box; RestoreGlyph replaces it while the window is maximized.
        /// </summary>
        const string MaximizeGlyph = "M0.5 0.5 H9.5 V9.5 H0.5 Z";
        const string RestoreGlyph = "M0.5 2.5 H7.5 V9.5 H0.5 Z M2.5 2.5 V0.5 H9.5 V7.5 H7.5";

        /// <summary>
        /// Open documents in tab order; _view is the active entry, or null when none is open and
        /// the start screen is shown.
        /// </summary>
        readonly List<DocumentView> _views = new();
        DocumentView _view;
        /// <summary>
        /// Placeholder values; the constructor replaces both with the colors saved in settings.
        /// </summary>
        SKColor _foreground = SKColors.Black;
        SKColor _background = SKColors.White;

        /// <summary>
        /// Its Child is replaced as a whole each time RefreshOptions runs, so it never holds stale
        /// tool controls.
        /// </summary>
        readonly Border _optionsHost = new() { Padding = new Thickness(6, 3), Height = 38 };
        readonly StackPanel _tabs = new() { Orientation = Orientation.Horizontal };
        readonly TextBlock _status = new() { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, FontSize = 11, Classes = { "dim" } };
        readonly TextBlock _docInfo = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0), FontSize = 11, Classes = { "dim" } };
        readonly TextBlock _cursorInfo = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0), MinWidth = 110, FontSize = 11, Classes = { "dim" } };
        readonly TextBox _zoomBox = new() { Width = 54, MinHeight = 18, Height = 18, Padding = new Thickness(4, 0), FontSize = 11, VerticalContentAlignment = VerticalAlignment.Center, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
        readonly Canvas _overlayLayer = new();
        readonly Border _busy;
        readonly TextBlock _busyText = new() { Foreground = Brushes.White, FontSize = 14 };
        readonly ProgressBar _busyProgress = new() { Width = 260, Minimum = 0, Maximum = 1 };
        /// <summary>
        /// Counts nested RunBusyAsync calls; the busy overlay hides only when the count falls back
        /// to zero, so an inner task that ends first cannot hide the overlay of an outer one.
        /// </summary>
        int _busyCount;
        /// <summary>
        /// Kept in its stored form; the Gradient getter resolves it against the current foreground
        /// and background each time it is read.
        /// </summary>
        GradientDefinition _gradient;

        readonly ToolbarControl _toolbar;
        readonly PanelDock _dock;
        readonly Grid _layout;
        readonly ColumnDefinition _dockColumn;
        readonly GridSplitter _dockSplitter;
        readonly Border _toolbarHost;
        readonly Border _tabHost;
        readonly RulerControl _hRuler;
        readonly RulerControl _vRuler;
        readonly Border _rulerCorner;
        readonly StartScreen _startScreen;
        readonly DispatcherTimer _statusTimer;

        /// <summary>
        /// Text editing state: _editingText being non-null is what IsTextEditing checks,
        /// _editingOriginal is a clone used to revert on cancel, and _editingWasVisible is written
        /// back to the layer when editing ends.
        /// </summary>
        TextBox _textEditor;
        TextLayer _editingText;
        TextLayer _editingOriginal;
        bool _editingIsNew;
        bool _editingWasVisible;
        /// <summary>
        /// Painting tool to reselect when Alt is released after the temporary switch to the
        /// eyedropper; null when no such switch is active.
        /// </summary>
        ToolBase _springReturn;
        ScreenMode _screenMode = ScreenMode.Standard;
        bool _panelsHidden;
        /// <summary>
        /// Set once every dirty document has been closed through its prompt, so the second Close()
        /// call passes straight through OnClosing.
        /// </summary>
        bool _closingConfirmed;
        /// <summary>
        /// Zoom of the active view when tabs were last built; RefreshStatus rebuilds the tabs only
        /// when the zoom differs, because each tab title shows its zoom percentage.
        /// </summary>
        double _tabZoom;
        /// <summary>
        /// Stays false until Opened fires, so move and resize events raised while the window is
        /// still being set up are not saved as user placement.
        /// </summary>
        bool _windowPlacementApplied;
        bool _windowPlacementSavePending;
        /// <summary>
        /// Last window state other than Minimized, used by BringToFront to restore from the taskbar
        /// to normal or maximized as it was.
        /// </summary>
        WindowState _restoreWindowState;

        public PhotoEditorWindow(PhotoEditorServices services)
        {
            Services = services;
            // Settings are loaded first because colors, window placement, tool layout, dock width
            // and swatches below all read from them.
            Settings = EditorSettings.Load(services.SettingsFilePath);
            // ParseColor is given black and white as fallbacks, used when the saved text cannot be
            // read as a color.
            _foreground = EditorSettings.ParseColor(Settings.Foreground, SKColors.Black);
            _background = EditorSettings.ParseColor(Settings.Background, SKColors.White);
            _gradient = GradientDefinition.CreateDefault(_foreground, _background, "Foreground to Background");
            Patterns = PatternDefinition.CreateDefaults();
            BrushPresets = BrushPreset.CreateDefaults();
            // Swatches are seeded only when the loaded list is empty, so a saved list is kept as
            // it is.
            if (Settings.Swatches.Count == 0)
                Settings.Swatches.AddRange(SwatchesPanel.DefaultSwatches);

            Title = Strings.PhotoEditorWindow_WindowTitle;
            Width = 1500;
            Height = 920;
            MinWidth = 900;
            MinHeight = 600;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Runs after the default size is set so a saved size overrides 1500×920, and may
            // switch the startup location to Manual.
            ApplySavedWindowState();
            PhotoEditorTheme.Apply(this);

            // ToolManager comes before every control, since RefreshOptions and RefreshStatus read
            // Tools.Active during construction.
            Tools = new ToolManager(this);
            Tools.ApplyLayout(Settings);
            Tools.ActiveChanged += OnToolChanged;
            // Registers the command table before any menu, shortcut match or Execute call can look
            // a command up.
            CommandRegistry.EnsureInitialized();

            Canvas = new CanvasView(this);
            _hRuler = new RulerControl(this, true);
            _vRuler = new RulerControl(this, false);
            _rulerCorner = new Border { Width = 18, Height = 18, Background = new SolidColorBrush(Color.FromRgb(44, 44, 44)) };
            _toolbar = new ToolbarControl(this);
            _dock = new PanelDock(this,
            [
                new LayersPanel(this),
                new HistoryPanel(this),
                new ColorPanel(this),
                new SwatchesPanel(this),
                new PropertiesPanel(this),
                new AdjustmentsPanel(this),
                new ChannelsPanel(this),
                new PathsPanel(this),
                new BrushesPanel(this),
                new NavigatorPanel(this),
                new InfoPanel(this)
            ]);

            // Also turns on client-area extension and creates _menuHost and _titleText, which
            // later title and menu updates write into.
            _titleBar = CreateTitleBar();

            // Two-by-two viewport grid: the ruler corner sits in the top-left cell by default, the
            // horizontal ruler on top, the vertical ruler on the left and the canvas in the large
            // cell.
            var viewport = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), RowDefinitions = new RowDefinitions("Auto,*") };
            Grid.SetColumn(_hRuler, 1);
            Grid.SetRow(_vRuler, 1);
            var canvasHost = new Grid();
            canvasHost.Children.Add(Canvas);
            // The overlay Canvas shares the canvas cell and sits above it; it hosts the
            // text-editing TextBox, positioned in screen coordinates by PositionTextEditor.
            canvasHost.Children.Add(_overlayLayer);
            Grid.SetRow(canvasHost, 1);
            Grid.SetColumn(canvasHost, 1);
            viewport.Children.Add(_rulerCorner);
            viewport.Children.Add(_hRuler);
            viewport.Children.Add(_vRuler);
            viewport.Children.Add(canvasHost);

            // Spans all four cells so it covers rulers and canvas; ApplyVisibility shows it
            // exactly when no view is active.
            _startScreen = new StartScreen(this) { IsVisible = false };
            Grid.SetRowSpan(_startScreen, 2);
            Grid.SetColumnSpan(_startScreen, 2);
            viewport.Children.Add(_startScreen);

            _tabHost = new Border
            {
                Child = new ScrollViewer { Content = _tabs, HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled },
                Height = 28,
                Background = new SolidColorBrush(Color.FromRgb(38, 38, 38))
            };

            var center = new DockPanel();
            DockPanel.SetDock(_tabHost, Dock.Top);
            center.Children.Add(_tabHost);
            center.Children.Add(viewport);

            _toolbarHost = new Border { Child = _toolbar, Margin = new Thickness(0, 0, 2, 0) };
            _toolbarHost.Bind(Border.BackgroundProperty, _toolbarHost.GetResourceObservable("VelveVik.Brush.Background.Toolbar"));

            // The saved dock width is clamped to 220–600; for example a saved 900 becomes 600 and
            // a saved 100 becomes 220.
            _dockColumn = new ColumnDefinition(new GridLength(Math.Clamp(Settings.RightDockWidth, 220, 600))) { MinWidth = 200 };
            // Columns in order: tool column (auto), center area (star), splitter (auto) and the
            // resizable dock column.
            _layout = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    _dockColumn
                }
            };
            _dockSplitter = new GridSplitter { Width = 2, ResizeDirection = GridResizeDirection.Columns, Background = new SolidColorBrush(Color.FromRgb(30, 30, 30)) };
            Grid.SetColumn(center, 1);
            Grid.SetColumn(_dockSplitter, 2);
            Grid.SetColumn(_dock, 3);
            _layout.Children.Add(_toolbarHost);
            _layout.Children.Add(center);
            _layout.Children.Add(_dockSplitter);
            _layout.Children.Add(_dock);

            _optionsHost.Bind(Border.BackgroundProperty, _optionsHost.GetResourceObservable("VelveVik.Brush.Background.Toolbar"));
            _optionsHost.Margin = new Thickness(0, 0, 0, 2);

            // Enter applies a typed zoom: "150%" or "150" gives 150 and a zoom of 1.5 around the
            // viewport center; text that fails to parse or is not above zero leaves the zoom as it
            // was.
            _zoomBox.KeyDown += (_, e) =>
            {
                if (e.Key != Key.Enter || View == null) return;
                if (double.TryParse(_zoomBox.Text?.Replace("%", string.Empty).Trim(), out var pct) && pct > 0)
                {
                    View.ZoomAt(pct / 100.0, new Point(View.Viewport.Width / 2, View.Viewport.Height / 2));
                    InvalidateOverlay();
                }
                // Focus goes back to the canvas either way, because OnKeyDownTunnel ignores keys
                // whose source is a TextBox and shortcuts would stay dead while the zoom box held
                // focus.
                Canvas.Focus();
            };

            var infoBar = new DockPanel { Height = 22, Margin = new Thickness(4, 0) };
            var infoLeft = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            infoLeft.Children.Add(_zoomBox);
            infoLeft.Children.Add(_docInfo);
            infoLeft.Children.Add(_cursorInfo);
            DockPanel.SetDock(infoLeft, Dock.Left);
            infoBar.Children.Add(infoLeft);
            infoBar.Children.Add(_status);
            var info = new Border { Child = infoBar, Margin = new Thickness(0, 2, 0, 0) };
            info.Bind(Border.BackgroundProperty, info.GetResourceObservable("VelveVik.Brush.Background.Toolbar"));

            // Title bar and options bar dock to the top, the info bar to the bottom, and _layout,
            // added last, fills the remaining space.
            var root = new DockPanel { Background = new SolidColorBrush(Color.FromRgb(30, 30, 30)) };
            DockPanel.SetDock(_titleBar, Dock.Top);
            DockPanel.SetDock(_optionsHost, Dock.Top);
            DockPanel.SetDock(info, Dock.Bottom);
            root.Children.Add(_titleBar);
            root.Children.Add(_optionsHost);
            root.Children.Add(info);
            root.Children.Add(_layout);

            var busyContent = new StackPanel { Spacing = 10, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            busyContent.Children.Add(_busyText);
            busyContent.Children.Add(_busyProgress);
            // The busy overlay shares the root grid cell and is added after root, so when visible
            // it is drawn over the whole UI.
            _busy = new Border { Background = new SolidColorBrush(Color.FromArgb(120, 0, 0, 0)), Child = busyContent, IsVisible = false };

            Content = new Grid { Children = { root, _busy } };

            // Tunnel routing lets the window see keys before the focused control does; the
            // handlers themselves let text inputs keep their keys.
            AddHandler(KeyDownEvent, OnKeyDownTunnel, RoutingStrategies.Tunnel);
            AddHandler(KeyUpEvent, OnKeyUpTunnel, RoutingStrategies.Tunnel);
            AddHandler(DragDrop.DragOverEvent, OnDragOver);
            AddHandler(DragDrop.DropEvent, OnDrop);
            DragDrop.SetAllowDrop(this, true);

            // Debounce for info panel updates: InvalidateCanvas and UpdateStatusForPointer restart
            // it, and the tick stops it and calls RefreshInfo once input has been quiet for 250
            // ms.
            _statusTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _statusTimer.Tick += (_, _) => { _statusTimer.Stop(); RefreshInfo(); };

            // No view exists yet, so this shows the start screen and hides the rulers.
            ApplyVisibility();
            RefreshOptions();
            RefreshTabs();
            RefreshStatus();
            Closing += OnClosing;
            // Timers are stopped on close so they cannot tick into a torn-down window.
            Closed += (_, _) => { _statusTimer.Stop(); Canvas.StopTimers(); };
            Opened += (_, _) => _windowPlacementApplied = true;
            Resized += (_, _) => QueueWindowPlacementSave();
            PositionChanged += (_, _) => QueueWindowPlacementSave();
        }

        public PhotoEditorServices Services { get; }
        public EditorSettings Settings { get; }
        public CanvasView Canvas { get; }
        public PanelDock Panels => _dock;
        public ToolManager Tools { get; }
        public Window Window => this;
        public IReadOnlyList<DocumentView> Views => _views;
        public DocumentView View => _view;
        public PhotoDocument Document => _view?.Document;

        /// <summary>Geçerli gradyan tanımı: çizim sırasında güncel ön/arkaplan rengiyle çözülür.</summary>
        public GradientDefinition Gradient
        {
            // Resolved on every read, so a gradient built from foreground and background follows
            // color changes made after it was chosen.
            get => _gradient.ResolveColors(_foreground, _background);
            set => _gradient = value;
        }
        public PatternDefinition Pattern { get; set; }
        public List<PatternDefinition> Patterns { get; }
        public List<BrushPreset> BrushPresets { get; }
        /// <summary>
        /// Updated by both key tunnel handlers, so tools can read the modifier state as of the
        /// latest key event.
        /// </summary>
        public Avalonia.Input.KeyModifiers LastModifiers { get; private set; }

        /// <summary>Filtre→Yinele için: son uygulanan filtrenin (parametresiz) yeniden çalıştırıcısı.</summary>
        public System.Action RepeatLastFilter { get; set; }
        public string LastFilterName { get; set; }

        /// <summary>
        /// Setting the color also writes it to settings as "#" plus hex (saved to disk by
        /// SaveSettings) and refreshes the toolbar swatches and the panel registered as "color".
        /// </summary>
        public SKColor Foreground
        {
            get => _foreground;
            set
            {
                _foreground = value;
                Settings.Foreground = "#" + ColorMath.ToHex(value);
                _toolbar.RefreshColors();
                _dock.Get("color")?.Refresh();
            }
        }

        public SKColor Background
        {
            get => _background;
            set
            {
                _background = value;
                Settings.Background = "#" + ColorMath.ToHex(value);
                _toolbar.RefreshColors();
                _dock.Get("color")?.Refresh();
            }
        }

        public bool IsTextEditing => _editingText != null;

        /// <summary>
        /// A null area marks the whole view dirty and also rebuilds the canvas outline; a given
        /// area only marks that rectangle dirty.
        /// </summary>
        public void InvalidateCanvas(SKRectI? area = null)
        {
            if (_view != null)
            {
                if (area.HasValue)
                {
                    var rect = area.Value;
                    // Grows the dirty rectangle by 2 pixels on every side, so a change at
                    // (10,10)–(20,20) redraws (8,8)–(22,22), taking a margin around the change
                    // with it.
                    rect.Inflate(2, 2);
                    _view.MarkDirty(rect);
                }
                else _view.MarkDirty();
            }
            Canvas.InvalidateVisual();
            _hRuler.InvalidateVisual();
            _vRuler.InvalidateVisual();
            if (area == null)
                Canvas.InvalidateOutline();
            // Restarting the timer pushes the info refresh back another 250 ms, so a burst of
            // invalidations yields one RefreshInfo.
            _statusTimer.Stop();
            _statusTimer.Start();
        }

        /// <summary>Seçim/kılavuz/ölçü-bant/iz gibi geçici üst çizim katmanlarını yeniler; belge görüntüsü değişmez.</summary>
        public void InvalidateOverlay()
        {
            // Redraws only overlays and screen-dependent parts; no dirty area is marked, so the
            // cached composite is reused.
            Canvas.InvalidateVisual();
            _hRuler.InvalidateVisual();
            _vRuler.InvalidateVisual();
            // Keeps the text editor lined up with its layer after zoom or scroll changes.
            PositionTextEditor();
            (_dock.Get("navigator") as NavigatorPanel)?.UpdateRect();
            RefreshStatus();
        }

        public void RefreshPanels()
        {
            _dock.RefreshVisible();
            _toolbar.RefreshColors();
            RefreshTabs();
            UpdateTitle();
            RefreshStatus();
            Canvas.InvalidateOutline();
            Canvas.InvalidateVisual();
        }

        /// <summary>
        /// Lighter form of RefreshPanels: the given panel is passed to RefreshVisible, and toolbar
        /// colors, status and canvas are not touched.
        /// </summary>
        public void RefreshPanelsExcept(EditorPanel panel)
        {
            _dock.RefreshVisible(panel);
            RefreshTabs();
            UpdateTitle();
        }

        public void RefreshOptions()
        {
            // The whole options bar is rebuilt on each call, from the active tool's BuildOptions
            // output.
            var builder = new OptionsBuilder(this);
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };

            // Araç seçici bir menü düğmesidir.
            var triggerContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3 };
            triggerContent.Children.Add(new IconView(IconMap.ForTool(Tools.Active.Id), 20));
            triggerContent.Children.Add(new IconView("photo-editor/chevron-down", 10));
            var toolTrigger = new Button { Classes = { "icon" }, Content = triggerContent, Padding = new Thickness(5, 3), VerticalAlignment = VerticalAlignment.Center };
            ToolTip.SetTip(toolTrigger, Tools.Active.Name);
            var group = Tools.FindGroup(Tools.Active);
            // The tool picker gets a flyout only when the active tool's group has more than one
            // tool; otherwise the button has no menu.
            if (group != null && group.Tools.Count > 1)
            {
                var menu = new MenuFlyout();
                foreach (var tool in group.Tools)
                {
                    var item = new MenuItem { Header = tool.Name, Icon = new IconView(IconMap.ForTool(tool.Id), 16) };
                    var captured = tool;
                    item.Click += (_, _) => Tools.Select(captured);
                    menu.Items.Add(item);
                }
                toolTrigger.Flyout = menu;
            }
            row.Children.Add(toolTrigger);
            row.Children.Add(new Border { Classes = { "vsep" } });
            // An exception from BuildOptions becomes a label with its message, so the rest of the
            // options bar still appears.
            try { Tools.Active.BuildOptions(builder); }
            catch (Exception ex) { builder.Label(string.Format(Strings.PhotoEditorWindow_OptionsUnavailable, ex.Message)); }
            row.Children.Add(builder.Root);

            _optionsHost.Child = new ScrollViewer { Content = row, HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
            _dock.Get("brushes")?.Refresh();
        }

        /// <summary>
        /// Passing null restores the active tool's hint.
        /// </summary>
        public void SetStatus(string text) => _status.Text = text ?? Tools.Active.Hint;

        public SKBitmap GetSampleImage(bool allLayers = true)
        {
            // Throws when no document is open; callers own the returned bitmap and must dispose
            // it.
            var document = Document ?? throw new InvalidOperationException(Strings.PhotoEditorWindow_NoDocumentOpen);

            if (allLayers)
            {
                // Update brings the cached composite up to date before it is copied; the copy
                // keeps later redraws from changing the caller's bitmap.
                _view.Update();
                return _view.Composite.Copy();
            }

            if (document.ActiveLayer is RasterLayer active)
            {
                // Builds a document-sized transparent bitmap and draws the layer at its offset, so
                // parts of the layer outside the document are clipped and a smaller layer is
                // padded; a layer at offset (-10, 5) loses its leftmost 10 columns.
                var reveal = ImageOps.CreateBitmap(document.Width, document.Height);
                reveal.Erase(SKColors.Transparent);
                using (var revealCanvas = new SKCanvas(reveal))
                    revealCanvas.DrawBitmap(active.Surface.Bitmap, active.Offset.X, active.Offset.Y);
                return reveal;
            }
            // Other non-adjustment layers are rendered by the Compositor; adjustment layers and a
            // missing active layer fall back to the full composite below.
            if (document.ActiveLayer is { } layer && layer is not AdjustmentLayer)
                return Compositor.RenderLayer(document, layer, true);
            _view.Update();
            return _view.Composite.Copy();
        }

        // ---------- Uzun süreli işlemler ----------

        public bool IsBusy => _busyCount > 0;

        public async Task RunBusyAsync(string message, Func<IProgress<float>, Task> work)
        {
            // Shows the overlay and resets progress before the work starts; the counter pairs with
            // the decrement in finally.
            _busyCount++;
            _busyText.Text = message;
            _busyProgress.Value = 0;
            _busy.IsVisible = true;
            // Progress<float> posts its callback to the context it was created on, here the UI
            // thread, so the work may report from any thread.
            var progress = new Progress<float>(v => _busyProgress.Value = v);
            try
            {
                // Resuming on the captured context keeps the catch and finally blocks, which touch
                // controls, on the UI thread.
                await work(progress).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Ham (İngilizce) işlem mesajı göstermek yerine hata bağlamıyla birlikte göster.
                ShowMessage(string.Format(Strings.PhotoEditorWindow_OperationFailed, message.TrimEnd('.'), ex.Message));
            }
            finally
            {
                _busyCount--;
                if (_busyCount == 0) _busy.IsVisible = false;
            }
        }

        /// <summary>
        /// The dialog task is not awaited, so the caller goes on while the message is shown.
        /// </summary>
        public void ShowMessage(string text) => DialogBuilder.ShowMessageAsync(this, Strings.PhotoEditorWindow_PhotoEditor, text);

        public Task<string> PromptTextAsync(string title, string label, string initial, bool multiline = false)
            => DialogBuilder.PromptAsync(this, title, label, initial, multiline);

        /// <summary>Belge değişikliğini geçmişe ekler ve tüm görünümleri yeniler.</summary>
        public void Commit(string historyName)
        {
            // No-op without a document; otherwise records a history state, then redraws the whole
            // view and every panel.
            if (Document == null) return;
            Document.History.Push(historyName);
            InvalidateCanvas();
            RefreshPanels();
        }

        /// <summary>Geçmiş durumu değiştiğinde (undo/redo) devam eden etkileşimleri sonlandırır.</summary>
        public void AfterHistoryChange()
        {
            // An open text edit is discarded, an active transform abandoned and a crop cancelled,
            // so none of them keeps working on content the history step just replaced.
            if (IsTextEditing) EndTextEditing(commit: false);
            if (Tools.Active is TransformTool transform && transform.IsActive) transform.Abandon();
            if (Tools.Active is CropTool crop) crop.Cancel();
            InvalidateCanvas();
            RefreshPanels();
            RefreshOptions();
        }

        /// <summary>Komutu çalıştırır; metin düzenlenirken geri al/yinele dışındaki komutlar önce düzenlemeyi bitirir.</summary>
        public void Execute(string commandId)
        {
            // Unknown ids and commands whose CanExecute returns false are ignored without any
            // message.
            var command = CommandRegistry.Get(commandId);
            if (command == null) return;
            if (command.CanExecute != null && !command.CanExecute(this)) return;
            // Any command other than the four undo/redo ids commits the open text edit first, so
            // it acts on the finished layer.
            if (IsTextEditing && commandId is not ("edit.undo" or "edit.redo" or "edit.stepBackward" or "edit.stepForward"))
                EndTextEditing(commit: true);
            try { command.Execute(this); }
            catch (Exception ex)
            {
                // Failures are shown with the command text minus any "...", for example "Save
                // As..." becomes "Save As".
                ShowMessage(string.Format(Strings.PhotoEditorWindow_CouldNotComplete, command.Text.Replace("...", string.Empty), ex.Message));
            }
        }

        public void UpdateStatusForPointer(SKPoint doc)
        {
            // Document coordinates are rounded to whole pixels, so 12.6 shows as 13.
            _cursorInfo.Text = $"X: {doc.X:0}  Y: {doc.Y:0}";
            _hRuler.InvalidateVisual();
            _vRuler.InvalidateVisual();
            _statusTimer.Stop();
            _statusTimer.Start();
        }

        public void RefreshInfo()
        {
            // The info panel is refreshed when present; the navigator only when it is present and
            // also visible, as its refresh is skipped while hidden.
            _dock.Get("info")?.Refresh();
            if (_dock.Get("navigator") is NavigatorPanel navigator && _dock.IsPanelVisible("navigator")) navigator.Refresh();
        }

        public void RefreshStatus()
        {
            if (View == null)
            {
                // With no view the zoom and document fields are cleared and the status falls back
                // to the tool hint.
                _zoomBox.Text = string.Empty;
                _docInfo.Text = string.Empty;
                _status.Text = Tools.Active.Hint;
                return;
            }
            // The zoom box is left alone while focused, so a value being typed is not overwritten.
            if (!_zoomBox.IsFocused)
                _zoomBox.Text = $"{View.Zoom * 100:0.##}%";
            if (View.Zoom != _tabZoom) RefreshTabs();   // sekme başlığı kendi yüzdesini taşır
            var doc = View.Document;
            // Estimated memory: 4 bytes per pixel over every raster surface, in MiB; a single
            // 4000×3000 layer gives 48,000,000 bytes, about 45.78.
            var megabytes = doc.AllLayers.OfType<RasterLayer>().Sum(l => (double)l.Surface.Width * l.Surface.Height * 4) / 1024 / 1024;
            _docInfo.Text = string.Format(Strings.PhotoEditorWindow_DocumentInfo, doc.Width, doc.Height, doc.Resolution, megabytes)
                + (View.Rotation != 0 ? "   " + string.Format(Strings.PhotoEditorWindow_ViewRotation, View.Rotation) : string.Empty);
            // Only an empty status gets the hint, so a message set by a tool stays.
            if (string.IsNullOrEmpty(_status.Text)) _status.Text = Tools.Active.Hint;
        }

        void OnToolChanged()
        {
            // A new tool means new options, a new hint, a new cursor and possibly different
            // overlays.
            RefreshOptions();
            _status.Text = Tools.Active.Hint;
            Canvas.UpdateCursor();
            InvalidateOverlay();
        }

        /// <summary>Noktayı açık olan kılavuz, ızgara ve belge kenarlarına yakalar.</summary>
        public SKPoint Snap(SKPoint p)
        {
            // Returns the point unchanged when snapping is off or no document is open.
            if (!Settings.Snap || View == null || Document == null) return p;
            // Tolerance is 6 screen pixels turned into document units: 3 at 200% zoom and 12 at
            // 50%.
            float tolerance = 6f / (float)View.Zoom;

            // X is compared with vertical guides (Horizontal == false) and the document width, Y
            // with horizontal guides and the height; each axis snaps on its own.
            float SnapAxis(float value, bool horizontal)
            {
                var best = value;
                var bestDistance = tolerance;

                void Consider(float candidate)
                {
                    var distance = MathF.Abs(candidate - value);
                    // A candidate must be strictly closer than the best so far, so the nearest
                    // wins and on a tie the first considered stays.
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = candidate;
                    }
                }

                // Guides count only while shown, and the grid below only while visible.
                if (Settings.SnapToGuides && Settings.ShowGuides)
                {
                    foreach (var guide in Document.Guides.Where(g => g.Horizontal == horizontal))
                        Consider(guide.Position);
                }
                if (Settings.SnapToGrid && Settings.ShowGrid)
                {
                    // Grid spacing 100 with 4 subdivisions gives a step of 25: at zoom 1 a value
                    // of 48 rounds to 50 (2 away, snaps) while 37 rounds to 25 (12 away, no snap).
                    var step = Math.Max(1f, Settings.GridSpacing / Math.Max(1, Settings.GridSubdivisions));
                    Consider(MathF.Round(value / step) * step);
                }
                if (Settings.SnapToDocument)
                {
                    // The document edges 0 and the full width or height are candidates too.
                    Consider(0);
                    Consider(horizontal ? Document.Height : Document.Width);
                }
                return best;
            }

            return new SKPoint(SnapAxis(p.X, false), SnapAxis(p.Y, true));
        }

        /// <summary>
        /// Gives the canvas origin in the ruler's coordinates, or (0,0) when TranslatePoint returns
        /// null.
        /// </summary>
        public Point CanvasOffsetInRuler(RulerControl ruler)
            => Canvas.TranslatePoint(new Point(0, 0), ruler) ?? default;

        public void ShowCanvasContextMenu(Control target, Point position)
        {
            var menu = new ContextMenu();
            // Ids not in the registry are skipped; each item runs through Execute, so CanExecute
            // and text-edit commit apply when it is clicked.
            void Add(string commandId)
            {
                var command = CommandRegistry.Get(commandId);
                if (command == null) return;
                var item = new MenuItem { Header = command.Text };
                item.Click += (_, _) => Execute(commandId);
                menu.Items.Add(item);
            }
            // With a selection the menu offers selection-based commands; without one it offers
            // select, undo/redo, paste and layer commands.
            if (Document?.Selection != null)
            {
                Add("select.deselect");
                Add("select.inverse");
                Add("select.modify.feather");
                Add("select.selectAndMask");
                menu.Items.Add(new Separator());
                Add("layer.newViaCopy");
                Add("layer.newViaCut");
                Add("edit.fill");
                Add("edit.stroke");
                Add("edit.contentAwareFill");
                Add("edit.freeTransform");
                Add("paths.fromSelection");
            }
            else
            {
                Add("select.all");
                Add("select.reselect");
                menu.Items.Add(new Separator());
                Add("edit.undo");
                Add("edit.redo");
                Add("edit.paste");
                menu.Items.Add(new Separator());
                Add("edit.freeTransform");
                Add("layer.duplicate");
            }
            menu.Open(target);
        }

        public void CycleScreenMode()
        {
            // Steps through the first three ScreenMode values and wraps to the start; each mode
            // maps to a window state, with Standard and any other value falling back to Normal.
            _screenMode = (ScreenMode)(((int)_screenMode + 1) % 3);
            WindowState = _screenMode switch
            {
                ScreenMode.FullWithMenu => WindowState.Maximized,
                ScreenMode.Full => WindowState.FullScreen,
                _ => WindowState.Normal
            };
            ApplyVisibility();
        }

        public void TogglePanels()
        {
            _panelsHidden = !_panelsHidden;
            ApplyVisibility();
        }

        public void ApplyVisibility()
        {
            // Chrome hides either from the Tab toggle or in Full mode, which also hides the title
            // bar.
            var showChrome = !_panelsHidden && _screenMode != ScreenMode.Full;
            _titleBar.IsVisible = _screenMode != ScreenMode.Full;
            _toolbarHost.IsVisible = showChrome && Settings.ToolbarVisible;
            _optionsHost.IsVisible = showChrome && Settings.OptionsVisible;
            _dock.IsVisible = showChrome && Settings.RightDockVisible;
            _dockSplitter.IsVisible = _dock.IsVisible;
            // The dock column is zeroed and its minimum dropped when the dock is hidden; otherwise
            // it returns to the clamped saved width.
            _dockColumn.Width = _dock.IsVisible ? new GridLength(Math.Clamp(Settings.RightDockWidth, 220, 600)) : new GridLength(0);
            _dockColumn.MinWidth = _dock.IsVisible ? 200 : 0;
            // Document tabs appear only in Standard mode; rulers only when enabled and a view
            // exists.
            _tabHost.IsVisible = _screenMode == ScreenMode.Standard;
            _hRuler.IsVisible = Settings.ShowRulers && _view != null;
            _vRuler.IsVisible = Settings.ShowRulers && _view != null;
            _rulerCorner.IsVisible = _hRuler.IsVisible;
            var showStart = _view == null;
            // The start screen is refreshed only when it is about to appear, not on every call.
            if (showStart && !_startScreen.IsVisible) _startScreen.Refresh();
            _startScreen.IsVisible = showStart;
        }

        public void RefreshStartScreen()
        {
            if (_startScreen.IsVisible)
                _startScreen.Refresh();
        }

        public void ToggleToolbarColumns() => _toolbar.ToggleColumns();

        public void RebuildToolbar()
        {
            // The tool layout is reapplied from settings before the toolbar rebuilds from it.
            Tools.ApplyLayout(Settings);
            _toolbar.Rebuild();
        }

        public void OpenDocument(PhotoDocument doc, string historyName = null)
        {
            // History depth is clamped to 5–1000, so a saved 2 becomes 5.
            doc.History.MaxStates = Math.Clamp(Settings.HistoryStates, 5, 1000);
            // History starts with one state named after the given action, and the document counts
            // as unchanged from there.
            doc.History.Initialize(historyName ?? Strings.EditorCommands_Open);
            doc.IsDirty = false;
            var view = new DocumentView(doc);
            doc.StructureChanged += () => Canvas.InvalidateOutline();
            // The view is appended, so its tab goes last, and made active at once.
            _views.Add(view);
            ActivateView(view);
        }

        public void ActivateView(DocumentView view)
        {
            // An open text edit is committed even when the same view is activated again, before
            // the early return.
            if (IsTextEditing) EndTextEditing(commit: true);
            if (ReferenceEquals(_view, view)) return;
            // The active tool is deactivated against the old view and activated again once _view
            // points to the new one, so tool state does not carry over between documents.
            Tools.Active.Deactivate();
            _view = view;
            Tools.Active.Activate();
            Canvas.InvalidateOutline();
            RefreshTabs();
            RefreshPanels();
            RefreshOptions();
            InvalidateCanvas();
            UpdateTitle();
            // Hides the start screen and shows rulers now that a view exists.
            ApplyVisibility();
        }

        /// <summary>
        /// Document whose result is wanted by the caller of this editor: it is exempt from
        /// unsaved-change prompts, and its flattened image lands in TaskResult when its view
        /// closes.
        /// </summary>
        public PhotoDocument TaskDocument { get; set; }
        public SKBitmap TaskResult { get; private set; }

        void CaptureTaskResult(DocumentView view)
        {
            // Only the TaskDocument's view is captured; any earlier result is disposed, and
            // TaskDocument is cleared so the capture happens once.
            if (TaskDocument == null || !ReferenceEquals(view.Document, TaskDocument)) return;
            TaskResult?.Dispose();
            TaskResult = Compositor.Flatten(view.Document);
            TaskDocument = null;
        }

        /// <summary>Belgeyi kapatır; kaydedilmemiş değişiklik varsa önce sorar. İptalse false döner.</summary>
        public async Task<bool> CloseViewAsync(DocumentView view)
        {
            // Refuses while busy, returning false as if cancelled.
            if (IsBusy) return false;
            if (view.Document.IsDirty && !ReferenceEquals(view.Document, TaskDocument))
            {
                // The view is made active first, because the save below works on the active
                // document.
                ActivateView(view);
                var answer = await DialogBuilder.ConfirmAsync(this, Strings.PhotoEditorWindow_PhotoEditor,
                    string.Format(Strings.PhotoEditorWindow_SaveChangesPrompt, view.Document.DisplayName.TrimEnd('*')),
                    Strings.EditorCommands_Save, Strings.PhotoEditorWindow_DontSave);
                // Null means the dialog was cancelled; choosing to save and then failing or
                // cancelling the save also stops the close.
                if (answer == null) return false;
                if (answer.Value && !await EditorCommands.SaveAsync(this, false)) return false;
            }

            CaptureTaskResult(view);
            var index = _views.IndexOf(view);
            _views.Remove(view);
            // The view and its document are both disposed here, so no other code may keep using
            // them afterwards.
            view.Dispose();
            view.Document.Dispose();

            if (ReferenceEquals(_view, view))
            {
                _view = null;
                // The tab at the closed index takes over, clamped to the list: closing index 2 of
                // three leaves two views and picks index 1; closing index 0 picks the new index 0.
                var next = _views.Count > 0 ? _views[Math.Clamp(index, 0, _views.Count - 1)] : null;
                if (next != null)
                {
                    ActivateView(next);
                }
                else
                {
                    // With no views left the UI refreshes to its empty state, which brings back
                    // the start screen.
                    RefreshPanels();
                    RefreshOptions();
                    RefreshStatus();
                    ApplyVisibility();
                    UpdateTitle();
                }
            }
            RefreshTabs();
            InvalidateCanvas();
            return true;
        }

        void RefreshTabs()
        {
            // Records the zoom the tab titles are built with, for RefreshStatus's change check.
            _tabZoom = _view?.Zoom ?? 0;
            // Every tab is rebuilt from scratch on each call.
            _tabs.Children.Clear();
            foreach (var view in _views)
            {
                bool active = ReferenceEquals(view, _view);
                var captured = view;
                var doc = view.Document;
                var layerName = doc.ActiveLayer?.Name ?? Strings.LayerNames_Background;
                // Mode label: editing an existing layer mask takes priority, then quick mask,
                // otherwise "RGB/8".
                var mode = doc.EditingMask && doc.ActiveLayer?.Mask != null
                    ? Strings.PhotoEditorWindow_ModeLayerMask
                    : doc.QuickMask
                        ? Strings.PhotoEditorWindow_ModeQuickMask
                        : "RGB/8";
                // For example "photo.jpg @ 50% (Background, RGB/8) *", where the trailing star
                // marks unsaved changes and any star in the display name is trimmed off.
                var title = $"{doc.DisplayName.TrimEnd('*')} @ {view.Zoom * 100:0.#}% ({layerName}, {mode}){(doc.IsDirty ? " *" : string.Empty)}";

                var close = new Button
                {
                    Classes = { "icon" },
                    Content = new IconView("photo-editor/close", 10),
                    Padding = new Thickness(3),
                    Width = 16,
                    Height = 16,
                    VerticalAlignment = VerticalAlignment.Center,
                    Opacity = active ? 1 : 0.6
                };
                ToolTip.SetTip(close, Strings.EditorCommands_Close);
                // The click is marked handled before the close, which may prompt and can be
                // cancelled.
                close.Click += async (_, e) => { e.Handled = true; await CloseViewAsync(captured); };

                var label = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
                label.Children.Add(new TextBlock { Text = title, VerticalAlignment = VerticalAlignment.Center, Foreground = active ? Brushes.White : new SolidColorBrush(Color.FromRgb(158, 158, 158)) });
                label.Children.Add(close);

                var tab = new Border
                {
                    Child = label,
                    Padding = new Thickness(12, 0, 6, 0),
                    Height = 28,
                    Margin = new Thickness(0, 0, 1, 0),
                    Background = active ? new SolidColorBrush(Color.FromRgb(50, 50, 50)) : new SolidColorBrush(Color.FromRgb(42, 42, 42)),
                    BorderBrush = active ? PhotoEditorTheme.AccentBorderBrush : Brushes.Transparent,
                    BorderThickness = new Thickness(0, active ? 2 : 0, 0, 0),
                    Cursor = new Cursor(StandardCursorType.Hand)
                };
                ToolTip.SetTip(tab, doc.FilePath ?? doc.Title);
                tab.PointerPressed += (o, e) =>
                {
                    var pt = e.GetCurrentPoint(tab);
                    // A middle-button press closes the tab without waiting for the result; any
                    // other press activates it.
                    if (pt.Properties.IsMiddleButtonPressed) _ = CloseViewAsync(captured);
                    else ActivateView(captured);
                };
                _tabs.Children.Add(tab);
            }
        }

        void UpdateTitle()
        {
            // The window title and the custom title bar text both follow the active document.
            Title = Document != null ? string.Format(Strings.PhotoEditorWindow_DocumentWindowTitle, Document.DisplayName) : Strings.PhotoEditorWindow_WindowTitle;
            _titleText.Text = Document?.DisplayName ?? Strings.PhotoEditorWindow_PhotoEditor;
        }

        static bool IsTextInput(object source)
        {
            // Walks up the parent chain from the key's source; TextBox, NumericUpDown or an open
            // ComboBox means the key belongs to text input and shortcuts must not fire.
            for (StyledElement element = source as StyledElement; element != null; element = element.Parent)
            {
                if (element is TextBox or NumericUpDown) return true;
                if (element is ComboBox combo && combo.IsDropDownOpen) return true;
            }
            return false;
        }

        void OnKeyDownTunnel(object sender, KeyEventArgs e)
        {
            // Recorded before any early return, so modifiers stay current even for keys that reach
            // nothing else.
            LastModifiers = e.KeyModifiers;

            // During text editing only Escape (cancel) and Ctrl+Enter (commit) are taken; every
            // other key goes to the editor TextBox.
            if (IsTextEditing)
            {
                if (e.Key == Key.Escape)
                {
                    EndTextEditing(commit: false);
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.Enter && e.KeyModifiers.HasFlag(KeyModifiers.Control))
                {
                    EndTextEditing(commit: true);
                    e.Handled = true;
                }
                return;
            }

            // Keys in text inputs pass untouched; while busy every other key is swallowed.
            if (IsTextInput(e.Source)) return;
            if (IsBusy) { e.Handled = true; return; }

            // Araç bir etkileşimi sürdürürken yalnızca Enter/Esc/Boşluk ve değiştirici tuşlar geçer.
            if (Canvas.IsToolPointerDown && e.Key is not (Key.Enter or Key.Escape or Key.Space or (>= Key.LeftShift and <= Key.RightAlt)))
            {
                e.Handled = true;
                return;
            }

            // Boşlukla geçici el aracı — tuşlara basılı tutulduğu sürece kalır (ödünç alma, kilitleme değil).
            if (e.Key == Key.Space && !Canvas.SpaceHeld)
            {
                Canvas.SpaceHeld = true;
                e.Handled = true;
                return;
            }

            // Tab: paletleri gizle/göster.
            if (e.Key == Key.Tab && e.KeyModifiers == KeyModifiers.None)
            {
                TogglePanels();
                e.Handled = true;
                return;
            }

            // Boyama araçlarında Alt basılıyken geçici olarak damlalığa geçilir.
            if ((e.Key == Key.LeftAlt || e.Key == Key.RightAlt) && _springReturn == null
                && Tools.Active is BrushTool or PencilTool or GradientTool or PaintBucketTool or ColorReplacementTool)
            {
                _springReturn = Tools.Active;
                Tools.Select(ToolId.Eyedropper);
                e.Handled = true;
                return;
            }

            // The active tool gets the key before command shortcuts, so tool keys win over global
            // bindings.
            if (Tools.Active.KeyDown(e.Key, e.KeyModifiers))
            {
                e.Handled = true;
                return;
            }

            // Shortcut lookup receives Settings, which lets saved bindings take part in the match.
            var command = CommandRegistry.Match(e.Key, e.KeyModifiers, Settings);
            if (command != null)
            {
                Execute(command.Id);
                e.Handled = true;
                return;
            }

            // Last comes tool-selection shortcuts, for keys that matched no command.
            if (Tools.HandleShortcut(e.Key, e.KeyModifiers))
                e.Handled = true;
        }

        void OnKeyUpTunnel(object sender, KeyEventArgs e)
        {
            LastModifiers = e.KeyModifiers;
            // Releasing Space ends the temporary hand tool.
            if (e.Key == Key.Space && Canvas.SpaceHeld) { Canvas.SpaceHeld = false; e.Handled = true; }
            // Releasing Alt restores the painting tool saved on key down and clears the pending
            // switch.
            if (_springReturn != null && e.Key is Key.LeftAlt or Key.RightAlt)
            {
                Tools.Select(_springReturn);
                _springReturn = null;
                e.Handled = true;
            }
            // The active tool always gets key-up, even when the key was handled above.
            Tools.Active.KeyUp(e.Key, e.KeyModifiers);
        }

        // ---------- Dosya sürükle-bırak ----------

        void OnDragOver(object sender, DragEventArgs e)
        {
            // Only drags carrying files are accepted, and only as a copy.
            e.DragEffects = e.DataTransfer.Formats.Contains(DataFormat.File) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        void OnDrop(object sender, DragEventArgs e)
        {
            // Files without a local path are dropped, and unsupported types are skipped next.
            var files = e.DataTransfer.TryGetFiles()?.Select(f => f.TryGetLocalPath()).Where(p => !string.IsNullOrEmpty(p)) ?? Enumerable.Empty<string>();
            foreach (var path in files.Where(ImageIO.IsSupported))
            {
                // With a document open, image files are placed into it unless Shift is held;
                // project files, Shift drops and drops with no document open each open as their
                // own document.
                if (Document != null && !ImageIO.IsProject(path) && !e.KeyModifiers.HasFlag(KeyModifiers.Shift))
                    EditorCommands.PlaceFile(this, path);
                else
                    EditorCommands.OpenFile(this, path);
            }
        }

        // ---------- Dosya pencereleri ----------

        public async Task<IReadOnlyList<string>> PickOpenFilesAsync(string title, bool multiple = true)
        {
            // The picker starts in the services' default folder when one is set.
            var folder = Services.DefaultFolder != null ? await StorageProvider.TryGetFolderFromPathAsync(Services.DefaultFolder) : null;
            // Filter order: one combined filter with every supported pattern, then one per format,
            // then all files.
            var supported = new List<FilePickerFileType>
            {
                new(Strings.ImageIO_AllSupportedImages) { Patterns = ImageIO.Formats.SelectMany(f => f.Extensions).Select(x => "*" + x).ToArray() }
            };
            supported.AddRange(ImageIO.Formats.Select(f => new FilePickerFileType(f.Name) { Patterns = f.Extensions.Select(x => "*" + x).ToArray() }));
            supported.Add(FilePickerFileTypes.All);
            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = title,
                AllowMultiple = multiple,
                SuggestedStartLocation = folder,
                FileTypeFilter = supported
            });
            // Picked items without a local path are left out; an empty list means nothing was
            // chosen.
            return files.Select(f => f.TryGetLocalPath()).Where(p => p != null).ToList();
        }

        public async Task<string> PickSaveFileAsync(string title, string suggestedName, bool projectFirst)
        {
            // Starts in the folder of the document's current file, else the default folder, else
            // the picker's own choice.
            var folder = Document?.FilePath != null
                ? await StorageProvider.TryGetFolderFromPathAsync(Path.GetDirectoryName(Document.FilePath))
                : Services.DefaultFolder != null ? await StorageProvider.TryGetFolderFromPathAsync(Services.DefaultFolder) : null;

            var ordered = ImageIO.Formats.Where(f => f.CanSave);
            // When the project format should not come first, OrderBy on a bool moves formats whose
            // first extension is .sxpe to the end while keeping the rest in order.
            if (!projectFirst) ordered = ordered.OrderBy(f => f.Extensions[0] == ".sxpe");

            var choices = ordered.Select(f => (Info: f, Format: new FilePickerFileType(f.Name) { Patterns = f.Extensions.Select(x => "*" + x).ToArray() })).ToList();
            var extension = Path.GetExtension(suggestedName);
            // The file type matching the suggested extension, ignoring case; with no match the
            // default tuple's Format is null.
            var selected = choices.FirstOrDefault(c => c.Info.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase)).Format;

            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = title,
                SuggestedFileName = suggestedName,
                SuggestedStartLocation = folder,
                DefaultExtension = selected != null ? extension : (projectFirst ? ".sxpe" : ".png"),
                SuggestedFileType = selected,
                ShowOverwritePrompt = true,
                FileTypeChoices = choices.Select(c => c.Format).ToList()
            });
            // Null when the dialog is cancelled or the file has no local path.
            return file?.TryGetLocalPath();
        }

        // ---------- Pencere durumu ----------

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // Remembers each non-minimized state so BringToFront can restore to it.
            if (change.Property == WindowStateProperty && change.GetNewValue<WindowState>() != WindowState.Minimized)
                _restoreWindowState = change.GetNewValue<WindowState>();
        }

        public void BringToFront()
        {
            // Shows a hidden window, restores a minimized one to its last state, then activates
            // it.
            if (!IsVisible) this.Show();
            if (WindowState == WindowState.Minimized) WindowState = _restoreWindowState;
            Activate();
        }

        /// <summary>
        /// The handler is async void, so every cancel decision is made before its first await; a
        /// cancel set after an await would come too late for this close.
        /// </summary>
        async void OnClosing(object sender, WindowClosingEventArgs e)
        {
            // Closing is refused while a long operation runs.
            if (IsBusy)
            {
                e.Cancel = true;
                return;
            }
            // Second pass after the dirty documents were handled: only settings are saved and the
            // close goes ahead.
            if (_closingConfirmed)
            {
                SaveSettings();
                return;
            }
            // Dirty documents other than the TaskDocument force the close to be cancelled and
            // redone through CloseViewAsync prompts.
            if (_views.Any(v => v.Document.IsDirty && !ReferenceEquals(v.Document, TaskDocument)))
            {
                e.Cancel = true;
                // Iterates a snapshot because CloseViewAsync removes entries from _views; any
                // cancelled prompt leaves the window open.
                foreach (var view in _views.ToList())
                {
                    if (!await CloseViewAsync(view)) return;
                }
                // Close() runs OnClosing again, which now takes the confirmed path above.
                _closingConfirmed = true;
                Close();
                return;
            }
            // Nothing needs saving: settings are written and every view is disposed, capturing the
            // task result first.
            SaveSettings();
            _view = null;
            foreach (var view in _views.ToList())
            {
                CaptureTaskResult(view);
                view.Dispose();
                view.Document.Dispose();
            }
            _views.Clear();
        }

        void ApplySavedWindowState()
        {
            // Does nothing unless the user chose to remember window state.
            if (!Settings.RememberWindowState) return;
            var state = Settings.WindowState;
            if (!state.Size.IsEmpty)
            {
                Width = state.Size.Width;
                Height = state.Size.Height;
            }
            if (!state.Location.IsEmpty)
            {
                var position = new PixelPoint(state.Location.X, state.Location.Y);
                // A saved position is used only when some screen contains it, so a window is not
                // placed off-screen after a monitor change; Manual startup is needed for Position
                // to apply.
                if (Screens.ScreenFromPoint(position) != null)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Position = position;
                }
            }
            // Maximized is applied last, after size and position, which remain the bounds for a
            // later restore.
            if (state.IsMaximized)
                WindowState = WindowState.Maximized;
        }

        void QueueWindowPlacementSave()
        {
            // Ignored until the window has opened, and while a save is already queued, so a burst
            // of moves or resizes becomes one write.
            if (!_windowPlacementApplied || _windowPlacementSavePending) return;
            _windowPlacementSavePending = true;
            Dispatcher.UIThread.Post(() =>
            {
                _windowPlacementSavePending = false;
                SaveNormalWindowPlacement();
            }, DispatcherPriority.Background);
        }

        void SaveNormalWindowPlacement()
        {
            // Only normal-state bounds are recorded, so maximized or full-screen sizes never
            // replace the restore size.
            if (!Settings.RememberWindowState || WindowState != WindowState.Normal || !IsVisible || Bounds.Width <= 0 || Bounds.Height <= 0) return;
            // Bounds are rounded to whole pixels, for example 1499.6 becomes 1500.
            Settings.WindowState.Size = new System.Drawing.Size((int)Math.Round(Bounds.Width), (int)Math.Round(Bounds.Height));
            Settings.WindowState.Location = new System.Drawing.Point(Position.X, Position.Y);
        }

        void SaveWindowState()
        {
            if (!Settings.RememberWindowState) return;
            SaveNormalWindowPlacement();
            // The maximized flag changes only in Normal or Maximized; closing while minimized or
            // full screen keeps the previous flag.
            if (WindowState is WindowState.Normal or WindowState.Maximized)
                Settings.WindowState.IsMaximized = WindowState == WindowState.Maximized;
        }

        public void SaveSettings()
        {
            SaveWindowState();
            _dock.SaveLayout();
            // The dock width is stored only when the column has a width, so a hidden dock keeps
            // its last saved width.
            if (_dockColumn.ActualWidth > 0)
                Settings.RightDockWidth = _dockColumn.ActualWidth;
            Settings.Save(Services.SettingsFilePath);
        }

        // ---------- Metin düzenleme ----------

        public void BeginTextEditing(TextLayer layer, bool isNew)
        {
            // Starting an edit commits any edit already in progress.
            if (IsTextEditing) EndTextEditing(commit: true);
            _editingText = layer;
            _editingIsNew = isNew;
            _editingOriginal = (TextLayer)layer.CloneShared();
            // Horizontal text without a transform is edited in place: the layer is hidden and the
            // TextBox draws the text at the same position and scale.
            var inPlace = !layer.Vertical && layer.Transform.IsIdentity;
            _editingWasVisible = layer.Visible;
            if (inPlace) layer.Visible = false;

            _textEditor = new TextBox
            {
                Text = layer.Text,
                AcceptsReturn = true,
                TextWrapping = layer.IsParagraph ? TextWrapping.Wrap : TextWrapping.NoWrap,
                Background = inPlace ? Brushes.Transparent : (IBrush)new SolidColorBrush(Color.FromArgb(220, 30, 30, 30)),
                BorderBrush = PhotoEditorTheme.AccentBorderBrush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(0),
                MinWidth = 20
            };
            // Fluent gives a focused or hovered box its own background, which would hide the text
            // in place; the box keeps the background set above in every state.
            _textEditor.Resources["TextControlBackgroundFocused"] = _textEditor.Resources["TextControlBackgroundPointerOver"] = _textEditor.Background;
            // Each keystroke writes the text into the layer and redraws, so the canvas follows the
            // typing.
            _textEditor.TextChanged += (_, _) =>
            {
                if (_editingText == null) return;
                _editingText.Text = _textEditor.Text ?? string.Empty;
                _editingText.Invalidate();
                InvalidateCanvas();
            };
            _overlayLayer.Children.Add(_textEditor);
            PositionTextEditor();

            var editor = _textEditor;
            // Focus waits for Loaded priority because the TextBox was only just added; the check
            // skips it if a newer edit has replaced this editor in the meantime.
            Dispatcher.UIThread.Post(() =>
            {
                if (!ReferenceEquals(_textEditor, editor)) return;
                editor.Focus();
                // The caret starts after the last character.
                editor.CaretIndex = editor.Text?.Length ?? 0;
            }, DispatcherPriority.Loaded);

            // Options and status switch to their text-editing form.
            RefreshOptions();
            InvalidateCanvas();
            SetStatus(Strings.TextEditing_Hint);
        }

        void PositionTextEditor()
        {
            // Does nothing outside text editing or without a view; InvalidateOverlay calls this on
            // every zoom or scroll change.
            if (_textEditor == null || _editingText == null || View == null) return;
            var layer = _editingText;
            var inPlace = !layer.Vertical && layer.Transform.IsIdentity;
            var zoom = View.Zoom;
            var bounds = layer.GetBlockBounds();
            var topLeft = View.DocToScreen(new SKPoint(bounds.Left, bounds.Top));

            if (inPlace)
            {
                _textEditor.FontFamily = new FontFamily(layer.FontFamily);
                // Font size follows zoom with a floor of 4: 24 at 25% gives 6, while 24 at 10%
                // gives 2.4 and is raised to 4.
                _textEditor.FontSize = Math.Max(4, layer.FontSize * zoom);
                // Real and faux bold both map to Bold, and real and faux italic both to Italic,
                // since the TextBox has no faux styles.
                _textEditor.FontWeight = layer.Bold || layer.FauxBold ? FontWeight.Bold : FontWeight.Normal;
                _textEditor.FontStyle = layer.Italic || layer.FauxItalic ? FontStyle.Italic : FontStyle.Normal;
                _textEditor.Foreground = new SolidColorBrush(Color.FromArgb(layer.Color.Alpha, layer.Color.Red, layer.Color.Green, layer.Color.Blue));
                _textEditor.TextAlignment = layer.Alignment switch
                {
                    VelveVik.PhotoEditor.Core.TextAlignment.Center => Avalonia.Media.TextAlignment.Center,
                    VelveVik.PhotoEditor.Core.TextAlignment.Right => Avalonia.Media.TextAlignment.Right,
                    _ => Avalonia.Media.TextAlignment.Left
                };
                // Line height is font size × leading × zoom; 24 with leading 1.2 at 200% gives
                // 57.6.
                _textEditor.LineHeight = layer.FontSize * layer.Leading * zoom;
                if (layer.IsParagraph)
                {
                    // Paragraph text gets the box width so the TextBox wraps where the layer
                    // wraps.
                    _textEditor.Width = layer.BoxSize.Width * zoom;
                    _textEditor.MinHeight = layer.BoxSize.Height * zoom;
                }
                // One pixel up and left offsets the TextBox's 1-pixel border so the text lands on
                // the layer's glyphs.
                Avalonia.Controls.Canvas.SetLeft(_textEditor, topLeft.X - 1);
                Avalonia.Controls.Canvas.SetTop(_textEditor, topLeft.Y - 1);
            }
            else
            {
                // Dönük/dikey metin yerinde düzenlenemez; kutunun altında ayrı bir düzenleyici açılır.
                _textEditor.FontSize = 14;
                _textEditor.Foreground = Brushes.White;
                _textEditor.Width = 260;
                _textEditor.MinHeight = 80;
                var below = View.DocToScreen(new SKPoint(bounds.Left, bounds.Bottom));
                Avalonia.Controls.Canvas.SetLeft(_textEditor, below.X);
                Avalonia.Controls.Canvas.SetTop(_textEditor, below.Y + 8);
            }

            // The caret takes the text color without its alpha, so it stays visible even for
            // translucent text.
            var caret = _textEditor.Foreground is ISolidColorBrush solid ? solid.Color : Colors.White;
            _textEditor.CaretBrush = new SolidColorBrush(Color.FromRgb(caret.R, caret.G, caret.B));
        }

        public void EndTextEditing(bool commit)
        {
            // State is cleared before anything else, so calls made during cleanup see
            // IsTextEditing as false and do not end the edit a second time.
            var layer = _editingText;
            if (layer == null) return;
            _editingText = null;
            if (_textEditor != null)
                _overlayLayer.Children.Remove(_textEditor);
            _textEditor = null;
            layer.Visible = _editingWasVisible;

            var doc = Document;
            // In mask mode the type tool may finish the edit itself; when FinishMaskEditing
            // returns true the layer and history handling below are skipped.
            if (doc != null && !(Tools.Active is TypeTool type && type.IsMask && type.FinishMaskEditing(layer, commit)))
            {
                // Cancelling removes a new layer, or copies the saved properties back onto an
                // existing one.
                if (!commit)
                {
                    if (_editingIsNew) doc.RemoveLayer(layer);
                    else _editingOriginal?.CopyTextPropertiesTo(layer);
                    layer.Invalidate();
                }
                else if (string.IsNullOrWhiteSpace(layer.Text))
                {
                    // Committing empty text removes a new layer, while an existing layer gets a
                    // history entry for the change.
                    if (_editingIsNew) doc.RemoveLayer(layer);
                    else doc.History.Push(Strings.PropertiesPanel_EditTypeLayer);
                }
                else
                {
                    // New layers, and layers still under the default type layer name, are named
                    // after their first line, trimmed and at most 32 characters: "Hello
                    // world\nSecond" becomes "Hello world", and an empty first line gives the
                    // plain text name.
                    if (_editingIsNew || layer.Name == Strings.LayerNames_NewTypeLayer)
                    {
                        var firstLine = layer.Text.Split('\n')[0].Trim();
                        layer.Name = firstLine.Length > 0 ? firstLine.Substring(0, Math.Min(firstLine.Length, 32)) : Strings.LayerNames_Text;
                    }
                    doc.History.Push(_editingIsNew ? Strings.TextEditing_TypeTool : Strings.PropertiesPanel_EditTypeLayer);
                }
            }

            _editingOriginal = null;
            InvalidateCanvas();
            RefreshPanels();
            RefreshOptions();
            SetStatus(null);
            // Focus goes back to the canvas, so shortcuts work again at once.
            Canvas.Focus();
        }

        // ---------- Başlık çubuğu ----------

        Border CreateTitleBar()
        {
            // The client area extends under the window decorations, leaving TitleBarHeight for the
            // custom bar built here.
            ExtendClientAreaToDecorationsHint = true;
            ExtendClientAreaTitleBarHeightHint = TitleBarHeight;
            WindowDecorations = WindowDecorations.BorderOnly;

            var logo = new Image
            {
                Width = 16,
                Height = 16,
                Margin = new Thickness(10, 0, 4, 0),
                Source = LoadTitleBarIcon(),
                IsHitTestVisible = false,
                VerticalAlignment = VerticalAlignment.Center
            };
            RenderOptions.SetBitmapInterpolationMode(logo, BitmapInterpolationMode.HighQuality);

            // The menu sits in a host Border so RebuildMenu can swap the menu without rebuilding
            // the bar.
            _menuHost = new Border { Child = CreateMenu(), VerticalAlignment = VerticalAlignment.Center };
            var left = new StackPanel { Orientation = Orientation.Horizontal };
            left.Children.Add(logo);
            left.Children.Add(_menuHost);

            _titleText = new TextBlock
            {
                Text = Strings.PhotoEditorWindow_PhotoEditor,
                Classes = { "dim" },
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0)
            };

            var minimize = CreateCaptionButton(Strings.TitleBar_Minimize, "M0 5.5 H10", WindowDecorationsElementRole.MinimizeButton);
            minimize.Click += (_, _) => WindowState = WindowState.Minimized;
            var maximize = CreateCaptionButton(Strings.TitleBar_Maximize, MaximizeGlyph, WindowDecorationsElementRole.MaximizeButton);
            _maximizeButton = maximize;
            // CreateCaptionButton puts a Path into Content; keeping it lets UpdateMaximizeGlyph
            // change its geometry.
            _maximizeGlyph = (Avalonia.Controls.Shapes.Path)maximize.Content;
            // The button toggles between maximized and normal.
            maximize.Click += (_, _) => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            var close = CreateCaptionButton(Strings.EditorCommands_Close, "M0 0 L10 10 M10 0 L0 10", WindowDecorationsElementRole.CloseButton);
            close.Classes.Add("close");
            close.Click += (_, _) => Close();
            var caption = new StackPanel { Orientation = Orientation.Horizontal };
            caption.Children.Add(minimize);
            caption.Children.Add(maximize);
            caption.Children.Add(close);

            var bar = new Border
            {
                Height = TitleBarHeight,
                Child = new TitleBarPanel { Children = { left, _titleText, caption } }
            };
            bar.Bind(Border.BackgroundProperty, bar.GetResourceObservable("PE.Brush.Chrome"));
            // The bar is tagged with the TitleBar decoration role, while the caption buttons carry
            // their own roles.
            Avalonia.Controls.Chrome.WindowDecorationProperties.SetElementRole(bar, WindowDecorationsElementRole.TitleBar);

            // Every window state change updates the glyph, whatever caused it, not only this
            // button's click.
            PropertyChanged += (_, e) => { if (e.Property == WindowStateProperty) UpdateMaximizeGlyph(); };
            UpdateMaximizeGlyph();

            return bar;
        }

        void UpdateMaximizeGlyph()
        {
            var maximized = WindowState == WindowState.Maximized;
            // A maximized window shows the restore glyph and tooltip; any other state shows
            // maximize.
            _maximizeGlyph.Data = Avalonia.Media.Geometry.Parse(maximized ? RestoreGlyph : MaximizeGlyph);
            ToolTip.SetTip(_maximizeButton, maximized ? Strings.TitleBar_Restore : Strings.TitleBar_Maximize);
        }

        static Button CreateCaptionButton(string tip, string glyph, WindowDecorationsElementRole role)
        {
            var icon = new Avalonia.Controls.Shapes.Path { Data = Avalonia.Media.Geometry.Parse(glyph), Width = 10, Height = 10, StrokeThickness = 1, Stretch = Stretch.None };
            // Caption buttons cannot take focus, so clicking them does not take focus away from
            // the canvas.
            var button = new Button { Classes = { "caption" }, Content = icon, Focusable = false };
            ToolTip.SetTip(button, tip);
            Avalonia.Controls.Chrome.WindowDecorationProperties.SetElementRole(button, role);
            return button;
        }

        Avalonia.Controls.Menu CreateMenu()
        {
            var menu = MenuBuilder.Build(this);
            menu.Background = Brushes.Transparent;
            // The menu is tagged with the User role, apart from the bar's TitleBar role, so it can
            // take its own clicks.
            Avalonia.Controls.Chrome.WindowDecorationProperties.SetElementRole(menu, WindowDecorationsElementRole.User);
            return menu;
        }

        /// <summary>
        /// Replaces only the menu inside its host; the rest of the title bar stays as it is.
        /// </summary>
        public void RebuildMenu() => _menuHost.Child = CreateMenu();

        static Bitmap LoadTitleBarIcon()
        {
            try
            {
                // Decodes the embedded icon bytes, re-encodes them as PNG and loads that stream
                // into an Avalonia Bitmap.
                using var skBitmap = VelveVik.HelpersLib.SkiaImageHelpers.ByteArrayToBitmap(VelveVik.HelpersLib.VelveVikResources.IconBytes);
                using var data = skBitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
                using var stream = data.AsStream();
                return new Bitmap(stream);
            }
            catch
            {
                // Any failure leaves the logo without an image instead of stopping window
                // creation.
                return null;
            }
        }

        /// <summary>Sol bölümü, ortalanmış başlığı ve sağdaki başlık düğmelerini yerleştirir.</summary>
        sealed class TitleBarPanel : Panel
        {
            protected override Size MeasureOverride(Size availableSize)
            {
                var width = 0.0;
                var height = 0.0;
                foreach (Control child in Children)
                {
                    // Each child is measured with unlimited width, and the widths are summed to
                    // give the desired width when the available width is infinite.
                    child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                    width += child.DesiredSize.Width;
                    height = Math.Max(height, child.DesiredSize.Height);
                }
                return new Size(double.IsInfinity(availableSize.Width) ? width : availableSize.Width, height);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // Expects exactly three children in the order left section, title, caption
                // buttons.
                var left = Children[0];
                var title = Children[1];
                var buttons = Children[2];
                var leftWidth = Math.Min(left.DesiredSize.Width, finalSize.Width);
                // The left section gets its desired width first, and the buttons fit into whatever
                // width is left.
                var buttonsWidth = Math.Min(buttons.DesiredSize.Width, finalSize.Width - leftWidth);
                left.Arrange(new Rect(0, 0, leftWidth, finalSize.Height));
                buttons.Arrange(new Rect(finalSize.Width - buttonsWidth, 0, buttonsWidth, finalSize.Height));
                var middleWidth = Math.Max(0, finalSize.Width - leftWidth - buttonsWidth);
                var titleWidth = Math.Min(title.DesiredSize.Width, middleWidth);
                // The title is centered on the whole bar but clamped into the gap: with width
                // 1000, left 300, buttons 138 and title 200 the gap is 562 and X stays 400; with
                // left 500 the clamp moves it to 500.
                var titleX = Math.Clamp((finalSize.Width - titleWidth) / 2, leftWidth, leftWidth + middleWidth - titleWidth);
                title.Arrange(new Rect(titleX, 0, titleWidth, finalSize.Height));
                return finalSize;
            }
        }
    }
}
