/*
 * Hosts the OCR tool window. It builds a view model from the image bytes, options and recognition
 * callback, then hands the view model window-side actions for region capture, picking an image
 * file, copying text and closing. On construction it restores the saved size, position, maximized
 * state and result panel width from the options, and it writes them back as the window moves,
 * resizes and closes. Normal bounds are recorded only after the window has opened and while it is
 * neither maximized nor minimized.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using VelveVik.OCR;
using VelveVik.Tools.Infrastructure;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.Tools.Controls;
using VelveVik.Tools.Localization;
using System;
using System.IO;
using System.Threading.Tasks;

namespace VelveVik.Tools;

public partial class OCRWindow : Window
{
	private const double MinResultPanelWidth = 300;

	private readonly OCRViewModel _viewModel;
	private readonly OCRRegionCaptureHandler _selectRegion;
	private readonly OCROptions _options;

	private bool _windowPlacementApplied;

	public string Result => _viewModel.Result;

	/// <summary>
	/// Uses an empty image, default options, a recognizer returning no regions and a capture
	/// returning null.
	/// </summary>
	public OCRWindow()
		: this(
			[],
			new OCROptions(),
			_ => Task.FromResult(new OCRResult([])),
			() => Task.FromResult<byte[]>(null!))
	{
	}

	public OCRWindow(
		byte[] imageData,
		OCROptions options,
		OCRRecognitionHandler recognize,
		OCRRegionCaptureHandler selectRegion,
		Action<OCROptions> optionsChanged = null)
	{
		_selectRegion = selectRegion;
		_options = options;
		_viewModel = new OCRViewModel(imageData, options, recognize, optionsChanged);
		DataContext = _viewModel;
		InitializeComponent();
		RequestedThemeVariant = ThemeManager.GetCurrentTheme();

		// The view model reaches the screen capture, storage provider, clipboard and Close only
		// through these delegates.
		_viewModel.SelectRegionRequested = SelectRegionAsync;
		_viewModel.SelectImageRequested = SelectImageAsync;
		_viewModel.CopyTextRequested = CopyTextAsync;
		_viewModel.CloseRequested = Close;

		if (this.FindControl<OCRPreview>("ImagePreview") is { } preview)
		{
			// Clicking a recognized region in the preview copies just that region's text.
			preview.RegionClicked += async (_, region) => await CopyTextAsync(region.Text);
		}

		ApplySavedWindowState();
		Opened += OnOpened;
		Closing += (_, _) => SaveWindowState();
		Closed += (_, _) => _viewModel.Dispose();
		Resized += (_, _) => SaveNormalWindowBounds();
		PositionChanged += (_, _) => SaveNormalWindowBounds();
	}

	private void InitializeComponent()
	{
		AvaloniaXamlLoader.Load(this);
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);

		// Only an unmodified Escape that no child control handled is acted on. It closes the
		// service editor if that is open, and otherwise closes the window.
		if (e.Handled || e.Key != Key.Escape || e.KeyModifiers != KeyModifiers.None)
		{
			return;
		}

		e.Handled = true;

		if (_viewModel.IsEditingServices)
		{
			_viewModel.CloseServiceEditorCommand.Execute(null);
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// Assumes ContentGrid exists and that its third column holds the result panel.
	/// </summary>
	private ColumnDefinition ResultPanelColumn => this.FindControl<Grid>("ContentGrid")!.ColumnDefinitions[2];

	/// <summary>
	/// Creates the state object on the options on first access, so every later read and write
	/// shares it.
	/// </summary>
	private HelpersLib.WindowState SavedWindowState => _options.WindowState ??= new HelpersLib.WindowState();

	private void ApplySavedWindowState()
	{
		HelpersLib.WindowState state = SavedWindowState;

		// A saved size is raised to the window minimums, so a saved width of 200 with a MinWidth
		// of 400 opens 400 wide.
		if (!state.Size.IsEmpty)
		{
			Width = Math.Max(state.Size.Width, MinWidth);
			Height = Math.Max(state.Size.Height, MinHeight);
		}

		if (!state.Location.IsEmpty)
		{
			PixelPoint location = new PixelPoint(state.Location.X, state.Location.Y);

			// The saved position is used only if some connected screen still contains it.
			if (Screens.ScreenFromPoint(location) is not null)
			{
				WindowStartupLocation = WindowStartupLocation.Manual;
				Position = location;
			}
		}

		// A width of 0 means nothing was saved. Any saved width below 300 opens at 300.
		if (_options.ResultPanelWidth > 0)
		{
			ResultPanelColumn.Width = new GridLength(Math.Max(_options.ResultPanelWidth, MinResultPanelWidth));
		}

		WindowState = state.IsMaximized ? Avalonia.Controls.WindowState.Maximized : Avalonia.Controls.WindowState.Normal;
	}

	private void SaveWindowState()
	{
		SaveNormalWindowBounds();
		SavedWindowState.IsMaximized = WindowState == Avalonia.Controls.WindowState.Maximized;

		double panelWidth = ResultPanelColumn.ActualWidth;

		// A zero laid-out width keeps the previously stored value.
		if (panelWidth > 0)
		{
			_options.ResultPanelWidth = Math.Round(panelWidth);
		}
	}

	private void SaveNormalWindowBounds()
	{
		if (!_windowPlacementApplied || WindowState != Avalonia.Controls.WindowState.Normal ||
			Bounds.Width <= 0 || Bounds.Height <= 0)
		{
			return;
		}

		// Bounds are rounded to whole pixels, so 812.6 by 600.4 is stored as 813 by 600.
		SavedWindowState.Size = new System.Drawing.Size((int)Math.Round(Bounds.Width), (int)Math.Round(Bounds.Height));
		SavedWindowState.Location = new System.Drawing.Point(Position.X, Position.Y);
	}

	private async void OnOpened(object? sender, EventArgs e)
	{
		_windowPlacementApplied = true;
	}

	private async Task<byte[]?> SelectRegionAsync()
	{
		var previousState = WindowState;

		try
		{
			// Minimizes the window and waits briefly before capturing. The finally block restores
			// the earlier state and reactivates the window even if the capture throws.
			WindowState = Avalonia.Controls.WindowState.Minimized;
			await Task.Delay(250);

			return await _selectRegion();
		}
		finally
		{
			WindowState = previousState;
			Activate();
		}
	}

	private async Task CopyTextAsync(string text)
	{
		// Without a clipboard the copy does nothing. A failed copy is only reported as a warning.
		if (Clipboard is null)
		{
			return;
		}

		try
		{
			await Clipboard.SetTextAsync(text);
		}
		catch (Exception ex)
		{
			ToolsDiagnostics.ReportWarning(nameof(OCRWindow), "Failed to copy OCR text to the clipboard.", ex);
		}
	}

	private async Task<byte[]?> SelectImageAsync()
	{
		var files = await StorageProvider.OpenFilePickerAsync(new() { Title = Strings.OCRWindow_Select_image_dialog, AllowMultiple = false, FileTypeFilter = [FilePickerFileTypes.ImageAll] });

		// A cancelled picker returns null, and a chosen file is read whole into memory.
		if (files.Count == 0)
		{
			return null;
		}

		await using Stream stream = await files[0].OpenReadAsync();
		using var mem = new MemoryStream();
		await stream.CopyToAsync(mem);

		return mem.ToArray();
	}
}
