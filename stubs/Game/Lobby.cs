// Stand-in for the game's Steam lobby messaging, not the game's code or Steam's: outside a
// multiplayer game there is no lobby and nothing is sent; in one, what a player sends reaches the
// other players of the lobby. Joining one starts the network game, this machine its server or a
// client. The host plays the other players: what they send reaches this one, and Carried lists
// every message the lobby delivered.
using System.Collections.Generic;

namespace Sons.Multiplayer;

public static class Lobby
{
    private static readonly Queue<(ulong From, string Text)> Inbox = new();

    /// <summary>This machine's player.</summary>
    public const ulong Local = 1;
    public static readonly List<(ulong From, string Text)> Carried = new();
    public static bool InLobby { get; private set; }

    /// <summary>Joins a multiplayer game: as its host (the network's server), or as a client of another player's.</summary>
    public static void Join(bool host = true)
    {
        InLobby = BoltNetwork.isRunning = true;
        BoltNetwork.isServer = host;
    }

    /// <summary>Back to a game of one: offline, no lobby.</summary>
    public static void Leave()
    {
        InLobby = BoltNetwork.isRunning = BoltNetwork.isServer = false;
        Inbox.Clear();
    }

    /// <summary>A message from this player to the others of the lobby; false outside a lobby.</summary>
    public static bool Send(string text)
    {
        if (InLobby) Carried.Add((Local, text));
        return InLobby;
    }

    /// <summary>Another player of the lobby sends a message: it reaches this one.</summary>
    public static void SendFrom(ulong player, string text)
    {
        if (!InLobby) return;
        Carried.Add((player, text));
        Inbox.Enqueue((player, text));
    }

    /// <summary>The next message that reached this player, if any.</summary>
    public static bool TryReceive(out ulong from, out string text)
    {
        bool got = Inbox.TryDequeue(out var m);
        (from, text) = m;
        return got;
    }
}
