/*
 * Builds and shows a modal editor for a layer's blend settings and its style effects, where every
 * control writes straight into the layer or its style and then redraws the owner's canvas. Each
 * effect detail panel is built once as a form. A sections table pairs each panel with a title and
 * an optional enable flag getter and setter. Clicking a row in the left list, or toggling a row's
 * checkbox, sets a shared selected index, and ApplySelectionState then highlights that row and
 * swaps in its panel. The method returns whatever the shared dialog helper returns; nothing here
 * restores earlier values.
 */
using VelveVik.PhotoEditor;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.UI.Dialogs;

/// <summary>
/// Photoshop-shaped Layer Style dialog: a fx-panel list on the left with checkboxes for each effect,
/// and a per-effect detail panel on the right (blend modes, opacity, color pickers, sizes and distances).
/// </summary>
public static class LayerStyleDialog
{
    /// <summary>
    /// Edits take effect while the dialog is open, because every handler assigns to the layer or
    /// its style as the user changes a control.
    /// </summary>
    public static async Task<bool> ShowAsync(PhotoEditorWindow owner, Layer layer)
    {
        // The style object is read once, so every panel below binds to this same instance for the
        // dialog's whole lifetime.
        LayerStyle style = layer.Style;
        // Every handler calls this after assigning a value, so the canvas re-renders live on each
        // change.
        void Changed() => owner.InvalidateCanvas();

        // ---- per-effect detail panels ----
        Grid BlendingPanel()
        {
            Grid g = DialogBuilder.Form();
            // The combo lists each layer blend mode by its display name and starts on the layer's
            // current mode.
            DialogBuilder.AddRow(g, Strings.LayerStyleDialog_BlendModeColon, DialogBuilder.Combo(BlendModes.LayerModes.Select(m => (BlendModes.GetName(m), m)), layer.BlendMode, v => { layer.BlendMode = v; Changed(); }));
            // Opacities are stored in the range 0 to 1 but edited as 0 to 100; for example, 0.75
            // shows as 75, and moving the slider to 40 stores 0.4.
            DialogBuilder.AddRow(g, Strings.EditorCommands_OpacityColon, DialogBuilder.SliderNumber(0, 100, layer.Opacity * 100, v => { layer.Opacity = (float)v / 100f; Changed(); }));
            DialogBuilder.AddRow(g, Strings.LayerStyleDialog_FillOpacityColon, DialogBuilder.SliderNumber(0, 100, layer.FillOpacity * 100, v => { layer.FillOpacity = (float)v / 100f; Changed(); }));
            return g;
        }

        // Returns a button whose swatch previews the colour from get; clicking it opens the picker
        // seeded with that colour, and a null result, meaning cancel, changes nothing.
        Control ColorPickerRow(Func<SKColor> get, Action<SKColor> set, string title)
        {
            // This is declared before PickColor so the closure can reach the button; it is
            // assigned below before any click can run the closure.
            Button? swatch = null;

            async Task PickColor()
            {
                // The picker needs the window that hosts the button; if that top level is not a
                // Window, the click does nothing.
                if (TopLevel.GetTopLevel(swatch) is not Window parent) return;
                SKColor? c = await ColorPickerDialog.ShowAsync(parent, get(), title, owner);
                if (c.HasValue)
                {
                    set(c.Value);
                    // The preview border is replaced with one painted in the newly picked colour,
                    // so the swatch matches the stored value.
                    swatch!.Content = new Border { Width = 40, Height = 16, Background = DialogBuilder.ToBrush(c.Value) };
                    Changed();
                }
            }

            swatch = new Button { Content = new Border { Width = 40, Height = 16, Background = DialogBuilder.ToBrush(get()) } };
            // Each click awaits the picker, so the colour is applied only once that dialog closes.
            swatch.Click += async (_, _) => await PickColor();
            return swatch;
        }

        Grid DropShadowPanel()
        {
            Grid g = DialogBuilder.Form();
            DialogBuilder.AddRow(g, Strings.EditorCommands_ColorColon, ColorPickerRow(() => style.ShadowColor, c => style.ShadowColor = c, Strings.LayerStyleDialog_ShadowColor));
            DialogBuilder.AddRow(g, Strings.EditorCommands_OpacityColon, DialogBuilder.SliderNumber(0, 100, style.ShadowOpacity * 100, v => { style.ShadowOpacity = (float)v / 100f; Changed(); }));
            // The angle is stored in degrees as entered, with no scaling, unlike the opacity
            // sliders.
            DialogBuilder.AddRow(g, Strings.LayerStyleDialog_AngleColon, DialogBuilder.SliderNumber(-180, 180, style.ShadowAngle, v => { style.ShadowAngle = (float)v; Changed(); }));
            DialogBuilder.AddRow(g, Strings.LayerStyleDialog_DistanceColon, DialogBuilder.SliderNumber(0, 300, style.ShadowDistance, v => { style.ShadowDistance = (float)v; Changed(); }));
            DialogBuilder.AddRow(g, Strings.PropertiesPanel_SizeColon, DialogBuilder.SliderNumber(0, 250, style.ShadowSize, v => { style.ShadowSize = (float)v; Changed(); }));
            return g;
        }

        Grid InnerShadowPanel()
        {
            Grid g = DialogBuilder.Form();
            DialogBuilder.AddRow(g, Strings.EditorCommands_ColorColon, ColorPickerRow(() => style.InnerShadowColor, c => style.InnerShadowColor = c, Strings.LayerStyleDialog_InnerShadowColor));
            DialogBuilder.AddRow(g, Strings.EditorCommands_OpacityColon, DialogBuilder.SliderNumber(0, 100, style.InnerShadowOpacity * 100, v => { style.InnerShadowOpacity = (float)v / 100f; Changed(); }));
            DialogBuilder.AddRow(g, Strings.LayerStyleDialog_DistanceColon, DialogBuilder.SliderNumber(0, 300, style.InnerShadowDistance, v => { style.InnerShadowDistance = (float)v; Changed(); }));
            DialogBuilder.AddRow(g, Strings.PropertiesPanel_SizeColon, DialogBuilder.SliderNumber(0, 250, style.InnerShadowSize, v => { style.InnerShadowSize = (float)v; Changed(); }));
            return g;
        }

        Grid OuterGlowPanel()
        {
            Grid g = DialogBuilder.Form();
            DialogBuilder.AddRow(g, Strings.EditorCommands_ColorColon, ColorPickerRow(() => style.GlowColor, c => style.GlowColor = c, Strings.LayerStyleDialog_GlowColor));
            DialogBuilder.AddRow(g, Strings.EditorCommands_OpacityColon, DialogBuilder.SliderNumber(0, 100, style.GlowOpacity * 100, v => { style.GlowOpacity = (float)v / 100f; Changed(); }));
            DialogBuilder.AddRow(g, Strings.PropertiesPanel_SizeColon, DialogBuilder.SliderNumber(0, 250, style.GlowSize, v => { style.GlowSize = (float)v; Changed(); }));
            return g;
        }

        Grid StrokePanel()
        {
            Grid g = DialogBuilder.Form();
            // Stroke size starts at 1, whereas the other size and distance sliders allow 0.
            DialogBuilder.AddRow(g, Strings.PropertiesPanel_SizeColon, DialogBuilder.SliderNumber(1, 250, style.StrokeSize, v => { style.StrokeSize = (float)v; Changed(); }));
            // The options cover every StrokePosition value, in enum order, labelled through
            // EnumNames.
            DialogBuilder.AddRow(g, Strings.LayerStyleDialog_PositionColon, DialogBuilder.Combo(Enum.GetValues<StrokePosition>().Select(p => (EnumNames.Get(p), p)), style.StrokePosition, v => { style.StrokePosition = v; Changed(); }));
            DialogBuilder.AddRow(g, Strings.EditorCommands_OpacityColon, DialogBuilder.SliderNumber(0, 100, style.StrokeOpacity * 100, v => { style.StrokeOpacity = (float)v / 100f; Changed(); }));
            DialogBuilder.AddRow(g, Strings.EditorCommands_ColorColon, ColorPickerRow(() => style.StrokeColor, c => style.StrokeColor = c, Strings.EditorCommands_StrokeColor));
            return g;
        }

        Grid OverlayColorPanel()
        {
            Grid g = DialogBuilder.Form();
            DialogBuilder.AddRow(g, Strings.EditorCommands_ColorColon, ColorPickerRow(() => style.OverlayColor, c => style.OverlayColor = c, Strings.LayerStyleDialog_OverlayColor));
            DialogBuilder.AddRow(g, Strings.EditorCommands_OpacityColon, DialogBuilder.SliderNumber(0, 100, style.OverlayOpacity * 100, v => { style.OverlayOpacity = (float)v / 100f; Changed(); }));
            return g;
        }

        // ---- left checkbox list + right detail panel ----
        Grid blendingPanel = BlendingPanel();
        // The panels are built once and reused on every selection switch, so a panel keeps its
        // control state when the user leaves it and returns.
        Grid dropShadowPanel = DropShadowPanel();
        Grid innerShadowPanel = InnerShadowPanel();
        Grid outerGlowPanel = OuterGlowPanel();
        Grid strokePanel = StrokePanel();
        Grid overlayColorPanel = OverlayColorPanel();

        // IsChecked and Set are either both null or both set. Null marks a section that has no
        // enable checkbox, which here is only Blending Options. Array order fixes the list order
        // and the meaning of selectedIndex.
        var sections = new (string Title, Func<bool>? IsChecked, Action<bool>? Set, Grid Panel)[]
        {
            (Strings.LayerStyleDialog_BlendingOptions, null, null, blendingPanel),
            (Strings.EditorCommands_Stroke, () => style.Stroke, v => style.Stroke = v, strokePanel),
            (Strings.LayerStyleDialog_InnerShadow, () => style.InnerShadow, v => style.InnerShadow = v, innerShadowPanel),
            (Strings.LayerStyleDialog_ColorOverlay, () => style.ColorOverlay, v => style.ColorOverlay = v, overlayColorPanel),
            (Strings.LayerStyleDialog_OuterGlow, () => style.OuterGlow, v => style.OuterGlow = v, outerGlowPanel),
            (Strings.LayerStyleDialog_DropShadow, () => style.DropShadow, v => style.DropShadow = v, dropShadowPanel),
        };

        var rows = new List<Border>();
        var detailTitle = new TextBlock { Classes = { "header" }, FontSize = 13, Margin = new Thickness(0, 0, 0, 10) };
        var detail = new ContentControl();

        StackPanel list = new() { Spacing = 0 };
        // This is shared by the row and checkbox handlers and by ApplySelectionState; 0 selects
        // Blending Options at open.
        int selectedIndex = 0;

        for (int i = 0; i < sections.Length; i++)
        {
            // The loop variable is copied so each handler captures its own index; capturing i
            // would leave every handler seeing sections.Length.
            int index = i;
            var section = sections[i];

            Control headerControl;
            if (section.IsChecked != null)
            {
                // The checkbox starts from the style's current enable flag for this effect.
                CheckBox check = new() { Content = section.Title, IsChecked = section.IsChecked() };
                // Toggling the checkbox stores the flag and redraws, and it also selects this
                // section so that its settings come into view.
                check.IsCheckedChanged += (_, _) =>
                {
                    // Set is non-null here because it is null only where IsChecked is null, and
                    // that case takes the other branch.
                    section.Set!(check.IsChecked == true);
                    Changed();
                    selectedIndex = index;
                    ApplySelectionState();
                };

                headerControl = check;
            }
            else
            {
                headerControl = new TextBlock { Text = section.Title, FontWeight = FontWeight.SemiBold, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            }

            Border row = new()
            {
                Child = headerControl,
                Height = 30,
                Padding = new Thickness(8, 0),
                Cursor = new Cursor(StandardCursorType.Hand),
            };
            // Pressing anywhere on the row, not only on its label, selects the section.
            row.PointerPressed += (_, _) =>
            {
                selectedIndex = index;
                ApplySelectionState();
            };

            rows.Add(row);
            list.Children.Add(row);
        }

        // The sidebar has a fixed width and sits in the Auto column, so the detail side takes the
        // remaining width.
        Border sidebar = new()
        {
            Width = 180,
            Background = new SolidColorBrush(Color.FromRgb(40, 40, 40)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(30, 30, 30)),
            BorderThickness = new Thickness(1),
            Child = list,
            Padding = new Thickness(0, 4),
        };

        StackPanel rightPanel = new()
        {
            Margin = new Thickness(16, 4, 4, 4),
            MinWidth = 380,
        };
        rightPanel.Children.Add(detailTitle);
        rightPanel.Children.Add(detail);

        // ---- assemble ----
        Grid content = new()
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            MinHeight = 340,
        };
        // The sidebar stays in the default column 0, and the detail panel goes in the star column.
        Grid.SetColumn(rightPanel, 1);
        content.Children.Add(sidebar);
        content.Children.Add(rightPanel);

        // This is a local function, so the handlers above can call it even though it is declared
        // after them. It repaints every row's background, with only the selected row highlighted,
        // and replaces the detail title and content with the selected section's panel instance.
        void ApplySelectionState()
        {
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].Background = i == selectedIndex
                    ? new SolidColorBrush(Color.FromRgb(75, 75, 75))
                    : Brushes.Transparent;
            }

            detailTitle.Text = sections[selectedIndex].Title;
            detail.Content = sections[selectedIndex].Panel;
        }

        // This first call fills the detail area and highlights row 0 before the dialog appears.
        ApplySelectionState();

        // The content stays live until the dialog closes, and the helper's result is passed back
        // unchanged to the caller.
        return await DialogBuilder.ShowAsync(owner, Strings.EditorCommands_LayerStyle, content, 640);
    }
}
