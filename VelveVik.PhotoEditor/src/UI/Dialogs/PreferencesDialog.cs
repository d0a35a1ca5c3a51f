/*
 * Edits the editor settings through a modal form and, once confirmed, writes them back and applies
 * them to the open documents. Values are first copied into locals, and each control's callback
 * updates only its local. Nothing touches the settings object unless the dialog returns true, so
 * cancelling leaves everything as it was. After saving, the history limit is pushed to each open
 * view's document, the settings are persisted and the canvas is redrawn.
 */
using Avalonia.Controls;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public static class PreferencesDialog
{
    public static async Task ShowAsync(PhotoEditorWindow owner)
    {
        EditorSettings settings = owner.Settings;
        int history = settings.HistoryStates;
        int checker = settings.CheckerSize;
        int subdivisions = settings.GridSubdivisions;
        float grid = settings.GridSpacing;
        ResampleMethod resample = settings.DefaultResample;
        string guide = settings.GuideColor;

        Grid form = DialogBuilder.Form();
        // Slider values arrive as doubles, and the int cast truncates them, so 12.9 becomes 12.
        DialogBuilder.AddRow(form, Strings.PreferencesDialog_HistoryStatesColon, DialogBuilder.SliderNumber(5, 1000, history, v => history = (int)v));
        DialogBuilder.AddRow(form, Strings.PreferencesDialog_ImageInterpolationColon, DialogBuilder.Combo(Enum.GetValues<ResampleMethod>().Select(m => (EnumNames.Get(m), m)), resample, v => resample = v));
        // The three transparency-grid choices map to checker sizes of 4, 8 and 16.
        DialogBuilder.AddRow(form, Strings.PreferencesDialog_TransparencyGridSizeColon, DialogBuilder.Combo(new[] { (Strings.Filters_OptionSmall, 4), (Strings.Filters_OptionMedium, 8), (Strings.Filters_OptionLarge, 16) }, checker, v => checker = v));
        DialogBuilder.AddRow(form, Strings.PreferencesDialog_GridlineEveryColon, DialogBuilder.SliderNumber(1, 2000, grid, v => grid = (float)v));
        DialogBuilder.AddRow(form, Strings.PreferencesDialog_GridSubdivisionsColon, DialogBuilder.SliderNumber(1, 100, subdivisions, v => subdivisions = (int)v));
        TextBox guideColor = new() { Text = guide };
        DialogBuilder.AddRow(form, Strings.PreferencesDialog_GuideColorColon, guideColor);
        CheckBox rememberWindow = new() { Content = Strings.PreferencesDialog_RememberWindow, IsChecked = settings.RememberWindowState };
        DialogBuilder.AddFull(form, rememberWindow);

        if (!await DialogBuilder.ShowAsync(owner, Strings.PreferencesDialog_Title, form, width: 460))
        {
            return;
        }

        settings.HistoryStates = history;
        settings.CheckerSize = checker;
        settings.GridSpacing = grid;
        settings.GridSubdivisions = subdivisions;
        settings.DefaultResample = resample;
        settings.RememberWindowState = rememberWindow.IsChecked ?? false;
        // A string that does not parse as hex is dropped, so the previous guide color is kept
        // while the other fields still save.
        if (ColorMath.TryParseHex(guideColor.Text, out _))
        {
            settings.GuideColor = guideColor.Text;
        }
        // Existing histories take the new limit at once, not only documents opened later.
        foreach (DocumentView view in owner.Views)
        {
            view.Document.History.MaxStates = history;
        }
        owner.SaveSettings();
        owner.InvalidateCanvas();
    }
}
