namespace VelveVik.HistoryLib
{
    /// <summary>
    /// Columns of the history list. The order is the display order and picks the fill column;
    /// the names are saved in the settings.
    /// </summary>
    public enum HistoryColumn
    {
        Icon,
        Date,
        FileName,
        FilePath,
        Type,
        Host,
        URL,
        ShortenedURL,
        ProcessName,
        WindowTitle,
        Tag
    }
}
