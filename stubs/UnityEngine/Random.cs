// Stand-in for UnityEngine's Random, not the real engine: nothing calls it, only its name is used.
namespace UnityEngine;

public static class Random
{
}
