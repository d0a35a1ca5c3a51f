/*
 * Two kinds of progress report: ReportStarted is 0 and ReportProgress is 1.
 */
namespace VelveVik.HelpersLib
{
    public enum TaskProgress
    {
        ReportStarted, ReportProgress
    }
}
