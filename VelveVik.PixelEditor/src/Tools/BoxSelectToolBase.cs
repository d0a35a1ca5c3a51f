using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.UI;
using SkiaSharp;

namespace VelveVik.PixelEditor.Tools;

/// <summary>
/// Shared behaviour of the rectangle and ellipse selection tools: drag out the box, with shift
/// pressed mid-drag squaring it. The actual shape is produced by <see cref="Create"/>.
/// </summary>
public abstract class BoxSelectToolBase : SelectToolBase
{
    /// <summary>
    /// Drag anchor and current corner, both in pixel-grid coordinates after snapping; they may be
    /// in any order, Box normalises them.
    /// </summary>
    private SkiaSharp.SKPointI _start;
    private SkiaSharp.SKPointI _end;
    private bool _dragging;
    private bool _shiftAtDown;
    private SelectionMode _mode;

    protected BoxSelectToolBase(PixelEditorWindow editor, ToolId id, string name, string hint, string icon, Avalonia.Input.Key shortcut)
        : base(editor, id, name, hint, icon, shortcut)
    {
    }

    /// <summary>The mask for the dragged box.</summary>
    protected abstract SelectionMask Create(Sprite sprite, SkiaSharp.SKRectI rect);

    /// <summary>
    /// Normalised so Width and Height are never negative however the drag runs. Dragging from
    /// (10,4) to (3,9) gives left 3, top 4, right 10, bottom 9, a 7 × 5 box.
    /// </summary>
    protected SkiaSharp.SKRectI Box =>
        new SkiaSharp.SKRectI(Math.Min(_start.X, _end.X), Math.Min(_start.Y, _end.Y), Math.Max(_start.X, _end.X), Math.Max(_start.Y, _end.Y));

    public override void Down(ToolPointer p)
    {
        if (Sprite == null)
        {
            return;
        }

        if (TryBeginMove(p))
        {
            return;
        }

        Editor.CommitFloating();
        _start = _end = SnapToGrid(new SkiaSharp.SKPointI((int)Math.Round(p.Fx), (int)Math.Round(p.Fy)));
        _mode = ModeFor(p);
        // Shift held at press picks the selection mode through ModeFor, so it only squares the box
        // when pressed after the drag has begun.
        _shiftAtDown = p.Shift;
        _dragging = true;
    }

    public override void Move(ToolPointer p)
    {
        if (IsMoving)
        {
            ContinueMove(p);
            return;
        }

        if (!_dragging)
        {
            return;
        }

        SkiaSharp.SKPointI to = SnapToGrid(new SkiaSharp.SKPointI((int)Math.Round(p.Fx), (int)Math.Round(p.Fy)));

        // Hold shift mid-drag to squarify the box as it grows.
        if (p.Shift && !_shiftAtDown)
        {
            to = ConstrainSquare(_start, to);
        }

        _end = to;
        Editor.SetStatus($"{Box.Width} × {Box.Height} px");
        Editor.InvalidateOverlay();
    }

    public override void Up(ToolPointer p)
    {
        if (IsMoving)
        {
            EndMove();
            return;
        }

        if (!_dragging || Sprite == null)
        {
            return;
        }

        _dragging = false;
        Editor.SetStatus(null);

        SkiaSharp.SKRectI rect = Box;
        // Zero width or height counts as a click, not a box, so no empty mask is ever applied.
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            // A click with no drag: Replace clears, the other modes do nothing.
            if (_mode == SelectionMode.Replace)
            {
                Editor.SetSelection(null);
            }
        }
        else
        {
            Apply(Create(Sprite, rect), _mode);
        }

        Editor.InvalidateOverlay();
    }

    public override void Cancel()
    {
        AbandonMove();
        _dragging = false;
        Editor.InvalidateOverlay();
    }

    protected bool IsDragging => _dragging;

    public override void BuildOptions(OptionsBuilder options)
    {
        ModeOptions(options);
    }
}
