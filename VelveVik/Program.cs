namespace VelveVik;

/// <summary>
/// The program's start: opens one part of the suite through that part's own entry point.
/// </summary>
internal static class Program
{
    /// <summary>Each verb with its arguments' usage and what it opens; every part that is brought in adds its own.</summary>
    private static readonly SortedDictionary<string, (string Usage, Func<string[], int> Run)> Verbs = new(StringComparer.Ordinal)
    {
    };

    private static int Main(string[] args)
    {
        if (args.Length == 0 || !Verbs.TryGetValue(args[0], out (string Usage, Func<string[], int> Run) verb))
        {
            if (args.Length > 0)
            {
                Console.Error.WriteLine($"Unknown verb: {args[0]}");
            }

            PrintVerbs();
            return args.Length == 0 ? 0 : 1;
        }

        return verb.Run(args[1..]);
    }

    private static void PrintVerbs()
    {
        Console.WriteLine("Usage: VelveVik VERB [ARGS]");
        Console.WriteLine("Verbs:");

        if (Verbs.Count == 0)
        {
            Console.WriteLine("  (none yet)");
        }

        foreach ((string name, (string usage, _)) in Verbs)
        {
            Console.WriteLine($"  {name} {usage}");
        }
    }
}
