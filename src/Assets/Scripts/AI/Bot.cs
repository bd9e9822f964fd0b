/*
 * Runs the computer opponent. Each frame it fires the gatling after a randomly drawn delay and
 * updates three AI cannons. When their shot streaks add up to six, it raises a cloud and may
 * strike the player's castle with lightning. Cannon shots and crashes come in through AICannon's
 * static events and go back out as object-array events that carry the current castle healths.
 */
using UnityEngine;

namespace Assets.Scripts.AI
{
    class Bot
    {
        /// <summary>
        /// Stores itself as Instance, so the most recently built bot is the one reached statically.
        /// castle.Cannons needs at least three entries, because cannon i is built from castle
        /// cannon i with the difficulty's hit chance.
        /// </summary>
        public Bot(Dificulty dificulty, Castle castle)
        {
            Instance = this;

            this.Dificulty = dificulty;
            this.Castle = castle;

            this.NeededGatlingValue = this.Dificulty.GetGatlingDelay();

            this.Cannons = new AICannon[3];
            AICannon.OnShoot += CannonShoot;
            AICannon.OnCrash += CannonCrash;

            for (int i = 0; i < Cannons.Length; i++)
            {
                this.Cannons[i] = AICannon.CreateFromCannon(castle.Cannons[i], this.Dificulty.CannonChance, i);
            }
        }

        public event System.Action<object[]> OnCannonShoot;
        public event System.Action<object[]> OnCannonCrash;
        public event System.Action<object[]> OnCloudAppears;
        public event System.Action<object[]> OnLightningStrike;
        public event System.Action<object[]> OnGatlingShoot;

        public static Bot Instance { get; private set; }

        public Dificulty Dificulty { get; private set; }

        private Castle Castle { get; set; }

        private float CurrentGatlingDelayValue { get; set; }
        private float NeededGatlingValue { get; set; }

        private bool LightningReady { get; set; }
        private int SuccessfullShots { get; set; }

        private AICannon[] Cannons { get; set; }

        /// <summary>
        /// The casts fix each element's runtime type, so listeners must unbox the values as byte
        /// and int.
        /// </summary>
        private void CannonShoot(int ID)
        {
            if (OnCannonShoot != null)
            {
                //ShotID
                //Shooter player health
                //Bot health

                OnCannonShoot(new object[] { (byte)ID, (int)BattleManager.PlayerCastle.Health, (int)Castle.Health });
            }
        }

        private void CannonCrash(int ID)
        {
            if (OnCannonCrash != null)
            {
                //ShotSender
                //DamageID
                //Shooter player health
                //Bot health
                OnCannonCrash(new object[] { (byte)1, (byte)ID, (int)BattleManager.PlayerCastle.Health, (int)Castle.Health });
            }
        }

        public void Update()
        {
            if (!BattleManager.Started)
            {
                return;
            }

            CurrentGatlingDelayValue += Time.deltaTime;
            // Setting the timer back to zero drops any overshoot, and a new delay is drawn each
            // time; on Easy the next shot comes 0.1 to 0.5 seconds later.
            if (CurrentGatlingDelayValue >= NeededGatlingValue)
            {
                CurrentGatlingDelayValue = 0;
                NeededGatlingValue = this.Dificulty.GetGatlingDelay();
                if (OnGatlingShoot != null)
                {
                    OnGatlingShoot(null);
                }
            }

			foreach (AICannon cannon in Cannons)
			{
                cannon.Update();
            }

            // SuccessfullShots is cleared right after use, so it holds only this frame's sum of
            // streaks; streaks of 2, 2 and 2 reach the threshold of six.
            for (int i = 0; i < Cannons.Length; i++)
            {
                SuccessfullShots += Cannons[i].ShootStreak;
            }

			LightningReady = SuccessfullShots >= 6;
            SuccessfullShots = 0;

            if (LightningReady)
            {
                if (OnCloudAppears != null)
                {
                    OnCloudAppears(null);
                }
                // The int overload of Random.Range excludes 100, so the roll is 0..99; with
                // roll < chance, a chance of 30 hits 30 of 100 values, and 100 always hits.
                if (Random.Range(0, 100) < this.Dificulty.LightningStrikeChance)
				{
					if (OnLightningStrike != null)
					{
						BattleManager.PlayerCastle.TakeDamage(250);
						OnLightningStrike(new object[] { (int)BattleManager.PlayerCastle.Health });
					}
				}
				// Streaks are cleared whether or not the strike roll hits, so the next cloud needs
				// six new streak points.
				for (int i = 0; i < Cannons.Length; i++)
				{
					Cannons[i].ResetStreak();
				}
			}
        }
    }
}
