using System.Collections.Concurrent;
using System.IO;

namespace VelveVik.Icons;

/// <summary>
/// Maps an icon key such as "photo-editor/move" to its drawing, loaded from an embedded SVG named after the key.
/// A key without an SVG has no icon, so its view draws nothing.
/// </summary>
public sealed class IconRegistry
{
    private readonly Func<string, Stream?> _open;
    private readonly ConcurrentDictionary<(string Key, IconPack Pack), VectorIcon?> _icons = new();

    /// <summary>
    /// The registry over this assembly's SVGs: Assets/&lt;key&gt;.svg, and Assets/&lt;pack&gt;/&lt;key&gt;.svg for a
    /// pack's own drawing of a key.
    /// </summary>
    public static IconRegistry Default { get; } = new(name => typeof(IconRegistry).Assembly.GetManifestResourceStream(name));

    /// <param name="open">Opens the SVG with the given resource name, or returns null when there is none.</param>
    internal IconRegistry(Func<string, Stream?> open)
    {
        _open = open;
    }

    /// <summary>Returns the icon for the key in the pack, or null when no drawing exists for it.</summary>
    public VectorIcon? Get(string? key, IconPack pack = IconPack.Modern)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        // Each key is read once; a missing one is remembered as null so it is not looked up on every render.
        return _icons.GetOrAdd((key, pack), entry => Load(entry.Key, entry.Pack));
    }

    private VectorIcon? Load(string key, IconPack pack)
    {
        // The pack's own drawing wins; otherwise every pack shares the common one.
        using Stream? stream = _open($"{pack.ToString().ToLowerInvariant()}/{key}.svg") ?? _open($"{key}.svg");
        return stream is null ? null : new VectorIcon(SvgIconDrawing.Load(stream));
    }
}
