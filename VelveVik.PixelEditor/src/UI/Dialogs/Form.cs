using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.UI.Dialogs;

namespace VelveVik.PixelEditor.UI.Dialogs;

/// <summary>
/// Fluent field builder over the shared dialog grid (PhotoEditor.UI.Dialogs.DialogBuilder):
/// each field hands back a getter for its chosen value when the dialog is accepted, and an
/// optional <see cref="Changed"/> event fires the instant any field changes — so tools can
/// live-preview their parameters before committing.
/// </summary>
public sealed class Form
{
    private readonly Window _owner;

    public Form(Window owner) => _owner = owner;

    public Grid Grid { get; } = DialogBuilder.Form();

    public event System.Action? Changed;

    public void RaiseChanged() => Changed?.Invoke();

    /// <summary>
    /// The configure callback runs after the spinner, width and change handler are set, so it can
    /// override them or keep a reference to the box.
    /// </summary>
    public System.Func<int> Number(string label, int min, int max, int value, int increment = 1,
        System.Action<NumericUpDown>? configure = null)
    {
        NumericUpDown box = DialogBuilder.Number(min, max, value, increment);
        box.ShowButtonSpinner = true;
        box.Width = 124;
        box.ValueChanged += (_, _) => Changed?.Invoke();
        configure?.Invoke(box);
        DialogBuilder.AddRow(Grid, label, box);
        // A cleared box has no value, so the getter falls back to the initial value rather than
        // zero.
        return () => (int)(box.Value ?? value);
    }

    public System.Func<int> Slider(string label, int min, int max, int value)
    {
        // Holds the last slider value rounded to a whole number, since the slider reports doubles;
        // 2.5 rounds to 2 under banker's rounding.
        int current = value;
        DialogBuilder.AddRow(Grid, label, DialogBuilder.SliderNumber(min, max, value, v =>
        {
            current = (int)System.Math.Round(v);
            Changed?.Invoke();
        }));
        return () => current;
    }

    public System.Func<bool> Check(string label, bool value)
    {
        CheckBox box = new() { Content = label, IsChecked = value };
        box.IsCheckedChanged += (_, _) => Changed?.Invoke();
        DialogBuilder.AddFull(Grid, box);
        // A null (indeterminate) state reads as false.
        return () => box.IsChecked == true;
    }

    public System.Func<T> Combo<T>(string label, System.Collections.Generic.IEnumerable<(string Name, T Value)> items, T value)
    {
        // Starts at the initial value, so reading before any selection returns it unchanged.
        T current = value;
        ComboBox box = DialogBuilder.Combo(items, value, v =>
        {
            current = v;
            Changed?.Invoke();
        });
        DialogBuilder.AddRow(Grid, label, box);
        return () => current;
    }

    /// <summary>
    /// A text input, optionally multi-line. The first field of the form takes focus with its
    /// text selected.
    /// </summary>
    public System.Func<string> Text(string label, string value, bool multiline = false)
    {
        TextBox box = new()
        {
            Text = value,
            AcceptsReturn = multiline,
            MinHeight = multiline ? 80 : 0,
            TextWrapping = multiline ? Avalonia.Media.TextWrapping.Wrap : Avalonia.Media.TextWrapping.NoWrap,
        };
        box.TextChanged += (_, _) => Changed?.Invoke();
        // Only a field added while the grid has no rows yet is the first field and gets initial
        // focus.
        if (Grid.RowDefinitions.Count == 0)
        {
            // Focus and selection wait until the box is in the visual tree, because focusing a
            // detached control has no effect.
            box.AttachedToVisualTree += (_, _) =>
            {
                box.Focus();
                box.SelectAll();
            };
        }
        DialogBuilder.AddRow(Grid, label, box);
        // A null Text reads as an empty string.
        return () => box.Text ?? string.Empty;
    }

    /// <summary>
    /// A colour row — a swatch that opens the colour picker on click. The getter returns
    /// the current ARGB; the swatch refreshes in place after a pick.
    /// </summary>
    public System.Func<uint> Color(string label, uint value)
    {
        uint current = value;
        // The fill sits over a checker background so transparent colours show as such.
        Border fill = new() { Background = Ui.Brush(value) };
        Border swatch = new()
        {
            Width = 48,
            Height = 22,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            Background = Ui.Checker(0xFFFFFFFF, 0xFFC8C8C8, 4),
            BorderBrush = Ui.Divider,
            BorderThickness = new Avalonia.Thickness(1),
            Child = fill,
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        swatch.PointerPressed += async (_, _) =>
        {
            // The picker is parented to the window hosting the swatch, falling back to the form's
            // owner when the swatch is not in a window.
            uint? picked = await Ui.PickColorAsync(TopLevel.GetTopLevel(swatch) as Window ?? _owner, current, label);
            // A cancelled pick leaves the value and swatch unchanged and raises no change.
            if (picked is null)
            {
                return;
            }
            current = picked.Value;
            fill.Background = Ui.Brush(picked.Value);
            Changed?.Invoke();
        };
        DialogBuilder.AddRow(Grid, label, swatch);
        return () => current;
    }

    /// <summary>A wrapped info line, styled like the panel labels.</summary>
    public void Note(string text)
    {
        TextBlock note = new()
        {
            Text = text,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            MaxWidth = 380,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
        };
        note.Classes.Add("dim");
        DialogBuilder.AddFull(Grid, note);
    }

    public void Add(Control control) => DialogBuilder.AddFull(Grid, control);

    public void AddRow(string label, Control control) => DialogBuilder.AddRow(Grid, label, control);

    /// <summary>Shows the form; <paramref name="validate"/> can keep it open on bad input.</summary>
    public System.Threading.Tasks.Task<bool> ShowAsync(string title, double width = 380, string? okText = null,
        System.Func<bool>? validate = null) =>
        DialogBuilder.ShowAsync(_owner, title, Grid, width, okText, validate);
}
