namespace VelveVik
{
    /// <summary>
    /// Folders of the program's data. The data folder is "VelveVik" under the user's application-data
    /// folder; the VELVEVIK_DATA environment variable overrides it.
    /// </summary>
    public static class AppEnvironment
    {
        public static string DataFolderPath
        {
            get
            {
                string? custom = Environment.GetEnvironmentVariable("VELVEVIK_DATA");
                return !string.IsNullOrWhiteSpace(custom) ? custom :
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VelveVik");
            }
        }

        public static string ImagesFolderPath => Path.Combine(DataFolderPath, "Images");

        public static string DefaultScreenshotsFolder => Path.Combine(DataFolderPath, "Screenshots");
    }
}
