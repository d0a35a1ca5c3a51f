using VelveVik.PhotoEditor.Core;
using VelveVik.ImageEditor.Core.ImageEffects;
using VelveVik.ImageEditor.Core.ImageEffects.Parameters;
using VelveVik.PhotoEditor.Imaging;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelveVik.PhotoEditor.Imaging
{
    // Smart-filter builders + recipe restore: the three kinds (Filters panel, adjustment,
    // imported effect) → the {bitmap → bitmap} delegates a SmartFilter applies. Also restores
    // each kind from its persisted recipe for project load.
    public static class SmartFilterFactory
    {
        // Recipe kind ids.
        public const string FilterKind = "filter", AdjustmentKind = "adjustment", LibraryKind = "library";

        // The Filters panel family.
        public static Func<SKBitmap, SKBitmap> FilterFunc(FilterDefinition filter, IReadOnlyDictionary<string, float> values, FilterContext context)
        {
            // Defensive copy: a live reference would let a later change to the caller's
            // dictionary rewrite an earlier closure.
            var snapshot = new Dictionary<string, float>(values);
            return bitmap => filter.Apply(bitmap, snapshot, context);
        }

        // The adjustment family.
        public static Func<SKBitmap, SKBitmap> AdjustmentFunc(AdjustmentSettings settings)
        {
            // Cloning here means later edits to the caller's settings object can't change what
            // this closure applies.
            var snapshot = settings.Clone();
            return bitmap =>
            {
                // Work on a copy so the input bitmap is left untouched; the caller gets a new
                // bitmap it owns.
                var copy = bitmap.Copy();
                Adjustments.Apply(snapshot, copy, new SKRectI(0, 0, copy.Width, copy.Height));
                return copy;
            };
        }

        // The runtime-imported effect library: creates a fresh instance per apply, sets its
        // parameters from the captured snapshot, then runs it on straight BGRA8888 pixels.
        // The output is converted back.
        public static Func<SKBitmap, SKBitmap> LibraryFunc(Type effectType, IReadOnlyDictionary<string, object> values)
        {
            var snapshot = new Dictionary<string, object>(values);
            return bitmap =>
            {
                // A fresh instance per apply keeps parameter state from one run from leaking into
                // the next; the type needs a public parameterless constructor.
                var effect = (ImageEffectBase)Activator.CreateInstance(effectType)!;
                foreach (var param in effect.Parameters)
                {
                    // A parameter missing from the snapshot gets null, so it is applied with
                    // whatever that means for the parameter rather than being skipped.
                    snapshot.TryGetValue(param.Key, out object? value);
                    param.Apply(effect, value);
                }

                using var source = ToUnpremul(bitmap);
                var result = effect.Apply(source);
                var converted = ImageOps.Convert(result);
                // The effect may return its input; disposing only when it is a different object
                // avoids disposing the source twice, since the using already owns it.
                if (!ReferenceEquals(result, source)) result.Dispose();
                return converted;
            };
        }

        // Put the SkiaSharp bitmap into the unpremultiplied B,G,R,A byte order the imported
        // effects expect.
        private static SKBitmap ToUnpremul(SKBitmap source)
        {
            // ReadPixels converts from the source's colour type and alpha type into this layout,
            // so premultiplied input comes out unpremultiplied.
            var bitmap = new SKBitmap(new SKImageInfo(source.Width, source.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
            using var pixmap = source.PeekPixels();
            pixmap.ReadPixels(bitmap.Info, bitmap.GetPixels(), bitmap.RowBytes);
            return bitmap;
        }

        // ---- Smart-filter objects (live values + persisted recipe) ----

        public static SmartFilter CreateFilter(FilterDefinition filter, Dictionary<string, float> values, FilterContext context, int index)
        {
            var recipe = new SmartFilterRecipe
            {
                Kind = FilterKind,
                Id = filter.Category + "|" + filter.Name,
                Values = new Dictionary<string, float>(values),
                Seed = context.Seed, Foreground = context.Foreground, Background = context.Background
            };
            // The index suffix keeps two identical filters on one layer from sharing a key.
            return new SmartFilter(filter.DisplayName, filter.Key(values) + "#" + index, FilterFunc(filter, values, context)) { Recipe = recipe };
        }

        public static SmartFilter CreateAdjustment(string name, AdjustmentSettings settings, int index)
        {
            var snapshot = settings.Clone();
            var recipe = new SmartFilterRecipe
            {
                Kind = AdjustmentKind,
                Id = snapshot.Kind.ToString(),
                Adjustment = snapshot
            };
            // Key it by the kind plus its values.
            string key = $"{snapshot.Kind}:{string.Join(",", snapshot.Values.OrderBy(v => v.Key).Select(v => v.Key + v.Value))}:{snapshot.Lut?.Name}:{string.Join(",", snapshot.SampleColors)}:{string.Join(",", snapshot.ExcludedColors)}#{index}";
            return new SmartFilter(name, key, AdjustmentFunc(snapshot)) { Recipe = recipe };
        }

        // An imported effect filter: the live values only, keyed by type + values.
        public static SmartFilter CreateLibrary(string name, Type effectType, IReadOnlyDictionary<string, object> values, int index)
        {
            var recipe = new SmartFilterRecipe
            {
                Kind = LibraryKind,
                Id = effectType.FullName ?? effectType.Name,
                Library = values.ToDictionary(v => v.Key, v => EncodeValue(v.Value))
            };
            // Unlike the adjustment key, values are joined in dictionary order, so the key depends
            // on enumeration order.
            string key = effectType.Name + string.Join(",", values.Select(v => $"{v.Key}={v.Value}")) + "#" + index;
            return new SmartFilter(name, key, LibraryFunc(effectType, values)) { Recipe = recipe };
        }

        // Rebuild a smart filter from its persisted recipe (project load). Returns null when the kind or
        // id can't be resolved in this build.
        public static SmartFilter? Restore(string name, string key, bool enabled, SmartFilterRecipe recipe)
        {
            try
            {
                SmartFilter? filter = null;
                switch (recipe.Kind)
                {
                    case FilterKind:
                        // Matches the "Category|Name" id written by CreateFilter.
                        var def = Filters.All.FirstOrDefault(f => f.Category + "|" + f.Name == recipe.Id);
                        if (def == null) return null;
                        // Overlaying onto defaults lets recipes saved before a parameter existed
                        // still load with that parameter's default.
                        var values = def.Defaults; // start from defaults, then overlay stored ones
                        foreach (var v in recipe.Values ?? new Dictionary<string, float>()) values[v.Key] = v.Value;
                        var ctx = new FilterContext { Foreground = recipe.Foreground, Background = recipe.Background, Seed = recipe.Seed };
                        filter = new SmartFilter(name, key, FilterFunc(def, values, ctx)) { Recipe = recipe };
                        break;
                    case AdjustmentKind:
                        if (recipe.Adjustment != null)
                            filter = new SmartFilter(name, key, AdjustmentFunc(recipe.Adjustment)) { Recipe = recipe };
                        break;
                    case LibraryKind:
                        // Matches the FullName-or-Name id written by CreateLibrary.
                        var type = LibraryTypes.Value.FirstOrDefault(t => (t.FullName ?? t.Name) == recipe.Id);
                        if (type == null) return null;
                        var decoded = (recipe.Library ?? new Dictionary<string, string>()).ToDictionary(v => v.Key, v => DecodeValue(v.Value));
                        filter = new SmartFilter(name, key, LibraryFunc(type, decoded)) { Recipe = recipe };
                        break;
                }
                // An unknown kind falls through with filter null and returns null without
                // throwing.
                if (filter != null) filter.Enabled = enabled;
                return filter;
            }
            catch (Exception)
            {
                // Parse failures in DecodeValue, such as malformed numbers, also end up here.
                return null; // an unrecognised recipe degrades to a dropped filter, not a crashed load
            }
        }

        // The concrete image effect types (cached) — looked up by FullName on restore.
        private static readonly Lazy<IReadOnlyList<Type>> LibraryTypes = new(() =>
            typeof(ImageEffectBase).Assembly.GetTypes()
                .Where(t => t is { IsAbstract: false, IsClass: true } && typeof(ImageEffectBase).IsAssignableFrom(t)
                            && t.GetConstructor(Type.EmptyTypes) != null)
                .ToArray());

        // Typed value → "t:payload" so typed enums etc round-trip.
        private static string EncodeValue(object? value) => value switch
        {
            null => "n:",
            double d => "d:" + d.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            decimal m => "m:" + m.ToString(System.Globalization.CultureInfo.InvariantCulture),
            bool b => "b:" + (b ? "1" : "0"),
            string s => "s:" + s,
            SKColor c => "c:" + ((uint)c).ToString("X8", System.Globalization.CultureInfo.InvariantCulture),
            int i => "i:" + i.ToString(System.Globalization.CultureInfo.InvariantCulture),
            float f => "f:" + f.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            Enum e => "e:" + e.GetType().FullName + "|" + e.ToString(),
            _ => "n:"
        };

        private static object? DecodeValue(string text)
        {
            // Every encoded value has a one-letter tag and a colon, so anything shorter than two
            // characters decodes as null.
            if (text.Length < 2) return null;
            string body = text[2..];
            switch (text[0])
            {
                case 'd': return double.Parse(body, System.Globalization.CultureInfo.InvariantCulture);
                case 'm': return decimal.Parse(body, System.Globalization.CultureInfo.InvariantCulture);
                case 'b': return body == "1";
                case 's': return body;
                case 'c': return new SKColor(uint.Parse(body, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
                case 'i': return int.Parse(body, System.Globalization.CultureInfo.InvariantCulture);
                case 'f': return float.Parse(body, System.Globalization.CultureInfo.InvariantCulture);
                case 'e':
                    // The first '|' splits the enum's type name from the value name.
                    int split = body.IndexOf('|');
                    // The enum type is looked up in the effects assembly first, then by
                    // Type.GetType; an unresolved type or name decodes as null.
                    var enumType = typeof(ImageEffectBase).Assembly.GetType(body[..split]) ?? Type.GetType(body[..split]);
                    return enumType != null && Enum.TryParse(enumType, body[(split + 1)..], out var ev) ? ev : null;
                default: return null;
            }
        }
    }
}
