using Avalonia;
using Avalonia.Dialogs;
using Avalonia.Headless;
using VelveVik.AvaloniaUI.Integration;

[assembly: AvaloniaTestApplication(typeof(VelveVik.Tests.TestApp))]

namespace VelveVik.Tests;

/// <summary>
/// The application every [AvaloniaFact] runs in: the program's own (Fluent, ColorPicker and VelveVik themes)
/// on the headless platform, drawn by Skia so captured frames hold real pixels. File pickers are Avalonia's managed
/// ones, ordinary windows a test can answer (see <see cref="Pickers"/>).
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<VelveVikApplication>()
        .UseSkia()
        .UseManagedSystemDialogs()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
