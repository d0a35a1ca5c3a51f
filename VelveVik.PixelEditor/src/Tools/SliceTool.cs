using Avalonia.Input;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.UI;
using VelveVik.PixelEditor.UI.Dialogs;
using SkiaSharp;
using Strings = VelveVik.PixelEditor.Localization.Strings;

namespace VelveVik.PixelEditor.Tools;

/// <summary>
/// The Slices tool — draws, selects and edits the named cells of the spritesheet, in pixels of the sprite, which is what is exported.
///
/// <para>
/// Dragging over empty canvas creates one; pressing over an existing one selects and moves it. The selected one can be deleted, given another color and
/// given exact X/Y/W/H, and double-clicking opens its properties dialog.
/// </para>
///
/// <para>
/// Every change is recorded in the history through Editor.Commit after it is done.
/// </para>
/// </summary>
public sealed class SliceTool(PixelEditorWindow editor) : ToolBase(editor, ToolId.Slice, Strings.Tool_Slice, Strings.Tool_Slice_Hint, "pixel-editor/slice", Key.C)
{
    /// <summary>The selected one — the same instance that is in the sprite, or render and edits miss it.</summary>
    public Slice? Selected { get; private set; }

    private SKPointI _start;
    private SKPointI _end;
    private bool _creating;
    private bool _moving;
    private SKPointI _moveOffset;

    /// <summary>The normalized rectangle that is being created, in pixels of the sprite (the two corners define it, in one order or the other).</summary>
    private SKRectI Box => new(Math.Min(_start.X, _end.X), Math.Min(_start.Y, _end.Y), Math.Max(_start.X, _end.X), Math.Max(_start.Y, _end.Y));

    public override void Down(ToolPointer p)
    {
        if (Sprite == null)
        {
            return;
        }

        // The one on top — the last one in the list, since they are drawn in order
        if (Sprite.Slices.LastOrDefault(s => s.Bounds.Contains(p.X, p.Y)) is { } hit)
        {
            Selected = hit;
            _moving = true;
            // The offset from the slice's corner keeps the slice from jumping to the pointer when
            // it is grabbed.
            _moveOffset = new SKPointI(p.X - hit.Bounds.Left, p.Y - hit.Bounds.Top);
            Editor.RefreshOptions();
        }
        else
        {
            Selected = null;
            // Creation uses the rounded position, so a slice edge falls on the nearest pixel
            // boundary rather than the pixel the pointer is in.
            _start = _end = SnapToGrid(new SKPointI((int)Math.Round(p.Fx), (int)Math.Round(p.Fy)));
            _creating = true;
        }

        Editor.InvalidateOverlay();
    }

    public override void Move(ToolPointer p)
    {
        if (_creating)
        {
            _end = SnapToGrid(new SKPointI((int)Math.Round(p.Fx), (int)Math.Round(p.Fy)));
            Editor.SetStatus($"{Box.Width} × {Box.Height} px");
        }
        else if (_moving && Selected != null)
        {
            var o = SnapToGrid(new SKPointI(p.X - _moveOffset.X, p.Y - _moveOffset.Y));
            // The size stays the same while moving; only the corner follows the pointer, snapped
            // to the grid.
            Selected.Bounds = SKRectI.Create(o.X, o.Y, Selected.Bounds.Width, Selected.Bounds.Height);
        }

        Editor.InvalidateOverlay();
    }

    public override void Up(ToolPointer p)
    {
        if (Sprite == null)
        {
            return;
        }

        if (_creating)
        {
            _creating = false;
            Editor.SetStatus(null);

            var box = Box;
            // A box that ends up wholly outside the sprite, or with no width or height, creates
            // nothing.
            box.Intersect(Sprite.Bounds); // Created beyond the sprite, it is cut at it — an outside rectangle does not make sense in the export.

            if (box.Width > 0 && box.Height > 0)
            {
                // The default name uses the count plus 1, so after a deletion it can repeat a name
                // that is still in use.
                Selected = new Slice { Name = string.Format(Strings.Slice_DefaultName, Sprite.Slices.Count + 1), Bounds = box };
                Sprite.Slices.Add(Selected);
                Editor.Commit(Strings.History_NewSlice);
                Editor.RefreshOptions();
            }
        }
        else if (_moving)
        {
            _moving = false;
            // A press with no movement still records a move in the history.
            Editor.Commit(Strings.History_MoveSlice);
        }

        Editor.InvalidateOverlay();
    }

    /// <summary>Double-clicking with the tool opens the properties of the selected slice.</summary>
    public override bool DoubleClick(ToolPointer p)
    {
        if (Sprite == null || Selected == null)
        {
            return false;
        }

        Rename();
        return true;
    }

    private async void Rename()
    {
        if (Sprite == null || Selected == null)
        {
            return;
        }

        // The dialog edits the slice in place, so the overlay is redrawn even when it is
        // cancelled.
        bool done = await SliceDialog.ShowAsync(Editor, Selected); // Rename + color + X/Y/W/H
        if (done)
        {
            Editor.RefreshOptions();
        }

        Editor.InvalidateOverlay();
    }

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        if ((key == Key.Delete || key == Key.Back) && Selected != null && Sprite != null)
        {
            // Backspace deletes as well as Delete; the key is only consumed when a slice is
            // selected.
            Sprite.Slices.Remove(Selected);
            Selected = null;
            Editor.Commit(Strings.History_DeleteSlice);
            Editor.RefreshOptions();
            return true;
        }

        return false;
    }

    public override void Cancel()
    {
        _creating = false;
        _moving = false;
    }

    /// <summary>
    /// A selected slice that is no longer in the sprite (after an undo, for example) is cleared, so the options and dialogs do not act on one that is gone.
    /// </summary>
    public override void Activate()
    {
        if (Selected is not null && Sprite?.Slices.Contains(Selected) != true)
        {
            Selected = null;
        }
    }

    public override void DrawOverlay(OverlayContext overlay)
    {
        if (Sprite == null)
        {
            return;
        }

        if (Selected is not null && !Sprite.Slices.Contains(Selected))
        {
            // After an undo, the sprite may hold new instances; the selection is found again by
            // name, or cleared if none matches.
            Selected = Sprite.Slices.FirstOrDefault(s => s.Name == Selected.Name);
        }

        // When the slices are hidden, they are still drawn here as outlines so there is something to pick.
        if (!Settings.ShowSlices)
        {
            foreach (var slice in Sprite.Slices)
            {
                overlay.Slice(slice, false);
            }
        }

        if (Selected != null)
        {
            overlay.Slice(Selected, true);
        }

        if (_creating)
        {
            overlay.RectOutline(Box);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // The selected slice's X/Y/W/H are editable: the size is clamped to at least one pixel, which is the smallest a slice can have.
        if (Selected is not { } slice)
        {
            options.Label(Strings.Options_SliceHint);
            return;
        }

        options.Label(slice.Name);
        options.Separator();
        // X and Y start at 0 here, unlike MoveTool, since a slice outside the sprite would not be
        // exported.
        options.Number("X", 0, 8192, slice.Bounds.Left, v => Change(b => SKRectI.Create(v, b.Top, b.Width, b.Height)), null);
        options.Number("Y", 0, 8192, slice.Bounds.Top, v => Change(b => SKRectI.Create(b.Left, v, b.Width, b.Height)), null);
        options.Number(Strings.Options_Width, 1, 8192, slice.Bounds.Width, v => Change(b => SKRectI.Create(b.Left, b.Top, v, b.Height)), null);
        options.Number(Strings.Options_Height, 1, 8192, slice.Bounds.Height, v => Change(b => SKRectI.Create(b.Left, b.Top, b.Width, v)), null);

        // The slice's color: the panel, list and overlay draw with it
        options.Separator();
        options.ColorButton(Strings.Dialog_Color, slice.Color, c =>
        {
            slice.Color = c;
            // Each color change is a separate history entry.
            Editor.Commit(Strings.History_RenameSlice); // Reuses the rename's history name
        });

        options.Button(Strings.Slice_Properties, Rename, false);
        options.Button(Strings.Command_Delete, () => KeyDown(Key.Delete, KeyModifiers.None), false);
    }

    /// <summary>Changes the slice's rectangle, clamped to at least one pixel, and records it in the history under the move/size note.</summary>
    private void Change(Func<SKRectI, SKRectI> change)
    {
        if (Selected is not { } slice)
        {
            return;
        }

        var r = change(slice.Bounds);

        // The 1-pixel minimum is checked here too, since the result of change is not limited by
        // the field's own range.
        if (r.Width < 1 || r.Height < 1)
        {
            return;
        }

        slice.Bounds = r;
        Editor.Commit(Strings.History_MoveSlice);
    }
}
