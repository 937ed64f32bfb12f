using System;

// The work-mode rule: which joints the turn and throttle inputs move, given which part is held.
namespace DrivableExcavator.Logic
{
    public static class WorkInput
    {
        /// <summary>
        /// The turret wins over the arm. With neither held the pose is unchanged. Yaw wraps, so
        /// yaw's Min and Max are not used; turn and throttle are not clamped.
        /// </summary>
        public static Joints Step(Joints j, bool turretHeld, bool armHeld, float turn, float throttle, float dt,
            PartLimit yaw, PartLimit boom, PartLimit arm, PartLimit bucket)
        {
            if (turretHeld)
            {
                j.Yaw = Wrap(j.Yaw + turn * yaw.Speed * dt);
                j.Boom = boom.Step(j.Boom, throttle, dt);
            }
            else if (armHeld)
            {
                j.Bucket = bucket.Step(j.Bucket, turn, dt);
                j.Arm = arm.Step(j.Arm, throttle, dt);
            }

            return j;
        }

        /// One frame of mouse movement on the held part's two rotations: each change is the delta
        /// times degPerUnit, at most the joint's speed times the frame, and the angles are clamped
        /// to their ranges (the yaw wraps).
        public static Joints Mouse(Joints j, bool cabHeld, bool armHeld, float dx, float dy, float degPerUnit, float dt,
            PartLimit yaw, PartLimit boom, PartLimit arm, PartLimit bucket)
        {
            // Example: delta 20 at 0.5 degrees a unit is 10, but speed 30 with dt 0.1 caps it at
            // 3.
            float By(float delta, float perUnit, PartLimit part, float dt) => Math.Clamp(delta * perUnit, -part.Speed * dt, part.Speed * dt);

            if (cabHeld)
            {
                j.Yaw = Wrap(j.Yaw + By(dx, degPerUnit, yaw, dt));
                j.Boom = Math.Clamp(j.Boom + By(dy, degPerUnit, boom, dt), boom.Min, boom.Max);
            }
            else if (armHeld)
            {
                j.Bucket = Math.Clamp(j.Bucket + By(dx, degPerUnit, bucket, dt), bucket.Min, bucket.Max);
                j.Arm = Math.Clamp(j.Arm + By(dy, degPerUnit, arm, dt), arm.Min, arm.Max);
            }

            return j;
        }

        // The mouse stick: the left button moves yaw (sideways) and boom (forward), the right button
        // bucket (sideways) and arm (forward), full deflection at full speed.
        public static Joints Stick(Joints j, int button, MouseAxis axis, float share, float dt,
            PartLimit yaw, PartLimit boom, PartLimit arm, PartLimit bucket)
        {
            if (axis == MouseAxis.None || button == 0)
            {
                return j;
            }

            // Clamped so full deflection is never faster than the joint's speed.
            share = Math.Clamp(share, -1f, 1f);

            if (button == 1)   // left stick: the cab - yaw and boom
            {
                if (axis == MouseAxis.Sideways)
                {
                    j.Yaw = Wrap(j.Yaw + share * yaw.Speed * dt);
                }
                else
                {
                    j.Boom = boom.Step(j.Boom, share, dt);
                }
            }
            else               // right stick: the arm - bucket and arm
            {
                if (axis == MouseAxis.Sideways)
                {
                    j.Bucket = bucket.Step(j.Bucket, share, dt);
                }
                else
                {
                    j.Arm = arm.Step(j.Arm, share, dt);
                }
            }

            return j;
        }

        // The angle brought into [-180, 180].
        public static float Wrap(float a)
        {
            // C# % keeps the dividend's sign, so a lies in (-360, 360) first. Example: 540 gives
            // 180 and -190 gives 170; both 180 and -180 stay as they are.
            a %= 360f;
            if (a > 180f) a -= 360f;
            if (a < -180f) a += 360f;
            return a;
        }

        // Moves toward 'to' by at most maxStep, the short way round when wraps.
        public static float Toward(float from, float to, float maxStep, bool wraps)
        {
            // Example: from 170 to -170 with wraps the difference is 20, so the move goes through
            // 180.
            float diff = wraps ? Wrap(to - from) : to - from;
            if (Math.Abs(diff) <= maxStep)
            {
                // Lands exactly on the target, wrapped.
                return wraps ? Wrap(from + diff) : to;
            }
            return wraps ? Wrap(from + Math.Sign(diff) * maxStep) : from + Math.Sign(diff) * maxStep;
        }
    }
}
