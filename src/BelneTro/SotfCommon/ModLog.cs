using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;

// One place for the log of my mods, so that every mod shows and hides extra lines in
// the same way, and so that a situation that continues for a while is written once
// instead of flooding the log.

namespace BelneTro.SotfCommon;

/// <summary>The log of a mod, with one extra level to switch on in the settings.</summary>
internal static class ModLog
{
    private static ManualLogSource _log;
    private static ConfigEntry<bool> _full;

    /// <summary>
    /// Must run before Full, Trace or Changed, which read _full and would otherwise throw.
    /// </summary>
    internal static void Init(ManualLogSource log, ConfigEntry<bool> full)
    {
        _log = log;
        _full = full;
    }

    /// <summary>Whether the "full log" setting is switched on.</summary>
    internal static bool Full { get { return _full.Value; } }

    /// <summary>A line that is written only when the "full log" setting is switched on.</summary>
    internal static void Trace(string message)
    {
        if (_full.Value)
        {
            _log.LogInfo(message);
        }
    }

    /// <summary>
    /// True if a state that is checked on every step is new: what it is and which thing it
    /// belongs to, for example the state of a line for a handle. A step that passes every
    /// frame and every thing, so only when the "full log" setting is switched on, and then
    /// only when something has changed, so that the log shows the sequence and not ten
    /// thousand identical lines.
    /// </summary>
    internal static bool Changed(int id, string what, int state)
    {
        // While the full log is off no state is kept, so switching it on reports the current state
        // of each pair once.
        if (!_full.Value)
        {
            return false;
        }
        // The first state seen for an id and name counts as new.
        if (_state.TryGetValue((id, what), out var prior) && prior == state)
        {
            return false;
        }
        _state[(id, what)] = state;
        return true;
    }

    /// <summary>A line that is written only once per key, for a situation that continues.</summary>
    internal static void Once(string key, string message, LogLevel level = LogLevel.Info)
    {
        // Keys are never removed, so each key is written once for as long as the game runs,
        // whatever the message.
        if (_once.Add(key))
        {
            _log.Log(level, message);
        }
    }

    private static readonly HashSet<string> _once = new();
    private static readonly Dictionary<(int Id, string What), int> _state = new();
}
