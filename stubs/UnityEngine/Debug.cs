// Stand-in for UnityEngine's Debug, not the real engine: the three log calls, written to the
// process's standard error with their level.
using System;

namespace UnityEngine;

public static class Debug
{
    public static void Log(object message) => Console.Error.WriteLine("[Unity] " + message);
    public static void LogWarning(object message) => Console.Error.WriteLine("[Unity warning] " + message);
    public static void LogError(object message) => Console.Error.WriteLine("[Unity error] " + message);
}
