using Avalonia;
using Avalonia.Headless;
using VelveVik.AvaloniaUI.Integration;

[assembly: AvaloniaTestApplication(typeof(VelveVik.Tests.TestApp))]

namespace VelveVik.Tests;

/// <summary>
/// The application every [AvaloniaFact] runs in: the program's own (Fluent, ColorPicker and VelveVik themes)
/// on the headless platform, drawn by Skia so captured frames hold real pixels.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<VelveVikApplication>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
