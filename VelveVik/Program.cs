using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Newtonsoft.Json;
using VelveVik.AvaloniaUI.Integration;
using VelveVik.HelpersLib;
using VelveVik.HistoryLib;
using VelveVik.PixelEditor.Integration;

namespace VelveVik;

/// <summary>
/// The program's start: opens one part of the suite through that part's own entry point.
/// </summary>
internal static class Program
{
    /// <summary>Each verb with its arguments' usage and what it opens; every part that is brought in adds its own.</summary>
    private static readonly SortedDictionary<string, (string Usage, Func<string[], int> Run)> Verbs = new(StringComparer.Ordinal)
    {
        ["history"] = ("[DB]", args => ShowWithSettings<HistorySettings>("HistorySettings.json",
            settings => HistoryIntegration.ShowHistoryWindow(OpenHistory(args), settings, CreateHistoryServices()))),
        ["image-history"] = ("[DB]", args => ShowWithSettings<ImageHistorySettings>("ImageHistorySettings.json",
            settings => HistoryIntegration.ShowImageHistoryWindow(OpenHistory(args), settings, CreateHistoryServices()))),
        ["pixel"] = ("[FILE...]", args =>
        {
            PixelEditorIntegration.Show(new PixelEditorServices
            {
                SettingsFilePath = Path.Combine(AppEnvironment.DataFolderPath, "PixelEditorSettings.json")
            }, args.Select(Path.GetFullPath));
            return 0;
        }),
        ["stats"] = ("[DB]", args =>
        {
            HistoryIntegration.ShowStatsWindow(OpenHistory(args), ClipboardHelpers.CopyImage);
            return 0;
        }),
    };

    private static int Main(string[] args)
    {
        if (args.Length == 0 || !Verbs.TryGetValue(args[0], out (string Usage, Func<string[], int> Run) verb))
        {
            if (args.Length > 0)
            {
                Console.Error.WriteLine($"Unknown verb: {args[0]}");
            }

            PrintVerbs();
            return args.Length == 0 ? 0 : 1;
        }

        AvaloniaBootstrapper.EnsureInitialized();
        int result = verb.Run(args[1..]);
        WaitForWindowsToClose();
        return result;
    }

    /// <summary>For a verb that opens a tool window: creates and shows it on the UI thread.</summary>
    private static int ShowWindow(Func<Window> create)
    {
        Dispatcher.UIThread.Invoke(() => create().Show());
        return 0;
    }

    /// <summary>The history database named on the command line, else History.db in the data folder.</summary>
    private static HistoryManagerSQLite OpenHistory(string[] args)
    {
        return new HistoryManagerSQLite(args.Length > 0 ? args[0] : Path.Combine(AppEnvironment.DataFolderPath, "History.db"));
    }

    private static HistoryWindowServices CreateHistoryServices()
    {
        return new HistoryWindowServices
        {
            ShowImage = path => ImageViewerWindowIntegration.ShowImage(File.ReadAllBytes(path), Path.GetFileName(path), null)
        };
    }

    /// <summary>Settings come from a JSON file in the data folder; the windows write them back into the object when they close.</summary>
    private static int ShowWithSettings<T>(string fileName, Action<T> show) where T : new()
    {
        T settings = LoadSettings<T>(fileName);
        show(settings);
        WaitForWindowsToClose();
        SaveSettings(fileName, settings);
        return 0;
    }

    private static T LoadSettings<T>(string fileName) where T : new()
    {
        string path = Path.Combine(AppEnvironment.DataFolderPath, fileName);
        return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
    }

    private static void SaveSettings<T>(string fileName, T settings)
    {
        Directory.CreateDirectory(AppEnvironment.DataFolderPath);
        File.WriteAllText(Path.Combine(AppEnvironment.DataFolderPath, fileName), JsonConvert.SerializeObject(settings, Formatting.Indented));
    }

    /// <summary>
    /// Blocks until the last window is closed. Entry points post their window to the UI thread, so the
    /// queue is drained first (at a lower priority than the posted work) before the open windows are counted.
    /// </summary>
    private static void WaitForWindowsToClose()
    {
        while (Dispatcher.UIThread.Invoke(HasOpenWindows, DispatcherPriority.Background))
        {
            Thread.Sleep(200);
        }
    }

    private static bool HasOpenWindows()
    {
        return Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { Windows.Count: > 0 };
    }

    private static void PrintVerbs()
    {
        Console.WriteLine("Usage: VelveVik VERB [ARGS]");
        Console.WriteLine("Verbs:");

        if (Verbs.Count == 0)
        {
            Console.WriteLine("  (none yet)");
        }

        foreach ((string name, (string usage, _)) in Verbs)
        {
            Console.WriteLine($"  {name} {usage}");
        }
    }
}
