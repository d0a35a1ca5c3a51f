/*
 * Shared selection behavior for selection tools: modifier keys choose how a new mask combines with
 * the current selection, and a plain press inside the selection drags it instead. The drag keeps
 * the selection from the press time, shows offset copies directly on the sprite while moving, and
 * on release restores the original before passing the result to the editor. Call TryBeginMove on
 * press, ContinueMove on moves, then EndMove or AbandonMove.
 */
using SkiaSharp;
using System;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI;
using Avalonia.Input;

namespace VelveVik.PixelEditor.Tools
{
    public abstract class SelectToolBase : ToolBase
    {
        private SelectionMask _moveOriginal;
        private SKPointI _moveStart;
        private bool _moved;

        protected SelectToolBase(PixelEditorWindow editor, ToolId id, string name, string hint, string icon, Key shortcut) : base(editor, id, name, hint, icon, shortcut)
        {
        }

        protected SelectionMode ModeFor(ToolPointer p)
        {
            // Shift with Alt intersects, Shift alone adds, and Alt alone subtracts; with no
            // modifier the saved mode applies.
            if (p.Shift && p.Alt) return SelectionMode.Intersect;
            if (p.Shift) return SelectionMode.Add;
            if (p.Alt) return SelectionMode.Subtract;
            return Settings.SelectionMode;
        }

        protected void Apply(SelectionMask mask, SelectionMode mode)
        {
            if (Sprite == null) return;
            Editor.SetSelection(SelectionMask.Combine(Sprite.Selection, mask, mode));
        }

        protected bool TryBeginMove(ToolPointer p)
        {
            SelectionMask selection = Sprite?.Selection;
            // A move starts only for a Replace-mode press on a selected pixel; any floating
            // selection is committed first.
            if (selection == null || ModeFor(p) != SelectionMode.Replace || !selection[p.X, p.Y]) return false;
            Editor.CommitFloating();
            _moveOriginal = Sprite.Selection;
            _moveStart = p.Pixel;
            _moved = false;
            return true;
        }

        protected bool IsMoving => _moveOriginal != null;

        protected void ContinueMove(ToolPointer p)
        {
            if (Sprite == null || _moveOriginal == null) return;
            int dx = p.X - _moveStart.X;
            int dy = p.Y - _moveStart.Y;
            _moved |= dx != 0 || dy != 0;
            // The offset is always measured from the press point and applied to the original mask,
            // so errors do not build up across moves.
            Sprite.Selection = _moveOriginal.Offset(dx, dy);
            Editor.InvalidateOverlay();
        }

        protected void EndMove()
        {
            if (Sprite == null || _moveOriginal == null) return;
            SelectionMask moved = Sprite.Selection;
            // The original is restored before SetSelection so the editor sees a change from it to
            // the moved mask; a press and release without movement passes null.
            Sprite.Selection = _moveOriginal;
            _moveOriginal = null;
            Editor.SetSelection(_moved ? moved : null);
        }

        protected void AbandonMove()
        {
            if (Sprite != null && _moveOriginal != null) Sprite.Selection = _moveOriginal;
            _moveOriginal = null;
        }

        protected void ModeOptions(OptionsBuilder options)
        {
            options.Choice(new[]
            {
                ("pixel-editor/select-new", Strings.Options_SelectNew, SelectionMode.Replace),
                ("pixel-editor/select-add", Strings.Options_SelectAdd, SelectionMode.Add),
                ("pixel-editor/select-subtract", Strings.Options_SelectSubtract, SelectionMode.Subtract),
                ("pixel-editor/select-intersect", Strings.Options_SelectIntersect, SelectionMode.Intersect)
            }, Settings.SelectionMode, v => Settings.SelectionMode = v);
        }
    }
}
