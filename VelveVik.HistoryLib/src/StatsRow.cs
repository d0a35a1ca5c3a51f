/*
 * Immutable data for one labelled row with its fraction, value text, tooltip and peak flag.
 */
namespace VelveVik.HistoryLib
{
    public sealed record StatsRow(string Label, double LabelWidth, double Fraction, string Value, string ToolTip, bool IsPeak);
}
