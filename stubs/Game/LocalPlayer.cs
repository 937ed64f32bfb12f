// Stand-in for the game's local player access (TheForest.Utils.LocalPlayer), not the game's code:
// the player of this machine while a game is entered, null in the menu.
using UnityEngine;

namespace TheForest.Utils;

public static class LocalPlayer
{
    public static Transform Transform { get; set; }
}
