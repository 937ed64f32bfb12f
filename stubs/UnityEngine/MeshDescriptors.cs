// Stand-in for UnityEngine.Rendering's index and sub-mesh types, not the real engine: index width,
// the flags of the advanced mesh calls and one sub-mesh's range, with Unity's values.
using System;

namespace UnityEngine.Rendering;

public enum IndexFormat
{
    UInt16 = 0,
    UInt32 = 1,
}

[Flags]
public enum MeshUpdateFlags
{
    Default = 0,
    DontValidateIndices = 1,
    DontRecalculateBounds = 8,
}

/// <summary>One sub-mesh: a range of the index buffer, drawn with one material.</summary>
public struct SubMeshDescriptor
{
    public int indexStart { get; set; }
    public int indexCount { get; set; }
    public MeshTopology topology { get; set; }
    /// <summary>Added to every index of the range before it is used.</summary>
    public int baseVertex { get; set; }

    public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
    {
        this.indexStart = indexStart;
        this.indexCount = indexCount;
        this.topology = topology;
        baseVertex = 0;
    }
}
