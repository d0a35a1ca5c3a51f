/*
 * Keeps a linear undo list of captured document states plus named snapshots, each wrapped in a
 * HistoryEntry. Push captures the current state, drops any redo branch, and trims the oldest
 * entries first by count and then by memory. Undo, Redo and JumpTo hand a stored state back to the
 * document. States and the live document can share pixel surfaces, so Release disposes a surface
 * only when no remaining entry, snapshot or live layer still uses it. Source marks the reference
 * state and moves to a fallback whenever its entry is removed.
 */
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.Core
{
    public sealed class HistoryEntry
    {
        public HistoryEntry(string name, DocumentState state, string icon = null)
        {
            Name = name;
            State = state;
            Icon = icon;
        }

        public string Name { get; set; }
        /// <summary>
        /// The timestamp is fixed when the entry is created, not when it is renamed.
        /// </summary>
        public DateTime Time { get; } = DateTime.Now;
        public DocumentState State { get; }
        public string Icon { get; }
        public override string ToString() => Name;
    }

    public sealed class History
    {
        private readonly PhotoDocument _document;
        /// <summary>
        /// Memory trimming stops once 4 entries remain, even if the budget is still exceeded; the
        /// MaxStates cap has no such floor.
        /// </summary>
        private const int MinStates = 4;

        public History(PhotoDocument document)
        {
            _document = document;
        }

        public List<HistoryEntry> Entries { get; } = new List<HistoryEntry>();
        public List<HistoryEntry> Snapshots { get; } = new List<HistoryEntry>();
        /// <summary>
        /// -1 means no entry exists yet, and Current is then null.
        /// </summary>
        public int Index { get; private set; } = -1;
        public int MaxStates { get; set; } = 50;

        // The cap is the real bytes of the union of live surfaces across all states.
        public long MemoryBudget { get; set; } = 1_500_000_000; // Value in bytes, 1.5GB
        public HistoryEntry Source { get; set; } // the source (unchanged) state

        /// <summary>
        /// Entry 0 is the oldest state kept, so undo needs at least one entry before the current
        /// one.
        /// </summary>
        public bool CanUndo => Index > 0;
        public bool CanRedo => Index < Entries.Count - 1;
        public HistoryEntry Current => Index >= 0 && Index < Entries.Count ? Entries[Index] : null;

        public event Action Changed;

        public void Initialize(string name)
        {
            // Old states are released first, while the lists still hold them, so only surfaces the
            // live document still uses survive.
            DisposeAll();
            Entries.Clear();
            Snapshots.Clear();
            HistoryEntry initial = new HistoryEntry(name, _document.CaptureState());
            Entries.Add(initial);
            // The first snapshot shares the initial entry's State object, and trailing asterisks
            // are trimmed from its name.
            Snapshots.Add(new HistoryEntry(_document.DisplayName.TrimEnd('*'), initial.State));
            Source = Snapshots[0];
            Index = 0;
            Changed?.Invoke();
        }

        public void Push(string name)
        {
            // Discard redo branch
            if (Index < Entries.Count - 1)
            {
                // Entries after Index form the redo branch. With 5 entries and Index 2, entries 3
                // and 4 are removed.
                List<HistoryEntry> removed = Entries.GetRange(Index + 1, Entries.Count - Index - 1);
                Entries.RemoveRange(Index + 1, removed.Count);
                if (Source != null && removed.Contains(Source))
                    Source = Snapshots.FirstOrDefault() ?? Current;
                // Release runs after the entries leave the list, so they do not count as holders
                // of their own surfaces.
                Release(removed);
            }

            Entries.Add(new HistoryEntry(name, _document.CaptureState(), null));
            // Oldest entries go first, until the count fits MaxStates.
            while (Entries.Count > MaxStates)
            {
                HistoryEntry first = Entries[0];
                Entries.RemoveAt(0);
                if (Source == first)
                    Source = Snapshots.FirstOrDefault();
                Release([first]);
            }

            // EstimateBytes is recomputed on each pass, because every removal can free shared
            // surfaces.
            while (Entries.Count > MinStates && EstimateBytes() > MemoryBudget)
            {
                HistoryEntry first = Entries[0];
                Entries.RemoveAt(0);
                if (Source == first)
                    Source = Snapshots.FirstOrDefault();
                Release([first]);
            }

            // After a push the new entry is always current.
            Index = Entries.Count - 1;
            _document.IsDirty = true;
            Changed?.Invoke();
        }

        private long EstimateBytes()
        {
            // The HashSet counts each shared surface once, and disposed surfaces add nothing. A
            // surface 800 rows high with 4000 row bytes counts 3,200,000 bytes.
            HashSet<PixelSurface> set = new HashSet<PixelSurface>(_document.LiveSurfaces);
            foreach (HistoryEntry e in Entries.Concat(Snapshots))
                foreach (PixelSurface s in e.State.Surfaces)
                    set.Add(s);
            long bytes = 0;
            foreach (PixelSurface s in set)
                if (!s.IsDisposed)
                    bytes += (long)s.RowBytes * s.Height;
            return bytes;
        }

        public void RenameCurrent(string name)
        {
            if (Current != null)
            {
                Current.Name = name;
                Changed?.Invoke();
            }
        }

        public void Undo()
        {
            if (!CanUndo)
                return;
            JumpTo(Index - 1);
        }

        public void Redo()
        {
            if (!CanRedo)
                return;
            JumpTo(Index + 1);
        }

        /// <summary>
        /// Out-of-range indexes are ignored. The document is marked dirty even when it jumps back
        /// to the initial state.
        /// </summary>
        public void JumpTo(int index)
        {
            if (index < 0 || index >= Entries.Count)
                return;
            Index = index;
            _document.RestoreState(Entries[index].State, isHistoryNavigation: true);
            _document.IsDirty = true;
            Changed?.Invoke();
        }

        public void RestoreSnapshot(HistoryEntry snapshot)
        {
            // The snapshot is restored first and then pushed, so Push captures the restored state
            // and the restore becomes its own undoable step.
            _document.RestoreState(snapshot.State, isHistoryNavigation: true);
            Push(snapshot.Name);
        }

        public HistoryEntry CreateSnapshot(string name = null)
        {
            // The current entry's State object is reused instead of captured again. The default
            // name is formatted with the snapshot count before the new one is added.
            HistoryEntry entry = new HistoryEntry(name ?? string.Format(Strings.History_SnapshotNumber, Snapshots.Count), Current?.State ?? _document.CaptureState());
            Snapshots.Add(entry);
            Changed?.Invoke();
            return entry;
        }

        public void DeleteSnapshot(HistoryEntry snapshot)
        {
            // The snapshot leaves the list before Release, so its own reference cannot keep its
            // surfaces alive.
            Snapshots.Remove(snapshot);
            if (Source == snapshot)
                Source = Snapshots.FirstOrDefault() ?? Entries.FirstOrDefault();
            Release([snapshot]);
            Changed?.Invoke();
        }

        public void DiscardRedo()
        {
            if (!CanRedo)
                return;

            List<HistoryEntry> removed = Entries.GetRange(Index + 1, Entries.Count - Index - 1);
            Entries.RemoveRange(Index + 1, removed.Count);
            if (Source != null && removed.Contains(Source))
                Source = Snapshots.FirstOrDefault() ?? Current;
            Release(removed);
            Changed?.Invoke();
        }

        public void Purge()
        {
            HistoryEntry current = Current;
            if (current == null)
                return;
            // Every entry except the current one is dropped, and the current entry becomes index
            // 0.
            List<HistoryEntry> removed = Entries.Where(e => e != current).ToList();
            Entries.Clear();
            Entries.Add(current);
            Index = 0;
            if (Source != null && removed.Contains(Source))
                Source = Snapshots.FirstOrDefault() ?? current;
            Release(removed);
            Changed?.Invoke();
        }

        public HistoryEntry Previous => Index > 0 ? Entries[Index - 1] : null;

        private void Release(IEnumerable<HistoryEntry> removed)
        {
            // Keepers are the live document plus every remaining entry and snapshot; only surfaces
            // outside this set get disposed.
            HashSet<PixelSurface> live = new HashSet<PixelSurface>(_document.LiveSurfaces);
            // Keep surfaces that remaining states still reference alive.
            foreach (HistoryEntry keep in Entries.Concat(Snapshots))
                foreach (PixelSurface s in keep.State.Surfaces)
                    live.Add(s);
            foreach (HistoryEntry entry in removed)
            {
                // Each removed state releases its cache before its unshared surfaces are disposed.
                entry.State.ReleaseCache();
                foreach (PixelSurface surface in entry.State.Surfaces)
                    if (!live.Contains(surface))
                        surface.Dispose();
            }
        }

        public void DisposeAll()
        {
            // Only the live document's surfaces are spared. The lists are not cleared here, so the
            // caller must clear them afterwards.
            HashSet<PixelSurface> live = new HashSet<PixelSurface>(_document.LiveSurfaces);
            foreach (HistoryEntry entry in Entries.Concat(Snapshots))
            {
                entry.State.ReleaseCache();
                foreach (PixelSurface surface in entry.State.Surfaces)
                    if (!live.Contains(surface))
                        surface.Dispose();
            }
        }
    }
}
