/*
 * Builds a fixed palette of icon buttons, one wrapping row for each group in
 * EditorCommands.AdjustmentLayerGroups. Hovering a button shows that adjustment's name in the hint
 * line above the rows, and leaving the button restores the default prompt. Clicking a button calls
 * EditorCommands.NewAdjustmentLayer with that button's kind. The constructor builds the whole
 * layout once and never reads editor state, so Refresh has nothing to do.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI.Commands;

namespace VelveVik.PhotoEditor.UI.Panels
{
    /// <summary>
    /// The Adjustments list: one wrapping row of buttons per adjustment group, each button creating
    /// an adjustment layer of its kind.
    /// </summary>
    public sealed class AdjustmentsPanel : EditorPanel
    {
        public override string Id => "adjustments";
        public override string Title => Strings.EditorCommands_Adjustments;

        public AdjustmentsPanel(PhotoEditorWindow editor) : base(editor)
        {
            TextBlock hint = new()
            {
                Text = Strings.AdjustmentsPanel_AddAdjustment,
                Margin = new Thickness(10, 8, 10, 4)
            };
            hint.Classes.Add("dim");

            StackPanel stack = new() { Spacing = 2 };
            stack.Children.Add(hint);

            // Each inner array gets its own WrapPanel, so every group starts on a new line and
            // wraps only within itself.
            foreach (AdjustmentKind[] group in EditorCommands.AdjustmentLayerGroups)
            {
                WrapPanel row = new() { Orientation = Orientation.Horizontal, ItemSpacing = 2, LineSpacing = 2, Margin = new Thickness(8, 0) };
                foreach (AdjustmentKind kind in group)
                {
                    Button button = new()
                    {
                        Classes = { "icon" },
                        Content = new IconView(IconMap.ForAdjustment(kind), 16),
                        Width = 30,
                        Height = 30,
                        Padding = new Thickness(0),
                        HorizontalContentAlignment = HorizontalAlignment.Center
                    };
                    // The name is looked up once per button and shared by the hover hint and the
                    // tooltip.
                    string name = AdjustmentSettings.GetName(kind);
                    button.PointerEntered += (_, _) => hint.Text = name;
                    button.PointerExited += (_, _) => hint.Text = Strings.AdjustmentsPanel_AddAdjustment;
                    ToolTip.SetTip(button, string.Format(Strings.AdjustmentsPanel_CreateAdjustmentLayerTip, name));
                    // The click handler closes over this per-button copy, so each button creates a
                    // layer of its own kind.
                    AdjustmentKind captured = kind;
                    button.Click += (_, _) => EditorCommands.NewAdjustmentLayer(Editor, captured);
                    row.Children.Add(button);
                }

                stack.Children.Add(row);
            }

            // Turning off horizontal scrolling gives the WrapPanels a finite width, so they wrap
            // instead of stretching into one long line.
            Content = new ScrollViewer { Content = stack, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled };
        }

        public override void Refresh()
        {
        }
    }
}
