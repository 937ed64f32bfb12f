using System;
using BelneTro.SotfCommon;
using UnityEngine;

namespace DrivableExcavator.Logic
{
    public static class ArmPush
    {
        // The push on a contacted box: the mass times the closing speed, plus the mass times the
        // speed that removes the (capped) penetration within tau, less any separating speed; that
        // second part is clamped to [0, maxPush].
        public static float Normal(float press, float maxPress, float tau, float vn, float effMass, float maxPush)
        {
            // No press, no mass or no tau gives no push.
            if (press <= 0f || effMass <= 0f || tau <= 0f)
            {
                return 0f;
            }

            // vn below zero is closing. Example: mass 2, vn -0.5, press 0.03 capped to 0.02, tau
            // 0.1: 1 + 0.4 = 1.4.
            float close = effMass * Math.Max(0f, -vn);
            float wanted = effMass * (Math.Min(press, maxPress) / tau - Math.Max(vn, 0f));
            return close + Math.Clamp(wanted, 0f, Math.Max(maxPush, 0f));
        }

        // The share of the wanted force that the friction cap (grip times normal) allows.
        public static float GripShare(float wanted, float normal, float grip)
        {
            float cap = Math.Max(grip, 0f) * Math.Max(normal, 0f);
            // Example: wanted 10, grip 0.5, normal 8 gives cap 4 and share 0.4. A non-positive
            // wanted gives 1.
            return wanted > cap && wanted > 0f ? cap / wanted : 1f;
        }

        // The contact got deeper than the contact depth and deeper than it was before.
        public static bool Refused(float before, float after, float depth)
        {
            return after > depth && after > before;
        }
    }
}
