using System;
using System.Collections.Generic;


// These classes define message objects that are serialized/deserialized over the JSON network in a peer-to-peer session

// The general data structure that is always sent over the socket
// The JSON data is the message object, each subclass of which is stored below:

public class PeerMsg
{
    /// <summary>
    /// JSON keys are the public field names, so renaming a field changes what the other peer reads.
    /// jsondata holds one of the message classes below, and msgtype says which.
    /// </summary>
    public NetworkMsgType msgtype;
    public string jsondata;
    public int counter;
}

// During a P2P connection, the game instances exchange counters attached to P2P messages (to ignore duplicates)
// The resend message contains a wish of which last message should be resent when requested

public class P2PResendMsg
{
    public int expectedmsgcounter;
}

public class ServerStatusMsg
{
    public float requiredversion;		// If I have a higher version of the game, the remote player will see a maintenance notice
    public float lastversion;			// I suggest the remote player to upgrade the game if we are in this version range
    public bool maintenance;			// Low-level message to force only maintenance in case of freeze
}

public class YesNoMsg
{
	public bool yes;
}

// Before playing an online game, players ping the server to register their game options:
public class CreateGameMsg
{
	public string playerip;
	public int playerport;					// the port of this player for peer-to-peer
	public string matchkey;					// a string identifier of this game to use in network address lookup (rarely used)

	/// <summary>
	/// These four mirror GameOptionsMsg. shotsperturn holds the count itself (1 to 3 in the rules
	/// UI), not a dropdown index.
	/// </summary>
	public int shotsperturn;				// the first of game options
	public bool adjacentships;				// the second game option
	public bool repeatafterhit;				// the third game option
	public string shipconf;					// the fourth game option
}

// This message is sent from a waiting player, to find a game (specifically, this message sends player details for peer-to-peer)
public class FindGameMsg
{
	public string playerip;
	public int playerport;
	public string matchkey;
    public bool isonlineai;
}

// The FindGameMessage response can be a GameFound message, as follows, including P2P detials
public class FindGameFeedbackMsg
{
	public int playerid;
	public int gameid;				//the id of the game that we will create
	public string otherip;
	public int otherport;
}

// oh, and a companion ack message:
public class FindGamePingMsg
{
	public int playerid;
	public float waittime;			// This ping message also updates the playerdata in the PHP file based on the last waitng time
}

public class StopFindingGameMsg
{
	public int playerid;			// The ping of FindGame was performed so close to the other player's echo
									// Now (when I know I found a game) I want to erase my FindGame row in the SQL table
									// because I'm about to create a game now, with this player
}

// A common message that the player sends to update game rules on the waiting-for opponent device:
public class GameOptionsMsg
{
	public int shotsperturn;
	public bool adjacentships;
	public bool repeatafterhit;
	public string shipconf;
}

// When setting the shooter, the host machine also stores the player info of the current user
public class PlayerInfoMsg
{
	public string playername;
	public int wins;
	public int losses;
	public int shipset;
	public int color;
}

public class CheckMatchKeyMsg
{
	public string matchkey;			// The current string that the player has in its PlayerPrefs
}

public class GenericGameMsg
{
	public int gameid;
}

public class GenericPlayerMsg : GenericGameMsg
{
	/// <summary>
	/// Derived fields serialize alongside the inherited gameid, so a GenericPlayerMsg carries both
	/// gameid and playerid.
	/// </summary>
	public int playerid;
}

// Server to Client: The opponent placed their ships, so copy them over
// Client to Server: The ships the player has placed are sent to Server for storage/copy to opponent

public class ShipPlacementMsg : GenericPlayerMsg
{
	/// <summary>
	/// The list serializes only because ShipMsg is marked Serializable. The same holds for the
	/// GridVectorMsg fields inside it.
	/// </summary>
	public List<ShipMsg> ships;
}

// Either Client -> Server or Server -> Client: Send the shot position for remote storage/simulation on all machines
public class ShotMsg : GenericPlayerMsg
{
	public GridVectorMsg shotcoords;
    public bool istimeoutshot;  // As if a shot was recorded because of a disconnect -- used when determining the number of shots/turn
}

// Servr -> Client: The result of the random shooter and the result of the shot made
public class ShotFeedbackMsg : GenericGameMsg
{
	public bool wasrejected;
	public bool washit;
	public bool shipdestroyed;
	public ShipMsg destroyedshipdata;
}
	

// Update each client when it's their turn to shoot, or to skip, also handle disconnects/coroutine wait on server in case one player's turn times out
// Update clients when the turn timout countdown is not active
public class TurnStateMsg : GenericGameMsg
{
    public bool itsyourturn;
    public bool timedout;
}

// Either Server -> Client when the other has forfeitted, or Client -> Server when this has forfeitted
public class QuitBattleMsg : GenericPlayerMsg
{
	public int reason;              // for pause, for battletimeout, or quit etc.
    public bool isforfeit;
}
	

// This contains enough data to recreate the entire ship
[Serializable]
public class ShipMsg
{
	public int ownerid;					// Which player owns the ship
	public int length;
	public GridVectorMsg direction;
	public GridVectorMsg coords;
}

// Due to Unity's JSON library, I created this struct for GridVector, so I can Serialize, because SetProperty is not supported yet
[Serializable]
public struct GridVectorMsg
{
	public int i;
	public int j;
	public int k;

	public void FromGridVector(GridVector aGridVector)
	{
		// i carries the column and j the row, so a vector with column 3, row 5 becomes i 3, j 5.
		i = aGridVector.m_Col;
		j = aGridVector.m_Row;
	}

	public GridVector ToGridVector()
	{
		// This return compiles only while m_Col and m_Row are all of GridVector's instance fields.
		// A new field must be assigned here too.
		GridVector returnVector;

		returnVector.m_Col = i;
		returnVector.m_Row = j;

		return returnVector;
	}
}
