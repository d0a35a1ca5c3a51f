namespace VelveVik.CLI
{
    /// <summary>
    /// The command line the program was started with, as the start program parsed it.
    /// </summary>
    public static class CLIManager
    {
        public static CLICommand CLICommand { get; } = new CLICommand();
    }

    public class CLICommand
    {
        /// <summary>
        /// The files named on the command line, or null when none were given.
        /// </summary>
        public string[]? InputFiles { get; set; }
    }
}
