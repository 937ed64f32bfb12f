/*
 * Sets up the DrivableExcavator plugin when BepInEx loads it. Load binds every user setting to a
 * static ConfigEntry field that the rest of the plugin reads directly, then resets a few values
 * that would break the plugin. It next runs one-time upgrades of stored values, each guarded by a
 * marker file in the config folder. Last, it applies the Harmony patches, registers the injected
 * component types with IL2CPP and creates a persistent holder object that carries the Excavators
 * component. The PartLimit properties at the end rebuild each moving part's range and speed from
 * the current setting values every time they are read.
 */
using System;
using System.IO;
using BelneTro.SotfCommon;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using DrivableExcavator.Logic;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;

namespace DrivableExcavator
{
    /// <summary>
    /// The GUID string here is repeated as the Harmony ID in Load and as the start of every marker
    /// file name in the upgrade methods, so it names three separate things.
    /// </summary>
    [BepInPlugin("galteno.sotf.drivableexcavator", "DrivableExcavator", "0.1.31")]
    public class Plugin : BasePlugin
    {
        /// <summary>
        /// The same version text appears as a literal in the BepInPlugin attribute above; this
        /// constant is the one printed in the "loaded" log line.
        /// </summary>
        internal const string Version = "0.1.31";

        /// <summary>
        /// Assigned from BasePlugin.Log as the first step of Load, so any code that reads it before
        /// Load has run sees null.
        /// </summary>
        internal static ManualLogSource Logger;

        /// <summary>
        /// Every ConfigEntry field stays null until Load binds it; other code reads .Value on these
        /// fields, so none of them may be touched before the plugin has loaded.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> ModelCollides;
        internal static ConfigEntry<bool> FullLogging;

        internal static ConfigEntry<bool> MouseWork;
        internal static ConfigEntry<bool> LockCamera;
        internal static ConfigEntry<bool> ScreenOn;

        internal static ConfigEntry<SpeedMode> Speed;
        internal static ConfigEntry<MouseMode> Mouse;
        /// <summary>
        /// The three passenger entries are bound with different defaults (BesideBoom, LeftSide,
        /// RightSide) and share one SettingChanged handler that re-places all passengers.
        /// </summary>
        internal static ConfigEntry<PassengerPlace> Passenger1, Passenger2, Passenger3;

        internal static ConfigEntry<float> RealisticSpeedFactor;
        internal static ConfigEntry<VehicleButton> TurretBoomButton;
        internal static ConfigEntry<VehicleButton> ArmBucketButton;

        /// <summary>
        /// Each part's speed, min and max entries are read together by the Boom, Arm and Bucket
        /// properties at the end of the class; TurretSpeed alone feeds Yaw.
        /// </summary>
        internal static ConfigEntry<float> TurretSpeed, BoomSpeed, BoomMin, BoomMax;
        internal static ConfigEntry<float> ArmSpeed, ArmMin, ArmMax;
        internal static ConfigEntry<float> BucketSpeed, BucketMin, BucketMax;

        /// <summary>
        /// These fields are stored under the keys OffsetX, OffsetY, OffsetZ and Yaw in the Model
        /// section, not under their field names.
        /// </summary>
        internal static ConfigEntry<float> ModelX, ModelY, ModelZ, ModelYaw;
        internal static ConfigEntry<float> SeatX, SeatY, SeatZ;
        internal static ConfigEntry<float> GetOutHeight;
        internal static ConfigEntry<float> ExitMargin, PromptOutside, SideSeatInset;
        internal static ConfigEntry<float> DoorPromptHeight;
        internal static ConfigEntry<float> ScareRetrySeconds;

        internal static ConfigEntry<float> SitHeight;

        internal static ConfigEntry<float> SoundVolume;
        internal static ConfigEntry<float> EnginePitchRise;
        internal static ConfigEntry<float> MouseSpeed;
        internal static ConfigEntry<float> GroundDepth;
        internal static ConfigEntry<float> ArmForce;
        internal static ConfigEntry<float> Grip;
        internal static ConfigEntry<float> PushSeconds;
        internal static ConfigEntry<float> HearDistance;
        internal static ConfigEntry<float> HydraulicRampSeconds;
        internal static ConfigEntry<float> SoundStopDelay;
        internal static ConfigEntry<float> MaxLiftTilt;
        /// <summary>
        /// Screen entries: the file keys are Brightness, RefreshPerSecond, PixelsPerMetre and
        /// Distance in the Screen section, and ScreenOn is the Screen section's Enabled key.
        /// </summary>
        internal static ConfigEntry<float> ScreenBrightness, ScreenRefresh, ScreenScale, ScreenDistance;
        internal static ConfigEntry<float> MouseLockDistance, MouseFullSpeedDistance;
        internal static ConfigEntry<float> SoundFullDistance, QuietSoundDb;
        internal static ConfigEntry<float> SpeedSmoothing;

        internal static ConfigEntry<float> DamageFactor, DestroyMinSpeed;
        internal static ConfigEntry<float> TurnSpeed, WorkMaxSpeed;

        internal static ConfigEntry<float> BuildingDamage, BuildingHitRadius;

        internal static ConfigEntry<float> ContactDepth, ContactAboveGround, TrackDistance;
        internal static ConfigEntry<float> LooseMaxMass;
        /// <summary>
        /// TrackFrames is the only integer setting; its description says a change only counts in
        /// the next game.
        /// </summary>
        internal static ConfigEntry<int> TrackFrames;
        internal static ConfigEntry<bool> TrackAnimation;

        internal static ConfigEntry<bool> Unstoppable;
        internal static ConfigEntry<bool> ScareCreatures;
        internal static ConfigEntry<bool> MapIcon;
        internal static ConfigEntry<bool> HitTrees, HitBuildings, HitBreakables, HitCreatures, HitPlayers;
        internal static ConfigEntry<bool> CartSounds;
        /// <summary>
        /// Each sound entry holds a game event path string, and an empty string means no sound; the
        /// 0.1.22 upgrade compares two of these strings exactly against fixed paths.
        /// </summary>
        internal static ConfigEntry<string> EngineSound, TrackSound, HydraulicSound, HydraulicStopSound, CrashSound;
        internal static ConfigEntry<string> SoundLevelControls;

        /// <summary>
        /// MassFactor is checked in Load and set back to 20 when it is zero or below, before the
        /// 0.1.23 upgrade compares it with 10.
        /// </summary>
        internal static ConfigEntry<float> MassFactor, PowerFactor, Damping, CenterOfMassY;
        internal static ConfigEntry<float> WheelSpread;
        internal static ConfigEntry<float> HandPush, Acceleration, TurnAcceleration, SyncPerSecond, ScanSeconds;

        /// <summary>
        /// The order of steps matters. Settings are bound first, then logging is initialised, then
        /// bad values are reset, then stored values are upgraded, and only then are patches and
        /// components created, so everything that runs later reads settings that are already final.
        /// </summary>
        public override void Load()
        {
            // Set first, so the warnings and the ModLog.Init call further down have a logger to
            // write to.
            Logger = Log;
            // Binds one float setting with a plain description, so the interface reads them one per line.
            ConfigEntry<float> F(string section, string key, float value, string text) =>
                Config.Bind(section, key, value, text);

            // Config.Bind returns the value already stored in the config file for this section and
            // key, or writes the given default when there is none. Entries bound with a
            // ConfigDescription also carry the string "HostDecides" as their tag; entries bound
            // through F or with a plain string carry no tag.
            Enabled = Config.Bind("General", "Enabled", true,
            new ConfigDescription("True = the excavators standing in the world can be driven: walk to the cab door and use the game's sit prompt. False = they stay scenery.", null, "HostDecides"));

            // SpeedMode defaults to Realistic, which the description ties to RealisticSpeedFactor
            // below.
            Speed = Config.Bind("General", "SpeedMode", SpeedMode.Realistic,
                new ConfigDescription("Realistic = slow like a real excavator (see RealisticSpeedFactor). Fun = as fast as the golf cart.", null, "HostDecides"));
            RealisticSpeedFactor = Config.Bind("General", "RealisticSpeedFactor", 0.35f,
                new ConfigDescription("Realistic mode: share of the golf cart's top speed (its pull per tonne stays), 1 = golf cart. Default 0.35 (about 5 m/s). Advised: 0.1 to 1.", null, "HostDecides"));

            // Both work buttons default to vehicle buttons of the game (HandBrake and Boost);
            // holding one takes over steer and accelerate for the parts instead of driving.
            TurretBoomButton = Config.Bind("Controls", "TurretBoomButton", VehicleButton.HandBrake,
                "While driving, hold this vehicle button of the game: steer = turn the cab, accelerate/reverse = raise/lower the boom. The excavator does not drive meanwhile.");
            ArmBucketButton = Config.Bind("Controls", "ArmBucketButton", VehicleButton.Boost,
                "While driving, hold this vehicle button of the game: steer = curl the bucket, accelerate/reverse = move the arm. The excavator does not drive meanwhile.");
            MouseWork = Config.Bind("Controls", "MouseWork", true,
                "True = while driving, hold the left mouse button and move the mouse sideways to turn the cab or up/down to raise/lower the boom; hold the right button and move sideways to curl the bucket or up/down to move the arm. One direction at a time: the first one you move in is kept until you let go. You keep driving meanwhile. False = only the work buttons move them.");
            // MouseMode chooses between the HoldSpeed and FollowMouse behaviours;
            // MouseFullSpeedDistance applies only to HoldSpeed and MouseSpeed only to FollowMouse.
            Mouse = Config.Bind("Controls", "MouseMode", MouseMode.HoldSpeed,
                "Mouse work: HoldSpeed = the further you move the mouse after pressing, the faster the part moves, and it keeps that speed until you let go of the button (move back to slow down). "
                + "FollowMouse = the part follows each mouse movement and stops when the mouse stops (see MouseSpeed). Default HoldSpeed.");
            // Integer literals such as 15 or 250 passed to F convert to float, so these entries
            // are stored as floats like the rest.
            MouseLockDistance = F("Controls", "MouseLockDistance", 15, "Mouse work: how far the mouse moves after the press before the direction is chosen (sideways or up/down, the larger wins), in mouse units (about pixels). Nothing moves before. Default 15. Advised: 5 to 60.");
            MouseFullSpeedDistance = F("Controls", "MouseFullSpeedDistance", 250, "Mouse work, HoldSpeed: how far the mouse moves from the press for the part's full speed ([Parts]), in mouse units (about pixels). Default 250. Advised: 80 to 800.");
            MouseSpeed = F("Controls", "MouseSpeed", 0.05f, "Mouse work, FollowMouse: degrees a part moves per unit of mouse movement; never faster than the part's own speed ([Parts]). Default 0.05. Advised: 0.01 to 0.3.");
            LockCamera = Config.Bind("Controls", "LockCamera", true,
                "True = while you hold a mouse button for mouse work, the camera stays still. False = it turns with the mouse too.");

            TurretSpeed = F("Parts", "TurretSpeed", 25, "How fast the cab turns, degrees per second. Default 25. Advised: 5 to 90.");
            BoomSpeed = F("Parts", "BoomSpeed", 15, "How fast the boom moves, degrees per second. Default 15. Advised: 5 to 60.");
            BoomMin = F("Parts", "BoomMin", -25, "Lowest boom angle from its resting position, degrees. Default -25. Advised: -45 to 0.");
            BoomMax = F("Parts", "BoomMax", 40, "Highest boom angle from its resting position, degrees. Default 40. Advised: 0 to 70.");
            ArmSpeed = F("Parts", "ArmSpeed", 20, "How fast the arm moves, degrees per second. Default 20. Advised: 5 to 60.");
            ArmMin = F("Parts", "ArmMin", -50, "Arm angle limit one way, degrees from rest. Default -50. Advised: -90 to 0.");
            ArmMax = F("Parts", "ArmMax", 60, "Arm angle limit the other way, degrees from rest. Default 60. Advised: 0 to 90.");
            BucketSpeed = F("Parts", "BucketSpeed", 35, "How fast the bucket curls, degrees per second. Default 35. Advised: 10 to 90.");
            BucketMin = F("Parts", "BucketMin", -80, "Bucket angle limit one way, degrees from rest. Default -80. Advised: -120 to 0.");
            BucketMax = F("Parts", "BucketMax", 60, "Bucket angle limit the other way, degrees from rest. Default 60. Advised: 0 to 120.");
            GroundDepth = F("Parts", "GroundDepth", 0.15f,
                "How far the boom, arm and bucket may press into the ground or into something solid that does not move, metres: within it they push the machine, "
                + "deeper moves are refused. Default 0.15. Advised: 0.05 to 0.5.");
            // ArmForce is bound under its current key first, because SettingMove.Move below needs
            // the bound entry to copy the GroundLift value into.
            ArmForce = Config.Bind("Parts", "ArmForce", 20f,
                new ConfigDescription("How hard the boom, arm and bucket can push the whole machine when they press into the ground, a rock, a wall or a tree it cannot break: it lifts, drags back or turns "
                + "instead of the part going through. Metres per second squared on its weight (about 10 = its own weight); holding it up costs nothing more. 0 = they only stop. Default 20. Advised: 0 to 40.", null, "HostDecides"));
            Grip = Config.Bind("Parts", "Grip", 2f,
                new ConfigDescription("How well the boom, arm and bucket hold on what they press, times how hard they press: the machine is dragged or turned with them up to that, then they slide. "
                + "0 = they always slide. Default 2. Advised: 0 to 4.", null, "HostDecides"));
            PushSeconds = Config.Bind("Parts", "PushSeconds", 0.05f, new ConfigDescription(
                "How fast the machine gives way when the boom, arm or bucket presses into something that does not move: the press is undone in about this many seconds. Lower = stiffer. Default 0.05. Advised: 0.02 to 0.3.",
                null, "HostDecides"));
            MaxLiftTilt = Config.Bind("Parts", "MaxLiftTilt", 20f,
                new ConfigDescription("The boom, arm and bucket stop lifting the machine once it leans more than this, degrees, so it never tips over; they still hold it there. Default 20. Advised: 5 to 35.", null, "HostDecides"));

            // Model and Seat both use the keys OffsetX, OffsetY and OffsetZ; BepInEx identifies an
            // entry by section plus key, so they stay separate. Renaming a section or key makes
            // Bind miss the stored value and fall back to the default.
            ModelX = F("Model", "OffsetX", 0, "Moves the excavator model sideways on the vehicle that carries it, metres. Default 0. Advised: -3 to 3.");
            ModelY = F("Model", "OffsetY", 0, "Moves the excavator model up (+) or down (-) on its vehicle, metres; tracks should touch the ground. Default 0. Advised: -2 to 2.");
            ModelZ = F("Model", "OffsetZ", 0, "Moves the excavator model forward (+) or back (-) on its vehicle, metres. Default 0. Advised: -4 to 4.");
            ModelYaw = F("Model", "Yaw", 0, "Turns the excavator model on its vehicle, degrees; 0 = the boom points where it drives. Default 0. Advised: -180 to 180.");
            ModelCollides = Config.Bind("Model", "Collides", true, "True = the excavator's body bumps into the world (trees, rocks). False = only the small vehicle underneath does.");

            // The seat offsets are measured from the middle of the cab and the cab floor height;
            // MigrateSeat later turns a stored OffsetY of 1.6 into 0 once.
            SeatX = F("Seat", "OffsetX", 0, "Moves the driver's seat sideways from the middle of the cab, metres. Default 0. Advised: -1 to 1.");
            SeatY = F("Seat", "OffsetY", 0, "Moves the driver's seat up (+) or down (-) from the cab floor height the mod measures, metres. Default 0. Advised: -1 to 1.");
            SeatZ = F("Seat", "OffsetZ", 0, "Moves the driver's seat forward (+) or back (-) from the middle of the cab, metres. Default 0. Advised: -1 to 1.");
            Passenger1 = Config.Bind("Seat", "Passenger1", PassengerPlace.BesideBoom,
                new ConfigDescription("Where the first passenger sits. BesideBoom = front, next to the boom, facing forward; CabRoof = on the cab roof, facing forward; "
                + "LeftSide / RightSide = on top of the body at the back, facing out; Rear = back edge, facing backwards. Applied at once. Default BesideBoom.", null, "HostDecides"));
            Passenger2 = Config.Bind("Seat", "Passenger2", PassengerPlace.LeftSide,
                new ConfigDescription("Where the second passenger sits. BesideBoom = front, next to the boom, facing forward; CabRoof = on the cab roof, facing forward; "
                + "LeftSide / RightSide = on top of the body at the back, facing out; Rear = back edge, facing backwards. Applied at once. Default LeftSide.", null, "HostDecides"));
            Passenger3 = Config.Bind("Seat", "Passenger3", PassengerPlace.RightSide,
                new ConfigDescription("Where the third passenger sits. BesideBoom = front, next to the boom, facing forward; CabRoof = on the cab roof, facing forward; "
                + "LeftSide / RightSide = on top of the body at the back, facing out; Rear = back edge, facing backwards. Applied at once. Default RightSide.", null, "HostDecides"));
            // The lambda does not use the loop variable, so the three handlers are identical: a
            // change to any passenger entry at runtime calls Excavators.PlacePassengers, which
            // re-seats all three.
            foreach (var place in new[] { Passenger1, Passenger2, Passenger3 })
                place.SettingChanged += (_, _) => Excavators.PlacePassengers();
            SideSeatInset = F("Seat", "SideSeatInset", 0.2f, "Passengers sit this far in from the edge they face, metres, their legs hanging over it. Default 0.2. Advised: 0 to 0.6.");

            SitHeight = F("Seat", "SitHeight", 0.72f, "Height of a seat surface above the seated player's feet point, metres; passengers sit on the edge of the machine at this height (0.72 on the golf cart's own seats). Default 0.72. Advised: 0.5 to 0.9.");
            DoorPromptHeight = F("Seat", "DoorPromptHeight", 0.4f, "The driver's sit prompt stands at the cab door, this high over the cab floor, metres. Default 0.4. Advised: 0 to 1.");
            ExitMargin = F("Seat", "ExitMargin", 0.6f, "Where you climb in from and get out to: this far outside the tracks, metres, on the seat's side. Default 0.6. Advised: 0.3 to 2.");
            GetOutHeight = F("Seat", "GetOutHeight", 0.2f, "Height above the ground where you get out, metres (the game then lets you fall to the ground). Default 0.2. Advised: 0 to 1.");
            PromptOutside = F("Seat", "PromptOutside", 0.2f, "The sit prompts stand this far outside the tracks' edge, metres, at the game's own height. Default 0.2. Advised: 0 to 1.");

            MassFactor = Config.Bind("Physics", "MassFactor", 20f,
                new ConfigDescription("How heavy the excavator is, times the golf cart's weight (1000 kg); its pulling force, brakes and springs grow with it, so its speed stays the same. Default 20. Advised: 1 to 40.", null, "HostDecides"));
            WheelSpread = Config.Bind("Physics", "WheelSpread", 0.85f,
                new ConfigDescription("Where the hidden wheels that carry it stand: 0 = the golf cart's own (1.9 m apart: it rocks on every bump), 1 = the corners of the tracks. Default 0.85. Advised: 0 to 1.", null, "HostDecides"));
            PowerFactor = Config.Bind("Physics", "PowerFactor", 2f,
                new ConfigDescription("Extra pulling force on top of the weight, 1 = as strong for its weight as the golf cart (top speed stays set by SpeedMode). Default 2. Advised: 1 to 5.", null, "HostDecides"));
            Damping = Config.Bind("Physics", "SuspensionDamping", 3f,
                new ConfigDescription("How much the springs hold back bouncing and rocking, times the golf cart's (for its weight). Higher = steadier. Default 3. Advised: 1 to 10.", null, "HostDecides"));
            CenterOfMassY = Config.Bind("Physics", "CenterOfMassY", -1.2f,
                new ConfigDescription("Weight centre height from the golf cart's own, metres; lower = harder to rock or tip. Default -1.2 (under the wheels: it rights itself instead of tipping in turns or over obstacles). Advised: -2 to 0.5.", null, "HostDecides"));
            TurnSpeed = Config.Bind("Physics", "TurnSpeed", 35f,
                new ConfigDescription("Steering turns the excavator like a tracked machine, on the spot too, degrees per second at full steer (added to the golf cart's wheel steering). "
                + "0 = golf cart steering only. Default 35. Advised: 0 to 90.", null, "HostDecides"));
            TurnAcceleration = Config.Bind("Physics", "TurnAcceleration", 70f,
                new ConfigDescription("How fast a turn starts and stops, degrees per second each second: lower = heavier. 0 = at once (as up to 0.1.27). Default 70. Advised: 20 to 300.", null, "HostDecides"));
            Acceleration = Config.Bind("Physics", "Acceleration", 2f,
                new ConfigDescription("How fast it gains speed, metres per second each second, forward or back: lower = heavier. Braking and stopping are not slowed. 0 = as fast as the engine pulls. Default 2. Advised: 0.5 to 6.", null, "HostDecides"));
            HandPush = Config.Bind("Physics", "HandPush", 1f,
                new ConfigDescription("How far a push by hand moves it: 1 = the push a golf cart gets, shared out over the excavator's weight (with MassFactor 20: 0.15 m/s). 0 = pushing does nothing. Default 1. Advised: 0 to 5.", null, "HostDecides"));
            // Only HandPush gets a live handler among the physics entries; a change calls
            // Excavators.Retune, while the other physics values here have no handler.
            HandPush.SettingChanged += (_, _) => Excavators.Retune();
            // Bound in the Controls section even though it sits among the physics entries; the
            // section string, not the position in Load, decides where it appears in the file.
            WorkMaxSpeed = Config.Bind("Controls", "WorkMaxSpeed", 0.5f, "The work buttons move the cab, boom, arm and bucket only below this speed, metres per second; faster, they brake and boost as on the golf cart. Default 0.5. Advised: 0.1 to 2.");

            // Destruction entries use short keys (MinSpeed, Trees, Breakables, Buildings,
            // Creatures, Players), so the field name and the stored key differ.
            DestroyMinSpeed = Config.Bind("Destruction", "MinSpeed", 1f,
                new ConfigDescription("The excavator damages what its tracks run into from this speed on, metres per second. Default 1. Advised: 0.5 to 5.", null, "HostDecides"));
            DamageFactor = Config.Bind("Destruction", "DamageFactor", 5f,
                new ConfigDescription("Damage of a hit, times the golf cart's. Default 5. Advised: 1 to 20.", null, "HostDecides"));
            HitTrees = Config.Bind("Destruction", "Trees", true, new ConfigDescription("True = trees in its way fall over (bushes are always cut, as by the golf cart).", null, "HostDecides"));
            HitBreakables = Config.Bind("Destruction", "Breakables", true, new ConfigDescription("True = stumps, crates and the other things the game lets you break are broken when it runs into them, and it rolls on.", null, "HostDecides"));
            HitBuildings = Config.Bind("Destruction", "Buildings", true, new ConfigDescription("True = buildings in its way are damaged (see BuildingDamage).", null, "HostDecides"));
            BuildingDamage = Config.Bind("Destruction", "BuildingDamage", 1000f,
                new ConfigDescription("Damage to the building pieces each time the tracks run into one. Default 1000. Advised: 50 to 5000.", null, "HostDecides"));
            BuildingHitRadius = Config.Bind("Destruction", "BuildingHitRadius", 1f,
                new ConfigDescription("Radius of each building hit, metres (the game damages the pieces within it). Default 1. Advised: 0.5 to 3.", null, "HostDecides"));
            ContactDepth = Config.Bind("Destruction", "ContactDepth", 0.4f,
                new ConfigDescription("How far around each part of the excavator (tracks, body, cab, boom, arm, bucket) the zone that knocks trees down and hits buildings reaches, metres. Default 0.4. Advised: 0.2 to 1.", null, "HostDecides"));
            ContactAboveGround = Config.Bind("Destruction", "ContactAboveGround", 0.05f,
                new ConfigDescription("That zone starts this high above the ground the vehicle stands on, metres, so low stumps are seen too. Default 0.05. Advised: 0 to 0.5.", null, "HostDecides"));
            Unstoppable = Config.Bind("Destruction", "Unstoppable", true,
                new ConfigDescription("True = what it breaks (trees, stumps, buildings) does not stop it: it rolls through. What the game cannot break (rocks, cliffs) blocks it as usual. False = what it breaks can still stop it.", null, "HostDecides"));
            ScareCreatures = Config.Bind("Creatures", "Scared", true,
                new ConfigDescription("True = enemies keep away from the excavator, as from a held-out skull or cross in the game (they back away within about 7 m). False = they do not mind it.", null, "HostDecides"));
            ScareRetrySeconds = Config.Bind("Creatures", "RetrySeconds", 5f,
                "If the game switches the excavator's scare off, it is switched on again after this many seconds. Default 5. Advised: 1 to 30.");
            CartSounds = Config.Bind("Sounds", "CartSounds", false,
                "True = the golf cart's own motor, wheel and bump sounds play too. False = only the excavator's sounds (the golf cart's reversing beeps stay).");
            EngineSound = Config.Bind("Sounds", "EngineSound", "event:/SotF Events/world_objects/sotf_sfx_prop_generator_diesel_loop",
                "Game sound of the engine, heard while someone is in the cab or the machine works; its pitch rises with speed. Empty = none. Default: the game's diesel generator.");
            TrackSound = Config.Bind("Sounds", "TrackSound", "event:/physics/endgame/mail_trolley_drag",
                "Game sound of the tracks, louder as the excavator rolls faster. Empty = none. Default: the game's rolling metal trolley.");
            HydraulicSound = Config.Bind("Sounds", "HydraulicSound", "event:/SotF Events/KnightV/KnightV_Go",
                "Game sound of the electric drives, heard while the cab, boom, arm or bucket moves; it rises as the movement starts (see RampSeconds). Empty = none. Default: the game's electric unicycle motor.");
            HydraulicStopSound = Config.Bind("Sounds", "HydraulicStopSound", "event:/SotF Events/player sounds/Digging/Dig_HitBunker",
                "Game sound played when a moving part stops (a heavy knock). Empty = none. Default: the game's shovel hitting a bunker.");
            CrashSound = Config.Bind("Sounds", "CrashSound", "event:/physics/wood/structure_break",
                "Game sound played where it knocks down a tree or hits a building (stumps and crates make the game's own breaking sound). Empty = none. Default: the game's wood breaking.");
            HydraulicRampSeconds = F("Sounds", "RampSeconds", 0.6f, "Seconds the drive sound takes to rise to full pitch and loudness when a part starts moving. Default 0.6. Advised: 0 to 2.");
            SoundStopDelay = F("Sounds", "StopDelay", 0.2f, "A part counts as still moving for this many seconds after its last movement, so the drive sound runs on through the short pauses of the mouse and the knock plays once at the real stop. Default 0.2. Advised: 0.05 to 1.");
            HearDistance = F("Sounds", "HearDistance", 60, "The excavator's sounds fade out with distance and are silent past this many metres from you. Default 60. Advised: 20 to 200.");
            SoundFullDistance = F("Sounds", "FullVolumeDistance", 15f, "The excavator's sounds play at full loudness up to this many metres from you, then fade out until HearDistance (the game's own fading, with these distances). Default 15. Advised: 2 to 40.");
            // A single comma-separated string of name fragments; its description says that
            // controls whose names match none of them keep the game's value.
            SoundLevelControls = Config.Bind("Sounds", "LevelControls", "speed,accel,load,rpm,throttle,velocity,intensity",
                "Controls of a game sound that rise with the excavator's speed or effort, by parts of their names, separated by commas; every other control of the sound keeps the game's value (a \"Stop\" or \"InMidAir\" control pushed up silenced the sounds before). " +
                "Default speed,accel,load,rpm,throttle,velocity,intensity.");
            SoundVolume = F("Sounds", "Volume", 1f, "Loudness of the excavator's sounds, 1 = as the game plays them. Default 1. Advised: 0 to 2.");
            EnginePitchRise = F("Sounds", "EnginePitchRise", 0.4f, "How much higher the engine sounds at top speed or while working, 0 = never changes. Default 0.4. Advised: 0 to 1.");
            ScreenOn = Config.Bind("Screen", "Enabled", true, "True = the dark screen in the cab lights up while someone drives: side view of the boom, arm and bucket over the ground, the bucket's height over the ground under it (red when it presses the ground), the speed and where the cab points against the tracks. False = it stays dark.");
            ScreenBrightness = F("Screen", "Brightness", 1f, "How bright the cab screen glows, 1 = full. Default 1. Advised: 0.2 to 3.");
            ScreenRefresh = F("Screen", "RefreshPerSecond", 4f, "How often the cab screen's picture is redrawn, per second. Default 4. Advised: 1 to 15.");
            ScreenScale = F("Screen", "PixelsPerMetre", 5, "Zoom of the side view on the cab screen, pixels per metre (the screen is 96 pixels wide). Default 5. Advised: 3 to 10.");
            ScreenDistance = F("Screen", "Distance", 15, "The cab screen is drawn only when you are this close to the excavator, metres. Default 15. Advised: 5 to 50.");
            SpeedSmoothing = F("Screen", "SpeedSmoothing", 0.5f, "The speed shown on the cab screen (and heard in the engine and track sounds) is averaged over about this many seconds, so it reads steady. 0 = raw. Default 0.5. Advised: 0.2 to 2.");
            // TrackAnimation and TrackFrames are read when the first excavator appears, as their
            // descriptions state, so TrackFrames is noted as taking effect only in the next game.
            TrackAnimation = Config.Bind("Tracks", "Animated", true,
                "True = the track belts run when the excavator moves (made once when the first excavator appears: a short pause then, its cost is written to the log). False = still tracks.");
            TrackFrames = Config.Bind("Tracks", "Frames", 8, "Steps of the belt animation within one shoe; more = smoother, more video memory (each step is a copy of one side's track mesh). Default 8. Advised: 4 to 16. Next game.");
            TrackDistance = Config.Bind("Tracks", "Distance", 60f, "The belts run only on excavators this close to you, metres. Default 60. Advised: 20 to 200.");
            LooseMaxMass = Config.Bind("Destruction", "LooseMaxMass", 300f,
                new ConfigDescription("Loose things lying on the ground up to this weight, kilograms (logs: 225, planks: 50), and the bits of a tree it just knocked down, no longer get in its way: it rolls over them. Creatures, players and vehicles still collide. Default 300. Advised: 0 to 2000.", null, "HostDecides"));
            HitCreatures = Config.Bind("Destruction", "Creatures", true, new ConfigDescription("True = enemies and animals in its way are hit and knocked down.", null, "HostDecides"));
            HitPlayers = Config.Bind("Destruction", "Players", true, new ConfigDescription("True = players in its way are hit and knocked down.", null, "HostDecides"));

            MapIcon = Config.Bind("Map", "ExcavatorIcon", true, "True = the excavator shows on the GPS map with an excavator icon. False = the game's golf cart icon.");

            SyncPerSecond = F("Multiplayer", "SyncPerSecond", 4f, "Multiplayer: how often the cab, boom, arm and bucket angles are sent to the other players (Steam lobby), per second; others see the movement smoothed. Default 4. Advised: 1 to 10.");
            // ScanSeconds must stay above zero; Load resets it to 5 otherwise.
            ScanSeconds = F("Performance", "ScanSeconds", 5f, "Seconds after entering a game before the excavators are read (saved ones, then the world's group of excavators, found once per game; the game then tells the mod each time it loads one near you), and between two tries while the group is not found. Default 5. Advised: 2 to 30.");
            FullLogging = Config.Bind("Debug", "FullLogging", false,
                "True = the BepInEx log gets every step useful to diagnose a problem (excavators found, vehicle created, seat moved, angles sent, save written, search cost). "
                + "False = only loading, version and errors.");
            QuietSoundDb = F("Debug", "QuietSoundDb", -40f, "With FullLogging: a warning is written when one of the excavator's sounds plays for a while and its level stays under this many decibels (it is then almost silent). Default -40. Advised: -60 to -20.");

            // Called after FullLogging is bound and before the value checks, so ModLog can already
            // use the FullLogging entry.
            ModLog.Init(Logger, FullLogging);
            // Each check replaces an unusable value and writes a warning. For example, ScanSeconds
            // = 0 logs "ScanSeconds 0 refused" and sets it to 5. Assigning Value also raises
            // SettingChanged for that entry.
            if (ScanSeconds.Value <= 0) { Logger.LogWarning($"[Performance] ScanSeconds {ScanSeconds.Value} refused (must be above 0): 5 used"); ScanSeconds.Value = 5f; }
            if (SyncPerSecond.Value <= 0) { Logger.LogWarning($"[Multiplayer] SyncPerSecond {SyncPerSecond.Value} refused (must be above 0): 4 used"); SyncPerSecond.Value = 4f; }
            // Zero would divide by zero in every volume.
            if (HearDistance.Value <= 0) { Logger.LogWarning($"[Sounds] HearDistance {HearDistance.Value} refused (must be above 0, every sound would divide by zero): 60 used"); HearDistance.Value = 60f; }
            // A MassFactor of zero or below is reset to 20 before the upgrades run, so the 0.1.23
            // check against 10 only sees a positive weight.
            if (MassFactor.Value <= 0) { Logger.LogWarning($"[Physics] MassFactor {MassFactor.Value} refused (must be above 0, the physics would break): 20 used"); MassFactor.Value = 20f; }

            // Sections moved between versions keep their old value (see SettingMove).
            SettingMove.Move(Config, "Parts", "GroundLift", ArmForce);
            // Version-specific old default values upgraded once.
            MigrateSeat();
            // The upgrades run after the validity checks and after the GroundLift move, so
            // MigrateDefaults0123 compares ArmForce with whatever value was carried over from
            // GroundLift. Each upgrade has its own marker file, so running order does not stop any
            // of them.
            MigrateDefaults();
            MigrateDefaults0122();
            MigrateDefaults0123();

            // PatchAll applies every Harmony patch class in this assembly under the plugin's GUID,
            // before any excavator object exists.
            new HarmonyLib.Harmony("galteno.sotf.drivableexcavator").PatchAll();
            // IL2CPP only accepts managed component types that are registered with ClassInjector,
            // so Excavators must be registered before the AddComponent call below. TrackContact
            // and ArmNear are registered here but are not added in this file.
            ClassInjector.RegisterTypeInIl2Cpp<Excavators>();
            ClassInjector.RegisterTypeInIl2Cpp<TrackContact>();
            ClassInjector.RegisterTypeInIl2Cpp<ArmNear>();
            // The holder survives scene loads through DontDestroyOnLoad. HideAndDontSave keeps it
            // out of the hierarchy and out of saves, and DontUnloadUnusedAsset keeps
            // Resources.UnloadUnusedAssets from removing it.
            var holder = new GameObject("DrivableExcavator");
            UnityEngine.Object.DontDestroyOnLoad(holder);
            holder.hideFlags = HideFlags.DontUnloadUnusedAsset | HideFlags.HideAndDontSave;
            // Adding Excavators here is the only component instance this file creates, and it
            // happens only after all settings are final.
            holder.AddComponent<Excavators>();
            Logger.LogInfo($"DrivableExcavator {Version} loaded");
        }

        /// <summary>Upgrades the defaults the 0.1.16/0.1.18 interface test changed (see NOTES 0.1.19).</summary>
        static void MigrateDefaults()
        {
            // The marker file sits in BepInEx's config folder. If it exists, the upgrade has
            // already run; it is written at the end even when no value changed, so the check runs
            // once per install unless the file is deleted.
            string flag = Path.Combine(Paths.ConfigPath, "galteno.sotf.drivableexcavator.defaults-0.1.19.done");
            if (File.Exists(flag)) return;
            // Mathf.Approximately compares with a small tolerance. A stored 0.5 becomes 0.2, while
            // a user value such as 0.4 is left alone.
            if (Mathf.Approximately(SideSeatInset.Value, 0.5f)) { SideSeatInset.Value = 0.2f; Logger.LogInfo("[Seat] SideSeatInset 0.5 (old default) set to 0.2 once: passengers sit on the edges"); }
            if (Mathf.Approximately(ContactAboveGround.Value, 0.3f)) { ContactAboveGround.Value = 0.05f; Logger.LogInfo("[Destruction] ContactAboveGround 0.3 (old default) set to 0.05 once: low stumps are seen"); }
            File.WriteAllText(flag, "Seat inset and contact height defaults updated once (see NOTES 0.1.19).");
        }

        /// <summary>
        /// Same once-only pattern. For example, with no marker file and a stored CenterOfMassY of
        /// -0.3, the value becomes -1.2 and the marker is written; on the next start the method
        /// returns at once, even if the value is set back to -0.3.
        /// </summary>
        static void MigrateDefaults0122()
        {
            string flag = Path.Combine(Paths.ConfigPath, "galteno.sotf.drivableexcavator.defaults-0.1.22.done");
            if (File.Exists(flag)) return;
            if (Mathf.Approximately(CenterOfMassY.Value, -0.3f)) { CenterOfMassY.Value = -1.2f; Logger.LogInfo("[Physics] CenterOfMassY -0.3 (old default) set to -1.2 once: it no longer leans or tips"); }
            // The string values are compared exactly and reset to the entry's DefaultValue, cast
            // from object, so they pick up whatever default the Bind call in Load declared.
            if (HydraulicSound.Value == "event:/endgame/sfx_endgame/elevator_loop") { HydraulicSound.Value = (string)HydraulicSound.DefaultValue; Logger.LogInfo("[Sounds] HydraulicSound (old default) set to the electric drive once"); }
            if (HydraulicStopSound.Value == "event:/endgame/sfx_endgame/compressed_air/air_hiss_01") { HydraulicStopSound.Value = (string)HydraulicStopSound.DefaultValue; Logger.LogInfo("[Sounds] HydraulicStopSound (old default) set to the heavy knock once"); }
            File.WriteAllText(flag, "Weight centre and sound defaults updated once (see NOTES 0.1.22).");
        }

        static void MigrateDefaults0123()
        {
            // Resets one float entry to its bound default when its stored value approximately
            // equals the given number; the log line names the entry through its Definition section
            // and key.
            void Move(ConfigEntry<float> entry, float old, string why)
            {
                if (Mathf.Approximately(entry.Value, old))
                {
                    // DefaultValue is typed as object, hence the cast. Value is read again in the
                    // log line below so it prints the new default, for example "MassFactor 10 (old
                    // default) set to 20 once".
                    entry.Value = (float)entry.DefaultValue;
                    Logger.LogInfo($"[{entry.Definition.Section}] {entry.Definition.Key} {old} (old default) set to {entry.Value} once: {why}");
                }
            }
            // The marker is checked after the local function is declared but before any entry is
            // touched.
            string flag = Path.Combine(Paths.ConfigPath, "galteno.sotf.drivableexcavator.defaults-0.1.23.done");
            if (File.Exists(flag)) return;
            // The four resets are independent; a value that no longer matches its number is left
            // as the user set it.
            Move(MouseSpeed, 0.1f, "the arm moved too fast with the mouse");
            Move(MassFactor, 10f, "much heavier, same speed");
            Move(GroundDepth, 0.05f, "the bucket presses into the ground and holds the machine up");
            Move(ArmForce, 12f, "the bucket holds the machine up");
            File.WriteAllText(flag, "Mouse, weight and bucket support defaults updated once (see NOTES 0.1.23).");
        }

        /// <summary>
        /// Follows the same marker-file pattern for the seat height alone, and is called first
        /// among the upgrades.
        /// </summary>
        static void MigrateSeat()
        {
            string flag = Path.Combine(Paths.ConfigPath, "galteno.sotf.drivableexcavator.seat-0.1.9.done");
            if (File.Exists(flag)) return;
            // Only a stored OffsetY near 1.6 is changed, to 0; any other user value is left as it
            // is.
            if (Mathf.Approximately(SeatY.Value, 1.6f))
            {
                SeatY.Value = 0f;
                Logger.LogInfo("[Seat] OffsetY 1.6 (old default) set to 0 once: the seat is now placed in the cab");
            }
            File.WriteAllText(flag, "Seat height default updated once (see NOTES 0.1.9).");
        }

        /// <summary>
        /// Each property builds a new PartLimit from the current entry values on every read, so a
        /// setting changed while the game runs applies at the next read. The turret range is fixed
        /// at -180 to 180 and only its speed comes from settings.
        /// </summary>
        internal static PartLimit Yaw => new PartLimit(-180f, 180f, TurretSpeed.Value);
        /// <summary>
        /// The boom, arm and bucket pass their Min, Max and Speed entries in that order; nothing
        /// here checks that Min is below Max.
        /// </summary>
        internal static PartLimit Boom => new PartLimit(BoomMin.Value, BoomMax.Value, BoomSpeed.Value);
        internal static PartLimit Arm => new PartLimit(ArmMin.Value, ArmMax.Value, ArmSpeed.Value);
        internal static PartLimit Bucket => new PartLimit(BucketMin.Value, BucketMax.Value, BucketSpeed.Value);
    }
}
