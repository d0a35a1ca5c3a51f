using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// A legend square in a kind's series colour, or the calendar's five ramp squares.
    /// </summary>
    public sealed class StatsSwatch : Control
    {
        private const double Size = 11;
        private const double Gap = 3;

        public static readonly StyledProperty<HistoryStatsKind> KindProperty =
            AvaloniaProperty.Register<StatsSwatch, HistoryStatsKind>(nameof(Kind));

        public static readonly StyledProperty<bool> IsRampProperty =
            AvaloniaProperty.Register<StatsSwatch, bool>(nameof(IsRamp));

        static StatsSwatch()
        {
            AffectsRender<StatsSwatch>(KindProperty, IsRampProperty);
            // Only IsRamp changes the size; Kind affects the colour alone.
            AffectsMeasure<StatsSwatch>(IsRampProperty);
        }

        public HistoryStatsKind Kind
        {
            get => GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public bool IsRamp
        {
            get => GetValue(IsRampProperty);
            set => SetValue(IsRampProperty, value);
        }

        protected override Avalonia.Size MeasureOverride(Avalonia.Size availableSize)
        {
            // A ramp measures 5 × 11 + 4 × 3 = 67 px wide. This assumes Ramp holds five brushes.
            return new Avalonia.Size(IsRamp ? 5 * Size + 4 * Gap : Size, Size);
        }

        public override void Render(DrawingContext context)
        {
            StatsPalette palette = StatsPalette.For(ActualThemeVariant);
            // The squares are centred vertically when the control is taller than they are.
            double top = (Bounds.Height - Size) / 2;

            if (!IsRamp)
            {
                context.DrawRectangle(palette.Series(Kind), null, new Rect(0, top, Size, Size), 3, 3);
                return;
            }

            for (int i = 0; i < palette.Ramp.Length; i++)
            {
                context.DrawRectangle(palette.Ramp[i], null, new Rect(i * (Size + Gap), top, Size, Size), 3, 3);
            }
        }
    }
}
