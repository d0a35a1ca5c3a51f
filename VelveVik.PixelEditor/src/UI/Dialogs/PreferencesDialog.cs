/*
 * Shows a preferences form filled from the window's settings. If the form is confirmed, it writes
 * every field back and pushes the changes out: it restarts auto-save, sets the history limit on
 * each open sprite, saves the settings, and redraws the panels and canvas. The value accessors the
 * form returns are read only after the dialog closes with a positive result.
 */
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PixelEditor.Localization;
using SkiaSharp;

namespace VelveVik.PixelEditor.UI.Dialogs;

public static class PreferencesDialog
{
    /// <summary>
    /// Checkerboard presets as color pairs. Their order must match the localized names in
    /// ShowAsync, because the chosen combo index indexes this array directly.
    /// </summary>
    private static readonly (string Name, string C1, string C2)[] Checkers =
    [
        ("Medium", "#8C8C8C", "#A6A6A6"), ("Light", "#FFFFFF", "#CCCCCC"), ("Dark", "#3A3A3A", "#4A4A4A"),
        ("Black", "#000000", "#1A1A1A"), ("White", "#FFFFFF", "#FFFFFF")
    ];

    public static async Task ShowAsync(PixelEditorWindow w)
    {
        var s = w.Settings;
        var f = new Form(w);
        var names = new[] { Strings.Checker_Medium, Strings.Checker_Light, Strings.Checker_Dark,
            Strings.Checker_Black, Strings.Checker_White };
        // A color pair that matches no preset falls back to index 0. Custom colors therefore show
        // as Medium and are replaced by it if the dialog is confirmed.
        int current = Math.Max(0, Array.FindIndex(Checkers, c => c.C1 == s.CheckerColor1 && c.C2 == s.CheckerColor2));
        var checker = f.Combo(Strings.Preferences_Checker, names.Select((n, i) => (n, i)), current);
        var checkerSize = f.Number(Strings.Preferences_CheckerSize, 1, 64, s.CheckerSize);
        var gridZoom = f.Number(Strings.Preferences_PixelGridZoom, 2, 64, s.PixelGridZoom);
        var history = f.Number(Strings.Preferences_HistoryStates, 10, 1000, s.HistoryStates, 10);
        var cell = f.Number(Strings.Preferences_TimelineCell, 16, 48, s.TimelineCellSize);
        var preview = f.Check(Strings.Command_BrushPreview, s.ShowBrushPreview);
        var autoSave = f.Number(Strings.Preferences_AutoSave, 0, 60, s.AutoSaveMinutes);
        var remember = f.Check(Strings.Preferences_RememberWindow, s.RememberWindowState);
        if (!await f.ShowAsync(Strings.Command_Preferences.Replace("...", ""), 420)) return;
        (s.CheckerColor1, s.CheckerColor2) = (Checkers[checker()].C1, Checkers[checker()].C2);
        s.CheckerSize = checkerSize();
        s.PixelGridZoom = gridZoom();
        s.HistoryStates = history();
        s.TimelineCellSize = cell();
        s.ShowBrushPreview = preview();
        s.RememberWindowState = remember();
        s.AutoSaveMinutes = autoSave();
        // Runs only after the new AutoSaveMinutes value has been stored.
        w.RestartAutoSave();
        // The new limit applies to the history of every open view, not only the active one.
        foreach (var view in w.Views) view.Sprite.History.MaxStates = s.HistoryStates;
        w.SaveSettings();
        w.RefreshPanels();
        w.InvalidateCanvas();
    }
}
