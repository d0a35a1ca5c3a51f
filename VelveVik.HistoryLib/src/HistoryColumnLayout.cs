/*
 * Tracks the visibility and width of each column in a history list, starting from a fixed defaults
 * table. The Icon column is reported as visible at a fixed width and can be neither toggled nor
 * resized. Callers toggle and resize columns, and each change that actually alters a value raises
 * Changed so a view can lay itself out again. Load resets to the defaults and then overlays saved
 * entries, and ToSettings writes one entry per configurable column, so the two round-trip through
 * HistoryColumnSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelveVik.HistoryLib
{
    public sealed class HistoryColumnLayout
    {
        public const double IconWidth = 18;
        public const double MinColumnWidth = 40;

        private sealed record ColumnDefault(bool Visible, double Width);

        /// <summary>
        /// Also acts as the whitelist for Load: a parsed name that is not a key here is ignored.
        /// </summary>
        private static readonly Dictionary<HistoryColumn, ColumnDefault> Defaults = new()
        {
            [HistoryColumn.Date] = new(true, 105),
            [HistoryColumn.FileName] = new(true, 220),
            [HistoryColumn.FilePath] = new(false, 250),
            [HistoryColumn.Type] = new(false, 60),
            [HistoryColumn.Host] = new(false, 120),
            [HistoryColumn.URL] = new(true, 250),
            [HistoryColumn.ShortenedURL] = new(false, 180),
            [HistoryColumn.ProcessName] = new(false, 110),
            [HistoryColumn.WindowTitle] = new(false, 200),
            [HistoryColumn.Tag] = new(false, 120)
        };

        /// <summary>
        /// Ordered as Enum.GetValues returns them, and that order decides both FillColumn and the
        /// order of entries in ToSettings.
        /// </summary>
        public static IReadOnlyList<HistoryColumn> ConfigurableColumns { get; } = Enum.GetValues<HistoryColumn>()
            .Where(column => column != HistoryColumn.Icon)
            .ToArray();

        public event EventHandler Changed;
        private readonly Dictionary<HistoryColumn, bool> _visible = new();
        private readonly Dictionary<HistoryColumn, double> _widths = new();

        public HistoryColumnLayout()
        {
            Reset();
        }

        public bool IsVisible(HistoryColumn column)
        {
            // A column with no stored flag reads as hidden.
            return column == HistoryColumn.Icon || (_visible.TryGetValue(column, out bool visible) && visible);
        }

        public double GetWidth(HistoryColumn column)
        {
            // A column with no stored width falls back to MinColumnWidth.
            return column == HistoryColumn.Icon ? IconWidth : (_widths.TryGetValue(column, out double width) ? width : MinColumnWidth);
        }

        /// <summary>
        /// Picks whichever visible configurable column comes last in ConfigurableColumns, or null
        /// when none is visible.
        /// </summary>
        public HistoryColumn? FillColumn => ConfigurableColumns.Where(IsVisible).Select(column => (HistoryColumn?)column).LastOrDefault();

        public int VisibleCount => ConfigurableColumns.Count(IsVisible);

        public void SetVisible(HistoryColumn column, bool visible)
        {
            // Returning early here means Changed fires only on a real change.
            if (column == HistoryColumn.Icon || IsVisible(column) == visible)
            {
                return;
            }

            // Blocks hiding the only visible configurable column, so the list never shows Icon
            // alone.
            if (!visible && VisibleCount <= 1)
            {
                return;
            }

            _visible[column] = visible;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Resize(HistoryColumn column, double delta)
        {
            if (column == HistoryColumn.Icon)
            {
                return;
            }

            // Clamped at the minimum: from a width of 50, a delta of -30 gives 40, not 20, and a
            // column already at 40 stays there without raising Changed.
            double width = Math.Max(MinColumnWidth, GetWidth(column) + delta);

            if (width != GetWidth(column))
            {
                _widths[column] = width;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Reset()
        {
            foreach (var (column, def) in Defaults)
            {
                _visible[column] = def.Visible;
                _widths[column] = def.Width;
            }

            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Load(IEnumerable<HistoryColumnSettings> settings)
        {
            // Reset raises Changed itself, so a single Load raises the event twice.
            Reset();

            if (settings != null)
            {
                foreach (HistoryColumnSettings setting in settings)
                {
                    // Null entries, names that fail to parse and columns missing from Defaults are
                    // skipped, leaving their defaults in place.
                    if (setting != null && Enum.TryParse(setting.Name, out HistoryColumn column) && Defaults.ContainsKey(column))
                    {
                        _visible[column] = setting.Visible;
                        // A zero or negative saved width keeps the default, while a small positive
                        // width is raised to 40.
                        if (setting.Width > 0)
                        {
                            _widths[column] = Math.Max(MinColumnWidth, setting.Width);
                        }
                    }
                }

                // Runs only when settings is non-null, because the defaults already show some
                // columns; if every saved entry hid its column, FileName is made visible again.
                if (VisibleCount == 0)
                {
                    _visible[HistoryColumn.FileName] = true;
                }
            }

            Changed?.Invoke(this, EventArgs.Empty);
        }

        public List<HistoryColumnSettings> ToSettings()
        {
            return ConfigurableColumns.Select(column => new HistoryColumnSettings
            {
                Name = column.ToString(),
                Visible = IsVisible(column),
                Width = Math.Round(GetWidth(column))
            }).ToList();
        }
    }
}
