namespace VelveVik.PixelEditor.Core;

/// <summary>
/// Linear edit history. Each entry holds a full copy-on-write state of the sprite, so undo and
/// redo are instant regardless of what an operation did.
/// </summary>
public sealed class History
{
    private readonly Sprite _sprite;
    private readonly List<(string Name, SpriteState State)> _entries = [];
    private SpriteState? _saved;

    public History(Sprite sprite)
    {
        _sprite = sprite;
    }

    public int MaxStates { get; set; } = 100;
    public long MemoryBudget { get; set; } = 768L << 20;
    public int Count => _entries.Count;
    public int Index { get; private set; } = -1;
    public IEnumerable<string> Names => _entries.Select(e => e.Name);

    /// <summary>
    /// Entry 0 is the starting state, so it can be restored but never undone past.
    /// </summary>
    public bool CanUndo => Index > 0;
    public bool CanRedo => Index < _entries.Count - 1;
    public string? UndoName => CanUndo ? _entries[Index].Name : null;
    public string? RedoName => CanRedo ? _entries[Index + 1].Name : null;
    /// <summary>
    /// The check is by reference: it is modified unless the current snapshot is the exact one
    /// marked saved. MarkModified clears the mark so nothing matches.
    /// </summary>
    public bool IsModified => Index >= 0 && _entries[Index].State != _saved;

    /// <summary>The snapshot at the current position.</summary>
    public object? CurrentState => Index < 0 ? null : _entries[Index].State;

    public event Action? Changed;

    public void Initialize(string name)
    {
        _entries.Clear();
        _entries.Add((name, _sprite.Capture()));
        Index = 0;
        _saved = _entries[0].State;
        Changed?.Invoke();
    }

    public void MarkSaved()
    {
        if (Index >= 0)
        {
            _saved = _entries[Index].State;
        }

        Changed?.Invoke();
    }

    public void MarkModified()
    {
        _saved = null;
    }

    public void Push(string name)
    {
        // A new edit after undo drops the redo branch.
        if (Index < _entries.Count - 1)
        {
            _entries.RemoveRange(Index + 1, _entries.Count - Index - 1);
        }

        _entries.Add((name, _sprite.Capture()));
        Index = _entries.Count - 1;
        Trim();
        Changed?.Invoke();
    }

    private void Trim()
    {
        // At least two entries are always kept, so one undo survives even a zero limit or a single
        // state larger than the budget.
        while (_entries.Count > Math.Max(2, MaxStates))
        {
            _entries.RemoveAt(0);
            Index--;
        }

        // Each step recounts memory; dropping old entries only helps once no later snapshot holds
        // the same buffers.
        while (_entries.Count > 2 && MemoryUse() > MemoryBudget)
        {
            _entries.RemoveAt(0);
            Index--;
        }
    }

    private long MemoryUse()
    {
        var seen = new HashSet<PixelBuffer>();
        long bytes = 0;
        foreach (var (_, state) in _entries)
        {
            foreach (var buffer in state.Buffers())
            {
                // Snapshots share buffers, so each buffer is counted once across the whole
                // history.
                if (seen.Add(buffer)) bytes += buffer.ByteSize;
            }
        }

        return bytes;
    }

    public bool Undo()
    {
        return JumpTo(Index - 1);
    }

    public bool Redo()
    {
        return JumpTo(Index + 1);
    }

    /// <summary>Restores any state in the history.</summary>
    public bool JumpTo(int index)
    {
        if (index < 0 || index >= _entries.Count || index == Index)
        {
            return false;
        }

        Index = index;
        _sprite.Restore(_entries[index].State);
        Changed?.Invoke();
        return true;
    }

    /// <summary>
    /// Throws away changes made since the last push by restoring the current snapshot, keeping the
    /// chosen layer, frame and range. It does not raise Changed.
    /// </summary>
    public void Revert()
    {
        if (Index >= 0)
        {
            // Choosing a layer or frame makes no history step, so the choice is put back after the
            // snapshot's own.
            int layer = _sprite.ActiveLayer?.Id ?? 0, frame = _sprite.ActiveFrame;
            int from = _sprite.RangeFrom, to = _sprite.RangeTo;
            _sprite.Restore(_entries[Index].State);
            _sprite.ActiveLayer = _sprite.FindLayer(layer) ?? _sprite.ActiveLayer;
            _sprite.SetRange(from, to, frame);
        }
    }
}
