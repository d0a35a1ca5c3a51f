/*
 * Registers the View and Window menu commands through the shared R helper. Each entry takes an id,
 * a label, an optional key gesture, an action on the PhotoEditorWindow, and optional enable and
 * checked predicates. View entries change zoom, rotation, channel display and overlay flags, and
 * edit the document's guide list. Flag entries go through Toggle, which flips a boolean on
 * EditorSettings and then reapplies visibility and redraws the overlay. Guide-creating entries
 * turn ShowGuides on and call Commit with their label. Window entries toggle panels and chrome,
 * reset or save the workspace, and switch between open document views.
 */
using Avalonia.Input;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI.Dialogs;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.UI.Commands;

public static partial class EditorCommands
{
    // ---- View ----------------------------------------------------------------

    private static void RegisterView()
    {
        // Zoom in and out share Zoom, which also refreshes panels; the fit, fill and percentage
        // commands below only invalidate the overlay.
        R("view.zoomIn", Strings.EditorCommands_ZoomIn, "Ctrl+OemPlus, Ctrl+Add", static w => Zoom(w, true), HasDoc);
        R("view.zoomOut", Strings.EditorCommands_ZoomOut, "Ctrl+OemMinus, Ctrl+Subtract", static w => Zoom(w, false), HasDoc);
        R("view.fit", Strings.EditorCommands_FitOnScreen, "Ctrl+D0", static w =>
        {
            w.View.FitOnScreen();
            w.InvalidateOverlay();
        }, HasDoc);
        R("view.fill", Strings.EditorCommands_FillScreen, null, static w =>
        {
            w.View.FillScreen();
            w.InvalidateOverlay();
        }, HasDoc);
        R("view.100", "100%", "Ctrl+D1, Ctrl+Alt+D0", static w =>
        {
            w.View.ActualPixels();
            w.InvalidateOverlay();
        }, HasDoc);
        R("view.200", "200%", null, static w =>
        {
            // 200% passes the viewport centre from Center to ZoomAt, while 100% goes through
            // ActualPixels instead.
            w.View.ZoomAt(2.0, Center(w));
            w.InvalidateOverlay();
        }, HasDoc);
        R("view.resetRotation", Strings.EditorCommands_ResetViewRotation, null, static w =>
        {
            w.View.Rotation = 0;
            w.InvalidateOverlay();
        }, HasDoc);

        // Each channel command is checked only when the document's ChannelView equals its own
        // channel. With no document, the null-conditional gives null, which never equals a
        // channel, so nothing is checked.
        R("view.channel.rgb", "RGB", "Ctrl+D2", static w => SetChannelView(w, ChannelView.Composite), HasDoc, static w => w.Document?.ChannelView == ChannelView.Composite);
        R("view.channel.red", Strings.EditorCommands_Red, "Ctrl+D3", static w => SetChannelView(w, ChannelView.Red), HasDoc, static w => w.Document?.ChannelView == ChannelView.Red);
        R("view.channel.green", Strings.EditorCommands_Green, "Ctrl+D4", static w => SetChannelView(w, ChannelView.Green), HasDoc, static w => w.Document?.ChannelView == ChannelView.Green);
        R("view.channel.blue", Strings.EditorCommands_Blue, "Ctrl+D5", static w => SetChannelView(w, ChannelView.Blue), HasDoc, static w => w.Document?.ChannelView == ChannelView.Blue);

        // Extras is the master toggle: on when selection edges and guides are both on; toggling
        // sets every artwork toggle at once.
        Toggle("view.extras", Strings.EditorCommands_Extras, "Ctrl+H",
            static s => s.ShowSelectionEdges && s.ShowGuides, static (s, v) =>
            {
                // The getter needs both edges and guides on, but the setter writes five flags;
                // grid, pixel grid and rulers are left alone. With edges on and guides off, the
                // getter reads false, so toggling passes true and turns all five on.
                s.ShowSelectionEdges = v;
                s.ShowGuides = v;
                s.ShowSlices = v;
                s.ShowNotes = v;
                s.ShowCount = v;
            });
        Toggle("view.show.selection", Strings.EditorCommands_SelectionEdges, null,
            static s => s.ShowSelectionEdges, static (s, v) => s.ShowSelectionEdges = v);
        Toggle("view.show.grid", Strings.EditorCommands_Grid, "Ctrl+OemQuotes",
            static s => s.ShowGrid, static (s, v) => s.ShowGrid = v);
        Toggle("view.show.guides", Strings.EditorCommands_Guides, "Ctrl+OemSemicolon",
            static s => s.ShowGuides, static (s, v) => s.ShowGuides = v);
        Toggle("view.show.slices", Strings.EditorCommands_Slices, null,
            static s => s.ShowSlices, static (s, v) => s.ShowSlices = v);
        Toggle("view.show.notes", Strings.EditorCommands_Notes, null,
            static s => s.ShowNotes, static (s, v) => s.ShowNotes = v);
        Toggle("view.show.count", Strings.EditorCommands_Count, null,
            static s => s.ShowCount, static (s, v) => s.ShowCount = v);
        Toggle("view.show.pixelGrid", Strings.EditorCommands_PixelGrid, null,
            static s => s.ShowPixelGrid, static (s, v) => s.ShowPixelGrid = v);
        Toggle("view.rulers", Strings.EditorCommands_Rulers, "Ctrl+R",
            static s => s.ShowRulers, static (s, v) => s.ShowRulers = v);

        // Snapping: the master toggle plus a per-target strip. The accelerator is the master's;
        // the strip entries carry none.
        Toggle("view.snap", Strings.EditorCommands_Snap, "Ctrl+Shift+OemSemicolon",
            static s => s.Snap, static (s, v) => s.Snap = v);
        Toggle("view.snap.guides", Strings.EditorCommands_Guides, null,
            static s => s.SnapToGuides, static (s, v) => s.SnapToGuides = v);
        Toggle("view.snap.grid", Strings.EditorCommands_Grid, null,
            static s => s.SnapToGrid, static (s, v) => s.SnapToGrid = v);
        Toggle("view.snap.document", Strings.EditorCommands_DocumentBounds, null,
            static s => s.SnapToDocument, static (s, v) => s.SnapToDocument = v);
        Toggle("view.lockGuides", Strings.EditorCommands_LockGuides, "Ctrl+Alt+OemSemicolon",
            static s => s.LockGuides, static (s, v) => s.LockGuides = v);
        R("view.clearGuides", Strings.EditorCommands_ClearGuides, null, static w =>
        {
            // Enabled only while the list has guides; with no document, the lifted comparison null
            // > 0 is false, so the command is disabled.
            w.Document.Guides.Clear();
            w.Commit(Strings.EditorCommands_ClearGuides);
        }, static w => w.Document?.Guides.Count > 0);
        // The dialog task is discarded so the synchronous command action returns at once while the
        // dialog stays open.
        R("view.newGuide", Strings.EditorCommands_NewGuideEllipsis, null, static w => _ = NewGuideAsync(w), HasDoc);
        R("view.newGuideLayout", Strings.EditorCommands_NewGuideLayoutEllipsis, null, static w => _ = GuideLayoutAsync(w), HasDoc);
        // Gated on HasLayer rather than HasDoc because GuidesFromShape reads the active layer.
        R("view.guidesFromShape", Strings.EditorCommands_NewGuidesFromShape, null, GuidesFromShape, HasLayer);
    }

    /// <summary>
    /// Toggle commands pass null as the enable predicate, so they stay enabled even without a
    /// document. Their checked state is the getter itself, and the action writes the negation of
    /// the current value.
    /// </summary>
    private static void Toggle(
        string id,
        string text,
        string? gesture,
        System.Func<EditorSettings, bool> get,
        System.Action<EditorSettings, bool> set) =>
        R(id, text, gesture, w =>
        {
            set(w.Settings, !get(w.Settings));
            w.ApplyVisibility();
            w.InvalidateOverlay();
        }, null, w => get(w.Settings));

    /// <summary>
    /// Centre in viewport coordinates; an 800×600 viewport gives (400, 300).
    /// </summary>
    private static Avalonia.Point Center(PhotoEditorWindow w) =>
        new(w.View.Viewport.Width / 2, w.View.Viewport.Height / 2);

    private static void Zoom(PhotoEditorWindow w, bool zoomIn)
    {
        // The zoom step is anchored at the viewport centre rather than the pointer.
        w.View.ZoomStep(zoomIn, Center(w));
        w.InvalidateOverlay();
        w.RefreshPanels();
    }

    private static async Task NewGuideAsync(PhotoEditorWindow w)
    {
        // These locals are captured by the dialog callbacks and hold the values read after the
        // dialog closes.
        var horizontal = true;
        double position = 0;
        var grid = DialogBuilder.Form();
        DialogBuilder.AddRow(grid, Strings.EditorCommands_OrientationColon,
            DialogBuilder.Combo(new[] { (Strings.EditorCommands_Horizontal, true), (Strings.EditorCommands_Vertical, false) }, horizontal, v => horizontal = v));
        var number = DialogBuilder.Number(-30000, 30000, 0, 1, "0");
        // A null NewValue maps to 0; if the number is never changed, position keeps its initial 0.
        number.ValueChanged += (_, e) => position = (double)(e.NewValue ?? 0m);
        DialogBuilder.AddRow(grid, Strings.EditorCommands_PositionPxColon, number);
        if (!await DialogBuilder.ShowAsync(w, Strings.EditorCommands_NewGuide, grid, 340))
        {
            return;
        }
        // The first Guide argument is true for horizontal, matching the combo's values.
        w.Document.Guides.Add(new VelveVik.PhotoEditor.Core.Guide(horizontal, (float)position));
        // Setting ShowGuides makes the new guide visible even if guides were hidden.
        w.Settings.ShowGuides = true;
        w.Commit(Strings.EditorCommands_NewGuide);
    }

    private static async Task GuideLayoutAsync(PhotoEditorWindow w)
    {
        // Defaults are three columns and no rows; the slider callbacks truncate to int.
        var columns = 3;
        var rows = 0;
        double gutter = 0;
        double margin = 0;
        var grid = DialogBuilder.Form();
        DialogBuilder.AddRow(grid, Strings.EditorCommands_ColumnsColon, DialogBuilder.SliderNumber(0, 50, columns, v => columns = (int)v, 1, "0"));
        DialogBuilder.AddRow(grid, Strings.EditorCommands_RowsColon, DialogBuilder.SliderNumber(0, 50, rows, v => rows = (int)v, 1, "0"));
        DialogBuilder.AddRow(grid, Strings.EditorCommands_GutterPxColon, DialogBuilder.SliderNumber(0, 500, gutter, v => gutter = v, 1, "0"));
        DialogBuilder.AddRow(grid, Strings.EditorCommands_MarginPxColon, DialogBuilder.SliderNumber(0, 1000, margin, v => margin = v, 1, "0"));
        if (!await DialogBuilder.ShowAsync(w, Strings.EditorCommands_NewGuideLayout, grid, 420))
        {
            return;
        }
        var doc = w.Document;
        // Columns make vertical guides (false) spanning the width, and rows make horizontal guides
        // spanning the height.
        Place(columns, doc.Width, false);
        Place(rows, doc.Height, true);
        w.Settings.ShowGuides = true;
        w.Commit(Strings.EditorCommands_NewGuideLayout);

        // `count` gutter lines spread evenly between `margin` and `size - margin` (a zero
        // count places none).
        void Place(int count, int size, bool rowsAxis)
        {
            var start = (float)margin;
            // Worked example: size 1000, margin 100, gutter 20, count 3 gives stride
            // (1000−200−40)/4 = 190. The guides land at 290, 500 and 710, which is symmetric about
            // the middle.
            var stride = count > 0 ? (float)((size - 2 * margin - (count - 1) * gutter) / (count + 1)) : 0;
            for (var i = 1; i <= count; i++)
            {
                // Each guide after the first is shifted by one more gutter, so gutters sit between
                // the spaced positions.
                doc.Guides.Add(new VelveVik.PhotoEditor.Core.Guide(rowsAxis, start + (i * stride) + ((i - 1) * (float)gutter)));
            }
        }
    }

    private static void GuidesFromShape(PhotoEditorWindow w)
    {
        var doc = w.Document;
        var layer = doc.ActiveLayer;
        // Raster layers use the bounds of their opaque pixels; any other layer uses its content
        // bounds.
        var bounds = layer is RasterLayer raster ? raster.GetOpaqueBounds() : layer.GetContentBounds();
        // Empty bounds add no guides and skip Commit, so nothing is recorded.
        if (bounds.IsEmpty)
        {
            return;
        }
        // Three vertical guides at left, centre and right, then three horizontal guides at top,
        // middle and bottom.
        doc.Guides.AddRange(new[]
        {
            new VelveVik.PhotoEditor.Core.Guide(false, bounds.Left),
            new VelveVik.PhotoEditor.Core.Guide(false, bounds.MidX),
            new VelveVik.PhotoEditor.Core.Guide(false, bounds.Right),
            new VelveVik.PhotoEditor.Core.Guide(true, bounds.Top),
            new VelveVik.PhotoEditor.Core.Guide(true, bounds.MidY),
            new VelveVik.PhotoEditor.Core.Guide(true, bounds.Bottom)
        });
        w.Settings.ShowGuides = true;
        w.Commit(Strings.EditorCommands_NewGuidesFromShape);
    }

    // ---- Window --------------------------------------------------------------

    private static void RegisterWindow()
    {
        // Each dockable panel is reachable on its own command (F5 to F8) as well as from
        // this menu.
        foreach (var (id, text) in PanelIds)
        {
            var captured = id;
            // Only the brushes, color, layers and info panels get F5–F8; any other panel id gets
            // no gesture. The checked state follows IsPanelVisible.
            R("window.panel." + id, text, id switch
            {
                "brushes" => "F5",
                "color" => "F6",
                "layers" => "F7",
                "info" => "F8",
                _ => null
            }, w => w.Panels.TogglePanel(captured), null, w => w.Panels.IsPanelVisible(captured));
        }

        // These chrome toggles flip a setting and call ApplyVisibility, but unlike Toggle they do
        // not invalidate the overlay.
        R("window.tools", Strings.EditorCommands_Tools, null, static w =>
        {
            w.Settings.ToolbarVisible = !w.Settings.ToolbarVisible;
            w.ApplyVisibility();
        }, null, static w => w.Settings.ToolbarVisible);
        // The two-column switch is delegated to the window; the checked state reads
        // ToolbarTwoColumns.
        R("window.toolsTwoColumns", Strings.EditorCommands_TwoColumnToolbar, null,
            static w => w.ToggleToolbarColumns(),
            null, static w => w.Settings.ToolbarTwoColumns);
        R("window.options", Strings.EditorCommands_Options, null, static w =>
        {
            w.Settings.OptionsVisible = !w.Settings.OptionsVisible;
            w.ApplyVisibility();
        }, null, static w => w.Settings.OptionsVisible);
        R("window.dock", Strings.EditorCommands_Panels, null, static w =>
        {
            w.Settings.RightDockVisible = !w.Settings.RightDockVisible;
            w.ApplyVisibility();
        }, null, static w => w.Settings.RightDockVisible);

        // Workspace: reset restores the essentials layout (the side chrome on, the default
        // panel layout and dock width); save persists the current settings.
        R("window.workspace.reset", Strings.EditorCommands_ResetEssentials, null, static w =>
        {
            // The chained assignment sets all three chrome flags to true.
            w.Settings.ToolbarVisible = w.Settings.OptionsVisible = w.Settings.RightDockVisible = true;
            w.Settings.RightDockWidth = 300;
            // The panel layout is reset before ApplyVisibility so the new layout and flags are
            // applied together.
            w.Panels.ResetLayout();
            w.ApplyVisibility();
        });
        R("window.workspace.save", Strings.EditorCommands_SaveWorkspace, null, static w =>
        {
            // Status text appears only after SaveSettings returns.
            w.SaveSettings();
            w.SetStatus(Strings.EditorCommands_WorkspaceSaved);
        });

        // Both cycling commands are enabled only when more than one view is open.
        R("window.nextDocument", Strings.EditorCommands_NextDocument, "Ctrl+Tab", static w => CycleDocument(w, +1),
            static w => w.Views.Count > 1);
        R("window.previousDocument", Strings.EditorCommands_PreviousDocument, "Ctrl+Shift+Tab", static w => CycleDocument(w, -1),
            static w => w.Views.Count > 1);
    }

    private static void CycleDocument(PhotoEditorWindow w, int delta)
    {
        // ToList copies Views so IndexOf can locate the current view; with no current view,
        // cycling starts from 0.
        var index = w.View is null ? 0 : System.Linq.Enumerable.ToList(w.Views).IndexOf(w.View);
        // The double modulo keeps the index non-negative. Index 0 with delta −1 and 3 views gives
        // (−1 + 3) % 3 = 2, the last view; index 2 with +1 wraps to 0.
        w.ActivateView(w.Views[((index + delta) % w.Views.Count + w.Views.Count) % w.Views.Count]);
    }
}
