using System;
using System.Collections.Generic;
using BelneTro.SotfCommon;
using BepInEx;
using BepInEx.Logging;
using FMOD.Studio;
using FMODUnity;
using HarmonyLib;
using TheForest.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace DrivableExcavator;

// The machine talks. Loops start and end with its state and are placed at
// the machine itself; how loud they are is judged by how near the local
// player is.
//
// Three loops, by when they play:
//   - engine: while somebody is at the machine, it drives, or its parts move
//   - tracks: while it drives, by how fast
//   - hydraulics: while its parts move and briefly after, ramping up
//
// A loop that throws stops itself until its setting changes, said once; a
// path the game has not loaded is silent, said once. A problem with a sound
// never reaches the machine or the drive.
internal sealed class Sounds
{
    private readonly Loop _engine = new Loop(
        "engine", () => Plugin.EngineSound.Value);
    private readonly Loop _tracks = new Loop(
        "tracks", () => Plugin.TrackSound.Value);
    private readonly Loop _hydraulics = new Loop(
        "electric drive", () => Plugin.HydraulicSound.Value);

    private bool _partsWere;

    // How long nothing has been moving: the hydraulics run until it passes
    // SoundStopDelay
    private float _still = float.MaxValue;

    // How long the hydraulics have been running: their ramp up
    private float _moving;

    // Paths reported as missing this run, so each is written only once
    private static readonly HashSet<string> Missing = new HashSet<string>();

    // How one loop lives: its path comes from its setting, its parameters
    // follow its level, and its level is measured under full logging.
    private sealed class Loop
    {
        private readonly string _role;
        private readonly Func<string> _setting;
        private readonly List<(PARAMETER_ID Id, float MinValue, float MaxValue)>
            _parameters = new List<(PARAMETER_ID, float, float)>();
        private string _path, _controls;
        private EventInstance _instance;
        private bool _made, _playing, _broken, _spatial, _meterFailed;
        private float _peak = -80f, _nextMeter, _playedSeconds;

        internal Loop(string role, Func<string> setting)
        {
            _role = role;
            _setting = setting;
        }

        // Every failure stops THIS loop: said once, the setting can be
        // changed and the loop tried again, and nothing of it reaches another
        // sound or the machine.
        internal void Run(Transform at, bool on, float volume, float near,
                          float pitch, float level, float dt)
        {
            try {
                string path = _setting();
                // A changed path or a changed SoundLevelControls remakes the instance, because
                // Make reads both, and it lifts a stop after a failure so the loop is tried again.
                if (path != _path || _controls != Plugin.SoundLevelControls.Value) {
                    Release();
                    _broken = false;
                    _path = path;
                    _controls = Plugin.SoundLevelControls.Value;
                }

                if (_broken) return;

                // The instance is kept after a fade-out stop, so switching back on starts the same
                // one without looking the path up again.
                if (!on || String.IsNullOrWhiteSpace(path)) {
                    if (_playing) { _instance.stop(STOP_MODE.ALLOWFADEOUT); _playing = false; }
                    return;
                }

                // Make sets _made as soon as FMOD is there, so a path that is not found is looked
                // up once, not every tick; until then _instance stays invalid and this returns.
                if (!_made && !Make(path)) return;
                if (!_instance.isValid()) return;

                _instance.set3DAttributes(at.To3DAttributes());
                // a 3D instance is faded by FMOD's own falloff, so `near` is only applied to a 2D
                // one
                _instance.setVolume(_spatial ? volume : volume * near);
                _instance.setPitch(pitch);
                // the asset's own parameters between their own limits
                foreach (var p in _parameters) {
                    // e.g. limits 0..100 at level 0.3 give 30
                    _instance.setParameterByID(p.Id,
                                        p.MinValue + (p.MaxValue - p.MinValue)
                                        * Mathf.Clamp01(level));
                }

                _instance.getPlaybackState(out var state);
                // An instance still fading out is left to finish; once STOPPED it is started again
                // on a later tick.
                if (state == PLAYBACK_STATE.STOPPED) _instance.start();
                _playing = true;

                if (ModLog.Full) Meter(dt);
            }
            catch (Exception e) {
                // a loop that cannot play stops itself, the failure is
                // written once
                _broken = true;
                Failed(_path, "(" + _role + ") failed, silent on this "
                     + "excavator until its setting changes (written once)", e);
                // The release has its own guard, so a second failure is written but never leaves
                // the loop.
                try { Release(); }
                catch (Exception f) {
                    Failed(_path, "(" + _role + ") could not be stopped", f);
                }
            }
        }

        // nothing plays when a path is not among the sounds the game has
        // loaded
        private bool Make(string path)
        {
            if (!FMOD_StudioSystem.TryGetInstance(out var fmod, false)
                || fmod == null) return false;

            _made = true;
            var d = fmod.GetEventDescription(path, false);
            if (!d.isValid() || d.createInstance(out _instance) != FMOD.RESULT.OK) {
                NotFound(path);
                return false;
            }

            d.is3D(out _spatial);

            _parameters.Clear();
            var controls = new List<string>();
            d.getParameterDescriptionCount(out int controlCount);
            for (int c = 0; c < controlCount; c++) {
                if (d.getParameterDescriptionByIndex(c, out var parameter) != FMOD.RESULT.OK) continue;
                string name = parameter.name;
                // read-only, automatic and global parameters are not set on the instance, so they
                // never follow the movement
                bool followed = (parameter.flags & (PARAMETER_FLAGS.READONLY
                                                    | PARAMETER_FLAGS.AUTOMATIC
                                                    | PARAMETER_FLAGS.GLOBAL)) == 0
                                && Logic.SoundLevel.Follows(name,
                                    Plugin.SoundLevelControls.Value);
                if (followed) {
                    _parameters.Add((parameter.id, parameter.minimum, parameter.maximum));
                }
                controls.Add($"{name} {parameter.minimum}..{parameter.maximum}"
                           + $"{(followed ? " (follows the movement)"
                                          : $" (left at the game's {parameter.defaultvalue})")}");
            }

            // the asset's own falloff, read and then replaced by the
            // configured distances
            string falloff = "";
            if (_spatial) {
                d.getMinimumDistance(out float minDistance);
                d.getMaximumDistance(out float maxDistance);
                // placed here because FMOD only takes these as instance properties
                Distances(_instance);
                falloff = $", the game fades it from {minDistance:0.#} to "
                        + $"{maxDistance:0.#} m, set to "
                        + $"{Plugin.SoundFullDistance.Value:0.#} to "
                        + $"{Plugin.HearDistance.Value:0.#} m";
            }

            ModLog.Trace($"Excavator sound '{path}' ({_role}) made ({(
                _spatial ? "3D: placed on the machine" : "2D: the game gives "
                    + "it no position, faded by distance only")}{falloff}); "
                + $"its controls: {(controls.Count == 0 ? "none" : string.Join(", ", controls))}");
            return true;
        }

        // the level, once every quarter second: FMOD's own audibility of the
        // instance, its peak kept. Only under full logging; if it cannot be
        // measured, that is written once.
        private void Meter(float dt)
        {
            if (_meterFailed) return;
            _playedSeconds += dt;
            // seconds played add up every tick; the audibility is only sampled each quarter second
            if (Time.time < _nextMeter) return;
            _nextMeter = Time.time + 0.25f;

            if (_instance.getChannelGroup(out var group) != FMOD.RESULT.OK) return;
            if (group.getAudibility(out var audibility) != FMOD.RESULT.OK) {
                _meterFailed = true;
                ModLog.Trace($"Excavator sound '{_path}': how loud it is "
                           + "cannot be measured (no audibility)");
                return;
            }
            _peak = Mathf.Max(_peak, Logic.SoundLevel.Db(audibility));
        }

        internal string Report()
        {
            if (!ModLog.Full) return _role + " not measured (FullLogging off)";
            if (_playedSeconds <= 0f) return _role + " not played";
            // a loop heard for under a second is not called quiet
            if (_playedSeconds >= 1f && _peak < Plugin.QuietSoundDb.Value) {
                ModLog.Once("quiet " + _role,
                    $"Excavator sound '{_path}' ({_role}) played almost silent: "
                    + $"audibility peak {_peak:0} dB under [Debug] QuietSoundDb "
                    + $"{Plugin.QuietSoundDb.Value:0} dB in "
                    + $"{_playedSeconds:0} s (written once per game)",
                    LogLevel.Warning);
            }
            return $"{_role} audibility peak {_peak:0} dB in {_playedSeconds:0} s";
        }

        /// <summary>
        /// -80 dB is the floor the peak starts from
        /// </summary>
        internal void ResetMeter() { _peak = -80f; _playedSeconds = 0f; }

        // stops at once and lets go
        internal void Release()
        {
            if (_made && _instance.isValid()) { _instance.stop(STOP_MODE.IMMEDIATE); _instance.release(); }
            _instance = default;
            // _broken is kept: only a setting change in Run clears it
            _made = _playing = _meterFailed = false;
            _parameters.Clear();
        }
    }

    // once per tick, from the machine's state: how near the player is, how
    // fast it drives and whether its parts move
    internal void Update(
        Transform at, bool occupied, float speedShare, bool partsMoving,
        float dt)
    {
        float near = Heard(at.position);
        float volume = Plugin.SoundVolume.Value;

        // _still starts at float.MaxValue, so nothing counts as moving before the parts first
        // move, and adding dt to it leaves it at MaxValue
        _still = partsMoving ? 0f : _still + dt;
        // Moving holds on until the parts have been still for SoundStopDelay: at 0.5 s and 50
        // ticks per second, that is 25 still ticks.
        partsMoving = _still < Plugin.SoundStopDelay.Value;
        _moving = partsMoving ? _moving + dt : 0f;
        // The 0.01 floor keeps a zero ramp from dividing by zero; with a 2 s ramp, 0.5 s of
        // movement gives 0.25.
        float inertia = Mathf.Clamp01(
            _moving / Mathf.Max(Plugin.HydraulicRampSeconds.Value, 0.01f));
        // moving parts run the engine at full power whatever the speed
        float power = Mathf.Max(speedShare, partsMoving ? 1f : 0f);
        // with nothing to hear, every loop stops and its fade-out plays
        bool ears = near > 0f && volume > 0f;

        // the engine runs while somebody is at the machine, it drives, or
        // its parts move; the tracks while it drives; the hydraulics while
        // its parts move
        _engine.Run(at, ears && (occupied || speedShare > 0f || partsMoving),
                    volume, near,
                    1f - Plugin.EnginePitchRise.Value * 0.5f
                       + Plugin.EnginePitchRise.Value * power,
                    power, dt);
        // the tracks go from 0.8 pitch and no volume when slow to 1.2 at full speed
        _tracks.Run(at, ears && speedShare > 0f, volume * speedShare, near,
                    0.8f + 0.4f * speedShare, speedShare, dt);
        // the hydraulics ramp from 0.4 to 1 of the volume and from 0.6 to 1.2 pitch
        _hydraulics.Run(at, ears && partsMoving,
                        volume * (0.4f + 0.6f * inertia), near,
                        0.6f + 0.6f * inertia, inertia, dt);

        // when the parts come to rest, the stop sound plays once
        if (_partsWere && !partsMoving) {
            OneShot(Plugin.HydraulicStopSound.Value, at.position);
        }
        _partsWere = partsMoving;
    }

    // every loop stopped at once and let go
    internal void Stop()
    {
        _engine.Release();
        _tracks.Release();
        _hydraulics.Release();
        _partsWere = false;
        // with _still at its maximum, the hydraulics stay off until the parts move again
        _still = float.MaxValue;
    }

    // what each loop was heard at since the last report, then measured anew
    internal string DriveReport()
    {
        string report = $"sounds heard: {_engine.Report()}, "
                      + $"{_tracks.Report()}, {_hydraulics.Report()}";
        _engine.ResetMeter();
        _tracks.ResetMeter();
        _hydraulics.ResetMeter();
        return report;
    }

    private static void Failed(string path, string what, Exception e)
    {
        ModLog.Once("sound failed " + path + " " + what,
            $"Excavator sound '{path}' {what}: {e.GetType().Name}: "
            + $"{e.Message} at {FirstFrame(e)}", LogLevel.Error);
    }

    private static string FirstFrame(Exception e)
    {
        // an exception with no stack trace gives an empty frame
        string at = e.StackTrace ?? "";
        int newLine = at.IndexOf('\n');
        return (newLine < 0 ? at : at.Substring(0, newLine)).Trim();
    }

    // How near the local player is: 1 at the machine, falling linearly to
    // nothing at the distance the sound is heard at, then squared. 0 when
    // there is no local player.
    internal static float Heard(Vector3 at)
    {
        var player = LocalPlayer.Transform;
        if (player == null) return 0f;

        // With HearDistance 40 m, a player 20 m away gives 0.5, squared 0.25; at 40 m and beyond
        // it is 0.
        float near = Mathf.Clamp01(1f - Vector3.Distance(player.position, at)
                                        / Plugin.HearDistance.Value);
        return near * near;
    }

    // a single sound at a place, heard like the loops: nothing when the
    // player is out of reach, and a path the game has not loaded is silent
    internal static void OneShot(string path, Vector3 at)
    {
        if (String.IsNullOrWhiteSpace(path)) return;
        try {
            float near = Heard(at);
            if (near <= 0f || Plugin.SoundVolume.Value <= 0f) return;
            if (!FMOD_StudioSystem.TryGetInstance(out var fmod, false)
                || fmod == null) return;

            var d = fmod.GetEventDescription(path, false);
            if (!d.isValid() || d.createInstance(out var i) != FMOD.RESULT.OK) {
                NotFound(path);
                return;
            }

            d.is3D(out bool spatial);
            i.set3DAttributes(at.To3DAttributes());
            if (spatial) Distances(i);
            // a 3D one-shot uses FMOD's falloff, a 2D one is scaled by `near`
            i.setVolume(Plugin.SoundVolume.Value * (spatial ? 1f : near));
            i.start();
            // released at once; FMOD frees it when it has finished playing
            i.release();
        }
        catch (Exception e) {
            Failed(path, "not played (written once)", e);
        }
    }

    // the configured falloff, set on every instance that is placed
    private static void Distances(EventInstance i)
    {
        i.setProperty(EVENT_PROPERTY.MINIMUM_DISTANCE,
            Mathf.Max(Plugin.SoundFullDistance.Value, 0f));
        // the far distance always stays above the near one: full 10 m with hear 5 m gives 10.1 m
        i.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE,
            Mathf.Max(
                Plugin.HearDistance.Value,
                Plugin.SoundFullDistance.Value + 0.1f));
    }

    // a path that is not among the loaded sounds, written once per path
    private static void NotFound(string path)
    {
        // HashSet.Add is false for a path already written
        if (Missing.Add(path)) {
            Plugin.Logger.LogWarning($"Excavator sound '{path}' is not a sound "
                                   + "the game has loaded: silent (see [Sounds])");
        }
    }
}
