/*
 * Checks the tools library's Strings resources. Each key must have English text, each listed
 * format must take exactly the argument count its callers pass, and the OCR service URL help text
 * must keep a literal {0}.
 */
using VelveVik.Tools.Localization;
using Xunit;

namespace VelveVik.Tests.Localization;

public class ToolsStringsTests
{
    [Fact]
    public void EveryKeyHasEnglishText() => ResourceChecks.AllPropertiesHaveValues(typeof(Strings));

    [Fact]
    public void FormatStringsTakeTheirCallersArguments()
    {
        // Most keys take one argument, a few take two, and InspectWindowViewModel_Rectangle_format
        // takes four; a format fails if it drops an argument or uses an index past its count.
        ResourceChecks.FormatsWithArgumentCounts(Strings.ResourceManager,
        [
            ("DirectoryIndexerWindow_File_type", 1), ("DirectoryIndexerViewModel_Index_for", 1), ("IndexerHtml_Index_for", 1),
            ("IndexerHtml_File_count", 1), ("IndexerHtml_Folder_count", 1), ("IndexerHtml_Generated_by_on", 2),
            ("IndexerText_Generated_by", 1), ("ImageCombinerViewModel_Image_count", 1), ("ImageThumbnailerViewModel_Image_count", 1),
            ("ImageThumbnailerViewModel_Generated_many", 1), ("MetadataViewModel_Tag_count", 1), ("MetadataViewModel_Window_title_file", 1),
            ("ClipboardViewerViewModel_Format_count", 1), ("ImageComparerViewModel_Similarity_value", 1), ("AnalyzeImageViewModel_Time_ms", 1),
            ("NetworkMonitorViewModel_Milliseconds", 1), ("NetworkMonitorViewModel_Percentage", 1), ("NetworkMonitorProbe_Endpoint_failed", 1),
            ("NetworkMonitorProbe_Endpoint_timed_out", 1), ("AnimatedGifMakerViewModel_Preview_info", 2), ("AnimatedGifMakerViewModel_Created", 1),
            ("BackgroundRemoverViewModel_Background_removed_ms", 1), ("BackgroundRemoverViewModel_Image_saved_file_path", 1),
            ("IconConverterViewModel_Image_dimensions", 2), ("ImageSplitterViewModel_Grid_size", 2), ("InspectWindowViewModel_Rectangle_format", 4),
            ("QRCodeViewModel_Decoded_many", 1), ("RemoteStorageBrowser_ItemCount", 1), ("RemoteStorageBrowser_UploadedFiles", 1),
            ("RemoteStorageBrowser_DeleteFileConfirmation", 1), ("RemoteStorageBrowser_DeleteFolderConfirmation", 1),
            ("RemoteStorageBrowser_DeleteNonEmptyFolderConfirmation", 1),
        ]);
    }

    /// <summary>The OCR service URL box shows this as help text, never formatted, so it must name the literal {0} marker.</summary>
    [Fact]
    public void ServiceUrlHelpShowsTheTextMarker() => Assert.Contains("{0}", Strings.OCRWindow_Use_0_where_the_recognized_text_belongs);
}
