// Stand-in for BepInEx.Logging (BepInEx 6), not the real library: each line goes to the LogWritten
// event and, unless Logger.Console is false, to the console as BepInEx writes it: "[Info   :Source] text".
using System;

namespace BepInEx.Logging;

[Flags]
public enum LogLevel
{
    Error = 2,
    Warning = 4,
    Info = 16,
}

public class ManualLogSource
{
    public ManualLogSource(string sourceName) { SourceName = sourceName; }

    public string SourceName { get; }

    public void Log(LogLevel level, object data) => Logger.Write(level, SourceName, data?.ToString() ?? "null");

    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
}

public static class Logger
{
    /// <summary>Every line of every source: level, source name, message.</summary>
    public static event Action<LogLevel, string, string> LogWritten;

    /// <summary>True (the default) = each line is also written to the console.</summary>
    public static bool Console { get; set; } = true;

    public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);

    internal static void Write(LogLevel level, string source, string message)
    {
        if (Console) System.Console.WriteLine($"[{level,-7}:{source}] {message}");
        LogWritten?.Invoke(level, source, message);
    }
}
