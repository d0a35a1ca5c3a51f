/*
 * Builds a tool's options-bar row out of Avalonia controls. Most helpers create one control, set
 * its initial state from a getter, push user edits through a setter, and append the control to
 * Root, so controls appear left to right in the order the helpers are called. The getter is read
 * when the control is built and again only where a helper refreshes its own visuals (color swatch,
 * selection-mode buttons, brush preview). The host supplies the window for the color dialog, the
 * saved brush presets, overlay invalidation and an options refresh. TipPreview and SplitWords are
 * static and build or return values without touching Root.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.Core;

namespace VelveVik.PhotoEditor.UI;

/// <summary>
/// Builds a tool's options bar row: labels, number boxes, combos, checks,
/// buttons and pickers, all appended to <see cref="Root"/>.
/// </summary>
public sealed class OptionsBuilder(VelveVik.PhotoEditor.Tools.IEditorHost host) {

    /// <summary>
    /// Every helper appends here through Add, so the order of the builder calls is the visual order
    /// of the row.
    /// </summary>
    public StackPanel Root { get; } = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };

    public void Add(Control control) => Root.Children.Add(control);

    /// <summary>
    /// Returned so that Number can turn the caption into a drag scrubber; the 4-pixel left margin
    /// separates the label from the previous control.
    /// </summary>
    public TextBlock Label(string text, string? tooltip = null) {
        var label = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
        if (tooltip is not null) ToolTip.SetTip(label, tooltip);
        Add(label);
        return label;
    }

    /// <summary>Vertical separator between option groups.</summary>
    public void Separator() => Add(new Border { Classes = { "vsep" } });

    /// <summary>
    /// Compact numeric box with a drag-to-scrub caption (drag left/right on the
    /// label) and a slider flyout for ranges that are slideable.
    /// Shift+drag scrubs 10x. Returns the box.
    /// </summary>
    public NumericUpDown Number(string label, double min, double max,
        System.Func<double> get, System.Action<double> set, string format = "0",
        string? suffix = null, double increment = 1, double width = 50, string? tooltip = null) {
        // A null or empty label gives no caption, and then there is no drag scrubber either.
        var caption = string.IsNullOrEmpty(label) ? null : Label(label, tooltip);

        // Value box without the spinner column; a slider flyout covers the
        // ranges that are slideable.
        var box = new NumericUpDown {
            Minimum = (decimal)min,
            Maximum = (decimal)max,
            Value = (decimal)Math.Clamp(get(), min, max),
            Increment = (decimal)increment,
            FormatString = format,
            Width = width,
            ShowButtonSpinner = false,
            VerticalAlignment = VerticalAlignment.Center,
        };
        if (tooltip is not null) ToolTip.SetTip(box, tooltip);
        // This handler is attached after the initializer has set Value, so building the box never
        // calls set. A cleared box (null NewValue) is not forwarded to the setter.
        box.ValueChanged += (_, e) => { if (e.NewValue is { } v) set((double)v); };

        // Drag scrubber on the caption.
        if (caption is not null) {
            caption.Cursor = new Cursor(StandardCursorType.SizeWestEast);
            // Per-control drag state captured by the three handlers below; a null dragStart means
            // no drag is in progress.
            Point? dragStart = null;
            double startValue = 0;
            caption.PointerPressed += (_, e) => {
                dragStart = e.GetPosition(caption);
                // The drag is measured relative to the value at press time, so each move
                // recomputes from startValue rather than accumulating; an empty box counts as 0.
                startValue = (double)(box.Value ?? 0);
                // Capturing the pointer keeps move and release events coming to the caption after
                // the cursor leaves it.
                e.Pointer.Capture(caption);
                e.Handled = true;
            };
            caption.PointerMoved += (_, e) => {
                if (dragStart is not { } start) return;
                double dx = e.GetPosition(caption).X - start.X;
                // Spans wider than 200 scrub in whole units whatever the increment. Two pixels
                // make one step, and Shift multiplies the step by ten. Example: range 0..1 with
                // increment 0.1 and dx = 30 gives Round(15) × 0.1 = 1.5 above the start, clamped
                // to 1. Math.Round uses banker's rounding, so dx = 5 gives 2 steps.
                double step = max - min > 200 ? 1 : increment;
                if ((e.KeyModifiers & KeyModifiers.Shift) != 0) step *= 10;
                // Writing box.Value raises ValueChanged, which calls set and moves the slider, so
                // scrubbing needs no separate setter call.
                box.Value = (decimal)Math.Clamp(startValue + Math.Round(dx / 2) * step, min, max);
            };
            caption.PointerReleased += (_, e) => { dragStart = null; e.Pointer.Capture(null); };
        }

        var wrap = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        wrap.Children.Add(box);
        if (suffix is not null) wrap.Children.Add(new TextBlock { Text = suffix, Classes = { "dim" }, VerticalAlignment = VerticalAlignment.Center });

        // Slider flyout for ranges worth sliding.
        if (max - min <= 5000) {
            // The slider is offered only when the span is at most 5000. It starts at the box's
            // already clamped value.
            var slider = new Slider {
                Minimum = min, Maximum = Math.Min(max, min + 5000), Value = (double)(box.Value ?? 0),
                Width = 180,
            };
            // Slider positions are snapped to multiples of increment before they reach the box.
            // Example: increment 0.5 and slider 3.3 give Round(6.6) = 7, so 3.5.
            slider.ValueChanged += (_, e) => box.Value = (decimal)Math.Round(e.NewValue / increment) * (decimal)increment;
            // Moves the slider only when it differs from the box's value by more than a tiny
            // tolerance, which stops the slider→box→slider echo once both agree.
            box.ValueChanged += (_, e) => {
                if (e.NewValue is decimal dv && Math.Abs(slider.Value - (double)dv) > 0.000001) slider.Value = (double)dv;
            };
            var sliderBtn = new Button {
                Classes = { "icon" },
                Content = new IconView("photo-editor/chevron-down", 10),
                Padding = new Thickness(2, 4),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The slider opens in a flyout under the chevron button, so it takes no room in the
            // bar.
            sliderBtn.Flyout = new Flyout { Content = slider, Placement = PlacementMode.BottomEdgeAlignedRight };
            wrap.Children.Add(sliderBtn);
        }
        Add(wrap);
        // Returns the box itself rather than the wrapping panel, so callers can read or set its
        // value directly.
        return box;
    }

    /// <summary>0–100 % number box over a 0..1 value.</summary>
    public NumericUpDown Percent(string label, System.Func<float> get, System.Action<float> set, string? tooltip = null)
        => Number(label, 0, 100, () => get() * 100, v => set((float)(v / 100.0)), "0", "%", width: 40, tooltip: tooltip);

    public ComboBox Combo<T>(string? label, System.Collections.Generic.IEnumerable<(string Text, T Value)> items, System.Func<T> get, System.Action<T> set, double width = 120, string? tooltip = null) {
        if (label is not null) Label(label);
        // The list is materialized so that a combo index maps directly to the same index in list.
        var list = items.ToList();
        var combo = new ComboBox { Width = width, VerticalAlignment = VerticalAlignment.Center };
        foreach (var i in list) combo.Items.Add(new ComboBoxItem { Content = i.Text });
        var current = get();
        // When the current value is not among the items, FindIndex returns -1 and the first entry
        // is shown. The setter is not called here, because the handler is attached afterwards, so
        // the stored value keeps whatever get returned.
        combo.SelectedIndex = Math.Max(0, list.FindIndex(i => Equals(i.Value, current)));
        combo.SelectionChanged += (_, _) => {
            // The range check ignores the -1 index a combo reports when nothing is selected.
            if (combo.SelectedIndex >= 0 && combo.SelectedIndex < list.Count) set(list[combo.SelectedIndex].Value);
        };
        if (tooltip is not null) ToolTip.SetTip(combo, tooltip);
        Add(combo);
        return combo;
    }

    /// <summary>
    /// Items follow Enum.GetValues order. Their text comes from the optional text delegate, or from
    /// EnumNames.Get when the delegate is null.
    /// </summary>
    public ComboBox EnumCombo<T>(string? label, System.Func<T> get, System.Action<T> set, double width = 120, System.Func<T, string>? text = null) where T : struct, System.Enum
        => Combo(label, System.Enum.GetValues<T>().Select(v => (text?.Invoke(v) ?? EnumNames.Get(v), v)), get, set, width);

    /// <summary>Splits CamelCase into spaced words ("ColorBurn" → "Color Burn").</summary>
    public static string SplitWords(string text) => string.Concat(text.Select((c, i) => i > 0 && char.IsUpper(c) && !char.IsUpper(text[i - 1]) ? $" {c}" : c.ToString()));

    /// <summary>Blend mode picker (the options bar's "Mode:" combo).</summary>
    public ComboBox BlendMode(System.Func<VelveVik.PhotoEditor.Core.LayerBlendMode> get, System.Action<VelveVik.PhotoEditor.Core.LayerBlendMode> set, bool paintModes = true)
        => Combo(Localization.Strings.EditorCommands_ModeColon,
            (paintModes ? VelveVik.PhotoEditor.Core.BlendModes.PaintModes : VelveVik.PhotoEditor.Core.BlendModes.LayerModes)
                .Select(m => (VelveVik.PhotoEditor.Core.BlendModes.GetName(m), m)), get, set);

    public CheckBox Check(string text, System.Func<bool> get, System.Action<bool> set, string? tooltip = null) {
        var box = new CheckBox { Content = text, IsChecked = get(), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
        // IsChecked == true maps both false and the indeterminate null to false.
        box.IsCheckedChanged += (_, _) => set(box.IsChecked == true);
        if (tooltip is not null) ToolTip.SetTip(box, tooltip);
        Add(box);
        return box;
    }

    public Button Button(string text, System.Action click, string? tooltip = null) {
        var button = new Button { Content = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0) };
        // The click delegate receives no arguments; any state it needs comes from the caller's
        // closure.
        button.Click += (_, _) => click();
        if (tooltip is not null) ToolTip.SetTip(button, tooltip);
        Add(button);
        return button;
    }

    /// <summary>Icon-only toggle/action button for an options bar — 26px square.</summary>
    public Button IconButton(string iconKey, string tooltip, System.Action click, bool active = false) {
        var button = new Button {
            Classes = { "icon" },
            Content = new IconView(iconKey, 16),
            Width = 26, Height = 24,
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The "checked" class is set once from active and never changed here; a toggle has to
        // update the returned button's class itself.
        button.Classes.Set("checked", active);
        ToolTip.SetTip(button, tooltip);
        button.Click += (_, _) => click();
        Add(button);
        return button;
    }

    public TextBox Text(string? label, System.Func<string> get, System.Action<string> set, double width = 120) {
        if (label is not null) Label(label);
        var box = new TextBox { Text = get(), Width = width, VerticalAlignment = VerticalAlignment.Center };
        // Every text change calls set, so the setter sees each intermediate edit; a null Text is
        // passed on as an empty string.
        box.TextChanged += (_, _) => set(box.Text ?? string.Empty);
        Add(box);
        return box;
    }

    /// <summary>Color swatch that opens the color dialog on click. Optionally offers a "no color" entry in its context menu.</summary>
    public Button ColorButton(string tooltip, System.Func<SkiaSharp.SKColor> get, System.Action<SkiaSharp.SKColor> set, bool allowNone = false, System.Func<bool>? isNone = null, System.Action? setNone = null) {
        var swatch = new Border { Width = 20, Height = 20, BorderBrush = new SolidColorBrush(Color.FromRgb(0x9A, 0x9A, 0x9A), 1), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(2) };
        // Refresh rebuilds the swatch brush from the current getter results; it runs at creation,
        // after a pick and after choosing no color.
        void Refresh() {
            var c = get();
            // When isNone reports true, the swatch shows a white square crossed by a thin red
            // diagonal band (gradient stops 0.44 to 0.56, running from bottom-left to top-right)
            // instead of the color.
            swatch.Background = isNone?.Invoke() == true
                ? new LinearGradientBrush {
                    StartPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
                    EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
                    GradientStops = { new Avalonia.Media.GradientStop(Colors.White, 0.44), new Avalonia.Media.GradientStop(Color.FromRgb(0xE0, 0x30, 0x30), 0.5), new Avalonia.Media.GradientStop(Colors.White, 0.56) },
                }
                : new SolidColorBrush(Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue), 1);
        }
        Refresh();
        var button = new Button { Classes = { "icon" }, Content = swatch, Padding = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
        ToolTip.SetTip(button, tooltip);
        button.Click += async (_, _) => {
            // The dialog opens on the current color and uses the tooltip as its title argument. A
            // null result leaves the color and the swatch unchanged.
            var picked = await Dialogs.ColorPickerDialog.ShowAsync(host.Window, get(), tooltip, host);
            if (picked is { } c) { set(c); Refresh(); }
        };

        // The "no color" entry needs both allowNone and setNone. With isNone alone, only the
        // swatch drawing changes.
        if (allowNone && setNone is not null) {
            button.ContextMenu = new ContextMenu();
            var none = new MenuItem { Header = Localization.Strings.OptionsBuilder_NoColor };
            none.Click += (_, _) => { setNone(); Refresh(); };
            button.ContextMenu.Items.Add(none);
        }

        Add(button);
        return button;
    }

    /// <summary>The four selection-mode buttons.</summary>
    public void SelectionMode(System.Func<VelveVik.PhotoEditor.Imaging.SelectionMode> get, System.Action<VelveVik.PhotoEditor.Imaging.SelectionMode> set) {
        // Shared with Refresh, which walks all the buttons on each change to move the highlight.
        var buttons = new System.Collections.Generic.List<(Button Button, VelveVik.PhotoEditor.Imaging.SelectionMode Mode)>();
        // get() is read for every button, so the highlight follows the stored mode even when the
        // setter changes or rejects the mode.
        void Refresh() { foreach (var (b, m) in buttons) b.Classes.Set("checked", m == get()); }

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 0, VerticalAlignment = VerticalAlignment.Center };
        foreach (var (mode, iconKey, tip) in new[] {
            (Imaging.SelectionMode.Replace, "photo-editor/selection-new", Localization.Strings.OptionsBuilder_NewSelectionTip),
            (Imaging.SelectionMode.Add, "photo-editor/selection-add", Localization.Strings.OptionsBuilder_AddToSelectionTip),
            (Imaging.SelectionMode.Subtract, "photo-editor/selection-subtract", Localization.Strings.OptionsBuilder_SubtractFromSelectionTip),
            (Imaging.SelectionMode.Intersect, "photo-editor/selection-intersect", Localization.Strings.OptionsBuilder_IntersectWithSelectionTip),
        }) {
            var icon = new Button {
                Classes = { "icon" },
                Content = new IconView(iconKey, 16),
                Width = 26, Height = 24,
                Padding = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            ToolTip.SetTip(icon, tip);
            var captured = mode;
            // Sets this button's mode, then re-reads get through Refresh to update the highlight
            // on all four buttons.
            icon.Click += (_, _) => { set(captured); Refresh(); };
            buttons.Add((icon, mode));
            panel.Children.Add(icon);
        }
        // Initial highlight from the current mode, before any click.
        Refresh();
        Add(panel);
    }

    /// <summary>Brush tip glyph: a soft radial dab whose hard core follows the
    /// preset's hardness, or a flat gray dab for sampled tips; sized by the
    /// preset's size, squashed by its roundness and rotated by its angle.</summary>
    public static Control TipPreview(BrushPreset preset, double size) {
        // Hardness is clamped to 0..1. The solid stop sits at hp × 0.95, so a fade to transparent
        // at offset 1 remains even at full hardness. Example: hardness 0.5 keeps the core solid
        // out to 0.475.
        double hp = Math.Clamp(preset.Hardness, 0f, 1f);
        IBrush fill;
        if (preset.Shape == BrushTipShape.Sampled) {
            fill = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8));
        } else {
            var radial = new RadialGradientBrush();
            radial.GradientStops.Add(new Avalonia.Media.GradientStop(Color.FromRgb(0xE6, 0xE6, 0xE6), 0));
            radial.GradientStops.Add(new Avalonia.Media.GradientStop(Color.FromRgb(0xE6, 0xE6, 0xE6), hp * 0.95));
            radial.GradientStops.Add(new Avalonia.Media.GradientStop(Color.FromArgb(0, 0xE6, 0xE6, 0xE6), 1));
            fill = radial;
        }
        // The preset size is capped at 100 and mapped to 45% up to 100% of the cell, with a floor
        // of 6 pixels. Examples for size 18: preset 50 gives 18 × (0.45 + 0.278) ≈ 13.1; preset 1
        // gives ≈ 8.2; preset 100 gives ≈ 18.1, clamped to 18.
        double diameter = Math.Clamp(size * (0.45 + Math.Min(preset.Size, 100f) / 180.0), 6, size);
        // Roundness is clamped to 0.2..1 so the dab never flattens to nothing. Square tips get
        // nearly square corners, other shapes a full ellipse, and the angle is negated before
        // rotating.
        var tip = new Border {
            Width = diameter,
            Height = diameter * Math.Clamp((double)preset.Roundness, 0.2, 1),
            Background = fill,
            CornerRadius = preset.Shape == BrushTipShape.Square ? new CornerRadius(1) : new CornerRadius(diameter / 2),
            RenderTransform = new RotateTransform(-preset.Angle),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The fixed outer square keeps every preview the same footprint whatever the tip's size,
        // roundness or rotation.
        return new Border { Width = size, Height = size, Child = tip };
    }

    /// <summary>
    /// The options-bar brush control: the live tip (see <see cref="TipPreview"/>)
    /// with the stamp size under it and a chevron beside them. The flyout has a
    /// size and a hardness slider, and below them the saved-preset grid.
    /// </summary>
    public void BrushPicker(System.Func<BrushPreset> get, System.Action<BrushPreset> set, System.Func<float> getSize, System.Action<float> setSize) {
        var sizeText = new TextBlock { Text = $"{getSize():0}", VerticalAlignment = VerticalAlignment.Center, FontSize = 11 };
        // A ContentControl lets the preview be swapped later by assigning Content, without
        // rebuilding the button.
        var tipHost = new ContentControl { Content = TipPreview(get(), 18) };
        // Tip above the size label, chevron beside them.
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        // The negative spacing pulls the size label up under the tip glyph.
        var stack = new StackPanel { Spacing = -2 };
        stack.Children.Add(tipHost);
        stack.Children.Add(sizeText);
        content.Children.Add(stack);
        content.Children.Add(new IconView("photo-editor/chevron-down", 10));
        var picker = new Button {
            Classes = { "icon" },
            Content = content,
            Padding = new Thickness(4, 0),
            Height = 30,
            VerticalAlignment = VerticalAlignment.Center,
        };
        ToolTip.SetTip(picker, Localization.Strings.OptionsBuilder_BrushPresetPickerTip);

        // Flyout: size slider + hardness + preset grid below.
        var flyout = new StackPanel { Spacing = 8, Width = 270 };
        var form = Dialogs.DialogBuilder.Form();
        // The size slider spans 1..2500 and starts from getSize. Each change stores the size,
        // updates the button label and asks the host to redraw its overlay.
        Dialogs.DialogBuilder.AddRow(form, Localization.Strings.PropertiesPanel_SizeColon, Dialogs.DialogBuilder.SliderNumber(1, 2500, getSize(), v => {
            setSize((float)v);
            sizeText.Text = $"{v:0}";
            host.InvalidateOverlay();
        }, 1, "0"));
        // Hardness is shown as 0..100 but stored as 0..1. The change is written straight into the
        // preset that get returns, not through set, and then the preview is rebuilt.
        Dialogs.DialogBuilder.AddRow(form, Localization.Strings.OptionsBuilder_HardnessColon, Dialogs.DialogBuilder.SliderNumber(0, 100, get().Hardness * 100f, v => {
            get().Hardness = (float)(v / 100);
            tipHost.Content = TipPreview(get(), 18);
        }, 1, "0"));
        flyout.Children.Add(form);
        flyout.Children.Add(new Border { Classes = { "hsep" }, Margin = new Thickness(0) });
        var grid = new WrapPanel { ItemWidth = 52, ItemHeight = 52 };
        // The grid is built once from the host's presets at this moment; presets added later show
        // up only when the picker is built again.
        foreach (var preset in host.BrushPresets) {
            var cell = new StackPanel { Spacing = 0 };
            cell.Children.Add(TipPreview(preset, 30));
            cell.Children.Add(new TextBlock { Text = $"{preset.Size:0}", FontSize = 10, HorizontalAlignment = HorizontalAlignment.Center, Classes = { "dim" } });
            var b = new Button { Classes = { "icon" }, Content = cell, Width = 50, Height = 50, HorizontalContentAlignment = HorizontalAlignment.Center };
            ToolTip.SetTip(b, preset.Name);
            // The clicked preset is stored as a clone, so later in-place edits such as the
            // hardness slider change the clone and not the saved preset. Size, label and preview
            // are then synced, the flyout is closed and the host is asked to refresh its options.
            b.Click += (_, _) => {
                set(preset.Clone());
                setSize(preset.Size);
                sizeText.Text = $"{preset.Size:0}";
                tipHost.Content = TipPreview(preset, 18);
                picker.Flyout?.Hide();
                host.RefreshOptions();
            };
            grid.Children.Add(b);
        }
        // Beyond 240 pixels of presets the grid scrolls instead of growing the flyout.
        flyout.Children.Add(new ScrollViewer { Content = grid, MaxHeight = 240 });
        picker.Flyout = new Flyout { Content = flyout, Placement = PlacementMode.BottomEdgeAlignedLeft };
        Add(picker);
    }
}
