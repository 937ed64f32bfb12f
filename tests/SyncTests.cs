using System.Linq;
using Sons.Multiplayer;
using UnityEngine;
using Xunit;

namespace DrivableExcavator.Tests;

// The driven excavator's angles go to the other players, who see them smoothed.
public class SyncTests
{
    [Fact]
    public void ReceivedAnglesAreFollowedAtTheJointsSpeedsTheYawTheShortWayRound()
    {
        Host.Found();
        Lobby.Join();
        var d = Excavators.Made[1];
        Lobby.SendFrom(2, $"DrivableExcavator {d.NetId} 170 30 -10 0");
        Host.Run(0.4f);
        // 0.4 s: the cab 10 degrees (25 °/s), the boom 6 (15 °/s), the arm 8 (20 °/s).
        Assert.Equal(10f, d.Pose.Yaw, 0);
        Assert.Equal(6f, d.Pose.Boom, 0);
        Assert.Equal(-8f, d.Pose.Arm, 0);
        Host.Run(7f);
        Assert.Equal((170f, 30f, -10f), (d.Pose.Yaw, d.Pose.Boom, d.Pose.Arm), (a, b) => System.Math.Abs(a.Item1 - b.Item1) + System.Math.Abs(a.Item2 - b.Item2) + System.Math.Abs(a.Item3 - b.Item3) < 0.01f);
        // From 170 to -170 the short way goes on through 180: 10 degrees in 0.4 s.
        Lobby.SendFrom(2, $"DrivableExcavator {d.NetId} -170 30 -10 0");
        Host.Run(0.4f);
        Assert.Equal(180f, System.Math.Abs(d.Pose.Yaw), 0);
    }

    [Fact]
    public void DrivenAnglesAreSentSyncPerSecondTimesASecondOnlyInALobby()
    {
        var d = Host.Driving("[Multiplayer]\nSyncPerSecond = 5\n\n[Debug]\nFullLogging = true\n");
        bool Sending() => Host.Log.Exists(l => l.StartsWith("Excavator angles sent for"));
        // Alone, nothing is sent, nor even tried.
        Host.Run(1f);
        Assert.False(Sending());
        Lobby.Join();
        Host.Run(2f);
        Assert.True(Sending());
        Assert.InRange(Lobby.Carried.Count, 10, 11);
        Assert.All(Lobby.Carried, m => Assert.StartsWith($"DrivableExcavator {d.NetId} ", m.Text));
    }
}
