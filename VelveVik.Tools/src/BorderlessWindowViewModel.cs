/*
 * Keeps the borderless tool's saved settings in bindable properties and fills a window list from
 * the static provider. The toggle command hands the trimmed title and the taskbar choice to the
 * host callback. Only when that callback reports success are the choices written back into the
 * host's settings object, which then goes to the change callback; after that a sound plays and, if
 * chosen, a close is requested. On failure the list is reloaded to choose between two error
 * messages. Picking a list entry only copies its title into the field, and the field alone drives
 * the toggle.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>The borderless tool's settings, kept by the host between runs.</summary>
    public class BorderlessWindowSettings
    {
        /// <summary>
        /// Defaults to true, so a fresh settings object keeps the typed title after a successful
        /// toggle.
        /// </summary>
        public bool RememberWindowTitle { get; set; } = true;
        public string? WindowTitle { get; set; }
        public bool CloseAfterToggling { get; set; }
        public bool KeepTaskbarVisible { get; set; }
    }

    /// <summary>An open top-level window of another program, as the window list shows it.</summary>
    public sealed class InspectWindowListItem
    {
        public IntPtr Handle { get; init; }
        public required string Title { get; init; }
        public Bitmap? Icon { get; init; }
        public bool HasIcon => Icon is not null;

        public override string ToString() => Title;
    }

    /// <summary>Picks another program's window by title and has the host toggle its border.</summary>
    public partial class BorderlessWindowViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// The open windows of the desktop. Listing other programs' windows is the host's (the OS's) part;
        /// without a provider the list stays empty and a title can still be typed.
        /// </summary>
        public static Func<IReadOnlyList<InspectWindowListItem>>? WindowListProvider { get; set; }

        /// <summary>
        /// The host's own settings object: ToggleBorderless writes into it in place before passing
        /// it to the change callback.
        /// </summary>
        private readonly BorderlessWindowSettings _options;
        /// <summary>
        /// Gets the trimmed title and KeepTaskbarVisible, and returns whether the change took
        /// effect; false produces an error message and saves nothing.
        /// </summary>
        private readonly Func<string, bool, bool> _toggleWindow;
        private readonly Action<BorderlessWindowSettings>? _settingsChanged;
        private readonly Action? _playNotificationSound;
        /// <summary>
        /// Zero until SetIgnoredWindowHandle is called, and with zero here every listed item passes
        /// the filter.
        /// </summary>
        private IntPtr _ignoredHandle;

        public BorderlessWindowViewModel(BorderlessWindowSettings options, Func<string, bool, bool> toggleWindow,
            Action<BorderlessWindowSettings>? settingsChanged, Action? playNotificationSound)
        {
            _options = options;
            _toggleWindow = toggleWindow;
            _settingsChanged = settingsChanged;
            _playNotificationSound = playNotificationSound;
            RememberWindowTitle = options.RememberWindowTitle;
            CloseAfterToggling = options.CloseAfterToggling;
            KeepTaskbarVisible = options.KeepTaskbarVisible;
            // When remembering is off, the stored title is not shown, so the field starts empty
            // and CanToggleBorderless is false.
            WindowTitle = options.RememberWindowTitle ? options.WindowTitle ?? "" : "";
            ToggleBorderlessCommand = new RelayCommand(ToggleBorderless);
            // At construction nothing is filtered yet; the tool's own window drops out once
            // SetIgnoredWindowHandle reloads the list.
            ReloadWindowList();
        }

        /// <summary>
        /// Invoked only after a successful toggle with CloseAfterToggling set.
        /// </summary>
        public Action? CloseRequested { get; set; }

        public IRelayCommand ToggleBorderlessCommand { get; }

        public ObservableCollection<InspectWindowListItem> WindowList { get; } = [];

        [ObservableProperty]
        public partial InspectWindowListItem? SelectedWindow { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanToggleBorderless))]
        public partial string WindowTitle { get; set; }

        /// <summary>
        /// Whitespace-only text counts as empty, which matches the Trim in ToggleBorderless.
        /// </summary>
        public bool CanToggleBorderless => !string.IsNullOrWhiteSpace(WindowTitle);

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasErrorMessage))]
        public partial string? ErrorMessage { get; set; }

        public bool HasErrorMessage => !string.IsNullOrEmpty(ErrorMessage);

        [ObservableProperty]
        public partial bool RememberWindowTitle { get; set; }

        [ObservableProperty]
        public partial bool CloseAfterToggling { get; set; }

        [ObservableProperty]
        public partial bool KeepTaskbarVisible { get; set; }

        partial void OnSelectedWindowChanged(InspectWindowListItem? value)
        {
            // A null selection leaves the typed title as it is.
            if (value is not null)
            {
                WindowTitle = value.Title;
            }
        }

        /// <summary>Keeps this tool's own window out of the list.</summary>
        public void SetIgnoredWindowHandle(IntPtr handle)
        {
            _ignoredHandle = handle;
            ReloadWindowList();
        }

        public void ReloadWindowList()
        {
            WindowList.Clear();
            foreach (InspectWindowListItem item in WindowListProvider?.Invoke() ?? [])
            {
                // Items with a zero handle are always kept; all others are kept unless they match
                // the ignored handle.
                if (item.Handle == IntPtr.Zero || item.Handle != _ignoredHandle)
                {
                    WindowList.Add(item);
                }
            }
        }

        private void ToggleBorderless()
        {
            string title = WindowTitle.Trim();
            // Cleared before the call so that a success leaves no stale message.
            ErrorMessage = null;
            if (!_toggleWindow(title, KeepTaskbarVisible))
            {
                // The list tells a window that is gone from one that refused the change.
                ReloadWindowList();
                // The comparison ignores case, so a typed "notepad" matches a listed "Notepad".
                bool exists = WindowList.Any(item => string.Equals(item.Title, title, StringComparison.OrdinalIgnoreCase));
                // Without a provider the list is always empty, so a missing window can't be told
                // apart from a refusal, and the generic failure text is used.
                ErrorMessage = exists || WindowListProvider is null ? Strings.BorderlessWindowViewModel_Unable_to_toggle : Strings.BorderlessWindowViewModel_Window_not_found;
                return;
            }

            // Settings are saved only here, so checkbox changes made before a failed attempt are
            // not stored.
            _options.RememberWindowTitle = RememberWindowTitle;
            // Storing null when remembering is off drops any title that was saved earlier.
            _options.WindowTitle = RememberWindowTitle ? title : null;
            _options.CloseAfterToggling = CloseAfterToggling;
            _options.KeepTaskbarVisible = KeepTaskbarVisible;
            _settingsChanged?.Invoke(_options);
            _playNotificationSound?.Invoke();
            if (CloseAfterToggling)
            {
                CloseRequested?.Invoke();
            }
        }

        public void Dispose()
        {
            WindowList.Clear();
            GC.SuppressFinalize(this);
        }
    }
}
