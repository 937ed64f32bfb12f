// Stand-in for UnityEngine.Time, not the real engine: the clock that the engine loop advances.
namespace UnityEngine;

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
}
