using System;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace VelveVik.AvaloniaUI.Integration;

/// <summary>
/// Starts Avalonia for callers that are not an Avalonia application themselves (the start program, a host
/// that opens an editor), so their work can be posted to <see cref="Dispatcher.UIThread"/>.
/// </summary>
public static class AvaloniaBootstrapper
{
    private static readonly object Gate = new();
    private static bool _started;

    /// <summary>
    /// On the first call, runs <see cref="VelveVikApplication"/> on a UI thread of its own and returns once it
    /// is set up; later calls, and calls inside an already running Avalonia application, do nothing. The
    /// caller never becomes the UI thread, because some entry points (ShowTaskDialog) block their caller
    /// until a window closes. The desktop lifetime only tracks the open windows (its Windows list); it is
    /// never started and shuts down only when told, so closing the last window does not end the app.
    /// </summary>
    public static void EnsureInitialized()
    {
        lock (Gate)
        {
            if (_started || Application.Current is not null)
            {
                return;
            }

            using ManualResetEventSlim ready = new();
            Exception? failure = null;
            Thread thread = new(() =>
            {
                try
                {
                    // The dispatcher binds to the thread that first uses it, so only this thread touches it
                    // before setup is done.
                    AppBuilder.Configure<VelveVikApplication>().UsePlatformDetect().LogToTrace()
                        .SetupWithLifetime(new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown });
                }
                catch (Exception e)
                {
                    failure = e;
                    return;
                }
                finally
                {
                    ready.Set();
                }

                Dispatcher.UIThread.MainLoop(CancellationToken.None);
            })
            {
                Name = "Avalonia UI",
                // A background thread lets the process end when its own work is done.
                IsBackground = true,
            };
            if (OperatingSystem.IsWindows())
            {
                thread.SetApartmentState(ApartmentState.STA);
            }

            thread.Start();
            ready.Wait();
            if (failure is not null)
            {
                throw new InvalidOperationException("Avalonia could not be started.", failure);
            }

            _started = true;
        }
    }
}
