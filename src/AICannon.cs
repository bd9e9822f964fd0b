/*
 * Runs an AI cannon off a timeline: Update advances a clock and, at each appear time, opens an
 * active window lasting the matching cooldown. Within the window UpdateCannon rolls once against
 * ShootChance. A hit damages the player castle through DealDamage, while a window that expires
 * unfired costs the enemy castle 60 and raises OnCrash. Entries are consumed from the front and
 * appended when BattleManager raises OnTimelinesRefreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI;
using UnityEngine;
using Random = UnityEngine.Random;

internal class AICannon
{
	public static event Action<int> OnCrash;
	public static event Action<int> OnShoot;

	public List<int> AppearTimeline { get; private set; }
	public List<float> CooldownTimeline { get; set; }
	public bool Active { get; set; }
	public int ShootStreak { get; set; }
	private int Damage { get; set; }

	private double CurrentTime { get; set; }

	private int ID { get; set; }

	private bool Running { get; set; }

	private float ActiveTime { get; set; }

	private float ActiveTimeElapsed { get; set; }

	private int ShootChance { get; set; }

	private bool WasTried { get; set; }

	private UnityEngine.Random Generator { get; set; }

	private static bool IsTimelineRequired { get; set; }

	/// <summary>
	/// Both timelines are copied with Select/ToList, so consuming entries here never touches the
	/// caller's lists; Destroy drops the refresh subscription this adds.
	/// </summary>
	public AICannon(int ID, List<int> AppearTimeline, List<float> CooldownTimeline, int Damage, double CurrentTime, bool Active, int ShootChance)
	{
		BattleManager.OnTimelinesRefreshed += SetTimelines;
		Generator = new UnityEngine.Random();
		this.ID = ID;
		this.ShootChance = ShootChance;
		this.CurrentTime = CurrentTime;
		this.AppearTimeline = AppearTimeline.Select(item => item).ToList();
		this.CooldownTimeline = CooldownTimeline.Select(item => item).ToList();
		this.Damage = Damage;
		this.Active = Active;
		Running = true;
	}
	public void Destroy()
	{
		BattleManager.OnTimelinesRefreshed -= SetTimelines;
		Running = false;
	}

	public void ResetStreak()
	{
		ShootStreak = 0;
	}
	/// <summary>
	/// An inactive call counts as a crash against EnemyCastle. An active one hurts the player only
	/// once the battle has started, caps ShootStreak at 2 and closes the window either way.
	/// </summary>
	public void DealDamage()
	{
		var target = BattleManager.PlayerCastle;
		if (!Active)
		{
			ShootStreak = 0;
			BattleManager.EnemyCastle.TakeDamage(60);
			if (OnCrash != null) OnCrash(ID);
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
	/// <summary>
	/// Appear times are absolute, since CurrentTime only grows: with [3, 7] the cannon activates at
	/// 3 s and again at 7 s, and a new appearance during a live window restarts that window.
	/// </summary>
	public void Update()
	{
		if (!Running) return;

		UpdateCannon();

		CurrentTime += Time.deltaTime;
		if (CurrentTime >= this.AppearTimeline[0])
		{
			Active = true;
			WasTried = false;
			ActiveTime = this.CooldownTimeline[0];
			ActiveTimeElapsed = 0;
			this.AppearTimeline.RemoveAt(0);
			this.CooldownTimeline.RemoveAt(0);
		}
	}
	private void SetTimelines(List<int>[] AppearTimelines, List<float> CooldownTimelines)
	{
		this.AppearTimeline.AddRange(AppearTimelines[ID]);
		this.CooldownTimeline.AddRange(CooldownTimelines);
	}

	private void TryShoot()
	{
		// Range(0, 100) returns 0..99, and `<` means a ShootChance of 30 fires 30 times in 100.
		if (Random.Range(0, 100) < ShootChance)
		{
			DealDamage();
		}
		WasTried = true;
	}

	private void UpdateCannon()
	{
		if (Active)
		{
			ActiveTimeElapsed += Time.deltaTime;
			if (!WasTried) TryShoot();
		}

		if (Active && ActiveTime <= ActiveTimeElapsed && BattleManager.Started)
		{
			ShootStreak = 0;
			WasTried = false;
			BattleManager.EnemyCastle.TakeDamage(60);
			if (OnCrash != null) OnCrash(ID);
		}

		if (ActiveTime <= ActiveTimeElapsed || !Active)
		{
			Active = false;
		}
	}

	public static AICannon CreateFromCannon(Cannon source, int ShootChance, int ID)
	{
		return new AICannon(ID, source.AppearTimeline, source.CooldownTimeline, source.Damage, source.CurrentTime, source.Active, ShootChance);
	}
}
