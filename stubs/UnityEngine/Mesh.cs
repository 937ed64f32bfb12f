// Stand-in for UnityEngine's Mesh, not the real engine: a mesh that really holds its data as Unity
// lays it out, vertex streams of interleaved attributes (in VertexAttribute order within a stream)
// and a 16- or 32-bit index buffer. The simple and the advanced calls work on the same bytes; what
// the simple calls set is Float32 in stream 0. The data stays readable after UploadMeshData(true).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine;

public sealed class Mesh : Object
{
    private VertexAttributeDescriptor[] _attrs = Array.Empty<VertexAttributeDescriptor>(); // attribute order
    private int[] _offsets = Array.Empty<int>();   // each attribute's byte offset in its stream
    private int[] _strides = Array.Empty<int>();
    private byte[][] _streams = Array.Empty<byte[]>();
    private int _vertexCount;
    private IndexFormat _indexFormat = IndexFormat.UInt16;
    private byte[] _indices = Array.Empty<byte>();
    private SubMeshDescriptor[] _subMeshes = { new SubMeshDescriptor(0, 0) };
    private Bounds _bounds;

    public Mesh() { }

    public int vertexCount => _vertexCount;
    public Bounds bounds { get => _bounds; set => _bounds = value; }

    /// <summary>Setting them sets the vertex count; other attributes are kept or cut to it.</summary>
    public Vector3[] vertices
    {
        get => Vectors(VertexAttribute.Position);
        set => Write(VertexAttribute.Position, 3, Flat(value) ?? Array.Empty<float>(), value?.Length ?? 0);
    }

    public Vector3[] normals
    {
        get => Vectors(VertexAttribute.Normal);
        set => SetChannel(VertexAttribute.Normal, Flat(value), 3);
    }

    public Vector2[] uv
    {
        get
        {
            float[] f = Read(VertexAttribute.TexCoord0, 2);
            return Enumerable.Range(0, f.Length / 2).Select(i => new Vector2(f[i * 2], f[i * 2 + 1])).ToArray();
        }
        set => SetChannel(VertexAttribute.TexCoord0, value?.SelectMany(v => new[] { v.x, v.y }).ToArray(), 2);
    }

    /// <summary>The indices of every triangle sub-mesh, base vertex added. Setting them makes one
    /// sub-mesh of them all, in the current index format, and recalculates the bounds, as Unity.</summary>
    public int[] triangles
    {
        get => _subMeshes.Where(d => d.topology == MeshTopology.Triangles).SelectMany(d =>
            Enumerable.Range(d.indexStart, Math.Max(0, Math.Min(d.indexCount, IndexCount - d.indexStart)))
                .Select(i => IndexAt(i) + d.baseVertex)).ToArray();
        set
        {
            value ??= Array.Empty<int>();
            _indices = Pack(value, _indexFormat);
            _subMeshes = new[] { new SubMeshDescriptor(0, value.Length) };
            RecalculateBounds();
        }
    }

    public int subMeshCount
    {
        get => _subMeshes.Length;
        set => Array.Resize(ref _subMeshes, value);
    }

    /// <summary>Changing it converts the indices.</summary>
    public IndexFormat indexFormat
    {
        get => _indexFormat;
        set => _indices = Pack(Indices(), _indexFormat = value);
    }

    public int vertexBufferCount => _streams.Length;

    public int GetVertexBufferStride(int stream) => stream >= 0 && stream < _strides.Length ? _strides[stream] : 0;

    public VertexAttributeDescriptor[] GetVertexAttributes() => (VertexAttributeDescriptor[])_attrs.Clone();

    /// <summary>The attribute's byte offset within its stream, or -1 when the mesh has none.</summary>
    public int GetVertexAttributeOffset(VertexAttribute attr) => Find(attr) is int i && i >= 0 ? _offsets[i] : -1;

    public SubMeshDescriptor GetSubMesh(int index) => _subMeshes[index];

    /// <summary>Sets one sub-mesh. The mesh's own bounds are left as they are.</summary>
    public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        => _subMeshes[index] = desc;

    /// <summary>The bounds of all vertices.</summary>
    public void RecalculateBounds()
    {
        Vector3[] p = vertices;
        _bounds = p.Length == 0 ? default : new Bounds(p[0], Vector3.zero);
        foreach (var v in p) _bounds.Encapsulate(v);
    }

    /// <summary>Each vertex's normal is the area-weighted mean of its triangles' normals, a triangle's
    /// front being the side from which it runs clockwise.</summary>
    public void RecalculateNormals()
    {
        Vector3[] p = vertices; int[] t = triangles;
        var n = new Vector3[p.Length];
        for (int i = 0; i + 2 < t.Length; i += 3)
        {
            Vector3 face = Vector3.Cross(p[t[i + 1]] - p[t[i]], p[t[i + 2]] - p[t[i]]);
            n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
        }
        for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
        normals = n;
    }

    /// <summary>Tangents from the normals and the first UV set: xyz along +u, w the sign that makes
    /// cross(normal, tangent) * w run along +v.</summary>
    public void RecalculateTangents()
    {
        Vector3[] p = vertices, n = normals; Vector2[] u = uv; int[] t = triangles;
        if (n.Length != p.Length) n = new Vector3[p.Length];
        if (u.Length != p.Length) u = new Vector2[p.Length];
        var su = new Vector3[p.Length]; var sv = new Vector3[p.Length];
        for (int i = 0; i + 2 < t.Length; i += 3)
        {
            int a = t[i], b = t[i + 1], c = t[i + 2];
            Vector3 e1 = p[b] - p[a], e2 = p[c] - p[a];
            float du1 = u[b].x - u[a].x, dv1 = u[b].y - u[a].y, du2 = u[c].x - u[a].x, dv2 = u[c].y - u[a].y;
            float r = du1 * dv2 - du2 * dv1;
            if (Math.Abs(r) < 1e-20f) continue;
            Vector3 alongU = (e1 * dv2 - e2 * dv1) / r, alongV = (e2 * du1 - e1 * du2) / r;
            su[a] += alongU; su[b] += alongU; su[c] += alongU; sv[a] += alongV; sv[b] += alongV; sv[c] += alongV;
        }
        var f = new float[p.Length * 4];
        for (int v = 0; v < p.Length; v++)
        {
            Vector3 tan = (su[v] - n[v] * Vector3.Dot(n[v], su[v])).normalized;
            if (tan == Vector3.zero) tan = Vector3.Cross(n[v], Math.Abs(n[v].x) < 0.9f ? Vector3.right : Vector3.up).normalized;
            f[v * 4] = tan.x; f[v * 4 + 1] = tan.y; f[v * 4 + 2] = tan.z;
            f[v * 4 + 3] = Vector3.Dot(Vector3.Cross(n[v], tan), sv[v]) < 0f ? -1f : 1f;
        }
        Write(VertexAttribute.Tangent, 4, f, p.Length);
    }

    /// <summary>Sets the vertex count and layout. Attributes kept with the same format and dimension
    /// keep their data (up to the new count); everything else starts at zero.</summary>
    public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
    {
        var (attrs, offsets, strides) = MeshBytes.Layout(attributes);
        var data = new byte[strides.Length][];
        for (int s = 0; s < data.Length; s++) data[s] = new byte[vertexCount * strides[s]];
        for (int i = 0; i < attrs.Length; i++)
        {
            int old = Find(attrs[i].attribute), ns = attrs[i].stream;
            if (old < 0 || _attrs[old].format != attrs[i].format || _attrs[old].dimension != attrs[i].dimension) continue;
            int size = MeshBytes.Size(attrs[i].format) * attrs[i].dimension, os = _attrs[old].stream;
            for (int v = 0; v < Math.Min(vertexCount, _vertexCount); v++)
                Buffer.BlockCopy(_streams[os], v * _strides[os] + _offsets[old], data[ns], v * strides[ns] + offsets[i], size);
        }
        (_attrs, _offsets, _strides, _streams, _vertexCount) = (attrs, offsets, strides, data, vertexCount);
    }

    /// <summary>Sets the index count and format; the indices that still fit are kept.</summary>
    public void SetIndexBufferParams(int indexCount, IndexFormat format)
    {
        int[] kept = Indices();
        Array.Resize(ref kept, indexCount);
        _indices = Pack(kept, _indexFormat = format);
    }

    /// <summary>Copies count elements of elemSize bytes from data, from element dataStart, into the
    /// stream from element meshBufferStart (both counted in elemSize), as SetVertexBufferData.</summary>
    public void InternalSetVertexBufferDataFromArray(int stream, Il2CppSystem.Array data, int dataStart,
        int meshBufferStart, int count, int elemSize, MeshUpdateFlags flags)
        => MeshBytes.CopyIn(data, dataStart, meshBufferStart, count, elemSize, _streams[stream]);

    /// <summary>As the vertex call, into the index buffer.</summary>
    public void InternalSetIndexBufferDataFromArray(Il2CppSystem.Array data, int dataStart, int meshBufferStart,
        int count, int elemSize, MeshUpdateFlags flags)
        => MeshBytes.CopyIn(data, dataStart, meshBufferStart, count, elemSize, _indices);

    /// <summary>A copy of one vertex stream: vertexCount elements of the stream's stride.</summary>
    public GraphicsBuffer GetVertexBuffer(int index)
        => new GraphicsBuffer((byte[])_streams[index].Clone(), _vertexCount, _strides[index]);

    /// <summary>A copy of the index buffer: elements of 2 or 4 bytes, by the index format.</summary>
    public GraphicsBuffer GetIndexBuffer() => new GraphicsBuffer((byte[])_indices.Clone(), IndexCount, IndexSize);

    /// <summary>Sends the mesh to the GPU: nothing to do here.</summary>
    public void UploadMeshData(bool markNoLongerReadable) { }

    private int IndexSize => _indexFormat == IndexFormat.UInt32 ? 4 : 2;
    private int IndexCount => _indices.Length / IndexSize;
    private int IndexAt(int i)
        => _indexFormat == IndexFormat.UInt32 ? BitConverter.ToInt32(_indices, i * 4) : BitConverter.ToUInt16(_indices, i * 2);

    private int[] Indices() => Enumerable.Range(0, IndexCount).Select(IndexAt).ToArray();

    private static byte[] Pack(int[] indices, IndexFormat format)
    {
        bool wide = format == IndexFormat.UInt32;
        var b = new byte[indices.Length * (wide ? 4 : 2)];
        for (int i = 0; i < indices.Length; i++)
            if (wide) BitConverter.TryWriteBytes(b.AsSpan(i * 4), indices[i]);
            else BitConverter.TryWriteBytes(b.AsSpan(i * 2), (ushort)indices[i]);
        return b;
    }

    private int Find(VertexAttribute a) => Array.FindIndex(_attrs, d => d.attribute == a);

    // An attribute's values as dim floats a vertex, converted from its format; empty when absent.
    private float[] Read(VertexAttribute a, int dim)
    {
        int i = Find(a);
        if (i < 0) return Array.Empty<float>();
        var d = _attrs[i];
        int size = MeshBytes.Size(d.format), stride = _strides[d.stream];
        var r = new float[_vertexCount * dim];
        for (int v = 0; v < _vertexCount; v++)
            for (int c = 0; c < Math.Min(dim, d.dimension); c++)
                r[v * dim + c] = MeshBytes.Read(_streams[d.stream], v * stride + _offsets[i] + c * size, d.format);
        return r;
    }

    // Sets an attribute from dim floats a vertex, as Float32 in its stream (0 if it is new), for
    // count vertices, which becomes the vertex count. Null values remove the attribute.
    private void Write(VertexAttribute a, int dim, float[] values, int count)
    {
        int i = Find(a);
        var attrs = new List<VertexAttributeDescriptor>(_attrs);
        if (i >= 0) attrs.RemoveAt(i);
        if (values != null)
            attrs.Add(new VertexAttributeDescriptor(a, VertexAttributeFormat.Float32, dim, i >= 0 ? _attrs[i].stream : 0));
        SetVertexBufferParams(count, attrs.ToArray());
        if (values == null) return;
        i = Find(a);
        int stride = _strides[_attrs[i].stream];
        for (int v = 0; v < count; v++)
            Buffer.BlockCopy(values, v * dim * 4, _streams[_attrs[i].stream], v * stride + _offsets[i], dim * 4);
    }

    // A per-vertex channel besides positions: null or empty removes it.
    private void SetChannel(VertexAttribute a, float[] values, int dim)
    {
        int count = values == null ? 0 : values.Length / dim;
        if (count == 0) { if (Find(a) >= 0) Write(a, dim, null, _vertexCount); }
        else Write(a, dim, values, count);
    }

    private static float[] Flat(Vector3[] v) => v?.SelectMany(p => new[] { p.x, p.y, p.z }).ToArray();

    private Vector3[] Vectors(VertexAttribute a)
    {
        float[] f = Read(a, 3);
        return Enumerable.Range(0, f.Length / 3).Select(i => new Vector3(f[i * 3], f[i * 3 + 1], f[i * 3 + 2])).ToArray();
    }
}
