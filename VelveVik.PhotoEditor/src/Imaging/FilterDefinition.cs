using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VelveVik.PhotoEditor.Imaging
{
    /// <summary>
    /// A built-in filter of the Filter menu (<see cref="Filters.All"/>): its menu place, its
    /// parameters and the function that renders it.
    /// </summary>
    public sealed class FilterDefinition
    {
        private readonly Func<SKBitmap, IReadOnlyDictionary<string, float>, FilterContext, SKBitmap> _apply;

        public FilterDefinition(string category, string name, string displayName, FilterParameter[] parameters,
            Func<SKBitmap, IReadOnlyDictionary<string, float>, FilterContext, SKBitmap> apply)
        {
            Category = category;
            Name = name;
            DisplayName = displayName;
            Parameters = parameters;
            _apply = apply;
        }

        /// <summary>The invariant category ("Blur", "Noise" ...); part of the command id and the smart-filter recipe.</summary>
        public string Category { get; }

        /// <summary>The invariant name; part of the command id and the smart-filter recipe.</summary>
        public string Name { get; }

        public string DisplayName { get; }

        public IReadOnlyList<FilterParameter> Parameters { get; }

        /// <summary>
        /// Each parameter at its default, in a new dictionary on every call: the filter dialog
        /// edits it and recipes are overlaid onto it.
        /// </summary>
        public Dictionary<string, float> Defaults => Parameters.ToDictionary(p => p.Key, p => p.Default);

        /// <summary>Renders the filter of <paramref name="source"/> into a new bitmap.</summary>
        public SKBitmap Apply(SKBitmap source, IReadOnlyDictionary<string, float> values, FilterContext context)
        {
            return _apply(source, values, context);
        }

        /// <summary>A key of the filter and its values that does not depend on dictionary order or culture.</summary>
        public string Key(IReadOnlyDictionary<string, float> values)
        {
            return Category + "|" + Name + ":" + string.Join(",", values.OrderBy(v => v.Key, StringComparer.Ordinal)
                .Select(v => v.Key + "=" + v.Value.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>
    /// One setting of a filter: a slider from <see cref="Minimum"/> to <see cref="Maximum"/>, or,
    /// with <see cref="Options"/>, a choice whose value is the option's index.
    /// </summary>
    public sealed class FilterParameter
    {
        public FilterParameter(string key, string label, float minimum, float maximum, float defaultValue, float step, string[]? options = null)
        {
            Key = key;
            Label = label;
            Minimum = minimum;
            Maximum = maximum;
            Default = defaultValue;
            Step = step;
            Options = options;
        }

        public string Key { get; }
        public string Label { get; }
        public float Minimum { get; }
        public float Maximum { get; }
        public float Default { get; }
        public float Step { get; }
        public string[]? Options { get; }
    }

    /// <summary>What a filter takes from the editor besides its values: the colours and the random seed of the run.</summary>
    public sealed class FilterContext
    {
        public SKColor Foreground { get; set; } = SKColors.Black;
        public SKColor Background { get; set; } = SKColors.White;
        public int Seed { get; set; }
    }
}
