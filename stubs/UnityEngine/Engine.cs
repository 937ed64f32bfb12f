// Stand-in for Unity's player loop, not the real engine: the host runs frames; each frame starts new
// scripts, runs the fixed physics steps (FixedUpdate, the bodies' motion and the trigger messages
// where collider bounds overlap), then Update and LateUpdate, then the destroys of the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    internal static readonly List<GameObject> Roots = new();
    internal static readonly List<Object> Later = new();
    private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();
    private static Dictionary<(int, int), (Collider A, Collider B)> _touching = new();
    private static float _fixedDebt;

    /// <summary>What the scripts threw, as Unity's console shows it; the loop goes on.</summary>
    public static readonly List<Exception> Errors = new();

    /// <summary>Runs frames of dt seconds until the given time has passed.</summary>
    public static void Run(float seconds, float dt = 0.02f)
    {
        for (float done = 0f; done < seconds - 1e-4f; done += dt) Frame(dt);
    }

    public static void Frame(float dt)
    {
        Input.NextFrame();
        foreach (var b in Scripts())
            if (!b.Started) { b.Woken(); b.Started = true; Send(b, "Start"); }
        _fixedDebt += dt;
        while (_fixedDebt >= Time.fixedDeltaTime - 1e-5f)
        {
            _fixedDebt -= Time.fixedDeltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            Each("FixedUpdate");
            foreach (var body in All<Rigidbody>()) body.Step(Time.fixedDeltaTime);
            Triggers();
        }
        Time.time += dt;
        Time.deltaTime = dt;
        Each("Update");
        Each("LateUpdate");
        foreach (var o in Later.ToArray()) Object.DestroyImmediate(o);
        Later.Clear();
    }

    /// <summary>A scene change: every object not kept with DontDestroyOnLoad is destroyed.</summary>
    public static void LoadScene()
    {
        foreach (var root in Roots.ToArray())
            if (!root.KeptOnLoad) Object.DestroyImmediate(root);
        _touching.Clear();
    }

    /// <summary>Destroys everything and sets the clock back, for a fresh start of the game.</summary>
    public static void Reset()
    {
        foreach (var root in Roots.ToArray()) Object.DestroyImmediate(root);
        Roots.Clear();
        Later.Clear();
        _touching.Clear();
        Physics.Ignored.Clear();
        Errors.Clear();
        Time.time = 0f;
        _fixedDebt = 0f;
    }

    internal static IEnumerable<T> All<T>(bool includeInactive = false) where T : class =>
        Roots.ToArray().SelectMany(r => r.GetComponentsInChildren<T>(includeInactive));

    private static List<MonoBehaviour> Scripts() => All<MonoBehaviour>().Where(b => b.enabled).ToList();

    // A message to every enabled script, each checked as its turn comes.
    private static void Each(string message)
    {
        foreach (var b in Scripts()) if (b.enabled) Send(b, message);
    }

    /// <summary>Calls a script's message method by name, as Unity does, if the script has one.</summary>
    internal static void Send(MonoBehaviour b, string message, params object[] args)
    {
        var key = (b.GetType(), message);
        if (!Messages.TryGetValue(key, out var method))
            Messages[key] = method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (method == null || b.Destroyed) return;
        try { method.Invoke(b, method.GetParameters().Length == 0 ? null : args); }
        catch (TargetInvocationException e)
        {
            Errors.Add(e.InnerException);
            Console.Error.WriteLine($"[Error  :  Unity] {e.InnerException}");
        }
    }

    // Trigger pairs: a trigger and another collider whose bounds overlap, at least one with a body,
    // not the same body, not told to ignore each other.
    private static void Triggers()
    {
        var colliders = All<Collider>().Where(c => c.enabled).Select(c => (C: c, B: c.bounds, R: c.attachedRigidbody)).ToArray();
        var now = new Dictionary<(int, int), (Collider, Collider)>();
        for (int i = 0; i < colliders.Length; i++)
            for (int j = i + 1; j < colliders.Length; j++)
            {
                var (a, ab, ar) = colliders[i];
                var (b, bb, br) = colliders[j];
                if (!(a.isTrigger || b.isTrigger) || (ar is null && br is null) || (ar is not null && ar == br)) continue;
                if (!ab.Intersects(bb) || Physics.GetIgnoreCollision(a, b)) continue;
                int x = a.GetInstanceID(), y = b.GetInstanceID();
                now[x < y ? (x, y) : (y, x)] = (a, b);
            }
        foreach (var (key, (a, b)) in now)
            Tell(a, b, _touching.ContainsKey(key) ? "OnTriggerStay" : "OnTriggerEnter");
        foreach (var (key, (a, b)) in _touching)
            if (!now.ContainsKey(key) && a != null && b != null) Tell(a, b, "OnTriggerExit");
        _touching = now;
    }

    private static void Tell(Collider a, Collider b, string message)
    {
        foreach (var s in a.GetComponents<MonoBehaviour>()) if (s.isActiveAndEnabled) Send(s, message, b);
        foreach (var s in b.GetComponents<MonoBehaviour>()) if (s.isActiveAndEnabled) Send(s, message, a);
    }
}
