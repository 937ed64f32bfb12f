using System;

namespace DrivableExcavator.Logic
{
    public static class Handling
    {
        // The new speed, at most maxGain faster than the old one; unlimited when maxGain is not
        // positive.
        public static float HeldSpeed(float was, float now, float maxGain)
        {
            if (maxGain <= 0f)
            {
                return now;
            }

            // Only the size is held; the sign comes from the new speed. Example: was 2, now -5,
            // gain 1 gives -3.
            float top = Math.Abs(was) + maxGain;
            return Math.Abs(now) <= top ? now : Math.Sign(now) * top;
        }

        // 0 when not driven or slower than minSpeed, otherwise the sign of the speed.
        public static int DamageFace(bool driver, float signedSpeed, float minSpeed)
        {
            if (!driver || Math.Abs(signedSpeed) < minSpeed)
            {
                return 0;
            }

            // A zero speed counts as forward when minSpeed is not positive.
            return signedSpeed >= 0f ? 1 : -1;
        }
    }
}
