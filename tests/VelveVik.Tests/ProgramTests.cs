using System.Diagnostics;
using VelveVik.HistoryLib.Localization;
using Xunit;

namespace VelveVik.Tests;

/// <summary>The start program run as a user runs it: a child process under a virtual X server, on files the test makes.</summary>
public sealed class ProgramTests : IDisposable
{
    private readonly string _data = Directory.CreateTempSubdirectory("velvevik-start-").FullName;

    public void Dispose() => Directory.Delete(_data, true);

    [Fact]
    public async Task AFileThatCantBeReadIsReportedWithExitCode1()
    {
        Assert.SkipUnless(File.Exists("/usr/bin/xvfb-run"), "xvfb-run is not installed");
        string text = Path.Combine(_data, "note.txt"), missing = Path.Combine(_data, "missing.png");
        File.WriteAllText(text, "not an image");
        File.WriteAllText(Path.Combine(_data, "History.json"), "{ \"FileName\": ");

        Assert.Equal((1, $"Can't open {text} as an image."), await Run("photo-task", text, Path.Combine(_data, "out.png")));
        Assert.Equal((1, $"Could not find file '{missing}'."), await Run("ocr", missing));
        // The library logs the error first; the program then prints its message on lines of its own.
        (int exitCode, string error) = await Run("history");
        Assert.Equal(1, exitCode);
        Assert.Contains("\n" + Strings.HistoryManager_ErrorOccurredWhileReadingHistoryFile + " " + Path.Combine(_data, "History.json") + "\nError: ", error);
        Assert.False(File.Exists(Path.Combine(_data, "History.db")));
    }

    /// <summary>The exit code and what was written to standard error.</summary>
    private async Task<(int, string)> Run(params string[] args)
    {
        ProcessStartInfo start = new("xvfb-run", ["-a", "dotnet", Path.Combine(AppContext.BaseDirectory, "VelveVik.dll"), .. args])
        {
            RedirectStandardError = true,
            Environment = { ["VELVEVIK_DATA"] = _data },
        };

        using Process child = Process.Start(start)!;
        string error = await child.StandardError.ReadToEndAsync(TestContext.Current.CancellationToken);
        await child.WaitForExitAsync(TestContext.Current.CancellationToken);
        return (child.ExitCode, error.TrimEnd());
    }
}
