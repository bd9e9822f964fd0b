// Stand-in for the game's server, not the real one: just enough for the client to play online on this machine.
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Scripts.Network.Packets;
using Lidgren.Network;

namespace GameServer
{
    /// <summary>
    /// Accepts the game's clients over Lidgren on loopback: names players, pairs them through lobbies or
    /// matchmaking, and runs battles (health, relays, the monster, the result). One loop thread touches all state.
    /// </summary>
    public class Server
    {
        private const int Countries = 5; // entries in the game's country list
        private static readonly Dictionary<OPCODE, int> HitDamage = new Dictionary<OPCODE, int>
        {
            { OPCODE.GatlingShoot, 10 }, { OPCODE.LightningStrike, 250 }, { OPCODE.MonsterShoot, 500 }
        };

        private NetServer Net;
        private Thread Loop;
        private volatile bool Running;
        private int PlayerCount;
        private readonly Random Rng = new Random();
        private readonly Dictionary<string, Player> ByName = new Dictionary<string, Player>();
        private readonly Dictionary<NetConnection, Player> ByConnection = new Dictionary<NetConnection, Player>();
        private readonly Dictionary<int, Player> Lobbies = new Dictionary<int, Player>();
        private readonly List<Player> Queue = new List<Player>();
        private readonly List<Battle> Battles = new List<Battle>();

        private class Player
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Wins { get; set; }
            public int Loses { get; set; }
            public int Country { get; set; }
            public List<Player> History { get; } = new List<Player>();
            public NetConnection Connection { get; set; }
            public Battle Battle { get; set; }
        }

        private class Battle
        {
            public Player[] Sides { get; set; }
            public int[] Health { get; } = { 6000, 6000 };
            public bool[] Loaded { get; } = new bool[2];
            public bool Started { get; set; }
            public DateTime? MonsterAt { get; set; }
        }

        /// <summary>
        /// Binds loopback on the port (0 = a free one), starts the loop thread and returns the actual port.
        /// </summary>
        public int Start(int port)
        {
            Net = new NetServer(new NetPeerConfiguration("game") { Port = port });
            Net.Start();
            Running = true;
            Loop = new Thread(Run) { IsBackground = true };
            Loop.Start();
            return Net.Port;
        }

        public void Stop()
        {
            Running = false;
            Loop.Join();
            Net.Shutdown("bye");
        }

        public static void Main(string[] args)
        {
            var port = new Server().Start(args.Length > 0 ? int.Parse(args[0]) : CONFIG.ServerPort);
            Console.WriteLine("Game server on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Run()
        {
            while (Running)
            {
                try
                {
                    var msg = Net.WaitMessage(100);
                    if (msg != null) Handle(msg);
                    foreach (var b in Battles)
                    {
                        if (b.MonsterAt == null || b.MonsterAt > DateTime.UtcNow) continue;
                        b.MonsterAt = null;
                        SendBoth(b, OPCODE.MonsterAppears);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        private void Handle(NetIncomingMessage msg)
        {
            Player p;
            var known = ByConnection.TryGetValue(msg.SenderConnection, out p);
            if (msg.MessageType == NetIncomingMessageType.StatusChanged)
            {
                if ((NetConnectionStatus)msg.ReadByte() == NetConnectionStatus.Disconnected && known) Disconnect(p);
                return;
            }
            var op = (OPCODE)msg.ReadByte();
            if (op == OPCODE.Authorization)
            {
                Authorize(msg.SenderConnection, msg.ReadString());
                return;
            }
            if (!known) return;
            switch (op)
            {
                case OPCODE.CreateLobby:
                    Lobbies[p.Id] = p;
                    Send(p, op, m => m.Write(p.Id));
                    break;
                case OPCODE.CancelLobby:
                    Lobbies.Remove(p.Id);
                    break;
                case OPCODE.JoinLobby:
                    Player host;
                    var id = msg.ReadInt32();
                    if (id != p.Id && Lobbies.TryGetValue(id, out host)) StartBattle(host, p, OPCODE.LobbyFound);
                    break;
                case OPCODE.StartMatchmaking:
                    if (!Queue.Contains(p)) Queue.Add(p);
                    if (Queue.Count >= 2) StartBattle(Queue[0], Queue[1], OPCODE.MatchFound);
                    break;
                case OPCODE.StopMatchmaking:
                    Queue.Remove(p);
                    break;
                default:
                    if (p.Battle != null) HandleBattle(p, op, msg);
                    break;
            }
        }

        /// <summary>
        /// Finds or makes the record for the name (an empty name always makes a new one) and binds it to the connection.
        /// </summary>
        private void Authorize(NetConnection conn, string name)
        {
            Player p;
            if (string.IsNullOrEmpty(name) || !ByName.TryGetValue(name, out p))
            {
                p = new Player { Id = ++PlayerCount, Country = (PlayerCount - 1) % Countries };
                p.Name = string.IsNullOrEmpty(name) ? "Player" + p.Id : name;
                ByName[p.Name] = p;
            }
            if (p.Connection != null) ByConnection.Remove(p.Connection);
            p.Connection = conn;
            ByConnection[conn] = p;
            Send(p, OPCODE.Authorization, m => WritePlayer(m, p));
        }

        private void Disconnect(Player p)
        {
            ByConnection.Remove(p.Connection);
            p.Connection = null;
            Lobbies.Remove(p.Id);
            Queue.Remove(p);
            if (p.Battle != null) EndBattle(p.Battle, p);
        }

        /// <summary>
        /// Takes both out of lobbies and the queue and tells each about the other, with three fresh cannons.
        /// </summary>
        private void StartBattle(Player a, Player b, OPCODE op)
        {
            var battle = new Battle { Sides = new[] { a, b } };
            Battles.Add(battle);
            foreach (var p in battle.Sides)
            {
                Lobbies.Remove(p.Id);
                Queue.Remove(p);
                p.Battle = battle;
            }
            Send(a, op, m => WriteOpponent(m, b));
            Send(b, op, m => WriteOpponent(m, a));
        }

        /// <summary>
        /// Applies damage and relays to the opponent (index s = sender, o = opponent); ends the battle at 0 health.
        /// </summary>
        private void HandleBattle(Player sender, OPCODE op, NetIncomingMessage msg)
        {
            var battle = sender.Battle;
            var s = battle.Sides[0] == sender ? 0 : 1;
            var o = 1 - s;
            var opponent = battle.Sides[o];
            var h = battle.Health;
            if (HitDamage.ContainsKey(op))
            {
                h[o] -= HitDamage[op];
                Send(opponent, op, m => m.Write(h[o]));
            }
            else if (op == OPCODE.CannonShoot)
            {
                var cannon = msg.ReadByte();
                h[o] -= 60;
                Send(opponent, op, m => { m.Write(cannon); m.Write(h[o]); m.Write(h[s]); });
            }
            else if (op == OPCODE.CannonCrash)
            {
                var cannon = msg.ReadByte();
                h[s] -= 60;
                Send(opponent, op, m => { m.Write((byte)1); m.Write(cannon); m.Write(h[o]); m.Write(h[s]); });
            }
            else if (op == OPCODE.CloudAppear || op == OPCODE.CloudHide)
            {
                Send(opponent, op, m => { });
            }
            else if (op == OPCODE.GetTimeline)
            {
                Send(sender, op, m =>
                {
                    for (var i = 0; i < 3; i++) WriteList(m, AppearTimes(), m.Write);
                    WriteList(m, Cooldowns(), m.Write);
                });
            }
            else if (op == OPCODE.LoadingCallback)
            {
                battle.Loaded[s] = true;
                if (!battle.Loaded[o] || battle.Started) return;
                battle.Started = true;
                battle.MonsterAt = DateTime.UtcNow.AddSeconds(20);
                SendBoth(battle, OPCODE.StartBattle);
            }
            else if (op == OPCODE.LeaveBattle)
            {
                EndBattle(battle, sender);
                return;
            }
            if (h[s] <= 0 || h[o] <= 0) EndBattle(battle, h[s] <= 0 ? sender : opponent);
        }

        /// <summary>
        /// Sends the results (not to a disconnected side), counts the win and loss, adds each to the other's history.
        /// </summary>
        private void EndBattle(Battle battle, Player loser)
        {
            var winner = battle.Sides[battle.Sides[0] == loser ? 1 : 0];
            Battles.Remove(battle);
            Send(winner, OPCODE.GetBattleResult, m => m.Write(true));
            Send(loser, OPCODE.GetBattleResult, m => m.Write(false));
            winner.Wins++;
            loser.Loses++;
            foreach (var pair in new[] { new[] { winner, loser }, new[] { loser, winner } })
            {
                pair[0].Battle = null;
                pair[0].History.Insert(0, pair[1]);
                if (pair[0].History.Count > 5) pair[0].History.RemoveAt(5);
            }
        }

        private void SendBoth(Battle battle, OPCODE op)
        {
            foreach (var p in battle.Sides) Send(p, op, m => { });
        }

        private void Send(Player p, OPCODE op, Action<NetOutgoingMessage> write)
        {
            if (p.Connection == null) return;
            var msg = Net.CreateMessage();
            msg.Write((byte)op);
            write(msg);
            Net.SendMessage(msg, p.Connection, NetDeliveryMethod.ReliableOrdered);
        }

        private static void WritePlayer(NetOutgoingMessage m, Player p)
        {
            m.Write(p.Id);
            m.Write(p.Name);
            m.Write(p.Wins);
            m.Write(p.Loses);
            m.Write(p.Country);
            m.Write(p.History.Count);
            foreach (var h in p.History)
            {
                m.Write(h.Id);
                m.Write(h.Name);
            }
        }

        /// <summary>
        /// The opponent's PlayerData, then 3 fresh cannons: time, appear times, cooldowns, damage.
        /// </summary>
        private void WriteOpponent(NetOutgoingMessage m, Player opponent)
        {
            WritePlayer(m, opponent);
            m.Write(3);
            for (var i = 0; i < 3; i++)
            {
                m.Write(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0);
                WriteList(m, AppearTimes(), m.Write);
                WriteList(m, Cooldowns(), m.Write);
                m.Write(60);
            }
        }

        private static void WriteList<T>(NetOutgoingMessage m, List<T> list, Action<T> write)
        {
            m.Write(list.Count);
            list.ForEach(write);
        }

        /// <summary>
        /// 15 Unix seconds, the i-th random in [start + 4i, start + 4i + 4) with start = now + 5.
        /// </summary>
        private List<int> AppearTimes()
        {
            var start = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5;
            var list = new List<int>();
            for (var i = 0; i < 15; i++) list.Add(Rng.Next(start + 4 * i, start + 4 * i + 4));
            return list;
        }

        /// <summary>
        /// 15 cooldowns from 2 seconds, each 7% shorter than the one before.
        /// </summary>
        private static List<float> Cooldowns()
        {
            var list = new List<float>();
            float cd = 2;
            for (var i = 0; i < 15; i++)
            {
                list.Add(cd);
                cd -= cd / 100 * 7;
            }
            return list;
        }
    }
}
