using Avalonia;
using Avalonia.Controls;

namespace VelveVik.Icons;

/// <summary>
/// Chooses the icon pack for a control and everything inside it; the value is inherited down the tree.
/// </summary>
public static class IconPackScope
{
    public static readonly AttachedProperty<IconPack> PackProperty =
        AvaloniaProperty.RegisterAttached<Control, IconPack>("Pack", typeof(IconPackScope), IconPack.Modern, inherits: true);

    public static void SetPack(Control scope, IconPack pack) => scope.SetValue(PackProperty, pack);

    public static IconPack GetPack(Control control) => control.GetValue(PackProperty);
}
