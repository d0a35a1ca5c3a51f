/*
 * Task states numbered 0 to 4 in declared order; the default is InQueue.
 */
namespace VelveVik.HelpersLib
{
    public enum TaskStatus
    {
        InQueue, Preparing, Working, Stopping, Completed
    }
}
