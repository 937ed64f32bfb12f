// Stand-in for the game's input (the vehicle controls of the driver, the player's mouse look) and
// FMODUnity's StudioEventEmitter and StudioListener, not the game's code: the host sets the
// controls; the mouse look turns the player's view by the mouse's movement while it is enabled; the
// listener on the player's camera puts FMOD's listener where the camera is, each frame.
using UnityEngine;

namespace Sons.Input
{
    public static class VehicleInput
    {
        public static float Throttle, Steer;
        public static bool HandBrake, Boost;
    }

    public class MouseLook : MonoBehaviour
    {
        public float Yaw, Pitch;

        private void Update()
        {
            Yaw += UnityEngine.Input.GetAxis("Mouse X") * 0.1f;
            Pitch -= UnityEngine.Input.GetAxis("Mouse Y") * 0.1f;
        }
    }
}

namespace FMODUnity
{
    /// <summary>A sound on an object, played and stopped by its owner while enabled.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        public string EventPath;
        public bool Playing { get; private set; }

        public void Play(bool on) => Playing = on && enabled;
        public void Stop() => Playing = false;
    }

    /// <summary>On the camera: the 3D sounds are heard from where it is (FMOD_StudioSystem.Listener).</summary>
    public class StudioListener : MonoBehaviour
    {
        private void Update() => FMOD_StudioSystem.Listener = transform.To3DAttributes().position;
    }
}
