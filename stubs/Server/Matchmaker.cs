// Stand-in for the game's matchmaking server: waiting players, games, boards and shots, in memory.
// Every request is handled under one lock.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BattleServer
{
    public class Matchmaker
    {
        const int GridSize = 10;               // both grids are 10 x 10

        class Player
        {
            public int Id, Port; public string Ip, Key;
            public GameOptionsMsg Rules;       // null unless it came with CreateGame
            public Game Game;                  // null while waiting
        }

        class Board { public List<ShipMsg> Ships; public HashSet<(int, int)> Shots = new HashSet<(int, int)>(); }

        class Game
        {
            public int Id; public Player Starter, Joiner; public GameOptionsMsg Rules;
            public Dictionary<int, Board> Boards = new Dictionary<int, Board>();   // by player id
            public Player Other(Player p) { return p == Starter ? Joiner : Starter; }
        }

        readonly object m_Lock = new object();
        readonly ServerStatusMsg m_Status;
        readonly List<Player> m_Waiting = new List<Player>();
        readonly Dictionary<int, Player> m_Players = new Dictionary<int, Player>();
        readonly Dictionary<int, Game> m_Games = new Dictionary<int, Game>();
        string m_Error;                        // the reply's errorstr; kept under 50 characters, since the client
                                               // prints a longer one after ShipPlacement as a 10 x 10 debug board
        int m_NextPlayerId = 1, m_NextGameId = 1;   // the client takes a game id > 0 as "found"

        // The game's default rules (GameManager's PlayerPrefs defaults, fleet GameRules.m_ShipConfigurations[0]).
        static GameOptionsMsg DefaultRules()
        {
            return new GameOptionsMsg { shotsperturn = 2, adjacentships = false, repeatafterhit = false, shipconf = "4-3-2-2-1" };
        }

        public Matchmaker(ServerStatusMsg status) { m_Status = status; }

        public ServerMsg Handle(string msgtype, string jsondata)
        {
            lock (m_Lock)
            {
                m_Error = "";
                object reply;
                switch (msgtype)
                {
                    case "CheckServerStatus": reply = m_Status; break;
                    case "CheckMatchKey": reply = CheckMatchKey(Read<CheckMatchKeyMsg>(jsondata)); break;
                    case "CreateGame": reply = Join(Read<FindGameMsg>(jsondata), Read<GameOptionsMsg>(jsondata)); break;
                    case "FindGame": reply = Join(Read<FindGameMsg>(jsondata), null); break;
                    case "FindGamePing": reply = Ping(Read<FindGamePingMsg>(jsondata)); break;
                    case "StopFindingGame": reply = StopFinding(Read<StopFindingGameMsg>(jsondata)); break;
                    case "CheckGameOptions": reply = GameOptions(Read<GenericGameMsg>(jsondata)); break;
                    case "CheckTurnOwner": reply = TurnOwner(Read<GenericPlayerMsg>(jsondata)); break;
                    case "ShipPlacement": reply = Placement(Read<ShipPlacementMsg>(jsondata)); break;
                    case "Shot": msgtype = "ShotFeedback"; reply = Shot(Read<ShotMsg>(jsondata)); break;
                    case "Quit": reply = Quit(Read<QuitBattleMsg>(jsondata)); break;
                    default: reply = new YesNoMsg(); m_Error = "Unknown msgtype"; break;
                }
                return new ServerMsg { msgtype = msgtype, jsondata = JsonConvert.SerializeObject(reply), errorstr = m_Error };
            }
        }

        T Read<T>(string json) where T : new()
        {
            try
            {
                T msg = JsonConvert.DeserializeObject<T>(json);
                if (msg != null)
                    return msg;
                m_Error = "Missing jsondata";
            }
            catch (JsonException)
            {
                m_Error = "Bad jsondata";
            }
            return new T();
        }

        T Fail<T>(string error, T reply) { m_Error = error; return reply; }

        YesNoMsg CheckMatchKey(CheckMatchKeyMsg msg)
        {
            return new YesNoMsg { yes = !m_Waiting.Any(p => p.Key == (msg.matchkey ?? "")) };
        }

        // The new player joins the first waiting player with the same match key ("" matches only ""), or waits.
        // CreateGame's message is FindGame's with the rules (GameOptionsMsg's fields) added.
        FindGameFeedbackMsg Join(FindGameMsg msg, GameOptionsMsg rules)
        {
            if (m_Error != "")
                return new FindGameFeedbackMsg();
            Player player = new Player
            {
                Id = m_NextPlayerId++, Ip = msg.playerip ?? "", Port = msg.playerport, Key = msg.matchkey ?? "", Rules = rules,
            };
            m_Players[player.Id] = player;
            Player waiting = m_Waiting.FirstOrDefault(p => p.Key == player.Key);
            if (waiting == null)
            {
                m_Waiting.Add(player);
                return Feedback(player);
            }
            m_Waiting.Remove(waiting);
            Game game = new Game { Id = m_NextGameId++, Starter = waiting, Joiner = player, Rules = waiting.Rules ?? DefaultRules() };
            waiting.Game = player.Game = m_Games[game.Id] = game;
            Console.Error.WriteLine("[server] game " + game.Id + ": player " + waiting.Id + " (starts) vs player " + player.Id);
            return Feedback(player);
        }

        static FindGameFeedbackMsg Feedback(Player p)
        {
            FindGameFeedbackMsg reply = new FindGameFeedbackMsg { playerid = p.Id };
            if (p.Game != null)
            {
                Player other = p.Game.Other(p);
                reply.gameid = p.Game.Id;
                reply.otherip = other.Ip;
                reply.otherport = other.Port;
            }
            return reply;
        }

        FindGameFeedbackMsg Ping(FindGamePingMsg msg)
        {
            Player p;
            if (!m_Players.TryGetValue(msg.playerid, out p))
                return Fail("No such player", new FindGameFeedbackMsg());
            return Feedback(p);
        }

        // Removes a waiting player; if it was matched in the meantime, its game ends.
        YesNoMsg StopFinding(StopFindingGameMsg msg)
        {
            Player p;
            if (!m_Players.TryGetValue(msg.playerid, out p))
                return Fail("No such player", new YesNoMsg());
            m_Waiting.Remove(p);
            m_Players.Remove(p.Id);
            if (p.Game != null)
                EndGame(p.Game);
            return new YesNoMsg { yes = true };
        }

        GameOptionsMsg GameOptions(GenericGameMsg msg)
        {
            Game game;
            return m_Games.TryGetValue(msg.gameid, out game) ? game.Rules : Fail("No such game", DefaultRules());
        }

        // The player who waited starts.
        YesNoMsg TurnOwner(GenericPlayerMsg msg)
        {
            Game game = FindGame(msg);
            return new YesNoMsg { yes = game != null && game.Starter.Id == msg.playerid };
        }

        Game FindGame(GenericPlayerMsg msg)
        {
            Game game;
            if (!m_Games.TryGetValue(msg.gameid, out game))
                return Fail<Game>("No such game", null);
            if (game.Starter.Id != msg.playerid && game.Joiner.Id != msg.playerid)
                return Fail<Game>("Player not in this game", null);
            return game;
        }

        YesNoMsg Placement(ShipPlacementMsg msg)
        {
            Game game = FindGame(msg);
            if (game == null)
                return new YesNoMsg();
            game.Boards[msg.playerid] = new Board { Ships = msg.ships ?? new List<ShipMsg>() };
            return new YesNoMsg { yes = true };
        }

        // Worked out on the opponent's board.
        ShotFeedbackMsg Shot(ShotMsg msg)
        {
            ShotFeedbackMsg reply = new ShotFeedbackMsg { gameid = msg.gameid, wasrejected = true };
            Game game = FindGame(msg);
            Board board;
            int col = msg.shotcoords.i, row = msg.shotcoords.j;
            if (game == null)
                return reply;
            if (!game.Boards.TryGetValue(game.Other(m_Players[msg.playerid]).Id, out board))
                return Fail("Opponent has no board", reply);
            if (col < 0 || col >= GridSize || row < 0 || row >= GridSize)
                return Fail("Shot outside the grid", reply);
            if (!board.Shots.Add((col, row)))
                return Fail("Cell already shot", reply);
            reply.wasrejected = false;
            ShipMsg ship = board.Ships.FirstOrDefault(s => Cells(s).Contains((col, row)));
            reply.washit = ship != null;
            if (ship != null && Cells(ship).All(board.Shots.Contains))
            {
                reply.shipdestroyed = true;
                reply.destroyedshipdata = ship;
            }
            return reply;
        }

        // A ship covers length cells from coords along direction.
        static IEnumerable<(int, int)> Cells(ShipMsg s)
        {
            for (int n = 0; n < s.length; n++)
                yield return (s.coords.i + n * s.direction.i, s.coords.j + n * s.direction.j);
        }

        YesNoMsg Quit(QuitBattleMsg msg)
        {
            Game game = FindGame(msg);
            if (game == null)
                return new YesNoMsg();
            Console.Error.WriteLine("[server] game " + game.Id + " ended by player " + msg.playerid + " (reason " + msg.reason + (msg.isforfeit ? ", forfeit)" : ")"));
            EndGame(game);
            return new YesNoMsg { yes = true };
        }

        void EndGame(Game game)
        {
            m_Games.Remove(game.Id);
            m_Players.Remove(game.Starter.Id);
            m_Players.Remove(game.Joiner.Id);
        }
    }
}
