using Avalonia;
using Avalonia.Media;

namespace VelveVik.Icons;

/// <summary>
/// An icon of the legacy pack: a picture for each theme, drawn as it is (the foreground does not tint it).
/// </summary>
internal sealed class LegacyIcon
{
    private readonly IImage _light;
    private readonly IImage _dark;

    public LegacyIcon(IImage light, IImage? dark = null)
    {
        _light = light;
        _dark = dark ?? light;
    }

    public void Draw(DrawingContext context, Rect bounds, IBrush foreground, bool? darkTheme)
    {
        context.DrawImage(darkTheme == true ? _dark : _light, bounds);
    }
}
