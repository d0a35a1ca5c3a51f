/*
 * Shows a modal canvas-resize form and returns a Result, or null when the dialog is cancelled. The
 * size boxes hold either absolute pixels or, with the relative box checked, signed offsets that
 * are added to the current size. A 3x3 button grid picks the anchor, and UpdateArrows redraws its
 * arrows whenever the size, the mode or the anchor changes. The extension colour combo stores an
 * index that is turned into a colour only after the dialog closes.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public static class CanvasSizeDialog
{
    public static async Task<Result?> ShowAsync(PhotoEditorWindow owner, int width, int height, SKColor background)
    {
        var relative = new CheckBox { Content = Strings.CanvasSizeDialog_Relative };
        var w = DialogBuilder.Number(1, 30000, width);
        var h = DialogBuilder.Number(1, 30000, height);
        // Each mode resets both boxes to its neutral value, an offset of 0 or the current size.
        // Relative offsets may go down to -30000 so the canvas can shrink.
        relative.IsCheckedChanged += (_, _) =>
        {
            bool rel = relative.IsChecked == true;
            w.Minimum = rel ? -30000 : 1;
            h.Minimum = rel ? -30000 : 1;
            w.Value = rel ? 0 : width;
            h.Value = rel ? 0 : height;
        };
        var anchor = CanvasAnchor.Center;
        var anchorGrid = new UniformGrid { Rows = 3, Columns = 3, Width = 96, Height = 96, HorizontalAlignment = HorizontalAlignment.Left };
        var anchorButtons = new List<Button>();
        // Buttons are added in enum order. UpdateArrows reads a button's list index as a row-major
        // cell (index / 3 is the row, index % 3 the column), the same way it reads the anchor's
        // integer value.
        foreach (var a in Enum.GetValues<CanvasAnchor>())
        {
            var button = new Button
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            button.Click += (_, _) =>
            {
                anchor = a;
                UpdateArrows();
            };
            anchorButtons.Add(button);
            anchorGrid.Children.Add(button);
        }
        void UpdateArrows()
        {
            bool rel = relative.IsChecked == true;
            decimal targetW = w.Value ?? (rel ? 0 : width);
            decimal targetH = h.Value ?? (rel ? 0 : height);
            // Arrows point outward when the canvas grows or keeps its size and inward when it
            // shrinks. Absolute mode compares with the current size and relative mode with zero,
            // so entering 600 for a width of 800 gives dxSign -1.
            int dxSign = (rel ? targetW < 0 : targetW < width) ? -1 : 1;
            int dySign = (rel ? targetH < 0 : targetH < height) ? -1 : 1;
            int anchorColumn = (int)anchor % 3;
            int anchorRow = (int)anchor / 3;
            for (int index = 0; index < anchorButtons.Count; index++)
            {
                int deltaX = (index % 3) - anchorColumn;
                int deltaY = (index / 3) - anchorRow;
                // The anchor cell gets a dot, its neighbours get arrows, and cells two steps away
                // get nothing. With the anchor at row 0, column 0, button index 1 gives deltaX 1
                // and deltaY 0: a right arrow when growing, a left one when shrinking.
                anchorButtons[index].Content = deltaX == 0 && deltaY == 0 ? "●" : Math.Abs(deltaX) <= 1 && Math.Abs(deltaY) <= 1
                    ? CreateArrow(deltaX * dxSign, deltaY * dySign) : null;
            }
        }
        static Control CreateArrow(int dx, int dy)
        {
            // The path points right and is rotated by the angle of (dx, dy). Because y grows
            // downward, dy 1 turns it 90 degrees to point down. It ignores hit testing so clicks
            // reach the button.
            var arrow = new Avalonia.Controls.Shapes.Path
            {
                Data = Geometry.Parse("M1 5 H7 V2 L11 6 L7 10 V7 H1 Z"),
                Width = 12,
                Height = 12,
                RenderTransform = new RotateTransform(Math.Atan2(dy, dx) * 180 / Math.PI),
                RenderTransformOrigin = RelativePoint.Center,
                IsHitTestVisible = false
            };
            arrow.Bind(Shape.FillProperty, arrow.GetResourceObservable("VelveVik.Brush.Text"));
            return arrow;
        }
        w.ValueChanged += (_, _) => UpdateArrows();
        h.ValueChanged += (_, _) => UpdateArrows();
        // This handler is added after the first one, so both boxes are already reset when the
        // arrows are redrawn.
        relative.IsCheckedChanged += (_, _) => UpdateArrows();
        UpdateArrows();
        var extensionMode = 0;
        var grid = DialogBuilder.Form();
        DialogBuilder.AddFull(grid, new TextBlock { Text = string.Format(Strings.CanvasSizeDialog_CurrentSize, width, height), Opacity = 0.8 });
        DialogBuilder.AddRow(grid, Strings.EditorCommands_WidthPxColon, w);
        DialogBuilder.AddRow(grid, Strings.ExportDialog_HeightPxColon, h);
        DialogBuilder.AddFull(grid, relative);
        DialogBuilder.AddRow(grid, Strings.CanvasSizeDialog_AnchorColon, anchorGrid);
        DialogBuilder.AddRow(grid, Strings.CanvasSizeDialog_ExtensionColorColon, DialogBuilder.Combo(new[]
        {
            (Strings.LayerNames_Background, 0), (Strings.CanvasSizeDialog_Foreground, 1), (Strings.NewDocumentDialog_White, 2),
            (Strings.NewDocumentDialog_Black, 3), (Strings.CanvasSizeDialog_Gray, 4), (Strings.NewDocumentDialog_Transparent, 5)
        }, extensionMode, value => extensionMode = value));
        if (!await DialogBuilder.ShowAsync(owner, Strings.EditorCommands_CanvasSize, grid)) return null;
        // An empty box falls back to the current size, or to an offset of 0 in relative mode.
        int newWidth = (int)(w.Value ?? (relative.IsChecked == true ? 0 : width));
        int newHeight = (int)(h.Value ?? (relative.IsChecked == true ? 0 : height));
        // Relative sizes are offsets from the current size (negative shrinks)
        if (relative.IsChecked == true)
        {
            // A width of 800 with an offset of -100 gives 700; an offset of -900 gives -100, which
            // the Math.Max below raises to 1.
            newWidth += width;
            newHeight += height;
        }
        // Code 0, the default, uses the background colour passed in.
        var extensionColor = extensionMode switch
        {
            1 => owner.Foreground,
            2 => SKColors.White,
            3 => SKColors.Black,
            4 => new SKColor(128, 128, 128),
            5 => SKColors.Transparent,
            _ => background
        };
        return new Result(Math.Max(1, newWidth), Math.Max(1, newHeight), anchor, extensionColor);
    }

    public sealed record Result(int Width, int Height, CanvasAnchor Anchor, SKColor Extension);
}
