using Avalonia.Controls;

namespace VelveVik.PhotoEditor.UI;

public static class ControlExtensions
{
    /// <summary>Adds a style class and returns the control, for use inside initializers.</summary>
    public static T Class<T>(this T control, string className) where T : Control
    {
        control.Classes.Add(className);
        return control;
    }
}
