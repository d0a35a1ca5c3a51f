/*
 * Runs one probe loop at a time under a CancellationTokenSource: Start launches RunAsync with the
 * selected target and interval, Pause cancels it, and changing either selection while running
 * restarts it. Each probe result goes through AddResult, which appends to the session's samples,
 * recomputes the latency and availability texts, and records an event only when the connected
 * state flips. Events are kept newest first in memory and appended to an optional log file.
 * Probing, clipboard, opening the log and the log path all come from the injected
 * NetworkMonitorServices.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelveVik.Tools.Infrastructure;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>Checks a target at an interval and keeps latency, availability and connection changes of the session.</summary>
    public partial class NetworkMonitorViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// The first entry lists three endpoints, which the probe tries in order until one answers;
        /// the others each pin a single resolver, all on port 443.
        /// </summary>
        public static IReadOnlyList<NetworkMonitorTargetItem> Targets { get; } =
        [
            new(Strings.NetworkMonitorViewModel_Automatic_recommended, ["1.1.1.1:443", "8.8.8.8:443", "9.9.9.9:443"]),
            new("Cloudflare (1.1.1.1)", ["1.1.1.1:443"]),
            new("Google (8.8.8.8)", ["8.8.8.8:443"]),
            new("Quad9 (9.9.9.9)", ["9.9.9.9:443"])
        ];

        /// <summary>
        /// Six choices from 1 to 60 seconds; the constructor picks Intervals[2], the 5 s entry.
        /// </summary>
        public static IReadOnlyList<NetworkMonitorIntervalItem> Intervals { get; } =
            new[] { 1, 2, 5, 10, 30, 60 }.Select(seconds => new NetworkMonitorIntervalItem($"{seconds} s", TimeSpan.FromSeconds(seconds))).ToArray();

        public static IReadOnlyList<NetworkMonitorTimeRangeItem> TimeRanges { get; } =
        [
            new(Strings.NetworkMonitorViewModel_Last_5_minutes, TimeSpan.FromMinutes(5)),
            new(Strings.NetworkMonitorViewModel_Last_15_minutes, TimeSpan.FromMinutes(15)),
            new(Strings.NetworkMonitorViewModel_Last_hour, TimeSpan.FromHours(1)),
            new(Strings.NetworkMonitorViewModel_Last_6_hours, TimeSpan.FromHours(6)),
            new(Strings.NetworkMonitorViewModel_Session, null)
        ];

        private readonly NetworkMonitorServices _services;
        /// <summary>
        /// Every result of the session, answered or not; nothing in this class removes samples, so
        /// average and availability cover the whole session.
        /// </summary>
        private readonly List<NetworkMonitorSample> _samples = [];
        /// <summary>
        /// The token source of the running loop, or null while paused.
        /// </summary>
        private CancellationTokenSource? _loop;
        /// <summary>
        /// Null until the first result, so that result always adds an event but never counts as a
        /// disconnect.
        /// </summary>
        private bool? _lastConnected;

        public NetworkMonitorViewModel(NetworkMonitorServices services)
        {
            _services = services;
            // IsRunning is still false here, so these assignments reach Restart without starting
            // anything.
            SelectedTarget = Targets[0];
            SelectedInterval = Intervals[2];
            SelectedTimeRange = TimeRanges[0];
            StartCommand = new RelayCommand(Start);
            PauseCommand = new RelayCommand(Pause);
            // Copies the in-memory events, newest first, one tab-separated time and status per
            // line.
            CopyAllCommand = new AsyncRelayCommand(() => _services.CopyTextAsync(string.Join(Environment.NewLine, Events.Select(e => $"{e.TimeText}\t{e.StatusText}"))));
            ClearLogCommand = new RelayCommand(ClearLog);
            OpenLogCommand = new RelayCommand(() => _services.OpenLog(_services.LogFilePath!));
            // HasEvents is computed, so it is raised by hand on every add, insert or clear.
            Events.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasEvents));
        }

        public IRelayCommand StartCommand { get; }
        public IRelayCommand PauseCommand { get; }
        public IRelayCommand CopyAllCommand { get; }
        public IRelayCommand ClearLogCommand { get; }
        public IRelayCommand OpenLogCommand { get; }

        [ObservableProperty]
        public partial NetworkMonitorTargetItem SelectedTarget { get; set; }

        [ObservableProperty]
        public partial NetworkMonitorIntervalItem SelectedInterval { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(TimeRange))]
        public partial NetworkMonitorTimeRangeItem SelectedTimeRange { get; set; }

        public TimeSpan? TimeRange => SelectedTimeRange?.Range;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsStopped))]
        public partial bool IsRunning { get; set; }

        public bool IsStopped => !IsRunning;

        [ObservableProperty]
        public partial bool IsConnected { get; set; }

        [ObservableProperty]
        public partial bool IsDisconnected { get; set; }

        [ObservableProperty]
        public partial bool IsPinging { get; set; }

        [ObservableProperty]
        public partial string StatusText { get; set; } = Strings.NetworkMonitorViewModel_Paused;

        [ObservableProperty]
        public partial string CurrentLatencyText { get; set; } = "—";

        [ObservableProperty]
        public partial string AverageLatencyText { get; set; } = "—";

        [ObservableProperty]
        public partial string AvailabilityText { get; set; } = "—";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisconnectsText))]
        public partial int DisconnectCount { get; private set; }

        public string DisconnectsText => DisconnectCount.ToString();

        /// <summary>A fresh copy after each check, so the chart sees a new value.</summary>
        [ObservableProperty]
        public partial IReadOnlyList<NetworkMonitorSample> Samples { get; set; } = [];

        /// <summary>Newest first.</summary>
        public ObservableCollection<NetworkMonitorEvent> Events { get; } = [];

        public bool HasEvents => Events.Count > 0;

        public bool HasLogFile => _services.LogFilePath is { } path && File.Exists(path);

        partial void OnSelectedTargetChanged(NetworkMonitorTargetItem value) => Restart();

        partial void OnSelectedIntervalChanged(NetworkMonitorIntervalItem value) => Restart();

        private void Restart()
        {
            // A paused monitor only keeps the new choice; the next Start reads it.
            if (IsRunning)
            {
                Pause();
                Start();
            }
        }

        public void Start()
        {
            if (IsRunning)
            {
                return;
            }

            IsRunning = true;
            IsPinging = true;
            StatusText = Strings.NetworkMonitorViewModel_Checking;
            // The local keeps this run's token even after Pause sets _loop to null or a restart
            // replaces it.
            CancellationTokenSource loop = _loop = new CancellationTokenSource();
            // Not awaited; the loop ends when its token is cancelled.
            _ = RunAsync(SelectedTarget ?? Targets[0], (SelectedInterval ?? Intervals[2]).Interval, loop.Token);
        }

        private void Pause()
        {
            // Cancelling stops the loop at its current probe or wait; a probe that returns anyway
            // is dropped by the check in RunAsync.
            _loop?.Cancel();
            _loop = null;
            IsRunning = false;
            IsPinging = false;
            StatusText = Strings.NetworkMonitorViewModel_Paused;
        }

        private async Task RunAsync(NetworkMonitorTargetItem target, TimeSpan interval, CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // The delay starts before the probe, so checks begin one interval apart: with
                    // 5 s and a 1.2 s probe, the next check starts 3.8 s after this one ends, and
                    // a probe slower than the interval is followed at once.
                    Task wait = Task.Delay(interval, cancellationToken);
                    NetworkProbeResult result;
                    try
                    {
                        result = await _services.ProbeAsync(target, cancellationToken);
                    }
                    catch (Exception e) when (e is not OperationCanceledException)
                    {
                        // Any failure other than cancellation becomes a disconnected result
                        // carrying the exception message.
                        result = new NetworkProbeResult(null, e.Message);
                    }

                    // A loop cancelled by Pause or Restart during its probe must not add a stale
                    // result after a new loop has started.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    AddResult(DateTime.Now, result);
                    await wait;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>Counts one probe into the session: metrics, chart, and an event when the state changes.</summary>
        public void AddResult(DateTime time, NetworkProbeResult result)
        {
            _samples.Add(new NetworkMonitorSample(time, result.LatencyMs));
            Samples = _samples.ToArray();
            IsPinging = false;
            IsConnected = result.IsConnected;
            IsDisconnected = !result.IsConnected;
            StatusText = result.IsConnected ? Strings.NetworkMonitorViewModel_Connected : Strings.NetworkMonitorViewModel_Disconnected;
            CurrentLatencyText = result.LatencyMs is { } ms ? FormatMs(ms) : "—";
            // Only answered samples count: the average ignores timeouts, and availability is their
            // share of all samples, so 9 answers out of 12 give 75.0, rounded to one decimal.
            double[] latencies = _samples.Where(s => s.LatencyMs is not null).Select(s => s.LatencyMs!.Value).ToArray();
            AverageLatencyText = latencies.Length > 0 ? FormatMs(latencies.Average()) : "—";
            AvailabilityText = string.Format(Strings.NetworkMonitorViewModel_Percentage, Math.Round(100.0 * latencies.Length / _samples.Count, 1));

            // Same state as before: the metrics above are updated but no event is added or logged.
            if (_lastConnected == result.IsConnected)
            {
                return;
            }

            // Counts only connected-to-disconnected; a session that starts disconnected adds an
            // event without a disconnect.
            if (_lastConnected == true)
            {
                DisconnectCount++;
            }

            _lastConnected = result.IsConnected;
            // The probe's failure reason is shown only for disconnects.
            string status = result.IsConnected ? StatusText : $"{StatusText}: {result.Error}";
            NetworkMonitorEvent monitorEvent = new(time, result.IsConnected, status);
            // Inserted at the front to keep the newest-first order.
            Events.Insert(0, monitorEvent);
            WriteLog($"{monitorEvent.TimeText}\t{status}{Environment.NewLine}", append: true);
        }

        /// <summary>
        /// Rounds to whole milliseconds before formatting.
        /// </summary>
        private static string FormatMs(double ms) => string.Format(Strings.NetworkMonitorViewModel_Milliseconds, Math.Round(ms));

        /// <summary>
        /// Clears the shown events and empties the file but keeps the samples and _lastConnected,
        /// so the next event comes only after the state flips.
        /// </summary>
        private void ClearLog()
        {
            Events.Clear();
            WriteLog("", append: false);
        }

        private void WriteLog(string text, bool append)
        {
            if (_services.LogFilePath is not { } path)
            {
                return;
            }

            try
            {
                // Creates the data folder on first write; CreateDirectory does nothing when it
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                if (append)
                {
                    File.AppendAllText(path, text);
                }
                else
                {
                    File.WriteAllText(path, text);
                }
            }
            catch (Exception e)
            {
                // A failed write is reported and dropped; monitoring goes on.
                ToolsDiagnostics.ReportWarning(nameof(NetworkMonitorViewModel), "Failed to write the network log.", e);
            }

            // Raised after every attempt, since a write may have created the file or a failure may
            // have left none.
            OnPropertyChanged(nameof(HasLogFile));
        }

        public void Dispose()
        {
            // Only cancels the loop; IsRunning and the displayed status are left as they were.
            _loop?.Cancel();
            _loop = null;
            GC.SuppressFinalize(this);
        }
    }
}
