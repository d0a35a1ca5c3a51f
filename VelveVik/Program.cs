using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using VelveVik.AvaloniaUI.Integration;

namespace VelveVik;

/// <summary>
/// The program's start: opens one part of the suite through that part's own entry point.
/// </summary>
internal static class Program
{
    /// <summary>Each verb with its arguments' usage and what it opens; every part that is brought in adds its own.</summary>
    private static readonly SortedDictionary<string, (string Usage, Func<string[], int> Run)> Verbs = new(StringComparer.Ordinal)
    {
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
