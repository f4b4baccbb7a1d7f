using System;
using System.IO;

/// <summary>
/// The start: `dotnet run --project host [--data DIR] [--demo] [COMMAND_FILE]`; commands come from the
/// file, or from standard input when none is given.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameHost");
        string commandFile = null;
        bool demo = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data") dataDir = Path.GetFullPath(args[++i]);
            else if (args[i] == "--demo") demo = true;
            else commandFile = args[i];
        }
        GameHost host = GameHost.Start(dataDir, Console.Out, demo);
        TextReader input = commandFile == null ? Console.In : new StreamReader(commandFile);
        string line;
        while (!host.Quit && (line = input.ReadLine()) != null) host.Execute(line);
        if (!host.Quit) host.Execute("quit");
        return 0;
    }
}
