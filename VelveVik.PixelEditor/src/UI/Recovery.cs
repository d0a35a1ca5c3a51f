using Newtonsoft.Json;
using VelveVik.PixelEditor.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace VelveVik.PixelEditor.UI
{
    /// <summary>
    /// One recovered backup as offered at startup; SavedAt falls back to the project file's write
    /// time when its info file gives none.
    /// </summary>
    internal sealed record RecoveredSprite(string ProjectPath, string? OriginalPath, string Title, DateTime SavedAt);

    /// <summary>
    /// A crash net for the editor. Dirty sprites are saved into a per-run folder under
    /// PixelEditorRecovery, next to the settings file or else in the temp folder, once per new
    /// history state. A failed write is retried on the next pass, so a disk hiccup can never end
    /// a drawing session.
    ///
    /// The caller removes a sprite's backup after a save; closing the editor cleanly removes the
    /// whole folder. An open instance holds an exclusive lock file in its folder, and that lock is
    /// what tells the next startup which folders are safe to offer.
    /// </summary>
    internal sealed class Recovery : IDisposable
    {
        private const string LockName = "session.lock";
        private const string ProjectSuffix = ".sxpixel";
        private const string InfoSuffix = ".json";

        private readonly string _root;
        /// <summary>
        /// Keyed weakly, so a sprite that is dropped without Remove also drops its entry rather
        /// than being kept alive here.
        /// </summary>
        private readonly ConditionalWeakTable<Core.Sprite, Entry> _entries = new();
        private string? _session;
        private FileStream? _lock;
        private int _next;
        private Task _writing = Task.CompletedTask;

        public Recovery(string? settingsFilePath)
        {
            string? folder = string.IsNullOrEmpty(settingsFilePath) ? null : Path.GetDirectoryName(settingsFilePath);
            _root = Path.Combine(folder ?? Path.Combine(Path.GetTempPath(), "VelveVik"), "PixelEditorRecovery");
        }

        /// <summary>
        /// Starts one backup of each dirty sprite that has a newer state than its last one. Meant
        /// to be called only when the caller's own writes have settled; a pass still running is
        /// left to those that follow rather than piled on top of the disk.
        /// </summary>
        public void Backup(IEnumerable<Core.Sprite> sprites)
        {
            // Only one pass writes at a time; sprites skipped now are picked up by a later call
            // because their entry state still differs.
            if (!_writing.IsCompleted)
                return;
            List<(Entry entry, Core.Sprite composite, Info info)>? jobs = null;
            foreach (Core.Sprite sprite in sprites)
            {
                if (!sprite.IsDirty)
                {
                    // A clean sprite needs no backup, so any file left from an earlier dirty state
                    // is deleted.
                    Remove(sprite);
                    continue;
                }
                if (sprite.History.CurrentState is not Core.SpriteState state)
                    continue;
                // The same history state object means nothing changed since the last queued
                // backup, so it is not written twice.
                if (_entries.TryGetValue(sprite, out Entry? current) && current.State == state)
                    continue;
                try
                {
                    EnsureSession();
                    // The backup is built from a copy restored from the history state, so the
                    // background write never touches the live sprite.
                    Core.Sprite composite = new(state.Width, state.Height) { Title = sprite.Title, FilePath = sprite.FilePath };
                    composite.Restore(state);
                    // Names are three-digit counters per run, such as 001 and 002, and a sprite
                    // keeps its name for every later backup.
                    Entry entry = current ?? new Entry { Name = (++_next).ToString("D3") };
                    if (current == null)
                        _entries.Add(sprite, entry);
                    // The state is recorded before the write finishes, which is why a failed write
                    // has to clear it again.
                    entry.State = state;
                    (jobs ??= new List<(Entry, Core.Sprite, Info)>()).Add((entry, composite,
                        new Info { OriginalPath = sprite.FilePath, Title = sprite.Title, SavedAt = DateTime.Now }));
                }
                catch (Exception)
                {
                    // A composite that cannot be built simply is not backed up this time round.
                }
            }
            // A null session means EnsureSession threw for every sprite, so there is no folder to
            // write into.
            if (jobs == null || _session == null)
                return;
            // Captured so the background task keeps writing into this folder even if Dispose
            // clears the field meanwhile.
            string session = _session;
            _writing = Task.Run(() =>
            {
                foreach ((Entry entry, Core.Sprite composite, Info info) in jobs)
                {
                    try
                    {
                        string project = Path.Combine(session, entry.Name + ProjectSuffix);
                        string temp = project + ".tmp";
                        // Writing to a temp file and then moving it over the old one means a crash
                        // mid-write never leaves a half-written project in place.
                        Core.SpriteFile.SaveProject(composite, temp);
                        File.Move(temp, project, true);
                        File.WriteAllText(Path.Combine(session, entry.Name + InfoSuffix), JsonConvert.SerializeObject(info, Formatting.Indented));
                    }
                    catch (Exception)
                    {
                        // Clearing the state makes the next pass see this sprite as changed and
                        // try the write again.
                        entry.State = null;
                    }
                }
            });
        }

        /// <summary>Waits up to ten seconds for the current pass to finish.</summary>
        public void Flush()
        {
            // Returns after ten seconds even if the pass is still writing, so closing the editor
            // cannot hang on a stuck disk.
            _writing.Wait(TimeSpan.FromSeconds(10));
        }

        /// <summary>Removes one sprite's backup - after a save, or once it is no longer dirty.</summary>
        public void Remove(Core.Sprite sprite)
        {
            // With no session nothing was ever written, and a sprite without an entry has no files
            // to delete.
            if (_session == null || !_entries.TryGetValue(sprite, out Entry? entry))
                return;
            _entries.Remove(sprite);
            TryDelete(Path.Combine(_session, entry.Name + ProjectSuffix));
            TryDelete(Path.Combine(_session, entry.Name + InfoSuffix));
        }

        /// <summary>
        /// Sprites left behind by instances that are no longer running. Their folders do not
        /// disappear here; <see cref="DiscardAbandoned"/> removes them.
        /// </summary>
        public List<RecoveredSprite> FindAbandoned()
        {
            List<RecoveredSprite> found = new();
            foreach (string folder in AbandonedSessions())
            foreach (string project in Directory.EnumerateFiles(folder, "*" + ProjectSuffix).Order())
            {
                try
                {
                    string info = Path.ChangeExtension(project, InfoSuffix);
                    // A missing or empty info file still lets the project be offered, with a null
                    // path and an empty title.
                    Info stored = File.Exists(info) ? JsonConvert.DeserializeObject<Info>(File.ReadAllText(info)) ?? new Info() : new Info();
                    found.Add(new RecoveredSprite(project, stored.OriginalPath, stored.Title,
                        stored.SavedAt == default ? File.GetLastWriteTime(project) : stored.SavedAt));
                }
                catch (Exception)
                {
                    // One unreadable backup does not hide the others.
                }
            }
            return found;
        }

        /// <summary>Gives up on the offered backups - their folders, and any sprite files inside them.</summary>
        public void DiscardAbandoned()
        {
            foreach (string folder in AbandonedSessions())
                TryDeleteFolder(folder);
        }

        public void Dispose()
        {
            try
            {
                Flush();
            }
            catch (Exception)
            {
                // A pass that failed has already given up on whatever it was writing.
            }
            // Closing the lock stream deletes the lock file, because it was opened with
            // DeleteOnClose.
            _lock?.Dispose();
            _lock = null;
            if (_session != null)
                TryDeleteFolder(_session);
            _session = null;
        }

        /// <summary>
        /// Every folder under the root that is not locked and that this instance did not create.
        /// A folder without a lock file is only treated as a leftover once it is older than
        /// thirty seconds, so an editor that is still about to lock it is left alone.
        /// </summary>
        private IEnumerable<string> AbandonedSessions()
        {
            if (!Directory.Exists(_root))
                yield break;
            foreach (string folder in Directory.EnumerateDirectories(_root))
            {
                // The comparison ignores case so that this instance never offers or deletes its
                // own folder.
                if (_session != null && string.Equals(Path.GetFullPath(folder), Path.GetFullPath(_session), StringComparison.OrdinalIgnoreCase))
                    continue;
                string lockPath = Path.Combine(folder, LockName);
                if (IsLocked(lockPath))
                    continue;
                // A folder with no lock file that is younger than thirty seconds may belong to an
                // editor that has not locked it yet.
                if (!File.Exists(lockPath) && Directory.GetCreationTime(folder) > DateTime.Now.AddSeconds(-30))
                    continue;
                yield return folder;
            }
        }

        private static bool IsLocked(string path)
        {
            if (!File.Exists(path))
                return false;
            try
            {
                using FileStream stream = new(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        private string EnsureSession()
        {
            if (_session != null)
                return _session;
            // The second timestamp plus eight hex characters of a GUID keeps folders from two
            // instances started in the same second apart.
            string folder = Path.Combine(_root, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(folder);
            // The lock is opened with no sharing and held until Dispose; that is what
            // AbandonedSessions checks.
            _lock = new FileStream(Path.Combine(folder, LockName), FileMode.Create, FileAccess.ReadWrite, FileShare.None,
                bufferSize: 1, FileOptions.DeleteOnClose);
            return _session = folder;
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
                // A backup that will not go simply waits for the next successful save.
            }
        }

        private static void TryDeleteFolder(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception)
            {
                // A folder left behind now is removed again at the next startup.
            }
        }

        private sealed class Entry
        {
            public required string Name { get; init; }
            public object? State { get; set; }
        }

        private sealed class Info
        {
            public string? OriginalPath { get; set; }
            public DateTime SavedAt { get; set; }
            public string Title { get; set; } = string.Empty;
        }
    }
}
