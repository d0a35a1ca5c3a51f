/*
 * Builds a form row that shows the name of the settings' current colour lookup table, with a
 * button that loads a new one. A successful load replaces s.Lut, updates the label and calls
 * changed so the caller can react. A failed load shows a message and leaves the settings as they
 * were.
 */
using VelveVik.PhotoEditor.Imaging;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public static class ColorLookupEditor
{
    public static Control Build(AdjustmentSettings s, Action changed)
    {
        var name = new TextBlock { Text = s.Lut?.Name ?? Localization.Strings.PropertiesPanel_None, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        var load = new Button { Content = Localization.Strings.ColorLookupEditor_LoadLutEllipsis };
        load.Click += async (_, _) =>
        {
            // A Window is needed both for its file picker and as the owner of the error message.
            if (TopLevel.GetTopLevel(load) is not Window owner) return;
            var files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Localization.Strings.ColorLookupEditor_LoadLut,
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType(Localization.Strings.ColorLookupEditor_LutFiles) { Patterns = new[] { "*.cube", "*.3dl" } },
                    FilePickerFileTypes.All
                }
            });
            // The handler stops here when the picker is cancelled or the file has no local path.
            if (files.FirstOrDefault()?.TryGetLocalPath() is not { } path) return;
            // Parsing runs on the thread pool. The listed exception types are reported to the
            // user, and any other exception propagates.
            try { s.Lut = await Task.Run(() => ColorLut.Load(path)); }
            catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or FormatException or OverflowException or IndexOutOfRangeException) { await DialogBuilder.ShowMessageAsync(owner, Localization.Strings.Adjustments_ColorLookup, string.Format(Localization.Strings.ColorLookupEditor_CouldNotLoad, ex.Message)); return; }
            name.Text = s.Lut.Name;
            changed();
        };
        var lutRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        // The name fills the star column and trims with an ellipsis, while the button keeps its
        // natural width.
        Grid.SetColumn(load, 1);
        lutRow.Children.Add(name);
        lutRow.Children.Add(load);
        var grid = DialogBuilder.Form();
        DialogBuilder.AddRow(grid, Localization.Strings.ColorLookupEditor_LutFileColon, lutRow);
        return grid;
    }
}
