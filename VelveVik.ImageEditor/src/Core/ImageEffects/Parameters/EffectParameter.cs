using System.Globalization;
using SkiaSharp;

namespace VelveVik.ImageEditor.Core.ImageEffects.Parameters;

/// <summary>
/// A setting of an <see cref="ImageEffectBase"/>: the editor builds its control from the concrete
/// kind and hands values back as plain objects (double, decimal, bool, the option value, SKColor
/// or string).
/// </summary>
public abstract class EffectParameter
{
    protected EffectParameter(string key, string label)
    {
        Key = key;
        Label = label;
    }

    public string Key { get; }

    public string Label { get; }

    /// <summary>The current value; null restores the default.</summary>
    public abstract object Value { get; set; }

    /// <summary>Sets the value (null for the default) and lets the effect take it up.</summary>
    public void Apply(ImageEffectBase effect, object? value)
    {
        Value = value!;
        effect.SetValueChange();
    }
}

/// <summary>A parameter whose value is of type <typeparamref name="T"/>.</summary>
public abstract class EffectParameter<T> : EffectParameter where T : notnull
{
    private T _value;

    protected EffectParameter(string key, string label, T defaultValue) : base(key, label)
    {
        DefaultValue = defaultValue;
        _value = defaultValue;
    }

    public T DefaultValue { get; }

    public T TypedValue => _value;

    public override object Value
    {
        get => _value;
        // Numbers may come back as another numeric type (a recipe, a float slider), so they are
        // converted rather than cast.
        set => _value = value switch
        {
            null => DefaultValue,
            T typed => typed,
            _ => (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
        };
    }
}

public sealed class SliderEffectParameter(string key, string label, double minimum, double maximum, double defaultValue, double tickFrequency = 1, bool isSnapToTickEnabled = false)
    : EffectParameter<double>(key, label, defaultValue)
{
    public double Minimum { get; } = minimum;
    public double Maximum { get; } = maximum;
    public double TickFrequency { get; } = tickFrequency;
    public bool IsSnapToTickEnabled { get; } = isSnapToTickEnabled;
}

public sealed class NumericEffectParameter(string key, string label, decimal minimum, decimal maximum, decimal defaultValue, decimal increment = 1)
    : EffectParameter<decimal>(key, label, defaultValue)
{
    public decimal Minimum { get; } = minimum;
    public decimal Maximum { get; } = maximum;
    public decimal Increment { get; } = increment;
}

public sealed class CheckboxEffectParameter(string key, string label, bool defaultValue)
    : EffectParameter<bool>(key, label, defaultValue);

/// <summary>A choice among labelled options; the value is the chosen option's value.</summary>
public sealed class EnumEffectParameter(string key, string label, IReadOnlyList<(string Label, object Value)> options, int defaultIndex = 0)
    : EffectParameter<object>(key, label, options[defaultIndex].Value)
{
    public IReadOnlyList<(string Label, object Value)> Options { get; } = options;
    public int DefaultIndex { get; } = defaultIndex;
}

public sealed class ColorEffectParameter(string key, string label, SKColor defaultValue)
    : EffectParameter<SKColor>(key, label, defaultValue);

public sealed class TextEffectParameter(string key, string label, string defaultValue)
    : EffectParameter<string>(key, label, defaultValue);
