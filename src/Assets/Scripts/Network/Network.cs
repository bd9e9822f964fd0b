using System;
using System.Threading;
using Assets.Scripts.Battle;
using Assets.Scripts.Network.Packets;
using Lidgren.Network;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// The connection to the game's server. A background thread connects, signs in with the saved
    /// name and hands every data message to PacketManager.
    /// </summary>
    public class Network
    {
        private Network()
        {
            Client = new NetClient(new NetPeerConfiguration("Game"));
            Status = NetConnectionStatus.Disconnected;
        }

        public static Network Instance { get; } = new Network();

        public static event Action OnOfflineMode;

        /// <summary>
        /// True while connected to the server, false once offline.
        /// </summary>
        public static bool OnlinePlaying { get; private set; }

        public NetConnectionStatus Status { get; private set; }

        internal NetClient Client { get; private set; }

        /// <summary>
        /// Connects from the next frame on, so that the caller has subscribed to OnOfflineMode
        /// before the connection can fail.
        /// </summary>
        public static void Init()
        {
            TaskExecutor.Instance.ScheduleTask(() => new Thread(Instance.Run) { IsBackground = true }.Start());
        }

        private void Run()
        {
            Client.Connect(CONFIG.ServerHost, CONFIG.ServerPort);
            while (true)
            {
                var msg = Client.WaitMessage(Timeout.Infinite);
                if (msg.MessageType == NetIncomingMessageType.Data)
                {
                    try
                    {
                        PacketManager.Instance.Handle(msg);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                    }
                    continue;
                }
                Status = (NetConnectionStatus)msg.ReadByte();
                if (Status == NetConnectionStatus.Connected)
                {
                    OnlinePlaying = true;
                    PacketManager.Instance.Send(OPCODE.Authorization, BattleData.Instance.Data.Name);
                }
                else if (Status == NetConnectionStatus.Disconnected)
                {
                    OnlinePlaying = false;
                    if (OnOfflineMode != null) OnOfflineMode();
                    return;
                }
            }
        }
    }
}
