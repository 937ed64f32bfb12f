using System;

namespace DrivableExcavator.Logic
{
    // The excavator's pose: the turntable's yaw and the boom, arm and bucket angles, in degrees.
    public struct Joints
    {
        public float Yaw;
        public float Boom;
        public float Arm;
        public float Bucket;

        public Joints(float yaw, float boom, float arm, float bucket)
        {
            Yaw = yaw;
            Boom = boom;
            Arm = arm;
            Bucket = bucket;
        }
    }

    // One joint's travel and speed.
    public struct PartLimit
    {
        public float Min;   // degrees, lowest angle
        public float Max;   // degrees, highest angle
        public float Speed; // degrees/s, this joint's sweep rate

        public PartLimit(float min, float max, float speed)
        {
            Min = min;
            Max = max;
            Speed = speed;
        }

        // The angle advanced by input x speed x dt, clamped to the joint's range.
        public float Step(float angle, float input, float dt)
        {
            // Example: speed 30, input 0.5, dt 0.1 gives +1.5 degrees. Input is not clamped, so
            // above 1 the joint moves faster than Speed.
            return Math.Clamp(angle + input * Speed * dt, Min, Max);
        }
    }
}
