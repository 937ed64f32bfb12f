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

    public Il2CppObjectBase(IntPtr pointer)
    {
        Pointer = pointer;
        Live[pointer] = new WeakReference<Il2CppObjectBase>(this);
    }

    /// <summary>A pointer no object holds yet.</summary>
    public static IntPtr NewPointer() => new IntPtr(++_next);

    /// <summary>The object living at a pointer, or null.</summary>
    public static Il2CppObjectBase At(IntPtr pointer) =>
        Live.TryGetValue(pointer, out var r) && r.TryGetTarget(out var o) ? o : null;

    public T TryCast<T>() where T : Il2CppObjectBase => this as T;
}
