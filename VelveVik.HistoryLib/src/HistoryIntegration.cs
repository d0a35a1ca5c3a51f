using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using VelveVik.AvaloniaUI.Integration;
using SkiaSharp;
using System;

namespace VelveVik.HistoryLib
{
    public static class HistoryIntegration
    {
        /// <summary>
        /// Only read and written inside callbacks posted to the UI thread, so access is never
        /// concurrent.
        /// </summary>
        private static StatsWindow? _statsWindow;

        public static void ShowHistoryWindow(HistoryManagerSQLite historyManager, HistorySettings settings,
            HistoryWindowServices services)
        {
            AvaloniaBootstrapper.EnsureInitialized();

            // Posted so the window is built on the UI thread; this method returns before the
            // window appears.
            Dispatcher.UIThread.Post(() => new HistoryWindow(historyManager, settings, services).Show());
        }

        public static void ShowImageHistoryWindow(HistoryManagerSQLite historyManager, ImageHistorySettings settings,
            HistoryWindowServices services)
        {
            AvaloniaBootstrapper.EnsureInitialized();

            Dispatcher.UIThread.Post(() => new ImageHistoryWindow(historyManager, settings, services).Show());
        }

        /// <summary>
        /// Reuses one stats window across calls — re-invoking the action while it's open brings
        /// it to the front, but clicking it again after close opens a fresh
        /// instance. <paramref name="shareImage"/> wires the "Share Image" button to the host's
        /// drag-drop helper without VelveVik.HistoryLib taking a dependency on it.
        /// </summary>
        public static void ShowStatsWindow(HistoryManagerSQLite historyManager, Action<SKBitmap>? shareImage = null)
        {
            AvaloniaBootstrapper.EnsureInitialized();

            Dispatcher.UIThread.Post(() =>
            {
                if (_statsWindow is not null)
                {
                    _statsWindow.Activate();

                    return;
                }
                _statsWindow = new StatsWindow(historyManager, shareImage);
                // Clearing the field on close makes the next call create a new window instead of
                // activating a closed one.
                _statsWindow.Closed += (_, _) => _statsWindow = null;
                _statsWindow.Show();
            });
        }
    }
}
