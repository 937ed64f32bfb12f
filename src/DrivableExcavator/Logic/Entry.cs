namespace DrivableExcavator.Logic
{
    // What is remembered about one machine: its key, model, network id, position, rotation and pose.
    public class Entry
    {
        /// <summary>
        /// Empty rather than null by default.
        /// </summary>
        public string Key = "";
        public string Model = "";
        public ulong NetId;
        public float X, Y, Z;
        /// <summary>
        /// The identity rotation (0, 0, 0, 1) by default.
        /// </summary>
        public float RotX = 0f, RotY = 0f, RotZ = 0f, RotW = 1f;
        public Joints Joints;
    }
}
