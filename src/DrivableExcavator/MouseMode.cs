namespace DrivableExcavator;

/// <summary>[Controls] MouseMode: how mouse movement works a part while a mouse button is held.</summary>
public enum MouseMode
{
    // the distance moved since the press is the part's speed (MouseStick)
    HoldSpeed,
    // the part follows each movement (WorkInput.Mouse)
    FollowMouse,
}
