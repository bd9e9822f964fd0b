// The host's part that the engine's scene files play in the real game: builds levels 0 (loading),
// 1 (menu) and 2 (battle) with the objects, names, components, public fields and button methods
// that the game's scripts expect. Sprites and sounds are blank placeholders.
using System;
using System.Linq;
using Assets.Scripts.GUI.Battle;
using Assets.Scripts.Misc;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// 0 builds the loading scene and 1 builds the menu. Any other level builds the battle.
    /// </summary>
    public static void Build(int level)
    {
        if (level == 0)
        {
            BuildLoading();
        }
        else if (level == 1)
        {
            BuildMenu();
        }
        else
        {
            BuildBattle();
        }
    }

    /// <summary>
    /// The parent is set before SetActive. An object made inactive stays out of the host's click,
    /// slide, type and screen commands until a script activates it.
    /// </summary>
    private static GameObject Make(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent.transform;
        }
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The text defaults to empty, and Screen skips empty texts.
    /// </summary>
    private static Text Label(string name, GameObject parent, string text = "")
    {
        var label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Each button also gets an Image. Screen reads that Image's fill, and the cannon buttons set
    /// its fillAmount.
    /// </summary>
    private static Button Button(string name, GameObject parent, Action onClick)
    {
        var go = Make(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// The image starts white and fully transparent, and the fading scripts raise the alpha from
    /// there.
    /// </summary>
    private static Image Faded(string name, GameObject parent, bool active = true)
    {
        var image = Make(name, parent, active).AddComponent<Image>();
        image.color = new Color(1f, 1f, 1f, 0f);
        return image;
    }

    /// <summary>
    /// The handler receives the slider itself rather than the new value.
    /// </summary>
    private static Slider Slide(string name, GameObject parent, bool active, Action<Slider> onChange)
    {
        var slider = Make(name, parent, active).AddComponent<Slider>();
        slider.onValueChanged.AddListener(value => onChange(slider));
        return slider;
    }

    /// <summary>
    /// Makes three children named prefix1 to prefix3, for example cannon1, cannon2 and cannon3.
    /// </summary>
    private static Animator[] Animators(GameObject parent, string prefix)
    {
        return Enumerable.Range(1, 3).Select(i => Make(prefix + i, parent).AddComponent<Animator>()).ToArray();
    }

    private static void BuildLoading()
    {
        var root = Make("Loading", null);
        var loading = root.AddComponent<Loading>();
        loading.FadeSpeed = 1f;
        loading.Logo = Faded("logo", root).gameObject;
        // Starts inactive, so its language buttons cannot be clicked until something activates it.
        loading.LangSelect = Make("lang_select", root, false);
        // Passes 0 for English and 1 for Russian, matching LanguageSystem.Language.
        Button("english", loading.LangSelect, () => loading.SelectLanguage(0));
        Button("russian", loading.LangSelect, () => loading.SelectLanguage(1));
    }

    private static void BuildMenu()
    {
        var root = Make("Menu", null);
        root.AddComponent<TaskExecutor>();
        var main = root.AddComponent<MainMenuManager>();
        var lobby = root.AddComponent<LobbyManager>();
        var match = root.AddComponent<MatchmakingManager>();
        var quit = root.AddComponent<Quit>();

        // The connection, offline and menu panels all start inactive.
        main.ConnectionPanel = Make("connection_panel", root, false);
        Label("connecting", main.ConnectionPanel, "Connecting to the server...");
        main.OfflinePanel = Make("offline_panel", root, false);
        Label("offline", main.OfflinePanel, "No connection: offline mode");
        var menu = main.MenuPanel = Make("menu_panel", root, false);
        main.NameField = Make("name", menu).AddComponent<InputField>();
        main.Wins = Label("wins", menu);
        main.Loses = Label("loses", menu);

        // The difficulties are passed as 0 to 3, from easy to impossible.
        Button("easy", menu, () => main.PlayOfflind(0));
        Button("normal", menu, () => main.PlayOfflind(1));
        Button("hard", menu, () => main.PlayOfflind(2));
        Button("impossible", menu, () => main.PlayOfflind(3));

        // The lobby panels are active children of the menu panel, so they become reachable when
        // the menu panel does.
        lobby.CreateLobbyPanel = Make("create_lobby_panel", menu);
        Label("id", Make("your_id", lobby.CreateLobbyPanel));
        Button("create_lobby", lobby.CreateLobbyPanel, lobby.CreateLobby);
        Button("cancel_lobby", lobby.CreateLobbyPanel, lobby.CancelLobby);
        lobby.FindLobbyPanel = Make("find_lobby_panel", menu);
        var input = Make("input_field", lobby.FindLobbyPanel);
        input.AddComponent<InputField>();
        // SetID sits on the same object as the lobby id InputField.
        var setId = input.AddComponent<SetID>();
        Button("join_lobby", lobby.FindLobbyPanel, lobby.FindLobby);

        Button("find_match", menu, match.FindMatch);
        Button("cancel_match", menu, match.CancelMatch);

        var history = Make("history_panel", menu, false);
        var manager = history.AddComponent<HistoryManager>();
        manager.Wins = Label("history_wins", history);
        manager.Loses = Label("history_loses", history);
        // Makes five history entries. Each is a button whose Text goes into manager.History.
        // Clicking entry i calls setId.SetText(i), with i captured separately for each lambda.
        manager.History = Enumerable.Range(0, 5).Select(i =>
        {
            var entry = Button("entry" + i, history, () => setId.SetText(i));
            return entry.gameObject.AddComponent<Text>();
        }).ToArray();
        // Activates the panel first, then refreshes it, so the entries are filled while the panel
        // is shown.
        Button("history", menu, () =>
        {
            history.SetActive(true);
            manager.RefreshHistory();
        });
        Button("close_history", history, () => history.SetActive(false));
        Button("quit", menu, quit.QuitGame);
    }

    private static void BuildBattle()
    {
        Make("TaskExecutor", null).AddComponent<TaskExecutor>();
        // One blank clip serves every sound in the battle.
        var clip = new AudioClip();
        var sound = Make("sound", null);
        var source = sound.AddComponent<AudioSource>();
        // The BattleSoundMgr, BattleManager and CannonManager all share this one AudioSource.
        sound.AddComponent<BattleSoundMgr>().SFXSource = source;

        var canvas = Make("Canvas", null);
        canvas.AddComponent<GraphicRaycaster>();
        var waiting = Make("waiting_panel", canvas);
        Label("waiting", waiting, "Waiting for the enemy...");
        var countdownPanel = Make("countdown_panel", canvas, false);
        var countdownObject = Make("countdown", countdownPanel);
        countdownObject.AddComponent<Text>();
        // The Countdown sits beside the Text it drives. Its panel starts inactive, while the
        // waiting panel is active.
        var countdown = countdownObject.AddComponent<Countdown>();
        countdown.Run = true;
        countdown.Delay = 1f;
        countdown.WaitingPanel = waiting;
        countdown.ParentPanel = countdownPanel;

        // Right-handed layout is mirrored; LeftHand sets the scales back to 1.
        var mirrored = new Vector3(-1f, 1f, 1f);
        var top = Make("top", canvas);
        var bottom = Make("bottom", canvas);
        // Builds two health bars under top, each with a progress image and a label. Both labels
        // are named player_name, so only their paths tell them apart. names[0] is the player's
        // label and names[1] the enemy's.
        var names = new[] { "player_health", "enemy_health" }.Select(side =>
        {
            var health = Make(side, top);
            Make("progress", health).AddComponent<Image>();
            return Label("player_name", health).gameObject;
        }).ToArray();
        // Both name labels, top and bottom get an x scale of -1.
        foreach (var go in names.Concat(new[] { top, bottom }))
        {
            go.transform.localScale = mirrored;
        }

        var player = Make("player", bottom);
        var enemy = Make("enemy", bottom);
        var ui = Make("ui", bottom);
        // Each side gets a gatling animator, cannon1 to cannon3, and hit1 to hit3 under VFX
        // (player) or VFX_e (enemy). It also gets a MonsterCannon with a hidden image and an
        // animator whose "Out" transition leads to "Base Layer.stub".
        foreach (var side in new[] { player, enemy })
        {
            Make("gatling", side).AddComponent<Animator>();
            Animators(side, "cannon");
            Animators(Make(side == player ? "VFX" : "VFX_e", side), "hit");
            var monster = Make("MonsterCannon", side);
            monster.AddComponent<Animator>().Transitions["Out"] = "Base Layer.stub";
            monster.AddComponent<Image>().enabled = false;
        }
        // The muzzle flash exists only on the enemy side and starts transparent.
        var flash = Faded("muzzleflash", enemy).gameObject.AddComponent<MuzzleFlash>();
        flash.Delay = 0.1f;

        var battle = Make("BattleManager", null).AddComponent<BattleManager>();
        var cannons = Make("CannonManager", null).AddComponent<CannonManager>();
        battle.Top = top;
        battle.Bottom = bottom;
        battle.PlayerName = names[0];
        battle.EnemyName = names[1];
        battle.Source = cannons.Source = source;
        battle.ClickClip = battle.CannonCrashClip = battle.MonsterOut = battle.MonsterShootSound = clip;
        cannons.CannonClip = cannons.CannonShootClip = cannons.CannonCrashClip = clip;

        Button("gatling_button", ui, battle.HitEnemy);
        for (int i = 0; i < 3; i++)
        {
            // A C# for loop shares one variable across iterations, so each button's closure copies
            // it. Without the copy, every cannon button would call Shoot(3).
            var index = i;
            Button("cannon" + (i + 1), ui, () => cannons.Shoot(index)).GetComponent<Image>().fillAmount = 0f;
        }
        // Lightning starts inactive. The Slider on the same object stands in for the swipe, and
        // each value change passes the slider to SetFill.
        var lightning = Make("Lightning", ui, false).AddComponent<Lightning>();
        var swipe = lightning.gameObject.AddComponent<Slider>();
        swipe.onValueChanged.AddListener(value => lightning.SetFill(swipe));
        // All three monster sliders start inactive and report to battle.MonsterShoot.
        foreach (var name in new[] { "MonsterSlideDown", "MonsterSlideRight", "MonsterSlideLeft" })
        {
            Slide(name, ui, false, battle.MonsterShoot);
        }

        foreach (var name in new[] { "PlayerCloud", "EnemyCloud" })
        {
            var cloud = Make(name, canvas);
            // The Image is added before CloudController, whose Awake looks up the Image on the
            // same object.
            cloud.AddComponent<Image>().enabled = false;
            cloud.AddComponent<CloudController>();
        }

        // The result panel starts inactive. Its button starts transparent and leads back to the
        // main menu. ResultDelay gets that image, its own AudioSource and the hidden tap label.
        var result = Make("result_panel", canvas, false);
        Label("result_text", result);
        var resultButton = Button("result_button", result, battle.ToMainMenu);
        var resultImage = resultButton.GetComponent<Image>();
        resultImage.color = new Color(1f, 1f, 1f, 0f);
        var delay = resultButton.gameObject.AddComponent<ResultDelay>();
        delay.Delay = 1f;
        delay.This = resultImage;
        delay.Source = resultButton.gameObject.AddComponent<AudioSource>();
        delay.TapObject = Label("tap", result, "Tap to continue").gameObject;
        delay.TapObject.SetActive(false);

        // Runs false first, building the Player objects, then true for the Enemy ones. Darkness
        // and RaysBG start inactive and transparent, while GodRays starts active and transparent.
        // Each side's darkness image goes to the battle manager.
        foreach (var enemySide in new[] { false, true })
        {
            var prefix = enemySide ? "Enemy" : "Player";
            var darkness = Faded(prefix + "Darkness", canvas, false);
            darkness.gameObject.AddComponent<Darkness>().Enemy = enemySide;
            var rays = Faded(prefix + "GodRays", canvas).gameObject.AddComponent<GodRays>();
            rays.Enemy = enemySide;
            rays.Result = result;
            rays.BG = Faded(prefix + "RaysBG", canvas, false);
            if (enemySide)
            {
                battle.EnemyDarkness = darkness;
            }
            else
            {
                battle.PlayerDarkness = darkness;
            }
        }

        var flags = Make("flags", top).AddComponent<FlagManager>();
        // Upper-cases the names of ids 0 to 4, so id 0 gives "RUSSIA". Flag and emblem sprites
        // carry those names in id order.
        var countries = Enumerable.Range(0, 5).Select(i => CountryManager.GetName(i).ToUpper()).ToArray();
        flags.FlagSprites = countries.Select(c => new Sprite { name = c }).ToArray();
        flags.EmblemSprites = countries.Select(c => new Sprite { name = c }).ToArray();
        flags.PlayerFlagBase = Make("player_flag_base", flags.gameObject);
        flags.PlayerFlag = Make("player_flag", flags.gameObject);
        flags.PlayerEmblem = Make("player_emblem", flags.gameObject);
        flags.EnemyFlagBase = Make("enemy_flag_base", flags.gameObject);
        flags.EnemyFlag = Make("enemy_flag", flags.gameObject);
        flags.EnemyEmblem = Make("enemy_emblem", flags.gameObject);
        // Only the flags and emblems get images, not the bases, so Screen can print their sprite
        // names once they are set.
        foreach (var go in new[] { flags.PlayerFlag, flags.PlayerEmblem, flags.EnemyFlag, flags.EnemyEmblem })
        {
            go.AddComponent<Image>();
        }
    }
}
