using System;
using System.Collections.Generic;
using Assets.Scripts.Extensions.Additional;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Packets;
using Assets.Scripts.Network.Packets.Battle;
using Lidgren.Network;

/// <summary>
/// Sends the game's messages to the server, and hands each incoming one, read into args, to every
/// handler registered for its opcode. Handlers run on the receiving thread.
/// </summary>
public class PacketManager
{
    private static Dictionary<OPCODE, Func<NetIncomingMessage, object[]>> Readers = new Dictionary<OPCODE, Func<NetIncomingMessage, object[]>>();

    private readonly Dictionary<OPCODE, List<Action<object[]>>> Handlers = new Dictionary<OPCODE, List<Action<object[]>>>();

    public static PacketManager Instance { get; } = new PacketManager();

    /// <summary>
    /// Registers the payload readers. An opcode without a reader carries no payload.
    /// </summary>
    public static void Init()
    {
        Readers = new Dictionary<OPCODE, Func<NetIncomingMessage, object[]>>
        {
            { OPCODE.Authorization, msg => new object[] { PlayerData.DeSerialize(msg) } },
            { OPCODE.CreateLobby, msg => new object[] { msg.ReadInt32() } },
            { OPCODE.LobbyFound, BattlePackets.ReadOpponent },
            { OPCODE.MatchFound, BattlePackets.ReadOpponent },
            { OPCODE.GatlingShoot, BattlePackets.ReadHealth },
            { OPCODE.CannonShoot, BattlePackets.ReadCannonShoot },
            { OPCODE.CannonCrash, BattlePackets.ReadCannonCrash },
            { OPCODE.GetTimeline, BattlePackets.ReadTimelines },
            { OPCODE.LightningStrike, BattlePackets.ReadHealth },
            { OPCODE.MonsterShoot, BattlePackets.ReadHealth },
            { OPCODE.GetBattleResult, BattlePackets.ReadResult }
        };
    }

    public void RegisterPostHandler(Action<object[]> handler, OPCODE opcode)
    {
        lock (Handlers)
        {
            if (!Handlers.ContainsKey(opcode))
            {
                Handlers[opcode] = new List<Action<object[]>>();
            }
            Handlers[opcode].Add(handler);
        }
    }

    public void RemovePostHandler(Action<object[]> handler, OPCODE opcode)
    {
        lock (Handlers)
        {
            if (Handlers.ContainsKey(opcode))
            {
                Handlers[opcode].Remove(handler);
            }
        }
    }

    /// <summary>
    /// The opcode byte, then each argument by its type.
    /// </summary>
    public void Send(OPCODE opcode, params object[] args)
    {
        var msg = Network.Instance.Client.CreateMessage();
        msg.Write((byte)opcode);
        foreach (var arg in args)
        {
            msg.WriteObject(arg);
        }
        Network.Instance.Client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Reads the opcode and its payload, then calls a copy of the opcode's handlers, since a
    /// handler may remove itself.
    /// </summary>
    public void Handle(NetIncomingMessage msg)
    {
        var opcode = (OPCODE)msg.ReadByte();
        Func<NetIncomingMessage, object[]> reader;
        var args = Readers.TryGetValue(opcode, out reader) ? reader(msg) : new object[0];
        Action<object[]>[] handlers;
        lock (Handlers)
        {
            handlers = Handlers.ContainsKey(opcode) ? Handlers[opcode].ToArray() : new Action<object[]>[0];
        }
        foreach (var handler in handlers)
        {
            handler(args);
        }
    }
}
