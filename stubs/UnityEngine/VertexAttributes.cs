// Stand-in for UnityEngine.Rendering's vertex layout types, not the real engine: which attributes a
// mesh vertex has, in which format, size and stream, with Unity's enum values; and MeshBytes, the
// stand-in Mesh's helper that lays the attributes out and reads and copies their bytes.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine.Rendering;

/// <summary>The attributes of a vertex; within a stream they are laid out in this order.</summary>
public enum VertexAttribute
{
    Position = 0,
    Normal = 1,
    Tangent = 2,
    TexCoord0 = 4,
}

public enum VertexAttributeFormat
{
    Float32 = 0,
    Float16 = 1,
    SNorm8 = 3,
}

public struct VertexAttributeDescriptor
{
    public VertexAttribute attribute { get; set; }
    public VertexAttributeFormat format { get; set; }
    /// <summary>The number of components, 1 to 4.</summary>
    public int dimension { get; set; }
    /// <summary>The vertex buffer the attribute lives in, 0 to 3.</summary>
    public int stream { get; set; }

    public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position,
        VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
    {
        this.attribute = attribute;
        this.format = format;
        this.dimension = dimension;
        this.stream = stream;
    }
}

/// <summary>The mesh's byte helpers: vertex layouts, formats and copies from an Il2Cpp array.</summary>
internal static class MeshBytes
{
    /// <summary>Descriptors put in attribute order, with each one's byte offset in its stream and
    /// each stream's stride, as Unity lays them out.</summary>
    internal static (VertexAttributeDescriptor[] attrs, int[] offsets, int[] strides) Layout(VertexAttributeDescriptor[] given)
    {
        var attrs = (VertexAttributeDescriptor[])(given ?? Array.Empty<VertexAttributeDescriptor>()).Clone();
        Array.Sort(attrs, (a, b) => a.attribute.CompareTo(b.attribute));
        int streams = 0;
        foreach (var d in attrs) streams = Math.Max(streams, d.stream + 1);
        var offsets = new int[attrs.Length];
        var strides = new int[streams];
        for (int i = 0; i < attrs.Length; i++)
        {
            offsets[i] = strides[attrs[i].stream];
            strides[attrs[i].stream] += Size(attrs[i].format) * attrs[i].dimension;
        }
        return (attrs, offsets, strides);
    }

    internal static int Size(VertexAttributeFormat f) => f switch
    {
        VertexAttributeFormat.Float32 => 4,
        VertexAttributeFormat.Float16 => 2,
        _ => 1,
    };

    /// <summary>One component at a byte offset; SNorm8 gives -1..1.</summary>
    internal static float Read(byte[] b, int at, VertexAttributeFormat f) => f switch
    {
        VertexAttributeFormat.Float32 => BitConverter.ToSingle(b, at),
        VertexAttributeFormat.Float16 => Mathf.HalfToFloat(BitConverter.ToUInt16(b, at)),
        _ => Math.Max((sbyte)b[at] / 127f, -1f),
    };

    // The byte copy behind both Internal*FromArray calls. Marshal.Copy checks the mesh's buffer; the
    // data is checked here, as the copy would otherwise read past its end.
    internal static void CopyIn(Il2CppSystem.Array data, int dataStart, int meshBufferStart, int count, int elemSize,
        byte[] dest)
    {
        System.Array src = data.Managed;
        Type element = src.GetType().GetElementType();
        long srcBytes = element.IsPrimitive ? Buffer.ByteLength(src) : (long)src.Length * Marshal.SizeOf(element);
        long from = (long)dataStart * elemSize, n = (long)count * elemSize, to = (long)meshBufferStart * elemSize;
        if (from < 0 || n < 0 || from + n > srcBytes) throw new ArgumentOutOfRangeException(nameof(data));
        var handle = GCHandle.Alloc(src, GCHandleType.Pinned);
        try { Marshal.Copy(handle.AddrOfPinnedObject() + (int)from, dest, (int)to, (int)n); }
        finally { handle.Free(); }
    }
}
