/*
 * Holds the AI opponent's tuning: a gatling delay range in seconds and two percent chances that
 * are compared with a 0..99 roll. Instances come only from four preset properties, because the
 * constructor is private.
 */
using UnityEngine;
using System;
namespace Assets.Scripts.AI
{
    class Dificulty
    {
        private Dificulty(float MinGatlingDelay, float MaxGatlingDelay, int CannonChance, int LightningStrikeChance)
        {
			this.MinGatlingDelay = MinGatlingDelay;
            this.MaxGatlingDelay = MaxGatlingDelay;
            this.CannonChance = CannonChance;
            this.LightningStrikeChance = LightningStrikeChance;
        }

        public float MinGatlingDelay { get; private set; }
        public float MaxGatlingDelay { get; private set; }
        public int CannonChance { get; private set; }
        public int LightningStrikeChance { get; private set; }
        
        /// <summary>
        /// Each access builds a new instance, so no preset object is shared between callers.
        /// </summary>
        public static Dificulty Easy
        {
            get
            {
                return new Dificulty(0.1f, 0.5f, 30, 30);
			}
        }

        public static Dificulty Normal
        {
            get
            {
				return new Dificulty(0.05f, 0.3f, 50, 50);
			}
		}

        public static Dificulty Hard
        {
            get
            {
				return new Dificulty(0.05f, 0.1f, 75, 75);
			}
		}

        public static Dificulty Impossible
        {
            get
            {
				return new Dificulty(0.01f, 0.09f, 100, 100);
			}
		}

        /// <summary>
        /// Unity's float Random.Range includes both ends, so Hard gives delays from 0.05 to 0.1
        /// seconds and Impossible from 0.01 to 0.09.
        /// </summary>
        public float GetGatlingDelay()
        {
            return UnityEngine.Random.Range(MinGatlingDelay, MaxGatlingDelay);
        }
    }
}
