// Stand-in for UnityEngine.Resources, not the real engine: every loaded object of a type, those of
// inactive and hidden objects (such as prefabs) included.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object
    {
        var found = new List<T>();
        foreach (var root in Engine.Roots.ToArray())
        {
            if (typeof(T) == typeof(GameObject)) found.AddRange(root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject as T));
            else found.AddRange(root.GetComponentsInChildren<T>(true));
        }
        return found.ToArray();
    }
}
