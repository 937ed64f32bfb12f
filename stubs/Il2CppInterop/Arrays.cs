// Stand-in for Il2CppInterop.Runtime.InteropTypes.Arrays, not the real library: arrays that a
// game's field or call hands over, backed by a managed array.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public abstract class Il2CppArrayBase : Il2CppObjectBase
{
    internal abstract System.Array Data { get; }
}

public class Il2CppArrayBase<T> : Il2CppArrayBase
{
    private readonly T[] _items;
    public Il2CppArrayBase(T[] items) { _items = items; }
    internal override System.Array Data => _items;
    public int Length => _items.Length;
    public T this[int i] { get => _items[i]; set => _items[i] = value; }
}

public class Il2CppReferenceArray<T> : Il2CppArrayBase<T> where T : Il2CppObjectBase
{
    public Il2CppReferenceArray(T[] items) : base(items) { }
    public static implicit operator Il2CppReferenceArray<T>(T[] items) => items == null ? null : new Il2CppReferenceArray<T>(items);
}

public class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : unmanaged
{
    public Il2CppStructArray(T[] items) : base(items) { }
}
