using System.Globalization;
using BelneTro.SotfCommon;
using DrivableExcavator.Logic;
using Sons.Multiplayer;
using UnityEngine;

namespace DrivableExcavator;

// Multiplayer: the cab, boom, arm and bucket angles of the excavator driven here go to the other
// players of the lobby SyncPerSecond times a second; theirs move toward the angles received.
public partial class Excavators
{
    // Every message of the mod starts with this word, e.g. "DrivableExcavator 5814421999447582724 10 -5 20 0".
    private const string Message = "DrivableExcavator";
    private float _nextSend;

    private void Sync(Drivable driven)
    {
        // Received: the excavator with that network id, unless it is driven here, gets the angles
        // as its target.
        while (Lobby.TryReceive(out _, out var text))
        {
            var words = text.Split(' ');
            // A message with a bad network id or angles that are not numbers is skipped.
            var angles = new float[4];
            bool Angle(int i) => float.TryParse(words[i + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out angles[i]);
            if (words.Length != 6 || words[0] != Message || !ulong.TryParse(words[1], out var id) || !(Angle(0) && Angle(1) && Angle(2) && Angle(3))) continue;
            foreach (var d in _made)
                if (d.NetId == id && d != driven) d.Target = new Joints(angles[0], angles[1], angles[2], angles[3]);
        }
        // Sent: at 4 a second, every 0.25 s while someone drives here in a lobby.
        bool sending = driven != null && Lobby.InLobby;
        if (sending && Time.time >= _nextSend)
        {
            _nextSend = Time.time + 1f / Plugin.SyncPerSecond.Value;
            var p = driven.Pose;
            Lobby.Send(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5}", Message, driven.NetId, p.Yaw, p.Boom, p.Arm, p.Bucket));
        }
        // Said from the first send on: when it starts, and when it stops.
        if (_nextSend > 0f && ModLog.Changed(0, "angles sent", sending ? 1 : 0))
            ModLog.Trace(sending ? $"Excavator angles sent for '{driven.Key}' {Plugin.SyncPerSecond.Value:0.#} times a second" : "Excavator angles sent: none now");
    }

    // Each joint moves toward the received angle at its own speed, the yaw the short way round: at
    // 25 °/s and 50 frames a second, 0.5 degrees a frame.
    private static Joints Follow(Joints pose, Joints target, float dt) => new(
        WorkInput.Toward(pose.Yaw, target.Yaw, Plugin.Yaw.Speed * dt, true),
        WorkInput.Toward(pose.Boom, target.Boom, Plugin.Boom.Speed * dt, false),
        WorkInput.Toward(pose.Arm, target.Arm, Plugin.Arm.Speed * dt, false),
        WorkInput.Toward(pose.Bucket, target.Bucket, Plugin.Bucket.Speed * dt, false));
}
