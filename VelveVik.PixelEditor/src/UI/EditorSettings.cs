/*
 * Stores the editor's preferences as indented JSON, with enums written as their names, and
 * rebuilds a usable object from whatever file is found. Load deserializes the file and then runs
 * Normalize, which replaces null collections, drops null dock groups, clamps numbers into ranges
 * and restores empty strings, all before any caller reads a value. Save creates the target folder
 * and writes the current state back. Load and Save both swallow every exception, so an absent or
 * broken file yields defaults and a failed write goes unreported. AddRecentFile keeps the
 * recent-file list newest first.
 */
using VelveVik.HelpersLib;
using VelveVik.PixelEditor.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelveVik.PixelEditor.UI
{
    /// <summary>
    /// One docked group of panels as stored in Panels; Normalize only makes sure its Panels list is
    /// non-null and does not check Selected against that list or bound Height.
    /// </summary>
    public sealed class DockGroupLayout
    {
        public List<string> Panels { get; set; } = new List<string>();
        public string Selected { get; set; }
        public bool Collapsed { get; set; }
        public double Height { get; set; } = 1;
    }

    public sealed class EditorSettings
    {
        /// <summary>
        /// Load and Save share these options so enums round-trip as names; a stored name that
        /// matches no member makes deserialization throw, and Load then returns full defaults.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        public static EditorSettings Load(string path)
        {
            try
            {
                // A null or empty path, or a missing file, skips deserialization and returns a
                // fresh instance without Normalize, whose initializers are already in range.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    // JSON that is the literal null deserializes to null, hence the fallback;
                    // properties absent from the file keep their initializer values, while
                    // explicit nulls overwrite them and are repaired by Normalize.
                    EditorSettings settings = JsonSerializer.Deserialize<EditorSettings>(File.ReadAllText(path), JsonOptions) ?? new EditorSettings();
                    return settings.Normalize();
                }
            }
            catch (Exception)
            {
                // Fall back to defaults when settings are missing or invalid.
            }
            return new EditorSettings();
        }

        /// <summary>
        /// Repairs this instance in place and returns it, so Load can return it in one step; for
        /// example a stored BrushSize of 0 becomes 1, 200 becomes 64, and an Opacity of 0 becomes
        /// 1.
        /// </summary>
        private EditorSettings Normalize()
        {
            RecentFiles ??= new List<string>();
            RecentCommands ??= new List<string>();
            RecentColors ??= new List<uint>();
            Brushes ??= new List<string>();
            AutoSaveMinutes = Math.Clamp(AutoSaveMinutes, 0, 60);
            Shortcuts ??= new Dictionary<string, string>();
            Panels ??= new List<DockGroupLayout>();
            WindowState ??= new WindowState();
            // Null groups must go before the loop below, which would otherwise throw
            // NullReferenceException on group.Panels.
            Panels.RemoveAll(p => p == null);
            foreach (DockGroupLayout group in Panels)
            {
                group.Panels ??= new List<string>();
            }
            BrushSize = Math.Clamp(BrushSize, 1, 64);
            EraserSize = Math.Clamp(EraserSize, 1, 64);
            Opacity = Math.Clamp(Opacity, 1, 100);
            GridWidth = Math.Clamp(GridWidth, 1, 1024);
            GridHeight = Math.Clamp(GridHeight, 1, 1024);
            CheckerSize = Math.Clamp(CheckerSize, 1, 64);
            PixelGridZoom = Math.Clamp(PixelGridZoom, 2, 64);
            OnionPrevious = Math.Clamp(OnionPrevious, 0, 5);
            OnionNext = Math.Clamp(OnionNext, 0, 5);
            OnionOpacity = Math.Clamp(OnionOpacity, 5, 100);
            HistoryStates = Math.Clamp(HistoryStates, 10, 1000);
            // The upper bound comes from Sprite.MaxSize, so the new-sprite dialog cannot start
            // from a size that limit rejects.
            NewWidth = Math.Clamp(NewWidth, 1, Sprite.MaxSize);
            NewHeight = Math.Clamp(NewHeight, 1, Sprite.MaxSize);
            ExportScale = Math.Clamp(ExportScale, 1, 64);
            TimelineCellSize = Math.Clamp(TimelineCellSize, 16, 48);
            TextSize = Math.Clamp(TextSize, 4, 256);
            // The negated comparison also catches NaN, since NaN >= 0 is false, and negative
            // values; either resets to the initializer default, while positive infinity passes
            // unchanged.
            if (!(RightDockWidth >= 0)) RightDockWidth = 290;
            if (!(TimelineHeight >= 0)) TimelineHeight = 196;
            if (string.IsNullOrEmpty(ExportFormat)) ExportFormat = ".png";
            if (string.IsNullOrEmpty(TextFont)) TextFont = "Pixel 5×7";
            return this;
        }

        /// <summary>
        /// An empty path is a no-op; the parent folder is created first because File.WriteAllText
        /// fails when it is missing, and any error is ignored, so callers get no signal of failure.
        /// </summary>
        public void Save(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                File.WriteAllText(path, JsonSerializer.Serialize(this, JsonOptions));
            }
            catch (Exception)
            {
                // Settings persistence is best effort.
            }
        }

        public bool ShowGrid { get; set; }

        public bool ShowRulers { get; set; }

        public bool LockToPalette { get; set; }

        public bool SnapToGrid { get; set; }

        public TiledMode Tiled { get; set; }

        public SymmetryMode Symmetry { get; set; }

        public bool OnionSkin { get; set; }

        public bool OnionTagOnly { get; set; }

        public bool OnionLoop { get; set; }

        public bool ShowPixelGrid { get; set; } = true;

        /// <summary>
        /// Normalize clamps this to 2..64, unlike most sizes here, whose lower bound is 1.
        /// </summary>
        public int PixelGridZoom { get; set; } = 8;

        public int GridWidth { get; set; } = 16;

        public int GridHeight { get; set; } = 16;

        /// <summary>
        /// Colours are kept as hex text; ParseColor turns such text into a packed value, with a
        /// fallback when it does not parse.
        /// </summary>
        public string GridColor { get; set; } = "#00A0FF";

        public int CheckerSize { get; set; } = 8;

        public string CheckerColor1 { get; set; } = "#8C8C8C";

        public string CheckerColor2 { get; set; } = "#A6A6A6";

        public bool ShowSlices { get; set; } = true;

        public int OnionPrevious { get; set; } = 1;

        public int OnionNext { get; set; } = 1;

        public int OnionOpacity { get; set; } = 45;

        public bool OnionTint { get; set; } = true;

        public bool ShowBrushPreview { get; set; } = true;

        public int BrushSize { get; set; } = 1;

        public bool BrushRound { get; set; } = true;

        public int Opacity { get; set; } = 100;

        public Ink Ink { get; set; }

        public BrushPattern Pattern { get; set; }

        public bool PixelPerfect { get; set; } = true;

        public int EraserSize { get; set; } = 1;

        /// <summary>
        /// SprayRadius, SprayDensity and the tolerances are not clamped by Normalize, so any stored
        /// integer reaches the tools.
        /// </summary>
        public int SprayRadius { get; set; } = 8;

        public int SprayDensity { get; set; } = 20;

        public int FillTolerance { get; set; }

        public bool FillContiguous { get; set; } = true;

        public bool FillDiagonal { get; set; }

        public bool FillAllLayers { get; set; }

        public DitherMode GradientDither { get; set; } = DitherMode.Bayer4;

        public bool ShapeFilled { get; set; }

        public bool GradientRadial { get; set; }

        public bool GradientToTransparent { get; set; }

        public SelectionMode SelectionMode { get; set; }

        public int WandTolerance { get; set; }

        public bool WandContiguous { get; set; } = true;

        public bool WandAllLayers { get; set; }

        public bool EyedropperAllLayers { get; set; } = true;

        public string TextFont { get; set; } = "Pixel 5×7";

        public int TextSize { get; set; } = 12;

        public bool TextBold { get; set; }

        public bool TextItalic { get; set; }

        public bool TextAntialias { get; set; }

        public int PreviewZoom { get; set; }

        public int TimelineCellSize { get; set; } = 24;

        public bool TimelineThumbnails { get; set; } = true;

        public bool LoopPlayback { get; set; } = true;

        public bool PlayTagOnly { get; set; } = true;

        public List<string> Brushes { get; set; } = new List<string>();

        /// <summary>
        /// Trimmed to MaxRecentColors by PixelEditorWindow.AddRecentColor, but not on load.
        /// </summary>
        public List<uint> RecentColors { get; set; } = new List<uint>();

        public string Foreground { get; set; } = "#000000";

        public string Background { get; set; } = "#FFFFFF";

        /// <summary>
        /// PixelEditorWindow.AddRecentColor trims the list to this length; RecentColors is not
        /// trimmed to it on load.
        /// </summary>
        public const int MaxRecentColors = 16;

        public int NewWidth { get; set; } = 32;

        public int NewHeight { get; set; } = 32;

        public bool NewTransparent { get; set; } = true;

        public int NewFrames { get; set; } = 1;

        public string NewPalette { get; set; } = string.Empty;

        public List<string> RecentFiles { get; set; } = new List<string>();

        public bool TileEditsShared { get; set; } = true;

        public bool SmoothRotation { get; set; } = true;

        /// <summary>
        /// Clamped to 0..60 by Normalize, so a stored 90 loads as 60 and -1 as 0.
        /// </summary>
        public int AutoSaveMinutes { get; set; } = 2;

        public bool ExportSmoothScale { get; set; }

        public int ExportSplit { get; set; }

        public List<string> RecentCommands { get; set; } = new List<string>();

        public int HistoryStates { get; set; } = 100;

        public string ExportFormat { get; set; } = ".png";

        public int ExportScale { get; set; } = 1;

        public SheetLayout SheetLayout { get; set; }

        public int SheetColumns { get; set; } = 8;

        public int SheetPadding { get; set; }

        public int SheetSpacing { get; set; }

        public bool SheetTrim { get; set; }

        public bool SheetMetadata { get; set; } = true;

        public bool SheetMergeDuplicates { get; set; }

        /// <summary>
        /// After deserialization this uses the default ordinal comparer, so key lookups are
        /// case-sensitive.
        /// </summary>
        public Dictionary<string, string> Shortcuts { get; set; } = new Dictionary<string, string>();

        public List<DockGroupLayout> Panels { get; set; } = new List<DockGroupLayout>();

        public double RightDockWidth { get; set; } = 290;

        public double TimelineHeight { get; set; } = 196;

        public bool RightDockVisible { get; set; } = true;

        public bool TimelineVisible { get; set; } = true;

        public bool ToolbarVisible { get; set; } = true;

        public bool OptionsVisible { get; set; } = true;

        public bool ToolbarTwoColumns { get; set; }

        public bool RememberWindowState { get; set; } = true;

        public WindowState WindowState { get; set; } = new WindowState();

        /// <summary>
        /// Returns fallback whenever Argb.TryParseHex rejects the text, including null or empty
        /// input.
        /// </summary>
        public static uint ParseColor(string text, uint fallback)
        {
            return Argb.TryParseHex(text, out uint color) ? color : fallback;
        }

        /// <summary>
        /// Moves an existing entry to the front, matching paths case-insensitively; for example
        /// adding C:\A.ase to [c:\a.ase, b] gives [C:\A.ase, b], and a 16th entry drops the oldest
        /// so at most 15 remain.
        /// </summary>
        public void AddRecentFile(string path)
        {
            RecentFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
            RecentFiles.Insert(0, path);
            if (RecentFiles.Count > 15) RecentFiles.RemoveRange(15, RecentFiles.Count - 15);
        }
    }
}
