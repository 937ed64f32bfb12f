// Stand-in for FMOD Studio's C# API (namespace FMOD.Studio, fmod_studio.cs), not the real library:
// event descriptions and instances are structs as in FMOD, but instead of native handles they
// refer to the events and instances of the stand-in FMOD_StudioSystem, which records what plays.
// default(EventDescription) and default(EventInstance) are invalid, as a null handle is in FMOD.
using System;

namespace FMOD.Studio;

public enum STOP_MODE : int { ALLOWFADEOUT, IMMEDIATE }

public enum PLAYBACK_STATE : int { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

public enum EVENT_PROPERTY : int
{
    CHANNELPRIORITY,
    SCHEDULE_DELAY,
    SCHEDULE_LOOKAHEAD,
    MINIMUM_DISTANCE,
    MAXIMUM_DISTANCE,
    COOLDOWN,
    MAX,
}

[Flags]
public enum PARAMETER_FLAGS : uint
{
    READONLY = 0x1,
    AUTOMATIC = 0x2,
    GLOBAL = 0x4,
    DISCRETE = 0x8,
    LABELED = 0x10,
}

/// <summary>Names one parameter of one event (here: data1 = the event's number, data2 = its index + 1).</summary>
public struct PARAMETER_ID
{
    public uint data1;
    public uint data2;
}

public struct PARAMETER_DESCRIPTION
{
    public StringWrapper name;
    public PARAMETER_ID id;
    public float minimum;
    public float maximum;
    public float defaultvalue;
    public PARAMETER_FLAGS flags;
}

/// <summary>A loaded event (FMOD_StudioSystem.GetEventDescription); every call on an invalid one gives ERR_INVALID_HANDLE.</summary>
public struct EventDescription
{
    internal FMOD_StudioSystem.Event Event;

    public bool isValid() => Event != null;

    public RESULT createInstance(out EventInstance instance)
    {
        instance = default;
        if (Event == null) return RESULT.ERR_INVALID_HANDLE;
        instance.Sound = FMOD_StudioSystem.Sound.Make(Event);
        return RESULT.OK;
    }

    public RESULT is3D(out bool is3D)
    {
        is3D = Event?.Is3D ?? false;
        return Event == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
    }

    public RESULT getParameterDescriptionCount(out int count)
    {
        count = Event?.Parameters.Length ?? 0;
        return Event == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
    }

    public RESULT getParameterDescriptionByIndex(int index, out PARAMETER_DESCRIPTION parameter)
    {
        parameter = default;
        if (Event == null) return RESULT.ERR_INVALID_HANDLE;
        if (index < 0 || index >= Event.Parameters.Length) return RESULT.ERR_INVALID_PARAM;
        parameter = Event.Parameters[index];
        return RESULT.OK;
    }

    public RESULT getMinimumDistance(out float distance)
    {
        distance = Event?.MinDistance ?? 0f;
        return Event == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
    }

    public RESULT getMaximumDistance(out float distance)
    {
        distance = Event?.MaxDistance ?? 0f;
        return Event == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
    }
}

/// <summary>
/// One playing (or ready) copy of an event. Every call on an invalid or released one gives
/// ERR_INVALID_HANDLE and changes nothing. What it does is kept in its FMOD_StudioSystem.Sound.
/// </summary>
public struct EventInstance
{
    internal FMOD_StudioSystem.Sound Sound;

    public bool isValid() => Sound != null && !Sound.Released;

    /// <summary>PLAYING (again, from the start, if it was playing); counted in Sound.Starts.</summary>
    public RESULT start() => Do(s => { s.State = PLAYBACK_STATE.PLAYING; s.Starts++; });

    /// <summary>STOPPED at once, also with ALLOWFADEOUT (the stand-in has no fade-out).</summary>
    public RESULT stop(STOP_MODE mode) => Do(s => s.State = PLAYBACK_STATE.STOPPED);

    /// <summary>
    /// Frees the instance: invalid from now on. One still playing (a one-shot: start, then
    /// release) is first written to FMOD_StudioSystem.OneShots, as FMOD would play it to its end.
    /// </summary>
    public RESULT release() => Do(s => s.Release());

    public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Do(s => s.Attributes = attributes);

    public RESULT setVolume(float volume) => Do(s => s.Volume = volume);

    public RESULT setPitch(float pitch) => Do(s => s.Pitch = pitch);

    /// <summary>
    /// Sets a game-controlled parameter, clamped to its limits: ERR_EVENT_NOTFOUND for an id
    /// this event does not have, ERR_INVALID_PARAM for a read-only or automatic one.
    /// </summary>
    public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
    {
        if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
        var ps = Sound.Event.Parameters;
        int i = (int)id.data2 - 1;
        if (id.data1 != Sound.Event.Number || i < 0 || i >= ps.Length) return RESULT.ERR_EVENT_NOTFOUND;
        if ((ps[i].flags & (PARAMETER_FLAGS.READONLY | PARAMETER_FLAGS.AUTOMATIC)) != 0) return RESULT.ERR_INVALID_PARAM;
        Sound.Parameters[ps[i].name] = Math.Clamp(value, ps[i].minimum, ps[i].maximum);
        return RESULT.OK;
    }

    public RESULT getPlaybackState(out PLAYBACK_STATE state)
    {
        state = isValid() ? Sound.State : PLAYBACK_STATE.STOPPED;
        return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
    }

    public RESULT getChannelGroup(out ChannelGroup group)
    {
        group = default;
        if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
        group.Sound = Sound;
        return RESULT.OK;
    }

    public RESULT setProperty(EVENT_PROPERTY index, float value) => Do(s => s.Properties[index] = value);

    private RESULT Do(Action<FMOD_StudioSystem.Sound> change)
    {
        if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
        change(Sound);
        return RESULT.OK;
    }
}
