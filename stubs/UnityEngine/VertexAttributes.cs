// Stand-in for UnityEngine.Rendering's vertex layout types, not the real engine: which attributes a
// mesh vertex has, in which format, size and stream, with Unity's enum values; and MeshBytes, the
// stand-in Mesh's internal helper that lays the attributes out and reads and copies their bytes.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine.Rendering;

/// <summary>The attributes of a vertex; within a stream they are laid out in this order.</summary>
public enum VertexAttribute
{
    Position = 0,
    Normal = 1,
    Tangent = 2,
    Color = 3,
    TexCoord0 = 4,
    TexCoord1 = 5,
    TexCoord2 = 6,
    TexCoord3 = 7,
    TexCoord4 = 8,
    TexCoord5 = 9,
    TexCoord6 = 10,
    TexCoord7 = 11,
    BlendWeight = 12,
    BlendIndices = 13,
}

public enum VertexAttributeFormat
{
    Float32 = 0,
    Float16 = 1,
    UNorm8 = 2,
    SNorm8 = 3,
    UNorm16 = 4,
    SNorm16 = 5,
    UInt8 = 6,
    SInt8 = 7,
    UInt16 = 8,
    SInt16 = 9,
    UInt32 = 10,
    SInt32 = 11,
}

public struct VertexAttributeDescriptor : IEquatable<VertexAttributeDescriptor>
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

    public bool Equals(VertexAttributeDescriptor other)
        => attribute == other.attribute && format == other.format && dimension == other.dimension && stream == other.stream;
    public override bool Equals(object other) => other is VertexAttributeDescriptor d && Equals(d);
    public override int GetHashCode() => HashCode.Combine(attribute, format, dimension, stream);
    public override string ToString() => $"(attr={attribute} fmt={format} dim={dimension} stream={stream})";
}

/// <summary>The mesh's byte helpers: vertex layouts, formats and copies from an Il2Cpp array.</summary>
internal static class MeshBytes
{
    /// <summary>Descriptors checked and put in attribute order, with each one's byte offset in its
    /// stream and each stream's stride, as Unity lays them out.</summary>
    internal static (VertexAttributeDescriptor[] attrs, int[] offsets, int[] strides) Layout(VertexAttributeDescriptor[] given)
    {
        var attrs = (VertexAttributeDescriptor[])(given ?? Array.Empty<VertexAttributeDescriptor>()).Clone();
        Array.Sort(attrs, (a, b) => a.attribute.CompareTo(b.attribute));
        int streams = 0;
        for (int i = 0; i < attrs.Length; i++)
        {
            var d = attrs[i];
            if (d.dimension < 1 || d.dimension > 4 || d.stream < 0 || d.stream > 3 || Size(d.format) * d.dimension % 4 != 0)
                throw new ArgumentException($"Invalid vertex attribute {d}: it needs a dimension of 1 to 4, a stream of 0 "
                                          + "to 3 and a size that is a multiple of 4 bytes");
            if (i > 0 && attrs[i - 1].attribute == d.attribute)
                throw new ArgumentException($"Vertex attribute {d.attribute} is given twice");
            streams = Math.Max(streams, d.stream + 1);
        }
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
        VertexAttributeFormat.Float32 or VertexAttributeFormat.UInt32 or VertexAttributeFormat.SInt32 => 4,
        VertexAttributeFormat.Float16 or VertexAttributeFormat.UNorm16 or VertexAttributeFormat.SNorm16
            or VertexAttributeFormat.UInt16 or VertexAttributeFormat.SInt16 => 2,
        _ => 1,
    };

    /// <summary>One component at a byte offset; normalised formats give 0..1 or -1..1.</summary>
    internal static float Read(byte[] b, int at, VertexAttributeFormat f) => f switch
    {
        VertexAttributeFormat.Float32 => BitConverter.ToSingle(b, at),
        VertexAttributeFormat.Float16 => Mathf.HalfToFloat(BitConverter.ToUInt16(b, at)),
        VertexAttributeFormat.UNorm8 => b[at] / 255f,
        VertexAttributeFormat.SNorm8 => Math.Max((sbyte)b[at] / 127f, -1f),
        VertexAttributeFormat.UNorm16 => BitConverter.ToUInt16(b, at) / 65535f,
        VertexAttributeFormat.SNorm16 => Math.Max(BitConverter.ToInt16(b, at) / 32767f, -1f),
        VertexAttributeFormat.UInt8 => b[at],
        VertexAttributeFormat.SInt8 => (sbyte)b[at],
        VertexAttributeFormat.UInt16 => BitConverter.ToUInt16(b, at),
        VertexAttributeFormat.SInt16 => BitConverter.ToInt16(b, at),
        VertexAttributeFormat.UInt32 => BitConverter.ToUInt32(b, at),
        _ => BitConverter.ToInt32(b, at),
    };

    // The byte copy behind both Internal*FromArray calls, with their bounds checks.
    internal static void CopyIn(Il2CppSystem.Array data, int dataStart, int meshBufferStart, int count, int elemSize,
        byte[] dest, string what)
    {
        System.Array src = data?.Managed ?? throw new ArgumentNullException(nameof(data));
        Type element = src.GetType().GetElementType();
        long srcBytes = element.IsPrimitive ? Buffer.ByteLength(src) : (long)src.Length * Marshal.SizeOf(element);
        long from = (long)dataStart * elemSize, n = (long)count * elemSize, to = (long)meshBufferStart * elemSize;
        if (dataStart < 0 || count < 0 || elemSize <= 0 || from + n > srcBytes)
            throw new ArgumentOutOfRangeException(nameof(data), $"Bad start/count arguments: {count} elements of "
                + $"{elemSize} bytes from element {dataStart} go past the data ({srcBytes} bytes)");
        if (meshBufferStart < 0 || to + n > dest.Length)
            throw new ArgumentOutOfRangeException(nameof(meshBufferStart), $"Bad start/count arguments: {count} elements "
                + $"of {elemSize} bytes at element {meshBufferStart} go past the mesh's {what} buffer ({dest.Length} bytes)");
        var handle = GCHandle.Alloc(src, GCHandleType.Pinned);
        try { Marshal.Copy(handle.AddrOfPinnedObject() + (int)from, dest, (int)to, (int)n); }
        finally { handle.Free(); }
    }
}
