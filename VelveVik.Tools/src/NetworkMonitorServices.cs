using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>A target to check: the endpoints ("host:port") tried in order until one answers.</summary>
    public sealed record NetworkMonitorTargetItem(string DisplayName, IReadOnlyList<string> Endpoints);

    public sealed record NetworkMonitorIntervalItem(string DisplayName, TimeSpan Interval);

    /// <summary>A chart span; null Range is the whole session.</summary>
    public sealed record NetworkMonitorTimeRangeItem(string DisplayName, TimeSpan? Range);

    /// <summary>One check: when, and the latency in ms (null when the target did not answer).</summary>
    public readonly record struct NetworkMonitorSample(DateTime Time, double? LatencyMs);

    /// <summary>The outcome of one probe: latency when connected, else why it failed.</summary>
    public sealed record NetworkProbeResult(double? LatencyMs, string? Error)
    {
        public bool IsConnected => LatencyMs is not null;
    }

    /// <summary>A change between connected and disconnected, as the event log shows it.</summary>
    public sealed record NetworkMonitorEvent(DateTime Time, bool IsConnected, string StatusText)
    {
        public bool IsDisconnected => !IsConnected;

        public string TimeText => Time.ToString("G");
    }

    /// <summary>Times a TCP connection to each endpoint, with a timeout, until one answers.</summary>
    public static class NetworkMonitorProbe
    {
        public static async Task<NetworkProbeResult> ProbeAsync(IReadOnlyList<string> endpoints, TimeSpan timeout, CancellationToken cancellationToken)
        {
            string? error = null;
            foreach (string endpoint in endpoints)
            {
                int colon = endpoint.LastIndexOf(':');
                string host = colon > 0 ? endpoint[..colon] : endpoint;
                int port = colon > 0 && int.TryParse(endpoint[(colon + 1)..], out int p) ? p : 443;
                using CancellationTokenSource timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeoutSource.CancelAfter(timeout);
                using TcpClient client = new();
                Stopwatch watch = Stopwatch.StartNew();
                try
                {
                    await client.ConnectAsync(host, port, timeoutSource.Token);
                    return new NetworkProbeResult(watch.Elapsed.TotalMilliseconds, null);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    error = string.Format(Strings.NetworkMonitorProbe_Endpoint_timed_out, endpoint);
                }
                catch (SocketException)
                {
                    error = string.Format(Strings.NetworkMonitorProbe_Endpoint_failed, endpoint);
                }
            }

            // Checked only after a failure: a loopback target answers without any network interface.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                error = Strings.NetworkMonitorProbe_No_network_interface;
            }

            return new NetworkProbeResult(null, error ?? Strings.NetworkMonitorProbe_No_response);
        }
    }

    /// <summary>What the network monitor needs from outside; the defaults probe the real network.</summary>
    public class NetworkMonitorServices
    {
        public Func<NetworkMonitorTargetItem, CancellationToken, Task<NetworkProbeResult>> ProbeAsync { get; set; } =
            (target, cancellationToken) => NetworkMonitorProbe.ProbeAsync(target.Endpoints, TimeSpan.FromSeconds(3), cancellationToken);

        public Func<string, Task> CopyTextAsync { get; set; } = async text =>
        {
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
                && (desktop.Windows.FirstOrDefault(window => window.IsActive) ?? desktop.Windows.LastOrDefault())?.Clipboard is { } clipboard)
            {
                await clipboard.SetTextAsync(text);
            }
        };

        public Action<string> OpenLog { get; set; } = path => UrlLauncher.Open(path);

        /// <summary>Where connection events are appended; null keeps no log.</summary>
        public string? LogFilePath { get; set; } = Path.Combine(AppEnvironment.DataFolderPath, "NetworkMonitor.log");
    }
}
