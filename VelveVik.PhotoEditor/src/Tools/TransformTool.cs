/*
 * Runs an interactive free transform of the active layer. Begin records a source rectangle and a
 * four-corner quad. Pointer drags, arrow keys and the numeric option fields then reshape that
 * quad, and each change rebuilds a preview layer from an untouched clone using the
 * rectangle-to-quad matrix. With a selection on a raster layer, the selected pixels are first
 * lifted onto a new floating layer, and Commit draws them back onto their base and moves the
 * selection with them. Commit, Cancel and Abandon all end in End, which clears the state and
 * reselects the tool that was active before Begin.
 */
using System;
using System.Linq;
using Avalonia.Input;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

public sealed class TransformTool : ToolBase
{
    /// <summary>
    /// Clone taken at Begin. Every preview is rebuilt from it, so repeated drags resample the
    /// untouched content rather than the previous preview.
    /// </summary>
    private Layer _original;
    /// <summary>
    /// The layer that sits in the document right now. UpdatePreview replaces it and points this
    /// field at each new preview.
    /// </summary>
    private Layer _current;
    /// <summary>
    /// Raster layer the selection pixels were lifted from. It is null when no floater was created.
    /// </summary>
    private RasterLayer _floatingBase;
    /// <summary>
    /// Content rectangle that the quad is mapped from. It is also the 100% reference for the width
    /// and height option fields.
    /// </summary>
    private SKRect _source;
    private SKPoint _dragStart;
    private bool _active;
    private ToolBase _returnTo;
    private string _historyName = Strings.EditorCommands_FreeTransform;
    /// <summary>
    /// Corner order is top-left, top-right, bottom-right, bottom-left, as built by Corners.
    /// HitHandle, Scale and BuildOptions all index by this order.
    /// </summary>
    private SKPoint[] _quad = new SKPoint[4];
    /// <summary>
    /// Snapshot taken at pointer down. A drag always applies the total delta to this snapshot, so
    /// intermediate moves do not add up.
    /// </summary>
    private SKPoint[] _dragQuad = new SKPoint[4];
    /// <summary>
    /// -1 means no drag is in progress. Otherwise it holds the 0..9 code from HitHandle.
    /// </summary>
    private int _handle = -1;

    public TransformTool(IEditorHost host) : base(host) { }
    public override ToolId Id => ToolId.FreeTransform;
    public override string Name => Strings.EditorCommands_FreeTransform;
    public override string Hint => Strings.TransformTools_FreeTransformHint;
    public override ToolCursor Cursor => ToolCursor.Arrow;
    public override bool HasPendingOperation => _active;
    public TransformMode ForcedMode { get; set; }
    public ResampleMethod Interpolation { get; set; } = ResampleMethod.Bicubic;
    public bool IsActive => _active;
    private bool IsStale => Doc == null || _current == null || !Doc.AllLayers.Contains(_current)
        || (_floatingBase != null && !Doc.AllLayers.Contains(_floatingBase));

    /// <summary>
    /// Unlike Cancel, this does not restore the history state. The current preview layer stays in
    /// the document as it is.
    /// </summary>
    public void Abandon()
    {
        if (!_active) return;
        End();
        Host.RefreshPanels();
        Host.InvalidateCanvas();
    }

    public bool Begin(TransformMode mode, string historyName = null)
    {
        var document = Doc;
        var layer = document?.ActiveLayer;
        if (layer == null) return false;
        // Adjustment and fill layers are refused with the same message as locked layers.
        if (!layer.CanMove || layer is AdjustmentLayer or FillLayer)
        {
            Host.ShowMessage(Strings.TransformTools_CannotTransformLocked);
            return false;
        }

        ForcedMode = mode;
        _historyName = historyName ?? Strings.EditorCommands_FreeTransform;
        _floatingBase = null;

        // selection pixel-mover: float the masked pixels onto a new layer
        if (layer is RasterLayer rg && document.Selection != null)
        {
            if (!rg.CanEditPixels)
            {
                Host.ShowMessage(Strings.TransformTools_CannotTransformSelection);
                return false;
            }
            // The layer is grown to the document bounds before its writable surface is taken, so
            // the extraction and the erase see every selected pixel.
            rg.EnsureCovers(document.Bounds);
            PixelSurface sw = rg.GetWritableSurface();
            var rect = document.SelectionBounds;
            var extracted = ImageOps.ExtractMasked(sw.Bitmap, rg.Offset, document.Selection, rect);
            if (rg.LockTransparency)
            {
                // lock transparent pixels: the hole becomes background-coloured, not a gap
                uint bg = ColorMath.FromColor(Host.Background);
                LayerOps.CompositeMasked(document, rg, (_, _) => bg, null, 1, LayerBlendMode.Normal);
            }
            else
                LayerOps.EraseMasked(document, rg, document.Selection, 1);

            // The floater is placed at the selection bounds' top-left, matching where
            // ExtractMasked took the pixels from.
            var floater = new RasterLayer(Strings.TransformTools_FloatingSelection, new PixelSurface(extracted), new SKPointI(rect.Left, rect.Top))
            {
                BlendMode = rg.BlendMode
            };
            document.AddLayer(floater, rg);
            _floatingBase = rg;
            // From here on the floater, not the base, is the layer being transformed.
            layer = floater;
        }

        // Smart objects use their full source size instead of content bounds. Their existing
        // transform is carried in the quad from GetCorners, and the clone's transform is reset to
        // identity, so that transform is not applied twice.
        _source = layer is RasterLayer r ? r.GetOpaqueBounds() : layer.GetContentBounds();
        if (layer is SmartObjectLayer smartForSource)
        {
            _source = SKRect.Create(smartForSource.Source.Width, smartForSource.Source.Height);
        }
        if (_source.IsEmpty || _source.Width < 1 || _source.Height < 1)
        {
            Host.ShowMessage(Strings.TransformTools_CannotTransformEmpty);
            // Cancel restores the last history state, which also undoes any floater extraction
            // made above.
            Cancel();
            return false;
        }

        _original = layer.CloneShared();
        _current = layer;
        _quad = layer is SmartObjectLayer smart ? smart.GetCorners() : Corners(_source);
        if (layer is SmartObjectLayer) ((SmartObjectLayer)_original).Transform = SKMatrix.Identity;

        _active = true;
        // If Begin runs while this tool is already active, the earlier return tool is kept, so End
        // never tries to reselect this tool.
        _returnTo = Host.Tools.Active == this ? _returnTo : Host.Tools.Active;
        Host.Tools.Select(this);
        Host.RefreshOptions();
        Host.InvalidateOverlay();
        return true;
    }

    private static SKPoint[] Corners(SKRect r)
        => new[]
        {
            new SKPoint(r.Left, r.Top),
            new SKPoint(r.Right, r.Top),
            new SKPoint(r.Right, r.Bottom),
            new SKPoint(r.Left, r.Bottom)
        };

    /// <summary>
    /// Maps the source rectangle onto the current quad. An untouched quad yields the identity
    /// mapping.
    /// </summary>
    private SKMatrix CurrentMatrix => ImageOps.RectToQuad(_source, _quad);

    /// <summary>
    /// While dragging, the preview uses nearest-neighbour sampling. Only the final render in Commit
    /// uses the chosen Interpolation. The new layer takes the old one's index in the same parent
    /// and becomes the active layer.
    /// </summary>
    private void UpdatePreview(bool final = false)
    {
        var document = Doc;
        if (document == null || _original == null || _current == null) return;
        var replacement = _original.CloneShared();
        DocumentTransforms.TransformLayerInPlace(
            replacement,
            CurrentMatrix,
            document.Width,
            document.Height,
            final ? Interpolation : ResampleMethod.NearestNeighbor,
            _original is RasterLayer ? SKRectI.Round(_source) : null);
        var parent = _current.Parent ?? document.Root;
        var index = parent.Children.IndexOf(_current);
        // If the current layer is no longer among its parent's children, the preview is skipped.
        if (index < 0) return;
        parent.Remove(_current);
        parent.Add(replacement, index);
        document.ActiveLayer = replacement;
        _current = replacement;
        Host.InvalidateCanvas();
    }

    /// <summary>
    /// The callback receives the quad's axis-aligned bounding box. Its matrix is applied to the
    /// corners and the result is committed at once. If Begin fails, nothing happens.
    /// </summary>
    public void ApplyImmediate(System.Func<SKRect, SKMatrix> matrixForBounds, string historyName)
    {
        if (!Begin(TransformMode.Free, historyName)) return;
        var bounds = new SKRect(_quad.Min(p => p.X), _quad.Min(p => p.Y), _quad.Max(p => p.X), _quad.Max(p => p.Y));
        _quad = matrixForBounds(bounds).MapPoints(_quad);
        Commit();
    }

    public override void Commit()
    {
        if (!_active || Doc == null) return;
        if (IsStale) { Abandon(); return; }
        var document = Doc;
        // Final render with the chosen interpolation before any merge.
        UpdatePreview(true);

        // merge a detached selection floater back
        if (_floatingBase != null)
        {
            if (_current is RasterLayer moved)
            {
                _floatingBase.EnsureCovers(document.Bounds);
                // The floater is drawn at its offset relative to the base. For example, base
                // offset (0,0) and floater offset (40,25) draw it at (40,25) in the base bitmap.
                using (var canvas = new SKCanvas(_floatingBase.GetWritableSurface().Bitmap))
                    canvas.DrawBitmap(moved.Surface.Bitmap,
                        moved.Offset.X - _floatingBase.Offset.X,
                        moved.Offset.Y - _floatingBase.Offset.Y);
                document.RemoveLayer(moved);
                document.ActiveLayer = _floatingBase;

                // transform the selection along with the moved content
                if (document.Selection != null)
                    document.SetSelectionLive(MaskOps.Transform(document.Selection, CurrentMatrix, document.Width, document.Height, true));
            }
        }

        End();
        PushHistory(_historyName);
        Host.InvalidateCanvas();
    }

    public override void Cancel()
    {
        // Previews and floater creation are never pushed to history, so restoring the current
        // state reverts all of them.
        if (Doc?.History.Current != null) Doc.RestoreState(Doc.History.Current.State, true);
        End();
        Host.RefreshPanels();
        Host.InvalidateCanvas();
    }

    private void End()
    {
        _active = false;
        _original = null;
        _current = null;
        _floatingBase = null;
        var returnTo = _returnTo;
        _returnTo = null;
        // The tool is reselected after the state is cleared, so that tool's Deactivate call finds
        // this tool inactive.
        if (returnTo != null && returnTo != this) Host.Tools.Select(returnTo);
        Host.RefreshOptions();
    }

    public override void Deactivate()
    {
        // auto-apply on tool switch, never a silent discard
        if (_active) Commit();
    }

    /// <summary>
    /// Returns 0..3 for a corner, 4..7 for the midpoint of the edge starting at that corner, 8
    /// inside the quad and 9 outside. The 8-unit radius is measured in screen space, so it ignores
    /// zoom. Corners are tested first, so on a tiny quad a corner wins over a nearby midpoint.
    /// </summary>
    private int HitHandle(Avalonia.Point screen)
    {
        if (Host.View == null) return -1;
        // corners 0..3, edge midpoints 4..7, body 8, outside 9
        var points = _quad.Select(p => Host.View.DocToScreen(p)).ToArray();
        for (int i = 0; i < 4; i++)
            if (Distance(screen, points[i]) < 8) return i;
        for (int i = 0; i < 4; i++)
        {
            var mid = (points[i] + points[(i + 1) % 4]) / 2;
            if (Distance(screen, mid) < 8) return 4 + i;
        }
        using var path = new SKPath();
        path.AddPoly(_quad, true);
        var docPoint = Host.View.ScreenToDoc(screen);
        return path.Contains(docPoint.X, docPoint.Y) ? 8 : 9;
    }

    private static double Distance(Avalonia.Point a, Avalonia.Point b) =>
        Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    public override void PointerDown(ToolInput input)
    {
        if (!_active || !input.LeftButton) return;
        if (IsStale) { Abandon(); return; }
        // Hit testing uses screen coordinates, while dragging uses document coordinates.
        _handle = HitHandle(input.Screen);
        _dragStart = input.Doc;
        _dragQuad = (SKPoint[])_quad.Clone();
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_active || _handle < 0) return;
        if (IsStale) { Abandon(); return; }
        var delta = input.Doc - _dragStart;
        var mode = ForcedMode;
        // Modifier keys pick a mode only when no mode was forced. Ctrl+Alt+Shift selects
        // perspective, Ctrl on an edge selects skew, and Ctrl on a corner selects distort. Any
        // mode that does not fit the handle falls through to scaling.
        if (mode == TransformMode.Free)
        {
            if (input.Ctrl && input.Alt && input.Shift) mode = TransformMode.Perspective;
            else if (input.Ctrl && _handle >= 4 && _handle < 8) mode = TransformMode.Skew;
            else if (input.Ctrl && _handle < 4) mode = TransformMode.Distort;
        }

        var newQuad = (SKPoint[])_dragQuad.Clone();
        var center = Center(_dragQuad);

        if (_handle == 8)
        {
            // Shift keeps only the larger axis, so a delta of (10,-3) becomes (10,0).
            if (input.Shift)
                delta = Math.Abs(delta.X) > Math.Abs(delta.Y) ? new SKPoint(delta.X, 0) : new SKPoint(0, delta.Y);
            for (int i = 0; i < 4; i++) newQuad[i] = _dragQuad[i] + delta;
        }
        else if (_handle == 9 || mode == TransformMode.Rotate)
        {
            float startAngle = MathF.Atan2(_dragStart.Y - center.Y, _dragStart.X - center.X);
            float currentAngle = MathF.Atan2(input.Doc.Y - center.Y, input.Doc.X - center.X);
            var angle = currentAngle - startAngle;
            if (input.Shift)
                angle = MathF.Round(angle / (MathF.PI / 12f)) * (MathF.PI / 12f);
            var rotate = SKMatrix.CreateRotation(angle, center.X, center.Y);
            newQuad = rotate.MapPoints(_dragQuad);
        }
        else if (mode == TransformMode.Distort && _handle < 4)
        {
            newQuad[_handle] = _dragQuad[_handle] + delta;
        }
        else if (mode == TransformMode.Perspective && _handle < 4)
        {
            // The opposite corner is the other end of the top or bottom edge. It moves mirrored in
            // X, so dragging corner 0 by (5,2) moves corner 1 by (-5,2).
            int opposite = _handle switch { 0 => 1, 1 => 0, 2 => 3, _ => 2 };
            newQuad[_handle] = _dragQuad[_handle] + delta;
            newQuad[opposite] = _dragQuad[opposite] + new SKPoint(-delta.X, delta.Y);
        }
        else if (mode == TransformMode.Skew && _handle >= 4)
        {
            int start = _handle - 4;
            int end = (start + 1) % 4;
            // The delta is projected onto the edge direction and both edge ends shift by it. On a
            // horizontal edge, a delta of (6,4) gives a shear of (6,0). The 0.001 floor avoids
            // dividing by a zero-length edge.
            var edge = _dragQuad[end] - _dragQuad[start];
            float length = Math.Max(0.001f, edge.Length);
            var normalized = new SKPoint(edge.X / length, edge.Y / length);
            float offset = (delta.X * normalized.X) + (delta.Y * normalized.Y);
            var shear = new SKPoint(normalized.X * offset, normalized.Y * offset);
            newQuad[start] = _dragQuad[start] + shear;
            newQuad[end] = _dragQuad[end] + shear;
        }
        else newQuad = Scale(_dragQuad, _handle, input.Doc, input.Shift, input.Alt);

        _quad = newQuad;
        UpdatePreview();
        // The option fields read the quad, so they are refreshed on every move.
        Host.RefreshOptions();
    }

    /// <summary>
    /// Plain average of the four corners.
    /// </summary>
    private static SKPoint Center(SKPoint[] q) =>
        new((q[0].X + q[1].X + q[2].X + q[3].X) / 4f, (q[0].Y + q[1].Y + q[2].Y + q[3].Y) / 4f);

    /// <summary>
    /// The pointer is expressed in the quad's frame: origin q[0], u along q[0]→q[1], v along
    /// q[0]→q[3]. Scale is the pointer's offset from the anchor divided by the handle's offset from
    /// it. For handle 2, at (1,1) with anchor (0,0), a pointer at u=1.5, v=1 gives scales 1.5 and
    /// 1. The result is built only from q[0], ex and ey, so it is always a parallelogram.
    /// </summary>
    private static SKPoint[] Scale(SKPoint[] q, int handle, SKPoint pointer, bool proportional, bool fromCenter)
    {
        // unit-space scale about the opposite anchor, expressed in the frame axes
        var ex = q[1] - q[0];
        var ey = q[3] - q[0];
        var (su, sv) = handle switch
        {
            0 => (0f, 0f),
            1 => (1f, 0f),
            2 => (1f, 1f),
            3 => (0f, 1f),
            4 => (0.5f, 0f),
            5 => (1f, 0.5f),
            6 => (0.5f, 1f),
            _ => (0f, 0.5f)
        };
        float anchorU = fromCenter ? 0.5f : 1f - su;
        float anchorV = fromCenter ? 0.5f : 1f - sv;
        // Edge handles keep the middle of the other axis as their anchor, even when Alt is not
        // held.
        if (handle is 4 or 6) anchorU = 0.5f;
        if (handle is 5 or 7) anchorV = 0.5f;
        var origin = q[0];
        var anchor = origin + new SKPoint(ex.X * anchorU + ey.X * anchorV, ex.Y * anchorU + ey.Y * anchorV);

        float det = ex.X * ey.Y - ex.Y * ey.X;
        // A degenerate quad cannot be inverted and is returned unchanged.
        if (Math.Abs(det) < 1e-6f) return q;
        var v = pointer - anchor;
        float px = (v.X * ey.Y - v.Y * ey.X) / det;
        float py = (ex.X * v.Y - ex.Y * v.X) / det;

        float denU = su - anchorU;
        float denV = sv - anchorV;
        // A zero denominator means the handle lies on the anchor line for that axis. For example,
        // handle 4 has su = anchorU = 0.5, so that axis keeps scale 1.
        float scaleU = Math.Abs(denU) < 1e-6f ? 1f : px / denU;
        float scaleV = Math.Abs(denV) < 1e-6f ? 1f : py / denV;
        if (handle >= 4)
        {
            if (handle is 4 or 6) scaleU = proportional ? scaleV : 1f;
            else scaleV = proportional ? scaleU : 1f;
        }
        else if (proportional)
        {
            // Proportional corner scaling takes the larger magnitude. Each axis keeps its own
            // sign, so a flip past the anchor survives.
            float s = MathF.Abs(scaleU) > MathF.Abs(scaleV) ? scaleU : scaleV;
            scaleU = MathF.Sign(scaleU) * MathF.Abs(s);
            scaleV = MathF.Sign(scaleV) * MathF.Abs(s);
        }

        // recompute corners around the chosen anchor with the new scales
        var us = new[] { 0f, 1f, 1f, 0f };
        var vs = new[] { 0f, 0f, 1f, 1f };
        var result = new SKPoint[4];
        for (int i = 0; i < 4; i++)
        {
            float u = anchorU + (us[i] - anchorU) * scaleU;
            float v2 = anchorV + (vs[i] - anchorV) * scaleV;
            result[i] = origin + new SKPoint(ex.X * u + ey.X * v2, ex.Y * u + ey.Y * v2);
        }
        return result;
    }

    /// <summary>
    /// Ends the drag, so later moves are ignored until the next press.
    /// </summary>
    public override void PointerUp(ToolInput input) => _handle = -1;

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        if (!_active) return false;
        if (IsStale) { Abandon(); return false; }
        // Arrow keys nudge the quad by 1 unit, or 10 with Shift. Other keys go to the base
        // handling.
        float step = modifiers.HasFlag(KeyModifiers.Shift) ? 10f : 1f;
        var delta = key switch
        {
            Key.Left => new SKPoint(-step, 0),
            Key.Right => new SKPoint(step, 0),
            Key.Up => new SKPoint(0, -step),
            Key.Down => new SKPoint(0, step),
            _ => default
        };
        if (delta != default)
        {
            for (int i = 0; i < 4; i++) _quad[i] += delta;
            UpdatePreview();
            return true;
        }
        return base.KeyDown(key, modifiers);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (!_active) return;
        // Draws the outline, a handle at each corner and edge midpoint, and a centre mark.
        context.Polygon(_quad, true, OverlayContext.AccentPen);
        for (int i = 0; i < 4; i++)
        {
            context.Handle(_quad[i]);
            context.Handle(new SKPoint((_quad[i].X + _quad[(i + 1) % 4].X) / 2, (_quad[i].Y + _quad[(i + 1) % 4].Y) / 2));
        }
        context.Circle(Center(_quad), 4);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        if (!_active)
        {
            options.Label(Strings.TransformTools_UseFreeTransform);
            return;
        }
        // Every field edit rebuilds the quad as a rotated rectangle, which discards any skew or
        // perspective. Width and height are shown as a percentage of the source: a 300-wide quad
        // over a 200-wide source shows 150%.
        var center = Center(_quad);
        var width = SKPoint.Distance(_quad[0], _quad[1]);
        var height = SKPoint.Distance(_quad[0], _quad[3]);
        var angle = MathF.Atan2(_quad[1].Y - _quad[0].Y, _quad[1].X - _quad[0].X) * 180 / MathF.PI;
        void Rebuild(float cx, float cy, float w, float h, float a)
        {
            // The square from (-1,-1) to (1,1) is scaled by half the width and height, rotated,
            // then moved to the centre, which gives corners in the usual order.
            var matrix = SKMatrix.CreateScale(w / 2, h / 2)
                .PostConcat(SKMatrix.CreateRotationDegrees(a))
                .PostConcat(SKMatrix.CreateTranslation(cx, cy));
            _quad = matrix.MapPoints([
                new SKPoint(-1, -1), new SKPoint(1, -1), new SKPoint(1, 1), new SKPoint(-1, 1)]);
            UpdatePreview();
        }
        void Sync()
        {
            // The captured values date from when the options were built. Re-reading the quad
            // before each edit keeps the other fields from snapping back to stale values.
            center = Center(_quad);
            width = SKPoint.Distance(_quad[0], _quad[1]);
            height = SKPoint.Distance(_quad[0], _quad[3]);
            angle = MathF.Atan2(_quad[1].Y - _quad[0].Y, _quad[1].X - _quad[0].X) * 180 / MathF.PI;
        }
        options.Number("X:", -100000, 100000, () => center.X, v => { Sync(); Rebuild((float)v, center.Y, width, height, angle); }, "0.0", "px", 1, 80);
        options.Number("Y:", -100000, 100000, () => center.Y, v => { Sync(); Rebuild(center.X, (float)v, width, height, angle); }, "0.0", "px", 1, 80);
        options.Number(Strings.CropTools_WColon, -10000, 10000, () => width / _source.Width * 100, v => { Sync(); Rebuild(center.X, center.Y, (float)v / 100 * _source.Width, height, angle); }, "0.00", "%", 1, 72);
        options.Number(Strings.CropTools_HColon, -10000, 10000, () => height / _source.Height * 100, v => { Sync(); Rebuild(center.X, center.Y, width, (float)v / 100 * _source.Height, angle); }, "0.00", "%", 1, 72);
        options.Number(Strings.LayerStyleDialog_AngleColon, -180, 180, () => angle, v => { Sync(); Rebuild(center.X, center.Y, width, height, (float)v); }, "0.00", "°", 1, 72);
        options.EnumCombo(Strings.TransformTools_InterpolationColon, () => Interpolation, v => Interpolation = v, 140);
        options.Separator();
        options.Button(Strings.DialogBuilder_Cancel, Cancel, Strings.TransformTools_CancelTip);
        options.Button(Strings.Tools_Commit, Commit, Strings.TransformTools_CommitTip);
    }
}
