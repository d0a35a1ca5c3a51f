using SkiaSharp;
using VelveVik.ImageEditor.Core.ImageEffects.Parameters;

namespace VelveVik.ImageEditor.Core.ImageEffects;

/// <summary>Where an effect is listed in the editor's Effects Library menu.</summary>
public enum ImageEffectCategory
{
    Adjustments
}

/// <summary>
/// An image effect of the library. The editor finds every concrete subclass with a public
/// parameterless constructor by reflection, sets its parameters (<see cref="EffectParameter.Value"/>
/// followed by <see cref="SetValueChange"/>, or <see cref="EffectParameter.Apply"/>) and runs
/// <see cref="Apply"/> on straight-alpha Bgra8888 pixels.
/// </summary>
public abstract class ImageEffectBase
{
    private readonly List<EffectParameter> _parameters = [];

    public abstract string Name { get; }

    /// <summary>The label of the effect's menu entry.</summary>
    public virtual string BrowserLabel => Name;

    public abstract ImageEffectCategory Category { get; }

    public IReadOnlyList<EffectParameter> Parameters => _parameters;

    /// <summary>Tells the effect that parameter values were set, so it can rebuild what it derives from them.</summary>
    public void SetValueChange() => OnValueChanged();

    /// <summary>
    /// Runs the effect on straight-alpha Bgra8888 pixels and returns the result in the same
    /// layout, marked unpremultiplied; it may return its input.
    /// </summary>
    public abstract SKBitmap Apply(SKBitmap bitmap);

    protected virtual void OnValueChanged()
    {
    }

    protected T Add<T>(T parameter) where T : EffectParameter
    {
        _parameters.Add(parameter);
        return parameter;
    }
}
