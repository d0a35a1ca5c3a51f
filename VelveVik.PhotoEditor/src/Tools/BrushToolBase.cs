/*
 * Paint tools turn pointer input into brush strokes. PointerDown picks a paint target (quick mask,
 * then active channel, then layer mask, then the editable layer), builds a BrushStroke from the
 * tool's settings and begins it. PointerMove feeds smoothed points to LineTo and republishes the
 * target. PointerUp closes the stroke, records one history entry if anything was painted, and
 * disposes the stroke. Stroke and Target are set on PointerDown and cleared on PointerUp, and the
 * optional airbrush timer dabs at the last smoothed point during that span. Subclasses choose the
 * colour in ConfigureStroke, and the pencil also forces aliased dabs.
 */
using Avalonia.Input;
using Avalonia.Threading;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// The active paint target: a layer bitmap, a layer mask, an alpha channel or the quick mask.
/// </summary>
public sealed class PaintTarget
{
    public required PixelSurface Surface { get; init; }
    /// <summary>
    /// Offset is passed to the BrushStroke as the surface's position in the document; only layer
    /// targets set it, so mask targets use (0,0).
    /// </summary>
    public SKPointI Offset { get; init; }
    public bool IsMask => Surface.IsMask;

    /// <summary>The layer being painted on, if any (for lock transparency).</summary>
    public RasterLayer? Layer { get; init; }

    /// <summary>
    /// Copied from the layer; mask targets leave it false.
    /// </summary>
    public bool LockTransparency { get; init; }
    public required string Description { get; init; }

    /// <summary>Publishes the painted surface to the document while and after painting.</summary>
    public Action? Apply { get; init; }
}

/// <summary>
/// Base for the paint tools. It feeds pointer input into a <see cref="BrushStroke"/> on the
/// resolved target and pushes a single undo entry on mouse-up.
/// </summary>
public abstract class BrushToolBase : ToolBase
{
    /// <summary>
    /// Exists only while an airbrush stroke runs; it is stopped and cleared on PointerUp and on
    /// Deactivate.
    /// </summary>
    private DispatcherTimer? _airbrushTimer;
    /// <summary>
    /// The lagging point the stroke actually follows; airbrush dabs also land here.
    /// </summary>
    private SKPoint _smoothed;
    /// <summary>
    /// Raw latest pointer position, used to close the smoothing gap on release and as the
    /// Shift-chain anchor.
    /// </summary>
    private SKPoint _lastInput;
    /// <summary>
    /// End of the previous stroke for Shift-click chaining; null until a stroke ends and reset on
    /// Deactivate.
    /// </summary>
    private SKPoint? _lastStrokeEnd;

    protected BrushStroke? Stroke { get; private set; }
    protected PaintTarget? Target { get; private set; }

    public BrushPreset Tip { get; set; } = new BrushPreset { Name = Strings.Resources_SoftRound, Hardness = 0, Spacing = 0.1f };
    public float Size { get; set; } = 30;
    public float Opacity { get; set; } = 1;
    public float Flow { get; set; } = 1;

    /// <summary>String smoothing with lazy lag.</summary>
    public float Smoothing { get; set; } = 0.1f;

    /// <summary>
    /// Latest pressure, reused by airbrush ticks and the closing LineTo on release.
    /// </summary>
    private float _lastPressure = 1;

    protected SKPoint? Hover { get; private set; }

    protected BrushToolBase(IEditorHost host) : base(host)
    {
    }

    public LayerBlendMode BlendMode { get; set; }

    public bool Airbrush { get; set; }

    public override ToolCursor Cursor => ToolCursor.Brush;
    public override float BrushOutlineSize => Size;

    protected virtual StrokeMode StrokeMode => StrokeMode.Accumulate;

    /// <summary>
    /// For example "Brush Tool" becomes "Brush"; a localized name without " Tool" passes through
    /// unchanged.
    /// </summary>
    protected virtual string HistoryName => Name.Replace(" Tool", string.Empty);

    protected virtual bool SupportsMaskTargets => true;

    /// <summary>Whether the Flow control is shown in the options (pencil hides it).</summary>
    protected virtual bool ShowFlow => true;

    protected virtual bool CanStart(ToolInput input) => true;

    protected abstract void ConfigureStroke(BrushStroke stroke, ToolInput input);

    /// <summary>
    /// Runs only when the stroke painted something; an override that skips the base call loses both
    /// the final publish and the history entry.
    /// </summary>
    protected virtual void OnStrokeFinished(BrushStroke stroke, PaintTarget target)
    {
        target.Apply?.Invoke();
        PushHistory(HistoryName);
    }

    /// <summary>Resolves the surface to paint on; null if nothing can receive the stroke.</summary>
    protected PaintTarget? ResolveTarget()
    {
        // Targets are tried in priority order and the first match wins; tools with
        // SupportsMaskTargets off skip the quick mask and channel checks and fall through to the
        // layer.
        PhotoDocument? doc = Doc;
        if (doc == null)
        {
            return null;
        }

        // Quick mask overrides everything — painting edits the selection directly.
        if (SupportsMaskTargets && doc.QuickMask)
        {
            // With no selection the quick mask starts fully selected (255); the clone is published
            // live through Apply on every move.
            PixelSurface mask = doc.Selection?.Clone() ?? PixelSurface.CreateMask(doc.Width, doc.Height, 255);
            return new PaintTarget
            {
                Surface = mask,
                Description = "Quick Mask",
                Apply = () => doc.SetSelectionLive(mask)
            };
        }

        // An active channel overrides the layer and the layer mask.
        if (SupportsMaskTargets && doc.ActiveChannel is { } channel)
        {
            {
                // A frozen channel mask is replaced by a clone, so the stroke writes to a fresh
                // surface instead of the frozen one.
                if (channel.Mask.Frozen)
                {
                    channel.Mask = channel.Mask.Clone();
                }

                return new PaintTarget
                {
                    Surface = channel.Mask,
                    Description = channel.Name
                };
            }
        }

        if (doc.EditingMask && doc.ActiveLayer is { Mask: not null } masked)
        {
            // Here, unlike the quick mask and channel cases, a tool that cannot paint masks
            // reports it and stops instead of falling through to the layer.
            if (!SupportsMaskTargets)
            {
                Host.ShowMessage(string.Format(Strings.BrushToolBase_CannotPaintOnMask, Name));
                return null;
            }

            return new PaintTarget
            {
                Surface = masked.GetWritableMask(doc.Width, doc.Height),
                Description = "Layer Mask"
            };
        }

        if (!RequireEditableLayer(out RasterLayer? layer))
        {
            return null;
        }

        // The layer surface is grown to cover the whole canvas so strokes anywhere on it land on
        // pixels.
        layer.EnsureCovers(doc.Bounds);
        return new PaintTarget
        {
            Surface = layer.GetWritableSurface(),
            Offset = layer.Offset,
            Layer = layer,
            LockTransparency = layer.LockTransparency,
            Description = layer.Name
        };
    }

    public override void PointerDown(ToolInput input)
    {
        // Hover follows the pointer for every button so the outline stays under the cursor.
        Hover = input.Doc;
        if (!input.LeftButton || Doc == null || !CanStart(input))
        {
            return;
        }

        PaintTarget? target = ResolveTarget();
        if (target == null)
        {
            return;
        }

        Target = target;
        BrushStroke stroke = new(target.Surface, target.Offset, Tip, StrokeMode)
        {
            Size = Size,
            Opacity = Opacity,
            Flow = ShowFlow ? Flow : 1,
            BlendMode = BlendMode,
            LockTransparency = target.LockTransparency,

            // Quick Mask paints directly into the selection — don't clip it by itself.
            Selection = Doc.QuickMask && target.Description == "Quick Mask" ? null : Doc.Selection
        };
        ConfigureStroke(stroke, input);
        Stroke = stroke;
        // Both anchors start at the click point, so smoothing lag starts from zero.
        _smoothed = input.Doc;
        _lastInput = input.Doc;
        _lastPressure = input.Pressure;

        // Shift chains from the previous stroke's end.
        if (input.Shift && _lastStrokeEnd is { } anchor)
        {
            // Shift-click draws a straight segment from the previous stroke's end to the click.
            stroke.Begin(anchor, input.Pressure);
            stroke.LineTo(input.Doc, input.Pressure);
        }
        else
        {
            stroke.Begin(input.Doc, input.Pressure);
        }

        // Refresh the target now so the first dab is visible on click.
        target.Apply?.Invoke();
        Host.InvalidateCanvas(stroke.Dirty);

        if (Airbrush)
        {
            // Every 40 ms (25 dabs a second) paint keeps building at the smoothed point even while
            // the pointer is still.
            _airbrushTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };
            _airbrushTimer.Tick += (_, _) =>
            {
                if (Stroke == null)
                {
                    return;
                }

                Stroke.Dab(_smoothed, _lastPressure);
                Host.InvalidateCanvas(DabRect(_smoothed));
            };
            _airbrushTimer.Start();
        }
    }

    private SKRectI DabRect(SKPoint p)
    {
        // Reach covers half the size, scatter and 2 px slack; e.g. Size 30 and Scatter 0.5 give
        // ceil(15 + 15 + 2) = 32, a 64 px square around the point.
        int reach = (int)MathF.Ceiling(Size / 2 + Tip.Scatter * Size + 2);
        return new SKRectI((int)p.X - reach, (int)p.Y - reach, (int)p.X + reach, (int)p.Y + reach);
    }

    public override void PointerMove(ToolInput input)
    {
        Hover = input.Doc;
        if (Stroke == null)
        {
            Host.InvalidateOverlay();
            return;
        }

        _lastInput = input.Doc;
        _lastPressure = input.Pressure;
        SKPoint target = input.Doc;
        // Lag example: Smoothing 0.1 and Size 30 give 0.1 * 30 * 0.8 = 2.4 px; a pointer 10 px
        // away moves the hand 7.6 px toward it. Sizes under 10 count as 10.
        if (Smoothing > 0)
        {
            // Classic string-smoothing: a smoothed hand lagging the pointer by a distance
            // proportional to the setting.
            float lag = Smoothing * Math.Max(10, Size) * 0.8f;
            SKPoint delta = target - _smoothed;
            float dist = delta.Length;
            if (dist <= lag)
            {
                // Inside the lag nothing is drawn, but the raw input and pressure are already
                // stored for release.
                return;
            }

            float advance = dist - lag;
            target = _smoothed + new SKPoint(delta.X / dist * advance, delta.Y / dist * advance);
        }

        // Dirty before this segment, compared after LineTo to pick the repaint region.
        SKRectI before = Stroke.Dirty;
        Stroke.LineTo(target, input.Pressure);
        Target?.Apply?.Invoke();

        // The repaint region spans the old and new smoothed points, so the segment just drawn is
        // covered.
        SKRectI paintArea = DabRect(target);
        paintArea.Union(DabRect(_smoothed));
        // Updated only after the old point has gone into paintArea.
        _smoothed = target;

        Host.InvalidateCanvas(Stroke.Dirty == before ? paintArea : SKRectI.Union(paintArea, DabRect(target)));
        OnStrokeMoved(Stroke);
    }

    protected virtual void OnStrokeMoved(BrushStroke stroke)
    {
    }

    public override void PointerUp(ToolInput input)
    {
        _airbrushTimer?.Stop();
        _airbrushTimer = null;

        if (Stroke == null || Target == null)
        {
            return;
        }

        if (Smoothing > 0)
        {
            // With smoothing the stroke trails the pointer, so a last segment brings it to where
            // the pointer was released.
            Stroke.LineTo(_lastInput, _lastPressure);
        }

        BrushStroke stroke = Stroke;
        PaintTarget target = Target;
        // Fields are cleared before the finish callback so the tool is idle whatever an override
        // does; the locals carry the stroke on.
        Stroke = null;
        Target = null;
        // The chain anchor is the raw release point, not the smoothed one.
        _lastStrokeEnd = _lastInput;
        if (stroke.HasPainted)
        {
            OnStrokeFinished(stroke, target);
        }

        // The canvas is refreshed even when nothing painted; the stroke is disposed only after its
        // Dirty rect is read.
        Host.InvalidateCanvas(stroke.Dirty);
        stroke.Dispose();
    }

    public override void Deactivate()
    {
        Hover = null;
        _lastStrokeEnd = null;
        _airbrushTimer?.Stop();
        _airbrushTimer = null;
        base.Deactivate();
    }

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        if (key == Key.OemOpenBrackets && !modifiers.HasFlag(KeyModifiers.Shift))
        {
            // Steps scale with size: under 10 by 1, under 100 by 5, otherwise by 10%; e.g. 200
            // becomes 180, never below 1.
            Size = Math.Max(1, Size < 10 ? Size - 1 : Size < 100 ? Size - 5 : Size * 0.9f);
            Host.RefreshOptions();
            Host.InvalidateOverlay();
            return true;
        }

        if (key == Key.OemCloseBrackets && !modifiers.HasFlag(KeyModifiers.Shift))
        {
            // e.g. 8 becomes 9, 50 becomes 55, 200 becomes 220, capped at 5000.
            Size = Math.Min(5000, Size < 10 ? Size + 1 : Size < 100 ? Size + 5 : Size * 1.1f);
            Host.RefreshOptions();
            Host.InvalidateOverlay();
            return true;
        }

        // Reached only with Shift held, since unshifted brackets returned above; hardness moves by
        // 0.25 within 0..1.
        if (key is Key.OemOpenBrackets or Key.OemCloseBrackets)
        {
            Tip.Hardness = Math.Clamp(Tip.Hardness + (key == Key.OemCloseBrackets ? 0.25f : -0.25f), 0, 1);
            Host.RefreshOptions();
            return true;
        }

        // Digits with no modifiers set opacity: 1 gives 10%, 5 gives 50%, 0 gives 100%.
        if (key is >= Key.D0 and <= Key.D9 && modifiers == KeyModifiers.None)
        {
            int digit = key - Key.D0;
            Opacity = digit == 0 ? 1 : digit / 10f;
            Host.RefreshOptions();
            return true;
        }

        return base.KeyDown(key, modifiers);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        // No outline when the tip would span fewer than 3 screen pixels.
        if (Hover is not { } p || Size * context.Zoom < 3)
        {
            return;
        }

        // Flattened or square tips are traced as a 48-point ellipse with radii Size/2 and Size/2 *
        // Roundness, rotated by Tip.Angle degrees around the hover point.
        if (Tip.Roundness < 0.99f || Tip.Shape == BrushTipShape.Square)
        {
            float rx = Size / 2, ry = rx * Tip.Roundness;
            float angle = Tip.Angle * MathF.PI / 180;
            List<SKPoint> pts = new();
            for (int i = 0; i < 48; i++)
            {
                float t = i / 48f * MathF.PI * 2;
                float x = MathF.Cos(t) * rx, y = MathF.Sin(t) * ry;
                pts.Add(new SKPoint(p.X + x * MathF.Cos(angle) - y * MathF.Sin(angle),
                    p.Y + x * MathF.Sin(angle) + y * MathF.Cos(angle)));
            }

            context.Polygon(pts, true);
            return;
        }

        context.Circle(p, Size / 2 * context.Zoom);
    }

    protected void BuildBrushOptions(OptionsBuilder options, bool blendMode = true, bool opacity = true,
        bool flow = true)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.Separator();
        if (blendMode)
        {
            options.BlendMode(() => BlendMode, m => BlendMode = m);
        }

        if (opacity)
        {
            options.Percent(Strings.EditorCommands_OpacityColon, () => Opacity, v => Opacity = v, Strings.BrushToolBase_OpacityTip);
        }

        // Flow and the airbrush toggle both need flow and ShowFlow, so the pencil shows neither.
        if (flow && ShowFlow)
        {
            options.Percent(Strings.Tools_FlowColon, () => Flow, v => Flow = v, Strings.BrushToolBase_FlowTip);
        }

        if (flow && ShowFlow)
        {
            options.IconButton("photo-editor/airbrush", Strings.BrushToolBase_AirbrushTip, () => { Airbrush = !Airbrush; Host.RefreshOptions(); }, Airbrush);
        }

        options.Percent(Strings.BrushToolBase_SmoothingColon, () => Smoothing, v => Smoothing = v);
        options.Check(Strings.BrushToolBase_PressureSize, () => Tip.PressureSize, v => Tip.PressureSize = v, Strings.BrushesPanel_PressureSize);
    }
}

/// <summary>Loose painting: soft round tip, host foreground color.</summary>
public sealed class BrushTool : BrushToolBase
{
    public BrushTool(IEditorHost host) : base(host)
    {
    }

    public override ToolId Id => ToolId.Brush;
    public override string Name => Strings.BrushTools_BrushTool;
    public override string Hint => Strings.BrushTools_BrushHint;

    /// <summary>
    /// The foreground colour is read once per stroke, at PointerDown.
    /// </summary>
    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input) => stroke.Color = Host.Foreground;

    public override void BuildOptions(OptionsBuilder options) => BuildBrushOptions(options);
}

/// <summary>
/// Aliased 1px painting. With <see cref="AutoErase"/>, a stroke that starts on a pixel matching
/// the foreground color paints in the background color.
/// </summary>
public sealed class PencilTool : BrushToolBase
{
    public PencilTool(IEditorHost host) : base(host)
    {
        // A 1 px hard tip whose opacity ignores pressure, with smoothing off so each move draws
        // straight to the pointer.
        Size = 1;
        Tip = new BrushPreset { Name = Strings.Resources_HardPixel, Hardness = 1, Spacing = 0.05f, PressureOpacity = false };
        Smoothing = 0;
    }

    public override ToolId Id => ToolId.Pencil;
    public override string Name => Strings.BrushTools_PencilTool;
    public override string Hint => Strings.BrushTools_PencilHint;

    /// <summary>Erase with the background color on pixels matching the foreground.</summary>
    public bool AutoErase { get; set; }

    protected override bool ShowFlow => false;

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        stroke.Aliased = true;
        stroke.Color = Host.Foreground;
        // The pixel under the click is read from the active layer in layer coordinates (document
        // pixel minus layer offset); a colour distance under 4 from the foreground switches this
        // stroke to the background colour.
        if (AutoErase && Doc?.ActiveLayer is RasterLayer layer
            && ColorMath.Distance(ImageOps.GetPixel(layer.Surface.Bitmap,
                input.DocPixel.X - layer.Offset.X, input.DocPixel.Y - layer.Offset.Y),
                ColorMath.FromColor(Host.Foreground)) < 4)
        {
            stroke.Color = Host.Background;
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        BuildBrushOptions(options);
        options.Check(Strings.BrushTools_AutoErase, () => AutoErase, v => AutoErase = v);
    }
}
