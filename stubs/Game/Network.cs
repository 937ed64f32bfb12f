// Stand-in for the game's network state (Photon Bolt's BoltNetwork), not the library: a game is
// offline until it joins a multiplayer game (see Lobby.Join), where it runs as the server if it is
// the host, else as a client.
public static class BoltNetwork
{
    public static bool isRunning { get; internal set; }
    public static bool isServer { get; internal set; }
    public static bool isServerOrNotRunning => !isRunning || isServer;
}
