// Stand-in for UnityEngine's Debug, not the real engine: nothing calls it, only its name is used.
namespace UnityEngine;

public static class Debug
{
}
