/*
 * Takes encoded image bytes, decodes them into a Bitmap for display, and runs the injected
 * recognizer on a worker thread. The raw OCRResult is kept so SingleLine and SeparateParagraphs
 * can re-render Result without recognizing again. A generation counter lets only the newest
 * recognition publish its result, error or busy state. The user's choices and the editable list of
 * service links are copied back into the shared OCROptions and passed to the host callback after
 * each change, while the constructor's own assignments are held back until the list exists. Region
 * capture, image picking, the clipboard and closing come from the host through settable callbacks.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelveVik.OCR;
using VelveVik.Tools.Infrastructure;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>
/// Recognizes the text of one image through the host's recognizer and shows it as editable text, with the
/// regions outlined on the image. The text options re-render the kept result without recognizing again.
/// </summary>
public partial class OCRViewModel : ObservableObject, IDisposable
{
	private readonly OCROptions _options;
	private readonly OCRRecognitionHandler _recognize;
	private readonly Action<OCROptions>? _optionsChanged;
	/// <summary>
	/// The last recognition's result, rendered again whenever a text option changes.
	/// </summary>
	private OCRResult? _ocrResult;
	/// <summary>
	/// Each recognition takes the next value, and Dispose bumps it so any run still going turns
	/// stale.
	/// </summary>
	private int _recognition;

	public OCRViewModel(byte[] imageData, OCROptions options, OCRRecognitionHandler recognize, Action<OCROptions>? optionsChanged)
	{
		_options = options;
		_recognize = recognize;
		_optionsChanged = optionsChanged;
		SingleLine = options.SingleLine;
		SeparateParagraphs = options.SeparateParagraphs;
		AutoCopy = options.AutoCopy;
		CloseAfterOpeningService = options.CloseAfterOpeningService;
		// Copies the saved list, or the defaults when none was saved; before this line
		// ServiceLinks is null and SaveOptions ignores the assignments above.
		ServiceLinks = new ObservableCollection<OCRServiceLink>(options.ServiceLinks ?? OCROptions.GetDefaultServiceLinks());
		ServiceLinks.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasServiceLinks));
		// An index outside the list falls back to the first link, or null when the list is empty.
		SelectedServiceLink = ServiceLinks.ElementAtOrDefault(options.SelectedServiceLinkIndex) ?? ServiceLinks.FirstOrDefault();

		SelectRegionCommand = new AsyncRelayCommand(async () => await LoadAsync(SelectRegionRequested));
		SelectImageCommand = new AsyncRelayCommand(async () => await LoadAsync(SelectImageRequested));
		CopyAllCommand = new AsyncRelayCommand(CopyResultAsync);
		OpenServiceLinkCommand = new RelayCommand(OpenServiceLink);
		EditServicesCommand = new RelayCommand(() =>
		{
			EditorSelectedServiceLink = SelectedServiceLink ?? ServiceLinks.FirstOrDefault();
			IsEditingServices = true;
		});
		CloseServiceEditorCommand = new RelayCommand(() =>
		{
			IsEditingServices = false;
			SaveOptions();
		});
		AddServiceCommand = new RelayCommand(() =>
		{
			OCRServiceLink link = new() { Name = Strings.OCRViewModel_New_service_name };
			ServiceLinks.Add(link);
			EditorSelectedServiceLink = link;
		});
		RemoveServiceCommand = new RelayCommand(() =>
		{
			if (EditorSelectedServiceLink is { } link)
			{
				// If the removed link was the one chosen for opening, that choice moves to the
				// first remaining link; the editor's selection always does.
				ServiceLinks.Remove(link);
				if (SelectedServiceLink == link)
				{
					SelectedServiceLink = ServiceLinks.FirstOrDefault();
				}
				EditorSelectedServiceLink = ServiceLinks.FirstOrDefault();
			}
		});
		ResetServicesCommand = new RelayCommand(() =>
		{
			// Refilled in place rather than replaced, so bindings keep the same collection and
			// HasServiceLinks is raised.
			ServiceLinks.Clear();
			foreach (OCRServiceLink link in OCROptions.GetDefaultServiceLinks())
			{
				ServiceLinks.Add(link);
			}
			SelectedServiceLink = EditorSelectedServiceLink = ServiceLinks.FirstOrDefault();
		});

		// Empty bytes open the window without an image, waiting for a capture or a picked file.
		if (imageData.Length > 0)
		{
			// Not awaited: RecognizeAsync yields before recognizing and catches its own
			// recognition failures.
			_ = RecognizeAsync(imageData);
		}
	}

	public Func<Task<byte[]?>>? SelectRegionRequested { get; set; }
	public Func<Task<byte[]?>>? SelectImageRequested { get; set; }
	public Func<string, Task>? CopyTextRequested { get; set; }
	public Action? CloseRequested { get; set; }

	public IRelayCommand SelectRegionCommand { get; }
	public IRelayCommand SelectImageCommand { get; }
	public IRelayCommand CopyAllCommand { get; }
	public IRelayCommand OpenServiceLinkCommand { get; }
	public IRelayCommand EditServicesCommand { get; }
	public IRelayCommand CloseServiceEditorCommand { get; }
	public IRelayCommand AddServiceCommand { get; }
	public IRelayCommand RemoveServiceCommand { get; }
	public IRelayCommand ResetServicesCommand { get; }

	[ObservableProperty]
	public partial Bitmap? Image { get; set; }

	[ObservableProperty]
	public partial IReadOnlyList<OCRTextRegion>? Regions { get; set; }

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsNotProcessing))]
	public partial bool IsProcessing { get; set; }

	public bool IsNotProcessing => !IsProcessing;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HasResult))]
	public partial string Result { get; set; } = "";

	public bool HasResult => !string.IsNullOrEmpty(Result);

	[ObservableProperty]
	public partial bool IsNoTextFound { get; set; }

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HasError))]
	public partial string? ErrorMessage { get; set; }

	public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanSeparateParagraphs))]
	public partial bool SingleLine { get; set; }

	public bool CanSeparateParagraphs => !SingleLine;

	[ObservableProperty]
	public partial bool SeparateParagraphs { get; set; }

	[ObservableProperty]
	public partial bool AutoCopy { get; set; }

	[ObservableProperty]
	public partial bool CloseAfterOpeningService { get; set; }

	public ObservableCollection<OCRServiceLink> ServiceLinks { get; }

	public bool HasServiceLinks => ServiceLinks.Count > 0;

	[ObservableProperty]
	public partial OCRServiceLink? SelectedServiceLink { get; set; }

	[ObservableProperty]
	public partial bool IsEditingServices { get; set; }

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(EditingService), nameof(HasEditingService))]
	public partial OCRServiceLink? EditorSelectedServiceLink { get; set; }

	/// <summary>The service the editor's fields change.</summary>
	public OCRServiceLink? EditingService => EditorSelectedServiceLink;

	public bool HasEditingService => EditorSelectedServiceLink is not null;

	partial void OnSingleLineChanged(bool value) => RenderResult();

	partial void OnSeparateParagraphsChanged(bool value) => RenderResult();

	partial void OnAutoCopyChanged(bool value) => SaveOptions();

	partial void OnCloseAfterOpeningServiceChanged(bool value) => SaveOptions();

	partial void OnSelectedServiceLinkChanged(OCRServiceLink? value) => SaveOptions();

	private async Task LoadAsync(Func<Task<byte[]?>>? source)
	{
		// A null or empty result from the source means nothing was captured or picked.
		if (source is not null && await source() is { Length: > 0 } imageData)
		{
			await RecognizeAsync(imageData);
		}
	}

	/// <summary>Shows the image, then recognizes it off the UI thread; a newer image wins over one still running.</summary>
	public async Task RecognizeAsync(byte[] imageData)
	{
		// Image A takes 1, then image B takes 2 before A finishes; A's result, error and busy
		// reset are all skipped because 1 no longer matches.
		int recognition = ++_recognition;
		_ocrResult = null;
		Regions = null;
		Result = "";
		ErrorMessage = null;
		IsNoTextFound = false;
		try
		{
			using MemoryStream stream = new(imageData);
			Bitmap? old = Image;
			// The view is switched to the new bitmap before the old one is disposed.
			Image = new Bitmap(stream);
			old?.Dispose();
		}
		catch (Exception e)
		{
			// An undecodable image ends here, before IsProcessing is set and before the recognizer
			// runs.
			ErrorMessage = e.Message;
			return;
		}

		IsProcessing = true;
		try
		{
			// The first recognition starts in the constructor: a recognizer that finishes at once must not
			// reach the result before the window has hooked up its callbacks (auto copy).
			await Task.Yield();
			// The recognizer gets the same encoded bytes that were decoded for display.
			OCRResult result = await Task.Run(() => _recognize(imageData));
			if (recognition != _recognition)
			{
				return;
			}

			_ocrResult = result;
			Regions = result.Regions;
			RenderResult();
			// Set after rendering, so it reflects the text under the current options.
			IsNoTextFound = !HasResult;
			if (AutoCopy && HasResult)
			{
				await CopyResultAsync();
			}
		}
		catch (Exception e)
		{
			ToolsDiagnostics.ReportWarning(nameof(OCRViewModel), "Text recognition failed.", e);
			if (recognition == _recognition)
			{
				ErrorMessage = e.Message;
			}
		}
		finally
		{
			// Only the current recognition clears the busy flag; a stale one leaves it to the
			// newer run.
			if (recognition == _recognition)
			{
				IsProcessing = false;
			}
		}
	}

	private void RenderResult()
	{
		if (_ocrResult is not null)
		{
			Result = _ocrResult.GetText(SingleLine, SeparateParagraphs);
		}

		// Saves even without a result, so an option toggled before recognition is still kept.
		SaveOptions();
	}

	private async Task CopyResultAsync()
	{
		if (HasResult && CopyTextRequested is not null)
		{
			await CopyTextRequested(Result);
		}
	}

	private void OpenServiceLink()
	{
		// Nothing opens without a chosen link, recognized text and a non-blank URL.
		if (SelectedServiceLink is not { } link || !HasResult || string.IsNullOrWhiteSpace(link.Url))
		{
			return;
		}

		try
		{
			UrlLauncher.Open(link.GetUrl(Result));
		}
		catch (Exception e)
		{
			ToolsDiagnostics.ReportWarning(nameof(OCRViewModel), "Failed to open the service link.", e);
			// A failed launch skips the close, so the text stays on screen.
			return;
		}

		if (CloseAfterOpeningService)
		{
			CloseRequested?.Invoke();
		}
	}

	/// <summary>Writes the choices back into the options and hands them to the host.</summary>
	private void SaveOptions()
	{
		// The constructor sets the properties one by one; only the finished state is saved.
		if (ServiceLinks is null)
		{
			return;
		}

		_options.SingleLine = SingleLine;
		_options.SeparateParagraphs = SeparateParagraphs;
		_options.AutoCopy = AutoCopy;
		_options.CloseAfterOpeningService = CloseAfterOpeningService;
		// A separate list, not the observable collection itself; the link objects inside are
		// shared.
		_options.ServiceLinks = ServiceLinks.ToList();
		// IndexOf gives -1 for a link no longer in the list; Math.Max turns that into 0, as a null
		// choice is.
		_options.SelectedServiceLinkIndex = SelectedServiceLink is null ? 0 : Math.Max(0, ServiceLinks.IndexOf(SelectedServiceLink));
		_optionsChanged?.Invoke(_options);
	}

	public void Dispose()
	{
		// The window writes its placement into the options while closing, before this runs.
		SaveOptions();
		// Makes any recognition still running stale, so it no longer writes its result or busy
		// flag.
		_recognition++;
		Image?.Dispose();
		Image = null;
		GC.SuppressFinalize(this);
	}
}
