using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Assets.Scripts.AI;
using Assets.Scripts.Battle;
using Assets.Scripts.Extensions.Additional;
using Assets.Scripts.Network.Packets;
using GooglePlayGames;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the host does, with the example's scenes and a fixed frame time.
/// </summary>
static class Host
{
    static Host()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ClosedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
    }

    /// <summary>
    /// A loopback port nothing listens on, so the menu goes offline.
    /// </summary>
    public static int ClosedPort { get; private set; }

    /// <summary>
    /// The server port the game is pointed at on each start.
    /// </summary>
    public static int Port { get; set; }

    public static string Start(int level, string prefs = "")
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, prefs);
        PlayerPrefs.Path = path;
        CONFIG.ServerPort = Port;
        BattleData.FirstRun = true;
        PlayGamesPlatform.Instance.Reports.Clear();
        Engine.Builder = Scenes.Build;
        Engine.Load(level);
        return path;
    }

    /// <summary>
    /// An offline battle against a bot that never fires.
    /// </summary>
    public static void PassiveBattle()
    {
        Start(1);
        BattleData.Instance.Single = true;
        BattleData.Dif = (Dificulty)Activator.CreateInstance(typeof(Dificulty), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { 1000f, 1000f, -1, -1 }, null);
        Engine.Load(2);
        Until(() => BattleManager.Started);
    }

    /// <summary>
    /// Six successful shots, again until no cannon's window runs out in the same frame.
    /// </summary>
    public static void EarnCloud()
    {
        for (int i = 0; i < 10 && !Find<Image>("PlayerCloud").enabled; i++)
        {
            foreach (var cannon in BattleData.Instance.Cannons)
            {
                cannon.ShootStreak = 2;
            }
            Frames(1);
        }
        Assert.True(Find<Image>("PlayerCloud").enabled);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(0.02f);
        }
    }

    /// <summary>
    /// Steps frames until done, sleeping each frame so that network messages arrive; a sleep of 20
    /// runs the game at about real time.
    /// </summary>
    public static void Until(Func<bool> done, double seconds = 10, int sleep = 1)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            Engine.Frame(0.02f);
            Thread.Sleep(sleep);
        }
        Assert.True(done());
    }

    /// <summary>
    /// Steps frames for a while, for what must not happen.
    /// </summary>
    public static void Wait(double seconds)
    {
        var clock = Stopwatch.StartNew();
        Until(() => clock.Elapsed.TotalSeconds >= seconds, seconds + 1);
    }

    public static T Find<T>(string name) where T : Component
    {
        return Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
    }

    public static bool Active(string name)
    {
        return Find<Transform>(name) != null;
    }

    public static void Click(string name)
    {
        Find<Button>(name).onClick.Invoke();
    }

    public static NetIncomingMessage Incoming(params object[] fields)
    {
        var msg = new NetOutgoingMessage();
        foreach (var field in fields)
        {
            msg.WriteObject(field);
        }
        return new NetIncomingMessage(NetIncomingMessageType.Data, null, msg.Stream.ToArray());
    }
}

/// <summary>
/// The server stand-in on a free loopback port, and raw clients that play the other side.
/// </summary>
sealed class Online : IDisposable
{
    public readonly GameServer.Server Server = new GameServer.Server();

    public Online()
    {
        Host.Port = Server.Start(0);
    }

    /// <summary>
    /// The game's player, signed in as alice and in the menu.
    /// </summary>
    public void Connect()
    {
        Host.Start(1, "Name=alice");
        Host.Until(() => Host.Active("menu_panel") && !Host.Active("connection_panel"));
    }

    public NetClient Player(string name)
    {
        var client = new NetClient(new NetPeerConfiguration("Game"));
        client.Connect("localhost", Host.Port);
        while ((NetConnectionStatus)client.WaitMessage(5000).ReadByte() != NetConnectionStatus.Connected)
        {
        }
        Send(client, OPCODE.Authorization, name);
        Expect(client, OPCODE.Authorization);
        return client;
    }

    /// <summary>
    /// alice joins bob's lobby, both load, and the countdown has run.
    /// </summary>
    public NetClient Battle()
    {
        Connect();
        var bob = Player("bob");
        Send(bob, OPCODE.CreateLobby);
        Host.Find<InputField>("input_field").text = Expect(bob, OPCODE.CreateLobby).ReadInt32().ToString();
        Host.Click("join_lobby");
        Expect(bob, OPCODE.LobbyFound);
        Send(bob, OPCODE.LoadingCallback);
        Host.Until(() => BattleManager.Started);
        return bob;
    }

    public static void Send(NetClient client, OPCODE opcode, params object[] args)
    {
        var msg = client.CreateMessage();
        msg.Write((byte)opcode);
        foreach (var arg in args)
        {
            msg.WriteObject(arg);
        }
        client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// The next data message with that opcode, read past the opcode; others are skipped.
    /// </summary>
    public static NetIncomingMessage Expect(NetClient client, OPCODE opcode)
    {
        while (true)
        {
            var msg = client.WaitMessage(5000);
            Assert.NotNull(msg);
            if (msg.MessageType == NetIncomingMessageType.Data && (OPCODE)msg.ReadByte() == opcode)
            {
                return msg;
            }
        }
    }

    public void Dispose()
    {
        Server.Stop();
        SpinWait.SpinUntil(() => Assets.Scripts.Network.Network.Instance.Status == NetConnectionStatus.Disconnected, 5000);
        Host.Port = Host.ClosedPort;
        Engine.Load(0);
    }
}
