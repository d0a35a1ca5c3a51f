// Stand-in for the operating system's list of other programs' top-level windows and for toggling their
// border, which the Borderless window tool asks the host for: foreign windows cannot be listed or
// restyled here. It holds a fixed set of pretend windows and flips a borderless flag on the one whose
// title is given.
namespace VelveVik.Stubs;

public static class DesktopWindows
{
    private static readonly Dictionary<string, (IntPtr Handle, bool Borderless)> Windows = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Text Editor"] = (1001, false),
        ["Terminal"] = (1002, false),
        ["Web Browser"] = (1003, false)
    };

    /// <summary>The open windows: handle and title.</summary>
    public static IReadOnlyList<(IntPtr Handle, string Title)> List()
    {
        lock (Windows)
        {
            return Windows.Select(pair => (pair.Value.Handle, pair.Key)).ToList();
        }
    }

    /// <summary>Toggles the border of the window with the title; false when there is none.</summary>
    public static bool Toggle(string title, bool keepTaskbarVisible)
    {
        lock (Windows)
        {
            if (!Windows.TryGetValue(title, out (IntPtr Handle, bool Borderless) window))
            {
                return false;
            }

            Windows[title] = (window.Handle, !window.Borderless);
            return true;
        }
    }

    public static bool IsBorderless(string title)
    {
        lock (Windows)
        {
            return Windows.TryGetValue(title, out (IntPtr Handle, bool Borderless) window) && window.Borderless;
        }
    }
}
