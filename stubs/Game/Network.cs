// Stand-in for the game's network state (Photon Bolt's BoltNetwork), not the library: a game is
// offline unless the host says it runs as a client.
public static class BoltNetwork
{
    public static bool isRunning { get; set; }
    public static bool isServer { get; set; }
    public static bool isServerOrNotRunning => !isRunning || isServer;
}
