// Stand-in for UnityEngine.GameObject, not the real engine: a named object with a transform,
// components, a layer and an active flag, found by name and searched as Unity searches.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.Injection;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();
    internal bool Inactive;
    internal bool KeptOnLoad;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform(this);
        Components.Add(transform);
        Engine.Roots.Add(this);
    }

    public Transform transform { get; }
    public GameObject gameObject => this;
    public int layer { get; set; }
    public string tag { get; set; } = "Untagged";
    public bool activeSelf => !Inactive;
    public bool activeInHierarchy => !Destroyed && !Inactive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        bool was = activeInHierarchy;
        Inactive = !value;
        if (!was && activeInHierarchy) Activated();
        else if (was && !activeInHierarchy) Deactivated(this);
    }

    // Awake and OnEnable for the scripts of a hierarchy that has just become active.
    internal void Activated()
    {
        if (!activeInHierarchy) return;
        foreach (var b in GetComponentsInChildren<MonoBehaviour>(false)) b.Woken();
    }

    /// <summary>
    /// This sends OnDisable to every script below, including scripts on children that were already
    /// inactive. Unity calls OnDisable only on scripts that were active and enabled.
    /// </summary>
    private static void Deactivated(GameObject go)
    {
        foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true)) Engine.Send(b, "OnDisable");
    }

    /// <summary>Adds a component; a mod type that ClassInjector has not registered cannot be made, as in the game.</summary>
    public T AddComponent<T>() where T : Component => (T)Create(typeof(T), true);

    public Component AddComponent(Type type) => Create(type, true);

    internal Component Create(Type type, bool wake)
    {
        Component c;
        if (type.Assembly != typeof(GameObject).Assembly)
        {
            if (!ClassInjector.IsInjected(type))
                throw new NotSupportedException($"{type.FullName} is not registered in Il2Cpp (ClassInjector.RegisterTypeInIl2Cpp)");
            c = (Component)Activator.CreateInstance(type, Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase.NewPointer());
        }
        else c = (Component)Activator.CreateInstance(type, true);
        c.Attach(this);
        Components.Add(c);
        if (wake && c is MonoBehaviour b && activeInHierarchy) b.Woken();
        return c;
    }

    public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault(c => !((Object)(object)c).Destroyed);
    public T[] GetComponents<T>() where T : class => Components.OfType<T>().Where(c => !((Object)(object)c).Destroyed).ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T GetComponentInParent<T>() where T : class => transform.GetComponentInParent<T>();

    /// <summary>Depth first, this object first, as Unity lists them.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
    {
        var found = new List<T>();
        void Walk(GameObject go)
        {
            if (go.Destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform) Walk(child.gameObject);
        }
        Walk(this);
        return found.ToArray();
    }

    /// <summary>The first active object of that name, as GameObject.Find.</summary>
    public static GameObject Find(string name)
    {
        foreach (var root in Engine.Roots.ToArray())
            foreach (var t in root.GetComponentsInChildren<Transform>(false))
                if (t.name == name) return t.gameObject;
        return null;
    }

    internal override void OnDestroyed()
    {
        foreach (Transform child in transform.Children.ToArray()) child.gameObject.OnDestroyed();
        foreach (var c in Components.ToArray())
        {
            if (c is MonoBehaviour b) Engine.Send(b, "OnDestroy");
            c.Destroyed = true;
        }
        transform.SetParent(null, false);
        Engine.Roots.Remove(this);
        base.OnDestroyed();
    }
}
