// Stand-in for UnityEngine's MeshTopology, not the real engine: how a sub-mesh's indices make
// primitives, with Unity's values.
namespace UnityEngine;

public enum MeshTopology
{
    Triangles = 0,
}
