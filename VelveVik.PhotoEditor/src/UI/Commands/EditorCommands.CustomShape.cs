/*
 * Normalizes the active shape layer's path, or else the active path, into a 100 by 100 box and
 * adds it under a chosen name to the custom shapes.
 */
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.UI.Commands;

public static partial class EditorCommands
{
    /// <summary>
    /// Stores the outline of the active shape layer (or the active path) as a named custom shape,
    /// scaled into a 100 x 100 box.
    /// </summary>
    public static async Task SaveAsCustomShapeAsync(PhotoEditorWindow w)
    {
        PhotoDocument doc = w.Document;
        VectorPath? path = doc.ActiveLayer is ShapeLayer shapeLayer ? shapeLayer.Path : doc.ActivePath?.Path;
        if (path is null || path.IsEmpty) return;

        string? name = await DialogBuilder.PromptAsync(w, Strings.EditorCommands_ShapeName, Strings.EditorCommands_NameColon,
            string.Format(Strings.EditorCommands_ShapeNumber, CustomShape.Defaults.Count + 1), false);
        if (string.IsNullOrWhiteSpace(name)) return;

        using SKPath skPath = path.ToSKPath();
        SKRect bounds = skPath.Bounds;
        SKMatrix matrix = SKMatrix.CreateTranslation(-bounds.Left, -bounds.Top);
        // Translation first puts the bounds' top-left at the origin. Scaling then maps width and
        // height to 100 each, so aspect ratio is lost: a 50 x 200 path scales by 2 and 0.5. Max(1,
        // ...) avoids dividing by zero for a flat path.
        matrix = matrix.PostConcat(SKMatrix.CreateScale(100f / Math.Max(1f, bounds.Width), 100f / Math.Max(1f, bounds.Height)));
        skPath.Transform(in matrix);
        CustomShape.Defaults.Add(new CustomShape(name, skPath.ToSvgPathData()));
        w.RefreshOptions();
    }
}
