/*
 * Tests the OCR window and view model with injected recognizers, and the network monitor both
 * through its real TCP probe and through a scripted probe. The OCR recognizer, image reader, copy
 * action, settings save and URL launcher are delegates or a swapped static, so no real OCR engine
 * or browser runs. The probe test uses loopback listeners, one left open and one stopped, to get a
 * connecting endpoint and a refusing one.
 */
using Xunit;
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using SkiaSharp;
using VelveVik.OCR;
using VelveVik.Tools;

namespace VelveVik.Tests.Tools;

public class OCRAndNetworkTests
{
    /// <summary>
    /// Builds a 190×20 box with 0.99 confidence. Boxes at tops 5 and 30 do not overlap vertically,
    /// so they read as two separate lines.
    /// </summary>
    private static OCRTextRegion Region(string text, float top) =>
        new([new SKPoint(10, top), new SKPoint(200, top), new SKPoint(200, top + 20), new SKPoint(10, top + 20)], text, 0.99f);

    [AvaloniaFact]
    public async Task OCRWindow_ShowsTheRecognizedTextAndRendersItAgainForTheOptions()
    {
        using ToolFiles files = new();
        byte[] image = File.ReadAllBytes(files.Solid("text.png", 220, 60, SKColors.White));
        OCRResult result = new([Region("Hello", 5), Region("World", 30)]);
        OCROptions? saved = null;
        string? copied = null;
        // The recognizer returns the two regions only for bytes as long as the test image and an
        // empty result otherwise. The reader for a new image returns null.
        OCRWindow window = new(image, new OCROptions { AutoCopy = true }, bytes => Task.FromResult(bytes.Length == image.Length ? result : new OCRResult([])),
            () => Task.FromResult<byte[]?>(null), options => saved = options);
        OCRViewModel viewModel = (OCRViewModel)window.DataContext!;
        viewModel.CopyTextRequested = text => { copied = text; return Task.CompletedTask; };

        // Recognition starts in the background when the window is built, so the test waits until
        // processing ends with a result.
        await ToolFiles.Until(() => !viewModel.IsProcessing && viewModel.HasResult);
        Assert.Equal(result.GetText(false, true), window.Result);
        Assert.Equal(2, viewModel.Regions!.Count);

        // Single-line mode joins the two regions with a space, turns off paragraph separation and
        // saves the options through the callback. The copied text is still the earlier multi-line
        // result, which AutoCopy copied on first recognition.
        viewModel.SingleLine = true;
        Assert.Equal("Hello World", window.Result);
        Assert.False(viewModel.CanSeparateParagraphs);
        Assert.True(saved!.SingleLine);
        Assert.Equal(result.GetText(false, true), copied);
    }

    [AvaloniaFact]
    public async Task OCR_NoTextAndRecognizerErrorsAreShown()
    {
        using ToolFiles files = new();
        byte[] image = File.ReadAllBytes(files.Solid("blank.png", 20, 20, SKColors.White));
        // One recognizer finds nothing and the other throws. The exception's message becomes
        // ErrorMessage and is not counted as "no text found".
        OCRViewModel empty = new(image, new OCROptions(), _ => Task.FromResult(new OCRResult([])), null);
        OCRViewModel failing = new(image, new OCROptions(), _ => throw new FileNotFoundException("The OCR model configuration file is missing."), null);

        await ToolFiles.Until(() => !empty.IsProcessing && !failing.IsProcessing);

        Assert.True(empty.IsNoTextFound);
        Assert.Equal("The OCR model configuration file is missing.", failing.ErrorMessage);
        Assert.False(failing.IsNoTextFound);
    }

    [AvaloniaFact]
    public async Task OCR_ServiceEditorAddsRemovesAndOpensLinks()
    {
        List<string> opened = [];
        // UrlLauncher.Open is a static hook, so it is swapped to record URLs and restored in
        // finally.
        Action<string> launcher = UrlLauncher.Open;
        UrlLauncher.Open = opened.Add;
        try
        {
            OCRViewModel viewModel = new([], new OCROptions { CloseAfterOpeningService = true }, _ => Task.FromResult(new OCRResult([])), null);
            bool closed = false;
            viewModel.CloseRequested = () => closed = true;
            viewModel.EditServicesCommand.Execute(null);
            viewModel.AddServiceCommand.Execute(null);
            // The {0} placeholder takes the URL-escaped result, so "x y" becomes x%20y.
            viewModel.EditingService!.Url = "https://new.test/{0}";
            viewModel.SelectedServiceLink = viewModel.EditingService;
            viewModel.Result = "x y";
            viewModel.OpenServiceLinkCommand.Execute(null);

            Assert.Equal(["https://new.test/x%20y"], opened);
            Assert.True(closed);
            viewModel.RemoveServiceCommand.Execute(null);
            // Removing the added link leaves six links.
            Assert.Equal(6, viewModel.ServiceLinks.Count);
        }
        finally
        {
            UrlLauncher.Open = launcher;
        }

        await Task.CompletedTask;
    }

    [Fact]
    public async Task Probe_TimesALoopbackConnection_AndNamesAFailedEndpoint()
    {
        using TcpListener listener = new(IPAddress.Loopback, 0);
        listener.Start();
        // Port 0 lets the OS pick a free port, which is then read back from the endpoint.
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        using TcpListener closed = new(IPAddress.Loopback, 0);
        closed.Start();
        int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        // Stopping the second listener frees its port so connections to it are refused.
        closed.Stop();

        // The first endpoint fails but the second connects, so the probe counts as connected. The
        // second call has only the refused endpoint.
        NetworkProbeResult up = await NetworkMonitorProbe.ProbeAsync([$"127.0.0.1:{closedPort}", $"127.0.0.1:{port}"], TimeSpan.FromSeconds(2), default);
        NetworkProbeResult down = await NetworkMonitorProbe.ProbeAsync([$"127.0.0.1:{closedPort}"], TimeSpan.FromSeconds(2), default);

        Assert.True(up.IsConnected);
        Assert.False(down.IsConnected);
        // Either the failed-endpoint message or the no-interface message is accepted, and
        // down.Error is shown if the check fails.
        Assert.True(down.Error == $"127.0.0.1:{closedPort} failed" || down.Error == "No network interface is available.", down.Error);
    }

    [AvaloniaFact]
    public async Task NetworkMonitorWindow_ProbesWhenOpenedAndLogsStateChanges()
    {
        using ToolFiles files = new();
        // The scripted samples are connected at 12 ms, two disconnects, then connected at 30 ms.
        Queue<NetworkProbeResult> results = new([new(12, null), new(null, "down"), new(null, "down"), new(30, null)]);
        NetworkMonitorServices services = new()
        {
            // After the four results the probe waits until the window closes, so the figures are of those four.
            ProbeAsync = async (_, token) =>
            {
                // Once the queue is empty, the probe blocks until the token is cancelled.
                if (results.Count == 0) await Task.Delay(Timeout.Infinite, token);
                return results.Dequeue();
            },
            LogFilePath = files.Path("network.log")
        };
        NetworkMonitorWindow window = new(services);
        NetworkMonitorViewModel viewModel = (NetworkMonitorViewModel)window.DataContext!;
        // The shortest interval the window offers (1 s): an item of the test's own would not be found by the interval box.
        viewModel.SelectedInterval = NetworkMonitorViewModel.Intervals[0];
        window.Show();

        await ToolFiles.Until(() => viewModel.Samples.Count >= 4);
        string[] metrics = window.GetVisualDescendants().OfType<TextBlock>().Where(t => t.Classes.Contains("metric-value")).Select(t => t.Text!).ToArray();
        window.Close();

        // Latency is averaged over the samples that connected; availability is their share of all samples.
        Assert.Contains("21 ms", metrics);
        // (12 + 30) / 2 = 21 ms, and 2 of 4 samples connected gives 50%. The repeated down sample
        // adds no event, which leaves three events, one disconnect and three log lines.
        Assert.Contains("50%", metrics);
        Assert.Equal(3, viewModel.Events.Count);
        Assert.Equal("1", viewModel.DisconnectsText);
        Assert.Equal("Disconnected: down", viewModel.Events[1].StatusText);
        Assert.Equal(3, File.ReadAllLines(services.LogFilePath!).Length);
    }
}
