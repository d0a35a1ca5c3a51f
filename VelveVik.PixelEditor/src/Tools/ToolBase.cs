/*
 * Base class for editor tools, holding their fixed identity and giving pointer, key, lifecycle,
 * overlay and options hooks that default to doing nothing. Deactivation defaults to Cancel.
 * Subclasses get shared access to the editor, its settings and the current sprite, plus point
 * helpers. These snap to the grid and nearby guides, or lock a drag to fixed slopes or a square.
 */
using Avalonia.Input;
using SkiaSharp;
using VelveVik.PixelEditor.UI;
using System;
using System.Linq;

namespace VelveVik.PixelEditor.Tools;

public abstract class ToolBase(PixelEditorWindow editor, ToolId id, string name, string hint, string icon, Key shortcut)
{
    protected PixelEditorWindow Editor { get; } = editor;

    protected EditorSettings Settings => Editor.Settings;

    protected Core.Sprite? Sprite => Editor.Sprite;

    public ToolId Id { get; } = id;

    public string Name { get; } = name;

    public string Hint { get; } = hint;

    public string Icon { get; } = icon;

    public Key Shortcut { get; } = shortcut;

    public virtual StandardCursorType Cursor => StandardCursorType.Cross;

    public virtual SKPointI[]? PreviewTip => null;

    public virtual bool HasPendingEdit => false;

    public virtual void Down(ToolPointer p) { }

    public virtual void Move(ToolPointer p) { }

    public virtual void Up(ToolPointer p) { }

    public virtual void Hover(ToolPointer p) { }

    public virtual bool DoubleClick(ToolPointer p) => false;

    public virtual bool KeyDown(Key key, KeyModifiers modifiers) => false;

    public virtual void Cancel() { }

    public virtual void Activate() { }

    /// <summary>
    /// Deactivating cancels by default, so a tool switch mid-stroke throws away a pending edit
    /// unless the tool overrides this.
    /// </summary>
    public virtual void Deactivate() => Cancel();

    public virtual void DrawOverlay(OverlayContext overlay) { }

    public virtual void BuildOptions(OptionsBuilder options) { }

    protected SKPointI SnapToGrid(SKPointI p)
    {
        if (Settings.SnapToGrid)
        {
            // Grid sizes are raised to at least 1 to avoid dividing by zero. Math.Round rounds
            // halves to even by default, so with an 8-pixel grid x = 12 snaps to 16 but x = 4
            // snaps to 0.
            int gridWidth = Math.Max(1, Settings.GridWidth), gridHeight = Math.Max(1, Settings.GridHeight);
            p = new SKPointI((int)Math.Round(p.X / (double)gridWidth) * gridWidth, (int)Math.Round(p.Y / (double)gridHeight) * gridHeight);
        }

        // Guide snapping runs after grid snapping, so a nearby guide wins over the grid point.
        if (Settings.ShowRulers && Editor.View is { } view && view.Guides.Count > 0)
        {
            // The reach is 6 screen pixels turned into sprite pixels, so at zoom 3 a guide pulls
            // from 2 pixels away. Each axis takes the nearest guide within reach, or keeps its own
            // coordinate if none is that close.
            double reach = 6 / view.Zoom;
            Guide? vertical = view.Guides.Where(g => g.Vertical && Math.Abs(g.Position - p.X) <= reach).MinBy(g => Math.Abs(g.Position - p.X));
            Guide? horizontal = view.Guides.Where(g => !g.Vertical && Math.Abs(g.Position - p.Y) <= reach).MinBy(g => Math.Abs(g.Position - p.Y));
            p = new SKPointI(vertical?.Position ?? p.X, horizontal?.Position ?? p.Y);
        }

        return p;
    }

    protected static SKPointI ConstrainAngle(SKPointI from, SKPointI to)
    {
        int dx = to.X - from.X, dy = to.Y - from.Y;
        int ax = Math.Abs(dx), ay = Math.Abs(dy);
        if (ax == 0 && ay == 0)
        {
            return to; // No direction to constrain — keep the zero length rather than snapping to a sector.
        }

        // Absolute deltas put the angle between 0 and 90 degrees, and the signs are added back
        // afterwards. This splits the angles into five sectors: horizontal, a 2:1 slope, diagonal,
        // a 1:2 slope and vertical.
        double angle = Math.Atan2(ay, ax) * 180 / Math.PI;
        int sx = Math.Sign(dx), sy = Math.Sign(dy);
        if (angle < 13.3)
        {
            return new SKPointI(to.X, from.Y);
        }
        if (angle < 35.8)
        {
            // Keeps the x extent and halves it for y, using integer division. From (0,0) to (10,4)
            // the angle is about 21.8 degrees, so the end is (10,5).
            return new SKPointI(from.X + (sx * ax), from.Y + (sy * (ax / 2)));
        }

        if (angle < 54.2)
        {
            return new SKPointI(from.X + (sx * Math.Max(ax, ay)), from.Y + (sy * Math.Max(ax, ay)));
        }

        return angle < 76.7 ? new SKPointI(from.X + (sx * (ay / 2)), from.Y + (sy * ay)) : new SKPointI(from.X, to.Y);
    }

    protected static SKPointI ConstrainSquare(SKPointI from, SKPointI to)
    {
        int dx = to.X - from.X, dy = to.Y - from.Y;
        // The larger extent becomes the side of the square and each sign is kept. From (0,0) to
        // (-3,5) the result is (-5,5), and a zero delta counts as positive.
        int size = Math.Max(Math.Abs(dx), Math.Abs(dy));
        return new SKPointI(from.X + (dx < 0 ? -size : size), from.Y + (dy < 0 ? -size : size));
    }
}
