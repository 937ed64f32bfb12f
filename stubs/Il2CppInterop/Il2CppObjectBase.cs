// Stand-in for Il2CppInterop.Runtime's object base, not the real library: every wrapped object has
// a pointer, here a number handed out by this class, by which it can be found again.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes;

public class Il2CppObjectBase
{
    private static readonly Dictionary<IntPtr, WeakReference<Il2CppObjectBase>> Live = new();
    private static long _next;

    public IntPtr Pointer { get; }

    protected Il2CppObjectBase() : this(NewPointer()) { }

    /// <summary>The pointer constructor: the object made for a pointer handed out by NewPointer.</summary>
    public Il2CppObjectBase(IntPtr pointer)
    {
        Pointer = pointer;
        lock (Live) Live[pointer] = new WeakReference<Il2CppObjectBase>(this);
    }

    /// <summary>A pointer no object holds yet.</summary>
    public static IntPtr NewPointer() => new IntPtr(System.Threading.Interlocked.Increment(ref _next));

    /// <summary>The object living at a pointer, or null.</summary>
    public static Il2CppObjectBase At(IntPtr pointer)
    {
        lock (Live) return Live.TryGetValue(pointer, out var r) && r.TryGetTarget(out var o) ? o : null;
    }

    public T TryCast<T>() where T : Il2CppObjectBase => this as T;

    public T Cast<T>() where T : Il2CppObjectBase => this as T ?? throw new InvalidCastException($"{GetType().Name} is no {typeof(T).Name}");
}
