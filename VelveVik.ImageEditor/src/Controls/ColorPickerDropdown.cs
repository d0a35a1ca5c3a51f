using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace VelveVik.ImageEditor.Presentation.Controls;

/// <summary>A colour swatch button that opens a colour picker in a drop-down.</summary>
public class ColorPickerDropdown : UserControl
{
    /// <summary>Two-way by default, so a picked colour is written back to the bound option.</summary>
    public static readonly StyledProperty<Color> SelectedColorValueProperty =
        AvaloniaProperty.Register<ColorPickerDropdown, Color>(nameof(SelectedColorValue), Colors.White, defaultBindingMode: BindingMode.TwoWay);

    public ColorPickerDropdown()
    {
        ColorPicker picker = new();
        picker.Bind(ColorView.ColorProperty, new Binding(nameof(SelectedColorValue)) { Source = this, Mode = BindingMode.TwoWay });
        Content = picker;
    }

    public Color SelectedColorValue
    {
        get => GetValue(SelectedColorValueProperty);
        set => SetValue(SelectedColorValueProperty, value);
    }
}
