/*
 * Holds the resource keys for the image editor's tool icons as string constants, each the
 * "image-editor/" prefix joined at compile time to a lower-case, hyphenated name, so SmartEraser
 * yields "image-editor/smart-eraser".
 */
namespace VelveVik.Icons;

/// <summary>Resource keys for the image editor's tools.</summary>
public static class ImageEditorIcons
{
    /// <summary>
    /// Being const, these keys are copied into every assembly that reads them, so a changed prefix
    /// or name reaches that code only after it is rebuilt.
    /// </summary>
    private const string Prefix = "image-editor/";

    public const string Arrow = Prefix + "arrow";
    public const string Blur = Prefix + "blur";
    public const string Clone = Prefix + "clone";
    public const string Crop = Prefix + "crop";
    public const string Cursor = Prefix + "cursor";
    public const string CutOut = Prefix + "cut-out";
    public const string Ellipse = Prefix + "ellipse";
    public const string Emoji = Prefix + "emoji";
    public const string EmojiSunglasses = Prefix + "emoji-sunglasses";
    public const string Freehand = Prefix + "freehand";
    public const string Highlight = Prefix + "highlight";
    public const string Image = Prefix + "image";
    public const string Line = Prefix + "line";
    public const string Magnify = Prefix + "magnify";
    public const string Pixelate = Prefix + "pixelate";
    public const string Rectangle = Prefix + "rectangle";
    public const string Region = Prefix + "region";
    /// <summary>
    /// RegionEllipse and RegionFreehand are keys of their own; sharing the "region" stem with
    /// Region links them in name only.
    /// </summary>
    public const string RegionEllipse = Prefix + "region-ellipse";
    public const string RegionFreehand = Prefix + "region-freehand";
    public const string Select = Prefix + "select";
    public const string SmartEraser = Prefix + "smart-eraser";
    public const string SpeechBalloon = Prefix + "speech-balloon";
    public const string Spotlight = Prefix + "spotlight";
    public const string Step = Prefix + "step";
    public const string Text = Prefix + "text";
}
