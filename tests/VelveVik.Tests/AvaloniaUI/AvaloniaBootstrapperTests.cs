using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using VelveVik.AvaloniaUI.Integration;
using Xunit;

namespace VelveVik.Tests.AvaloniaUI;

public class AvaloniaBootstrapperTests
{
    private const string ChildVariable = "VELVEVIK_BOOTSTRAP_CHILD";

    public static bool IsChild => Environment.GetEnvironmentVariable(ChildVariable) == "1";

    [AvaloniaFact]
    public async Task EnsureInitialized_InsideARunningApp_DoesNothing()
    {
        Application app = Application.Current!;

        // A second setup in this process would throw; the bootstrapper must see the running app and return.
        // Called from the pool, so a throw fails this test instead of ending the test process.
        await Task.Run(AvaloniaBootstrapper.EnsureInitialized, TestContext.Current.CancellationToken);

        Assert.Same(app, Application.Current);
    }

    /// <summary>
    /// The real start needs a process without the headless app and a display: the test below runs in a child
    /// of this test process, under a virtual X server.
    /// </summary>
    [Fact]
    public async Task EnsureInitialized_FromAPlainThread_StartsOneUIThreadOfItsOwn()
    {
        Assert.SkipUnless(File.Exists("/usr/bin/xvfb-run"), "xvfb-run is not installed");
        ProcessStartInfo start = new("xvfb-run", ["-a", "dotnet", typeof(AvaloniaBootstrapperTests).Assembly.Location,
            "-method", $"{typeof(AvaloniaBootstrapperTests).FullName}.{nameof(Child_StartsAvaloniaOnItsOwnThreadOnce)}"])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Environment = { [ChildVariable] = "1" },
        };

        using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(TestContext.Current.CancellationToken);
        timeout.CancelAfter(TimeSpan.FromMinutes(2));
        using Process child = Process.Start(start)!;
        Task<string> error = child.StandardError.ReadToEndAsync(timeout.Token);
        string text = await child.StandardOutput.ReadToEndAsync(timeout.Token) + await error;
        await child.WaitForExitAsync(timeout.Token);

        Assert.True(child.ExitCode == 0, text);
        Assert.Contains("Total: 1, Errors: 0, Failed: 0, Skipped: 0", text);
    }

    [Fact(Skip = "Runs only in the child process of the test above", SkipUnless = nameof(IsChild))]
    public async Task Child_StartsAvaloniaOnItsOwnThreadOnce()
    {
        int caller = Environment.CurrentManagedThreadId;

        AvaloniaBootstrapper.EnsureInitialized();
        Application app = Application.Current!;
        int ui = Dispatcher.UIThread.Invoke(() => Environment.CurrentManagedThreadId);
        Thread second = new(AvaloniaBootstrapper.EnsureInitialized);
        second.Start();
        second.Join();
        // Closing the only window must leave the app and its UI thread running.
        Dispatcher.UIThread.Invoke(() =>
        {
            Window window = new();
            window.Show();
            window.Close();
        });

        Assert.NotEqual(caller, ui);
        Assert.Same(app, Application.Current);
        Assert.Equal(ui, await Dispatcher.UIThread.InvokeAsync(() => Environment.CurrentManagedThreadId).GetTask()
            .WaitAsync(TimeSpan.FromSeconds(5), TestContext.Current.CancellationToken));
    }
}
