/*
 * Connects the battle scene to the cannon logic. LoadObjects finds animators, buttons, the
 * lightning slider and the clouds by name under the canvas, and Awake binds each cannon in
 * BattleManager.EnemyCastle to a button and crash animator by index. Local shots play fire effects
 * and, online, are relayed. Enemy shots, crashes, clouds and strikes arrive as packets online or
 * as Bot events offline, and they overwrite castle health before playing effects. When the summed
 * shoot streaks reach 6 a cloud appears, and a completed lightning swipe deals 250 to the enemy
 * castle.
 */
using Assets.Scripts.AI;
using Assets.Scripts.Battle;
using Assets.Scripts.Network.Packets;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CannonManager : MonoBehaviour
{
	private Animator[] PlayerCannonAnimators { get; set; }
	private Animator[] PlayerHitAnimators { get; set; }
	private Animator[] EnemyCannonAnimators { get; set; }
	private GameObject[] CannonButtons { get; set; }
	private Animator[] VFX { get; set; }
	private Animator[] PlayerCrashAnimators { get; set; }
	private Animator[] EnemyCrashAnimators { get; set; }

	private Cannon[] Cannons { get; set; }

	public bool Single { get { return BattleData.Instance.Single; } }

	private Lightning PlayerLightning { get; set; }
	private CloudController PlayerCloudController { get; set; }
	private CloudController EnemyCloudController { get; set; }

	public AudioClip CannonClip;
	public AudioSource Source;
	public AudioClip CannonShootClip;
	public AudioClip CannonCrashClip;

	private bool LightningReady { get; set; }

	private int SuccessfullShots { get; set; }
	public static event System.Action OnMiss;
	public static event System.Action CloudAppears;
	public static event System.Action Thunderstrike;


	/// <summary>
	/// Each lookup expects its named object to exist, since a null result throws at GetComponent.
	/// Any CloudController not named EnemyCloud becomes the player's, with the last one found
	/// winning. The crash arrays reuse the cannon animator arrays, so Fire and Crash triggers reach
	/// the same Animator.
	/// </summary>
	private void LoadObjects()
	{
		var canvas = FindObjectOfType<GraphicRaycaster>().gameObject;

		var bottompanel = FindInChildren(canvas, "bottom");
		var playerpanel = FindInChildren(bottompanel, "player");
		var enemypanel = FindInChildren(bottompanel, "enemy");

		PlayerCannonAnimators = new Animator[3];
		for (int i = 0; i < 3; i++)
		{
			PlayerCannonAnimators[i] = FindInChildren(playerpanel, "cannon" + (i + 1)).GetComponent<Animator>();
		}

		EnemyCannonAnimators = new Animator[3];
		for (int i = 0; i < 3; i++)
		{
			EnemyCannonAnimators[i] = FindInChildren(enemypanel, "cannon" + (i + 1)).GetComponent<Animator>();
		}

		var vfxenemy = FindInChildren(enemypanel, "VFX_e");

		PlayerHitAnimators = new Animator[3];
		for (int i = 0; i < 3; i++)
		{
			PlayerHitAnimators[i] = FindInChildren(vfxenemy, "hit" + (i + 1)).GetComponent<Animator>();
		}

		var vfx = FindInChildren(playerpanel, "VFX");
		VFX = new Animator[3];
		for (int i = 0; i < 3; i++)
		{
			VFX[i] = FindInChildren(vfx, "hit" + (i + 1)).GetComponent<Animator>();
		}

		var uielements = FindInChildren(bottompanel, "ui");
		PlayerLightning = FindInChildren(uielements, "Lightning").GetComponent<Lightning>();


		var clouds = FindObjectsOfType<CloudController>();

		foreach (var c in clouds)
		{
			if (c.name == "EnemyCloud")
			{
				EnemyCloudController = c;
			}
			else
			{
				PlayerCloudController = c;
			}
		}

		CannonButtons = new GameObject[3];
		for (int i = 0; i < CannonButtons.Length; i++)
		{
			CannonButtons[i] = FindInChildren(uielements, "cannon" + (i + 1));
		}

		PlayerCrashAnimators = PlayerCannonAnimators;
		EnemyCrashAnimators = EnemyCannonAnimators;
	}

	/// <summary>
	/// Searches depth-first: each child is checked and then searched before its next sibling, so a
	/// match deep under an earlier child wins over a later sibling of the same name. Returns null
	/// when nothing matches or the root is null.
	/// </summary>
	public static Transform FindInChildren(Transform transform, string name)
	{
		if (transform == null) return null;

		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.name == name)
				return child;
			Transform found = FindInChildren(child, name);
			if (found != null)
				return found;
		}
		return null;
	}

	public static GameObject FindInChildren(GameObject gameObject, string name)
	{
		if (gameObject == null)
			return null;
		Transform found = FindInChildren(gameObject.transform, name);
		return found != null ? found.gameObject : null;
	}

	/// <summary>
	/// LoadObjects must come first, since the subscriptions below use the objects it finds. Cannons
	/// are bound by index, so BattleManager.EnemyCastle can hold at most three, the size of the
	/// button and animator arrays.
	/// </summary>
	void Awake()
	{
		LoadObjects();

		Cannon.OnShoot += OnShoot;

		PlayerLightning.OnSlide += OnLightning;

		PlayerCloudController.OnAppear += ShowLightningSwipe;
		PlayerCloudController.OnHide += OnHide;

		if (!this.Single)
		{
			PacketManager.Instance.RegisterPostHandler(OnCannonShoot, OPCODE.CannonShoot);
			PacketManager.Instance.RegisterPostHandler(OnCannonCrash, OPCODE.CannonCrash);
			PacketManager.Instance.RegisterPostHandler(OnLightningStrike, OPCODE.LightningStrike);
			PacketManager.Instance.RegisterPostHandler(OnCloudAppear, OPCODE.CloudAppear);
			PacketManager.Instance.RegisterPostHandler(OnEnemyCloudHide, OPCODE.CloudHide);

			PlayerCloudController.OnHide += Miss;
		}
		else
		{
			Bot.Instance.OnCannonShoot += OnCannonShoot;
			Bot.Instance.OnCannonCrash += OnCannonCrash;
			Bot.Instance.OnCloudAppears += OnCloudAppear;
			Bot.Instance.OnLightningStrike += OnLightningStrike;
		}

		Cannons = BattleManager.EnemyCastle.Cannons;
		for (int i = 0; i < Cannons.Length; i++)
		{
			Cannons[i].SetupGO(CannonButtons[i], PlayerCrashAnimators[i], i);
		}
	}

	/// <summary>
	/// SuccessfullShots is a sum rebuilt each frame. Each streak is capped at 2, so with three
	/// cannons the sum reaches 6 only when all three are at 2 (2+2+1 = 5 is not enough). Resetting
	/// the streaks afterwards makes the cloud appear once per full round.
	/// </summary>
	void Update()
	{
		if (!BattleManager.Started) return;

		for (int i = 0; i < Cannons.Length; i++)
		{
			SuccessfullShots += Cannons[i].ShootStreak;
		}

		LightningReady = SuccessfullShots >= 6;
		SuccessfullShots = 0;

		if (LightningReady)
		{
			if (!Single) PacketManager.Instance.Send(OPCODE.CloudAppear, new object[] { });
			if (CloudAppears != null) CloudAppears();
			PlayerCloudController.Activate();
			for (int i = 0; i < Cannons.Length; i++)
			{
				Cannons[i].ResetStreak();
			}
		}
	}
	/// <summary>
	/// Raises OnMiss to the listeners it has when the cloud hides, not those it had at Awake.
	/// </summary>
	private void Miss()
	{
		if (OnMiss != null) OnMiss();
	}
	public void ShowLightningSwipe()
	{
		PlayerLightning.Activate();
	}
	private void OnEnemyCloudHide(object[] args)
	{
		EnemyCloudController.SafeHide();
	}
	private void OnHide()
	{
		PlayerLightning.DeActivate();
		if (!this.Single)
		{
			PacketManager.Instance.Send(OPCODE.CloudHide, new object[] { });
		}
	}
	/// <summary>
	/// Raised by Lightning.OnSlide after a full swipe; the 250 damage is applied locally before the
	/// strike is relayed.
	/// </summary>
	private void OnLightning()
	{
		PlayerCloudController.Strike();
		BattleManager.EnemyCastle.TakeDamage(250);
		if (Thunderstrike != null) Thunderstrike();

		if (!this.Single)
		{
			PacketManager.Instance.Send(OPCODE.LightningStrike, new object[] { });
		}
	}
	/// <summary>
	/// The opponent's strike carries the player's resulting health, which replaces the local value
	/// instead of subtracting damage.
	/// </summary>
	private void OnLightningStrike(object[] args)
	{
		BattleManager.PlayerCastle.SetHealth((int)args[0]);
		EnemyCloudController.SafeStrike();
	}
	private void OnCloudAppear(object[] args)
	{
		if (this.Single)
		{
			EnemyCloudController.Activate();
		}
		else
		{
			EnemyCloudController.SafeActivate();
		}
	}
	/// <summary>
	/// Mirrors Awake: each handler registered there is removed here, and each cannon's Destroy
	/// drops its timeline subscription and stops its updates.
	/// </summary>
	void OnDestroy()
	{
		if (!this.Single)
		{
			PacketManager.Instance.RemovePostHandler(OnCannonShoot, OPCODE.CannonShoot);
			PacketManager.Instance.RemovePostHandler(OnCannonCrash, OPCODE.CannonCrash);
			PacketManager.Instance.RemovePostHandler(OnLightningStrike, OPCODE.LightningStrike);
			PacketManager.Instance.RemovePostHandler(OnCloudAppear, OPCODE.CloudAppear);
			PacketManager.Instance.RemovePostHandler(OnEnemyCloudHide, OPCODE.CloudHide);

			PlayerCloudController.OnHide -= Miss;
		}
		else
		{
			Bot.Instance.OnCannonShoot -= OnCannonShoot;
			Bot.Instance.OnCannonCrash -= OnCannonCrash;
			Bot.Instance.OnCloudAppears -= OnCloudAppear;
			Bot.Instance.OnLightningStrike -= OnLightningStrike;
		}

		Cannon.OnShoot -= OnShoot;
		PlayerLightning.OnSlide -= OnLightning;

		PlayerCloudController.OnAppear -= ShowLightningSwipe;
		PlayerCloudController.OnHide -= OnHide;

		foreach (var cannon in Cannons)
		{
			cannon.Destroy();
		}
	}
	/// <summary>
	/// Takes a cannon index from 0 to 2; DealDamage decides between a shot at the enemy castle and
	/// a crash.
	/// </summary>
	public void Shoot(int cannon)
	{
		Cannons[cannon].DealDamage(BattleManager.EnemyCastle);
	}
	/// <summary>
	/// Handles Cannon.OnShoot for a local shot; online the index goes out as a byte.
	/// </summary>
	private void OnShoot(int cannon)
	{
		PlayerCannonAnimators[cannon].SetTrigger("Fire");
		PlayerHitAnimators[cannon].SetTrigger("Fire");
		Source.PlayOneShot(CannonShootClip);

		if (!Single)
		{
			PacketManager.Instance.Send(OPCODE.CannonShoot, new object[] { (byte)cannon });
		}
	}

	/// <summary>
	/// args is the shot sender, enemy cannon index, player health, enemy health. The crash animation
	/// plays only when the sender is 1 and the index is in range.
	/// </summary>
	private void OnCannonCrash(object[] args)
	{
		var sender = (byte)args[0];
		var cannon = (byte)args[1];
		BattleManager.PlayerCastle.SetHealth((int)args[2]);
		BattleManager.EnemyCastle.SetHealth((int)args[3]);
		if (sender == 1 && cannon < EnemyCrashAnimators.Length)
		{
			// Health is applied before the index check, and the sound and animation are queued on
			// TaskExecutor, not run inside the handler.
			TaskExecutor.Instance.ScheduleTask(new Task(() =>
			{
				Source.PlayOneShot(CannonCrashClip);
			}));

			TaskExecutor.Instance.ScheduleTask(new Task(() =>
			{
				EnemyCrashAnimators[cannon].SetTrigger("Crash");
			}));
		}
	}
	/// <summary>
	/// Health from args[1] and args[2] is applied before the range check, so an out-of-range index
	/// still updates both castles. Online the effects are queued on TaskExecutor; offline, from Bot
	/// events, they run at once.
	/// </summary>
	private void OnCannonShoot(object[] args)
	{
		var cannon = (byte)args[0];
		BattleManager.PlayerCastle.SetHealth((int)args[1]);
		BattleManager.EnemyCastle.SetHealth((int)args[2]);

		if (cannon >= EnemyCannonAnimators.Length || cannon >= VFX.Length) return;

		if (!this.Single)
		{
			TaskExecutor.Instance.ScheduleTask(new Task(() =>
			{
				Source.PlayOneShot(CannonClip);
			}));

			TaskExecutor.Instance.ScheduleTask(new Task(() =>
			{
				EnemyCannonAnimators[cannon].SetTrigger("Fire");
			}));

			TaskExecutor.Instance.ScheduleTask(new Task(() =>
			{
				VFX[cannon].SetTrigger("Fire");
			}));
		}
		else
		{
			Source.PlayOneShot(CannonClip);
			EnemyCannonAnimators[cannon].SetTrigger("Fire");
			VFX[cannon].SetTrigger("Fire");
		}
	}
}
