using System;

/// <summary>
/// The envelope of every reply of the matchmaking server: the NetworkMsgType name of the reply,
/// the reply message as JSON, and an error or debug text.
/// </summary>
[Serializable]
public class ServerMsg
{
    public string msgtype = string.Empty;
    public string jsondata = string.Empty;
    public string errorstr = string.Empty;
}
