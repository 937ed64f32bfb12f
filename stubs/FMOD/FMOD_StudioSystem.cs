// Stand-in for the game's FMOD_StudioSystem (Sons of the Forest, global namespace), not the real
// class: the game's hold on FMOD Studio, through which the mod looks up the events the game has
// loaded. A host makes it with Create and fills its bank with AddEvent; each instance the mod makes
// is recorded as a Sound (what plays, with its volume, position and distances).
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD;
using FMOD.Studio;

public class FMOD_StudioSystem
{
    private static FMOD_StudioSystem _instance;
    private static readonly List<Sound> Live = new();
    private readonly Dictionary<string, Event> _bank = new(StringComparer.Ordinal);

    private FMOD_StudioSystem() { }

    /// <summary>False and null until the host has called Create. logWarning is ignored.</summary>
    public static bool TryGetInstance(out FMOD_StudioSystem system, bool logWarning)
    {
        system = _instance;
        return system != null;
    }

    public static FMOD_StudioSystem Create() => _instance = new FMOD_StudioSystem();

    /// <summary>No system any more; every instance released, Listener at 0.</summary>
    public static void Reset()
    {
        _instance = null;
        foreach (var s in Live) s.Released = true;
        Live.Clear();
        Listener = default;
    }

    /// <summary>Loads an event: path as in FMOD ("event:/..."); distances are the event's own falloff.</summary>
    public void AddEvent(string path, bool is3D, float minDistance, float maxDistance,
                         params (string name, float min, float max, float defaultValue, PARAMETER_FLAGS flags)[] parameters)
    {
        _bank[path] = new Event
        {
            Path = path,
            Is3D = is3D,
            MinDistance = minDistance,
            MaxDistance = maxDistance,
            Parameters = parameters.Select((p, i) => new PARAMETER_DESCRIPTION
            {
                name = new StringWrapper(p.name),
                id = new PARAMETER_ID { data2 = (uint)i },
                minimum = p.min,
                maximum = p.max,
                defaultvalue = p.defaultValue,
                flags = p.flags,
            }).ToArray(),
        };
    }

    /// <summary>The loaded event of that path; an invalid description if none. logWarning is ignored.</summary>
    public EventDescription GetEventDescription(string path, bool logWarning)
    {
        var d = default(EventDescription);
        if (path != null && _bank.TryGetValue(path, out var e)) d.Event = e;
        return d;
    }

    /// <summary>Where the player's ears are, for the falloff of 3D sounds (see Sound.Audibility): put each frame where the player's camera is by its StudioListener.</summary>
    public static VECTOR Listener;

    /// <summary>The instances playing now (started, not stopped, not released).</summary>
    public static IReadOnlyList<Sound> Playing => Live.Where(s => s.State == PLAYBACK_STATE.PLAYING).ToArray();

    internal sealed class Event
    {
        internal string Path;
        internal bool Is3D;
        internal float MinDistance, MaxDistance;
        internal PARAMETER_DESCRIPTION[] Parameters;
    }

    /// <summary>What one event instance was told: the record behind an EventInstance.</summary>
    public sealed class Sound
    {
        internal readonly Event Event;

        internal Sound(Event e)
        {
            Event = e;
            Live.Add(this);
        }

        public string Path => Event.Path;
        /// <summary>STOPPED when made, PLAYING after start, STOPPED after stop (also a fade-out stop).</summary>
        public PLAYBACK_STATE State { get; internal set; } = PLAYBACK_STATE.STOPPED;
        public float Volume { get; internal set; } = 1f;
        public ATTRIBUTES_3D Attributes { get; internal set; }
        /// <summary>The properties set with setProperty (the distances).</summary>
        public Dictionary<EVENT_PROPERTY, float> Properties { get; } = new();
        /// <summary>True after release: its EventInstance is invalid.</summary>
        public bool Released { get; internal set; }

        /// <summary>
        /// 0 unless playing; else Volume, times for a 3D event a falloff by its distance d to
        /// Listener: 1 up to the minimum distance, 0 from the maximum, linear between
        /// (MINIMUM_/MAXIMUM_DISTANCE properties if set, else the event's).
        /// </summary>
        public float Audibility
        {
            get
            {
                if (State != PLAYBACK_STATE.PLAYING) return 0f;
                if (!Event.Is3D) return Volume;
                float min = Properties.TryGetValue(EVENT_PROPERTY.MINIMUM_DISTANCE, out var a) ? a : Event.MinDistance;
                float max = Properties.TryGetValue(EVENT_PROPERTY.MAXIMUM_DISTANCE, out var b) ? b : Event.MaxDistance;
                var p = Attributes.position;
                float dx = p.x - Listener.x, dy = p.y - Listener.y, dz = p.z - Listener.z;
                float d = MathF.Sqrt(dx * dx + dy * dy + dz * dz);
                float near = d <= min ? 1f : d >= max ? 0f : 1f - (d - min) / (max - min);
                return Volume * near;
            }
        }

        internal void Release()
        {
            Released = true;
            Live.Remove(this);
        }
    }
}
