/*
 * Defines string keys for the pixel editor's icon set. Each key joins one shared prefix with a
 * lowercase, hyphenated name, so every value has the form "pixel-editor/name". The keys are
 * grouped by the part of the editor they serve, and no two constants in the class share a value.
 */
namespace VelveVik.Icons;

/// <summary>
/// Constants for the Pixel Editor's custom icon set.
/// </summary>
public static class PixelEditorIcons
{
    /// <summary>
    /// Every key below starts with this prefix. Each key is a constant expression, so the compiler
    /// folds the concatenation: Prefix + "rect-select" becomes the literal
    /// "pixel-editor/rect-select". Because the prefix is internal, other assemblies see only the
    /// finished keys. Changing it changes every key at once.
    /// </summary>
    internal const string Prefix = "pixel-editor/";

    // --- Tools ---------------------------------------------------------------------
    public const string Move = Prefix + "move";
    /// <summary>
    /// Public constants are copied into referencing assemblies when those assemblies compile. A
    /// changed value here reaches callers only after they are rebuilt.
    /// </summary>
    public const string RectSelect = Prefix + "rect-select";
    public const string EllipseSelect = Prefix + "ellipse-select";
    public const string Lasso = Prefix + "lasso";
    public const string PolygonLasso = Prefix + "polygon-lasso";
    public const string MagicWand = Prefix + "magic-wand";
    public const string Pencil = Prefix + "pencil";
    public const string Spray = Prefix + "spray";
    public const string Eraser = Prefix + "eraser";
    public const string Shade = Prefix + "shade";
    public const string ColorReplace = Prefix + "color-replace";
    public const string Bucket = Prefix + "bucket";
    public const string Gradient = Prefix + "gradient";
    public const string Eyedropper = Prefix + "eyedropper";
    public const string Line = Prefix + "line";
    public const string Curve = Prefix + "curve";
    public const string Rectangle = Prefix + "rectangle";
    public const string Ellipse = Prefix + "ellipse";
    public const string Contour = Prefix + "contour";
    public const string Text = Prefix + "text";
    public const string Slice = Prefix + "slice";
    public const string Hand = Prefix + "hand";
    public const string Zoom = Prefix + "zoom";

    // --- Generic actions ------------------------------------------------------------
    public const string Eye = Prefix + "eye";
    /// <summary>
    /// Eye and EyeOff are two distinct keys for the shown and hidden states, not one key with a
    /// flag.
    /// </summary>
    public const string EyeOff = Prefix + "eye-off";
    public const string Trash = Prefix + "trash";
    public const string NewLayer = Prefix + "new-layer";
    public const string NewGroup = Prefix + "new-group";
    public const string Folder = Prefix + "folder";
    public const string Duplicate = Prefix + "duplicate";
    public const string MergeDown = Prefix + "merge-down";
    public const string ArrowUp = Prefix + "arrow-up";
    public const string ArrowDown = Prefix + "arrow-down";
    public const string Clipboard = Prefix + "clipboard";
    public const string FlipHorizontal = Prefix + "flip-horizontal";
    public const string FlipVertical = Prefix + "flip-vertical";
    public const string RotateRight = Prefix + "rotate-right";

    // --- Animation --------------------------------------------------------------------
    public const string FrameFirst = Prefix + "frame-first";
    /// <summary>
    /// The frame navigation keys share a "frame-" stem, so FrameFirst above yields
    /// "pixel-editor/frame-first".
    /// </summary>
    public const string FrameLast = Prefix + "frame-last";
    public const string FramePrevious = Prefix + "frame-previous";
    public const string FrameNext = Prefix + "frame-next";
    public const string Play = Prefix + "play";
    public const string Pause = Prefix + "pause";
    public const string NewFrame = Prefix + "new-frame";
    public const string NewEmptyFrame = Prefix + "new-empty-frame";
    public const string Tag = Prefix + "tag";
    public const string OnionSkin = Prefix + "onion-skin";

    // --- Viewport ----------------------------------------------------------------------
    public const string Grid = Prefix + "grid";
    /// <summary>
    /// Grid and PixelGrid are separate values, "pixel-editor/grid" and "pixel-editor/pixel-grid",
    /// even though both names contain "grid".
    /// </summary>
    public const string PixelGrid = Prefix + "pixel-grid";
    public const string SnapToGrid = Prefix + "snap-to-grid";
    public const string SymmetryHorizontal = Prefix + "symmetry-horizontal";
    public const string SymmetryVertical = Prefix + "symmetry-vertical";
    public const string Tiled = Prefix + "tiled";

    // --- Modifiers ---------------------------------------------------------------------
    public const string TipRound = Prefix + "tip-round";
    /// <summary>
    /// Modifier keys are named after the option they qualify. For example, GradientLinear and
    /// GradientRadial stay distinct from the Gradient tool key "pixel-editor/gradient".
    /// </summary>
    public const string TipSquare = Prefix + "tip-square";
    public const string ShapeOutline = Prefix + "shape-outline";
    public const string ShapeFilled = Prefix + "shape-filled";
    public const string SelectNew = Prefix + "select-new";
    public const string SelectAdd = Prefix + "select-add";
    public const string SelectSubtract = Prefix + "select-subtract";
    public const string SelectIntersect = Prefix + "select-intersect";
    public const string GradientLinear = Prefix + "gradient-linear";
    public const string GradientRadial = Prefix + "gradient-radial";

    // --- Toolbar actions ---------------------------------------------------------------
    public const string ImportSheet = Prefix + "import-sheet";
    /// <summary>
    /// ZoomIn and ZoomOut are separate from the Zoom tool key: "pixel-editor/zoom-in" differs from
    /// "pixel-editor/zoom". Likewise, PlayTag differs from Play.
    /// </summary>
    public const string ZoomIn = Prefix + "zoom-in";
    public const string ZoomOut = Prefix + "zoom-out";
    public const string Loop = Prefix + "loop";
    public const string PlayTag = Prefix + "play-tag";

    // --- Layer row ----------------------------------------------------------------------
    public const string Lock = Prefix + "lock";
    /// <summary>
    /// Lock and LockOpen, like Plus and Minus below, are paired keys for the two states or
    /// directions of a control.
    /// </summary>
    public const string LockOpen = Prefix + "lock-open";
    public const string Reference = Prefix + "reference";
    public const string Link = Prefix + "link";
    public const string Plus = Prefix + "plus";
    public const string Minus = Prefix + "minus";
    public const string PanelMenu = Prefix + "panel-menu";

    // --- Palette editor -------------------------------------------------------------------
    public const string Ramp = Prefix + "ramp";
    /// <summary>
    /// SwapColors yields "pixel-editor/swap-colors". The hyphenated form keeps each multi-word name
    /// as a single path segment after the prefix.
    /// </summary>
    public const string SwapColors = Prefix + "swap-colors";

    // --- Disclosure / status chrome ---------------------------------------------------------
    public const string ToolbarExpand = Prefix + "toolbar-expand";
    /// <summary>
    /// Expand and collapse get separate keys, so each state needs its own icon entry.
    /// </summary>
    public const string ToolbarCollapse = Prefix + "toolbar-collapse";
    public const string ChevronDown = Prefix + "chevron-down";
    public const string ChevronRight = Prefix + "chevron-right";
    public const string Close = Prefix + "close";
    public const string Thumbnails = Prefix + "thumbnails";
    /// <summary>
    /// TileStamp ("pixel-editor/tile-stamp") is a different value from Tiled ("pixel-editor/tiled")
    /// in the viewport group. A new key added here keeps the prefix and must use a name not already
    /// taken, so it stays unique.
    /// </summary>
    public const string TileStamp = Prefix + "tile-stamp";
}
