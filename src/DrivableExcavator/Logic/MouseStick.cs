using System;

// Mouse movement read like an analogue stick: while a button is held, the mouse locks onto one axis
// and the distance moved along it, up to the full-deflection distance, is the stick's deflection.

namespace DrivableExcavator.Logic
{
    public sealed class MouseStick
    {
        // Called once per frame with the buttons' state, the frame's mouse movement, the distance
        // that locks an axis and the full-deflection distance. A change of button resets the stick.
        public void Update(bool left, bool right, float dx, float dy, float lockDistance, float fullDistance)
        {
            // Left wins when both buttons are down.
            int button = left ? 1 : right ? 2 : 0;

            if (button != Button)
            {
                Button = button;
                Axis = MouseAxis.None;
                _x = _y = 0f;
                Deflection = 0f;
            }

            // Cleared every frame, so only the locking frame or a locked frame reports movement.
            FrameAlong = 0f;
            if (button == 0)
            {
                return;
            }

            // The floor keeps a zero or negative distance from dividing by zero.
            float full = Math.Max(fullDistance, 0.001f);

            if (Axis == MouseAxis.None)
            {
                // The axis with the longer movement so far is locked once it reaches the lock
                // distance, and the movement gathered so far counts for the locking frame.
                _x += dx;
                _y += dy;
                float longer = Math.Max(Math.Abs(_x), Math.Abs(_y));
                // With lockDistance at or under zero, some movement is still needed before an axis
                // locks.
                if (longer <= 0f || longer < lockDistance)
                {
                    return;
                }

                // A tie locks sideways.
                Axis = Math.Abs(_x) >= Math.Abs(_y) ? MouseAxis.Sideways : MouseAxis.Forward;
                FrameAlong = Axis == MouseAxis.Sideways ? _x : _y;
            }
            else
            {
                // Once locked, only the movement on the locked axis counts.
                FrameAlong = Axis == MouseAxis.Sideways ? dx : dy;
                if (Axis == MouseAxis.Sideways)
                {
                    // After locking, the other axis stops gathering.
                    _x += dx;
                }
                else
                {
                    _y += dy;
                }
            }

            // The distance is clamped at full deflection.
            if (Axis == MouseAxis.Sideways)
            {
                // The stored distance is clamped, so moving back eases off at once. Example: full
                // 100, moved 150 gives 100 and deflection 1; moving back 20 gives 0.8.
                _x = Math.Clamp(_x, -full, full);
                Deflection = _x / full;
            }
            else
            {
                _y = Math.Clamp(_y, -full, full);
                Deflection = _y / full;
            }
        }

        public int Button { get; private set; }

        public MouseAxis Axis { get; private set; }

        public float Deflection { get; private set; }

        // This frame's movement along the locked axis, 0 while no axis is locked.
        public float FrameAlong { get; private set; }

        float _x, _y;
    }

    // The axis the stick is locked on.
    public enum MouseAxis
    {
        None,   // not locked, or the button isn't down
        Sideways,
        Forward,
    }
}
