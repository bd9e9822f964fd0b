/*
 * Runs one castle-versus-castle battle scene, either against a local Bot (Single) or against a
 * networked opponent through PacketManager. Awake finds UI objects by name, builds both Castle
 * instances and wires events: packet handlers and cannon counters in multiplayer, Castle.OnDeath
 * and Bot.OnGatlingShoot in single play. While the static Started flag is true, Update advances
 * both castles, the battle timer, the bot and the gatling fire timers, and player taps arrive
 * through HitEnemy and MonsterShoot. OnBattleEnd stops the click counter, shows the result and,
 * for an authenticated Play Games user, reports achievements from click rate, accuracy counters
 * and battle length. OnDestroy undoes the subscriptions and clears the static state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Scripts.AI;
using Assets.Scripts.Battle;
using Assets.Scripts.Extensions.Additional;
using Assets.Scripts.Google_Services;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Packets;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

internal class BattleManager : MonoBehaviour
{
    public GameObject PlayerName;
    public GameObject EnemyName;
    public GameObject Top;
    public GameObject Bottom;
    public Image PlayerDarkness;
    public Image EnemyDarkness;
    public AudioSource Source;
    public AudioClip ClickClip;
    public AudioClip CannonCrashClip;
    public AudioClip MonsterOut;
    public AudioClip MonsterShootSound;

    private GameObject LoadingPanel { get; set; }
    private GameObject CountDownPanel { get; set; }
    private GameObject Header { get; set; }
    private Animator PlayerGatling { get; set; }
    private Animator EnemyGatling { get; set; }
    private MuzzleFlash EnemyMuzzleFlash { get; set; }
    private GameObject ResultPanel { get; set; }
    private Text ResultText { get; set; }
    private Animator PlayerMonster { get; set; }
    private Animator EnemyMonster { get; set; }
    private GameObject[] MonsterSliders { get; set; }
    /// <summary>
    /// Read from BattleData on every access, so each branch on Single below follows whatever
    /// BattleData holds at that moment.
    /// </summary>
    private bool Single => BattleData.Instance.Single;
    public static Castle PlayerCastle { get; private set; }
    public static Castle EnemyCastle { get; private set; }
    public static BattleManager Instance { get; private set; }
    /// <summary>
    /// Static and publicly settable; Update does nothing until it becomes true, and OnBattleEnd and
    /// OnDestroy set it back to false.
    /// </summary>
    public static bool Started { get; set; }
    /// <summary>
    /// Seconds left before the gatling "Fire" animation bool is cleared; HitEnemy and OnClick reset
    /// these to 1 and Tick counts them down.
    /// </summary>
    private float ClickTime { get; set; }
    private float EnemyClickTime { get; set; }
    /// <summary>
    /// One entry per elapsed second, each holding that second's click count, appended by CPMCounter
    /// and read by CalculateCPM.
    /// </summary>
    private List<int> CPS { get; set; }
    private int CPM { get; set; }
    /// <summary>
    /// Clicks in the current second; HitEnemy increments it and CPMCounter moves it into CPS and
    /// zeroes it once per second.
    /// </summary>
    private int CurrentCPS { get; set; }
    private IEnumerator CPMRoutine { get; set; }
    private Bot Bot { get; set; }
    private System.Random Generator { get; set; }
    /// <summary>
    /// Three lists, one per cannon, of appearance times in whole Unix seconds, built by
    /// GetTimeline.
    /// </summary>
    private List<int>[] AppearTimelines { get; set; }
    private List<float> CooldownTimeline { get; set; }
    /// <summary>
    /// These counters are only fed by the multiplayer event subscriptions in Awake, and
    /// CalculateMisses turns them into accuracy achievements.
    /// </summary>
    private int TotalCannonsAppeared { get; set; }
    private int TotalCannonShooted { get; set; }
    private int TotalThundersAppeared { get; set; }
    private int TotalThunderstrikes { get; set; }
    private int TotalMisses { get; set; }
    /// <summary>
    /// Sums frame time only while Started is true, so loading and countdown time are excluded from
    /// the Sitzkrieg and Blitzkrieg checks.
    /// </summary>
    private float BattleTimer { get; set; }
    public static event Action<List<int>[], List<float>> OnTimelinesRefreshed;
    /// <summary>
    /// Hash of the animator state path "Base Layer.stub"; MonitoringState compares the player
    /// monster's next state against it.
    /// </summary>
    private int MonsterOutDone { get; set; }

    private void LoadObjects()
    {
        // The object carrying the scene's GraphicRaycaster is taken as the UI root, and every
        // lookup below searches beneath it by object name.
        GameObject ui = FindObjectOfType<GraphicRaycaster>().gameObject;
        LoadingPanel = FindInChildren(ui, "waiting_panel");
        CountDownPanel = FindInChildren(ui, "countdown_panel");
        Header = FindInChildren(ui, "top");
        GameObject bottom = FindInChildren(ui, "bottom");
        var player = FindInChildren(bottom, "player");
        var enemy = FindInChildren(bottom, "enemy");
        PlayerGatling = FindInChildren(player, "gatling").GetComponent<Animator>();
        EnemyGatling = FindInChildren(enemy, "gatling").GetComponent<Animator>();
        EnemyMuzzleFlash = FindInChildren(enemy, "muzzleflash").GetComponent<MuzzleFlash>();
        ResultPanel = FindInChildren(ui, "result_panel");
        ResultText = FindInChildren(ResultPanel, "result_text").GetComponent<Text>();
        PlayerMonster = FindInChildren(player, "MonsterCannon").GetComponent<Animator>();
        EnemyMonster = FindInChildren(enemy, "MonsterCannon").GetComponent<Animator>();
        GameObject bottomUI = FindInChildren(FindInChildren(ui, "bottom"), "ui");
        // Index order is Down, Right, Left; MonitoringState activates one of these at random and
        // OnMonsterShoot hides all of them.
        MonsterSliders = new GameObject[3]
        {
            FindInChildren(bottomUI, "MonsterSlideDown"),
            FindInChildren(bottomUI, "MonsterSlideRight"),
            FindInChildren(bottomUI, "MonsterSlideLeft"),
        };
    }

    /// <summary>
    /// Depth-first search: each child's own name is checked before its descendants, and an earlier
    /// sibling's whole subtree is searched before the next sibling, so the first match in that
    /// order wins. A null transform or no match yields null.
    /// </summary>
    public static Transform FindInChildren(Transform transform, string name)
    {
        if (transform == null)
        {
            return null;
        }
        for (int i = 0; i < transform.childCount; ++i)
        {
            var child = transform.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            var found = FindInChildren(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// GameObject wrapper over the Transform search; null in or not found gives null rather than
    /// throwing.
    /// </summary>
    public static GameObject FindInChildren(GameObject gameObject, string name)
    {
        if (gameObject == null)
        {
            return null;
        }
        Transform found = FindInChildren(gameObject.transform, name);
        return found != null ? found.gameObject : null;
    }

    private void Awake()
    {
        // Under left-hand mode these four objects are reset to unit scale.
        if (BattleData.LeftHand)
        {
            Top.transform.localScale = new Vector3(1f, 1f, 1f);
            Bottom.transform.localScale = new Vector3(1f, 1f, 1f);
            PlayerName.transform.localScale = new Vector3(1f, 1f, 1f);
            EnemyName.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        MonsterOutDone = Animator.StringToHash("Base Layer.stub");
        // Must run before the castles are built and before AssignNames, since both read Header
        // through the references it fills.
        LoadObjects();
        if (!Single)
        {
            // Registered separately from the other handlers; OnDestroy removes it together with
            // the rest.
            PacketManager.Instance.RegisterPostHandler(OnEnemyLoaded, OPCODE.StartBattle);
        }
        Instance = this;
        // Subscribed in both modes, so a cannon crash always plays the crash sound.
        Cannon.OnCrash += OnCannonCrash;
        CPS = new List<int>();
        if (Single)
        {
            // Runs before AssignNames because it sets the enemy to the "BOT" PlayerData that
            // AssignNames then displays.
            SingleInit();
        }
        if (!Single)
        {
            PacketManager.Instance.RegisterPostHandler(OnBattleEnd, OPCODE.GetBattleResult);
            PacketManager.Instance.RegisterPostHandler(OnClick, OPCODE.GatlingShoot);
            PacketManager.Instance.RegisterPostHandler(OnMonsterShoot, OPCODE.MonsterShoot);
            PacketManager.Instance.RegisterPostHandler(OnMonsterAppears, OPCODE.MonsterAppears);
            Cannon.OnAppear += CannonAppear;
            Cannon.OnShoot += CannonShoot;
            // In multiplayer a cannon crash is counted as a miss as well as playing its sound.
            Cannon.OnCrash += Miss;
            CannonManager.OnMiss += Miss;
            CannonManager.CloudAppears += Cloud;
            CannonManager.Thunderstrike += Thunderstrike;
        }
        else
        {
            Castle.OnDeath += OnBattleEnd;
            Bot.OnGatlingShoot += OnClick;
        }
        if (!Single)
        {
            // Single play already built both castles in SingleInit, so only multiplayer builds
            // them here, each with 6000 as the second argument and the shared cannon set.
            PlayerCastle = new Castle(Header.transform.FindChild("player_health").FindChild("progress").GetComponent<Image>(), 6000, BattleData.Instance.Cannons, false, Single);
            EnemyCastle = new Castle(Header.transform.FindChild("enemy_health").FindChild("progress").GetComponent<Image>(), 6000, BattleData.Instance.Cannons, true, Single);
        }
        AssignNames();
    }

    private void Cloud()
    {
        ++TotalThundersAppeared;
    }

    private void Thunderstrike()
    {
        ++TotalThunderstrikes;
    }

    private void Miss()
    {
        ++TotalMisses;
    }

    private void CannonShoot(int ID)
    {
        ++TotalCannonShooted;
    }

    private void CannonAppear()
    {
        ++TotalCannonsAppeared;
    }

    /// <summary>
    /// Returns part as a percentage of total, truncated toward zero. If total is 0 it returns 0,
    /// so a battle with nothing appeared earns no accuracy achievement. Decimal division keeps
    /// small totals from collapsing to zero: total 8, part 6 gives 6 / 0.08 = 75.
    /// </summary>
    private static int GetPercent(int total, int part)
    {
        if (total == 0)
        {
            return 0;
        }
        return (int)(part / (total / 100m));
    }

    private void OnDestroy()
    {
        if (!Single)
        {
            PacketManager.Instance.RemovePostHandler(OnEnemyLoaded, OPCODE.StartBattle);
            PacketManager.Instance.RemovePostHandler(OnMonsterShoot, OPCODE.MonsterShoot);
            PacketManager.Instance.RemovePostHandler(OnMonsterAppears, OPCODE.MonsterAppears);
            Cannon.OnAppear -= CannonAppear;
            Cannon.OnShoot -= CannonShoot;
            Cannon.OnCrash -= Miss;
            CannonManager.OnMiss -= Miss;
            CannonManager.CloudAppears -= Cloud;
            CannonManager.Thunderstrike -= Thunderstrike;
        }
        if (!Single)
        {
            PacketManager.Instance.RemovePostHandler(OnBattleEnd, OPCODE.GetBattleResult);
            PacketManager.Instance.RemovePostHandler(OnClick, OPCODE.GatlingShoot);
        }
        else
        {
            Castle.OnDeath -= OnBattleEnd;
            Bot.OnGatlingShoot -= OnClick;
        }
        Cannon.OnCrash -= OnCannonCrash;
        Instance = null;
        Started = false;
    }

    private void Start()
    {
        if (!Single)
        {
            PacketManager.Instance.Send(OPCODE.LoadingCallback, new object[] { });
        }
    }

    private void Update()
    {
        if (!Started)
        {
            return;
        }
        PlayerCastle.Update();
        EnemyCastle.Update();
        BattleTimer += Time.deltaTime;
        if (Single)
        {
            Bot.Update();
        }
        Tick();
    }

    /// <summary>
    /// Splits the period into 4-second slots and picks one random whole second inside each. For 60
    /// seconds that gives 15 entries; if now is 1000, the first lies in 1005 to 1008 and the second
    /// in 1009 to 1012, since Random.Next excludes its upper bound.
    /// </summary>
    private List<int> GetTimeline(int seconds)
    {
        List<int> appears = new List<int>();
        // Integer division drops any remainder: 10 seconds gives only 2 slots.
        int count = seconds / 4;
        var cur = (int) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds + 5;
        for (int i = 0; i < count; ++i)
        {
            appears.Add(Generator.Next(cur, cur + 4));
            cur += 4;
        }
        return appears;
    }

    /// <summary>
    /// Builds count values that shrink by 7 percent each step: from 2 the list runs 2, 1.86, 1.7298
    /// and so on.
    /// </summary>
    private List<float> GetCooldowns(int count, float startValue = 2f)
    {
        List<float> cooldowns = new List<float>();
        float cd = startValue;
        for (int i = 0; i < count; ++i)
        {
            float sub = (cd/100) * 7;
            cooldowns.Add(cd);
            cd -= sub;
        }
        return cooldowns;
    }

    /// <summary>
    /// Draws three fresh random timelines and continues the cooldown sequence from the last value
    /// of the current one, so cooldowns keep shrinking across refreshes instead of restarting at 2.
    /// It relies on Generator and a non-empty CooldownTimeline, both of which SingleInit creates.
    /// </summary>
    public void RefreshTimelines()
    {
        AppearTimelines = new[]
        {
            GetTimeline(60),
            GetTimeline(60),
            GetTimeline(60)
        };
        CooldownTimeline = GetCooldowns(AppearTimelines.First().Count, CooldownTimeline.Last());
        if (OnTimelinesRefreshed != null)
        {
            OnTimelinesRefreshed(AppearTimelines, CooldownTimeline);
        }
    }

    /// <summary>
    /// Sets up a bot battle locally: random timelines for three cannons, a bot enemy, both castles
    /// and the Bot, then shows the countdown at once, since there is no opponent to wait for.
    /// </summary>
    private void SingleInit()
    {
        Generator = new System.Random();
        var cannons = new Cannon[3];
        AppearTimelines = new[]
        {
            GetTimeline(60),
            GetTimeline(60),
            GetTimeline(60)
        };
        CooldownTimeline = GetCooldowns(AppearTimelines.First().Count);
        for (int i = 0; i < cannons.Length; ++i)
        {
            // Select followed by ToList builds new lists, so each cannon holds its own lists
            // separate from AppearTimelines, CooldownTimeline and the other cannons.
            cannons[i] = new Cannon(null, AppearTimelines[i].Select(item => item).ToList(),
                CooldownTimeline.Select(item => item).ToList(), 60, DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds, false, true);
        }
        BattleData.Instance.SetEnemy(new PlayerData(228, "BOT"));
        BattleData.Instance.SetCannons(cannons);
        PlayerCastle = new Castle(Header.transform.FindChild("player_health").FindChild("progress").GetComponent<Image>(), 6000, BattleData.Instance.Cannons, false, Single);
        EnemyCastle = new Castle(Header.transform.FindChild("enemy_health").FindChild("progress").GetComponent<Image>(), 6000, BattleData.Instance.Cannons, true, Single);
        Bot = new Bot(BattleData.Dif, EnemyCastle);
        // The routine is kept in CPMRoutine so OnBattleEnd can stop that same instance.
        StartCoroutine(CPMRoutine = CPMCounter());
        CountDownPanel.SetActive(true);
        LoadingPanel.SetActive(false);
    }

    private void OnCannonCrash()
    {
        Source.PlayOneShot(CannonCrashClip);
    }

    /// <summary>
    /// Multiplayer counterpart of the end of SingleInit: once StartBattle arrives, the countdown is
    /// shown, loading is hidden and the click counter starts, all routed through TaskExecutor.
    /// </summary>
    private void OnEnemyLoaded(object[] args)
    {
        TaskExecutor.Instance.ScheduleTask(new Task(() => CountDownPanel.SetActive(true)));
        TaskExecutor.Instance.ScheduleTask(new Task(() => LoadingPanel.SetActive(false)));
        TaskExecutor.Instance.ScheduleTask(new Task(() => StartCoroutine(CPMRoutine = CPMCounter())));
    }

    /// <summary>
    /// The animation, slider hiding and vibration go through TaskExecutor, while the health value
    /// from the packet is applied directly on the calling thread.
    /// </summary>
    private void OnMonsterShoot(object[] args)
    {
	    TaskExecutor.Instance.ScheduleTask(new Task(() =>
		{ 
			EnemyMonster.SetTrigger("Fire");
		    foreach (var slider in MonsterSliders)
		    {
			    slider.SetActive(false);
		    }
			Handheld.Vibrate();
		}));

	    PlayerCastle.SetHealth((int)args[0]);
    }

    /// <summary>
    /// Starts watching the player monster animator, plays the sound and triggers "Out" on both
    /// monsters, making their images visible.
    /// </summary>
    private void OnMonsterAppears(object[] args)
    {
	    TaskExecutor.Instance.ScheduleTask(new Task(() => 
		{
			StartCoroutine(MonitoringState());
            Source.PlayOneShot(MonsterOut);
            PlayerMonster.SetTrigger("Out");
            PlayerMonster.GetComponent<Image>().enabled = true;
            EnemyMonster.SetTrigger("Out");
            EnemyMonster.GetComponent<Image>().enabled = true;
        }));
    }

    /// <summary>
    /// Polls once per frame until layer 0 of the player monster is moving into the MonsterOutDone
    /// state, then shows one random slider and ends. Random.Range with integer bounds excludes 3,
    /// so the index is 0, 1 or 2.
    /// </summary>
    private IEnumerator MonitoringState()
    {
        while (true)
        {
            if (PlayerMonster.IsInTransition(0))
            {
                if (PlayerMonster.GetNextAnimatorStateInfo(0).fullPathHash == MonsterOutDone)
                {
                    MonsterSliders[UnityEngine.Random.Range(0, 3)].SetActive(true);
                    break;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Called with the slider the player dragged; values below 0.3 do nothing. A valid drag deals
    /// 500 damage to the enemy castle locally, fires the monster, tells the server and hides that
    /// slider.
    /// </summary>
    public void MonsterShoot(Slider sender)
    {
        if (sender.value < 0.3)
        {
            return;
        }
        Source.PlayOneShot(MonsterShootSound);
        EnemyCastle.TakeDamage(500f);
        PlayerMonster.SetTrigger("Fire");
        PacketManager.Instance.Send(OPCODE.MonsterShoot, new object[] { });
	    sender.gameObject.SetActive(false);
        Handheld.Vibrate();
    }

    /// <summary>
    /// Runs until stopped; every second it appends the finished second's click count to CPS and
    /// starts a new count.
    /// </summary>
    private IEnumerator CPMCounter()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);
            CPS.Add(CurrentCPS);
            CurrentCPS = 0;
        }
    }

    /// <summary>
    /// Called each frame from Update; a gatling keeps its fire animation only while clicks keep
    /// renewing its 1-second timer.
    /// </summary>
    private void Tick()
    {
        ClickTime -= Time.deltaTime;
        EnemyClickTime -= Time.deltaTime;
        if (ClickTime <= 0)
        {
            PlayerGatling.SetBool("Fire", false);
        }
        if (EnemyClickTime <= 0)
        {
            EnemyGatling.SetBool("Fire", false);
        }
    }

    private void AssignNames()
    {
        Header.transform.FindChild("player_health").FindChild("player_name").GetComponent<Text>().text = BattleData.Instance.Data.Name;
        Header.transform.FindChild("enemy_health").FindChild("player_name").GetComponent<Text>().text = BattleData.Instance.EnemyData.Name;
    }

    /// <summary>
    /// Handles an enemy gatling shot. In multiplayer the packet carries the player's new health; in
    /// single play the bot's shot costs 10 health. The sound, muzzle flash and animation are
    /// deferred through TaskExecutor and skipped when their references are null.
    /// </summary>
    private void OnClick(object[] args)
    {
        if (!Single)
        {
            PlayerCastle.SetHealth((int)args[0]);
        } else
        {
            PlayerCastle.TakeDamage(10f);
        }
        if (Source != null)
        {
            TaskExecutor.Instance.ScheduleTask(new Task(() =>
            {
                if (Source.enabled)
                {
                    Source.PlayOneShot(ClickClip);
                }
            }));
        }
        if (EnemyMuzzleFlash != null)
        {
            TaskExecutor.Instance.ScheduleTask(new Task(() => EnemyMuzzleFlash.Bang()));
        }
        // Set directly, unlike the visual calls, so Tick starts the 1-second fire window at once.
        EnemyClickTime = 1f;
        if (EnemyGatling != null)
        {
            TaskExecutor.Instance.ScheduleTask(new Task(() => EnemyGatling.SetBool("Fire", true)));
        }
    }

    private void CalculateCPM()
    {
        // Zeroed first so an empty CPS leaves CPM at 0, which earns none of the click-rate
        // achievements.
        CPM = 0;
        if (CPS.Count <= 0)
        {
            return;
        }
        // Reverses CPS in place so the newest seconds come first. CPM is then the clicks of the most
        // recent 60 seconds, or the per-second average over all of them times 60 if there are
        // fewer. Integer division truncates: 14 clicks over 3 samples gives 280.
        CPS.Reverse();
        if (CPS.Count >= 60)
        {
            int lastMinute = 0;
            foreach(int cps in CPS.GetRange(0, 60))
            {
                lastMinute += cps;
            }
            CPM = lastMinute;
        } else
        {
            int total = 0;
            foreach(int cps in CPS)
            {
                total += cps;
            }
            CPM = total * 60 / CPS.Count;
        }
    }

    /// <summary>
    /// Each threshold is checked on its own, so higher accuracy also earns every lower tier: 75
    /// percent cannon accuracy reports both Crosseyed and Gunner.
    /// </summary>
    private void CalculateMisses()
    {
        int cannonAccuracy = GetPercent(TotalCannonsAppeared, TotalCannonShooted);
        int thunderAccuracy = GetPercent(TotalThundersAppeared, TotalThunderstrikes);
        if (cannonAccuracy >= 50)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.Crosseyed), 100d, success => {});
        }
        if (cannonAccuracy >= 70)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.Gunner), 100d, success => {});
        }
        if (cannonAccuracy >= 90)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.Sniper), 100d, success => {});
        }
        if (cannonAccuracy >= 100)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.Ace), 100d, success => {});
        }
        if (thunderAccuracy >= 50)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.Electrician), 100d, success => {});
        }
        if (thunderAccuracy >= 75)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.LightningBall), 100d, success => {});
        }
        if (thunderAccuracy >= 100)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.Thundergod), 100d, success => {});
        }
        // TotalMisses only grows through the multiplayer subscriptions, so in single play this
        // check always passes.
        if (TotalMisses == 0)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.FlawlessVictory), 100d, success => {});
        }
        // Battle time is in seconds; a 30-second win reports both Sitzkrieg and Blitzkrieg.
        if (BattleTimer <= 40)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.Sitzkrieg), 100d, success => {});
        }
        if (BattleTimer <= 32)
        {
            Social.ReportProgress(Achievement.Get(AchievementType.Blitzkrieg), 100d, success => {});
        }
    }

    /// <summary>
    /// args[0] must hold a bool, true for a win. Multiplayer results come as a packet and their UI
    /// changes go through TaskExecutor; single-play results come from Castle.OnDeath and the UI is
    /// changed directly.
    /// </summary>
    private void OnBattleEnd(object[] args)
    {
        bool result = (bool)args[0];
        // Cleared first so Update stops advancing castles, the bot and the timer for the rest of
        // the scene.
        Started = false;
        BattleData.Instance.Data.WriteBattleResult(result);
        TaskExecutor.Instance.ScheduleTask(new Task(() => StopCoroutine(CPMRoutine)));
        if (result)
        {
            if (!Single)
            {
                TaskExecutor.Instance.ScheduleTask(new Task(() =>
                {
                    ResultText.text = "victory!";
                    PlayerDarkness.gameObject.SetActive(true);
                }));
            } else
            {
                ResultText.text = "victory!";
                PlayerDarkness.gameObject.SetActive(true);
            }
            // The win path checks Play Games authentication, while the loss path below checks
            // Social.localUser.
            if (PlayGamesPlatform.Instance.localUser.authenticated)
            {
                Social.ReportProgress(Achievement.Get(AchievementType.FirstWin), 100d, success => { });
                CalculateMisses();
                // Every rank achievement is incremented by one on each win, all at the same time.
                PlayGamesPlatform.Instance.IncrementAchievement(Achievement.Get(AchievementType.Private), 1, success => { });
                PlayGamesPlatform.Instance.IncrementAchievement(Achievement.Get(AchievementType.Sergeant), 1, success => { });
                PlayGamesPlatform.Instance.IncrementAchievement(Achievement.Get(AchievementType.Lieutenant), 1, success => { });
                PlayGamesPlatform.Instance.IncrementAchievement(Achievement.Get(AchievementType.Captain), 1, success => { });
                PlayGamesPlatform.Instance.IncrementAchievement(Achievement.Get(AchievementType.Major), 1, success => { });
                PlayGamesPlatform.Instance.IncrementAchievement(Achievement.Get(AchievementType.Colonel), 1, success => { });
                PlayGamesPlatform.Instance.IncrementAchievement(Achievement.Get(AchievementType.General), 1, success => { });
                // Must run before the thresholds below; it also reverses CPS in place. The
                // thresholds stack, so a CPM of 400 reports Snail, Tortoise and Cheetah.
                CalculateCPM();
                if (CPM > 280)
                {
                    PlayGamesPlatform.Instance.ReportProgress(Achievement.Get(AchievementType.Snail), 100d, success => { });
                }
                if (CPM > 330)
                {
                    PlayGamesPlatform.Instance.ReportProgress(Achievement.Get(AchievementType.Tortoise), 100d, success => { });
                }
                if (CPM > 380)
                {
                    PlayGamesPlatform.Instance.ReportProgress(Achievement.Get(AchievementType.Cheetah), 100d, success => { });
                }
                if (CPM > 430)
                {
                    PlayGamesPlatform.Instance.ReportProgress(Achievement.Get(AchievementType.Rampage), 100d, success => { });
                }
                if (CPM > 500)
                {
                    PlayGamesPlatform.Instance.ReportProgress(Achievement.Get(AchievementType.Madness), 100d, success => { });
                }
                Social.ReportScore(BattleData.Instance.Data.Wins, "LEADERBOARD_WINS_ID", success => { });
            }
        } else
        {
            if (!Single)
            {
                TaskExecutor.Instance.ScheduleTask(new Task(() =>
                {
                    ResultText.text = "defeat!";
                    EnemyDarkness.gameObject.SetActive(true);
                }));
            } else
            {
                ResultText.text = "defeat!";
                EnemyDarkness.gameObject.SetActive(true);
            }
            if (Social.localUser.authenticated)
            {
                Social.ReportProgress(Achievement.Get(AchievementType.FirstLose), 100d, success => { });
            }
        }
    }

    /// <summary>
    /// Handles one player tap: counts it toward the current second, keeps the gatling animation on
    /// for a second, notifies the server in multiplayer and applies the player castle's damage to
    /// the enemy castle.
    /// </summary>
    public void HitEnemy()
    {
        CurrentCPS++;
        ClickTime = 1f;
        PlayerGatling.SetBool("Fire", true);
        if (!Single)
        {
            PacketManager.Instance.Send(OPCODE.GatlingShoot, new object[] { });
        }
        PlayerCastle.DealDamage(EnemyCastle);
    }

    /// <summary>
    /// Leaves the battle: in multiplayer the server is told first, then scene 1 is loaded.
    /// </summary>
    public void ToMainMenu()
    {
        if (!Single)
        {
            PacketManager.Instance.Send(OPCODE.LeaveBattle, new object[] { });
        }
        // Managed thread 1 is treated as the main thread; from any other thread the scene load is
        // handed to TaskExecutor instead.
        if (Thread.CurrentThread.ManagedThreadId == 1)
        {
            Application.LoadLevel(1);
        } else
        {
            TaskExecutor.Instance.ScheduleTask(new Task(() => Application.LoadLevel(1)));
        }
    }
}
