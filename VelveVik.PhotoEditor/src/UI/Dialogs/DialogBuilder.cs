/*
 * Builds and shows themed modal windows, plus the form widgets that go inside them. Each show
 * method creates a window through CreateWindow, wires button handlers that write a captured local,
 * awaits ShowDialog and returns that local once the window has closed. The layout helpers grow a
 * two-column grid one auto-height row at a time. The input helpers report every user change
 * through a callback rather than returning a value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Input;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI.Theme;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Dialogs;

/// <summary>
/// Shared dialog scaffolding: a themed window with one content control and a right-aligned button row,
/// so every dialog lives behind this API instead of hand-rolling layout.
/// Pass <see cref="AutoWidth"/> to let the window size its width to the content.
/// </summary>
public static class DialogBuilder
{
    /// <summary>
    /// CreateWindow checks for NaN to pick WidthAndHeight sizing, so this value must stay NaN.
    /// </summary>
    public const double AutoWidth = double.NaN;

    public static Window CreateWindow(string title, double width, double? height = null)
    {
        var window = new Window
        {
            Title = title,
            Width = width,
            SizeToContent = height.HasValue ? SizeToContent.Manual : double.IsNaN(width) ? SizeToContent.WidthAndHeight : SizeToContent.Height,
            CanResize = height.HasValue,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ShowInTaskbar = false,
            ShowActivated = true,
        };
        if (height.HasValue) window.Height = height.Value;
        PhotoEditorTheme.Apply(window);
        return window;
    }

    /// <summary>Shows <paramref name="content"/> with a bottom-right OK-then-Cancel pair; returns true if OK was accepted.</summary>
    public static async Task<bool> ShowAsync(Window? owner, string title, Control content, double width = 420,
        string? okText = null, Func<bool>? validate = null,
        IEnumerable<Control>? extraButtons = null)
    {
        var window = CreateWindow(title, width);
        // Only an accepted OK sets this. Cancel, Escape or closing the window all leave it false.
        bool result = false;

        var ok = new Button { Classes = { "primary" }, Content = okText ?? Strings.DialogBuilder_OK, IsDefault = true, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
        var cancel = new Button { Classes = { "secondary" }, Content = Strings.DialogBuilder_Cancel, IsCancel = true, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };

        // When validate returns false the window stays open, so callers can reject bad input
        // without losing what was entered.
        ok.Click += (_, _) => { if (validate == null || validate()) { result = true; window.Close(); } };
        cancel.Click += (_, _) => window.Close();

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
        // Extra buttons go in first, which keeps the OK and Cancel pair at the right end of the
        // row.
        if (extraButtons != null) foreach (var button in extraButtons) buttons.Children.Add(button);
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);

        var root = new DockPanel { Margin = new Thickness(16) };
        // The button row is added before the content and docked to the bottom. The content, as the
        // last child, then fills the remaining space.
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(buttons);
        root.Children.Add(content);

        window.Content = root;
        // Escape closes the window without touching result, so it counts as a cancel.
        window.KeyDown += (_, e) => { if (e.Key == Key.Escape) window.Close(); };
        await window.ShowDialog(owner!);
        return result;
    }

    /// <summary>A two-column label/control form: Auto and *.</summary>
    public static Grid Form() => new() { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 10, RowSpacing = 8 };

    public static void AddRow(Grid grid, string label, Control control)
    {
        // The new row index is the current row count, so each call appends below the last one.
        // After two rows, the next one lands in row 2.
        int row = grid.RowDefinitions.Count;
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        var text = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetRow(text, row); Grid.SetRow(control, row); Grid.SetColumn(control, 1);
        grid.Children.Add(text);
        grid.Children.Add(control);
    }

    public static void AddFull(Grid grid, Control control)
    {
        int row = grid.RowDefinitions.Count;
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        // Spanning both columns lets a control take the full width in place of a label and control
        // pair.
        Grid.SetRow(control, row); Grid.SetColumnSpan(control, 2);
        grid.Children.Add(control);
    }

    public static NumericUpDown Number(double min, double max, double value, double increment = 1, string format = "0")
        => new()
        {
            Minimum = (decimal)min,
            Maximum = (decimal)max,
            Value = (decimal)Math.Clamp(value, min, max),
            Increment = (decimal)increment,
            FormatString = format,
            Width = 90,
            HorizontalAlignment = HorizontalAlignment.Left,
        };

    public static Control SliderNumber(double min, double max, double value, Action<double> changed, double step = 1, string format = "0")
    {
        var slider = new Slider { Minimum = min, Maximum = max, Value = value, MinWidth = 100, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        var box = Number(min, max, value, step, format);
        box.VerticalAlignment = VerticalAlignment.Center;
        box.Width = 58;
        box.ShowButtonSpinner = false;
        box.MinWidth = 0;

        // This guard stops a feedback loop. Setting box.Value raises the box handler, which would
        // write the slider back and call changed a second time.
        bool syncing = false;
        slider.ValueChanged += (_, e) =>
        {
            if (syncing) return;
            syncing = true;
            // A step of 1 or more rounds to whole numbers. A smaller step snaps to its multiples:
            // step 0.25 with 1.37 gives Round(5.48) = 5, then 5 × 0.25 = 1.25. Only the box shows
            // the snapped value; the slider keeps the raw one.
            double snapped = step >= 1 ? Math.Round(e.NewValue) : Math.Round(e.NewValue / step) * step;
            box.Value = (decimal)snapped;
            syncing = false;
            changed(snapped);
        };
        box.ValueChanged += (_, e) =>
        {
            // A cleared box gives a null value, which is ignored and leaves the slider where it
            // was.
            if (syncing || !e.NewValue.HasValue) return;
            syncing = true;
            slider.Value = (double)e.NewValue.Value;
            syncing = false;
            changed((double)e.NewValue.Value);
        };

        // The slider fills the star column and the box sits at its own size on the right.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        Grid.SetColumn(box, 1);
        grid.Children.Add(slider);
        grid.Children.Add(box);
        return grid;
    }

    public static ComboBox Combo<T>(IEnumerable<(string Name, T Value)> items, T selected, Action<T> changed)
    {
        var list = items.ToList();
        var combo = new ComboBox { MinWidth = 160, HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var item in list)
            combo.Items.Add(new ComboBoxItem { Content = item.Name });
        // FindIndex returns -1 for an unknown value, so Max falls back to the first item. The
        // handler is attached afterwards, so this initial selection does not call changed.
        combo.SelectedIndex = Math.Max(0, list.FindIndex(i => Equals(i.Value, selected)));
        combo.SelectionChanged += (_, _) =>
        {
            // A cleared selection reports -1 and is skipped.
            if (combo.SelectedIndex >= 0) changed(list[combo.SelectedIndex].Value);
        };
        return combo;
    }

    public static async Task<string?> PromptAsync(Window? owner, string title, string label, string initial, bool multiline = false)
    {
        var box = new TextBox { Text = initial, AcceptsReturn = multiline, MinHeight = multiline ? 100 : 0, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(new TextBlock { Text = label });
        content.Children.Add(box);
        // Focusing and selecting the text on attach lets the user overwrite the initial value
        // straight away.
        box.AttachedToVisualTree += (_, _) => { box.Focus(); box.SelectAll(); };
        // Accepting returns the text, with null text turned into an empty string. Only a cancel or
        // close returns null.
        return await ShowAsync(owner, title, content, width: 400) ? box.Text ?? string.Empty : null;
    }

    public static async Task ShowMessageAsync(Window? owner, string title, string text)
    {
        var window = CreateWindow(title, 440);
        // One button is both default and cancel, so Enter and Escape both dismiss the message.
        var ok = new Button { Classes = { "primary" }, Content = Strings.DialogBuilder_OK, IsDefault = true, IsCancel = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right };
        ok.Click += (_, _) => window.Close();
        var panel = new StackPanel { Margin = new Thickness(16), Spacing = 12 };
        panel.Children.Add(new TextBlock { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
        panel.Children.Add(ok);
        window.Content = panel;
        await window.ShowDialog(owner!);
    }

    /// <summary>Yes/No(/Cancel) prompt; returns null on cancel or close.</summary>
    public static async Task<bool?> ConfirmAsync(Window? owner, string title, string text, string? yes = null, string? no = null, bool showCancel = true)
    {
        var window = CreateWindow(title, 460);
        // Stays null unless Yes or No is clicked. That includes a window closed without a button
        // and the case where showCancel hides the Cancel button.
        bool? result = null;
        var yesButton = new Button { Classes = { "primary" }, Content = yes ?? Strings.DialogBuilder_Yes, IsDefault = true, MinWidth = 80 };
        var noButton = new Button { Classes = { "secondary" }, Content = no ?? Strings.DialogBuilder_No, MinWidth = 80 };
        var cancelButton = new Button { Classes = { "secondary" }, Content = Strings.DialogBuilder_Cancel, IsCancel = true, MinWidth = 80 };
        yesButton.Click += (_, _) => { result = true; window.Close(); };
        noButton.Click += (_, _) => { result = false; window.Close(); };
        cancelButton.Click += (_, _) => window.Close();

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        buttons.Children.Add(yesButton);
        buttons.Children.Add(noButton);
        if (showCancel) buttons.Children.Add(cancelButton);

        var panel = new StackPanel { Margin = new Thickness(16), Spacing = 14 };
        panel.Children.Add(new TextBlock { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
        panel.Children.Add(buttons);
        window.Content = panel;
        await window.ShowDialog(owner!);
        return result;
    }

    /// <summary>
    /// Copies the alpha, red, green and blue channels one for one into an Avalonia color.
    /// </summary>
    public static IBrush ToBrush(SKColor c) => new SolidColorBrush(Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue));
}
