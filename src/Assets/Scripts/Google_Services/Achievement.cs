using GooglePlayGames;
using UnityEngine;

namespace Assets.Scripts.Google_Services
{
    public enum AchievementType
    {
        FirstWin,
        FirstLose,
        Private,
        Sergeant,
        Lieutenant,
        Captain,
        Major,
        Colonel,
        General,
        Crosseyed,
        Gunner,
        Sniper,
        Ace,
        Electrician,
        LightningBall,
        Thundergod,
        FlawlessVictory,
        Sitzkrieg,
        Blitzkrieg,
        Snail,
        Tortoise,
        Cheetah,
        Rampage,
        Madness
    }

    /// <summary>
    /// Play Games sign-in and the achievements' ids.
    /// </summary>
    public static class Achievement
    {
        /// <summary>
        /// Makes Play Games the active social platform and signs the local user in.
        /// </summary>
        public static void Init()
        {
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate(success => { });
        }

        /// <summary>
        /// The achievement's id: its name, as the ids on Play Games are not in these files.
        /// </summary>
        public static string Get(AchievementType type)
        {
            return type.ToString();
        }
    }
}
