/*
 * Configuration window that builds its view model from the given options and service, uses it as
 * the data context, loads the XAML layout, applies the current theme and closes with the view
 * model's result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Input;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.Tools;
using ToolsLocalization = VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>
/// AI provider configuration window. All logic is delegated to
/// AnalyzeImageOptionsViewModel following the MVVM pattern.
/// </summary>
public partial class AnalyzeImageOptionsWindow : Window
{
    private readonly AnalyzeImageOptionsViewModel _viewModel;

    /// <summary>
    /// Chains to the main constructor with fresh default options and service.
    /// </summary>
    public AnalyzeImageOptionsWindow() : this(new AIOptions(), new AnalyzeImageService())
    {
    }

    public AnalyzeImageOptionsWindow(AIOptions options, AnalyzeImageService service)
    {
        _viewModel = new AnalyzeImageOptionsViewModel(options, service);
        DataContext = _viewModel;

        InitializeComponent();
        RequestedThemeVariant = ThemeManager.GetCurrentTheme();
        // Close(saved) hands the flag back as the dialog result to whoever awaits the window.
        _viewModel.CloseRequested = (saved) => Close(saved);
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
