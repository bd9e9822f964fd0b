// Stand-in for the Play Games sign-in and achievements service, not the service: the local user is
// signed in on Authenticate, and every report is recorded and printed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform()); }
        }

        public ILocalUser localUser { get; } = new PlayGamesLocalUser();

        public List<string> Reports { get; } = new List<string>();

        /// <summary>
        /// Makes this platform Social.Active.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void SignOut()
        {
            ((PlayGamesLocalUser)localUser).authenticated = false;
            Console.WriteLine("[PlayGames] signed out");
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Report("achievement " + achievementID + " " + progress, callback);
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            Report("achievement " + achievementID + " +" + steps, callback);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Report("score " + score + " on " + board, callback);
        }

        private void Report(string report, Action<bool> callback)
        {
            lock (Reports)
            {
                Reports.Add(report);
            }
            Console.WriteLine("[PlayGames] " + report);
            // The callback runs at once on the calling thread and always gets true, where the Play
            // Games service answers later, once the request has gone out, and can report false.
            callback(true);
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; internal set; }

        /// <summary>
        /// Succeeds at once with no sign-in screen, where Play Games may show one and can call back
        /// with false.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Console.WriteLine("[PlayGames] signed in");
            callback(true);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public interface AppStateClient
    {
        void LoadState(int slot, OnStateLoadedListener listener);

        void UpdateState(int slot, byte[] data, OnStateLoadedListener listener);
    }

    /// <summary>
    /// Handed to AppStateClient; nothing here calls into it.
    /// </summary>
    public interface OnStateLoadedListener
    {
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// UnsupportedAppStateClient imports this namespace and calls nothing in it.
    /// </summary>
    public interface ISavedGameClient
    {
    }
}

namespace GooglePlayGames.OurUtils
{
    public static class Misc
    {
        public static T CheckNotNull<T>(T value)
        {
            if (value == null)
            {
                throw new ArgumentNullException();
            }
            return value;
        }
    }
}
