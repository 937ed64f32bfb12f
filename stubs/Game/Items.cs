// Stand-in for the game's item database and creatures' fear stimulus (Sons.Items.Core,
// Sons.Ai.Vail), not the game's code: items with a held prefab, some of which carry a ScaryObject,
// the stimulus that creatures keep away from while it is switched on.
using System.Collections.Generic;
using UnityEngine;

namespace Sons.Items.Core
{
    public class ItemData : Il2CppSystem.Object
    {
        public int _id;
        public string _name;
        public Transform _heldPrefab;
    }

    public class ItemDatabaseManager : MonoBehaviour
    {
        public static ItemDatabaseManager _instance;
        public readonly List<ItemData> _items = new();

        /// <summary>Every item of the game, none before the database exists.</summary>
        public static IEnumerable<ItemData> Items => _instance != null ? _instance._items : new List<ItemData>();

        private void Awake() { _instance = this; }
    }
}

namespace Sons.Ai.Vail
{
    public static class StimuliTypes
    {
        /// <summary>Creatures back away from an active, enabled one.</summary>
        public class ScaryObject : MonoBehaviour { }
    }
}
