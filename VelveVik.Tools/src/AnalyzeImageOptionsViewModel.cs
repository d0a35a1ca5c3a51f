/*
 * Lets a dialog edit a copy of the AI settings and writes them back to the host's AIOptions
 * instance only when Save runs. The constructor copies every editable field into observable
 * properties, and Apply copies them back. Loading models and testing the connection both build a
 * temporary AIOptions from the unsaved edits, so new values can be tried before they are kept.
 * Both commands run through RunAsync, which sets IsBusy and puts progress, the result or the error
 * message in InfoText. Each provider has its own model list, which starts with the stored model
 * name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>Edits the AI options: provider, keys, models (listed from the provider), behaviour; Save writes them back.</summary>
public partial class AnalyzeImageOptionsViewModel : ObservableObject
{
    /// <summary>
    /// The host's instance. Only SaveCommand changes it, through Apply; Cancel leaves it as it was.
    /// </summary>
    private readonly AIOptions _options;
    private readonly AnalyzeImageService _service;

    public AnalyzeImageOptionsViewModel(AIOptions options, AnalyzeImageService service)
    {
        _options = options;
        _service = service;
        SelectedProvider = options.Provider;
        OpenAIKey = options.OpenAIKey;
        OpenAIModel = options.OpenAIModel;
        OpenAICustomURL = options.OpenAICustomURL;
        ReasoningEffort = options.ReasoningEffort;
        Verbosity = options.Verbosity;
        GeminiKey = options.GeminiKey;
        GeminiModel = options.GeminiModel;
        OpenRouterKey = options.OpenRouterKey;
        OpenRouterModel = options.OpenRouterModel;
        CaptureRegionIfImageNull = options.CaptureRegionIfImageNull;
        ExecuteAutomatically = options.ExecuteAutomatically;
        CopyResult = options.CopyResult;
        // Each list starts with the stored name so its combo can show the current model before any
        // fetch. Nothing checks that this name is among the models fetched later.
        OpenAIModelItems.Add(OpenAIModel);
        GeminiModelItems.Add(GeminiModel);
        OpenRouterModelItems.Add(OpenRouterModel);
        // Uses the provider selected in the dialog, which may differ from the saved one.
        OpenApiKeyPageCommand = new RelayCommand(() => UrlLauncher.Open(AnalyzeImageService.GetApiKeyPage(SelectedProvider)));
        LoadOpenAIModelsCommand = new AsyncRelayCommand(() => RunAsync(Strings.AnalyzeImageOptionsViewModel_Loading_models, async () =>
        {
            // The list comes from the edited options, so a key typed but not yet saved is already
            // used here.
            IReadOnlyList<string> models = await _service.GetModelsAsync(CreateOptions(), SelectedProvider);
            // OpenAI and OpenAILegacy both fall into the default arm and share OpenAIModelItems.
            ObservableCollection<string> items = SelectedProvider switch
            {
                AIProvider.Gemini => GeminiModelItems,
                AIProvider.OpenRouter => OpenRouterModelItems,
                _ => OpenAIModelItems
            };
            // Clearing the list clears the combo's selection, and with it the bound model name.
            (string openAI, string gemini, string openRouter) = (OpenAIModel, GeminiModel, OpenRouterModel);
            items.Clear();
            foreach (string model in models)
            {
                items.Add(model);
            }

            (OpenAIModel, GeminiModel, OpenRouterModel) = (openAI, gemini, openRouter);

            // This string becomes InfoText through RunAsync. An empty reply says so rather than
            // showing an empty list with no explanation.
            return models.Count > 0 ? Strings.AnalyzeImageOptionsViewModel_Models_loaded : Strings.AnalyzeImageOptionsViewModel_No_models_found;
        }));
        // The connection test uses the edited provider, because CreateOptions copies
        // SelectedProvider into Provider.
        TestConnectionCommand = new AsyncRelayCommand(() => RunAsync(Strings.AnalyzeImageOptionsViewModel_Testing, () => _service.TestConnectionAsync(CreateOptions())));
        SaveCommand = new RelayCommand(() =>
        {
            // Apply runs before the close signal, so the host's options already hold the new
            // values when it handles true.
            Apply(_options);
            CloseRequested?.Invoke(true);
        });
        CancelCommand = new RelayCommand(() => CloseRequested?.Invoke(false));
    }

    /// <summary>
    /// Receives true after Save has applied the edits and false for Cancel. If it is unset, both
    /// commands do nothing visible.
    /// </summary>
    public Action<bool>? CloseRequested { get; set; }

    public IRelayCommand OpenApiKeyPageCommand { get; }
    public IAsyncRelayCommand LoadOpenAIModelsCommand { get; }
    public IAsyncRelayCommand TestConnectionCommand { get; }
    public IRelayCommand SaveCommand { get; }
    public IRelayCommand CancelCommand { get; }

    /// <summary>
    /// Listed in declaration order, which is the order shown in the combo.
    /// </summary>
    public IReadOnlyList<AIProvider> Providers { get; } = Enum.GetValues<AIProvider>();
    public IReadOnlyList<AIReasoningEffort> ReasoningEffortOptions { get; } = Enum.GetValues<AIReasoningEffort>();
    public IReadOnlyList<AIVerbosity> VerbosityOptions { get; } = Enum.GetValues<AIVerbosity>();
    public ObservableCollection<string> OpenAIModelItems { get; } = [];
    public ObservableCollection<string> GeminiModelItems { get; } = [];
    public ObservableCollection<string> OpenRouterModelItems { get; } = [];

    /// <summary>
    /// Changing the provider also raises change notifications for the three Is…Selected flags, so
    /// the provider-specific fields swap.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOpenAISelected), nameof(IsGeminiSelected), nameof(IsOpenRouterSelected))]
    public partial AIProvider SelectedProvider { get; set; }

    /// <summary>
    /// Both OpenAI variants show the same OpenAI key, model and address fields.
    /// </summary>
    public bool IsOpenAISelected => SelectedProvider is AIProvider.OpenAI or AIProvider.OpenAILegacy;
    public bool IsGeminiSelected => SelectedProvider == AIProvider.Gemini;
    public bool IsOpenRouterSelected => SelectedProvider == AIProvider.OpenRouter;

    [ObservableProperty] public partial string? OpenAIKey { get; set; }
    [ObservableProperty] public partial string OpenAIModel { get; set; }
    [ObservableProperty] public partial string? OpenAICustomURL { get; set; }
    [ObservableProperty] public partial AIReasoningEffort ReasoningEffort { get; set; }
    [ObservableProperty] public partial AIVerbosity Verbosity { get; set; }
    [ObservableProperty] public partial string? GeminiKey { get; set; }
    [ObservableProperty] public partial string GeminiModel { get; set; }
    [ObservableProperty] public partial string? OpenRouterKey { get; set; }
    [ObservableProperty] public partial string OpenRouterModel { get; set; }
    [ObservableProperty] public partial bool CaptureRegionIfImageNull { get; set; }
    [ObservableProperty] public partial bool ExecuteAutomatically { get; set; }
    [ObservableProperty] public partial bool CopyResult { get; set; }
    [ObservableProperty] public partial bool IsBusy { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsInfoVisible))]
    public partial string? InfoText { get; set; }

    /// <summary>
    /// The info area is hidden while InfoText is null or empty.
    /// </summary>
    public bool IsInfoVisible => !string.IsNullOrEmpty(InfoText);

    /// <summary>The options as edited, for a test or model list before they are saved.</summary>
    private AIOptions CreateOptions()
    {
        // The prompt is copied over because Apply does not set it. The same omission means Save
        // keeps the host's prompt unchanged.
        AIOptions options = new() { Prompt = _options.Prompt };
        Apply(options);
        return options;
    }

    private void Apply(AIOptions options)
    {
        options.Provider = SelectedProvider;
        options.OpenAIKey = OpenAIKey;
        options.OpenAIModel = OpenAIModel;
        options.OpenAICustomURL = OpenAICustomURL;
        options.ReasoningEffort = ReasoningEffort;
        options.Verbosity = Verbosity;
        options.GeminiKey = GeminiKey;
        options.GeminiModel = GeminiModel;
        options.OpenRouterKey = OpenRouterKey;
        options.OpenRouterModel = OpenRouterModel;
        options.CaptureRegionIfImageNull = CaptureRegionIfImageNull;
        options.ExecuteAutomatically = ExecuteAutomatically;
        options.CopyResult = CopyResult;
    }

    /// <summary>
    /// Shows busyText while the action runs, then replaces it with the action's result. An
    /// exception's message is shown instead, and the exception is not rethrown, so the command
    /// never faults. IsBusy is cleared in finally, whatever happens.
    /// </summary>
    private async Task RunAsync(string busyText, Func<Task<string>> action)
    {
        IsBusy = true;
        InfoText = busyText;
        try
        {
            InfoText = await action();
        }
        catch (Exception e)
        {
            InfoText = e.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
