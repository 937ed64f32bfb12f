// Stand-in for Il2CppInterop.Runtime.Injection and .Attributes, not the real library: it remembers
// which managed types were registered, so that AddComponent can refuse the others as the game does.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> Registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => Registered.Add(typeof(T));

        /// <summary>Whether a type was registered; used by the engine's AddComponent.</summary>
        public static bool IsInjected(Type type) => Registered.Contains(type);
    }
}

// Kept for the mod's `using Il2CppInterop.Runtime.Attributes;`.
namespace Il2CppInterop.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class HideFromIl2CppAttribute : Attribute { }
}
