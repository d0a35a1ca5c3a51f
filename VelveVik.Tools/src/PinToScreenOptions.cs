using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using System.Threading.Tasks;
using VelveVik.AvaloniaUI.Helpers;

namespace VelveVik.Tools;

/// <summary>How pinned images open and look, kept by the host between runs.</summary>
public class PinToScreenOptions
{
    public int InitialScale { get; set; } = 100;
    public int ScaleStep { get; set; } = 10;
    public int InitialOpacity { get; set; } = 100;
    public int OpacityStep { get; set; } = 10;
    public bool HighQualityScaling { get; set; } = true;
    public ContentAlignment Placement { get; set; } = ContentAlignment.BottomRight;
    public int PlacementOffset { get; set; } = 10;
    public bool KeepCenterLocation { get; set; } = true;
    public bool TopMost { get; set; } = true;
    public bool Shadow { get; set; } = true;
    public bool Border { get; set; } = true;
    public int BorderSize { get; set; } = 2;
    public Color BorderColor { get; set; } = Colors.CornflowerBlue;
    public Color BackgroundColor { get; set; } = Colors.White;
    public System.Drawing.Size MinimizeSize { get; set; } = new(100, 100);
}

/// <summary>An image to pin, with the screen position it was captured at (null: placed by the options).</summary>
public sealed record PinToScreenSource(Bitmap Image, PixelPoint? Location = null);

/// <summary>Where pinned images come from and go to: the host's capture, clipboard and picker.</summary>
public class PinToScreenServices
{
    public Func<Task<PinToScreenSource?>> CaptureRegionAsync { get; set; } = () => Task.FromResult<PinToScreenSource?>(null);
    public Func<Task<PinToScreenSource?>> GetClipboardImageAsync { get; set; } = () => Task.FromResult<PinToScreenSource?>(null);
    public Func<Task<PinToScreenSource?>> SelectImageFileAsync { get; set; } = () => Task.FromResult<PinToScreenSource?>(null);
    public Action<PinToScreenSource> CopyImage { get; set; } = _ => { };
}
