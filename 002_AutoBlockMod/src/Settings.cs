/*
 * Keeps the mod's options in one shared instance backed by a JSON file in the module's ModuleData
 * folder. Initialize must run first to set the file path; it loads the file if present, or writes
 * the defaults to create it. RefreshIfChanged then reloads whenever the file's last write time
 * differs from the one last seen. Save records its own write time so that saving doesn't trigger a
 * reload. File and parse errors are swallowed and leave the current values in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web.Script.Serialization;

namespace AutoBlockMod;

public sealed class Settings
{
    public const string ConfigFileName = "config.json";

    private static Settings? _instance;

    private static string? _configPath;
    private static DateTime _lastWriteUtc = DateTime.MinValue;

    public bool UseAutoBlock { get; set; } = true;
    public bool UseAutoBlockDodge { get; set; }
    public bool UseAutoBlockDirectionAssist { get; set; }
    public string AutoBlockStyle { get; set; } = "Auto";
    public int AutoBlockRange { get; set; } = 7;
    public int AutoBlockAngle { get; set; } = 25;

    public static Settings Instance
    {
        get
        {
            // Before Initialize this returns defaults with no path set, so RefreshIfChanged does
            // nothing until then.
            return _instance ?? (_instance = new Settings());
        }
    }

    public static void Initialize(Assembly assembly)
    {
        _configPath = ResolveConfigPath(assembly);

        _instance = new Settings();

        if (File.Exists(_configPath))
            _instance.Load();
        else
            _instance.Save();
    }

    /// <summary>
    /// Walks up three folders from the assembly, so Modules/X/bin/Win64/Mod.dll gives Modules/X. If
    /// that throws or comes out empty, it falls back to a fixed path under the application base
    /// directory.
    /// </summary>
    private static string ResolveConfigPath(Assembly assembly)
    {
        try
        {
            var assemblyLocation = assembly.Location;
            var binWin64 = Path.GetDirectoryName(assemblyLocation);
            var bin = Path.GetDirectoryName(binWin64);
            var moduleDir = Path.GetDirectoryName(bin);

            if (!string.IsNullOrEmpty(moduleDir))
                return Path.Combine(moduleDir, "ModuleData", ConfigFileName);
        }
        catch { }

        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modules", "AutoBlock", "ModuleData", ConfigFileName);
    }

    public void RefreshIfChanged()
    {
        if (_configPath == null || !File.Exists(_configPath))
            return;

        DateTime writeUtc;
        try { writeUtc = File.GetLastWriteTimeUtc(_configPath); }
        catch { return; }

        // Any difference counts, even an older time, so replacing the file with an older copy
        // still reloads it.
        if (writeUtc != _lastWriteUtc)
        {
            _lastWriteUtc = writeUtc;
            Load();
        }
    }

    private void Load()
    {
        try
        {
            if (!File.Exists(_configPath))
                return;

            var content = File.ReadAllText(_configPath);

            var serializer = new JavaScriptSerializer();
            // Each key falls back to its current value when it is missing or of the wrong type, so
            // a partial file changes only the keys it contains.
            var dict = serializer.Deserialize<Dictionary<string, object>>(content);
            if (dict == null) return;

            UseAutoBlock = GetBool(dict, nameof(UseAutoBlock), UseAutoBlock);
            AutoBlockStyle = GetString(dict, nameof(AutoBlockStyle), AutoBlockStyle);
            AutoBlockRange = GetInt(dict, nameof(AutoBlockRange), AutoBlockRange);
            AutoBlockAngle = GetInt(dict, nameof(AutoBlockAngle), AutoBlockAngle);
            UseAutoBlockDodge = GetBool(dict, nameof(UseAutoBlockDodge), UseAutoBlockDodge);
            UseAutoBlockDirectionAssist = GetBool(dict, nameof(UseAutoBlockDirectionAssist), UseAutoBlockDirectionAssist);
        }
        catch { }
    }

    public void Save()
    {
        try
        {
            var payload = new Dictionary<string, object?>
            {
                [nameof(UseAutoBlock)] = UseAutoBlock,
                [nameof(AutoBlockStyle)] = AutoBlockStyle,
                [nameof(AutoBlockRange)] = AutoBlockRange,
                [nameof(AutoBlockAngle)] = AutoBlockAngle,
                [nameof(UseAutoBlockDodge)] = UseAutoBlockDodge,
                [nameof(UseAutoBlockDirectionAssist)] = UseAutoBlockDirectionAssist,
            };

            var dir = Path.GetDirectoryName(_configPath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

            var serializer = new JavaScriptSerializer();
            var json = serializer.Serialize(payload);
            File.WriteAllText(_configPath!, json);

            // Storing this write time keeps the next RefreshIfChanged from reloading what was just
            // saved.
            _lastWriteUtc = File.GetLastWriteTimeUtc(_configPath!);
        }
        catch { }
    }

    // ── Type-tolerant readers ────────────────────────────────────────────────

    private static bool GetBool(Dictionary<string, object> dict, string key, bool fallback)
        => dict.TryGetValue(key, out var v) && v is bool b ? b : fallback;

    /// <summary>
    /// Convert.ToInt32 accepts numbers and numeric strings and rounds fractions, so 7.6 gives 8.
    /// Anything it can't convert keeps the fallback.
    /// </summary>
    private static int GetInt(Dictionary<string, object> dict, string key, int fallback)
    {
        if (!dict.TryGetValue(key, out var v))
            return fallback;

        try { return Convert.ToInt32(v); }
        catch { return fallback; }
    }

    /// <summary>
    /// Only a string value is accepted; a number or any other type keeps the fallback.
    /// </summary>
    private static string GetString(Dictionary<string, object> dict, string key, string fallback)
        => dict.TryGetValue(key, out var v) && v is string s ? s : fallback;
}
