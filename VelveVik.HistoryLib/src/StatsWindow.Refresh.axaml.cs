/*
 * Loads the history items, computes statistics from them on a background thread and hands the
 * result to ShowStats, with a flag that stops refreshes from overlapping. Also builds the row
 * template that turns each StatsRow into a label, a meter and a value, all bound by property name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using VelveVik.HistoryLib.Localization;
using VelveVik.HelpersLib;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace VelveVik.HistoryLib
{
    public partial class StatsWindow : Window
    {
        private async System.Threading.Tasks.Task RefreshAsync()
        {
            // A refresh already running makes this call a no-op, so a second click cannot start a
            // parallel calculation.
            if (_isLoading)
            {
                return;
            }

            _isLoading = true;
            RefreshButton.IsEnabled = false;

            // The placeholder text appears only when no statistics exist yet; a later refresh
            // leaves the current figures on screen while it recalculates.
            if (_stats == null)
            {
                StatusText.Text = Strings.HistoryWindow_CalculatingStatistics;
            }

            try
            {
                List<HistoryItem> historyItems = await _historyManager.GetHistoryItemsAsync();
                // The clock and the culture's first weekday are read once here, so the background
                // calculation works from fixed inputs.
                DateTime now = DateTime.Now;
                DayOfWeek firstDayOfWeek = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                // Runs the calculation on the thread pool so the window stays responsive; only the
                // await's continuation touches controls.
                HistoryStats stats = await System.Threading.Tasks.Task.Run(() => HistoryStats.Calculate(historyItems, now, firstDayOfWeek));

                ShowStats(stats);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteException(ex);
                // Any failure hides the stats content and disables sharing, so stale figures are
                // not shared alongside an error message.
                ContentPanel.IsVisible = false;
                ShareButton.IsEnabled = false;
                StatusPanel.IsVisible = true;
                StatusText.Text = ex.Message;
            }
            finally
            {
                // Runs on success and failure alike, so the flag and the button can never stay
                // locked.
                _isLoading = false;
                RefreshButton.IsEnabled = true;
            }
        }

        private static FuncDataTemplate<StatsRow> CreateStatsRowTemplate()
        {
            return new FuncDataTemplate<StatsRow>((row, scope) =>
            {
                Border border = new Border();
                border.Classes.Add("stats-row");
                border.Bind(ToolTip.TipProperty, new Binding("ToolTip"));

                // The label and value columns size to their content and the meter takes the
                // remaining width.
                Grid grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                    ColumnSpacing = 10
                };
                border.Child = grid;

                TextBlock labelText = new TextBlock();
                labelText.Classes.Add("row-label");
                labelText.BindClass("peak", new Binding("IsPeak"), null);
                // The label width comes from the row data, so labels can line up across separately
                // built rows.
                labelText.Bind(Layoutable.WidthProperty, new Binding("LabelWidth"));
                labelText.Bind(TextBlock.TextProperty, new Binding("Label"));
                grid.Children.Add(labelText);

                StatsMeter meter = new StatsMeter();
                Grid.SetColumn(meter, 1);
                meter.Bind(StatsMeter.FractionProperty, new Binding("Fraction"));
                meter.Bind(StatsMeter.IsPeakProperty, new Binding("IsPeak"));
                meter.VerticalAlignment = VerticalAlignment.Center;
                grid.Children.Add(meter);

                TextBlock valueText = new TextBlock();
                Grid.SetColumn(valueText, 2);
                valueText.Classes.Add("row-value");
                // A minimum width keeps short values from shrinking their column and shifting the
                // meter's length from row to row.
                valueText.MinWidth = 44;
                valueText.Bind(TextBlock.TextProperty, new Binding("Value"));
                grid.Children.Add(valueText);

                return border;
            });
        }
    }
}
