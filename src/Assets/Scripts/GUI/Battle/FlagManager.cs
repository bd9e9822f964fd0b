/*
 * Shows the player's and the enemy's country flag and emblem at battle start, or hides them when a
 * side has no country. Awake indexes the inspector-assigned sprite arrays by asset name. Start,
 * which Unity runs after Awake, then reads both sides from BattleData.Instance and looks up
 * sprites by the country name in upper case. Each side switches its base, flag and emblem objects
 * on or off together.
 */
using System.Collections.Generic;
using Assets.Scripts.Battle;
using Assets.Scripts.Misc;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.GUI.Battle
{
    class FlagManager : MonoBehaviour
    {
        public GameObject EnemyFlagBase, PlayerFlagBase;
        public GameObject EnemyFlag, PlayerFlag;
        public GameObject PlayerEmblem, EnemyEmblem;

        public Sprite[] FlagSprites;
        public Sprite[] EmblemSprites;

        /// <summary>
        /// Keyed by sprite asset name, so each flag and emblem sprite must be named as the
        /// upper-case country name; Dictionary.Add throws if two sprites share a name.
        /// </summary>
        private Dictionary<string, Sprite> Flags { get; set; }
        private Dictionary<string, Sprite> Emblems { get; set; }

        private void Awake()
        {
            Flags = new Dictionary<string, Sprite>();
            Emblems = new Dictionary<string, Sprite>();

            foreach (var flagSprite in EmblemSprites)
            {
                Emblems.Add(flagSprite.name, flagSprite);
            }

            foreach (var flagSprite in FlagSprites)
            {
                Flags.Add(flagSprite.name, flagSprite);
            }
        }

        private void Start()
        {
            var player = BattleData.Instance.Data;
            var enemy = BattleData.Instance.EnemyData;

            // -1 means no country; for a real country with no matching sprite, the lookups below
            // throw KeyNotFoundException.
            if (player.CurrentCountry != -1)
            {
                PlayerFlagBase.SetActive(true);
                PlayerEmblem.SetActive(true);
                PlayerFlag.SetActive(true);
                var name = CountryManager.GetName(player.CurrentCountry).ToUpper();
                PlayerFlag.GetComponent<Image>().sprite = Flags[name];
                PlayerEmblem.GetComponent<Image>().sprite = Emblems[name];
            }
            else
            {
                PlayerFlagBase.SetActive(false);
                PlayerEmblem.SetActive(false);
                PlayerFlag.SetActive(false);
            }

            if (enemy.CurrentCountry != -1)
            {
                EnemyFlagBase.SetActive(true);
                EnemyEmblem.SetActive(true);
                EnemyFlag.SetActive(true);
                var name = CountryManager.GetName(enemy.CurrentCountry).ToUpper();
                EnemyFlag.GetComponent<Image>().sprite = Flags[name];
                EnemyEmblem.GetComponent<Image>().sprite = Emblems[name];
            }
            else
            {
                EnemyFlagBase.SetActive(false);
                EnemyEmblem.SetActive(false);
                EnemyFlag.SetActive(false);
            }
        }
    }
}
