using System;

namespace Example
{
    /// <summary>
    /// dotnet run --project example [seed]: builds the scene, then reads commands until quit.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Host.Build(args.Length > 0 ? int.Parse(args[0]) : Environment.TickCount);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                var output = Host.Command(line);
                if (output != null) Console.WriteLine(output);
            }
            Host.Quit();
        }
    }
}
