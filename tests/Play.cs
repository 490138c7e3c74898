using System;
using System.IO;
using Launcher;
using TaleWorlds.MountAndBlade;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoBlock.Tests;

/// <summary>
/// Runs the built modules as the launcher joins them, from a copy of Modules/ so that config.json stays out of it.
/// </summary>
public static class Play
{
    private static readonly string Modules = CopyModules();
    private static int _edits;

    public static string AutoBlockDir => Path.Combine(Modules, "AutoBlock");
    public static string ConfigPath => Path.Combine(AutoBlockDir, "ModuleData", "config.json");

    /// <summary>
    /// Writes config.json with these settings over the defaults, then starts a mission with both modules loaded.
    /// </summary>
    public static Game Start(string settings = "")
    {
        Configure(settings);
        var game = new Game();
        game.Load(AutoBlockDir);
        game.Load(Path.Combine(Modules, "AutoBlockRectBlock"));
        return game;
    }

    /// <summary>
    /// Writes config.json with a write time of its own, as an edit in the game would leave it.
    /// </summary>
    public static void Configure(string settings, bool raw = false)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, raw ? settings : "{" + settings + "}");
        File.SetLastWriteTimeUtc(ConfigPath, DateTime.UtcNow.AddSeconds(++_edits));
    }

    /// <summary>
    /// The player's defend flags after the commands, and a frame if they end in none.
    /// </summary>
    public static string Defend(this Game game, params string[] commands)
    {
        var ticked = false;
        foreach (var command in commands)
        {
            var output = game.Run(command);
            Assert.True(output is null || output.StartsWith("time"), output);
            ticked = output is not null;
        }
        if (!ticked) game.Run("tick");
        var defend = Agent.Main.GetDefendMovementFlag();
        return defend == 0 ? "none" : defend.ToString();
    }

    private static string CopyModules()
    {
        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "AutoBlock.slnx")))
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
        var copy = Path.Combine(Path.GetTempPath(), "autoblock-tests-" + Guid.NewGuid().ToString("N"));
        foreach (var file in Directory.GetFiles(Path.Combine(root, "Modules"), "*", SearchOption.AllDirectories))
        {
            var target = copy + file.Substring(Path.Combine(root, "Modules").Length);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        return copy;
    }
}
