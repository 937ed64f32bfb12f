// Stand-in for FMOD Studio's C# API (namespace FMOD.Studio, fmod_studio.cs), not the real library:
// descriptions and instances refer to the events and Sounds of the stand-in FMOD_StudioSystem.
// default(EventDescription) and default(EventInstance) are invalid, as a null handle is in FMOD.
using System;

namespace FMOD.Studio;

public enum STOP_MODE : int { ALLOWFADEOUT, IMMEDIATE }

public enum PLAYBACK_STATE : int { PLAYING = 0, STOPPED = 2 }

public enum EVENT_PROPERTY : int { MINIMUM_DISTANCE = 3, MAXIMUM_DISTANCE = 4 }

[Flags]
public enum PARAMETER_FLAGS : uint
{
    READONLY = 0x1,
    AUTOMATIC = 0x2,
    GLOBAL = 0x4,
}

/// <summary>Names one parameter of one event (here: data2 = its index).</summary>
public struct PARAMETER_ID
{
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

/// <summary>A loaded event (FMOD_StudioSystem.GetEventDescription).</summary>
public struct EventDescription
{
    internal FMOD_StudioSystem.Event Event;

    public bool isValid() => Event != null;

    public RESULT createInstance(out EventInstance instance)
    {
        instance = new EventInstance { Sound = new FMOD_StudioSystem.Sound(Event) };
        return RESULT.OK;
    }

    public RESULT is3D(out bool is3D)
    {
        is3D = Event.Is3D;
        return RESULT.OK;
    }

    public RESULT getParameterDescriptionCount(out int count)
    {
        count = Event.Parameters.Length;
        return RESULT.OK;
    }

    public RESULT getParameterDescriptionByIndex(int index, out PARAMETER_DESCRIPTION parameter)
    {
        parameter = Event.Parameters[index];
        return RESULT.OK;
    }

    public RESULT getMinimumDistance(out float distance)
    {
        distance = Event.MinDistance;
        return RESULT.OK;
    }

    public RESULT getMaximumDistance(out float distance)
    {
        distance = Event.MaxDistance;
        return RESULT.OK;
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

    public RESULT start() => Do(s => s.State = PLAYBACK_STATE.PLAYING);

    /// <summary>STOPPED at once, also with ALLOWFADEOUT (the stand-in has no fade-out).</summary>
    public RESULT stop(STOP_MODE mode) => Do(s => s.State = PLAYBACK_STATE.STOPPED);

    public RESULT release() => Do(s => s.Release());

    public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Do(s => s.Attributes = attributes);

    public RESULT setVolume(float volume) => Do(s => s.Volume = volume);

    /// <summary>The stand-in plays nothing, so pitch and parameters change no sound and are not kept.</summary>
    public RESULT setPitch(float pitch) => Do(_ => { });

    public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false) => Do(_ => { });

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
