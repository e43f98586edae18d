// Stand-in for the Unity engine's Network and NetworkPlayer (the engine is not available here).
namespace UnityEngine
{
    public struct NetworkPlayer
    {
        // The machines only talk on loopback.
        public string ipAddress { get { return "127.0.0.1"; } }
    }

    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }
}
