// Stand-in for the Unity engine's NetworkTransport (the engine is not available here): real UDP on the host's port.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    // Every packet starts with a header: type (1 byte), the sender's connection id (4 bytes), the
    // receiver's connection id (4 bytes, 0 when not known yet), the channel (1 byte); data packets
    // then carry the bytes. A connection is known at each end by its own id and by the remote id.
    // Connect resends its request every 0.1 s until the peer accepts (or gives up after 20 s with
    // a DisconnectEvent, error Timeout). As with the engine's transport, a connected end sends a
    // keep-alive when it has sent nothing for the config's PingTimeout, and a connection that hears
    // nothing from its peer for DisconnectTimeout ends with a DisconnectEvent (error Timeout). A
    // background thread per host reads the socket; events wait in one queue that Receive empties
    // one at a time.
    public static class NetworkTransport
    {
        /// <summary>
        /// Imitates the engine's transport with one plain UDP datagram per message. Each host's
        /// reader thread passes packets to HandlePacket, and a 50 ms timer resends connection
        /// requests, sends keep-alives and enforces timeouts. All of this state sits under one
        /// lock, and Receive drains the events these paths queue.
        /// </summary>
        const byte k_Connect = 1;
        const byte k_Accept = 2;
        const byte k_Data = 3;
        const byte k_Disconnect = 4;
        const byte k_KeepAlive = 5;
        const int k_HeaderSize = 10;
        const long k_ConnectResendMs = 100;
        const long k_ConnectGiveUpMs = 20000;

        class Connection
        {
            public int m_Id;
            public IPEndPoint m_Remote;
            public int m_RemoteId;
            public bool m_Connected;
            public long m_StartedMs;
            public long m_LastRequestMs;
            public long m_LastHeardMs;
            public long m_LastSentMs;
        }

        class Host
        {
            public int m_Id;
            public UdpClient m_Socket;
            public int m_ChannelCount;
            public int m_PacketSize;
            public long m_PingTimeoutMs;
            public long m_DisconnectTimeoutMs;
            public volatile bool m_Closed;
            public readonly Dictionary<int, Connection> m_Connections = new Dictionary<int, Connection>();
        }

        struct NetEvent
        {
            public NetworkEventType m_Type;
            public int m_HostId;
            public int m_ConnectionId;
            public int m_ChannelId;
            public byte[] m_Data;
            public byte m_Error;
        }

        static readonly object s_Lock = new object();
        static readonly Dictionary<int, Host> s_Hosts = new Dictionary<int, Host>();
        static readonly Queue<NetEvent> s_Events = new Queue<NetEvent>();
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static Timer s_Timer;
        static long s_LastTickMs;
        // Connection ids are unique in the process, so a late packet of an earlier host's connection
        // never matches a connection of a later host on the same port.
        static int s_NextConnectionId = 1;

        static NetworkTransport()
        {
            // Between games run in one process (tests), hosts are closed so their ports are free again.
            Engine.Cleared += RemoveAllHosts;
        }

        public static void Init()
        {
            lock (s_Lock)
            {
                if (s_Timer == null)
                    s_Timer = new Timer(OnTimer, null, 50, 50);
            }
        }

        // Binds a UDP socket on 127.0.0.1:port (0: any free port). Returns the host id, or -1 when
        // the port cannot be bound.
        public static int AddHost(HostTopology topology, int port)
        {
            Init();
            UdpClient socket;
            try
            {
                // Only the loopback address is bound, so no other machine can reach this host,
                // unlike the engine's transport, which listens on all interfaces.
                socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            }
            catch (SocketException e)
            {
                Debug.LogError("NetworkTransport: cannot open port " + port + ": " + e.Message);
                return -1;
            }
            socket.Client.ReceiveTimeout = 200;

            Host host = new Host();
            host.m_Socket = socket;
            // Only the number of channels is kept and each channel's QosType is ignored. A
            // Reliable or ordered channel is plain UDP here, with no resending, ordering or
            // fragmenting as the engine's channels provide.
            host.m_ChannelCount = topology.m_DefaultConfig.m_Channels.Count;
            host.m_PacketSize = topology.m_DefaultConfig.PacketSize;
            host.m_PingTimeoutMs = topology.m_DefaultConfig.PingTimeout;
            host.m_DisconnectTimeoutMs = topology.m_DefaultConfig.DisconnectTimeout;
            lock (s_Lock)
            {
                int id = 0;
                while (s_Hosts.ContainsKey(id))
                    id++;
                host.m_Id = id;
                s_Hosts[id] = host;
            }

            Thread thread = new Thread(() => ReadLoop(host));
            thread.IsBackground = true;
            thread.Name = "NetworkTransport host " + host.m_Id;
            thread.Start();
            return host.m_Id;
        }

        // Closes the host's socket; its connections and waiting events are dropped without notice.
        public static bool RemoveHost(int hostId)
        {
            Host host;
            lock (s_Lock)
            {
                if (!s_Hosts.TryGetValue(hostId, out host))
                    return false;
                s_Hosts.Remove(hostId);
                host.m_Closed = true;
                DropEvents(hostId);
            }
            host.m_Socket.Close();
            return true;
        }

        static void RemoveAllHosts()
        {
            List<int> ids;
            lock (s_Lock)
                ids = new List<int>(s_Hosts.Keys);
            foreach (int id in ids)
                RemoveHost(id);
        }

        // Returns the new connection's id (0 on failure). The ConnectEvent with this id comes from
        // Receive once the peer has accepted.
        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            // The address is the one the peer gave the server: its IP (on these machines 127.0.0.1).
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip))
            {
                error = (byte)NetworkError.DNSFailure;
                return 0;
            }
            if (port <= 0 || port > 65535)
            {
                error = (byte)NetworkError.WrongOperation;
                return 0;
            }

            lock (s_Lock)
            {
                Host host;
                if (!s_Hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return 0;
                }
                Connection connection = new Connection();
                connection.m_Id = s_NextConnectionId++;
                connection.m_Remote = new IPEndPoint(ip, port);
                connection.m_StartedMs = s_Clock.ElapsedMilliseconds;
                connection.m_LastRequestMs = connection.m_StartedMs;
                host.m_Connections[connection.m_Id] = connection;
                SendPacket(host, connection.m_Remote, k_Connect, connection.m_Id, 0, 0, null, 0);
                error = (byte)NetworkError.Ok;
                return connection.m_Id;
            }
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            lock (s_Lock)
            {
                Host host;
                Connection connection;
                if (!s_Hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return false;
                }
                if (!host.m_Connections.TryGetValue(connectionId, out connection) || !connection.m_Connected)
                {
                    error = (byte)NetworkError.WrongConnection;
                    return false;
                }
                if (channelId < 0 || channelId >= host.m_ChannelCount)
                {
                    error = (byte)NetworkError.WrongChannel;
                    return false;
                }
                // A message has to fit in one packet on every channel, header included. With the
                // default PacketSize of 1500 that leaves at most 1490 bytes, whereas the engine's
                // fragmented channels split larger messages.
                if (size < 0 || size > buffer.Length || size + k_HeaderSize > host.m_PacketSize)
                {
                    error = (byte)NetworkError.MessageToLong;
                    return false;
                }
                if (!SendPacket(host, connection.m_Remote, k_Data, connection.m_Id, connection.m_RemoteId, channelId, buffer, size))
                {
                    error = (byte)NetworkError.WrongOperation;
                    return false;
                }
                connection.m_LastSentMs = s_Clock.ElapsedMilliseconds;
                error = (byte)NetworkError.Ok;
                return true;
            }
        }

        // Ends the connection; the peer gets a DisconnectEvent.
        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            lock (s_Lock)
            {
                Host host;
                Connection connection;
                if (!s_Hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return false;
                }
                if (!host.m_Connections.TryGetValue(connectionId, out connection))
                {
                    error = (byte)NetworkError.WrongConnection;
                    return false;
                }
                host.m_Connections.Remove(connectionId);
                SendPacket(host, connection.m_Remote, k_Disconnect, connection.m_Id, connection.m_RemoteId, 0, null, 0);
                error = (byte)NetworkError.Ok;
                return true;
            }
        }

        // The next event of any host, or Nothing. A DataEvent's bytes are copied into buffer.
        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            NetEvent netEvent;
            lock (s_Lock)
            {
                if (s_Events.Count == 0)
                {
                    hostId = 0;
                    connectionId = 0;
                    channelId = 0;
                    receivedSize = 0;
                    error = (byte)NetworkError.Ok;
                    return NetworkEventType.Nothing;
                }
                netEvent = s_Events.Dequeue();
            }

            hostId = netEvent.m_HostId;
            connectionId = netEvent.m_ConnectionId;
            channelId = netEvent.m_ChannelId;
            receivedSize = 0;
            error = netEvent.m_Error;
            if (netEvent.m_Type == NetworkEventType.DataEvent)
            {
                receivedSize = netEvent.m_Data.Length;
                if (receivedSize > bufferSize || receivedSize > buffer.Length)
                    error = (byte)NetworkError.MessageToLong;
                else
                    Array.Copy(netEvent.m_Data, buffer, receivedSize);
            }
            return netEvent.m_Type;
        }

        //--------------------------------------

        static void ReadLoop(Host host)
        {
            while (!host.m_Closed)
            {
                byte[] packet;
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    packet = host.m_Socket.Receive(ref from);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    // A timeout (to look at m_Closed again) or an unreachable peer.
                    continue;
                }
                if (packet.Length < k_HeaderSize)
                    continue;
                lock (s_Lock)
                {
                    if (!host.m_Closed)
                        HandlePacket(host, from, packet);
                }
            }
        }

        static void HandlePacket(Host host, IPEndPoint from, byte[] packet)
        {
            byte type = packet[0];
            int senderId = BitConverter.ToInt32(packet, 1);
            int targetId = BitConverter.ToInt32(packet, 5);
            int channelId = packet[9];

            switch (type)
            {
                case k_Connect:
                {
                    Connection connection = FindByRemote(host, from, senderId);
                    if (connection == null)
                    {
                        // The topology's maximum connection count is never checked here, so a host
                        // accepts any number of peers, whereas the engine refuses connections
                        // beyond that maximum.
                        connection = new Connection();
                        connection.m_Id = s_NextConnectionId++;
                        connection.m_Remote = from;
                        connection.m_RemoteId = senderId;
                        connection.m_Connected = true;
                        connection.m_LastSentMs = s_Clock.ElapsedMilliseconds;
                        host.m_Connections[connection.m_Id] = connection;
                        Enqueue(host.m_Id, NetworkEventType.ConnectEvent, connection.m_Id, 0, null, NetworkError.Ok);
                    }
                    connection.m_LastHeardMs = s_Clock.ElapsedMilliseconds;
                    // Accepted again if the request came again (the first answer may be lost).
                    SendPacket(host, from, k_Accept, connection.m_Id, senderId, 0, null, 0);
                    break;
                }
                case k_Accept:
                {
                    Connection connection;
                    if (host.m_Connections.TryGetValue(targetId, out connection) && connection.m_Remote.Equals(from))
                    {
                        connection.m_LastHeardMs = s_Clock.ElapsedMilliseconds;
                        if (!connection.m_Connected)
                        {
                            connection.m_Connected = true;
                            connection.m_RemoteId = senderId;
                            connection.m_LastSentMs = connection.m_LastHeardMs;
                            Enqueue(host.m_Id, NetworkEventType.ConnectEvent, connection.m_Id, 0, null, NetworkError.Ok);
                        }
                    }
                    else
                    {
                        // This end has given the connection up: the peer drops it too.
                        SendPacket(host, from, k_Disconnect, targetId, senderId, 0, null, 0);
                    }
                    break;
                }
                case k_Data:
                {
                    Connection connection = FindByRemote(host, from, senderId);
                    if (connection != null && connection.m_Connected && connection.m_Id == targetId)
                    {
                        connection.m_LastHeardMs = s_Clock.ElapsedMilliseconds;
                        byte[] data = new byte[packet.Length - k_HeaderSize];
                        Array.Copy(packet, k_HeaderSize, data, 0, data.Length);
                        Enqueue(host.m_Id, NetworkEventType.DataEvent, connection.m_Id, channelId, data, NetworkError.Ok);
                    }
                    break;
                }
                case k_KeepAlive:
                {
                    Connection connection = FindByRemote(host, from, senderId);
                    if (connection != null && connection.m_Connected)
                        connection.m_LastHeardMs = s_Clock.ElapsedMilliseconds;
                    break;
                }
                case k_Disconnect:
                {
                    Connection connection = FindByRemote(host, from, senderId);
                    if (connection != null && connection.m_Connected)
                    {
                        host.m_Connections.Remove(connection.m_Id);
                        Enqueue(host.m_Id, NetworkEventType.DisconnectEvent, connection.m_Id, 0, null, NetworkError.Ok);
                    }
                    break;
                }
            }
        }

        static Connection FindByRemote(Host host, IPEndPoint from, int remoteId)
        {
            foreach (Connection connection in host.m_Connections.Values)
            {
                if (connection.m_RemoteId == remoteId && connection.m_Remote.Equals(from))
                    return connection;
            }
            return null;
        }

        // Resends pending connection requests; gives up on those unanswered for too long. Sends the
        // keep-alives, and ends the connected ones that have heard nothing for too long.
        static void OnTimer(object state)
        {
            lock (s_Lock)
            {
                long now = s_Clock.ElapsedMilliseconds;
                // When this process was stopped for a while, what the peers sent meanwhile still waits
                // in the sockets: their silence is counted from now.
                bool wasStopped = s_LastTickMs > 0 && now - s_LastTickMs > 500;
                s_LastTickMs = now;
                foreach (Host host in s_Hosts.Values)
                {
                    List<int> givenUp = null;
                    foreach (Connection connection in host.m_Connections.Values)
                    {
                        if (connection.m_Connected)
                        {
                            if (wasStopped)
                                connection.m_LastHeardMs = now;
                            if (now - connection.m_LastHeardMs > host.m_DisconnectTimeoutMs)
                            {
                                if (givenUp == null)
                                    givenUp = new List<int>();
                                givenUp.Add(connection.m_Id);
                            }
                            else if (now - connection.m_LastSentMs >= host.m_PingTimeoutMs)
                            {
                                connection.m_LastSentMs = now;
                                SendPacket(host, connection.m_Remote, k_KeepAlive, connection.m_Id, connection.m_RemoteId, 0, null, 0);
                            }
                            continue;
                        }
                        if (now - connection.m_StartedMs > k_ConnectGiveUpMs)
                        {
                            if (givenUp == null)
                                givenUp = new List<int>();
                            givenUp.Add(connection.m_Id);
                        }
                        else if (now - connection.m_LastRequestMs >= k_ConnectResendMs)
                        {
                            connection.m_LastRequestMs = now;
                            SendPacket(host, connection.m_Remote, k_Connect, connection.m_Id, 0, 0, null, 0);
                        }
                    }
                    if (givenUp != null)
                    {
                        foreach (int id in givenUp)
                        {
                            host.m_Connections.Remove(id);
                            Enqueue(host.m_Id, NetworkEventType.DisconnectEvent, id, 0, null, NetworkError.Timeout);
                        }
                    }
                }
            }
        }

        static bool SendPacket(Host host, IPEndPoint to, byte type, int senderId, int targetId, int channelId, byte[] data, int size)
        {
            byte[] packet = new byte[k_HeaderSize + size];
            packet[0] = type;
            BitConverter.TryWriteBytes(new Span<byte>(packet, 1, 4), senderId);
            BitConverter.TryWriteBytes(new Span<byte>(packet, 5, 4), targetId);
            packet[9] = (byte)channelId;
            if (size > 0)
                Array.Copy(data, 0, packet, k_HeaderSize, size);
            try
            {
                host.m_Socket.Send(packet, packet.Length, to);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static void Enqueue(int hostId, NetworkEventType type, int connectionId, int channelId, byte[] data, NetworkError error)
        {
            NetEvent netEvent = new NetEvent();
            netEvent.m_Type = type;
            netEvent.m_HostId = hostId;
            netEvent.m_ConnectionId = connectionId;
            netEvent.m_ChannelId = channelId;
            netEvent.m_Data = data;
            netEvent.m_Error = (byte)error;
            s_Events.Enqueue(netEvent);
        }

        static void DropEvents(int hostId)
        {
            int count = s_Events.Count;
            for (int i = 0; i < count; i++)
            {
                NetEvent netEvent = s_Events.Dequeue();
                if (netEvent.m_HostId != hostId)
                    s_Events.Enqueue(netEvent);
            }
        }
    }
}
