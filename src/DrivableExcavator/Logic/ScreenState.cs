namespace DrivableExcavator.Logic
{
    // What the cab screen shows, filled each frame from the machine. The side-view points are in
    // metres: x forward from the machine's centre, y up from the ground under the tracks.
    public sealed class ScreenState
    {
        public float Speed;                 // m/s, forward positive
        public Joints Pose;                 // degrees; Yaw is where the cab points against the tracks
        public (float X, float Y) BoomPivot;
        public (float X, float Y) ArmPivot;
        public (float X, float Y) BucketPivot;
        public (float X, float Y) BucketTip;
        public float GroundUnderBucket;     // metres, the ground's height under the bucket
        public float BucketHeight;          // metres, the bucket over the ground under it
        public bool BucketPressing;         // the bucket presses the ground
    }
}
