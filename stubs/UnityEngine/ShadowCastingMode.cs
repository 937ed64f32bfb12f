// Stand-in for UnityEngine.Rendering's ShadowCastingMode, not the real engine: whether a renderer
// casts shadows, with Unity's values.
namespace UnityEngine.Rendering;

public enum ShadowCastingMode
{
    Off = 0,
    On = 1,
}
