/*
 * Shows a modal editor for a gradient and returns the edited gradient, or null if the dialog is
 * cancelled. A preset list, a name box, a live preview strip and one row per stop all read and
 * write the one local gradient variable. Picking a preset replaces that variable with a clone, and
 * adding, removing or recoloring a stop calls Rebuild to regenerate the rows. Moving a position
 * slider only calls Preview, since the row layout stays the same. After OK, a blank name becomes
 * the localized Custom name, and so does a dynamic gradient whose stops no longer match its
 * live-resolved colors.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using GradientStop = VelveVik.PhotoEditor.Core.GradientStop;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public static class GradientEditorDialog
{
    public static async Task<GradientDefinition?> ShowAsync(Window owner, GradientDefinition initial, IEditorHost host)
    {
        // Every edit goes to this local variable, never to initial, so cancelling returns null
        // without changing what the caller passed in.
        GradientDefinition gradient = initial.Clone();
        Border preview = new() { Height = 36, BorderBrush = Brushes.Gray, BorderThickness = new Avalonia.Thickness(1) };
        StackPanel stops = new() { Spacing = 6 };
        TextBox name = new() { Text = gradient.Name };
        ListBox presets = new() { Height = 120 };
        foreach (GradientDefinition preset in GradientDefinition.CreatePresets(host.Foreground, host.Background))
        {
            presets.Items.Add(new ListBoxItem { Content = preset.Name, Tag = preset });
        }

        // The presets list starts with nothing selected, so this handler runs only when the user
        // picks one. The clone keeps the list's Tag objects unchanged when stops are edited later.
        presets.SelectionChanged += (_, _) =>
        {
            if (presets.SelectedItem is ListBoxItem { Tag: GradientDefinition selected })
            {
                gradient = selected.Clone();
                name.Text = gradient.Name;
                Rebuild();
            }
        };

        // Clears and rebuilds every stop row, so each row's captured index matches the current
        // list. This is needed after RemoveAt, because the later stops shift down by one.
        void Rebuild()
        {
            stops.Children.Clear();
            for (int i = 0; i < gradient.Stops.Count; i++)
            {
                // Each closure needs its own copy of i. Otherwise every handler would see the
                // value the loop ends with.
                int index = i;
                GradientStop stop = gradient.Stops[i];
                Border color = new() { Width = 28, Height = 18, Background = DialogBuilder.ToBrush(stop.Color), BorderBrush = Brushes.Gray, BorderThickness = new Avalonia.Thickness(1) };
                Button colorButton = new() { Content = color, Padding = new Avalonia.Thickness(2) };
                colorButton.Click += async (_, _) =>
                {
                    var picked = await ColorPickerDialog.ShowAsync(owner, gradient.Stops[index].Color, Strings.GradientEditorDialog_StopColor, host);
                    if (picked != null)
                    {
                        gradient.Stops[index] = gradient.Stops[index] with { Color = picked.Value };
                        Rebuild();
                    }
                };
                // The slider works in percent and Position is a fraction, so a stop at 0.25 shows
                // as 25 and a drag to 80 stores 0.8f.
                Slider position = new() { Minimum = 0, Maximum = 100, Value = stop.Position * 100, Width = 220 };
                position.ValueChanged += (_, e) =>
                {
                    gradient.Stops[index] = gradient.Stops[index] with { Position = (float)(e.NewValue / 100.0) };
                    Preview();
                };
                // Delete is disabled whenever only two stops remain, so this row's button can
                // never bring the gradient below two stops.
                Button remove = new() { Content = Strings.EditorCommands_Delete, IsEnabled = gradient.Stops.Count > 2 };
                remove.Click += (_, _) =>
                {
                    gradient.Stops.RemoveAt(index);
                    Rebuild();
                };
                StackPanel row = new() { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 8 };
                row.Children.Add(colorButton);
                row.Children.Add(new TextBlock { Text = Strings.GradientEditorDialog_Location, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center });
                row.Children.Add(position);
                row.Children.Add(remove);
                stops.Children.Add(row);
            }

            Preview();
        }

        // Sets the strip's background to a left-to-right brush. The stops are sorted by Position
        // first, because sliders can leave the list out of positional order.
        void Preview()
        {
            LinearGradientBrush brush = new() { StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative), EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative) };
            foreach (GradientStop stop in gradient.Stops.OrderBy(s => s.Position))
            {
                brush.GradientStops.Add(new Avalonia.Media.GradientStop(Color.FromArgb(stop.Color.Alpha, stop.Color.Red, stop.Color.Green, stop.Color.Blue), stop.Position));
            }

            preview.Background = brush;
        }

        Button add = new() { Content = Strings.GradientEditorDialog_AddStop };
        add.Click += (_, _) =>
        {
            // The new stop goes at the midpoint, and its color comes from gradient.Sample(0.5f).
            gradient.Stops.Add(new GradientStop(0.5f, gradient.Sample(0.5f)));
            Rebuild();
        };
        StackPanel content = new() { Spacing = 10 };
        content.Children.Add(new TextBlock { Text = Strings.GradientEditorDialog_Presets });
        content.Children.Add(presets);
        Grid form = DialogBuilder.Form();
        DialogBuilder.AddRow(form, Strings.EditorCommands_NameColon, name);
        content.Children.Add(form);
        content.Children.Add(preview);
        content.Children.Add(stops);
        content.Children.Add(add);
        Rebuild();
        bool ok = await DialogBuilder.ShowAsync(owner, Strings.GradientEditorDialog_Title, content, 520);
        if (!ok)
        {
            return null;
        }

        gradient.Name = string.IsNullOrWhiteSpace(name.Text) ? Strings.GradientEditorDialog_Custom : name.Text;
        // Se un gradiente dinamico è stato modificato, i suoi stop differiscono da quelli
        // risolti con i colori correnti: in tal caso diventa personalizzato.
        if (gradient.IsDynamic)
        {
            // Compares the stored stops with the same gradient re-resolved against the host's
            // current foreground and background. A mismatch renames the gradient to Custom, but an
            // empty resolution leaves the name unchanged.
            GradientStop[] live = gradient.ResolveColors(host.Foreground, host.Background).Stops.ToArray();
            if (!gradient.Stops.SequenceEqual(live) && live.Length > 0)
            {
                gradient.Name = Strings.GradientEditorDialog_Custom;
            }
        }

        return gradient;
    }
}
