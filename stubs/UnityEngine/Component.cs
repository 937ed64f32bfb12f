// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour, not the real engine: a part of a
// game object; scripts get Awake, Start, Update, FixedUpdate, LateUpdate and the trigger messages
// from the engine loop (see Engine).
using System;

namespace UnityEngine;

public class Component : Object
{
    private GameObject _gameObject;

    public Component() { }
    public Component(IntPtr pointer) : base(pointer) { }

    internal void Attach(GameObject go) { _gameObject = go; }

    public GameObject gameObject => _gameObject;
    public virtual Transform transform => _gameObject.transform;
    public override string name { get => _gameObject.name; set => _gameObject.name = value; }

    public T GetComponent<T>() where T : class => _gameObject.GetComponent<T>();
    public T[] GetComponents<T>() where T : class => _gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => _gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => _gameObject.GetComponentsInChildren<T>(includeInactive);

    /// <summary>This object and its parents, the first active one holding a T.</summary>
    public T GetComponentInParent<T>() where T : class
    {
        for (var t = transform; t != null; t = t.parent)
            if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found) return found;
        return null;
    }

    internal override void OnDestroyed()
    {
        _gameObject?.Components.Remove(this);
        if (this is MonoBehaviour b) Engine.Send(b, "OnDestroy");
        base.OnDestroyed();
    }
}

public class Behaviour : Component
{
    public Behaviour() { }
    public Behaviour(IntPtr pointer) : base(pointer) { }
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool Awoken, Started;

    public MonoBehaviour() { }
    public MonoBehaviour(IntPtr pointer) : base(pointer) { }

    internal void Woken()
    {
        if (Awoken) return;
        Awoken = true;
        Engine.Send(this, "Awake");
    }
}
