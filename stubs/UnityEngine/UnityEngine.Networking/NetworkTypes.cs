// Stand-in for the Unity engine's UnityEngine.Networking enums QosType, NetworkEventType and NetworkError (the engine is not available here).
namespace UnityEngine.Networking
{
    public enum QosType
    {
        Reliable
    }

    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3
    }

    // Handed out as a byte by NetworkTransport's calls.
    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
        DNSFailure = 11
    }
}
