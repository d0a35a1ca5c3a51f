using Avalonia;
using Avalonia.Input;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>Pointer state passed to tools, in document and screen space.</summary>
public sealed class ToolInput
{
    /// <summary>Position in document pixels, floating point.</summary>
    public SKPoint Doc { get; init; }

    /// <summary>Position in screen pixels.</summary>
    public Point Screen { get; init; }

    /// <summary>Whether the left mouse button is pressed.</summary>
    public bool LeftButton { get; init; }

    /// <summary>Whether the right mouse button is pressed.</summary>
    public bool RightButton { get; init; }

    /// <summary>Whether the pointer is pressed.</summary>
    public bool IsPressed { get; init; }

    /// <summary>Pen pressure (0-1), 1 by default.</summary>
    public float Pressure { get; init; } = 1;

    /// <summary>Clicks in the current sequence, 2 flags the second click of a double click.</summary>
    public int ClickCount { get; init; } = 1;

    /// <summary>Held modifier keys.</summary>
    public KeyModifiers Modifiers { get; init; }

    /// <summary>That shift is held.</summary>
    public bool Shift => Modifiers.HasFlag(KeyModifiers.Shift);

    /// <summary>That ctrl is held.</summary>
    public bool Ctrl => Modifiers.HasFlag(KeyModifiers.Control);

    /// <summary>That alt is held.</summary>
    public bool Alt => Modifiers.HasFlag(KeyModifiers.Alt);

    /// <summary>The document space position floored to the pixel the cursor is over, for tools that hit test pixels.</summary>
    public SKPointI DocPixel => new((int)MathF.Floor(Doc.X), (int)MathF.Floor(Doc.Y));
}

/// <summary>
/// Base class for editor tools. Tools with pending work apply it on <see cref="Commit"/> and revert it on
/// <see cref="Cancel"/>; enter and escape trigger these while work is pending.
/// </summary>
public abstract class ToolBase(IEditorHost host)
{
    /// <summary>The tool's identifier.</summary>
    public abstract ToolId Id { get; }

    /// <summary>The display name.</summary>
    public abstract string Name { get; }

    /// <summary>The host app, for committing results, refreshing and messages.</summary>
    protected IEditorHost Host { get; } = host;

    /// <summary>The active document, re-read from the host on each use.</summary>
    protected PhotoDocument? Doc => Host.Document;

    /// <summary>The usage prompt shown while the tool is active.</summary>
    public virtual string Hint => string.Empty;

    /// <summary>The canvas cursor while the tool is active.</summary>
    public virtual ToolCursor Cursor => ToolCursor.Crosshair;

    /// <summary>The radius (document px) of the brush outline the overlay draws around the cursor, 0 for no outline.</summary>
    public virtual float BrushOutlineSize => 0;

    /// <summary>Whether the tool holds uncommitted work.</summary>
    public virtual bool HasPendingOperation => false;

    /// <summary>Called once when the tool becomes active.</summary>
    public virtual void Activate()
    {
    }

    /// <summary>Called when switching away, commits pending work by default.</summary>
    public virtual void Deactivate()
    {
        // Switching tools applies pending work by default rather than dropping it. Subclasses that
        // override this must keep that behavior or commit the work themselves.
        if (HasPendingOperation) { Commit(); }
    }

    /// <summary>Pointer pressed.</summary>
    public virtual void PointerDown(ToolInput input)
    {
    }

    /// <summary>Pointer moved.</summary>
    public virtual void PointerMove(ToolInput input)
    {
    }

    /// <summary>Pointer released.</summary>
    public virtual void PointerUp(ToolInput input)
    {
    }

    /// <summary>Key pressed, base class handles enter/escape commit and cancel, return false for unhandled keys.</summary>
    public virtual bool KeyDown(Key key, KeyModifiers modifiers)
    {
        // Enter and escape are only claimed while work is pending, so with nothing pending they
        // return false and stay free for other handlers.
        if (key == Key.Enter && HasPendingOperation) { Commit(); return true; }
        if (key == Key.Escape && HasPendingOperation) { Cancel(); return true; }
        return false;
    }

    /// <summary>Key released.</summary>
    public virtual bool KeyUp(Key key, KeyModifiers modifiers) => false;

    /// <summary>Applies pending work.</summary>
    public virtual void Commit()
    {
    }

    /// <summary>Reverts pending work.</summary>
    public virtual void Cancel()
    {
    }

    /// <summary>Draws the tool's overlay.</summary>
    public virtual void DrawOverlay(OverlayContext context)
    {
    }

    /// <summary>Puts the tool's options on screen, tools without options leave it empty.</summary>
    public virtual void BuildOptions(OptionsBuilder options)
    {
    }

    /// <summary>Registers the completed operation and refreshes panels.</summary>
    protected void PushHistory(string name)
    {
        // With no open document there is no history to push to, so nothing is recorded and the
        // panels are not refreshed.
        if (Doc == null) { return; }

        Doc.History.Push(name);
        Host.RefreshPanels();
    }

    /// <summary>Whether a document is open.</summary>
    protected bool RequireDocument() => Doc != null;

    /// <summary>Confirms an editable, visible raster layer is active, reporting why not when locked, hidden, or not a pixel layer.</summary>
    protected bool RequireEditableLayer(out RasterLayer? layer)
    {
        // The active layer has to be a raster layer that is both pixel-editable and visible
        // through its parents.
        RasterLayer? active = Doc?.ActiveLayer as RasterLayer;
        if (active != null && active.CanEditPixels && active.IsEffectivelyVisible)
        {
            layer = active;
            return true;
        }

        // Locked is checked before hidden, so a layer that is both locked and hidden reports only
        // the locked message.
        RasterLayer? locked = Doc?.ActiveLayer as RasterLayer;
        if (locked != null && !locked.CanEditPixels)
        {
            Host.ShowMessage(string.Format(Strings.ToolBase_CannotUseLocked, Name));
            layer = null;
            return false;
        }

        RasterLayer? hidden = Doc?.ActiveLayer as RasterLayer;
        if (hidden != null && !hidden.IsEffectivelyVisible)
        {
            Host.ShowMessage(string.Format(Strings.ToolBase_CannotUseHidden, Name));
            layer = null;
            return false;
        }

        // Only a non-raster active layer reaches this message. With no active layer or no
        // document, it fails without any message.
        if (Doc?.ActiveLayer != null)
        {
            Host.ShowMessage(string.Format(Strings.ToolBase_CannotUseNotPixelLayer, Name));
        }

        layer = null;
        return false;
    }

    /// <summary>Snaps the drag to 45 degree increments.</summary>
    protected static SKPoint Constrain45(SKPoint start, SKPoint end)
    {
        SKPoint delta = end - start;
        // Rounds the angle to the nearest multiple of pi/4 and keeps the drag length. For example,
        // a drag of (10, 3) has an angle of about 0.29 rad, which rounds to 0, so it gives (10.44,
        // 0) from the start.
        float angle = MathF.Round(MathF.Atan2(delta.Y, delta.X) / (MathF.PI / 4)) * (MathF.PI / 4);
        float length = delta.Length;
        return start + new SKPoint(MathF.Cos(angle) * length, MathF.Sin(angle) * length);
    }

    /// <summary>Normalized drag rectangle, dragging up left flips corners; square uses the longer axis,
    /// from center anchors at the start point.</summary>
    protected static SKRect DragRect(SKPoint start, SKPoint end, bool square = false, bool fromCenter = false)
    {
        float dx = end.X - start.X;
        float dy = end.Y - start.Y;
        if (square)
        {
            float size = Math.Max(MathF.Abs(dx), MathF.Abs(dy));
            // A zero axis is treated as positive so a square still has size. For example, a drag
            // of (0, -5) becomes (5, -5).
            dx = MathF.Sign(dx == 0 ? 1 : dx) * size;
            dy = MathF.Sign(dy == 0 ? 1 : dy) * size;
        }

        // From center uses the start point as the center with half-extents |dx| and |dy|, so the
        // rectangle is twice the drag size. Otherwise min and max order the corners for a drag in
        // any direction.
        return fromCenter
            ? new SKRect(start.X - MathF.Abs(dx), start.Y - MathF.Abs(dy), start.X + MathF.Abs(dx), start.Y + MathF.Abs(dy))
            : new SKRect(Math.Min(start.X, start.X + dx), Math.Min(start.Y, start.Y + dy), Math.Max(start.X, start.X + dx), Math.Max(start.Y, start.Y + dy));
    }
}
