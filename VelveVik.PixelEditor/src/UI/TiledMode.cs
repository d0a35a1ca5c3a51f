/*
 * Selects which axes tiling uses: none, horizontal, vertical or both.
 */
using VelveVik.PixelEditor.Core;

namespace VelveVik.PixelEditor.UI;

public enum TiledMode
{
    None,
    Horizontal,
    Vertical,
    Both
}
