// Stand-in for UnityEngine.Rendering's AsyncGPUReadback, not the real engine: a read-back that is
// done at once, its bytes copied into unmanaged memory that is never freed (a small leak, kept so
// that the pointer stays good for as long as anyone holds it).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine.Rendering;

public static class AsyncGPUReadback
{
    /// <summary>Reads the whole buffer back; a released buffer gives a request with an error.</summary>
    public static AsyncGPUReadbackRequest Request(GraphicsBuffer src)
    {
        byte[] data = src?.Data;
        if (data == null) return new AsyncGPUReadbackRequest(IntPtr.Zero, true);
        IntPtr memory = Marshal.AllocHGlobal(Math.Max(1, data.Length));
        Marshal.Copy(data, 0, memory, data.Length);
        return new AsyncGPUReadbackRequest(memory, false);
    }
}

public struct AsyncGPUReadbackRequest
{
    private readonly IntPtr _data;

    internal AsyncGPUReadbackRequest(IntPtr data, bool error)
    {
        _data = data;
        hasError = error;
    }

    public bool hasError { get; }

    /// <summary>Returns at once: the read-back is already done.</summary>
    public void WaitForCompletion() { }

    /// <summary>A pointer to the layer's bytes in unmanaged memory.</summary>
    public IntPtr GetDataRaw(int layer)
        => hasError ? throw new InvalidOperationException("Cannot access the data as it is not available") : _data;
}
