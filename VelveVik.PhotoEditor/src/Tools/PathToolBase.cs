using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using Strings = VelveVik.PhotoEditor.Localization.Strings;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>Base for pen, path selection and direct selection tools.</summary>
public abstract class PathToolBase : ToolBase
{
    protected PathToolBase(IEditorHost host) : base(host)
    {
    }

    public override ToolCursor Cursor => ToolCursor.Pen;

    /// <summary>Hit tolerance in document pixels.</summary>
    protected float Tolerance => 6f / (float)(Host.View?.Zoom ?? 1);

    /// <summary>Returns the path being edited: the shape layer path, the active saved path or the work path.</summary>
    protected VectorPath? GetTargetPath(bool create, PathToolMode mode = PathToolMode.Path)
    {
        var doc = Doc;
        if (doc is null)
        {
            return null;
        }
        if (doc.ActiveLayer is ShapeLayer shapeLayer)
        {
            // A shape layer's path wins unless a saved or work path is active. Shape mode
            // always takes the layer.
            if (mode == PathToolMode.Shape || doc.ActivePath is null)
            {
                return shapeLayer.Path;
            }
        }
        if (doc.ActivePath is not null)
        {
            return doc.ActivePath.Path;
        }
        if (doc.WorkPath is not null)
        {
            // An existing work path with no active path is made active under the work path name,
            // so later calls return it through ActivePath.
            doc.ActivePath = new NamedPath(Strings.PathNames_WorkPath, doc.WorkPath);
            return doc.WorkPath;
        }
        // Only when create is true is an empty work path made.
        if (create)
        {
            doc.WorkPath = new VectorPath();
            doc.ActivePath = new NamedPath(Strings.PathNames_WorkPath, doc.WorkPath);
            return doc.WorkPath;
        }
        return null;
    }

    /// <summary>Invalidates the canvas when the target path is a shape layer, otherwise the overlay.</summary>
    protected void PathChanged()
    {
        // Shape layer paths render into the canvas. Other paths show only in the overlay.
        if (Doc?.ActiveLayer is ShapeLayer)
        {
            Host.InvalidateCanvas();
        }
        else
        {
            Host.InvalidateOverlay();
        }
    }

    public override void DrawOverlay(OverlayContext context)
    {
        var path = GetTargetPath(false);
        if (path is null || path.IsEmpty)
        {
            return;
        }
        using var skPath = path.ToSKPath();
        context.Path(skPath);
        context.PathAnchors(path, SelectedAnchor, true);
    }

    /// <summary>Anchor whose direction handles are drawn even outside path tools.</summary>
    protected virtual PathAnchor? SelectedAnchor => null;

    /// <summary>Creates a new shape layer filled with the current foreground color.</summary>
    protected ShapeLayer CreateShapeLayer(VectorPath path)
    {
        var doc = Doc!;
        // The name number is one more than the count of existing shape layers, so after deletions
        // it can repeat an existing name.
        var number = doc.AllLayers.OfType<ShapeLayer>().Count() + 1;
        var layer = new ShapeLayer(string.Format(Localization.Strings.EditorCommands_ShapeNumber, number), path)
        {
            FillColor = Host.Foreground
        };
        // Clearing the active path makes the new shape layer's path the target of later edits.
        doc.ActivePath = null;
        doc.AddLayer(layer);
        return layer;
    }
}
