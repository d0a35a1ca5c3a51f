/*
 * Owns every editor tool, arranged in groups with a section number each, and tracks the single
 * active tool, which starts as the pencil. Selecting a tool deactivates the old one and commits
 * floating content unless the new tool is the move tool. It then makes the new tool its group's
 * current one, activates it and raises ActiveChanged. Shortcut keys cycle through every tool bound
 * to the same key.
 */
using Avalonia.Input;
using VelveVik.PixelEditor.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelveVik.PixelEditor.Tools;

public sealed class ToolGroup(int section, params ToolBase[] tools)
{
    public int Section { get; } = section;

    public IReadOnlyList<ToolBase> Tools { get; } = tools;

    /// <summary>
    /// The group starts showing its first tool, so every group needs at least one.
    /// </summary>
    public ToolBase Current { get; set; } = tools[0];
}

public sealed class ToolManager
{
    private readonly PixelEditorWindow _editor;

    public ToolManager(PixelEditorWindow editor)
    {
        _editor = editor;
        Groups =
        [
            new ToolGroup(0, new MoveTool(editor)),
            new ToolGroup(0, new RectSelectTool(editor), new EllipseSelectTool(editor)),
            new ToolGroup(0, new LassoTool(editor), new PolygonLassoTool(editor)),
            new ToolGroup(0, new MagicWandTool(editor)),
            new ToolGroup(1, new PencilTool(editor), new SprayTool(editor)),
            new ToolGroup(1, new EraserTool(editor)),
            new ToolGroup(1, new ShadeTool(editor), new ColorReplaceTool(editor)),
            new ToolGroup(1, new BucketTool(editor), new GradientTool(editor)),
            new ToolGroup(1, new EyedropperTool(editor)),
            new ToolGroup(2, new LineTool(editor), new CurveTool(editor)),
            new ToolGroup(2, new RectangleTool(editor), new EllipseTool(editor), new ContourTool(editor)),
            new ToolGroup(2, new TextTool(editor)),
            new ToolGroup(2, new SliceTool(editor)),
            new ToolGroup(2, new TileStampTool(editor)),
            new ToolGroup(3, new HandTool(editor)),
            new ToolGroup(3, new ZoomTool(editor)),
        ];
        Active = Get(ToolId.Pencil);
    }

    public IReadOnlyList<ToolGroup> Groups { get; }

    public ToolBase Active { get; private set; }

    public IEnumerable<ToolBase> All => Groups.SelectMany(g => g.Tools);

    public event Action? ActiveChanged;

    /// <summary>
    /// First throws when the id is not registered, so callers must pass an id that one of the
    /// groups holds.
    /// </summary>
    public ToolBase Get(ToolId id) => All.First(t => t.Id == id);

    public ToolGroup GroupOf(ToolBase tool) => Groups.First(g => g.Tools.Contains(tool));

    public void Select(ToolId id) => Select(Get(id));

    public void Select(ToolBase tool)
    {
        // Reselecting the active tool returns early, so it is not deactivated and does not lose a
        // stroke in progress.
        if (ReferenceEquals(tool, Active))
        {
            return;
        }

        Active.Deactivate();
        // The move tool keeps floating content so it can go on moving it. Any other tool gets it
        // committed first.
        if (tool is not MoveTool)
        {
            _editor.CommitFloating();
        }

        Active = tool;
        GroupOf(tool).Current = tool;
        tool.Activate();
        ActiveChanged?.Invoke();
    }

    public bool HandleShortcut(Key key, KeyModifiers modifiers)
    {
        // Only a bare key or Shift+key reaches tools, so other modifier combinations are left for
        // other handlers.
        if (modifiers != KeyModifiers.None && modifiers != KeyModifiers.Shift)
        {
            return false;
        }

        List<ToolBase> matches = [.. All.Where(t => t.Shortcut == key)];
        if (matches.Count == 0)
        {
            return false;
        }

        int index = matches.IndexOf(Active);
        // Cycles through the tools sharing the key. If the active tool is not among them, IndexOf
        // gives -1 and the first match is chosen. Otherwise the next match is chosen, wrapping
        // back to the start.
        Select(matches[(index + 1) % matches.Count]);
        return true;
    }
}
