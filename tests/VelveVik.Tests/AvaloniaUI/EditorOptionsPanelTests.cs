using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.VisualTree;
using VelveVik.ImageEditor.Presentation.Controls;
using Xunit;

namespace VelveVik.Tests.AvaloniaUI;

public class EditorOptionsPanelTests
{
    /// <summary>The options a host binds the panel to (two of them are enough here).</summary>
    public sealed class Options : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Each setter raises PropertyChanged, so the panel's two-way bindings see the change.
        /// </summary>
        public bool FollowSystemTheme { get; set => Set(ref field, value); } = true;

        public Color AccentColor { get; set => Set(ref field, value); } = Colors.Orange;

        private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    [AvaloniaFact]
    public void Panel_ShowsAndWritesBackTheOptions()
    {
        Options options = new() { AccentColor = Colors.Orange };
        Window window = new() { DataContext = options, Content = new EditorOptionsPanel() };
        // The window is shown so the panel's template is applied and its visual tree exists.
        window.Show();

        // First() relies on the follow-theme switch coming first in the panel; the label assertion
        // checks that.
        LabeledToggleSwitch follow = window.GetVisualDescendants().OfType<LabeledToggleSwitch>().First();
        ToggleSwitch toggle = follow.GetVisualDescendants().OfType<ToggleSwitch>().Single();
        ColorPicker picker = window.GetVisualDescendants().OfType<ColorPicker>().Single();
        Assert.Equal("Follow system theme", follow.Label);
        Assert.True(toggle.IsChecked);
        Assert.Equal(Colors.Orange, picker.Color);

        // Setting the controls must write back through the bindings into the options.
        toggle.IsChecked = false;
        picker.Color = Colors.Teal;

        Assert.False(options.FollowSystemTheme);
        Assert.Equal(Colors.Teal, options.AccentColor);
        window.Close();
    }
}
