/*
 * Chooses a tool from the first command-line argument and runs it: Main looks the verb up in
 * Verbs, initialises Avalonia, passes the remaining arguments to its handler and then blocks until
 * every window is gone. Most handlers create their window on the UI thread through ShowWindow;
 * those with persisted settings go through ShowWithSettings, which loads a JSON file from the data
 * folder, waits for the windows to close and writes the same object back. The service factories
 * connect tools to capture, clipboard, upload and editors, so one tool can open another within the
 * same process.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Newtonsoft.Json;
using SkiaSharp;
using System.Text;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.AvaloniaUI.Imaging;
using VelveVik.AvaloniaUI.Integration;
using VelveVik.CLI;
using VelveVik.HelpersLib;
using VelveVik.HistoryLib;
using VelveVik.OCR;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Integration;
using VelveVik.PixelEditor.Integration;
using VelveVik.Stubs;
using VelveVik.Tools;

namespace VelveVik;

/// <summary>
/// The program's start: opens one part of the suite through that part's own entry point.
/// </summary>
internal static class Program
{
    /// <summary>Each verb with its arguments' usage and what it opens; every part that is brought in adds its own.</summary>
    private static readonly SortedDictionary<string, (string Usage, Func<string[], int> Run)> Verbs = new(StringComparer.Ordinal)
    {
        ["converter"] = ("[FILE...]", args => ShowWindow(() =>
        {
            // The cast expects the window to have set its DataContext to this view model; the
            // files go into it after construction.
            ImageConverterWindow window = new();
            ((ImageConverterViewModel)window.DataContext!).AddFiles(FullPaths(args));
            return window;
        })),
        ["resizer"] = ("[FILE...]", args => ShowWindow(() => new ImageResizerWindow(FullPaths(args)))),
        ["thumbnailer"] = ("[FILE...]", args => ShowWindow(() =>
        {
            ImageThumbnailerWindow window = new();
            ((ImageThumbnailerViewModel)window.DataContext!).AddFiles(FullPaths(args));
            return window;
        })),
        ["combiner"] = ("[FILE...]", args => ShowWithSettings<ImageCombinerOptions>("ImageCombinerOptions.json",
            options => ShowWindow(() => new ImageCombinerWindow(options, new ImageCombinerServices(), FullPaths(args))))),
        ["comparer"] = ("[FILE1 FILE2]", args => ShowWindow(() =>
        {
            ImageComparerWindow window = new();
            ImageComparerViewModel viewModel = (ImageComparerViewModel)window.DataContext!;
            // ElementAtOrDefault leaves a side null when fewer than two files are given; a third
            // file and any after it are ignored.
            viewModel.LeftPath = FullPaths(args).ElementAtOrDefault(0);
            viewModel.RightPath = FullPaths(args).ElementAtOrDefault(1);
            return window;
        })),
        ["watermark"] = ("[FILE...]", args =>
        {
            // The watermark window gets its input files through this static CLI command, so they
            // are set before the window is created.
            CLIManager.CLICommand.InputFiles = FullPaths(args).ToArray();
            return ShowWindow(() => new ImageWatermarkWindow());
        }),
        ["metadata"] = ("[FILE]", args => ShowWindow(() => new MetadataWindow(FullPaths(args).FirstOrDefault(), null))),
        ["indexer"] = ("[FOLDER]", args => ShowWithSettings<IndexerSettings>("IndexerSettings.json", settings =>
        {
            // A folder on the command line replaces the saved one, and since ShowWithSettings
            // saves afterwards, it is kept for the next run.
            settings.FolderPath = FullPaths(args).FirstOrDefault() ?? settings.FolderPath;
            ShowWindow(() => new DirectoryIndexerWindow(settings, (content, output) =>
            {
                // The content is uploaded as UTF-8 bytes under the data folder, named index. plus
                // the lowercased output value.
                Uploader.Upload(AppEnvironment.DataFolderPath, "index." + output.ToString().ToLowerInvariant(), Encoding.UTF8.GetBytes(content));
                // The upload is synchronous here, so an already completed task is returned.
                return Task.CompletedTask;
            }));
        })),
        ["clipboard"] = ("", _ => ShowWindow(() => new ClipboardViewerWindow())),
        ["borderless"] = ("", _ =>
        {
            // The window list comes from the desktop's windows mapped to handle and title, and is
            // set before the window is created.
            BorderlessWindowViewModel.WindowListProvider = () => DesktopWindows.List().Select(w => new InspectWindowListItem { Handle = w.Handle, Title = w.Title }).ToList();
            BorderlessWindowSettings settings = LoadSettings<BorderlessWindowSettings>("BorderlessWindowSettings.json");
            // These settings are saved on each change through the callback rather than after the
            // windows close.
            return ShowWindow(() => new BorderlessWindowWindow(settings, DesktopWindows.Toggle, changed => SaveSettings("BorderlessWindowSettings.json", changed)));
        }),
        ["pin"] = ("", _ => ShowWithSettings<PinToScreenOptions>("PinToScreenOptions.json",
            options => ShowWindow(() => new PinToScreenStartupWindow(CreatePinServices(), options)))),
        ["pin-options"] = ("", _ => ShowWithSettings<PinToScreenOptions>("PinToScreenOptions.json",
            options => ShowWindow(() => new PinToScreenOptionsWindow(options)))),
        ["network"] = ("", _ => ShowWindow(() => new NetworkMonitorWindow())),
        ["ocr"] = ("[FILE]", args =>
        {
            OCROptions options = LoadSettings<OCROptions>("OCROptions.json");
            // No file gives an empty array rather than null.
            byte[] image = args.Length > 0 ? File.ReadAllBytes(args[0]) : [];
            return ShowWindow(() => new OCRWindow(image, options,
                bytes => Task.Run(() =>
                {
                    using SKBitmap bitmap = SKBitmap.Decode(bytes);
                    // Recognition runs on a pool thread; the decoded bitmap is disposed once
                    // Recognize returns.
                    return PaddleOCREngine.Shared.Recognize(bitmap);
                }),
                () => Task.FromResult(RegionCapture.Capture()), changed => SaveSettings("OCROptions.json", changed)));
        }),
        ["analyze"] = ("[FILE]", args => ShowWindow(() => CreateAnalyzeWindow(args.Length > 0 ? File.ReadAllBytes(args[0]) : null))),
        ["analyze-options"] = ("", _ => ShowWithSettings<AIOptions>("AIOptions.json",
            options => ShowWindow(() => new AnalyzeImageOptionsWindow(UseAnalysisStandIn(options), new AnalyzeImageService())))),
        ["gif-maker"] = ("[FILE...]", args => ShowWindow(() => new AnimatedGifMakerWindow(FullPaths(args)))),
        ["gif-trimmer"] = ("[FILE]", args => ShowWindow(() => new AnimatedGifTrimmerWindow(FullPaths(args).FirstOrDefault()!, null))),
        ["history"] = ("[DB]", args => ShowWithSettings<HistorySettings>("HistorySettings.json",
            settings => HistoryIntegration.ShowHistoryWindow(OpenHistory(args), settings, CreateHistoryServices()))),
        ["image-history"] = ("[DB]", args => ShowWithSettings<ImageHistorySettings>("ImageHistorySettings.json",
            settings => HistoryIntegration.ShowImageHistoryWindow(OpenHistory(args), settings, CreateHistoryServices()))),
        ["photo"] = ("[FILE...]", args =>
        {
            // The editor opens its own windows; the returned 0 becomes the exit code once Main's
            // wait ends.
            PhotoEditorIntegration.Show(CreatePhotoEditorServices(), args.Select(Path.GetFullPath));
            return 0;
        }),
        ["photo-task"] = ("IN OUT", args =>
        {
            // Exactly two paths are required; anything else prints the usage and exits with 1.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: VelveVik photo-task IN OUT");
                return 1;
            }

            using SKBitmap? input = ImageIO.DecodeImage(args[0]);
            if (input is null)
            {
                Console.Error.WriteLine($"Can't open {args[0]} as an image.");
                return 1;
            }

            using SKBitmap? result = PhotoEditorIntegration.ShowTaskDialog(CreatePhotoEditorServices(), input, Path.GetFileName(args[0]));
            // A null result exits with 1 and writes no output file.
            if (result is null)
            {
                return 1;
            }

            // The output path is made absolute before saving.
            ImageIO.SaveBitmap(result, Path.GetFullPath(args[1]));
            return 0;
        }),
        ["pixel"] = ("[FILE...]", args =>
        {
            // The editor gets the path of its settings file in the data folder and an upload
            // callback for its images.
            PixelEditorIntegration.Show(new PixelEditorServices
            {
                SettingsFilePath = Path.Combine(AppEnvironment.DataFolderPath, "PixelEditorSettings.json"),
                UploadImage = image => HostOutputs.Upload(image, AppEnvironment.DataFolderPath)
            }, args.Select(Path.GetFullPath));
            return 0;
        }),
        ["stats"] = ("[DB]", args =>
        {
            // The database comes from the argument or the default path, as in OpenHistory.
            HistoryIntegration.ShowStatsWindow(OpenHistory(args), image => HostOutputs.Upload(image, AppEnvironment.DataFolderPath));
            return 0;
        }),
    };

    /// <summary>
    /// Started at most once per process, the first time UseAnalysisStandIn finds options that need
    /// it.
    /// </summary>
    private static ImageAnalysisServer? _analysisServer;

    private static int Main(string[] args)
    {
        // args[0] is the verb, matched case-sensitively because Verbs uses an ordinal comparer.
        if (args.Length == 0 || !Verbs.TryGetValue(args[0], out (string Usage, Func<string[], int> Run) verb))
        {
            if (args.Length > 0)
            {
                Console.Error.WriteLine($"Unknown verb: {args[0]}");
            }

            PrintVerbs();
            // No arguments is a request for the verb list and exits with 0; an unknown verb exits
            // with 1.
            return args.Length == 0 ? 0 : 1;
        }

        // Avalonia has to be ready before any handler uses the UI thread.
        AvaloniaBootstrapper.EnsureInitialized();
        int result;
        try
        {
            // The handler gets the arguments after the verb, e.g. "resizer a.png b.png" passes
            // a.png and b.png.
            result = verb.Run(args[1..]);
        }
        catch (IOException e)
        {
            // A file named on the command line that can't be read, or a damaged history: its message names the file.
            Console.Error.WriteLine(e.Message);
            return 1;
        }

        // Keeps the process alive while windows opened through ShowWindow are open; after
        // ShowWithSettings it returns at once.
        WaitForWindowsToClose();
        return result;
    }

    /// <summary>For a verb that opens a tool window: creates and shows it on the UI thread.</summary>
    private static int ShowWindow(Func<Window> create)
    {
        // Invoke blocks until the window is shown, so an exception while creating it reaches the
        // handler and Main's IOException catch.
        Dispatcher.UIThread.Invoke(() => create().Show());
        return 0;
    }

    private static IEnumerable<string> FullPaths(string[] args)
    {
        // Deferred: each enumeration resolves the paths again against the current directory.
        return args.Select(Path.GetFullPath);
    }

    private static AnalyzeImageWindow CreateAnalyzeWindow(byte[]? image)
    {
        AnalyzeImageWindow window = new();
        AnalyzeImageViewModel viewModel = (AnalyzeImageViewModel)window.DataContext!;
        // Options are loaded for each window and saved whenever the window reports a change.
        viewModel.Options = UseAnalysisStandIn(LoadSettings<AIOptions>("AIOptions.json"));
        viewModel.OptionsChanged = changed => SaveSettings("AIOptions.json", changed);
        // With no image and CaptureRegionIfImageNull set, a region capture supplies one; if the
        // capture returns null, nothing is loaded.
        if (image is null && viewModel.Options.CaptureRegionIfImageNull)
        {
            image = RegionCapture.Capture();
        }

        if (image is not null)
        {
            viewModel.LoadImage(image);
        }

        return window;
    }

    /// <summary>With no key for the real service, the analysis goes to the stand-in on this machine.</summary>
    private static AIOptions UseAnalysisStandIn(AIOptions options)
    {
        if (string.IsNullOrWhiteSpace(options.OpenAIKey) &&
            (string.IsNullOrWhiteSpace(options.OpenAICustomURL) || options.OpenAICustomURL.StartsWith("http://127.0.0.1:", StringComparison.Ordinal)))
        {
            _analysisServer ??= ImageAnalysisServer.Start();
            // The options object is changed in place, so a later save by the caller keeps these
            // values.
            options.OpenAICustomURL = _analysisServer.BaseUrl;
            options.OpenAIModel = ImageAnalysisServer.ModelName;
        }

        return options;
    }

    /// <summary>Pins an image on the UI thread with the saved pin options.</summary>
    private static void PinImage(SKBitmap image)
    {
        // The options are read fresh from the file on each pin and are not written back along this
        // path.
        new PinToScreenWindow(new PinToScreenSource(image.ToBitmap()), LoadSettings<PinToScreenOptions>("PinToScreenOptions.json"), CreatePinServices()).Show();
    }

    private static PinToScreenServices CreatePinServices()
    {
        // Converts and then disposes the SKBitmap in every case; a null bitmap gives a null
        // source.
        static PinToScreenSource? FromBitmap(SKBitmap? bitmap)
        {
            using (bitmap)
            {
                return bitmap is null ? null : new PinToScreenSource(bitmap.ToBitmap());
            }
        }

        return new PinToScreenServices
        {
            CaptureRegionAsync = () => Task.FromResult(RegionCapture.Capture() is { } bytes ? FromBitmap(SkiaImageHelpers.ByteArrayToBitmap(bytes)) : null),
            GetClipboardImageAsync = () => Task.FromResult(FromBitmap(ClipboardHelpers.TryGetImage())),
            SelectImageFileAsync = async () => (await BrowseFiles.SelectFilesAsync(FileDialogUtils.CreateBrowseOptions(null, false, false, FileDialogUtils.ImageFilter)))
                ?.FirstOrDefault()?.TryGetLocalPath() is { } path ? FromBitmap(SkiaImageHelpers.LoadImage(path)) : null,
            CopyImage = source =>
            {
                using SKBitmap bitmap = source.Image.ToSKBitmap();
                ClipboardHelpers.CopyImage(bitmap);
            }
        };
    }

    /// <summary>The history database named on the command line, else History.db in the data folder.</summary>
    private static HistoryManagerSQLite OpenHistory(string[] args)
    {
        // Whether the file exists is checked before the constructor, which can create it.
        string path = args.Length > 0 ? args[0] : Path.Combine(AppEnvironment.DataFolderPath, "History.db");
        bool isNewFile = !File.Exists(path);
        try
        {
            return new HistoryManagerSQLite(path);
        }
        catch (IOException) when (isNewFile)
        {
            // A failed import of the JSON history beside it leaves the table uncreated, so it runs again on the
            // next start; the empty database it was to go in is not kept.
            File.Delete(path);
            // Rethrown so Main prints the message and exits with 1; a database that already
            // existed is not deleted here.
            throw;
        }
    }

    private static HistoryWindowServices CreateHistoryServices()
    {
        // Each callback opens another tool in this process for a history entry's path.
        return new HistoryWindowServices
        {
            ShowImage = path => ImageViewerWindowIntegration.ShowImage(File.ReadAllBytes(path), Path.GetFileName(path), null),
            EditImageInPhotoEditor = path => PhotoEditorIntegration.Show(CreatePhotoEditorServices(), [path]),
            AnalyzeImage = path => CreateAnalyzeWindow(File.ReadAllBytes(path)).Show(),
            TrimAnimatedGif = path => new AnimatedGifTrimmerWindow(path, null).Show(),
            PinToScreen = path =>
            {
                using SKBitmap? image = SkiaImageHelpers.LoadImage(path);
                // An image that can't be loaded is skipped silently; the bitmap is disposed after
                // PinImage returns.
                if (image is not null)
                {
                    PinImage(image);
                }
            },
            UploadFile = path => Uploader.Upload(AppEnvironment.DataFolderPath, Path.GetFileName(path), File.ReadAllBytes(path))
        };
    }

    private static PhotoEditorServices CreatePhotoEditorServices()
    {
        // Settings, default folder and every output use the data folder.
        string data = AppEnvironment.DataFolderPath;
        return new PhotoEditorServices
        {
            SettingsFilePath = Path.Combine(data, "PhotoEditorSettings.json"),
            DefaultFolder = data,
            UploadImage = image => HostOutputs.Upload(image, data),
            PrintImage = image => HostOutputs.Print(image, data),
            RunImageTask = (image, path) => HostOutputs.RunTasks(image, path, data),
            PinImage = PinImage,
            CaptureRegion = RegionCapture.CaptureBitmapAsync!,
            CaptureFullscreen = RegionCapture.CaptureBitmapAsync!
        };
    }

    /// <summary>Settings come from a JSON file in the data folder; the windows write them back into the object when they close.</summary>
    private static int ShowWithSettings<T>(string fileName, Action<T> show) where T : new()
    {
        T settings = LoadSettings<T>(fileName);
        show(settings);
        // Waiting before the save lets the windows write into settings until the last one closes.
        WaitForWindowsToClose();
        // Saves even when nothing changed, which creates the file on a first run.
        SaveSettings(fileName, settings);
        return 0;
    }

    private static T LoadSettings<T>(string fileName) where T : new()
    {
        string path = Path.Combine(AppEnvironment.DataFolderPath, fileName);
        // A missing file, or one holding JSON null, gives a new T with its defaults.
        return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
    }

    private static void SaveSettings<T>(string fileName, T settings)
    {
        // The data folder may not exist yet on a first run, so it is created before writing.
        Directory.CreateDirectory(AppEnvironment.DataFolderPath);
        File.WriteAllText(Path.Combine(AppEnvironment.DataFolderPath, fileName), JsonConvert.SerializeObject(settings, Formatting.Indented));
    }

    /// <summary>
    /// Blocks until the last window is closed. Entry points post their window to the UI thread, so the
    /// queue is drained first (at a lower priority than the posted work) before the open windows are counted.
    /// </summary>
    private static void WaitForWindowsToClose()
    {
        // Background priority makes the check run after work already posted at a higher priority,
        // such as a window still being shown; it repeats every 200 ms.
        while (Dispatcher.UIThread.Invoke(HasOpenWindows, DispatcherPriority.Background))
        {
            Thread.Sleep(200);
        }
    }

    private static bool HasOpenWindows()
    {
        // False when there is no application or its lifetime is not the classic desktop one, which
        // ends the wait.
        return Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { Windows.Count: > 0 };
    }

    private static void PrintVerbs()
    {
        Console.WriteLine("Usage: VelveVik VERB [ARGS]");
        Console.WriteLine("Verbs:");

        // Shown when the dictionary is empty, in place of the list.
        if (Verbs.Count == 0)
        {
            Console.WriteLine("  (none yet)");
        }

        foreach ((string name, (string usage, _)) in Verbs)
        {
            // Verbs are listed in ordinal order of their names, each followed by its usage, e.g. "
            // comparer [FILE1 FILE2]".
            Console.WriteLine($"  {name} {usage}");
        }
    }
}
