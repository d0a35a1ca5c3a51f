namespace VelveVik.AvaloniaUI.Controls;

/// <summary>Where background removal runs: chosen automatically, on the CPU or on the GPU.</summary>
public enum BackgroundRemovalDevice
{
    Automatic,
    CPU,
    GPU
}
