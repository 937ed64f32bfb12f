// Stand-in for the game's streaming of world objects near the player, not the game's code: each
// inactive child of the object it sits on is loaded (switched on) once the local player comes within
// the load distance, and Loaded tells it.
using TheForest.Utils;
using UnityEngine;

namespace Sons.Environment;

public class ProximityStreamer : MonoBehaviour
{
    public float _loadDistance = 80f;

    private void Update()
    {
        var player = LocalPlayer.Transform;
        if (player == null) return;
        foreach (Transform child in transform)
            if (!child.gameObject.activeSelf && Vector3.Distance(child.position, player.position) <= _loadDistance)
            {
                child.gameObject.SetActive(true);
                Loaded(child.gameObject);
            }
    }

    /// <summary>Called by the game each time it has loaded an object near the player.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Loaded(GameObject item) { }
}
