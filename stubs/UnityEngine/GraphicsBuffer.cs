// Stand-in for UnityEngine's GraphicsBuffer, not the real engine: a "GPU" buffer that a mesh hands
// out, holding a copy of the mesh's bytes at the time it was asked for.
using System;

namespace UnityEngine;

public sealed class GraphicsBuffer
{
    private byte[] _data;

    internal GraphicsBuffer(byte[] data, int count, int stride)
    {
        _data = data;
        this.count = count;
        this.stride = stride;
    }

    /// <summary>The number of elements.</summary>
    public int count { get; }

    /// <summary>The size of one element in bytes.</summary>
    public int stride { get; }

    /// <summary>Frees the buffer; it can no longer be read back.</summary>
    public void Release() => _data = null;

    /// <summary>The bytes, or null once released.</summary>
    internal byte[] Data => _data;
}
