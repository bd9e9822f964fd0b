/*
 * Models a cannon bound to a UI button and driven by a timeline of absolute appear times and
 * per-appearance window lengths. Update opens a window at each appear time, and UpdateCannon
 * drains the button image over it. If the window expires unfired after the battle has started,
 * UpdateCannon plays the crash, costs PlayerCastle 60 and, online, sends CannonCrash. A press
 * reaches DealDamage, which either shoots or counts as a crash. Nothing updates until SetupGO
 * binds the visuals and sets Running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network.Packets;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

internal class Cannon
{
	public static event Action OnCrash;
	public static event Action<int> OnShoot;

	public List<int> AppearTimeline { get; private set; }
	public List<float> CooldownTimeline { get; set; }
	public bool Active { get; set; }
	public int ShootStreak { get; set; }
	public int Damage { get; set; }

	public double CurrentTime { get; set; }

	public int ID { get; set; }

	private bool Running { get; set; }

	private float ActiveTime { get; set; }

	private float ActiveTimeElapsed { get; set; }

	private GameObject CannonGameObject { get; set; }
	private Image CannonImage { get; set; }
	private Button CannonButton { get; set; }
	private Animator Crash { get; set; }

	public static event Action OnAppear;

	private bool Single { get; set; }

	private static bool IsTimelineRequired { get; set; }

	/// <summary>
	/// Online the lists are kept as passed and refilled from GetTimeline packets; offline they are
	/// copied and refilled through OnTimelinesRefreshed.
	/// </summary>
	public Cannon(GameObject CannonGameObject,
		List<int> AppearTimeline,
		List<float> CooldownTimeline,
		int Damage,
		double CurrentTime,
		bool Active,
		bool Single)
	{
		if (!Single)
		{
			PacketManager.Instance.RegisterPostHandler(SetTimelines, OPCODE.GetTimeline);
		}
		else
		{
			BattleManager.OnTimelinesRefreshed += SetTimelines;
		}
		this.Single = Single;
		this.CurrentTime = CurrentTime;
		this.CannonGameObject = CannonGameObject;
		this.AppearTimeline = Single ? AppearTimeline.Select(item => item).ToList() : AppearTimeline;
		this.CooldownTimeline = Single ? CooldownTimeline.Select(item => item).ToList() : CooldownTimeline;
		this.Damage = Damage;
		this.Active = Active;
		if (CannonGameObject != null)
		{
			CannonImage = CannonGameObject.GetComponent<Image>();
			CannonButton = CannonGameObject.GetComponent<Button>();
		}
	}
	public void Destroy()
	{
		if (!Single)
		{
			PacketManager.Instance.RemovePostHandler(SetTimelines, OPCODE.GetTimeline);
		}
		else
		{
			BattleManager.OnTimelinesRefreshed -= SetTimelines;
		}
		// A refill still pending when the battle ends must not block the next battle's cannons.
		IsTimelineRequired = false;
		Running = false;
	}

	public void ResetStreak()
	{
		ShootStreak = 0;
	}
	/// <summary>
	/// Pressing an inactive cannon counts as a crash. An active shot hurts target only after the
	/// battle has started, raises ShootStreak to at most 2 and closes the window either way.
	/// </summary>
	public void DealDamage(Castle target)
	{
		if (!Active)
		{
			ShootStreak = 0;
			Crash.SetTrigger("Crash");
			if (OnCrash != null) OnCrash();

			BattleManager.PlayerCastle.TakeDamage(60);
			if (!this.Single)
			{
				PacketManager.Instance.Send(OPCODE.CannonCrash, new object[] { (byte)ID });
			}
			return;
		}

		if (BattleManager.Started)
		{
			target.TakeDamage(Damage);
			if (ShootStreak < 2)
			{
				ShootStreak++;
			}
			if (OnShoot != null) OnShoot(ID);
		}
		Active = false;
	}

	public void SetupGO(GameObject CannonGameObject, Animator crash, int ID)
	{
		this.ID = ID;
		this.CannonGameObject = CannonGameObject;
		this.Crash = crash;
		CannonImage = CannonGameObject.GetComponent<Image>();
		CannonButton = CannonGameObject.GetComponent<Button>();

		Running = true;
	}

	/// <summary>
	/// UpdateCannon runs before the clock advances, so a freshly opened window starts counting on
	/// the next frame.
	/// </summary>
	public void Update()
	{
		if (!Running) return;

		UpdateCannon();

		CurrentTime += Time.deltaTime;
		if (CurrentTime >= this.AppearTimeline[0])
		{
			Active = true;
			if (OnAppear != null) OnAppear();
			ActiveTime = this.CooldownTimeline[0];
			ActiveTimeElapsed = 0;
			this.AppearTimeline.RemoveAt(0);
			this.CooldownTimeline.RemoveAt(0);
		}

		// A refill is requested when 5 or fewer entries remain. The static flag, shared by all
		// cannons, keeps this to one request until SetTimelines clears it; it is set first, since
		// offline the refill, and so SetTimelines, runs within the request.
		if (AppearTimeline.Count <= 5 && !IsTimelineRequired)
		{
			IsTimelineRequired = true;
			if (!Single) PacketManager.Instance.Send(OPCODE.GetTimeline, new object[] { });
			else BattleManager.Instance.RefreshTimelines();
		}
	}

	private void SetTimelines(List<int>[] AppearTimelines, List<float> CooldownTimelines)
	{
		this.AppearTimeline.AddRange(AppearTimelines[ID]);
		this.CooldownTimeline.AddRange(CooldownTimelines);
		IsTimelineRequired = false;
	}

	/// <summary>
	/// args[0] holds one appear list per cannon, indexed by ID; args[1] is a cooldown list appended
	/// whole to every cannon.
	/// </summary>
	private void SetTimelines(object[] args)
	{
		var appear = ((List<int>[])args[0])[ID];
		var cooldowns = (List<float>)args[1];

		this.AppearTimeline.AddRange(appear);
		this.CooldownTimeline.AddRange(cooldowns);
		IsTimelineRequired = false;
	}

	/// <summary>
	/// The fill shows the time left: ActiveTime 2 with 0.5 s elapsed gives 1 - 0.25 = 0.75. The
	/// crash check precedes deactivation, so an expired window crashes once; before the battle
	/// starts it simply closes.
	/// </summary>
	private void UpdateCannon()
	{
		if (Active)
		{
			ActiveTimeElapsed += Time.deltaTime;
			CannonImage.fillAmount = 1f - ActiveTimeElapsed / ActiveTime;
		}

		if (Active && ActiveTime <= ActiveTimeElapsed && BattleManager.Started)
		{
			ShootStreak = 0;
			Crash.SetTrigger("Crash");
			if (OnCrash != null) OnCrash();
			BattleManager.PlayerCastle.TakeDamage(60);
			if (!this.Single)
			{
				PacketManager.Instance.Send(OPCODE.CannonCrash, new object[] { (byte)ID });
			}
		}

		if (ActiveTime <= ActiveTimeElapsed || !Active)
		{
			CannonImage.fillAmount = 0;
			Active = false;
		}
	}

	/// <summary>
	/// Reads the time, a counted list of int appear times, a counted list of float cooldowns, then
	/// damage. Each entry is 32 bits, so a count above remaining bits / 32 is rejected before
	/// reading: with 256 bits left, at most 8 pass. The cannon returned is online, inactive and has
	/// no game object.
	/// </summary>
	public static Cannon DeSerialize(NetIncomingMessage reader)
	{
		var currentTime = reader.ReadDouble();
		var appearCount = reader.ReadInt32();
		if (appearCount < 0 || appearCount > (reader.LengthBits - reader.Position) / 32)
		{
			throw new NetException("Invalid appear timeline size");
		}
		var appear = new List<int>();

		for (int j = 0; j < appearCount; j++)
		{
			appear.Add(reader.ReadInt32());
		}

		var cooldownCount = reader.ReadInt32();
		if (cooldownCount < 0 || cooldownCount > (reader.LengthBits - reader.Position) / 32)
		{
			throw new NetException("Invalid cooldown timeline size");
		}
		var cooldowns = new List<float>();

		for (int j = 0; j < cooldownCount; j++)
		{
			cooldowns.Add(reader.ReadSingle());
		}

		var damage = reader.ReadInt32();

		return new Cannon(null, appear, cooldowns, damage, currentTime, false, false);
	}
}
