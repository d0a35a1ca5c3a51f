/*
 * Stores the editor's user settings as indented JSON, with enum values written by name. Load reads
 * the file and deserializes it, and Normalize then fills in nulls and clamps ranges. Save writes
 * the whole object back, creating the folder first, and ignores any error. AddRecentFile keeps the
 * recent list newest first and caps it at 15 entries. ParseColor turns the stored hex strings,
 * such as Foreground and GuideColor, into colors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using SkiaSharp;
using VelveVik.Editor.Types;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;

namespace VelveVik.PhotoEditor.UI
{
    /// <summary>
    /// One toolbar group of the saved toolbar layout, as ToolId names.
    /// </summary>
    public sealed class ToolbarGroupLayout
    {
        public List<string> Tools { get; set; } = new List<string>();
    }

    /// <summary>
    /// Every user setting of the editor, kept as JSON at the path the host passes.
    /// </summary>
    public sealed class EditorSettings
    {
        /// <summary>
        /// Load and Save share these options, so an enum such as DefaultResample is written as
        /// "Bicubic" and read back from that same text.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        /// <summary>
        /// Never throws: a null path, a missing file or bad JSON give defaults.
        /// </summary>
        public static EditorSettings Load(string? path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    // The JSON literal null deserializes to null, so a fresh instance is used
                    // instead. Normalize runs on both results, and any exception it throws is
                    // caught below.
                    return (JsonSerializer.Deserialize<EditorSettings>(File.ReadAllText(path), JsonOptions) ?? new EditorSettings()).Normalize();
                }
            }
            catch (Exception)
            {
                // Fall back to defaults when settings are missing or invalid.
            }
            return new EditorSettings();
        }

        private EditorSettings Normalize()
        {
            // An explicit null in the file overrides the initializers.
            Swatches ??= new List<string>();
            RecentFiles ??= new List<string>();
            Shortcuts ??= new Dictionary<string, string>();
            Toolbar ??= new List<ToolbarGroupLayout>();
            HiddenTools ??= new List<string>();
            Panels ??= new List<PanelGroupLayout>();
            WindowState ??= new HelpersLib.WindowState();
            // Null entries are removed before the loop, because otherwise the assignment to
            // group.Tools would throw on them.
            Toolbar.RemoveAll(g => g == null);
            foreach (ToolbarGroupLayout group in Toolbar) group.Tools ??= new List<string>();
            Panels.RemoveAll(p => p == null);
            foreach (PanelGroupLayout group in Panels) group.Panels ??= new List<string>();
            // Out-of-range counts are pulled to the nearest bound. For example, 2 becomes 5 and
            // 5000 becomes 1000.
            HistoryStates = Math.Clamp(HistoryStates, 5, 1000);
            // NaN fails the comparison and falls back as well.
            RightDockWidth = RightDockWidth >= 220 ? Math.Min(RightDockWidth, 600) : 300;
            if (string.IsNullOrEmpty(ExportFormat)) ExportFormat = ".png";
            return this;
        }

        /// <summary>
        /// Best effort; does nothing for a null or empty path.
        /// </summary>
        public void Save(string? path)
        {
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                string? directory = Path.GetDirectoryName(path);
                // A bare file name has no directory part, so no folder is created for it.
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                File.WriteAllText(path, JsonSerializer.Serialize(this, JsonOptions));
            }
            catch (Exception)
            {
                // Settings persistence is best effort.
            }
        }

        /// <summary>
        /// Accepts #RRGGBB and #AARRGGBB; anything else gives the fallback.
        /// </summary>
        public static SKColor ParseColor(string? text, SKColor fallback)
        {
            // A null text short-circuits before TryParseHex and gives the fallback.
            return text != null && ColorMath.TryParseHex(text, out SKColor color) ? color : fallback;
        }

        public void AddRecentFile(string path)
        {
            // The comparison ignores case, so the same path in another casing is stored once, with
            // the new casing at the front. For example, re-adding the entry at index 3 moves it to
            // index 0.
            RecentFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
            RecentFiles.Insert(0, path);
            // Only the oldest entries beyond 15 are dropped. For example, a list of 16 loses its
            // last item.
            if (RecentFiles.Count > 15) RecentFiles.RemoveRange(15, RecentFiles.Count - 15);
        }

        public string Foreground { get; set; } = "#000000";

        public string Background { get; set; } = "#FFFFFF";

        public List<string> Swatches { get; set; } = new List<string>();

        public List<string> RecentFiles { get; set; } = new List<string>();

        public bool RecentTiles { get; set; }

        /// <summary>
        /// Command id to gesture text, only where it differs from the default; "" clears a gesture.
        /// </summary>
        public Dictionary<string, string> Shortcuts { get; set; } = new Dictionary<string, string>();

        public List<ToolbarGroupLayout> Toolbar { get; set; } = new List<ToolbarGroupLayout>();

        public List<string> HiddenTools { get; set; } = new List<string>();

        public bool ToolbarVisible { get; set; } = true;

        public bool OptionsVisible { get; set; } = true;

        public bool RightDockVisible { get; set; } = true;

        public bool ToolbarTwoColumns { get; set; }

        /// <summary>
        /// This default equals the fallback in Normalize, so a missing or invalid width and a fresh
        /// instance give the same dock width.
        /// </summary>
        public double RightDockWidth { get; set; } = 300;

        public List<PanelGroupLayout> Panels { get; set; } = new List<PanelGroupLayout>();

        public bool RememberWindowState { get; set; } = true;

        public HelpersLib.WindowState WindowState { get; set; } = new HelpersLib.WindowState();

        /// <summary>
        /// The default of 50 lies inside the 5 to 1000 range that Normalize enforces.
        /// </summary>
        public int HistoryStates { get; set; } = 50;

        public int CheckerSize { get; set; } = 8;

        public float GridSpacing { get; set; } = 100;

        public int GridSubdivisions { get; set; } = 4;

        public string GuideColor { get; set; } = "#00C8FF";

        public ResampleMethod DefaultResample { get; set; } = ResampleMethod.Bicubic;

        public bool ShowGrid { get; set; }

        public bool ShowGuides { get; set; } = true;

        public bool ShowSlices { get; set; } = true;

        public bool ShowNotes { get; set; } = true;

        public bool ShowCount { get; set; } = true;

        public bool ShowPixelGrid { get; set; } = true;

        public bool ShowRulers { get; set; }

        public bool ShowSelectionEdges { get; set; } = true;

        public bool Snap { get; set; } = true;

        public bool SnapToGuides { get; set; } = true;

        public bool SnapToGrid { get; set; }

        public bool SnapToDocument { get; set; } = true;

        public bool LockGuides { get; set; }

        public bool MoveAutoSelect { get; set; }

        public bool MoveAutoSelectGroups { get; set; }

        public bool MoveShowTransformControls { get; set; }

        public string ExportFormat { get; set; } = ".png";

        public int ExportJpegQuality { get; set; } = 90;

        public int ExportWebPQuality { get; set; } = 90;

        public bool ExportWebPLossless { get; set; }
    }
}
