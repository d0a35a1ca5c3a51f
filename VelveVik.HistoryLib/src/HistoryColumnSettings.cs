/*
 * Holds the saved state of one column, which Load matches back to a column by Name.
 */
namespace VelveVik.HistoryLib
{
    public class HistoryColumnSettings
    {
        public bool Visible { get; set; }
        public double Width { get; set; }
        public string Name { get; set; } = "";

        public HistoryColumnSettings()
        {
        }
    }
}
