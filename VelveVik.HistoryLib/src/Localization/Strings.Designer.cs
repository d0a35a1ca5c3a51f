namespace VelveVik.HistoryLib.Localization {
    /// <summary>
    ///   Strongly-typed and parameterized string resources.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("VelveVik.HistoryLib.Localization.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string HistoryWindows_VelveVik_History {
            get {
                return ResourceManager.GetString("HistoryWindows_VelveVik_History", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Search_file_names_and_tags {
            get {
                return ResourceManager.GetString("HistoryWindows_Search_file_names_and_tags", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Advanced {
            get {
                return ResourceManager.GetString("HistoryWindows_Advanced", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Favorites {
            get {
                return ResourceManager.GetString("HistoryWindows_Favorites", resourceCulture);
            }
        }

        public static string HistoryWindows_Stats {
            get {
                return ResourceManager.GetString("HistoryWindows_Stats", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Import {
            get {
                return ResourceManager.GetString("HistoryWindows_Import", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Settings {
            get {
                return ResourceManager.GetString("HistoryWindows_Settings", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Date {
            get {
                return ResourceManager.GetString("HistoryWindows_Date", resourceCulture);
            }
        }
        
        public static string HistoryWindows_File_name {
            get {
                return ResourceManager.GetString("HistoryWindows_File_name", resourceCulture);
            }
        }
        
        public static string HistoryWindows_URL {
            get {
                return ResourceManager.GetString("HistoryWindows_URL", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Open {
            get {
                return ResourceManager.GetString("HistoryWindows_Open", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Shortened_URL {
            get {
                return ResourceManager.GetString("HistoryWindows_Shortened_URL", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Thumbnail_URL {
            get {
                return ResourceManager.GetString("HistoryWindows_Thumbnail_URL", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Deletion_URL {
            get {
                return ResourceManager.GetString("HistoryWindows_Deletion_URL", resourceCulture);
            }
        }
        
        public static string HistoryWindows_File {
            get {
                return ResourceManager.GetString("HistoryWindows_File", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Folder {
            get {
                return ResourceManager.GetString("HistoryWindows_Folder", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Copy {
            get {
                return ResourceManager.GetString("HistoryWindows_Copy", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Image {
            get {
                return ResourceManager.GetString("HistoryWindows_Image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Text {
            get {
                return ResourceManager.GetString("HistoryWindows_Text", resourceCulture);
            }
        }
        
        public static string HistoryWindows_HTML_link {
            get {
                return ResourceManager.GetString("HistoryWindows_HTML_link", resourceCulture);
            }
        }
        
        public static string HistoryWindows_HTML_image {
            get {
                return ResourceManager.GetString("HistoryWindows_HTML_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_HTML_linked_image {
            get {
                return ResourceManager.GetString("HistoryWindows_HTML_linked_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Forum_BBCode_link {
            get {
                return ResourceManager.GetString("HistoryWindows_Forum_BBCode_link", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Forum_BBCode_image {
            get {
                return ResourceManager.GetString("HistoryWindows_Forum_BBCode_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Forum_BBCode_linked_image {
            get {
                return ResourceManager.GetString("HistoryWindows_Forum_BBCode_linked_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Markdown_link {
            get {
                return ResourceManager.GetString("HistoryWindows_Markdown_link", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Markdown_image {
            get {
                return ResourceManager.GetString("HistoryWindows_Markdown_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Markdown_linked_image {
            get {
                return ResourceManager.GetString("HistoryWindows_Markdown_linked_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_File_path {
            get {
                return ResourceManager.GetString("HistoryWindows_File_path", resourceCulture);
            }
        }
        
        public static string HistoryWindows_File_name_with_extension {
            get {
                return ResourceManager.GetString("HistoryWindows_File_name_with_extension", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Favorite {
            get {
                return ResourceManager.GetString("HistoryWindows_Favorite", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Edit_tag {
            get {
                return ResourceManager.GetString("HistoryWindows_Edit_tag", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Edit_item {
            get {
                return ResourceManager.GetString("HistoryWindows_Edit_item", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Rename_file {
            get {
                return ResourceManager.GetString("HistoryWindows_Rename_file", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Delete_from_history {
            get {
                return ResourceManager.GetString("HistoryWindows_Delete_from_history", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Delete_file_and_history_item {
            get {
                return ResourceManager.GetString("HistoryWindows_Delete_file_and_history_item", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Show_image_preview {
            get {
                return ResourceManager.GetString("HistoryWindows_Show_image_preview", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Upload_file {
            get {
                return ResourceManager.GetString("HistoryWindows_Upload_file", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Edit_image {
            get {
                return ResourceManager.GetString("HistoryWindows_Edit_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Pin_to_screen {
            get {
                return ResourceManager.GetString("HistoryWindows_Pin_to_screen", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Analyze_image {
            get {
                return ResourceManager.GetString("HistoryWindows_Analyze_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_No_history_items {
            get {
                return ResourceManager.GetString("HistoryWindows_No_history_items", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Advanced_filters {
            get {
                return ResourceManager.GetString("HistoryWindows_Advanced_filters", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Reset_filters {
            get {
                return ResourceManager.GetString("HistoryWindows_Reset_filters", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Type {
            get {
                return ResourceManager.GetString("HistoryWindows_Type", resourceCulture);
            }
        }
        
        public static string HistoryWindows_All_types {
            get {
                return ResourceManager.GetString("HistoryWindows_All_types", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Host {
            get {
                return ResourceManager.GetString("HistoryWindows_Host", resourceCulture);
            }
        }
        
        public static string HistoryWindows_All_hosts {
            get {
                return ResourceManager.GetString("HistoryWindows_All_hosts", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Date_range {
            get {
                return ResourceManager.GetString("HistoryWindows_Date_range", resourceCulture);
            }
        }
        
        public static string HistoryWindows_No_image_preview {
            get {
                return ResourceManager.GetString("HistoryWindows_No_image_preview", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Select_an_item_to_preview {
            get {
                return ResourceManager.GetString("HistoryWindows_Select_an_item_to_preview", resourceCulture);
            }
        }
        
        public static string HistoryWindows_History_statistics {
            get {
                return ResourceManager.GetString("HistoryWindows_History_statistics", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Close {
            get {
                return ResourceManager.GetString("HistoryWindows_Close", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Import_folder {
            get {
                return ResourceManager.GetString("HistoryWindows_Import_folder", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Folder_path {
            get {
                return ResourceManager.GetString("HistoryWindows_Folder_path", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Browse {
            get {
                return ResourceManager.GetString("HistoryWindows_Browse", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Only_import_image_files {
            get {
                return ResourceManager.GetString("HistoryWindows_Only_import_image_files", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Skip_duplicate_files {
            get {
                return ResourceManager.GetString("HistoryWindows_Skip_duplicate_files", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Cancel {
            get {
                return ResourceManager.GetString("HistoryWindows_Cancel", resourceCulture);
            }
        }
        
        public static string HistoryWindows_History_settings {
            get {
                return ResourceManager.GetString("HistoryWindows_History_settings", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Remember_search_text {
            get {
                return ResourceManager.GetString("HistoryWindows_Remember_search_text", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Remember_window_size_and_position {
            get {
                return ResourceManager.GetString("HistoryWindows_Remember_window_size_and_position", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Done {
            get {
                return ResourceManager.GetString("HistoryWindows_Done", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Edit_history_item {
            get {
                return ResourceManager.GetString("HistoryWindows_Edit_history_item", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Tags {
            get {
                return ResourceManager.GetString("HistoryWindows_Tags", resourceCulture);
            }
        }
        
        public static string HistoryWindows_One_key_value_pair_per_line {
            get {
                return ResourceManager.GetString("HistoryWindows_One_key_value_pair_per_line", resourceCulture);
            }
        }

        public static string HistoryWindows_Save {
            get {
                return ResourceManager.GetString("HistoryWindows_Save", resourceCulture);
            }
        }
        
        public static string HistoryWindows_OK {
            get {
                return ResourceManager.GetString("HistoryWindows_OK", resourceCulture);
            }
        }
        
        public static string HistoryWindows_VelveVik_Image_History {
            get {
                return ResourceManager.GetString("HistoryWindows_VelveVik_Image_History", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Loading {
            get {
                return ResourceManager.GetString("HistoryWindows_Loading", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Open_image {
            get {
                return ResourceManager.GetString("HistoryWindows_Open_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Forum_link {
            get {
                return ResourceManager.GetString("HistoryWindows_Forum_link", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Forum_image {
            get {
                return ResourceManager.GetString("HistoryWindows_Forum_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Forum_linked_image {
            get {
                return ResourceManager.GetString("HistoryWindows_Forum_linked_image", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Toggle_favorite {
            get {
                return ResourceManager.GetString("HistoryWindows_Toggle_favorite", resourceCulture);
            }
        }
        
        public static string HistoryWindows_No_image_history_items {
            get {
                return ResourceManager.GetString("HistoryWindows_No_image_history_items", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Image_history_settings {
            get {
                return ResourceManager.GetString("HistoryWindows_Image_history_settings", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Thumbnail_width {
            get {
                return ResourceManager.GetString("HistoryWindows_Thumbnail_width", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Thumbnail_height {
            get {
                return ResourceManager.GetString("HistoryWindows_Thumbnail_height", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Thumbnail_header {
            get {
                return ResourceManager.GetString("HistoryWindows_Thumbnail_header", resourceCulture);
            }
        }
        
        public static string HistoryWindows_None {
            get {
                return ResourceManager.GetString("HistoryWindows_None", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Top {
            get {
                return ResourceManager.GetString("HistoryWindows_Top", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Bottom {
            get {
                return ResourceManager.GetString("HistoryWindows_Bottom", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Items_per_batch {
            get {
                return ResourceManager.GetString("HistoryWindows_Items_per_batch", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Load_the_next_batch_near_the_end {
            get {
                return ResourceManager.GetString("HistoryWindows_Load_the_next_batch_near_the_end", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Hide_missing_files {
            get {
                return ResourceManager.GetString("HistoryWindows_Hide_missing_files", resourceCulture);
            }
        }
        
        public static string HistoryWindows_Show_image_files_only {
            get {
                return ResourceManager.GetString("HistoryWindows_Show_image_files_only", resourceCulture);
            }
        }
        
        public static string HistoryHelpers_Empty {
            get {
                return ResourceManager.GetString("HistoryHelpers_Empty", resourceCulture);
            }
        }
        
        public static string HistoryHelpers_HistoryItemCounts {
            get {
                return ResourceManager.GetString("HistoryHelpers_HistoryItemCounts", resourceCulture);
            }
        }

        public static string HistoryHelpers_Total {
            get {
                return ResourceManager.GetString("HistoryHelpers_Total", resourceCulture);
            }
        }
        
        public static string HistoryHelpers_YearlyUsages {
            get {
                return ResourceManager.GetString("HistoryHelpers_YearlyUsages", resourceCulture);
            }
        }
        
        public static string HistoryHelpers_FileExtensions {
            get {
                return ResourceManager.GetString("HistoryHelpers_FileExtensions", resourceCulture);
            }
        }
        
        public static string HistoryHelpers_Hosts {
            get {
                return ResourceManager.GetString("HistoryHelpers_Hosts", resourceCulture);
            }
        }
        
        public static string HistoryHelpers_ProcessNames {
            get {
                return ResourceManager.GetString("HistoryHelpers_ProcessNames", resourceCulture);
            }
        }
        
        public static string HistoryManager_ErrorOccurredWhileReadingHistoryFile {
            get {
                return ResourceManager.GetString("HistoryManager_ErrorOccurredWhileReadingHistoryFile", resourceCulture);
            }
        }
        
        public static string HistoryManager_Error {
            get {
                return ResourceManager.GetString("HistoryManager_Error", resourceCulture);
            }
        }
        
        public static string HistoryWindow_ItemsFormat {
            get {
                return ResourceManager.GetString("HistoryWindow_ItemsFormat", resourceCulture);
            }
        }
        
        public static string HistoryWindow_NoItemsMatchCurrentFilters {
            get {
                return ResourceManager.GetString("HistoryWindow_NoItemsMatchCurrentFilters", resourceCulture);
            }
        }
        
        public static string HistoryWindow_Unfavorite {
            get {
                return ResourceManager.GetString("HistoryWindow_Unfavorite", resourceCulture);
            }
        }
        
        public static string HistoryWindow_CalculatingStatistics {
            get {
                return ResourceManager.GetString("HistoryWindow_CalculatingStatistics", resourceCulture);
            }
        }
        
        public static string HistoryWindow_SelectFolderToImport {
            get {
                return ResourceManager.GetString("HistoryWindow_SelectFolderToImport", resourceCulture);
            }
        }
        
        public static string HistoryWindow_SelectedFolderDoesNotExist {
            get {
                return ResourceManager.GetString("HistoryWindow_SelectedFolderDoesNotExist", resourceCulture);
            }
        }
        
        public static string HistoryWindow_ImportingFiles {
            get {
                return ResourceManager.GetString("HistoryWindow_ImportingFiles", resourceCulture);
            }
        }
        
        public static string HistoryWindow_SuccessfullyImportedFilesFormat {
            get {
                return ResourceManager.GetString("HistoryWindow_SuccessfullyImportedFilesFormat", resourceCulture);
            }
        }
        

        public static string HistoryWindow_EditTag {
            get {
                return ResourceManager.GetString("HistoryWindow_EditTag", resourceCulture);
            }
        }
        
        public static string HistoryWindow_EnterTagForHistoryItem {
            get {
                return ResourceManager.GetString("HistoryWindow_EnterTagForHistoryItem", resourceCulture);
            }
        }
        
        public static string HistoryWindow_RenameFile {
            get {
                return ResourceManager.GetString("HistoryWindow_RenameFile", resourceCulture);
            }
        }
        
        public static string HistoryWindow_EnterNewFileName {
            get {
                return ResourceManager.GetString("HistoryWindow_EnterNewFileName", resourceCulture);
            }
        }
        
        public static string HistoryWindow_Rename {
            get {
                return ResourceManager.GetString("HistoryWindow_Rename", resourceCulture);
            }
        }
        
        public static string HistoryWindow_ThisFile {
            get {
                return ResourceManager.GetString("HistoryWindow_ThisFile", resourceCulture);
            }
        }
        
        public static string HistoryWindow_ThisItem {
            get {
                return ResourceManager.GetString("HistoryWindow_ThisItem", resourceCulture);
            }
        }
        
        public static string HistoryWindow_TheseFilesFormat {
            get {
                return ResourceManager.GetString("HistoryWindow_TheseFilesFormat", resourceCulture);
            }
        }
        
        public static string HistoryWindow_TheseItemsFormat {
            get {
                return ResourceManager.GetString("HistoryWindow_TheseItemsFormat", resourceCulture);
            }
        }
        
        public static string HistoryWindow_DeleteFiles {
            get {
                return ResourceManager.GetString("HistoryWindow_DeleteFiles", resourceCulture);
            }
        }
        
        public static string HistoryWindow_DeleteHistoryItems {
            get {
                return ResourceManager.GetString("HistoryWindow_DeleteHistoryItems", resourceCulture);
            }
        }
        
        public static string HistoryWindow_ConfirmDeleteFormat {
            get {
                return ResourceManager.GetString("HistoryWindow_ConfirmDeleteFormat", resourceCulture);
            }
        }
        
        public static string HistoryWindow_Delete {
            get {
                return ResourceManager.GetString("HistoryWindow_Delete", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_ItemsFormat {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_ItemsFormat", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_NoItemsMatchCurrentFilter {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_NoItemsMatchCurrentFilter", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_CalculatingStatistics {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_CalculatingStatistics", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_SelectFolderToImport {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_SelectFolderToImport", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_SelectedFolderDoesNotExist {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_SelectedFolderDoesNotExist", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_ImportingFiles {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_ImportingFiles", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_SuccessfullyImportedFilesFormat {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_SuccessfullyImportedFilesFormat", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_EditTag {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_EditTag", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_EnterTagForHistoryItem {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_EnterTagForHistoryItem", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_RenameFile {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_RenameFile", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_EnterNewFileName {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_EnterNewFileName", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_Rename {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_Rename", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_ThisFile {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_ThisFile", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_ThisItem {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_ThisItem", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_TheseFilesFormat {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_TheseFilesFormat", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_TheseItemsFormat {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_TheseItemsFormat", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_DeleteFiles {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_DeleteFiles", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_DeleteHistoryItems {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_DeleteHistoryItems", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_ConfirmDeleteFormat {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_ConfirmDeleteFormat", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_Delete {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_Delete", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_OpenFile {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_OpenFile", resourceCulture);
            }
        }
        
        public static string ImageHistoryWindow_ConfirmOpenFileFormat {
            get {
                return ResourceManager.GetString("ImageHistoryWindow_ConfirmOpenFileFormat", resourceCulture);
            }
        }
        

        public static string HistoryWindows_TrimVideo {
            get {
                return ResourceManager.GetString("HistoryWindows_TrimVideo", resourceCulture);
            }
        }
        
        public static string HistoryWindows_TrimAnimatedGif {
            get {
                return ResourceManager.GetString("HistoryWindows_TrimAnimatedGif", resourceCulture);
            }
        }
        
        public static string StatsWindow_AboutADay {
            get {
                return ResourceManager.GetString("StatsWindow_AboutADay", resourceCulture);
            }
        }
        
        public static string StatsWindow_AboutAWeek {
            get {
                return ResourceManager.GetString("StatsWindow_AboutAWeek", resourceCulture);
            }
        }

        public static string StatsWindow_ActiveDays {
            get {
                return ResourceManager.GetString("StatsWindow_ActiveDays", resourceCulture);
            }
        }
        
        public static string StatsWindow_Afternoon {
            get {
                return ResourceManager.GetString("StatsWindow_Afternoon", resourceCulture);
            }
        }
        
        public static string StatsWindow_All {
            get {
                return ResourceManager.GetString("StatsWindow_All", resourceCulture);
            }
        }
        
        public static string StatsWindow_AllYears {
            get {
                return ResourceManager.GetString("StatsWindow_AllYears", resourceCulture);
            }
        }
        
        public static string StatsWindow_BeforeHistory {
            get {
                return ResourceManager.GetString("StatsWindow_BeforeHistory", resourceCulture);
            }
        }
        
        public static string StatsWindow_BusiestDay {
            get {
                return ResourceManager.GetString("StatsWindow_BusiestDay", resourceCulture);
            }
        }
        
        public static string StatsWindow_BusiestOn {
            get {
                return ResourceManager.GetString("StatsWindow_BusiestOn", resourceCulture);
            }
        }
        
        public static string StatsWindow_BusiestTime {
            get {
                return ResourceManager.GetString("StatsWindow_BusiestTime", resourceCulture);
            }
        }
        
        public static string StatsWindow_CountingSince {
            get {
                return ResourceManager.GetString("StatsWindow_CountingSince", resourceCulture);
            }
        }
        
        public static string StatsWindow_DayOfWeek {
            get {
                return ResourceManager.GetString("StatsWindow_DayOfWeek", resourceCulture);
            }
        }
        
        public static string StatsWindow_Days {
            get {
                return ResourceManager.GetString("StatsWindow_Days", resourceCulture);
            }
        }
        
        public static string StatsWindow_Destinations {
            get {
                return ResourceManager.GetString("StatsWindow_Destinations", resourceCulture);
            }
        }
        
        public static string StatsWindow_Evening {
            get {
                return ResourceManager.GetString("StatsWindow_Evening", resourceCulture);
            }
        }
        
        public static string StatsWindow_EveryDay {
            get {
                return ResourceManager.GetString("StatsWindow_EveryDay", resourceCulture);
            }
        }
        
        public static string StatsWindow_FileTypes {
            get {
                return ResourceManager.GetString("StatsWindow_FileTypes", resourceCulture);
            }
        }
        
        public static string StatsWindow_Images {
            get {
                return ResourceManager.GetString("StatsWindow_Images", resourceCulture);
            }
        }
        
        public static string StatsWindow_Less {
            get {
                return ResourceManager.GetString("StatsWindow_Less", resourceCulture);
            }
        }
        
        public static string StatsWindow_LongestStreak {
            get {
                return ResourceManager.GetString("StatsWindow_LongestStreak", resourceCulture);
            }
        }
        
        public static string StatsWindow_LongestYet {
            get {
                return ResourceManager.GetString("StatsWindow_LongestYet", resourceCulture);
            }
        }
        
        public static string StatsWindow_More {
            get {
                return ResourceManager.GetString("StatsWindow_More", resourceCulture);
            }
        }
        
        public static string StatsWindow_Morning {
            get {
                return ResourceManager.GetString("StatsWindow_Morning", resourceCulture);
            }
        }
        
        public static string StatsWindow_Night {
            get {
                return ResourceManager.GetString("StatsWindow_Night", resourceCulture);
            }
        }
        
        public static string StatsWindow_NoData {
            get {
                return ResourceManager.GetString("StatsWindow_NoData", resourceCulture);
            }
        }
        
        public static string StatsWindow_NoHistory {
            get {
                return ResourceManager.GetString("StatsWindow_NoHistory", resourceCulture);
            }
        }
        
        public static string StatsWindow_NoneInPrevious7Days {
            get {
                return ResourceManager.GetString("StatsWindow_NoneInPrevious7Days", resourceCulture);
            }
        }
        
        public static string StatsWindow_NonePrevious7DaysEither {
            get {
                return ResourceManager.GetString("StatsWindow_NonePrevious7DaysEither", resourceCulture);
            }
        }
        
        public static string StatsWindow_NothingYet {
            get {
                return ResourceManager.GetString("StatsWindow_NothingYet", resourceCulture);
            }
        }
        
        public static string StatsWindow_OneDay {
            get {
                return ResourceManager.GetString("StatsWindow_OneDay", resourceCulture);
            }
        }
        
        public static string StatsWindow_Other {
            get {
                return ResourceManager.GetString("StatsWindow_Other", resourceCulture);
            }
        }
        
        public static string StatsWindow_OtherFiles {
            get {
                return ResourceManager.GetString("StatsWindow_OtherFiles", resourceCulture);
            }
        }
        
        public static string StatsWindow_Past7Days {
            get {
                return ResourceManager.GetString("StatsWindow_Past7Days", resourceCulture);
            }
        }
        
        public static string StatsWindow_PastYear {
            get {
                return ResourceManager.GetString("StatsWindow_PastYear", resourceCulture);
            }
        }
        
        public static string StatsWindow_Recordings {
            get {
                return ResourceManager.GetString("StatsWindow_Recordings", resourceCulture);
            }
        }
        
        public static string StatsWindow_Refresh {
            get {
                return ResourceManager.GetString("StatsWindow_Refresh", resourceCulture);
            }
        }
        
        public static string StatsWindow_Share {
            get {
                return ResourceManager.GetString("StatsWindow_Share", resourceCulture);
            }
        }
        
        public static string StatsWindow_ShareToolTip {
            get {
                return ResourceManager.GetString("StatsWindow_ShareToolTip", resourceCulture);
            }
        }
        
        public static string StatsWindow_Stats {
            get {
                return ResourceManager.GetString("StatsWindow_Stats", resourceCulture);
            }
        }
        
        public static string StatsWindow_Streak {
            get {
                return ResourceManager.GetString("StatsWindow_Streak", resourceCulture);
            }
        }
        
        public static string StatsWindow_TimeOfDay {
            get {
                return ResourceManager.GetString("StatsWindow_TimeOfDay", resourceCulture);
            }
        }
        
        public static string StatsWindow_Title {
            get {
                return ResourceManager.GetString("StatsWindow_Title", resourceCulture);
            }
        }
        
        public static string StatsWindow_Today {
            get {
                return ResourceManager.GetString("StatsWindow_Today", resourceCulture);
            }
        }
        
        public static string StatsWindow_TopApps {
            get {
                return ResourceManager.GetString("StatsWindow_TopApps", resourceCulture);
            }
        }
        
        public static string StatsWindow_Total {
            get {
                return ResourceManager.GetString("StatsWindow_Total", resourceCulture);
            }
        }
        
        public static string StatsWindow_TotalCount {
            get {
                return ResourceManager.GetString("StatsWindow_TotalCount", resourceCulture);
            }
        }
        
        public static string StatsWindow_VsPrevious7Days {
            get {
                return ResourceManager.GetString("StatsWindow_VsPrevious7Days", resourceCulture);
            }
        }

        public static string HistoryWindows_EditImageInPhotoEditor {
            get {
                return ResourceManager.GetString("HistoryWindows_EditImageInPhotoEditor", resourceCulture);
            }
        }

        public static string HistoryWindow_ProcessName {
            get {
                return ResourceManager.GetString("HistoryWindow_ProcessName", resourceCulture);
            }
        }

        public static string HistoryWindow_ResetColumns {
            get {
                return ResourceManager.GetString("HistoryWindow_ResetColumns", resourceCulture);
            }
        }

        public static string HistoryWindow_Tag {
            get {
                return ResourceManager.GetString("HistoryWindow_Tag", resourceCulture);
            }
        }

        public static string HistoryWindow_WindowTitle {
            get {
                return ResourceManager.GetString("HistoryWindow_WindowTitle", resourceCulture);
            }
        }
    }
}
