// Stand-in for UnityEngine.Input, not the real engine: the mouse's buttons, which the host holds,
// and its movement, which the host gives and the next frame reports on the "Mouse X" and
// "Mouse Y" axes, in mouse units.
namespace UnityEngine;

public static class Input
{
    private static readonly bool[] Buttons = new bool[3];
    private static Vector2 _moved, _pending;

    public static bool GetMouseButton(int button) => Buttons[button];
    public static float GetAxis(string axis) => axis == "Mouse X" ? _moved.x : axis == "Mouse Y" ? _moved.y : 0f;

    public static void SetMouseButton(int button, bool down) => Buttons[button] = down;
    public static void MoveMouse(float dx, float dy) => _pending = new Vector2(_pending.x + dx, _pending.y + dy);

    /// <summary>The engine's frame starts: the movement given since the last one is this frame's.</summary>
    internal static void NextFrame()
    {
        _moved = _pending;
        _pending = default;
    }
}
