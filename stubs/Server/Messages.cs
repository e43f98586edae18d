// Stand-in for the game's matchmaking server: the messages it reads and writes, with the field
// names of the game's client (src/PlayerActionMessages.cs, ServerMsg). Newtonsoft writes public
// fields, as the client's JsonUtility does.
using System.Collections.Generic;

namespace BattleServer
{
    // The reply envelope: jsondata is the reply message as a JSON string; errorstr is always present.
    public class ServerMsg { public string msgtype; public string jsondata; public string errorstr = ""; }

    public class ServerStatusMsg { public float requiredversion; public float lastversion; public bool maintenance; }
    public class YesNoMsg { public bool yes; }
    public class CheckMatchKeyMsg { public string matchkey; }

    public class FindGameMsg { public string playerip; public int playerport; public string matchkey; public bool isonlineai; }

    // gameid -1: not matched yet; playerid -1: not registered.
    public class FindGameFeedbackMsg { public int playerid = -1; public int gameid = -1; public string otherip = ""; public int otherport; }
    public class FindGamePingMsg { public int playerid; public float waittime; }
    public class StopFindingGameMsg { public int playerid; }

    public class GameOptionsMsg { public int shotsperturn; public bool adjacentships; public bool repeatafterhit; public string shipconf; }

    public class GenericGameMsg { public int gameid = -1; }
    public class GenericPlayerMsg : GenericGameMsg { public int playerid = -1; }
    public class ShipPlacementMsg : GenericPlayerMsg { public List<ShipMsg> ships; }
    public class ShotMsg : GenericPlayerMsg { public GridVectorMsg shotcoords; public bool istimeoutshot; }
    public class ShotFeedbackMsg : GenericGameMsg
    {
        public bool wasrejected; public bool washit; public bool shipdestroyed; public ShipMsg destroyedshipdata;
    }
    public class QuitBattleMsg : GenericPlayerMsg { public int reason; public bool isforfeit; }

    // i = column, j = row
    public class ShipMsg { public int ownerid; public int length; public GridVectorMsg direction; public GridVectorMsg coords; }
    public struct GridVectorMsg { public int i; public int j; public int k; }
}
