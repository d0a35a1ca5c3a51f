namespace VelveVik.Icons;

/// <summary>The bundled icon packs.</summary>
public enum IconPack
{
    /// <summary>
    /// The order of the packs gives their underlying values, Modern 0, Legacy 1 and Common 2.
    /// </summary>
    Modern,
    Legacy,
    /// <summary>The icons the editors share; drawn from the same SVG set as Modern.</summary>
    Common
}
