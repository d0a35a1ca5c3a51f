/*
 * Reads a file's metadata groups on a worker thread, keeps the full result in _groups, and
 * publishes FilteredGroups, which ApplyFilter rebuilds from _groups when SearchText changes or a
 * read completes. OpenFileAsync drives each read and sets IsBusy, HasMetadata, SummaryText and
 * EmptyStateText. EmptyStateText holds the text for when no group is visible. Stripping goes
 * through a confirmation flag, then rewrites the file through MetadataService and reads it again
 * so the list shows what remains. File picking and clipboard access come from the host through the
 * SelectFileRequested and CopyTextRequested callbacks; while they are unset, those commands do
 * nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VelveVik.Tools.Infrastructure;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>Lists the metadata of one file, filters it by a search, copies it, and strips it from the file.</summary>
    public partial class MetadataViewModel : ObservableObject
    {
        /// <summary>
        /// Optional; invoked only after a successful strip and its re-read.
        /// </summary>
        private readonly Action? _playNotificationSound;
        /// <summary>
        /// The full result of the last read; FilteredGroups is derived from it and never written
        /// back into it.
        /// </summary>
        private IReadOnlyList<MetadataGroup> _groups = [];

        public MetadataViewModel(string? filePath, Action? playNotificationSound)
        {
            FilePath = filePath;
            _playNotificationSound = playNotificationSound;
            SelectFileCommand = new AsyncRelayCommand(SelectFileAsync);
            CopyAllCommand = new AsyncRelayCommand(CopyAllAsync);
            // The two confirmation commands only toggle the flag; StripAsync hides it again before
            // doing any work.
            ShowStripConfirmationCommand = new RelayCommand(() => IsStripConfirmationVisible = true);
            CancelStripCommand = new RelayCommand(() => IsStripConfirmationVisible = false);
            StripMetadataCommand = new AsyncRelayCommand(StripAsync);
            // Null or empty URLs are ignored, so an entry without a link does nothing when
            // clicked.
            OpenUrlCommand = new RelayCommand<string?>(url =>
            {
                if (!string.IsNullOrEmpty(url))
                {
                    UrlLauncher.Open(url);
                }
            });
        }

        public Func<Task<string?>>? SelectFileRequested { get; set; }
        public Func<string, Task>? CopyTextRequested { get; set; }

        public IRelayCommand SelectFileCommand { get; }
        public IRelayCommand CopyAllCommand { get; }
        public IRelayCommand ShowStripConfirmationCommand { get; }
        public IRelayCommand CancelStripCommand { get; }
        public IAsyncRelayCommand StripMetadataCommand { get; }
        public IRelayCommand<string?> OpenUrlCommand { get; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FileName), nameof(WindowTitle))]
        public partial string? FilePath { get; set; }

        public string? FileName => FilePath is null ? null : Path.GetFileName(FilePath);

        public string WindowTitle => FileName is null ? Strings.MetadataViewModel_Window_title : string.Format(Strings.MetadataViewModel_Window_title_file, FileName);

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotBusy), nameof(CanStripMetadata))]
        public partial bool IsBusy { get; set; }

        public bool IsNotBusy => !IsBusy;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanStripMetadata))]
        public partial bool HasMetadata { get; set; }

        /// <summary>
        /// Also asks MetadataService whether this file type can be stripped, so a readable but
        /// unsupported format keeps the strip disabled.
        /// </summary>
        public bool CanStripMetadata => HasMetadata && !IsBusy && FilePath is not null && MetadataService.CanStrip(FilePath);

        [ObservableProperty]
        public partial string SummaryText { get; set; } = "";

        [ObservableProperty]
        public partial string SearchText { get; set; } = "";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasVisibleGroups))]
        public partial IEnumerable<MetadataGroup> FilteredGroups { get; set; } = [];

        public bool HasVisibleGroups => FilteredGroups.Any();

        [ObservableProperty]
        public partial string EmptyStateText { get; set; } = Strings.MetadataViewModel_Open_or_drop;

        [ObservableProperty]
        public partial bool IsStripConfirmationVisible { get; set; }

        partial void OnSearchTextChanged(string value) => ApplyFilter();

        /// <summary>Loads the file the window was opened with.</summary>
        public Task LoadAsync() => FilePath is null ? Task.CompletedTask : OpenFileAsync(FilePath);

        public async Task OpenFileAsync(string path)
        {
            // Set before the read so the title names the new file even when reading fails.
            FilePath = path;
            IsBusy = true;
            EmptyStateText = Strings.MetadataViewModel_Reading_metadata;
            try
            {
                // The read runs on the thread pool; the await brings the result back before any
                // observable property is set.
                _groups = await Task.Run(() => MetadataService.Read(path));
            }
            catch (Exception e)
            {
                ToolsDiagnostics.ReportWarning(nameof(MetadataViewModel), "Reading metadata failed.", e);
                _groups = [];
                // A missing file gets its own message and every other failure shares the generic
                // one; the catch clears all derived state so the previous file's groups and counts
                // do not linger.
                EmptyStateText = e is FileNotFoundException ? Strings.MetadataService_Selected_file_not_found : Strings.MetadataViewModel_Unable_read;
                HasMetadata = false;
                SummaryText = "";
                FilteredGroups = [];
                return;
            }
            finally
            {
                // Runs before ApplyFilter below, which leaves EmptyStateText alone while IsBusy is
                // true.
                IsBusy = false;
            }

            // Counts entries across all groups, not groups: groups with 3 and 4 entries give 7 and
            // the plural text, exactly 1 gives the singular string, and 0 uses the count format
            // and clears HasMetadata.
            int tags = _groups.Sum(group => group.Entries.Count);
            HasMetadata = tags > 0;
            SummaryText = tags == 1 ? Strings.MetadataViewModel_One_tag : string.Format(Strings.MetadataViewModel_Tag_count, tags);
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // A blank search shows _groups unchanged, including any empty groups.
            string search = SearchText.Trim();
            // A group whose name matches is kept whole; otherwise a copy keeps only entries whose
            // name or value matches, case-insensitively, and any group left without entries is
            // dropped. Searching "gps" keeps a group named GPS with every entry, and from a group
            // named EXIF only entries whose name or value contains gps.
            FilteredGroups = search.Length == 0
                ? _groups
                : _groups.Select(group => group.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
                        ? group
                        : group with { Entries = group.Entries.Where(entry => entry.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
                            || entry.Value.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList() })
                    .Where(group => group.Entries.Count > 0).ToList();
            // Skipped with no file or during a read, so the open-or-drop and reading texts stay;
            // otherwise it tells apart a file with no metadata at all from a search that matched
            // nothing.
            if (FilePath is not null && !IsBusy)
            {
                EmptyStateText = !HasMetadata ? Strings.MetadataViewModel_No_metadata : Strings.MetadataViewModel_No_search_matches;
            }
        }

        private async Task SelectFileAsync()
        {
            // A null or empty path from the picker counts as cancelled.
            if (SelectFileRequested is not null && await SelectFileRequested() is { Length: > 0 } path)
            {
                await OpenFileAsync(path);
            }
        }

        /// <summary>
        /// Copies what the filter currently shows, not all of _groups.
        /// </summary>
        private async Task CopyAllAsync()
        {
            if (CopyTextRequested is null)
            {
                return;
            }

            StringBuilder text = new();
            foreach (MetadataGroup group in FilteredGroups)
            {
                // Each group becomes a bracketed header, one Name: Value line per entry and a
                // blank line; TrimEnd drops the trailing blank lines, and an empty list copies an
                // empty string.
                text.AppendLine($"[{group.Name}]");
                foreach (MetadataEntry entry in group.Entries)
                {
                    text.AppendLine($"{entry.Name}: {entry.Value}");
                }

                text.AppendLine();
            }

            await CopyTextRequested(text.ToString().TrimEnd());
        }

        private async Task StripAsync()
        {
            // Hidden first so the confirmation closes on every path, including when there is no
            // file.
            IsStripConfirmationVisible = false;
            if (FilePath is not { } path)
            {
                return;
            }

            try
            {
                IsBusy = true;
                await Task.Run(() => MetadataService.Strip(path));
            }
            catch (Exception e)
            {
                // On failure the list still shows the metadata read before the attempt; only the
                // empty-state text changes.
                ToolsDiagnostics.ReportWarning(nameof(MetadataViewModel), "Stripping metadata failed.", e);
                IsBusy = false;
                EmptyStateText = Strings.MetadataViewModel_Unable_strip;
                return;
            }

            IsBusy = false;
            // Re-reads so the list and counts show what the strip left; OpenFileAsync catches its
            // own errors, so the sound plays after it whatever it found.
            await OpenFileAsync(path);
            _playNotificationSound?.Invoke();
        }
    }
}
