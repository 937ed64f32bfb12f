// Stand-in for the Il2CppSystem classes that Il2CppInterop generates from the game's corlib, not the
// real ones: a plain object, an array found by its pointer, and a list.
using System;
using System.Collections;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppSystem
{
    public class Object : Il2CppObjectBase
    {
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }
    }

    /// <summary>An array wrapper made from the pointer of an Il2CppArrayBase: Managed is that array's data.</summary>
    public class Array : Object
    {
        public Array(IntPtr pointer) : base(Il2CppObjectBase.NewPointer())
        {
            Managed = ((Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppArrayBase)At(pointer)).Data;
        }

        public System.Array Managed { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : Il2CppSystem.Object, IEnumerable<T>
    {
        private readonly System.Collections.Generic.List<T> _items = new();
        public void Add(T item) => _items.Add(item);
        public void Clear() => _items.Clear();
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
