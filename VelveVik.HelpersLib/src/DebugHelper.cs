namespace VelveVik.HelpersLib
{
    public static class DebugHelper
    {
        /// <summary>
        /// Logs an exception that the caller has handled, so it is not lost while the program goes on.
        /// </summary>
        public static void WriteException(Exception e, string message = "Exception")
        {
            string text = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - {message}:{Environment.NewLine}{e}";
            System.Diagnostics.Debug.WriteLine(text);
            Console.Error.WriteLine(text);
        }
    }
}
