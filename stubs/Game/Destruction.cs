// Stand-in for the game's trees, buildings and breakable things (Sons.Gameplay.TreeCutting,
// Sons.Crafting.Structures, Sons.Gameplay.BreakableObject) and the weapons and breaker on a
// vehicle, not the game's code: a tree falls when cut, a building piece loses health where it is
// hit and goes at none, a breakable thing breaks.
using UnityEngine;

public enum ImpactType { Normal, Explosion }

/// <summary>A damage zone's weapon: what it does to creatures and players it hits.</summary>
public class MeleeWeapon : MonoBehaviour { public float _damage = 10f; }

/// <summary>A vehicle's bush and sapling breaker.</summary>
public class EnvironmentBreaker : MonoBehaviour { public float _impactDamage = 10f; }

namespace Sons.Gameplay.TreeCutting
{
    /// <summary>A standing tree: cut, it is swapped for a trunk that falls the given way.</summary>
    public class TreeSwapper : MonoBehaviour
    {
        public bool Felled;

        public void InstantCutForceFall(Vector3 direction)
        {
            if (Felled) return;
            Felled = true;
            // The standing tree goes; a trunk lies where it stood, along the direction it fell.
            var trunk = new GameObject(name + " trunk");
            trunk.transform.position = transform.position + Vector3.up * 0.3f + direction.normalized * 4f;
            trunk.transform.rotation = Quaternion.LookRotation(direction.normalized);
            trunk.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 8f);
            trunk.AddComponent<Rigidbody>().mass = 800f;
            trunk.AddComponent<FallingTreeTrunkNetworkProxy>();
            gameObject.SetActive(false);
        }
    }

    /// <summary>A sapling or small tree, cut the same way.</summary>
    public class TreeCutManager : TreeSwapper { }

    public class FallingTreeTrunkNetworkProxy : MonoBehaviour { }
}

namespace Sons.Crafting.Structures
{
    public class ScrewStructureDestruction : MonoBehaviour
    {
        public float Health = 2500f;

        public void ProcessImpact(float damage, ImpactType type, Vector3 point, float radius)
        {
            Health -= damage;
            if (Health <= 0f) Object.Destroy(gameObject);
        }
    }
}

namespace Sons.Gameplay
{
    public class BreakableObject : MonoBehaviour
    {
        public bool Broken;

        /// <summary>Breaks at once: its solid goes, so nothing bumps into it any more.</summary>
        public void BreakImmediate()
        {
            Broken = true;
            foreach (var c in GetComponentsInChildren<Collider>()) c.enabled = false;
        }
    }
}

namespace Sons.Utilities
{
    /// <summary>Destroys its object after a while.</summary>
    public class DestroyAfter : MonoBehaviour
    {
        public float _time = 5f;
        private void Update() { if ((_time -= Time.deltaTime) <= 0f) Object.Destroy(gameObject); }
    }
}
