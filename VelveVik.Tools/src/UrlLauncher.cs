using System;
using System.Diagnostics;

namespace VelveVik.Tools;

/// <summary>
/// Opens web pages in the user's browser for the tools' view models, which have no window at hand.
/// A host (or a test) may replace <see cref="Open"/>.
/// </summary>
public static class UrlLauncher
{
    public static Action<string> Open { get; set; } = url => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
}
