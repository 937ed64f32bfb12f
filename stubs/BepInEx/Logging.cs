// Stand-in for BepInEx.Logging (BepInEx 6), not the real library: log levels, named sources and
// one static Logger through which every line passes. Each line goes to the LogWritten event and,
// unless Logger.Console is false, to the console as BepInEx writes it: "[Info   :Source] text".
using System;

namespace BepInEx.Logging;

[Flags]
public enum LogLevel
{
    None = 0,
    Fatal = 1,
    Error = 2,
    Warning = 4,
    Message = 8,
    Info = 16,
    Debug = 32,
    All = Fatal | Error | Warning | Message | Info | Debug,
}

/// <summary>A named writer of log lines; make one with Logger.CreateLogSource.</summary>
public class ManualLogSource
{
    public ManualLogSource(string sourceName) { SourceName = sourceName; }

    public string SourceName { get; }

    public void Log(LogLevel level, object data) => Logger.Write(level, SourceName, data?.ToString() ?? "null");

    public void LogFatal(object data) => Log(LogLevel.Fatal, data);
    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogMessage(object data) => Log(LogLevel.Message, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
    public void LogDebug(object data) => Log(LogLevel.Debug, data);
}

public static class Logger
{
    /// <summary>
    /// Every line of every source: level, source name, message. Raised on the thread that logs;
    /// a host (a test) subscribes to collect or check the log.
    /// </summary>
    public static event Action<LogLevel, string, string> LogWritten;

    /// <summary>True (the default) = each line is also written to the console; false = silent.</summary>
    public static bool Console { get; set; } = true;

    public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);

    private static readonly object ConsoleLock = new();

    internal static void Write(LogLevel level, string source, string message)
    {
        if (Console)
        {
            // A line with several levels is shown under its most severe one, as BepInEx does.
            var shown = level == LogLevel.None ? LogLevel.None : (LogLevel)((int)level & -(int)level);
            lock (ConsoleLock) System.Console.WriteLine($"[{shown,-7}:{source}] {message}");
        }
        LogWritten?.Invoke(level, source, message);
    }
}
