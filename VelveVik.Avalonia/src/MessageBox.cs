using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

namespace VelveVik.AvaloniaUI;

public enum MessageBoxButtons
{
    OK
}

public enum MessageBoxIcon
{
    None,
    Error
}

/// <summary>A small modal message window over its owner.</summary>
public static class MessageBox
{
    /// <summary>Shows the text until the user presses OK or closes the window.</summary>
    public static Task Show(Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        // IsDefault lets Enter press OK, so the keyboard alone can dismiss the box.
        Button ok = new() { Content = "OK", MinWidth = 80, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, HorizontalContentAlignment = HorizontalAlignment.Center };
        ok.Classes.Add("primary");
        TextBlock message = new() { Text = text, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        Grid body = new() { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 12 };
        if (icon == MessageBoxIcon.Error)
        {
            TextBlock mark = new() { Text = "!", FontSize = 22, FontWeight = FontWeight.Bold, VerticalAlignment = VerticalAlignment.Center };
            // Bound to the resource rather than read once, so the mark follows theme changes and
            // resolves after it joins the window's tree.
            mark.Bind(TextBlock.ForegroundProperty, mark.GetResourceObservable("VelveVik.Brush.Status.Error"));
            body.Children.Add(mark);
        }

        // Column 0 is Auto and holds the mark only for an error; without one it takes no width and
        // the message fills the row.
        Grid.SetColumn(message, 1);
        body.Children.Add(message);
        // Width stays between 320 and 560, so long text wraps. The owner's actual theme variant is
        // copied so the box matches it.
        Window window = new()
        {
            Title = caption,
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 320,
            MaxWidth = 560,
            CanResize = false,
            ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            RequestedThemeVariant = owner.ActualThemeVariant,
            Content = new StackPanel { Margin = new Thickness(16), Spacing = 16, Children = { body, ok } },
        };
        window.Bind(TemplatedControl.BackgroundProperty, window.GetResourceObservable("VelveVik.Brush.Background.Main"));
        ok.Click += (_, _) => window.Close();
        // The task completes when the window closes, whether by OK or by the close button.
        return window.ShowDialog(owner);
    }
}
