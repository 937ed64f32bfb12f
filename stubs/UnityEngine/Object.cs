// Stand-in for UnityEngine.Object, not the real engine: a named object with an instance id that
// compares equal to null once destroyed, and the engine's Instantiate, Destroy and
// DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

[Flags]
public enum HideFlags
{
    None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
    DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61,
}

public class Object : Il2CppSystem.Object
{
    private static int _nextId;
    private readonly int _id = System.Threading.Interlocked.Increment(ref _nextId);
    internal bool Destroyed;
    private string _name = "";

    public Object() { }
    public Object(IntPtr pointer) : base(pointer) { }

    public virtual string name { get => _name; set => _name = value ?? ""; }
    public HideFlags hideFlags { get; set; }
    public int GetInstanceID() => _id;
    /// <summary>
    /// This uses the short type name, as in "Cube (GameObject)". Unity's Object.ToString gives the
    /// full name, as in "Cube (UnityEngine.GameObject)".
    /// </summary>
    public override string ToString() => $"{name} ({GetType().Name})";

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.Destroyed, bNull = b is null || b.Destroyed;
        if (aNull || bNull) return aNull && bNull;
        return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o != null;
    public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
    public override int GetHashCode() => _id;

    /// <summary>Destroys at the end of the frame, as Unity does.</summary>
    public static void Destroy(Object o)
    {
        if (o != null) Engine.Later.Add(o);
    }

    public static void DestroyImmediate(Object o)
    {
        if (o is null || o.Destroyed) return;
        o.OnDestroyed();
    }

    /// <summary>What destroying does to this kind of object.</summary>
    internal virtual void OnDestroyed() { Destroyed = true; }

    public static void DontDestroyOnLoad(Object o)
    {
        var go = o as GameObject ?? (o as Component)?.gameObject;
        if (go != null) go.transform.root.gameObject.KeptOnLoad = true;
    }

    /// <summary>The components of a type on active objects.</summary>
    public static T[] FindObjectsOfType<T>() where T : Object => System.Linq.Enumerable.ToArray(Engine.All<T>());

    public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        var copy = Instantiate(original, null, false);
        var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
        t.position = position;
        t.rotation = rotation;
        return copy;
    }

    /// <summary>
    /// A copy of a whole hierarchy: every object and component anew, their fields copied, and
    /// references to objects inside the copied hierarchy pointed at their copies.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
    {
        var root = original as GameObject ?? (original as Component)?.gameObject
            ?? throw new ArgumentException("only game objects and components are copied here");
        var map = new Dictionary<Object, Object>();
        var copy = Copy(root, map);
        copy.transform.SetParent(parent, worldPositionStays);
        if (worldPositionStays || parent == null)
        {
            copy.transform.position = root.transform.position;
            copy.transform.rotation = root.transform.rotation;
        }
        foreach (var (from, to) in map)
            if (from is Component c && c is not Transform) CopyFields(c, (Component)to, map);
        copy.name = root.name + "(Clone)";
        copy.Activated();
        return original is GameObject ? (T)(Object)copy : (T)map[original];
    }

    private static GameObject Copy(GameObject from, Dictionary<Object, Object> map)
    {
        var to = new GameObject(from.name) { layer = from.layer, Inactive = !from.activeSelf, hideFlags = from.hideFlags, tag = from.tag };
        map[from] = to;
        map[from.transform] = to.transform;
        to.transform.localPosition = from.transform.localPosition;
        to.transform.localRotation = from.transform.localRotation;
        to.transform.localScale = from.transform.localScale;
        foreach (var c in from.Components)
            if (c is not Transform) map[c] = to.Create(c.GetType(), false);
        foreach (Transform child in from.transform)
            Copy(child.gameObject, map).transform.SetParent(to.transform, false);
        return to;
    }

    // Fields of the component's own classes (below Component), with references into the copy mapped.
    private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
    {
        for (var type = from.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly || f.FieldType.IsValueType || f.FieldType == typeof(string)) f.SetValue(to, Mapped(f.GetValue(from), map));
    }

    private static object Mapped(object value, Dictionary<Object, Object> map)
    {
        switch (value)
        {
            case Object o: return map.TryGetValue(o, out var m) ? m : o;
            case Array a when !a.GetType().GetElementType().IsValueType:
                var arr = (Array)a.Clone();
                for (int i = 0; i < arr.Length; i++) arr.SetValue(Mapped(arr.GetValue(i), map), i);
                return arr;
            case Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppArrayBase ia when ia.GetType().IsGenericType
                && ia.GetType().GetGenericTypeDefinition() == typeof(Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<>):
                return Activator.CreateInstance(ia.GetType(), Mapped(ia.Data, map));
            default:
                var type = value?.GetType();
                if (type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Il2CppSystem.Collections.Generic.List<>))
                {
                    var copy = Activator.CreateInstance(type);
                    foreach (var item in (System.Collections.IEnumerable)value) type.GetMethod("Add").Invoke(copy, new[] { Mapped(item, map) });
                    return copy;
                }
                return value;
        }
    }
}
