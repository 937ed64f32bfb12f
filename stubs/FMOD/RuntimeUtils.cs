// Stand-in for FMODUnity's RuntimeUtils (FMOD for Unity), not the real library: only the
// To3DAttributes extensions, which place a sound at a point or at a transform.
namespace FMODUnity;

public static class RuntimeUtils
{
    /// <summary>At pos, facing world forward (0,0,1) with world up (0,1,0), not moving.</summary>
    public static FMOD.ATTRIBUTES_3D To3DAttributes(this UnityEngine.Vector3 pos) => new()
    {
        position = Vector(pos),
        forward = new FMOD.VECTOR { z = 1f },
        up = new FMOD.VECTOR { y = 1f },
    };

    /// <summary>At the transform's world position, with its forward and up, not moving.</summary>
    public static FMOD.ATTRIBUTES_3D To3DAttributes(this UnityEngine.Transform transform) => new()
    {
        position = Vector(transform.position),
        forward = Vector(transform.forward),
        up = Vector(transform.up),
    };

    private static FMOD.VECTOR Vector(UnityEngine.Vector3 v) => new() { x = v.x, y = v.y, z = v.z };
}
