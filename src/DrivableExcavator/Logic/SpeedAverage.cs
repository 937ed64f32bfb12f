using System;

namespace DrivableExcavator.Logic
{
    public static class SpeedAverage
    {
        // Moves the average exponentially toward the frame's speed with the given time constant;
        // the frame's speed as is when the time constant is not positive.
        public static float Step(float average, float frameSpeed, float dt, float seconds)
        {
            if (seconds <= 0f || dt <= 0f)
            {
                // A non-positive dt with a positive time constant keeps the average.
                return seconds > 0f ? average : frameSpeed;
            }

            // Example: with dt equal to seconds, the average moves 63% of the way.
            return average + (frameSpeed - average) * (1f - (float)Math.Exp(-dt / seconds));
        }
    }
}
