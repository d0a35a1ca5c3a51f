/*
 * Holds one instance of every tool and tracks which tool is active, how tools are grouped on the
 * toolbar and which single-letter keys select them. The constructor builds all tools from
 * ToolRegistry, keys them by id and creates default groups from the registry layout. Select is the
 * single path for switching tools: it deactivates the old tool, records it, updates the owning
 * group and activates the new one. ApplyLayout rebuilds Groups from saved settings, and
 * HandleShortcut turns letter keys into Select calls over those groups.
 */
using Avalonia.Input;
using VelveVik.PhotoEditor.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>
    /// A toolbar slot whose tools share one button; Current is the tool the button shows. An empty
    /// tool list throws in the constructor.
    /// </summary>
    public sealed class ToolGroup
    {
        public ToolGroup(string name, IEnumerable<ToolBase> tools)
        {
            Name = name;
            Tools = tools.ToList();
            Current = Tools[0];
        }

        public string Name { get; }
        public List<ToolBase> Tools { get; }
        public ToolBase Current { get; set; }
    }

    public sealed class ToolManager
    {
        private readonly Dictionary<ToolId, ToolBase> _tools = new();

        public ToolManager(IEditorHost host)
        {
            foreach (var tool in ToolRegistry.CreateAll(host))
            {
                // A later tool with an already registered id replaces the earlier one.
                _tools[tool.Id] = tool;
            }

            DefaultGroups = ToolRegistry.DefaultLayout.Select(g => new ToolGroup(g.Item1, g.Item2.Select(id => _tools[id]))).ToList();
            // A new list, but the ToolGroup objects are the default ones, so Select changing
            // Current also changes DefaultGroups until ApplyLayout replaces Groups.
            Groups = DefaultGroups.ToList();
            Active = _tools[ToolId.Move];
        }

        public IReadOnlyList<ToolGroup> DefaultGroups { get; }
        public List<ToolGroup> Groups { get; private set; }
        public ToolBase Active { get; private set; }
        public ToolBase Previous { get; private set; }
        public event Action ActiveChanged;

        public IEnumerable<ToolBase> All => _tools.Values;
        public ToolBase Get(ToolId id) => _tools[id];
        /// <summary>
        /// Throws when no registered tool is of type T.
        /// </summary>
        public T Get<T>() where T : ToolBase => _tools.Values.OfType<T>().First();
        public static char? GetShortcut(ToolId id) => ToolRegistry.Shortcuts.TryGetValue(id, out char ch) ? ch : null;

        public ToolGroup FindGroup(ToolBase tool) => Groups.FirstOrDefault(g => g.Tools.Contains(tool));

        public void Select(ToolId id)
        {
            Select(_tools[id]);
        }

        /// <summary>
        /// The steps run in this order so the old tool is deactivated before Previous and Active
        /// move on and the new tool is activated after its group shows it.
        /// </summary>
        public void Select(ToolBase tool)
        {
            if (tool == Active)
            {
                return;
            }

            Active.Deactivate();
            Previous = Active;
            Active = tool;
            var g = FindGroup(tool);
            if (g != null)
            {
                g.Current = tool;
            }

            tool.Activate();
            ActiveChanged?.Invoke();
        }

        public void ApplyLayout(EditorSettings settings)
        {
            if (settings.Toolbar.Count == 0 && settings.HiddenTools.Count == 0)
            {
                // With nothing customised, fresh groups are built so Current resets to each
                // group's first tool.
                Groups = DefaultGroups.Select(g => new ToolGroup(g.Name, g.Tools)).ToList();
                return;
            }

            var groups = new List<ToolGroup>();
            var used = new HashSet<ToolId>();
            // Without a saved toolbar, the default grouping is used by tool name so hidden tools
            // can still be filtered out.
            var layout = settings.Toolbar.Count > 0
                ? settings.Toolbar
                : DefaultGroups.Select(g => new ToolbarGroupLayout
                {
                    Tools = g.Tools.Select(t => t.Id.ToString()).ToList()
                });
            foreach (var g in layout)
            {
                var tools = new List<ToolBase>();
                foreach (var name in g.Tools)
                {
                    // Unknown names are skipped, and used.Add keeps a tool that is listed twice in
                    // only its first slot.
                    if (Enum.TryParse<ToolId>(name, out var id) && _tools.TryGetValue(id, out var tool) && used.Add(id) && !settings.HiddenTools.Contains(name))
                    {
                        tools.Add(tool);
                    }
                }

                if (tools.Count > 0)
                {
                    // The group takes the name of its first tool; the saved group's name is not
                    // read.
                    groups.Add(new ToolGroup(tools[0].Name, tools));
                }
            }

            // Remaining unlisted, unhidden tools join the first group holding any tool from their
            // default group, or a new group named after it. For example, if only Brush is listed
            // and Pencil shares its default group, Pencil is appended to Brush's group.
            foreach (var g in DefaultGroups)
            {
                foreach (var t in g.Tools.Where(t => !used.Contains(t.Id) && !settings.HiddenTools.Contains(t.Id.ToString())))
                {
                    var target = groups.FirstOrDefault(x => x.Tools.Any(tt => g.Tools.Contains(tt)));
                    if (target != null)
                    {
                        target.Tools.Add(t);
                    }
                    else
                    {
                        groups.Add(new ToolGroup(g.Name, new[] { t }));
                    }
                }
            }

            Groups = groups;
        }

        public bool HandleShortcut(Key key, KeyModifiers modifiers)
        {
            // Let Ctrl/Alt chords through to other handlers so we never eat a shortcut meant for them.
            if (modifiers.HasFlag(KeyModifiers.Control) || modifiers.HasFlag(KeyModifiers.Alt))
            {
                return false;
            }

            if (key < Key.A || key > Key.Z)
            {
                return false;
            }

            // Key.A through Key.Z are consecutive, so Key.C gives 'C'.
            char letter = (char)('A' + (key - Key.A));
            var matching = Groups.Where(g => g.Tools.Any(t => GetShortcut(t.Id) == letter)).ToList();
            if (matching.Count == 0)
            {
                return false;
            }

            var current = FindGroup(Active);
            // Shift cycles through the current group's tools with this letter; if Active lacks the
            // letter, IndexOf is -1 and the first one is chosen. With [Brush, Pencil] and Pencil
            // active, (1 + 1) % 2 selects Brush.
            if (modifiers.HasFlag(KeyModifiers.Shift) && current != null && matching.Contains(current))
            {
                var inGroup = current.Tools.Where(t => GetShortcut(t.Id) == letter).ToList();
                int i = inGroup.IndexOf(Active);
                Select(inGroup[(i + 1) % inGroup.Count]);
                return true;
            }

            // The current group wins when it has the letter, otherwise the first matching group;
            // within it, its shown tool is kept if it has the letter.
            var target = matching.Contains(current) ? current : matching[0];
            var tool = GetShortcut(target.Current.Id) == letter ? target.Current : target.Tools.First(t => GetShortcut(t.Id) == letter);
            Select(tool);
            return true;
        }
    }
}
