using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the engine's part: builds the main scene from the game's classes, runs the frame loop at
/// 60 frames a second and obeys the player's commands, one a line.
/// </summary>
public partial class GameHost
{
    public const float FrameTime = 1f / 60f;
    readonly TextWriter _output;
    readonly Dictionary<string, Action<string[]>> _commands;

    public bool Demo { get; }
    public bool Quit => EngineLoop.QuitRequested;

    GameHost(TextWriter output, bool demo)
    {
        _output = output;
        Demo = demo;
        _commands = new Dictionary<string, Action<string[]>>
        {
            ["wait"] = a => Wait(Number(a, 1)),
            ["quit"] = a => Application.Quit(),
            ["type"] = a => { GUIHost.Type((int)Number(a, 1) - 1, string.Join(" ", a.Skip(2))); Wait(FrameTime); },
        };
        AddCommands();
    }

    /// <summary>Adds the player's commands (host/Commands.cs).</summary>
    partial void AddCommands();

    /// <summary>
    /// Starts a fresh engine with its save folder, and loads the main scene.
    /// </summary>
    public static GameHost Start(string dataDir, TextWriter output, bool demo = false)
    {
        EngineLoop.Reset();
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Debug.Output = output;
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        var host = new GameHost(output, demo);
        EngineLoop.SceneLoader = name => MainScene.Build(host);
        EngineLoop.RunInitializers(typeof(SaveSystem).Assembly, false);
        EngineLoop.BeginSceneLoad();
        MainScene.Build(host);
        EngineLoop.EndSceneLoad();
        EngineLoop.RunInitializers(typeof(SaveSystem).Assembly, true);
        host.Wait(FrameTime);
        return host;
    }

    public void Wait(float seconds) => EngineLoop.Run(seconds);

    /// <summary>
    /// Runs one command line; unknown commands are reported.
    /// </summary>
    public void Execute(string line)
    {
        string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return;
        if (_commands.TryGetValue(parts[0].ToLowerInvariant(), out Action<string[]> command)) command(parts);
        else _output.WriteLine("unknown command: " + line.Trim());
    }

    static float Number(string[] a, int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
}
