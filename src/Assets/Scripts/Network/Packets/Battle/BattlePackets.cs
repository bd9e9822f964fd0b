using Assets.Scripts.Extensions.Additional;
using Lidgren.Network;

namespace Assets.Scripts.Network.Packets.Battle
{
    /// <summary>
    /// Readers that turn the battle messages' payloads into their handlers' args.
    /// </summary>
    internal static class BattlePackets
    {
        /// <summary>
        /// LobbyFound and MatchFound: the opponent, then a count and that many cannons.
        /// </summary>
        public static object[] ReadOpponent(NetIncomingMessage msg)
        {
            var enemy = PlayerData.DeSerialize(msg);
            var cannons = new Cannon[msg.ReadInt32()];
            for (int i = 0; i < cannons.Length; i++)
            {
                cannons[i] = Cannon.DeSerialize(msg);
            }
            return new object[] { enemy, cannons };
        }

        /// <summary>
        /// GatlingShoot, LightningStrike and MonsterShoot: the receiver's health.
        /// </summary>
        public static object[] ReadHealth(NetIncomingMessage msg)
        {
            return new object[] { msg.ReadInt32() };
        }

        public static object[] ReadCannonShoot(NetIncomingMessage msg)
        {
            return new object[] { msg.ReadByte(), msg.ReadInt32(), msg.ReadInt32() };
        }

        public static object[] ReadCannonCrash(NetIncomingMessage msg)
        {
            return new object[] { msg.ReadByte(), msg.ReadByte(), msg.ReadInt32(), msg.ReadInt32() };
        }

        /// <summary>
        /// One appear list per cannon, then the cooldown list they share.
        /// </summary>
        public static object[] ReadTimelines(NetIncomingMessage msg)
        {
            var appear = new[] { msg.ReadIntList(), msg.ReadIntList(), msg.ReadIntList() };
            return new object[] { appear, msg.ReadFloatList() };
        }

        public static object[] ReadResult(NetIncomingMessage msg)
        {
            return new object[] { msg.ReadBoolean() };
        }
    }
}
