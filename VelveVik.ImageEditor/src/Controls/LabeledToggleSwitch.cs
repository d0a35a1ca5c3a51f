using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;

namespace VelveVik.ImageEditor.Presentation.Controls;

/// <summary>An option row: the label on the left, an on/off switch on the right.</summary>
public class LabeledToggleSwitch : UserControl
{
    public static readonly StyledProperty<string?> LabelProperty =
        AvaloniaProperty.Register<LabeledToggleSwitch, string?>(nameof(Label));

    /// <summary>Two-way by default, so the switch writes back to the option it is bound to.</summary>
    public static readonly StyledProperty<bool?> IsCheckedProperty =
        AvaloniaProperty.Register<LabeledToggleSwitch, bool?>(nameof(IsChecked), false, defaultBindingMode: BindingMode.TwoWay);

    public LabeledToggleSwitch()
    {
        TextBlock label = new() { VerticalAlignment = VerticalAlignment.Center, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        label.Bind(TextBlock.TextProperty, this.GetObservable(LabelProperty));
        // The switch's own On/Off texts are hidden; the label says what it does.
        ToggleSwitch toggle = new() { OnContent = null, OffContent = null, VerticalAlignment = VerticalAlignment.Center, MinWidth = 0 };
        toggle.Bind(ToggleButton.IsCheckedProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
        Grid.SetColumn(toggle, 1);
        Content = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 12, Children = { label, toggle } };
    }

    public string? Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public bool? IsChecked
    {
        get => GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }
}
