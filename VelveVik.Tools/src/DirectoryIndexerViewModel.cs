/*
 * Backs the directory indexer window. Options are mirrored into bindable properties, copied back
 * into the shared IndexerSettings when they change, and passed to DirectoryIndexer.Index on a
 * background task. A single PropertyChanged handler raises change notifications for the computed
 * properties and clears the shown index when an option changes. Picking folders and CSS files,
 * saving, uploading and closing go through callbacks the host sets; the view model only decides
 * when to call them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>Indexes a folder with the chosen output and options; the result is saved or handed to the host's uploader.</summary>
public partial class DirectoryIndexerViewModel : ObservableObject
{
    /// <summary>
    /// This is the host's own object: SaveSettings writes into it, and IndexAsync passes this same
    /// object to the indexer.
    /// </summary>
    private readonly IndexerSettings _settings;

    public DirectoryIndexerViewModel(IndexerSettings settings)
    {
        _settings = settings;
        FolderPath = settings.FolderPath;
        // A stored output with no matching choice falls back to the first choice, HTML.
        SelectedOutputChoice = OutputChoices.FirstOrDefault(choice => choice.Value == settings.Output) ?? OutputChoices[0];
        MaxDepth = settings.MaxDepthLevel;
        SkipHiddenFolders = settings.SkipHiddenFolders;
        SkipHiddenFiles = settings.SkipHiddenFiles;
        FoldersOnly = settings.FoldersOnly;
        ShowSizes = settings.ShowSizeInfo;
        AddFooter = settings.AddFooter;
        Indentation = settings.IndentationText;
        AddEmptyLineAfterFolders = settings.AddEmptyLineAfterFolders;
        DisplayPath = settings.DisplayPath;
        DisplayPathLimited = settings.DisplayPathLimited;
        UseCustomCSSFile = settings.UseCustomCSSFile;
        CustomCSSFilePath = settings.CustomCSSFilePath;
        UseAttribute = settings.UseAttribute;
        CreateParseableJson = settings.CreateParseableJson;

        // The command re-checks CanIndex only when NotifyCanExecuteChanged is called, which the
        // handler does for IsBusy and FolderPath.
        IndexCommand = new AsyncRelayCommand(IndexAsync, () => CanIndex);
        SelectFolderCommand = new AsyncRelayCommand(async () =>
        {
            // Nothing happens when the host has not set the callback or returns null or an empty
            // path.
            if (SelectFolderRequested is not null && await SelectFolderRequested() is { Length: > 0 } folder)
            {
                SetFolder(folder);
            }
        });
        SelectCSSFileCommand = new AsyncRelayCommand(async () =>
        {
            if (SelectCSSFileRequested is not null && await SelectCSSFileRequested() is { Length: > 0 } file)
            {
                CustomCSSFilePath = file;
            }
        });
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        UploadCommand = new AsyncRelayCommand(UploadAsync);
        // Subscribed after all assignments, so the constructor's copying neither writes back to
        // the settings nor clears Output.
        PropertyChanged += OnPropertyChanged;
    }

    public Func<Task<string?>>? SelectFolderRequested { get; set; }
    public Func<Task<string?>>? SelectCSSFileRequested { get; set; }

    /// <summary>(content, suggested file name, extension) → whether it was saved.</summary>
    public Func<string, string, string, Task<bool>>? SaveRequested { get; set; }
    public Func<string, IndexerOutput, Task>? UploadRequested { get; set; }
    public Action? CloseRequested { get; set; }

    public IAsyncRelayCommand IndexCommand { get; }
    public IRelayCommand SelectFolderCommand { get; }
    public IRelayCommand SelectCSSFileCommand { get; }
    public IAsyncRelayCommand SaveCommand { get; }
    public IAsyncRelayCommand UploadCommand { get; }

    public IReadOnlyList<IndexerOutputChoice> OutputChoices { get; } =
    [
        new("HTML", IndexerOutput.Html, "html"),
        new(Strings.DirectoryIndexerViewModel_Text, IndexerOutput.Txt, "txt"),
        new("XML", IndexerOutput.Xml, "xml"),
        new("JSON", IndexerOutput.Json, "json")
    ];

    [ObservableProperty] public partial string? FolderPath { get; set; }
    [ObservableProperty] public partial IndexerOutputChoice SelectedOutputChoice { get; set; }
    [ObservableProperty] public partial decimal? MaxDepth { get; set; }
    [ObservableProperty] public partial bool SkipHiddenFolders { get; set; }
    [ObservableProperty] public partial bool SkipHiddenFiles { get; set; }
    [ObservableProperty] public partial bool FoldersOnly { get; set; }
    [ObservableProperty] public partial bool ShowSizes { get; set; }
    [ObservableProperty] public partial bool AddFooter { get; set; }
    [ObservableProperty] public partial string Indentation { get; set; }
    [ObservableProperty] public partial bool AddEmptyLineAfterFolders { get; set; }
    [ObservableProperty] public partial bool DisplayPath { get; set; }
    [ObservableProperty] public partial bool DisplayPathLimited { get; set; }
    [ObservableProperty] public partial bool UseCustomCSSFile { get; set; }
    [ObservableProperty] public partial string? CustomCSSFilePath { get; set; }
    [ObservableProperty] public partial bool UseAttribute { get; set; }
    [ObservableProperty] public partial bool CreateParseableJson { get; set; }
    [ObservableProperty] public partial bool IsBusy { get; set; }
    [ObservableProperty] public partial string Output { get; set; } = "";
    [ObservableProperty] public partial string? ErrorMessage { get; set; }

    public bool IsNotBusy => !IsBusy;
    public bool CanIndex => !IsBusy && Directory.Exists(FolderPath);
    public IndexerOutput OutputType => SelectedOutputChoice?.Value ?? IndexerOutput.Html;
    public bool IsTextOutput => OutputType == IndexerOutput.Txt;
    public bool IsHtmlOutput => OutputType == IndexerOutput.Html;
    public bool IsXmlOutput => OutputType == IndexerOutput.Xml;
    public bool IsJsonOutput => OutputType == IndexerOutput.Json;
    public bool CanLimitDisplayPath => DisplayPath;
    public bool HasOutput => Output.Length > 0;
    public bool CanExport => HasOutput && !IsBusy;
    public bool IsTextPreviewVisible => HasOutput && !IsHtmlOutput;
    public bool IsHtmlPreviewUnavailable => HasOutput && IsHtmlOutput;
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    /// <summary>Derived properties by the property they follow.</summary>
    private static readonly Dictionary<string, string[]> Derived = new()
    {
        [nameof(IsBusy)] = [nameof(IsNotBusy), nameof(CanIndex), nameof(CanExport)],
        [nameof(FolderPath)] = [nameof(CanIndex)],
        [nameof(SelectedOutputChoice)] = [nameof(OutputType), nameof(IsTextOutput), nameof(IsHtmlOutput), nameof(IsXmlOutput), nameof(IsJsonOutput),
            nameof(IsTextPreviewVisible), nameof(IsHtmlPreviewUnavailable)],
        [nameof(DisplayPath)] = [nameof(CanLimitDisplayPath)],
        [nameof(Output)] = [nameof(HasOutput), nameof(CanExport), nameof(IsTextPreviewVisible), nameof(IsHtmlPreviewUnavailable)],
        [nameof(ErrorMessage)] = [nameof(HasError)]
    };

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The computed properties depend on the changed one, so bindings are told to re-read them.
        if (e.PropertyName is { } name && Derived.TryGetValue(name, out string[]? derived))
        {
            foreach (string property in derived)
            {
                OnPropertyChanged(property);
            }

            if (name is nameof(IsBusy) or nameof(FolderPath))
            {
                IndexCommand.NotifyCanExecuteChanged();
            }
        }

        // A changed option makes the shown index stale.
        if (e.PropertyName is not (nameof(IsBusy) or nameof(Output) or nameof(ErrorMessage) or nameof(FolderPath)) && !Derived.Values.Any(v => v.Contains(e.PropertyName)))
        {
            // Computed names are skipped because raising them re-enters this handler; without that
            // check, one SelectedOutputChoice change would save and clear once more for each of
            // its seven dependents. FolderPath is skipped because SetFolder saves and re-indexes
            // itself.
            SaveSettings();
            Output = "";
        }
    }

    /// <summary>The folder to index; it is indexed right away.</summary>
    public void SetFolder(string folderPath)
    {
        FolderPath = folderPath;
        SaveSettings();
        // Indexing starts only when the folder exists and no run is in progress; otherwise the
        // previous Output stays.
        if (IndexCommand.CanExecute(null))
        {
            IndexCommand.Execute(null);
        }
    }

    private void SaveSettings()
    {
        _settings.FolderPath = FolderPath;
        _settings.Output = OutputType;
        // An empty MaxDepth becomes 0, which expands every level; the cast truncates, so 2.5
        // becomes 2.
        _settings.MaxDepthLevel = (int)(MaxDepth ?? 0);
        _settings.SkipHiddenFolders = SkipHiddenFolders;
        _settings.SkipHiddenFiles = SkipHiddenFiles;
        _settings.FoldersOnly = FoldersOnly;
        _settings.ShowSizeInfo = ShowSizes;
        _settings.AddFooter = AddFooter;
        _settings.IndentationText = Indentation;
        _settings.AddEmptyLineAfterFolders = AddEmptyLineAfterFolders;
        _settings.DisplayPath = DisplayPath;
        _settings.DisplayPathLimited = DisplayPathLimited;
        _settings.UseCustomCSSFile = UseCustomCSSFile;
        _settings.CustomCSSFilePath = CustomCSSFilePath;
        _settings.UseAttribute = UseAttribute;
        _settings.CreateParseableJson = CreateParseableJson;
    }

    private async Task IndexAsync()
    {
        SaveSettings();
        // Saving first means the run uses the options shown now; the folder is copied into a local
        // for the background lambda.
        string folder = FolderPath!;
        IndexerSettings settings = _settings;
        // While busy, CanIndex and CanExport are false, so indexing and export cannot start again.
        IsBusy = true;
        ErrorMessage = null;
        try
        {
            // Output is excluded from the stale-option rule, so setting it does not clear itself;
            // it still raises HasOutput and the preview flags.
            Output = await Task.Run(() => DirectoryIndexer.Index(folder, settings));
        }
        catch (Exception e)
        {
            // On failure no partial index is kept, and the exception's message is shown through
            // HasError.
            Output = "";
            ErrorMessage = e.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Trimming the separator first makes "C:\Photos\" yield "Photos"; a null FolderPath gives an
    /// empty name.
    /// </summary>
    private string SuggestedName => string.Format(Strings.DirectoryIndexerViewModel_Index_for, Path.GetFileName(Path.TrimEndingDirectorySeparator(FolderPath ?? "")));

    private async Task SaveAsync()
    {
        // The window closes only when the host reports that the file was saved, so a cancelled
        // dialog leaves it open.
        if (SaveRequested is not null && await SaveRequested(Output, SuggestedName, SelectedOutputChoice.Extension))
        {
            CloseRequested?.Invoke();
        }
    }

    private async Task UploadAsync()
    {
        if (UploadRequested is null)
        {
            // Without an uploader, the message is shown and the window stays open.
            ErrorMessage = "Upload is unavailable.";
            return;
        }

        // The window closes after the host's upload task completes; if that task throws,
        // CloseRequested is not reached.
        await UploadRequested(Output, OutputType);
        CloseRequested?.Invoke();
    }
}
