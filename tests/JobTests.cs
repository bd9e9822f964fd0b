/*
 * End-to-end tests that play the game through Host, the way a player would. Host.Start loads a
 * level with a fresh temp prefs file. Frames and Until step Engine at 0.02 s per frame. Find and
 * Click reach UI components by object name, but only among active objects. Offline tests need
 * Host.Port to be the closed loopback port: that is its value at start-up, and Online.Dispose sets
 * it back. Online tests wrap their body in an Online, whose constructor starts the server and
 * points Host.Port at it. Tests run one at a time because Engine, BattleData and the network hold
 * static state that every test shares.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.AI;
using Assets.Scripts.Battle;
using Assets.Scripts.Misc;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Packets;
using GooglePlayGames;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// One test a job, run as a player runs it.
/// </summary>
public class OfflineJobTests
{
    [Fact]
    public void FirstStartAsksTheLanguageAndTheNextGoesStraightToTheMenu()
    {
        // Empty prefs make this a first start. The returned path is the file the game saves into.
        var prefs = Host.Start(0);
        var logo = Host.Find<Image>("logo");
        // Ten frames come to 0.2 s of game time, and the logo's alpha must already have risen
        // above zero by then.
        Host.Frames(10);
        Assert.True(logo.color.a > 0f);
        Host.Until(() => Host.Active("lang_select"));
        Assert.False(logo.enabled);
        Host.Click("russian");
        Host.Frames(1);
        Assert.Equal(LanguageSystem.Language.Russian, BattleData.Language);
        Assert.Contains("Lang=1", File.ReadAllLines(prefs));
        Assert.True(Host.Active("Menu"));

        // Host.Start would write a new empty prefs file. Pointing PlayerPrefs.Path back at the
        // saved file makes this second load read Lang=1.
        PlayerPrefs.Path = prefs;
        Engine.Load(0);
        var picker = false;
        // The |= keeps a record of whether the language picker showed on any frame before the menu
        // did. Until stops at whichever comes first.
        Host.Until(() => (picker |= Host.Active("lang_select")) || Host.Active("Menu"));
        Assert.False(picker);
    }

    [Fact]
    public void MenuWithoutServerShowsTheOfflineNoticeForTwoSeconds()
    {
        // Host.Port is the closed port here, so connecting fails and the menu goes offline.
        Host.Start(1);
        Assert.True(Host.Active("connection_panel"));
        Host.Until(() => Host.Active("offline_panel"));
        Assert.False(Host.Active("connection_panel"));
        // 90 frames are 1.8 s of game time after the notice appeared, so the menu must still be
        // hidden.
        Host.Frames(90);
        Assert.False(Host.Active("menu_panel"));
        // 15 more frames make 2.1 s in total, which is past two seconds: the notice is gone and
        // the menu is back.
        Host.Frames(15);
        Assert.True(Host.Active("menu_panel"));
        Assert.False(Host.Active("offline_panel"));
    }

    [Fact]
    public void SettingsLoadIntoTheGameAndSaveBack()
    {
        // Each prefs line is one Key=value pair. SettingsManager, BattleData and the battle scene
        // must all reflect them.
        var prefs = Host.Start(1, "LeftHand=1\nName=zed\nMusic=0\nSFX=0\n");
        Assert.True(BattleData.LeftHand);
        Assert.Equal("zed", BattleData.Instance.Data.Name);
        Assert.False(SettingsManager.Music);
        Object.FindObjectOfType<MainMenuManager>().PlayOfflind(0);
        Host.Frames(1);
        Assert.Equal(1f, Host.Find<Transform>("top").localScale.x);
        Assert.False(Host.Find<AudioSource>("sound").enabled);

        SettingsManager.SFX = true;
        MainMenuManager.SavePrefs();
        SettingsManager.Music = true;
        // Music is set only after SavePrefs, so the file still reads Music=0. Lang=0 is written
        // after the keys that were loaded.
        Assert.Equal(new[] { "LeftHand=1", "Name=zed", "Music=0", "SFX=1", "Lang=0" }, File.ReadAllLines(prefs));
    }

    [Fact]
    public void OfflineBattleTradesFireWithTheBot()
    {
        Host.Start(1);
        Object.FindObjectOfType<MainMenuManager>().PlayOfflind(0);
        Object.FindObjectOfType<MainMenuManager>().PlayOfflind(7);
        Host.Frames(1);
        // After one frame the offline battle shows a countdown starting at "3", with no waiting
        // panel.
        Assert.Equal("3", Host.Find<Text>("countdown").text);
        Assert.False(Host.Active("waiting_panel"));
        Assert.Equal(30, Bot.Instance.Dificulty.CannonChance);
        Host.Until(() => BattleManager.Started);
        Assert.False(Host.Active("countdown_panel"));
        var player = BattleManager.PlayerCastle;
        var enemy = BattleManager.EnemyCastle;

        Host.Click("gatling_button");
        // One gatling tap takes 10 off the enemy castle. This agrees with the 6000 used for the
        // progress bar below, since 6000 - 10 = 5990.
        Assert.Equal(5990f, enemy.Health);
        Assert.True(Host.Find<Animator>("gatling").GetBool("Fire"));
        var health = player.Health;
        // The cannon is not active yet, so tapping it costs the player's own castle 60.
        Host.Click("cannon1");
        Assert.Equal(health - 60f, player.Health);

        var cannon = BattleData.Instance.Cannons[0];
        // Once the cannon is active, the same tap costs the enemy 60 instead.
        Host.Until(() => cannon.Active);
        health = enemy.Health;
        Host.Click("cannon1");
        Assert.Equal(health - 60f, enemy.Health);

        Host.EarnCloud();
        health = enemy.Health;
        // Setting the slider raises onValueChanged at once, so the 250 damage and the Lightning
        // object being turned off are visible without a frame.
        Host.Find<Slider>("Lightning").value = 0.5f;
        Assert.Equal(health - 250f, enemy.Health);
        Assert.False(Host.Active("Lightning"));

        Host.Until(() => player.Health < 5900f);
        health = player.Health;
        Host.Frames(1);
        // The bot may hit during this frame. The bar's fill must therefore lie between the health
        // after the frame and the health before it, both divided by 6000.
        Assert.InRange(Host.Find<Image>("progress").fillAmount, player.Health / 6000f, health / 6000f);
    }

    [Fact]
    public void VictoryReportsAchievementsAndTheResultButtonReturnsToTheMenu()
    {
        Host.Start(1);
        Object.FindObjectOfType<MainMenuManager>().PlayOfflind(0);
        Host.Until(() => BattleManager.Started);
        // The loop taps the gatling and steps one frame each time until the enemy castle's health
        // reaches zero.
        while (BattleManager.EnemyCastle.Health > 0)
        {
            Host.Click("gatling_button");
            Host.Frames(1);
        }
        var reports = PlayGamesPlatform.Instance.Reports;
        Assert.Contains("achievement FirstWin 100", reports);
        Assert.Contains("achievement Madness 100", reports);
        Assert.Contains("achievement General +1", reports);
        Assert.Contains("score 1 on LEADERBOARD_WINS_ID", reports);
        Assert.True(Host.Active("PlayerDarkness"));

        Host.Until(() => Host.Active("result_panel"));
        Assert.Equal("victory!", Host.Find<Text>("result_text").text);
        var button = Host.Find<Button>("result_button");
        // The result button starts out non-interactable and only becomes tappable later, along
        // with the "tap" hint.
        Assert.False(button.interactable);
        Host.Until(() => button.interactable);
        Assert.True(Host.Active("tap"));
        Host.Click("result_button");
        Host.Frames(1);
        Assert.True(Host.Active("Menu"));
    }

    [Fact]
    public void QuitShowsTheAdSignsOutAndQuits()
    {
        Host.Start(1);
        Host.Until(() => Host.Active("menu_panel"));
        Host.Click("quit");
        Assert.False(PlayGamesPlatform.Instance.localUser.authenticated);
        Assert.False(Engine.Running);
        // Delegates compare equal by target and method. Rebuilding QuitCallback on the same Quit
        // component therefore removes the handler this scene added to the static
        // AdMobInterstitial.
        AdMobInterstitial.RemoveCallback((EventHandler)Delegate.CreateDelegate(typeof(EventHandler), Object.FindObjectOfType<Quit>(), "QuitCallback"));
    }

    [Fact]
    public void HistoryPanelShowsTheRecordBattleDataHolds()
    {
        Host.Start(1);
        // Two wins and one loss are written before the menu shows, and the history panel must show
        // them as "2" and "1".
        BattleData.Instance.Data.WriteBattleResult(true);
        BattleData.Instance.Data.WriteBattleResult(true);
        BattleData.Instance.Data.WriteBattleResult(false);
        Host.Until(() => Host.Active("menu_panel"));
        Host.Click("history");
        Assert.Equal("2", Host.Find<Text>("history_wins").text);
        Assert.Equal("1", Host.Find<Text>("history_loses").text);
    }
}

public class OnlineJobTests
{
    [Fact]
    public void ConnectShowsTheServersRecord()
    {
        using (var online = new Online())
        {
            // Host.Start is used instead of online.Connect so the connection panel can be seen
            // before the server replies.
            Host.Start(1, "Name=alice");
            Assert.True(Host.Active("connection_panel"));
            Host.Until(() => Host.Active("menu_panel"));
            Assert.False(Host.Active("connection_panel"));
            Assert.Equal("alice", Host.Find<InputField>("name").text);
            Assert.Equal("0", Host.Find<Text>("wins").text);
            Assert.True(Network.OnlinePlaying);
        }
    }

    [Fact]
    public void LobbyCreateCancelAndJoin()
    {
        using (var online = new Online())
        {
            online.Connect();
            var bob = online.Player("bob");
            Host.Click("create_lobby");
            var id = Host.Find<Text>("id");
            // The id text stays empty until the server's answer to create_lobby arrives.
            Host.Until(() => id.text != string.Empty);
            Host.Click("cancel_lobby");
            Host.Wait(0.2);
            // The lobby was cancelled, so bob joining its old id must not start a battle during
            // the half second of frames that follow.
            Online.Send(bob, OPCODE.JoinLobby, int.Parse(id.text));
            Host.Wait(0.5);
            Assert.Null(BattleManager.Instance);

            Online.Send(bob, OPCODE.CreateLobby);
            var bobLobby = Online.Expect(bob, OPCODE.CreateLobby).ReadInt32();
            // This join happens before the input field holds bob's id, and it must not lead to a
            // battle.
            Host.Click("join_lobby");
            Host.Wait(0.5);
            Assert.Null(BattleManager.Instance);
            Host.Find<InputField>("input_field").text = bobLobby.ToString();
            Host.Click("join_lobby");
            Host.Until(() => BattleManager.Instance != null);
            Assert.Equal("bob", BattleData.Instance.EnemyData.Name);
            Assert.Equal("bob", Host.Find<Transform>("enemy_health").FindChild("player_name").GetComponent<Text>().text);
            // The LobbyFound message that bob receives carries alice's serialized player data.
            Assert.Equal("alice", PlayerData.DeSerialize(Online.Expect(bob, OPCODE.LobbyFound)).Name);
        }
    }

    [Fact]
    public void MatchmakingPairsTwoSearchingPlayers()
    {
        using (var online = new Online())
        {
            online.Connect();
            var bob = online.Player("bob");
            Host.Click("find_match");
            // Cancelling straight after searching means bob's later search must find nobody to
            // pair with.
            Host.Click("cancel_match");
            Host.Wait(0.2);
            Online.Send(bob, OPCODE.StartMatchmaking);
            Host.Wait(0.5);
            Assert.Null(BattleManager.Instance);

            Host.Click("find_match");
            Host.Until(() => BattleManager.Instance != null);
            Assert.Equal("bob", BattleData.Instance.EnemyData.Name);
            Assert.Equal(3, BattleData.Instance.Cannons.Length);
        }
    }

    [Fact]
    public void OnlineBattleRelaysEveryShotAndEndsWithTheServersResult()
    {
        using (var online = new Online())
        {
            var bob = online.Battle();
            var player = BattleManager.PlayerCastle;
            var enemy = BattleManager.EnemyCastle;

            Host.Click("gatling_button");
            // The server relays alice's shot to bob with the enemy's new health: 6000 - 10 = 5990.
            Assert.Equal(5990, Online.Expect(bob, OPCODE.GatlingShoot).ReadInt32());
            var cannon = BattleData.Instance.Cannons[1];
            Host.Until(() => cannon.Active);
            Host.Click("cannon2");
            var shot = Online.Expect(bob, OPCODE.CannonShoot);
            Assert.Equal(1, shot.ReadByte());
            // Tapping cannon2 sends its index, 1, and the health after a 60 hit, 5990 - 60 = 5930.
            Assert.Equal(5930, shot.ReadInt32());
            Host.Click("cannon2");
            var crash = Online.Expect(bob, OPCODE.CannonCrash);
            Assert.Equal(1, crash.ReadByte());
            Assert.Equal(1, crash.ReadByte());
            Host.EarnCloud();
            Online.Expect(bob, OPCODE.CloudAppear);
            Host.Find<Slider>("Lightning").value = 0.5f;
            // The lightning takes 250 more: 5930 - 250 = 5680.
            Assert.Equal(5680, Online.Expect(bob, OPCODE.LightningStrike).ReadInt32());
            var misses = 0;
            Action onMiss = () => misses++;
            CannonManager.OnMiss += onMiss;
            Host.EarnCloud();
            Host.Until(() => !Host.Find<Image>("PlayerCloud").enabled);
            CannonManager.OnMiss -= onMiss;
            // The second cloud is left unused until it disappears, and OnMiss must be raised for
            // it exactly once.
            Assert.Equal(1, misses);

            var health = player.Health;
            Online.Send(bob, OPCODE.GatlingShoot);
            Host.Until(() => player.Health <= health - 10f);
            Online.Send(bob, OPCODE.CannonShoot, (byte)2);
            // Bob's CannonShoot with index 2 must set the Fire trigger on the Animator of the
            // enemy's cannon3.
            Host.Until(() => Host.Find<Transform>("enemy").FindChild("cannon3").GetComponent<Animator>().Triggers.Contains("Fire"));
            Online.Send(bob, OPCODE.CannonCrash, (byte)0);
            // The crash that bob reports takes 60 from the enemy castle: 5680 - 60 = 5620.
            Host.Until(() => enemy.Health == 5620f);
            Online.Send(bob, OPCODE.CloudAppear);
            Host.Until(() => Host.Find<Image>("EnemyCloud").enabled);
            health = player.Health;
            Online.Send(bob, OPCODE.LightningStrike);
            Host.Until(() => !Host.Find<Image>("EnemyCloud").enabled && player.Health <= health - 250f);

            // Select is lazy, so each evaluation looks the three sliders up again. A slider that
            // appears later is then found.
            var slider = new[] { "MonsterSlideDown", "MonsterSlideRight", "MonsterSlideLeft" }.Select(Host.Find<Slider>);
            // With a 20 ms sleep the game runs at about real time, and up to 30 s are allowed for
            // a monster slider to show.
            Host.Until(() => slider.Any(s => s != null), 30, 20);
            Online.Expect(bob, OPCODE.MonsterAppears);
            slider.First(s => s != null).value = 0.5f;
            // The monster hit takes 500: 5620 - 500 = 5120.
            Assert.Equal(5120, Online.Expect(bob, OPCODE.MonsterShoot).ReadInt32());
            health = player.Health;
            Online.Send(bob, OPCODE.MonsterShoot);
            Host.Until(() => player.Health <= health - 500f);
            Host.Until(() => Host.Find<Transform>("enemy").FindChild("MonsterCannon").GetComponent<Animator>().Triggers.Contains("Fire"));

            // Bob leaving counts as a victory for alice, and the result is reported to the
            // leaderboard.
            Online.Send(bob, OPCODE.LeaveBattle);
            Host.Until(() => Host.Active("result_panel"));
            Assert.Equal("victory!", Host.Find<Text>("result_text").text);
            Assert.Contains("score 1 on LEADERBOARD_WINS_ID", PlayGamesPlatform.Instance.Reports);
            var button = Host.Find<Button>("result_button");
            Host.Until(() => button.interactable);
            Host.Click("result_button");
            Host.Frames(1);
            Assert.True(Host.Active("Menu"));
            Assert.True(Network.OnlinePlaying);
        }
    }

    [Fact]
    public void HistoryComesFromTheServerAndSetIdJoinsTheOpponentsLobby()
    {
        using (var online = new Online())
        {
            var bob = online.Battle();
            Online.Send(bob, OPCODE.LeaveBattle);
            Host.Until(() => BattleData.Instance.Data.Wins == 1);
            // The game's client is shut down, and the test waits for Disconnected so that Connect
            // below starts a new session.
            Network.Instance.Client.Shutdown(string.Empty);
            Host.Until(() => Network.Instance.Status == NetConnectionStatus.Disconnected);

            online.Connect();
            // The win from the battle above now comes back from the server's record.
            Assert.Equal("1", Host.Find<Text>("wins").text);
            Host.Click("history");
            Assert.Equal("bob", Host.Find<Text>("entry0").text);
            Host.Click("entry0");
            Online.Send(bob, OPCODE.CreateLobby);
            // After entry0 is tapped and bob creates a new lobby, the input field must hold that
            // lobby's id.
            Assert.Equal(Online.Expect(bob, OPCODE.CreateLobby).ReadInt32().ToString(), Host.Find<InputField>("input_field").text);
            Host.Click("join_lobby");
            Host.Until(() => BattleManager.Instance != null);
        }
    }

    [Fact]
    public void FlagsShowEachCountryAndHideNone()
    {
        // This first battle is offline, and neither the player's flag base nor the enemy emblem
        // may be active in it.
        Host.PassiveBattle();
        Assert.False(Host.Active("player_flag_base"));
        Assert.False(Host.Active("enemy_emblem"));
        using (var online = new Online())
        {
            online.Battle();
            var country = CountryManager.GetName(BattleData.Instance.Data.CurrentCountry).ToUpper();
            Assert.True(Host.Active("player_flag_base"));
            // Flag and emblem sprites are named after the upper-cased country name.
            Assert.Equal(country, Host.Find<Image>("player_flag").sprite.name);
            Assert.Equal(country, Host.Find<Image>("player_emblem").sprite.name);
            Assert.Equal(CountryManager.GetName(BattleData.Instance.EnemyData.CurrentCountry).ToUpper(), Host.Find<Image>("enemy_flag").sprite.name);
        }
    }

    [Fact]
    public void ServerStoppingTellsTheClientItIsOffline()
    {
        using (var online = new Online())
        {
            online.Connect();
            var offline = false;
            Action raised = () => offline = true;
            Network.OnOfflineMode += raised;
            online.Server.Stop();
            // The event raised when the server stops is what the test waits for.
            // Network.OnlinePlaying must be false afterwards.
            Host.Until(() => offline);
            Network.OnOfflineMode -= raised;
            Assert.False(Network.OnlinePlaying);
        }
    }
}
