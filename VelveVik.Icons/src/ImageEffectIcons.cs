/*
 * Supplies one string resource key per image effect icon, each the "image-effect/" prefix joined
 * at compile time to a lower-case, hyphen-separated name. The class only holds constants: nothing
 * here loads or checks an icon, so a key is useful only when a resource with exactly that string
 * exists. The constants stand in no particular order and carry no grouping beyond their names.
 */
namespace VelveVik.Icons;

/// <summary>Resource keys for the image effects.</summary>
public static class ImageEffectIcons
{
    /// <summary>
    /// Every key below starts with this prefix, so a constant here never equals a same-named one in
    /// another key class. Because the keys are const, their values are copied into each assembly
    /// that reads them, and a changed prefix or name reaches those assemblies only after they are
    /// rebuilt.
    /// </summary>
    private const string Prefix = "image-effect/";

    public const string Aperture = Prefix + "aperture";
    public const string Axe = Prefix + "axe";
    public const string Binary = Prefix + "binary";
    public const string Blinds = Prefix + "blinds";
    /// <summary>
    /// Joins to "image-effect/brick-wall"; a name of several words becomes lower-case words split
    /// by hyphens.
    /// </summary>
    public const string BrickWall = Prefix + "brick-wall";
    public const string CandyCane = Prefix + "candy-cane";
    public const string Checkerboard = Prefix + "checkerboard";
    public const string ChalkBrush = Prefix + "chalk-brush";
    public const string CircleDot = Prefix + "circle-dot";
    public const string CircuitBoard = Prefix + "circuit-board";
    public const string Clover = Prefix + "clover";
    public const string CloudMoon = Prefix + "cloud-moon";
    public const string CloudRain = Prefix + "cloud-rain";
    public const string CloudSnow = Prefix + "cloud-snow";
    public const string Coffee = Prefix + "coffee";
    public const string Compass = Prefix + "compass";
    public const string Contours = Prefix + "contours";
    public const string Cpu = Prefix + "cpu";
    public const string Crown = Prefix + "crown";
    public const string Cube = Prefix + "cube";
    public const string Cylinder = Prefix + "cylinder";
    public const string Diamond = Prefix + "diamond";
    public const string Droplet = Prefix + "droplet";
    /// <summary>
    /// Droplet and Droplets differ only by the trailing s, which gives two separate keys,
    /// "image-effect/droplet" and "image-effect/droplets".
    /// </summary>
    public const string Droplets = Prefix + "droplets";
    public const string Eclipse = Prefix + "eclipse";
    public const string Fence = Prefix + "fence";
    public const string Flame = Prefix + "flame";
    public const string Flashlight = Prefix + "flashlight";
    public const string FlipHorizontal = Prefix + "flip-horizontal";
    public const string FlipVertical = Prefix + "flip-vertical";
    public const string Fog = Prefix + "fog";
    /// <summary>
    /// Yields "image-effect/frame", a different key from the photo editor's Frame, which carries
    /// the "photo-editor/" prefix instead.
    /// </summary>
    public const string Frame = Prefix + "frame";
    public const string Gauge = Prefix + "gauge";
    public const string Gem = Prefix + "gem";
    public const string Ghost = Prefix + "ghost";
    public const string Glass = Prefix + "glass";
    public const string Glasses = Prefix + "glasses";
    public const string Grass = Prefix + "grass";
    public const string Hexagon = Prefix + "hexagon";
    public const string Invert = Prefix + "invert";
    public const string Map = Prefix + "map";
    public const string MoveDiagonal = Prefix + "move-diagonal";
    public const string Newspaper = Prefix + "newspaper";
    public const string Orbit = Prefix + "orbit";
    public const string PageCurl = Prefix + "page-curl";
    public const string PaintBrush = Prefix + "paint-brush";
    public const string PaintBucket = Prefix + "paint-bucket";
    public const string PaintRoller = Prefix + "paint-roller";
    public const string PartyPopper = Prefix + "party-popper";
    public const string Pinwheel = Prefix + "pinwheel";
    public const string Rainbow = Prefix + "rainbow";
    public const string Replace = Prefix + "replace";
    public const string RgbSplit = Prefix + "rgb-split";
    /// <summary>
    /// This key is "image-effect/rotate3d", with no hyphen before the digits, so the resource name
    /// it matches must use that same spelling.
    /// </summary>
    public const string Rotate3d = Prefix + "rotate3d";
    public const string RotateClockwise = Prefix + "rotate-clockwise";
    public const string RoundedCorner = Prefix + "rounded-corner";
    public const string ScanFace = Prefix + "scan-face";
    public const string Scroll = Prefix + "scroll";
    public const string Shapes = Prefix + "shapes";
    public const string Shuffle = Prefix + "shuffle";
    public const string Sigma = Prefix + "sigma";
    public const string Slice = Prefix + "slice";
    public const string SlidersVertical = Prefix + "sliders-vertical";
    public const string Snowflake = Prefix + "snowflake";
    public const string SoftGlow = Prefix + "soft-glow";
    public const string SortDescending = Prefix + "sort-descending";
    public const string Sparkle = Prefix + "sparkle";
    public const string Sphere = Prefix + "sphere";
    public const string SprayCan = Prefix + "spray-can";
    public const string SquareDashed = Prefix + "square-dashed";
    public const string Sticker = Prefix + "sticker";
    public const string Sunrise = Prefix + "sunrise";
    public const string Sunset = Prefix + "sunset";
    public const string Sword = Prefix + "sword";
    public const string TextCursor = Prefix + "text-cursor";
    public const string Thermometer = Prefix + "thermometer";
    /// <summary>
    /// ThermometerSun is its own key, "image-effect/thermometer-sun"; the stem it shares with
    /// Thermometer implies no link between the two in this code.
    /// </summary>
    public const string ThermometerSun = Prefix + "thermometer-sun";
    public const string TornEdge = Prefix + "torn-edge";
    public const string Triangle = Prefix + "triangle";
    public const string Tv = Prefix + "tv";
    public const string Videotape = Prefix + "videotape";
    public const string Waves = Prefix + "waves";
    public const string Wind = Prefix + "wind";
}
