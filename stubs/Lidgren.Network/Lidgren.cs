// Replacement for the Lidgren.Network library, which no registry serves: only the members that the
// game (Network, PacketManager, Cannon) and the server stand-in call, over TCP on loopback. Each
// message travels as an int32 length and its bytes; status changes arrive as messages of their own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public enum NetConnectionStatus
    {
        None,
        InitiatedConnect,
        Connected,
        Disconnected
    }

    public enum NetIncomingMessageType
    {
        StatusChanged,
        Data
    }

    public enum NetDeliveryMethod
    {
        ReliableOrdered
    }

    public class NetException : Exception
    {
        public NetException(string message) : base(message)
        {
        }
    }

    public class NetPeerConfiguration
    {
        public NetPeerConfiguration(string appIdentifier)
        {
            AppIdentifier = appIdentifier;
        }

        public string AppIdentifier { get; private set; }

        public int Port { get; set; }
    }

    public class NetOutgoingMessage
    {
        internal readonly MemoryStream Stream = new MemoryStream();
        private readonly BinaryWriter Writer;

        internal NetOutgoingMessage()
        {
            Writer = new BinaryWriter(Stream);
        }

        public void Write(byte value) { Writer.Write(value); }
        public void Write(int value) { Writer.Write(value); }
        public void Write(float value) { Writer.Write(value); }
        public void Write(double value) { Writer.Write(value); }
        public void Write(bool value) { Writer.Write(value); }
        public void Write(string value) { Writer.Write(value); }
    }

    public class NetIncomingMessage
    {
        private readonly BinaryReader Reader;

        internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender, byte[] data)
        {
            MessageType = type;
            SenderConnection = sender;
            Reader = new BinaryReader(new MemoryStream(data));
            LengthBits = data.Length * 8;
        }

        public NetIncomingMessageType MessageType { get; private set; }
        public NetConnection SenderConnection { get; private set; }
        public int LengthBits { get; private set; }

        /// <summary>
        /// Read position in bits.
        /// </summary>
        public long Position { get { return Reader.BaseStream.Position * 8; } }

        public byte ReadByte() { return Reader.ReadByte(); }
        public int ReadInt32() { return Reader.ReadInt32(); }
        public float ReadSingle() { return Reader.ReadSingle(); }
        public double ReadDouble() { return Reader.ReadDouble(); }
        public bool ReadBoolean() { return Reader.ReadBoolean(); }
        public string ReadString() { return Reader.ReadString(); }
    }

    /// <summary>
    /// Carries messages over one TcpClient, unlike Lidgren, whose connections run over UDP with its
    /// own reliability and ordering layer.
    /// </summary>
    public class NetConnection
    {
        private readonly TcpClient Client;
        private readonly NetPeer Peer;

        internal NetConnection(NetPeer peer, TcpClient client)
        {
            Peer = peer;
            Client = client;
        }

        public NetConnectionStatus Status { get; private set; }

        internal void Send(NetOutgoingMessage msg)
        {
            if (Status != NetConnectionStatus.Connected)
            {
                return;
            }
            var data = msg.Stream.ToArray();
            try
            {
                lock (Client)
                {
                    var stream = Client.GetStream();
                    stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Reports the connection, then hands each message to the peer until the stream ends.
        /// </summary>
        internal void Receive()
        {
            SetStatus(NetConnectionStatus.Connected);
            try
            {
                var reader = new BinaryReader(Client.GetStream());
                while (true)
                {
                    var data = reader.ReadBytes(reader.ReadInt32());
                    Peer.Messages.Add(new NetIncomingMessage(NetIncomingMessageType.Data, this, data));
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        internal void Close()
        {
            lock (this)
            {
                if (Status == NetConnectionStatus.Disconnected)
                {
                    return;
                }
                Client.Close();
                SetStatus(NetConnectionStatus.Disconnected);
            }
        }

        internal void SetStatus(NetConnectionStatus status)
        {
            Status = status;
            // The status message holds only the status byte; Lidgren writes a reason string after
            // that byte in its StatusChanged messages.
            Peer.Messages.Add(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, this, new[] { (byte)status }));
        }
    }

    public abstract class NetPeer
    {
        internal readonly BlockingCollection<NetIncomingMessage> Messages = new BlockingCollection<NetIncomingMessage>();

        protected NetPeer(NetPeerConfiguration config)
        {
            Configuration = config;
        }

        public NetPeerConfiguration Configuration { get; private set; }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        /// <summary>
        /// The next message, or null when none has arrived within maxMillis.
        /// </summary>
        public NetIncomingMessage WaitMessage(int maxMillis)
        {
            NetIncomingMessage msg;
            return Messages.TryTake(out msg, maxMillis) ? msg : null;
        }

        internal static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }
    }

    public class NetClient : NetPeer
    {
        public NetClient(NetPeerConfiguration config) : base(config)
        {
        }

        private NetConnection ServerConnection { get; set; }

        /// <summary>
        /// Connects in the background; the outcome arrives as a StatusChanged message.
        /// </summary>
        public NetConnection Connect(string host, int port)
        {
            var tcp = new TcpClient();
            var connection = new NetConnection(this, tcp);
            ServerConnection = connection;
            connection.SetStatus(NetConnectionStatus.InitiatedConnect);
            Run(() =>
            {
                try
                {
                    tcp.Connect(host, port);
                }
                catch (Exception)
                {
                    connection.Close();
                    return;
                }
                connection.Receive();
            });
            return connection;
        }

        /// <summary>
        /// The delivery method is ignored, since TCP keeps order anyway, and nothing is returned,
        /// where Lidgren's SendMessage returns a NetSendResult.
        /// </summary>
        public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            if (ServerConnection != null)
            {
                ServerConnection.Send(msg);
            }
        }

        /// <summary>
        /// The bye text is dropped and never reaches the server, where Lidgren sends it as the
        /// reason for the disconnect.
        /// </summary>
        public void Shutdown(string bye)
        {
            if (ServerConnection != null)
            {
                ServerConnection.Close();
            }
        }
    }

    public class NetServer : NetPeer
    {
        private TcpListener Listener;
        private readonly List<NetConnection> Connections = new List<NetConnection>();

        public NetServer(NetPeerConfiguration config) : base(config)
        {
        }

        /// <summary>
        /// The port listened on: Configuration.Port, or a free one when that is 0.
        /// </summary>
        public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

        public void Start()
        {
            // Listens on loopback only, where Lidgren binds to the configuration's LocalAddress,
            // which by default accepts any address.
            Listener = new TcpListener(IPAddress.Loopback, Configuration.Port);
            Listener.Start();
            Run(() =>
            {
                try
                {
                    while (true)
                    {
                        var connection = new NetConnection(this, Listener.AcceptTcpClient());
                        lock (Connections)
                        {
                            Connections.Add(connection);
                        }
                        Run(connection.Receive);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
        {
            recipient.Send(msg);
        }

        /// <summary>
        /// The bye text goes to no client here, where Lidgren sends it to every connection as the
        /// reason for the disconnect.
        /// </summary>
        public void Shutdown(string bye)
        {
            Listener.Stop();
            lock (Connections)
            {
                foreach (var connection in Connections)
                {
                    connection.Close();
                }
            }
        }
    }
}
