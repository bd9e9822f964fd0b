namespace Assets.Scripts.Battle
{
    using Assets.Scripts.AI;
    using static Assets.Scripts.Misc.LanguageSystem;
    using Assets.Scripts.Network;

    using System.Collections.Generic;

    /// <summary>
    /// Class for data about the final battle
    /// </summary>
    internal class BattleData
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BattleData"/> class.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="Cannons"></param>
        private BattleData(IList<PlayerData> data, Cannon[] Cannons)
        {
            // Stored as given, including null; only SetCannons rejects null.
            this.Cannons = Cannons;
            // data must hold at least two entries, since both [0] and [1] are read; a shorter list
            // throws. A null entry leaves that side's property null.
            if (data[0] != null)
            {
                this.Data = data[0];
            }

            if (data[1] != null)
            {
                this.EnemyData = data[1];
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets PlayerData object containing information about the player
        /// Can be null
        /// </summary>
        public PlayerData Data { get; private set; }

        /// <summary>
        /// Gets PlayerData object containing information about the enemy
        /// </summary>
        public PlayerData EnemyData { get; private set; }

        /// <summary>
        /// Gets Cannon objects for use in the battlescreen
        /// </summary>
        public Cannon[] Cannons { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Sets cannon array for reuse
        /// </summary>
        /// <param name="Cannons"></param>
        public void SetCannons(Cannon[] Cannons)
        {
            // A null argument is ignored, so the previous cannons stay in place; there is no way
            // to clear them through this method.
            if (Cannons != null)
            {
                this.Cannons = Cannons;
            }
        }

        /// <summary>
        /// Sets data for reuse
        /// </summary>
        /// <param name="data"></param>
        public void SetEnemy(PlayerData data)
        {
            // Null is ignored, so an existing enemy is kept rather than cleared.
            if (data != null)
            {
                this.EnemyData = data;
            }
        }

        /// <summary>
        /// Set data for reuse
        /// </summary>
        /// <param name="data"></param>
        public void SetData(PlayerData data)
        {
            // Null is ignored, so an existing player is kept rather than cleared.
            if (data != null)
            {
                this.Data = data;
            }
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// Static, so it survives Create and keeps its value across every BattleData instance.
        /// </summary>
        public static bool FirstRun = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets instance of BattleData
        /// </summary>
        public static BattleData Instance { get; private set; }

        public static Dificulty Dif { get; set; }

        public static Language Language { get; set; }

        public static bool LeftHand { get; set; }

        /// <summary>
        /// Per instance, unlike the static settings above, so each Create starts it at false.
        /// </summary>
        public bool Single { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Create object of data for the final battle
        /// </summary>
        /// <param name="data">
        /// Can contain nulls inside
        ///     [0] - Player
        ///     [1] - Enemy
        /// </param>
        /// <param name="Cannons">Array of Cannon objects</param>
        /// <returns>Allways BattleData obj</returns>
        public static BattleData Create(IList<PlayerData> data, Cannon[] Cannons)
        {
            // Every call replaces Instance, so a reference taken from an earlier Create keeps the
            // old object while Instance points to the new one.
            Instance = new BattleData(data, Cannons);
            return Instance;
        }

        #endregion
    }
}
