using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using System.Linq;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// The chart colours of one theme variant: a series colour and a stronger peak colour per
    /// kind, and the calendar's five-step ramp (blank, then four quartiles).
    /// </summary>
    public sealed class StatsPalette
    {
        private static readonly StatsPalette Dark = new(
            ["#FF2E2E35", "#FF1F3F6E", "#FF2D5FA8", "#FF3F7FE0", "#FF7FB0FF"],
            ["#FF4C8DF6", "#FFF0A04B", "#FF8E8E99"],
            ["#FF8AB6FF", "#FFFFC27A", "#FFB8B8C2"]);

        private static readonly StatsPalette Light = new(
            ["#FFE4E6EB", "#FFC4DAFB", "#FF8DB5F3", "#FF4F88E6", "#FF1F5FC4"],
            ["#FF2F74E0", "#FFE07B1F", "#FF8A8A94"],
            ["#FF1A4FA8", "#FFB35A0A", "#FF5C5C66"]);

        private readonly IBrush[] _series;
        private readonly IBrush[] _peaks;

        private StatsPalette(string[] ramp, string[] series, string[] peaks)
        {
            Ramp = ramp.Select(ToBrush).ToArray();
            _series = series.Select(ToBrush).ToArray();
            _peaks = peaks.Select(ToBrush).ToArray();
        }

        public IBrush[] Ramp { get; }

        public IBrush Series(HistoryStatsKind kind) => _series[(int)kind];

        public IBrush Peak(HistoryStatsKind kind) => _peaks[(int)kind];

        /// <summary>
        /// The light palette for Light and the variants built on it, the dark one otherwise.
        /// </summary>
        public static StatsPalette For(ThemeVariant? variant)
        {
            return variant == ThemeVariant.Light || variant?.InheritVariant == ThemeVariant.Light ? Light : Dark;
        }

        private static IBrush ToBrush(string color) => new ImmutableSolidColorBrush(Color.Parse(color));
    }
}
