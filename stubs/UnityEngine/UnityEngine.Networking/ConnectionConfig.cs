// Stand-in for the Unity engine's ConnectionConfig and HostTopology (the engine is not available here).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    // Settings of a host's connections. The stand-in's transport uses the channels, the packet size,
    // PingTimeout and DisconnectTimeout (ms); the other values are only kept.
    public class ConnectionConfig
    {
        public uint PingTimeout = 500;
        public uint DisconnectTimeout = 2000;
        public uint MinUpdateTimeout = 10;
        public uint ReducedPingTimeout = 100;
        public uint ResendTimeout = 1200;
        public ushort PacketSize = 1500;
        public ushort FragmentSize = 500;
        public byte OverflowDropThreshold = 5;
        public byte NetworkDropThreshold = 5;

        internal readonly List<QosType> m_Channels = new List<QosType>();

        // Returns the new channel's id: 0, 1, 2...
        public byte AddChannel(QosType value)
        {
            m_Channels.Add(value);
            return (byte)(m_Channels.Count - 1);
        }
    }

    public class HostTopology
    {
        internal readonly ConnectionConfig m_DefaultConfig;
        internal readonly int m_MaxDefaultConnections;

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            m_DefaultConfig = defaultConfig;
            m_MaxDefaultConnections = maxDefaultConnections;
        }
    }
}
