using System.Collections.Generic;
using Lidgren.Network;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// A player's profile: record, country (-1 for none) and past opponents.
    /// </summary>
    internal class PlayerData
    {
        public PlayerData(int id, string name)
        {
            ID = id;
            Name = name;
            CurrentCountry = -1;
            History = new List<PlayerData>();
        }

        public int ID { get; private set; }
        public string Name { get; private set; }
        public int Wins { get; private set; }
        public int Loses { get; private set; }
        public int CurrentCountry { get; private set; }
        public List<PlayerData> History { get; private set; }

        public void WriteBattleResult(bool won)
        {
            if (won)
            {
                Wins++;
            }
            else
            {
                Loses++;
            }
        }

        /// <summary>
        /// Wire order is id, name, wins, loses and country as int32s but the name, then the history
        /// count and per entry its id and name.
        /// </summary>
        public static PlayerData DeSerialize(NetIncomingMessage reader)
        {
            var data = new PlayerData(reader.ReadInt32(), reader.ReadString());
            data.Wins = reader.ReadInt32();
            data.Loses = reader.ReadInt32();
            data.CurrentCountry = reader.ReadInt32();
            var count = reader.ReadInt32();
            // Each entry takes at least 5 bytes: its id and the length of its name.
            if (count < 0 || count > (reader.LengthBits - reader.Position) / 40)
            {
                throw new NetException("Invalid history size");
            }
            for (int i = 0; i < count; i++)
            {
                data.History.Add(new PlayerData(reader.ReadInt32(), reader.ReadString()));
            }
            return data;
        }
    }
}
