/*
 * Holds one open image: its size, a layer tree under a root group, the current and previous
 * selection, alpha channels, guides, notes, counts, samplers, slices, paths and the undo history.
 * Structural edits update the active layer and selected ids, then raise StructureChanged; repaints
 * go out through Invalidated with an optional rectangle. CaptureState freezes the shared surfaces
 * and snapshots the rest into a DocumentState. RestoreState rebuilds the document from a state,
 * either sharing its frozen surfaces for history steps or copying them all. Dispose releases the
 * history, then each distinct live surface.
 */
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
namespace VelveVik.PhotoEditor.Core;
public sealed class PhotoDocument : IDisposable
{
    static int _untitledCounter;
    /// <summary>
    /// Starts with no layer unless addBackgroundLayer: then an opaque background colour gives a
    /// locked "Background" layer, a transparent one an ordinary empty layer.
    /// </summary>
    public PhotoDocument(int width, int height, float resolution = 300, bool addBackgroundLayer = false, SKColor? background = null)
    {
        Width = width;
        Height = height;
        Resolution = resolution;
        Root = new GroupLayer(Strings.LayerNames_LayerSet1);
        Channels = new List<AlphaChannel>();
        Guides = new List<Guide>();
        Notes = new List<NoteItem>();
        Counts = new List<CountItem>();
        // One count group exists from the start, so ActiveCountGroup, which starts at 0, indexes a
        // real group.
        CountGroups = new List<CountGroup> { new CountGroup() };
        History = new History(this);
        SelectedLayerIds = new HashSet<int>();
        if (addBackgroundLayer)
        {
            SKColor fill = background ?? SKColors.White;
            // Only a fill with alpha 255 yields a background layer with position and transparency
            // locks; any lower alpha gives an ordinary unlocked layer.
            bool opaque = fill.Alpha == 255;
            // A transparent start gets the name the next new layer would get, "Layer 1".
            var layer = new RasterLayer(opaque ? Strings.LayerNames_Background : string.Format(Strings.EditorCommands_LayerNumber, 1), PixelSurface.CreateColor(width, height, fill))
            {
                IsBackground = opaque,
                LockPosition = opaque,
                LockTransparency = opaque
            };
            Root.Add(layer);
            ActiveLayer = layer;
        }
    }

    public int Width { get; private set; }
    public int Height { get; private set; }
    public SKRectI Bounds => new SKRectI(0, 0, Width, Height);
    public float Resolution { get; set; }
    public GroupLayer Root { get; private set; }
    public Layer ActiveLayer { get; set; }
    public HashSet<int> SelectedLayerIds { get; }
    public bool EditingMask { get; set; }
    public PixelSurface Selection { get; private set; }
    public PixelSurface LastSelection { get; private set; }
    public bool QuickMask { get; set; }
    public ChannelView ChannelView { get; set; } = ChannelView.Composite;
    public List<AlphaChannel> Channels { get; private set; }
    public AlphaChannel ActiveChannel { get; set; }
    public List<Guide> Guides { get; private set; }
    public List<NoteItem> Notes { get; private set; }
    public List<CountItem> Counts { get; private set; }
    public List<CountGroup> CountGroups { get; private set; }
    public int ActiveCountGroup { get; set; }
    public List<ColorSamplerPoint> Samplers { get; private set; } = new();
    public List<SliceItem> Slices { get; private set; } = new();
    public List<NamedPath> Paths { get; private set; } = new();
    public VectorPath WorkPath { get; set; }
    public NamedPath ActivePath { get; set; }
    public string FilePath { get; set; }
    public string Title { get; set; }
    public bool IsDirty { get; set; }
    public History History { get; }

    public event Action<SKRectI?> Invalidated;
    public event Action StructureChanged;

    public void Invalidate(SKRectI? area = null) => Invalidated?.Invoke(area);
    public void NotifyStructureChanged() => StructureChanged?.Invoke();

    // ----- layer tree helpers -----

    public IEnumerable<Layer> AllLayers => Root.Descendants();

    /// <summary>
    /// Searches every descendant in turn and returns null when no layer has the id.
    /// </summary>
    public Layer FindLayer(int id) => Root.Descendants().FirstOrDefault(l => l.Id == id);

    public IEnumerable<Layer> SelectedLayers
    {
        get
        {
            // Layers follow tree order. The active layer is appended if its id is not selected, so
            // the result is never empty while a layer is active.
            var list = Root.Descendants().Where(l => SelectedLayerIds.Contains(l.Id)).ToList();
            if (ActiveLayer != null && !list.Contains(ActiveLayer)) list.Add(ActiveLayer);
            return list;
        }
    }

    /// <summary>Selected layers plus their links; linked layers move/transform together.</summary>
    public List<Layer> GetMoveTargets()
    {
        var selected = SelectedLayers.ToList();
        // Any layer sharing a non-zero LinkId with a selected layer joins the targets; LinkId 0
        // means unlinked.
        var links = selected.Where(l => l.LinkId != 0).Select(l => l.LinkId).ToHashSet();
        var targets = AllLayers.Where(l => selected.Contains(l) || (l.LinkId != 0 && links.Contains(l.LinkId))).ToList();
        // Moving a group carries its descendants; avoid double-transforming nested children.
        return targets.Where(l => !targets.Any(o => o != l && IsDescendant(l, o))).ToList();
    }

    public void SetSelection(PixelSurface selection)
    {
        // A mask with nothing selected is stored as null, so HasSelection means a non-empty
        // selection. The old selection moves to LastSelection only when there was one, so
        // deselecting twice keeps it.
        if (selection != null && MaskOps.IsEmpty(selection)) selection = null;
        if (Selection != null) LastSelection = Selection;
        Selection = selection;
        NotifyStructureChanged();
    }

    /// <summary>Replaces the selection without undo bookkeeping (live patch preview).</summary>
    public void SetSelectionLive(PixelSurface selection) => Selection = selection;

    public bool HasSelection => Selection != null;
    /// <summary>
    /// With no selection every pixel counts fully (1) and the bounds are the whole document, so
    /// callers need no null check.
    /// </summary>
    public float SelectionAt(int x, int y) => Selection == null ? 1f : MaskOps.Get(Selection, x, y) / 255f;
    public SKRectI SelectionBounds => Selection == null ? Bounds : MaskOps.GetBounds(Selection);

    public void AddLayer(Layer layer, Layer above = null)
    {
        // The new layer goes inside the active layer only when that is an expanded, empty group
        // and no anchor was passed. Otherwise it goes into the anchor's parent (or the root) just
        // above the anchor, or at the end when the anchor is null or not in that group. Example:
        // an active root child at index 2 places the new layer at index 3.
        var target = above ?? ActiveLayer;
        GroupLayer group = (target as GroupLayer is { Expanded: true } g && above is null && g.Children.Count == 0)
            ? g : (target?.Parent ?? Root);
        int index = target != null && target.Parent == group ? group.Children.IndexOf(target) + 1 : group.Children.Count;
        group.Add(layer, index);
        ActiveLayer = layer;
        // The new layer becomes the only selected one, and mask editing is switched off.
        SelectedLayerIds.Clear();
        SelectedLayerIds.Add(layer.Id);
        EditingMask = false;
        NotifyStructureChanged();
    }

    public void RemoveLayer(Layer layer)
    {
        var group = layer.Parent;
        if (group == null) return;
        // The index is read before removal so the layer below can become active. Removing index 0
        // of [A,B,C] clamps -1 to 0 and activates B.
        int index = group.Children.IndexOf(layer);
        group.Remove(layer);
        // This runs only when the removed layer or something inside it was active. An emptied
        // group becomes active itself, while an emptied root leaves no active layer.
        if (ActiveLayer == layer || (ActiveLayer != null && IsDescendant(ActiveLayer, layer)))
            ActiveLayer = group.Children.Count > 0 ? group.Children[Math.Clamp(index - 1, 0, group.Children.Count - 1)]
                : (group == Root ? Root.Children.LastOrDefault() : group);
        SelectedLayerIds.Remove(layer.Id);
        NotifyStructureChanged();
    }

    public static bool IsDescendant(Layer layer, Layer ancestor)
    {
        for (var p = layer.Parent; p != null; p = p.Parent)
            if (p == ancestor) return true;
        return false;
    }

    /// <summary>Layers top-to-bottom with nesting depth, for the layer panel.</summary>
    public List<(Layer Layer, int Depth)> GetLayerListTopDown()
    {
        var result = new List<(Layer, int)>();
        void Walk(GroupLayer group, int depth)
        {
            // Walking children from the last index lists the top layer first, since the panel
            // order is top-down. Collapsed groups are listed, but their children are skipped.
            for (int i = group.Children.Count - 1; i >= 0; i--)
            {
                var layer = group.Children[i];
                result.Add((layer, depth));
                if (layer is GroupLayer child && child.Expanded) Walk(child, depth + 1);
            }
        }
        Walk(Root, 0);
        return result;
    }

    public void ResizeCanvas(int width, int height)
    {
        // Sizes are floored at 1; only Width and Height change here, and no layer surface is
        // resized.
        Width = Math.Max(1, width);
        Height = Math.Max(1, height);
    }

    // ----- snapshot / restore (history) -----

    public DocumentState CaptureState()
    {
        // Every surface under the root, the selection and each channel mask is frozen first, so
        // the snapshot can share them and later edits clone before writing.
        foreach (var s in Root.Surfaces) s.Freeze();
        Selection?.Freeze();
        foreach (var c in Channels) c.Mask.Freeze();
        // CloneShared keeps the layer ids and shares the surfaces. The selection is stored by
        // reference, guides as a new list of the same items, and the other lists as cloned items.
        // ActiveLayerId -1 marks no active layer.
        return new DocumentState
        {
            Width = Width, Height = Height, Resolution = Resolution,
            Root = (GroupLayer)Root.CloneShared(),
            ActiveLayerId = ActiveLayer?.Id ?? -1,
            EditingMask = EditingMask,
            Selection = Selection,
            Channels = Channels.Select(c => c.Clone()).ToList(),
            Guides = Guides.ToList(),
            Notes = Notes.Select(n => n.Clone()).ToList(),
            Counts = Counts.Select(c => c.Clone()).ToList(),
            CountGroups = CountGroups.Select(c => c.Clone()).ToList(),
            Samplers = Samplers.Select(s => s.Clone()).ToList(),
            Slices = Slices.Select(s => s.Clone()).ToList(),
            Paths = Paths.Select(p => p.Clone()).ToList(),
            WorkPath = WorkPath?.Clone()
        };
    }

    /// <summary>
    /// With copySurfaces every surface, mask, selection and channel is copied, so the document
    /// shares nothing writable with the state (a worker copy, a duplicate, a revert). Otherwise,
    /// as for history navigation, the state's frozen surfaces are shared and cloned on write.
    /// </summary>
    public void RestoreState(DocumentState state, bool copySurfaces = false, bool isHistoryNavigation = false)
    {
        // A history step must keep sharing the stored state's surfaces, never copy them.
        copySurfaces &= !isHistoryNavigation;
        // The active path is remembered by name, or as the work path, because the path objects
        // below are replaced by clones.
        string activePathName = ActivePath?.Name;
        bool activePathWasWorkPath = ActivePath != null && WorkPath != null && ReferenceEquals(ActivePath.Path, WorkPath);
        Width = state.Width;
        Height = state.Height;
        Resolution = state.Resolution;
        // When copying, CloneDetached gives owned surfaces but keeps layer ids, which the
        // ActiveLayerId lookup needs.
        Root = (GroupLayer)(copySurfaces ? state.Root.CloneDetached() : state.Root.CloneShared());
        // Falls back to the top root child when the stored id is -1 or no longer found.
        ActiveLayer = FindLayer(state.ActiveLayerId) ?? Root.Children.LastOrDefault();
        SelectedLayerIds.Clear();
        if (ActiveLayer != null) SelectedLayerIds.Add(ActiveLayer.Id);
        // Mask editing is kept only if the restored active layer has a mask.
        EditingMask = state.EditingMask && ActiveLayer?.Mask != null;
        Selection = copySurfaces ? state.Selection?.Clone() : state.Selection;
        // Copies build new AlphaChannel objects with cloned masks, while shared restores use
        // AlphaChannel.Clone.
        Channels = state.Channels.Select(c => copySurfaces ? new AlphaChannel(c.Name, c.Mask.Clone()) { Visible = c.Visible } : c.Clone()).ToList();
        ActiveChannel = null;
        Guides = state.Guides.ToList();
        Notes = state.Notes.Select(n => n.Clone()).ToList();
        Counts = state.Counts.Select(c => c.Clone()).ToList();
        CountGroups = state.CountGroups.Select(c => c.Clone()).ToList();
        Samplers = state.Samplers.Select(s => s.Clone()).ToList();
        Slices = state.Slices.Select(s => s.Clone()).ToList();
        Paths = state.Paths.Select(p => p.Clone()).ToList();
        WorkPath = state.WorkPath?.Clone();
        // A work path that was active is wrapped around the new WorkPath clone; otherwise the
        // active path is looked up by name, and is null when none matches.
        ActivePath = activePathWasWorkPath && WorkPath != null
            ? new NamedPath(Strings.PathNames_WorkPath, WorkPath)
            : Paths.FirstOrDefault(p => p.Name == activePathName);
        // Both events fire only after every field is set, and Invalidate passes no area.
        NotifyStructureChanged();
        Invalidate();
    }

    /// <summary>All surfaces referenced by the current state.</summary>
    public IEnumerable<PixelSurface> LiveSurfaces
    {
        get
        {
            // A surface may be reached more than once here, which is why Dispose applies Distinct.
            // LastSelection is included so it is released with the document.
            foreach (var s in Root.Surfaces) yield return s;
            if (Selection != null) yield return Selection;
            if (LastSelection != null) yield return LastSelection;
            foreach (var c in Channels) yield return c.Mask;
        }
    }

    // ----- convenience setters used by structural layer editing -----

    public void ReplaceRoot(GroupLayer root)
    {
        // The top child of the new root becomes active and the only selected layer; selection,
        // channels and history are untouched.
        Root = root;
        ActiveLayer = root.Children.LastOrDefault();
        SelectedLayerIds.Clear();
        if (ActiveLayer != null) SelectedLayerIds.Add(ActiveLayer.Id);
        NotifyStructureChanged();
    }

    /// <summary>
    /// Shows the file name once a path is set, else the title, with an asterisk appended while
    /// IsDirty is set.
    /// </summary>
    public string DisplayName => string.Concat(FilePath != null ? Path.GetFileName(FilePath) : Title,
        IsDirty ? "*" : string.Empty);

    public void Dispose()
    {
        // History surfaces are released first, then each distinct surface still referenced by the
        // document.
        History.DisposeAll();
        foreach (var surface in LiveSurfaces.Distinct()) surface.Dispose();
    }
}
