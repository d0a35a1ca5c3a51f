/*
 * Static dialog helpers that build a Form, show it, and then apply the confirmed values to the
 * window's sprite or editor settings. Each method captures the sprite before showing the form, and
 * does nothing if the dialog is cancelled or the window holds another sprite by the time it
 * closes. Pixel-heavy edits (resize, colour reduction, remap) run in Task.Run inside RunBusyAsync.
 * Those edits, like the other sprite edits, are recorded with w.Commit under the command title
 * with its "..." removed. The onion, grid, symmetry and cel dialogs preview changes live through
 * form.Changed and restore the earlier values on cancel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.UI.Commands;
using Loc = VelveVik.PixelEditor.Localization.Strings;

namespace VelveVik.PixelEditor.UI.Dialogs;

/// <summary>Dialogs that reshape the sprite: size, frames, layers, cels and reductions.</summary>
public static class SpriteDialogs
{
    // --- Size ---------------------------------------------------------------

    public static async Task SpriteSizeAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        var form = new Form(w);
        // These are filled by the configure callbacks passed to form.Number, so each ValueChanged
        // handler below can write to the other two boxes.
        NumericUpDown? widthBox = null, heightBox = null, percentBox = null;
        // Re-entry guard: setting one box's Value raises that box's ValueChanged, which would
        // otherwise write back to the box that started the change.
        var syncing = false;
        var width = form.Number(Loc.Options_Width, 1, Sprite.MaxSize, sprite.Width, configure: b => widthBox = b);
        var height = form.Number(Loc.Options_Height, 1, Sprite.MaxSize, sprite.Height, configure: b => heightBox = b);
        var percent = form.Number(Loc.Dialog_Percent, 1, 6400, 100, increment: 100, configure: b => percentBox = b);
        var keep = form.Check(Loc.Dialog_KeepProportions, true);
        var method = form.Combo(Loc.Dialog_Method, EnumNames.ResizeMethods, ResizeMethod.Nearest);
        form.Note(Loc.Dialog_ResizeNote);

        widthBox!.ValueChanged += (_, _) =>
        {
            if (syncing || !keep()) return;
            syncing = true;
            // Example: for a 64x32 sprite, typing width 128 gives height round(128*32/64) = 64 and
            // percent round(128*100/64) = 200, each clamped to its box's range.
            heightBox!.Value = Math.Clamp((int)Math.Round(width() * (double)sprite.Height / sprite.Width), 1, Sprite.MaxSize);
            percentBox!.Value = Math.Clamp((int)Math.Round(width() * 100.0 / sprite.Width), 1, 6400);
            syncing = false;
        };
        heightBox!.ValueChanged += (_, _) =>
        {
            if (syncing || !keep()) return;
            syncing = true;
            widthBox!.Value = Math.Clamp((int)Math.Round(height() * (double)sprite.Width / sprite.Height), 1, Sprite.MaxSize);
            percentBox!.Value = Math.Clamp((int)Math.Round(height() * 100.0 / sprite.Height), 1, 6400);
            syncing = false;
        };
        percentBox!.ValueChanged += (_, _) =>
        {
            // Unlike the width and height handlers, this one ignores the keep-proportions box and
            // always scales both dimensions from the original size.
            if (syncing) return;
            syncing = true;
            widthBox!.Value = Math.Clamp((int)Math.Round(sprite.Width * percent() / 100.0), 1, Sprite.MaxSize);
            heightBox!.Value = Math.Clamp((int)Math.Round(sprite.Height * percent() / 100.0), 1, Sprite.MaxSize);
            syncing = false;
        };

        if (!await form.ShowAsync(Loc.Command_SpriteSize.Replace("...", string.Empty), 400) || w.Sprite != sprite)
            return;
        // An unchanged size commits nothing, so no empty step is recorded.
        if (width() == sprite.Width && height() == sprite.Height) return;

        // The values are read into locals before the busy task starts, so the background resize
        // works on fixed numbers rather than reading the form's controls off the UI thread.
        var newWidth = width();
        var newHeight = height();
        var chosen = method();
        await w.RunBusyAsync(Loc.Status_Resizing, async _ =>
        {
            await Task.Run(() => SpriteOps.Resize(sprite, newWidth, newHeight, chosen));
            w.Commit(Loc.Command_SpriteSize.Replace("...", string.Empty));
            w.View.NeedsFit = true;
        });
    }

    public static async Task CanvasSizeAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        var form = new Form(w);
        var width = form.Number(Loc.Options_Width, 1, Sprite.MaxSize, sprite.Width);
        var height = form.Number(Loc.Options_Height, 1, Sprite.MaxSize, sprite.Height);

        // Anchor per axis is 0, 1 or 2, with 1 as the centre default; button i sits at column i %
        // 3 and row i / 3.
        var anchorX = 1;
        var anchorY = 1;
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto"), RowDefinitions = new RowDefinitions("Auto,Auto,Auto"), HorizontalAlignment = HorizontalAlignment.Center };
        var buttons = new List<Button>();
        for (var i = 0; i < 9; i++)
        {
            // ax and ay are declared inside the loop, so each click handler captures its own cell
            // rather than the final loop value.
            var ax = i % 3;
            var ay = i / 3;
            var button = new Button { Classes = { "icon" }, Width = 24, Height = 24, Margin = new Thickness(1), Content = new Border { Width = 8, Height = 8, Background = Ui.TextBrush } };
            button.Click += (_, _) =>
            {
                anchorX = ax;
                anchorY = ay;
                Highlight();
            };
            Grid.SetColumn(button, ax);
            Grid.SetRow(button, ay);
            buttons.Add(button);
            grid.Children.Add(button);
        }
        // As a local function, Highlight is in scope for the click handlers above even though it
        // is declared after them.
        void Highlight()
        {
            for (var i = 0; i < buttons.Count; i++)
                buttons[i].Classes.Set("checked", (i % 3) == anchorX && (i / 3) == anchorY);
        }
        Highlight();
        form.AddRow(Loc.Dialog_Anchor, grid);

        if (!await form.ShowAsync(Loc.Command_CanvasSize.Replace("...", string.Empty), 360) || w.Sprite != sprite)
            return;
        if (width() == sprite.Width && height() == sprite.Height) return;

        var newWidth = width();
        var newHeight = height();
        // The offset places the old image in the new canvas: anchor 0 adds nothing, 1 adds half
        // the growth, 2 adds all of it. Example: width 10 to 20 with centre anchor gives dx =
        // 10*1/2 = 5; shrinking 10 to 7 gives -3/2 = -1, since integer division truncates toward
        // zero.
        var dx = (newWidth - sprite.Width) * anchorX / 2;
        var dy = (newHeight - sprite.Height) * anchorY / 2;
        // Unlike the scaling resize, this runs directly on the UI thread without RunBusyAsync.
        SpriteOps.ResizeCanvas(sprite, newWidth, newHeight, dx, dy);
        w.Commit(Loc.Command_CanvasSize.Replace("...", string.Empty));
        w.View.NeedsFit = true;
    }

    // --- Colours ------------------------------------------------------------

    public static async Task ReduceColorsAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        var form = new Form(w);
        // The default is 16, lowered to the palette size but never below 2: a 5-colour palette
        // gives 5, a 40-colour palette gives 16.
        var count = form.Number(Loc.Dialog_ColorCount, 2, 256, Math.Min(16, Math.Max(2, sprite.Palette.Count)));
        var dither = form.Combo(Loc.Options_Dither, EnumNames.RemapDithers, RemapDither.None);
        var binary = form.Check(Loc.Dialog_BinaryAlpha, true);
        form.Note(Loc.Dialog_ReduceColors_Note);
        if (!await form.ShowAsync(Loc.Command_ReduceColors.Replace("...", string.Empty), 400) || w.Sprite != sprite)
            return;

        // Every non-null cel buffer of every pixel layer is gathered, and Distinct drops repeats
        // so a buffer shared by several cels is counted and remapped once.
        var buffers = sprite.PixelLayers.SelectMany(l => l.Cels).Where(c => c != null).Select(c => c.Buffer).Distinct().ToList();
        var colors = count();
        var mode = dither();
        var binaryAlpha = binary();
        await w.RunBusyAsync(Loc.Status_ReducingColors, async _ =>
        {
            await Task.Run(() =>
            {
                // The new palette is built from all gathered pixels first, then every buffer is
                // remapped to it, and only then does it become the sprite's palette.
                var palette = Palettes.FromImages(buffers, colors);
                sprite.ReplaceContent(sprite.Width, sprite.Height, b => Palettes.Remap(b, palette, mode, binaryAlpha), s => s);
                sprite.Palette = palette;
            });
            w.Commit(Loc.Command_ReduceColors.Replace("...", string.Empty));
        });
    }

    public static async Task RemapToPaletteAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        var form = new Form(w);
        var dither = form.Combo(Loc.Options_Dither, EnumNames.RemapDithers, RemapDither.None);
        var binary = form.Check(Loc.Dialog_BinaryAlpha, false);
        form.Note(Loc.Dialog_Remap_Note);
        if (!await form.ShowAsync(Loc.Palette_RemapSprite.Replace("...", string.Empty), 400) || w.Sprite != sprite)
            return;

        // ToList copies the palette into a new list, so the background remap works from that
        // snapshot.
        var palette = sprite.Palette.ToList();
        var mode = dither();
        var binaryAlpha = binary();
        await w.RunBusyAsync(Loc.Status_ReducingColors, async _ =>
        {
            await Task.Run(() => sprite.ReplaceContent(sprite.Width, sprite.Height, b => Palettes.Remap(b, palette, mode, binaryAlpha), s => s));
            w.Commit(Loc.Palette_RemapSprite.Replace("...", string.Empty));
        });
    }

    // --- Layers, frames, cels -------------------------------------------------

    public static async Task LayerPropertiesAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        var layer = sprite.ActiveLayer;
        var id = layer.Id;
        var form = new Form(w);
        var name = form.Text(Loc.Dialog_Name, layer.Name);
        // Opacity is stored as 0–255 but shown as a percentage: 128 shows as round(50.2) = 50, and
        // saving 50 gives round(127.5) = 128.
        var opacity = form.Slider(Loc.Options_Opacity, 0, 100, (int)Math.Round(layer.Opacity * 100.0 / 255));
        var blend = form.Combo(Loc.Dialog_BlendMode, EnumNames.BlendModes, layer.Blend);
        var visible = form.Check(Loc.Command_LayerVisible, layer.Visible);
        var locked = form.Check(Loc.Command_LayerLock, layer.Locked);
        if (!await form.ShowAsync(Loc.Command_LayerProperties.Replace("...", string.Empty), 380) || w.Sprite != sprite)
            return;

        // The layer is looked up again by id after the dialog closes; if it no longer exists,
        // nothing is changed.
        var target = sprite.FindLayer(id);
        if (target == null) return;
        // A blank or whitespace-only name keeps the current name; otherwise the name is trimmed.
        target.Name = string.IsNullOrWhiteSpace(name()) ? target.Name : name().Trim();
        target.Opacity = (int)Math.Round(opacity() * 255.0 / 100);
        target.Blend = blend();
        target.Visible = visible();
        target.Locked = locked();
        sprite.Touch();
        w.Commit(Loc.Command_LayerProperties.Replace("...", string.Empty));
    }

    public static async Task FramePropertiesAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        // "Selected frames" is ambiguous when only one frame is active, so the
        // dialog names the span it's about to change before the user confirms.
        var from = sprite.RangeFrom;
        var to = sprite.RangeTo;
        var form = new Form(w);
        // Frame indices are zero-based internally and shown one-based.
        form.Note(from == to ? string.Format(Loc.Dialog_FrameNumber, from + 1) : string.Format(Loc.Dialog_FrameRange, from + 1, to + 1));
        var duration = form.Number(Loc.Dialog_DurationMs, 1, 65535, sprite.Frames[sprite.ActiveFrame].Duration, increment: 10);
        var all = form.Check(Loc.Dialog_AllFrames, false);
        if (!await form.ShowAsync(Loc.Command_FrameProperties.Replace("...", string.Empty), 340) || w.Sprite != sprite)
            return;
        // With "all frames" checked the span becomes 0 to the last frame, otherwise the selected
        // range.
        EditorCommands.SetFrameDuration(w, all() ? 0 : from, all() ? sprite.Frames.Count - 1 : to, duration());
    }

    public static async Task CelPropertiesAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        var cel = sprite.GetCel((PixelLayer)sprite.ActiveLayer, sprite.ActiveFrame);
        if (cel == null) return;
        var form = new Form(w);
        var opacity = form.Slider(Loc.Options_Opacity, 0, 100, (int)Math.Round(cel.Opacity * 100.0 / 255));
        // Each change writes the cel's opacity immediately as a live preview; confirming commits
        // it, and cancelling calls RevertEdit to undo the preview before the panels refresh.
        form.Changed += () =>
        {
            cel.Opacity = (int)Math.Round(opacity() * 255.0 / 100);
            sprite.Touch();
            w.InvalidateCanvas();
        };
        if (await form.ShowAsync(Loc.Command_CelProperties.Replace("...", string.Empty), 360))
            w.Commit(Loc.Command_CelProperties.Replace("...", string.Empty));
        else
        {
            w.RevertEdit();
            w.RefreshPanels();
        }
    }

    // --- Tags & symmetry ----------------------------------------------------

    static readonly uint[] TagColors = { 0xFF4A90D9, 0xFF3FB950, 0xFFE5534B, 0xFFD29922, 0xFFA371F7, 0xFF39C5CF, 0xFFDB61A2, 0xFF8B949E };

    public static async Task TagAsync(PixelEditorWindow w, Tag? existing)
    {
        var sprite = w.Sprite;
        // The tag's position is recorded now so the same tag object is edited after the dialog; -1
        // means a new tag.
        var index = existing != null ? sprite.Tags.IndexOf(existing) : -1;
        var form = new Form(w);
        var name = form.Text(Loc.Dialog_Name, existing?.Name ?? string.Format(Loc.Tag_DefaultName, sprite.Tags.Count + 1));
        var from = form.Number(Loc.Dialog_FromFrame, 1, sprite.Frames.Count, (existing?.From ?? sprite.RangeFrom) + 1);
        var to = form.Number(Loc.Dialog_ToFrame, 1, sprite.Frames.Count, (existing?.To ?? sprite.RangeTo) + 1);
        var direction = form.Combo(Loc.Dialog_Direction, EnumNames.Directions, existing?.Direction ?? TagDirection.Forward);
        var repeat = form.Number(Loc.Dialog_Repeat, 1, 99, Math.Max(1, existing?.Repeat ?? 1));
        // New tags cycle through the eight preset colours by tag count, so the ninth tag reuses
        // the first colour.
        var color = form.Color(Loc.Dialog_Color, existing?.Color ?? TagColors[sprite.Tags.Count % TagColors.Length]);
        var title = existing != null ? Loc.Command_TagProperties.Replace("...", string.Empty) : Loc.Command_NewTag.Replace("...", string.Empty);
        if (!await form.ShowAsync(title, 380) || w.Sprite != sprite)
            return;

        // If the stored index is no longer valid, a fresh Tag is created instead.
        var tag = index >= 0 && index < sprite.Tags.Count ? sprite.Tags[index] : new Tag();
        tag.Name = string.IsNullOrWhiteSpace(name()) ? tag.Name : name().Trim();
        // Reversed bounds are swapped and made zero-based: from 5 and to 2 give From 1 and To 4.
        tag.From = Math.Min(from(), to()) - 1;
        tag.To = Math.Max(from(), to()) - 1;
        tag.Direction = direction();
        tag.Repeat = repeat();
        tag.Color = Argb.Opaque(color());
        // The Contains check keeps an edited existing tag from being added a second time.
        if (!sprite.Tags.Contains(tag))
            sprite.Tags.Add(tag);
        // Tags are ordered by start frame; tags that start together put the longer span (later
        // end) first.
        sprite.Tags.Sort((a, b) => a.From != b.From ? a.From.CompareTo(b.From) : b.To.CompareTo(a.To));
        w.Commit(title);
    }

    public static async Task OnionSettingsAsync(PixelEditorWindow w)
    {
        var s = w.Settings;
        // A snapshot of all seven onion settings, restored if the dialog is cancelled.
        var before = (s.OnionSkin, s.OnionPrevious, s.OnionNext, s.OnionOpacity, s.OnionTint, s.OnionTagOnly, s.OnionLoop);
        var form = new Form(w);
        var enabled = form.Check(Loc.Command_OnionSkin, s.OnionSkin);
        var previous = form.Number(Loc.Dialog_OnionPrevious, 0, 5, s.OnionPrevious);
        var next = form.Number(Loc.Dialog_OnionNext, 0, 5, s.OnionNext);
        var opacity = form.Slider(Loc.Options_Opacity, 5, 100, s.OnionOpacity);
        var tint = form.Check(Loc.Dialog_OnionTint, s.OnionTint);
        var tagOnly = form.Check(Loc.Dialog_OnionTagOnly, s.OnionTagOnly);
        var loop = form.Check(Loc.Dialog_OnionLoop, s.OnionLoop);

        // Tuple deconstruction assigns all seven settings in one statement, then redraws the
        // canvas.
        void Apply((bool, int, int, int, bool, bool, bool) v) { (s.OnionSkin, s.OnionPrevious, s.OnionNext, s.OnionOpacity, s.OnionTint, s.OnionTagOnly, s.OnionLoop) = v; w.InvalidateCanvas(); }
        form.Changed += () => Apply((enabled(), previous(), next(), opacity(), tint(), tagOnly(), loop()));

        // Cancel restores the snapshot; the timeline and options are refreshed either way.
        if (!await form.ShowAsync(Loc.Command_OnionSettings.Replace("...", string.Empty), 380))
            Apply(before);
        w.RefreshTimeline();
        w.RefreshOptions();
    }

    public static async Task GridSettingsAsync(PixelEditorWindow w)
    {
        var s = w.Settings;
        var before = (s.ShowGrid, s.GridWidth, s.GridHeight, s.GridColor);
        var form = new Form(w);
        // The checkbox starts checked regardless of the saved setting, matching the grid being
        // forced on while the dialog is open.
        var show = form.Check(Loc.Command_Grid, true);
        var width = form.Number(Loc.Options_Width, 1, 1024, s.GridWidth);
        var height = form.Number(Loc.Options_Height, 1, 1024, s.GridHeight);
        var color = form.Color(Loc.Dialog_Color, EditorSettings.ParseColor(s.GridColor, 0xFF00A0FF));

        void Apply((bool, int, int, string) v)
        {
            (s.ShowGrid, s.GridWidth, s.GridHeight, s.GridColor) = v;
            w.Canvas.InvalidateVisual();
        }
        void ApplyAndRefresh()
        {
            // The colour is stored back as a "#"-prefixed hex string, the same form ParseColor
            // reads.
            Apply((show(), width(), height(), "#" + Argb.ToHex(color())));
        }
        form.Changed += ApplyAndRefresh;

        // The grid is shown while the dialog is open so changes are visible.
        Apply((true, s.GridWidth, s.GridHeight, s.GridColor));

        if (!await form.ShowAsync(Loc.Command_GridSettings.Replace("...", string.Empty), 340))
            Apply(before);
        w.RefreshOptions();
    }

    public static async Task SymmetryAxisAsync(PixelEditorWindow w)
    {
        var view = w.View;
        // A snapshot of both axis values, restored on cancel.
        var before = (view.AxisX2, view.AxisY2);
        var form = new Form(w);
        form.Note(Loc.Dialog_SymmetryAxis_Note);
        // Each axis box accepts 0 up to twice the sprite's size on that axis.
        var x = form.Number(Loc.Dialog_AxisX, 0, view.Sprite.Width * 2, view.AxisX2);
        var y = form.Number(Loc.Dialog_AxisY, 0, view.Sprite.Height * 2, view.AxisY2);
        void Apply() { view.AxisX2 = x(); view.AxisY2 = y(); w.Canvas.InvalidateVisual(); }
        form.Changed += Apply;
        if (!await form.ShowAsync(Loc.Command_SymmetryAxis.Replace("...", string.Empty), 360))
            (view.AxisX2, view.AxisY2) = before;
        // The canvas is redrawn in both cases so it shows either the restored or the confirmed
        // axis.
        w.Canvas.InvalidateVisual();
    }
}
