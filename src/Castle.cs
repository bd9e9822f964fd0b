/*
 * Holds a castle's health and cannons. Damage lowers Health, and the first drop to zero raises
 * OnDeath with the Enemy flag and blocks later damage. Update ticks the cannons of a non-enemy
 * castle and redraws its health bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

internal class Castle
{
    public Image HealthBar;

    public Cannon[] Cannons { get; private set; }

    public Castle(Image HealthBar, int MaxHP, IEnumerable<Cannon> cannons, bool Enemy, bool Single)
    {
        this.Enemy = Enemy;
        this.HealthBar = HealthBar;
        this.Single = Single;
        this.Damage = 10;
        Setup(cannons, MaxHP);
    }

    public float Damage { get; private set; }
    public float MaxHealth { get; private set; }
    public float Health { get; private set; }

    private bool Single { get; set; }

    private bool Dead { get; set; }

    private bool Enemy { get; set; }

    public static event Action<object[]> OnDeath;

    private void Setup(IEnumerable<Cannon> Cannons, int maxhp)
    {
        this.Cannons = Cannons.ToArray();
        MaxHealth = maxhp;
        Health = maxhp;
    }

    public void DealDamage(Castle target)
    {
        target.TakeDamage(Damage);
    }

    /// <summary>
    /// Health is clamped at 0, and once Dead is set further damage is ignored, so this path raises
    /// OnDeath once.
    /// </summary>
    public void TakeDamage(float Damage)
    {
        if (Dead) return;
        Health -= Damage;
        if (Health <= 0)
        {
            Health = 0f;
            if (OnDeath != null) OnDeath(new object[] { Enemy });
            Dead = true;
            Destroy();
        }
    }
    public void CannonCrash(Castle target)
    {
        target.TakeDamage(60);
    }

    /// <summary>
    /// Overwrites Health directly, with no clamp, Dead check or OnDeath.
    /// </summary>
    public void SetHealth(int hp)
    {
        Health = hp;
    }

    private void Destroy()
    {

    }

    private float GetHealthPercentage()
    {
        return Health / MaxHealth;
    }
    /// <summary>
    /// The bar fill is Health / MaxHealth, so 300 of 1000 gives 0.3.
    /// </summary>
    public void Update()
    {
        if (!Enemy)
        {
            foreach (var cannon in Cannons)
            {
                cannon.Update();
            }
        }
        HealthBar.fillAmount = GetHealthPercentage();
    }
}
