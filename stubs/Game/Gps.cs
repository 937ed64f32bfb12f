// Stand-in for the game's GPS map locator (Sons.Gameplay.GPS), not the game's code: a locator shows
// one icon of its icon list, chosen by id.
using Il2CppSystem.Collections.Generic;
using UnityEngine;

namespace Sons.Gameplay.GPS;

public class GPSLocator : MonoBehaviour
{
    public GPSLocatorIcons _locatorIcons;
    public int _currentLocatorIconId;

    /// <summary>The icon shown on the map now, null when the id is not in the list.</summary>
    public GPSLocatorIcons.IconData Shown;

    public bool TrySetIconId(int id)
    {
        foreach (var data in _locatorIcons._iconDataList)
            if (data._id == id) { Shown = data; _currentLocatorIconId = id; return true; }
        return false;
    }
}

/// <summary>The list of icons a locator may show, shared by every locator made from one prefab.</summary>
public class GPSLocatorIcons : Il2CppSystem.Object
{
    public List<IconData> _iconDataList = new();

    public class IconData : Il2CppSystem.Object
    {
        public int _id;
        public bool _allowedCustomGpsChoice = true;
        public Texture2D _icon, _iconOutline;

        public IconData() { }

        public IconData(IconData from)
        {
            _id = from._id;
            _allowedCustomGpsChoice = from._allowedCustomGpsChoice;
            _icon = from._icon;
            _iconOutline = from._iconOutline;
        }
    }
}
