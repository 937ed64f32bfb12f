// The host's part for the stand-in game: it enters a game (the stand-in world), loads the
// plug-in as BepInEx loads it, and runs the engine's frames on commands read from standard input,
// one a line. After each run it prints one line an excavator; the log lines print as they come.
// The commands are listed in README.md.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using Sons.Gameplay;
using Sons.StandIn;
using UnityEngine;

// The game's folder: the plug-in's config in BepInEx/config, the save game in Saves/1.
var game = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "DrivableExcavator-example");
var saves = Path.Combine(game, "Saves", "1");
Paths.SetConfigPath(Path.Combine(game, "BepInEx", "config"));
Console.WriteLine($"config folder: {Paths.ConfigPath}");

// As BepInEx: every BasePlugin with a BepInPlugin attribute in the plug-in's assembly is made and
// loaded.
var mod = Assembly.Load("DrivableExcavator");
BasePlugin plugin = null;
foreach (var type in mod.GetTypes().Where(t => typeof(BasePlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
{
    plugin = (BasePlugin)Activator.CreateInstance(type);
    plugin.Load();
}
World.Enter(saves);

float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
string line;
while ((line = Console.ReadLine()) != null)
{
    var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0 || w[0].StartsWith('#')) continue;
    try
    {
        switch (w[0])
        {
            case "run": Engine.Run(F(w[1])); State(); break;
            case "state": State(); break;
            case "walk": World.WalkTo(F(w[1]), F(w[2])); break;
            case "sit": Console.WriteLine(World.Sit() is int slot && slot >= 0 ? $"sitting in seat {slot}" : "no free seat within reach"); break;
            case "out": World.GetOut(); break;
            case "push": Console.WriteLine(World.Push() ? "pushed the nearest excavator" : "no excavator within reach"); break;
            case "drive": World.Controls(F(w[1]), F(w[2]), w.Contains("brake"), w.Contains("boost")); break;
            case "mouse": World.Mouse(w[1] == "1", w[2] == "1", F(w[3]), F(w[4])); break;
            case "screen": Screen(w[1]); break;
            case "fearoff": foreach (var fear in UnityEngine.Object.FindObjectsOfType<Sons.Ai.Vail.StimuliTypes.ScaryObject>()) if (fear.name == "DrivableExcavatorFear") fear.enabled = false; break;
            case "lobby" when w.Length == 1: foreach (var (from, text) in Sons.Multiplayer.Lobby.Carried) Console.WriteLine($"lobby carried from player {from}: {text}"); break;
            case "lobby" when w[1] == "join": Sons.Multiplayer.Lobby.Join(); Console.WriteLine("in a multiplayer lobby with player 2"); break;
            case "lobby" when w[1] == "client": Sons.Multiplayer.Lobby.Join(host: false); Console.WriteLine("in player 2's multiplayer game, as a client"); break;
            case "lobby" when w[1] == "send": Sons.Multiplayer.Lobby.SendFrom(2, string.Join(' ', w.Skip(2))); break;
            case "set": Set(w[1], string.Join(' ', w.Skip(2))); break;
            case "quit": World.Quit(); Engine.Frame(0.02f); Console.WriteLine("in the menu"); break;
            case "enter": World.Enter(saves); Console.WriteLine("game entered"); break;
            case "save": Sons.Save.SaveGame.Save(); Console.WriteLine($"game saved in {saves}"); break;
            case "exit": return;
            default: Console.WriteLine($"unknown command '{w[0]}' (see README.md)"); break;
        }
    }
    catch (Exception e) when (e is IndexOutOfRangeException or FormatException) { Console.WriteLine($"'{line}': {e.Message}"); }
}

// A setting changed as the settings page changes it: Section.Key value.
void Set(string name, string value)
{
    int dot = name.IndexOf('.');
    ConfigEntryBase entry;
    try { entry = plugin.Config[name[..dot], name[(dot + 1)..]]; }
    catch (Exception) { Console.WriteLine($"no setting '{name}' (Section.Key)"); return; }
    entry.SetSerializedValue(value);
    Console.WriteLine($"[{entry.Definition.Section}] {entry.Definition.Key} = {entry.GetSerializedValue()}");
}

// One line an excavator: where it stands, its heading, speed, cab, boom, arm and bucket angles
// against their rest, and who sits in it.
void State()
{
    Console.WriteLine($"t={Time.time:0.00}s player at {Show(TheForest.Utils.LocalPlayer.Transform?.position)}");
    foreach (var cart in UnityEngine.Object.FindObjectsOfType<GolfCartController>())
    {
        var t = cart.transform;
        var model = t.Find("ExcavatorA");
        string Angle(string part, Func<Vector3, float> pick) =>
            model?.GetComponentsInChildren<Transform>(true).FirstOrDefault(p => p.name == part) is Transform p
                ? $"{pick(World.FromRest(p)) + 0f:0.0}" : "-";
        float Signed(float a) => MathF.Round(a > 180f ? a - 360f : a, 1);
        var seats = string.Join(", ", cart._seatedPlayers.Select((who, i) => who == null ? null : $"{(i == cart.GetDriverSlotIndex() ? "driver" : "seat " + i)}={who}").Where(s => s != null));
        Console.WriteLine($"{cart.name}: at {Show(t.position)} heading {t.eulerAngles.y:0.0} pitch {-Signed(t.eulerAngles.x):0.0} speed {Vector3.Dot(cart._rigidbody.velocity, t.forward):0.00} m/s"
            + $" cab {Angle("ExcavatorAMainExcavatorMeshLOD0", e => Signed(e.y))} boom {Angle("ExcavatorABoomMeshLOD0", e => -Signed(e.x))}"
            + $" arm {Angle("ExcavatorAArmMeshLOD0", e => Signed(e.x))} bucket {Angle("ExcavatorABucketMeshLOD0", e => Signed(e.x))}"
            + $" seats: {(seats.Length > 0 ? seats : "empty")}");
        // the damage zones switched on, by the face they are on, and the frame the right belt shows
        var zones = t.GetComponentsInChildren<MeleeWeapon>().SelectMany(z => z.GetComponents<BoxCollider>()).Where(b => b.enabled).ToArray();
        var belt = model?.GetComponentsInChildren<MeshFilter>().FirstOrDefault(f => f.name == "ExcavatorABottomAMeshLOD0")?.sharedMesh;
        Console.WriteLine($"  damage zones on: front {zones.Count(b => b.center.z > 0)}, back {zones.Count(b => b.center.z < 0)}; right belt shows '{belt?.name}'");
    }
    var sounds = FMOD_StudioSystem.Playing.Select(p => p.Path.Split('/').Last()).Concat(UnityEngine.Object.FindObjectsOfType<FMODUnity.StudioEventEmitter>().Where(e => e.Playing).Select(e => e.EventPath.Split('/').Last()));
    Console.WriteLine($"playing: {string.Join(", ", sounds.GroupBy(n => n).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key))}");
}

// The cab screen's picture of the excavator nearest to the player, as a PPM file (its rows top first).
void Screen(string file)
{
    var at = TheForest.Utils.LocalPlayer.Transform?.position ?? Vector3.zero;
    var quad = UnityEngine.Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name == "DrivableExcavatorScreen").OrderBy(r => Vector3.Distance(r.transform.position, at)).FirstOrDefault();
    if (quad?.sharedMaterial.GetTexture("_MainTex") is not Texture2D texture) { Console.WriteLine("no cab screen"); return; }
    var rgba = texture.GetRawTextureData();
    using var ppm = File.Create(file);
    ppm.Write(System.Text.Encoding.ASCII.GetBytes($"P6 {texture.width} {texture.height} 255\n"));
    for (int y = texture.height - 1; y >= 0; y--)
        for (int x = 0; x < texture.width; x++) ppm.Write(rgba, (y * texture.width + x) * 4, 3);
    Console.WriteLine($"cab screen written to {file}");
}

static string Show(Vector3? v) => v is Vector3 p ? $"({p.x:0.00}, {p.y:0.00}, {p.z:0.00})" : "none (menu)";
