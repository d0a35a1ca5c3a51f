namespace VelveVik.Icons;

/// <summary>The bundled icon packs.</summary>
public enum IconPack
{
    /// <summary>
    /// The order of the packs gives their underlying values, Modern 0 and Legacy 1.
    /// </summary>
    Modern,
    Legacy
}
