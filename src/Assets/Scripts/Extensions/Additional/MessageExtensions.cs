using System.Collections.Generic;
using Lidgren.Network;

namespace Assets.Scripts.Extensions.Additional
{
    /// <summary>
    /// Message read and write helpers for the packets.
    /// </summary>
    public static class MessageExtensions
    {
        /// <summary>
        /// Writes a packet argument by its type: byte, int, float, double, bool or string.
        /// </summary>
        public static void WriteObject(this NetOutgoingMessage msg, object value)
        {
            switch (value)
            {
                case byte b: msg.Write(b); break;
                case int i: msg.Write(i); break;
                case float f: msg.Write(f); break;
                case double d: msg.Write(d); break;
                case bool flag: msg.Write(flag); break;
                case string s: msg.Write(s); break;
                default: throw new NetException("Unsupported argument type " + value.GetType());
            }
        }

        /// <summary>
        /// A count, then that many int32 values.
        /// </summary>
        public static List<int> ReadIntList(this NetIncomingMessage msg)
        {
            var list = new List<int>();
            for (int count = msg.ReadInt32(); count > 0; --count)
            {
                list.Add(msg.ReadInt32());
            }
            return list;
        }

        /// <summary>
        /// A count, then that many float values.
        /// </summary>
        public static List<float> ReadFloatList(this NetIncomingMessage msg)
        {
            var list = new List<float>();
            for (int count = msg.ReadInt32(); count > 0; --count)
            {
                list.Add(msg.ReadSingle());
            }
            return list;
        }
    }
}
