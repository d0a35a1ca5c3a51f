using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>Runs the recognizer on encoded image bytes (the host's OCR engine).</summary>
public delegate Task<OCR.OCRResult> OCRRecognitionHandler(byte[] imageData);

/// <summary>Lets the user capture a screen region; the encoded image, or null when nothing was captured.</summary>
public delegate Task<byte[]?> OCRRegionCaptureHandler();

/// <summary>A web service the recognized text can be opened in: {0} in the URL is replaced by the escaped text.</summary>
public partial class OCRServiceLink : ObservableObject
{
    [ObservableProperty]
    public partial string Name { get; set; } = "";

    [ObservableProperty]
    public partial string Url { get; set; } = "";

    /// <summary>The URL with the text put in place of {0}. Not string.Format: a URL may hold other braces.</summary>
    public string GetUrl(string text) => Url.Replace("{0}", Uri.EscapeDataString(text));

    public override string ToString() => Name;
}

/// <summary>The OCR tool's settings, kept by the host between runs.</summary>
public class OCROptions
{
    public HelpersLib.WindowState? WindowState { get; set; }

    public double ResultPanelWidth { get; set; }

    public bool SingleLine { get; set; }

    public bool SeparateParagraphs { get; set; } = true;

    public bool AutoCopy { get; set; }

    public bool CloseAfterOpeningService { get; set; }

    /// <summary>Null until the user edits them: the defaults are used then (and a JSON reader fills no list twice).</summary>
    public List<OCRServiceLink>? ServiceLinks { get; set; }

    /// <summary>Index into ServiceLinks of the service chosen last.</summary>
    public int SelectedServiceLinkIndex { get; set; }

    public static List<OCRServiceLink> GetDefaultServiceLinks() =>
    [
        new() { Name = Strings.OCROptions_Google_Search, Url = "https://www.google.com/search?q={0}" },
        new() { Name = Strings.OCROptions_Google_Images, Url = "https://www.google.com/search?tbm=isch&q={0}" },
        new() { Name = Strings.OCROptions_Google_Translate, Url = "https://translate.google.com/?sl=auto&tl=en&op=translate&text={0}" },
        new() { Name = Strings.OCROptions_Bing, Url = "https://www.bing.com/search?q={0}" },
        new() { Name = Strings.OCROptions_DuckDuckGo, Url = "https://duckduckgo.com/?q={0}" },
        new() { Name = Strings.OCROptions_DeepL, Url = "https://www.deepl.com/translator#auto/en/{0}" }
    ];
}
