/*
 * Xunit tests that pin down battle rules and packet parsing by driving the game through a test
 * Host. Most tests start with Host.Start or Host.PassiveBattle, then advance time with Host.Frames
 * or Host.Until. They share static state (BattleData.Instance, BattleManager,
 * PacketManager.Instance, PlayGamesPlatform reports and static events), so every handler a test
 * adds is removed before it asserts. The Set and Invoke helpers reach non-public members of
 * BattleManager by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Battle;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Packets;
using GooglePlayGames;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules the jobs rest on.
/// </summary>
public class BattleRulesTests
{
    [Fact]
    public void CastleDiesOnceByDamageAndNeverBySetHealth()
    {
        Host.Start(0);
        var deaths = new List<bool>();
        Action<object[]> onDeath = args => deaths.Add((bool)args[0]);
        Castle.OnDeath += onDeath;
        var bar = new GameObject("bar").AddComponent<Image>();
        var castle = new Castle(bar, 100, new Cannon[0], true, true);
        // Setting health to 0 must empty the bar after Update but must not count as a death, so
        // deaths stays empty.
        castle.SetHealth(0);
        castle.Update();
        Assert.Equal(0f, bar.fillAmount);
        Assert.Empty(deaths);
        castle.SetHealth(100);
        // From 100, three 60-point hits go 100, 40, then past zero. The test expects health to
        // stop at 0 and OnDeath to fire exactly once with true, so the third hit must not raise it
        // again.
        castle.TakeDamage(60);
        castle.TakeDamage(60);
        castle.TakeDamage(60);
        // The handler is detached before the asserts so that a failing assert cannot leave it on
        // the static event for later tests.
        Castle.OnDeath -= onDeath;
        Assert.Equal(new[] { true }, deaths);
        Assert.Equal(0f, castle.Health);
    }

    [Fact]
    public void CannonFiresOnlyInItsWindowAndCapsItsStreak()
    {
        Host.PassiveBattle();
        var cannon = BattleData.Instance.Cannons[0];
        var player = BattleManager.PlayerCastle;
        var enemy = BattleManager.EnemyCastle;
        var crashes = 0;
        Action onCrash = () => crashes++;
        Cannon.OnCrash += onCrash;

        // The cannon is not active yet, so this shot backfires. The player drops by 60 (6000 to
        // 5940), the enemy is untouched and the streak resets to 0.
        cannon.ShootStreak = 1;
        cannon.DealDamage(enemy);
        Assert.Equal(5940f, player.Health);
        Assert.Equal(6000f, enemy.Health);
        Assert.Equal(0, cannon.ShootStreak);

        // Three active shots each take 60 from the enemy (6000 to 5820), yet the streak stops at
        // 2, which is its cap.
        for (int i = 0; i < 3; i++)
        {
            cannon.Active = true;
            cannon.DealDamage(enemy);
        }
        Assert.Equal(5820f, enemy.Health);
        Assert.Equal(2, cannon.ShootStreak);

        // Jumping CurrentTime to the first appear time makes the cannon active within two frames,
        // with its fill image almost full.
        cannon.CurrentTime = cannon.AppearTimeline[0];
        Host.Frames(2);
        Assert.True(cannon.Active);
        var fill = Host.Find<Image>("cannon1");
        Assert.InRange(fill.fillAmount, 0.9f, 0.999f);
        // Letting the window run out empties the fill, costs the player another 60 (5940 to 5880)
        // and resets the streak. Two OnCrash events are counted over the whole test.
        Host.Until(() => !cannon.Active);
        Cannon.OnCrash -= onCrash;
        Assert.Equal(0f, fill.fillAmount);
        Assert.Equal(5880f, player.Health);
        Assert.Equal(0, cannon.ShootStreak);
        Assert.Equal(2, crashes);
    }

    [Fact]
    public void TimelinesRefillInBothModes()
    {
        Host.PassiveBattle();
        var cannons = BattleData.Instance.Cannons;
        // After a frame, cannon 0 holds 20 entries. Cannon 1 is trimmed to 5 and is back at 20 one
        // frame later, so a short timeline is refilled within a frame.
        cannons[0].AppearTimeline.RemoveRange(0, 10);
        Host.Frames(1);
        Assert.Equal(20, cannons[0].AppearTimeline.Count);
        Assert.Equal(30, cannons[1].AppearTimeline.Count);
        Assert.Equal(30, cannons[1].CooldownTimeline.Count);
        cannons[1].AppearTimeline.RemoveRange(0, 25);
        Host.Frames(1);
        Assert.Equal(20, cannons[1].AppearTimeline.Count);

        using (var online = new Online())
        {
            online.Battle();
            var cannon = BattleData.Instance.Cannons[2];
            // Online, both timelines are cut to 5, and the test waits until the appear timeline
            // grows past 10. The refilled appear and cooldown timelines must end up the same
            // length.
            cannon.AppearTimeline.RemoveRange(0, cannon.AppearTimeline.Count - 5);
            cannon.CooldownTimeline.RemoveRange(0, cannon.CooldownTimeline.Count - 5);
            Host.Until(() => cannon.AppearTimeline.Count > 10);
            Assert.Equal(cannon.AppearTimeline.Count, cannon.CooldownTimeline.Count);
            // Stopping the server and waiting for Disconnected exercises a trim after the link
            // drops. The check that follows is that a fresh passive battle still refills.
            online.Server.Stop();
            Host.Until(() => Network.Instance.Status == NetConnectionStatus.Disconnected);
            cannon.AppearTimeline.RemoveRange(0, cannon.AppearTimeline.Count - 5);
            Host.Frames(1);
        }
        Host.PassiveBattle();
        cannons = BattleData.Instance.Cannons;
        cannons[0].AppearTimeline.RemoveRange(0, 10);
        Host.Frames(1);
        Assert.Equal(20, cannons[0].AppearTimeline.Count);
    }

    [Fact]
    public void AchievementsFollowTheirThresholdsOnBattleEnd()
    {
        Host.PassiveBattle();
        var battle = BattleManager.Instance;
        Func<object, string[]> end = won =>
        {
            PlayGamesPlatform.Instance.Reports.Clear();
            Invoke(battle, "OnBattleEnd", new object[] { won });
            // Each report string is split on spaces, and its second word is taken as the
            // achievement name.
            return PlayGamesPlatform.Instance.Reports.Select(r => r.Split(' ')[1]).ToArray();
        };
        Set(battle, "TotalCannonsAppeared", 10);
        Set(battle, "TotalCannonShooted", 7);
        Set(battle, "TotalThundersAppeared", 4);
        Set(battle, "TotalThunderstrikes", 3);
        Set(battle, "TotalMisses", 1);
        Set(battle, "BattleTimer", 35f);
        // CPS holds 5 entries of 1000 followed by 60 entries of 6.
        Set(battle, "CPS", Enumerable.Repeat(1000, 5).Concat(Enumerable.Repeat(6, 60)).ToList());
        var won = end(true);
        // Intersect keeps the order of the reports, so this also fixes the order in which the
        // achievements are reported.
        Assert.Equal(new[] { "Crosseyed", "Gunner", "Electrician", "LightningBall", "Sitzkrieg", "Snail", "Tortoise" },
            won.Intersect(new[] { "Crosseyed", "Gunner", "Sniper", "Ace", "Electrician", "LightningBall", "Thundergod", "FlawlessVictory", "Sitzkrieg", "Blitzkrieg", "Snail", "Tortoise", "Cheetah" }));

        Set(battle, "TotalCannonsAppeared", 0);
        Set(battle, "TotalThundersAppeared", 0);
        Set(battle, "TotalMisses", 0);
        Set(battle, "BattleTimer", 32f);
        Set(battle, "CPS", new List<int> { 14, 0, 0 });
        // With nothing appeared, no misses, a 32-second timer and a short CPS list, the first five
        // reports of a win must be these, in this order.
        Assert.Equal(new[] { "FirstWin", "FlawlessVictory", "Sitzkrieg", "Blitzkrieg", "Private" }, end(true).Take(5));
        Assert.DoesNotContain("Snail", end(true));
        // A loss reports only FirstLose, with none of the win-side achievements.
        Assert.Equal(new[] { "FirstLose" }, end(false));
    }

    [Fact]
    public void SwipesNeedThreeTenths()
    {
        Host.PassiveBattle();
        var enemy = BattleManager.EnemyCastle;
        Host.EarnCloud();
        var lightning = Host.Find<Slider>("Lightning");
        // At 0.29 the swipe does nothing. At 0.3 the lightning deals 250 damage (6000 to 5750) and
        // hides its slider.
        lightning.value = 0.29f;
        Assert.True(Host.Active("Lightning"));
        Assert.Equal(6000f, enemy.Health);
        lightning.value = 0.3f;
        Assert.Equal(5750f, enemy.Health);
        Assert.False(Host.Active("Lightning"));

        var monster = Host.Find<Transform>("ui").FindChild("MonsterSlideDown").gameObject;
        monster.SetActive(true);
        // The monster swipe keeps the same 0.3 threshold but deals 500 (5750 to 5250), and it
        // deactivates its object.
        monster.GetComponent<Slider>().value = 0.29f;
        Assert.True(monster.activeSelf);
        Assert.Equal(5750f, enemy.Health);
        monster.GetComponent<Slider>().value = 0.3f;
        Assert.Equal(5250f, enemy.Health);
        Assert.False(monster.activeSelf);
    }

    private static void Set(object target, string property, object value)
    {
        // Only non-public instance properties are found. A wrong name makes GetProperty return
        // null, and the call then throws NullReferenceException.
        target.GetType().GetProperty(property, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    private static void Invoke(object target, string method, object arg)
    {
        // arg is wrapped in a one-element array. The caller passes an object[], so OnBattleEnd
        // receives that array as its single argument.
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new[] { arg });
    }
}

public class WireRulesTests
{
    [Fact]
    public void PacketManagerCallsEachHandlerOfTheOpcodeUntilRemoved()
    {
        Host.Start(0);
        PacketManager.Init();
        var got = new List<string>();
        Action<object[]> first = args => got.Add("first " + string.Join(" ", args));
        Action<object[]> second = args => got.Add("second " + string.Join(" ", args));
        Action<object[]> other = args => got.Add("other");
        var packets = PacketManager.Instance;
        packets.RegisterPostHandler(first, OPCODE.CannonCrash);
        packets.RegisterPostHandler(second, OPCODE.CannonCrash);
        packets.RegisterPostHandler(other, OPCODE.MonsterAppears);
        // Incoming writes the opcode and then the payload in order. Both CannonCrash handlers see
        // the same payload, in registration order, and the MonsterAppears handler is not called.
        packets.Handle(Host.Incoming((byte)OPCODE.CannonCrash, (byte)1, (byte)2, 30, 40));
        Assert.Equal(new[] { "first 1 2 30 40", "second 1 2 30 40" }, got);

        packets.RemovePostHandler(first, OPCODE.CannonCrash);
        got.Clear();
        packets.Handle(Host.Incoming((byte)OPCODE.CannonCrash, (byte)1, (byte)0, 5, 6));
        packets.Handle(Host.Incoming((byte)OPCODE.MonsterAppears));
        packets.RemovePostHandler(second, OPCODE.CannonCrash);
        packets.RemovePostHandler(other, OPCODE.MonsterAppears);
        // After first is removed, only second answers CannonCrash, while the handler for the other
        // opcode still runs.
        Assert.Equal(new[] { "second 1 0 5 6", "other" }, got);
    }

    [Fact]
    public void PlayerDataReadsItsFieldsAndRefusesABadHistoryCount()
    {
        // Layout: ID, name, wins, loses, country, a history count of 1, then that one entry's ID
        // and name.
        var data = PlayerData.DeSerialize(Host.Incoming(7, "ann", 3, 2, 4, 1, 9, "bo"));
        Assert.Equal(new object[] { 7, "ann", 3, 2, 4 }, new object[] { data.ID, data.Name, data.Wins, data.Loses, data.CurrentCountry });
        Assert.Equal("9 bo", string.Join(" ", data.History.Select(h => h.ID + " " + h.Name)));
        // The history count of 2 is followed by only one entry, and the read is expected to throw
        // NetException.
        Assert.Throws<NetException>(() => PlayerData.DeSerialize(Host.Incoming(7, "ann", 0, 0, -1, 2, 9, "bo")));
    }

    [Fact]
    public void CannonReadsItsTimelinesAndRefusesBadCounts()
    {
        // Layout: a double, an appear count of 2 with 7 and 8, a cooldown count of 1 with 2f, then
        // a damage of 60.
        var cannon = Cannon.DeSerialize(Host.Incoming(1.5, 2, 7, 8, 1, 2f, 60));
        cannon.Destroy();
        Assert.Equal(new[] { 7, 8 }, cannon.AppearTimeline);
        Assert.Equal(new[] { 2f }, cannon.CooldownTimeline);
        Assert.Equal(60, cannon.Damage);
        // An appear count of 1000 with a single value, and a cooldown count of -1, must each throw
        // NetException.
        Assert.Throws<NetException>(() => Cannon.DeSerialize(Host.Incoming(1.5, 1000, 7)));
        Assert.Throws<NetException>(() => Cannon.DeSerialize(Host.Incoming(1.5, 1, 7, -1, 60)));
    }
}
