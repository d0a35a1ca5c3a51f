/*
 * Shows editing controls for the active paint brush, together with the list of saved brush
 * presets. Each Refresh clears the panel and rebuilds it from Editor.Tools.Active. The sliders and
 * checkboxes write straight into that brush's Size and Tip through closures captured at build
 * time. When the active tool is not a BrushToolBase, the panel shows only a prompt and an inert
 * preset list. Saving a preset and choosing one both pass through Editor.BrushPresets, and both
 * end with a Refresh so the panel shows the new state.
 */
using Avalonia;
using Avalonia.Controls;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Dialogs;

namespace VelveVik.PhotoEditor.UI.Panels
{
    /// <summary>
    /// Behaviour + dynamics + scatter controls for the active paint brush, plus the preset list.
    /// </summary>
    public sealed class BrushesPanel : EditorPanel
    {
        public override string Id => "brushes";
        public override string Title => Strings.EditorCommands_Brushes;

        private readonly StackPanel _root;
        // Set while the Size control's own change refreshes the options bar, whose refresh would
        // otherwise rebuild this panel and replace the box being typed into.
        private bool _sizing;

        public BrushesPanel(PhotoEditorWindow editor) : base(editor)
        {
            _root = new StackPanel { Spacing = 6, Margin = new Thickness(8) };
            Content = new ScrollViewer { Content = _root };
        }

        public override void Refresh()
        {
            // While the Size slider is pushing a change through RefreshOptions, this skips the
            // rebuild so the box the user is typing in survives.
            if (_sizing) return;
            _root.Children.Clear();
            ToolBase? tool = Editor.Tools.Active;

            if (tool is not BrushToolBase brush)
            {
                _root.Children.Add(new TextBlock { Text = Strings.BrushesPanel_SelectPaintingTool, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
                // With a null tool, the list's selection handler returns at once, so here the
                // presets are shown but cannot be applied.
                _root.Children.Add(PresetList(null));
                return;
            }

            _root.Children.Add(EditorPanel.Text(brush.Name, 12, bold: true));

            Grid form = DialogBuilder.Form();
            // The flag is set only around RefreshOptions, which would otherwise rebuild this panel
            // in the middle of typing. The overlay is invalidated after that call so the brush
            // outline follows the new size.
            DialogBuilder.AddRow(form, Strings.BrushesPanel_Size, DialogBuilder.SliderNumber(1, 2500, brush.Size, v => { brush.Size = (float)v; _sizing = true; Editor.RefreshOptions(); _sizing = false; Editor.InvalidateOverlay(); }, format: "0"));
            // These sliders show percentages but store fractions: a slider value of 50 stores
            // Hardness 0.5, and the Spacing range of 1–1000 maps to 0.01–10.
            DialogBuilder.AddRow(form, Strings.BrushesPanel_Hardness, DialogBuilder.SliderNumber(0, 100, brush.Tip.Hardness * 100, v => brush.Tip.Hardness = (float)v / 100f, format: "0"));
            DialogBuilder.AddRow(form, Strings.BrushesPanel_Spacing, DialogBuilder.SliderNumber(1, 1000, brush.Tip.Spacing * 100, v => brush.Tip.Spacing = (float)v / 100f, format: "0"));
            // Angle is stored in degrees unchanged. Angle, Roundness and Size are the only
            // controls here that invalidate the overlay.
            DialogBuilder.AddRow(form, Strings.BrushesPanel_Angle, DialogBuilder.SliderNumber(-180, 180, brush.Tip.Angle, v => { brush.Tip.Angle = (float)v; Editor.InvalidateOverlay(); }, format: "0"));
            // The lower bound of 5 keeps Roundness at 0.05 or above.
            DialogBuilder.AddRow(form, Strings.BrushesPanel_Roundness, DialogBuilder.SliderNumber(5, 100, brush.Tip.Roundness * 100, v => { brush.Tip.Roundness = (float)v / 100f; Editor.InvalidateOverlay(); }, format: "0"));
            DialogBuilder.AddRow(form, Strings.BrushesPanel_SizeJitter, DialogBuilder.SliderNumber(0, 100, brush.Tip.SizeJitter * 100, v => brush.Tip.SizeJitter = (float)v / 100f, format: "0"));
            DialogBuilder.AddRow(form, Strings.BrushesPanel_Scatter, DialogBuilder.SliderNumber(0, 1000, brush.Tip.Scatter * 100, v => brush.Tip.Scatter = (float)v / 100f, format: "0"));
            _root.Children.Add(form);

            // The box starts checked only for a square tip. Unchecking it always sets the shape to
            // Round.
            CheckBox square = new() { Content = Strings.BrushesPanel_SquareTip, IsChecked = brush.Tip.Shape == BrushTipShape.Square };
            square.IsCheckedChanged += (_, _) => brush.Tip.Shape = square.IsChecked == true ? BrushTipShape.Square : BrushTipShape.Round;

            CheckBox pressureSize = new() { Content = Strings.BrushesPanel_PressureSize, IsChecked = brush.Tip.PressureSize };

            CheckBox pressureOpacity = new() { Content = Strings.BrushesPanel_PressureFlow, IsChecked = brush.Tip.PressureOpacity };
            pressureSize.IsCheckedChanged += (_, _) => brush.Tip.PressureSize = pressureSize.IsChecked == true;
            pressureOpacity.IsCheckedChanged += (_, _) => brush.Tip.PressureOpacity = pressureOpacity.IsChecked == true;
            _root.Children.Add(square);
            _root.Children.Add(pressureSize);
            _root.Children.Add(pressureOpacity);

            Button save = new() { Content = Strings.BrushesPanel_NewBrushPresetEllipsis };
            save.Click += async (_, _) =>
            {
                // The default name joins the tip name with the size rounded by "0"; for example, a
                // size of 24.6 gives "… 25". A cancelled prompt or a blank name stops the save.
                string? name = await DialogBuilder.PromptAsync(Editor, Strings.EditorCommands_BrushName, Strings.EditorCommands_NameColon, $"{brush.Tip.Name} {brush.Size:0}");
                if (string.IsNullOrWhiteSpace(name)) return;

                BrushPreset preset = brush.Tip.Clone();
                preset.Name = name;
                // Size belongs to the tool, not the tip, so it has to be copied onto the preset
                // separately.
                preset.Size = brush.Size;
                Editor.BrushPresets.Add(preset);
                // The rebuild makes the new preset appear in the list.
                Refresh();
            };

            _root.Children.Add(save);
            _root.Children.Add(PresetList(brush));
        }

        private ListBox PresetList(BrushToolBase? tool)
        {
            ListBox list = new() { MaxHeight = 260 };
            foreach (BrushPreset preset in Editor.BrushPresets)
            {
                // Tag carries the preset for the selection handler. The label rounds the size, so
                // 12.4 shows as "(12 px)".
                list.Items.Add(new ListBoxItem { Content = $"{preset.Name} ({preset.Size:0} px)", Tag = preset });
            }

            list.SelectionChanged += (_, _) =>
            {
                // The pattern both checks the type and pulls out the preset, so a cleared
                // selection or a missing tool is ignored.
                if (tool == null || list.SelectedItem is not ListBoxItem { Tag: BrushPreset preset }) return;

                // The tip comes from the preset's clone, and Size is applied separately. The
                // options bar and this panel are then refreshed so both show the new values.
                tool.Tip = preset.Clone();
                tool.Size = preset.Size;
                Editor.RefreshOptions();
                Refresh();
            };

            return list;
        }
    }
}
