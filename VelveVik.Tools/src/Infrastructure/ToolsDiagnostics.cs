using System;
using System.Diagnostics;

namespace VelveVik.Tools.Infrastructure;

/// <summary>Where the tools report problems they recover from: the trace log, so a failed copy never stops a window.</summary>
public static class ToolsDiagnostics
{
    public static void ReportWarning(string source, string message, Exception? ex)
    {
        Trace.TraceWarning(ex is null ? $"{source}: {message}" : $"{source}: {message} {ex}");
    }
}
