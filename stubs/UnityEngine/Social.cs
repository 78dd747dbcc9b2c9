// Stand-in for the engine's sign-in service (Social, Game Center): the local user signs in, every
// report is kept and answered true, and LoadAchievements gives back what was reported. No server.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Only id is declared here, unlike Unity's IAchievement, which also carries percentCompleted,
    /// completed and ReportProgress.
    /// </summary>
    public interface IAchievement
    {
        string id { get; }
    }

    /// <summary>
    /// Only authenticated and Authenticate are declared, unlike Unity's ILocalUser, which also
    /// gives the user's profile, friends and underage flag.
    /// </summary>
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> _callback);
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// <summary>The Game Center platform behind Social on iOS; nothing of it is called directly.</summary>
    public class GameCenterPlatform
    {
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            public void Authenticate(Action<bool> _callback)
            {
                authenticated = true;
                Console.WriteLine("Game Center: local user signed in");
                _callback(true);
            }
        }

        private class Achievement : IAchievement
        {
            public string id { get; set; }
        }

        private static LocalUser mLocalUser = new LocalUser();
        private static readonly Dictionary<string, double> mAchievements = new Dictionary<string, double>();

        /// <summary>Every score reported, as (leaderboard, score), oldest first.</summary>
        public static List<KeyValuePair<string, long>> ReportedScores { get; } = new List<KeyValuePair<string, long>>();

        internal static void Clear()
        {
            mLocalUser = new LocalUser();
            mAchievements.Clear();
            ReportedScores.Clear();
        }

        public static ILocalUser localUser { get { return mLocalUser; } }

        public static void ReportScore(long _score, string _board, Action<bool> _callback)
        {
            ReportedScores.Add(new KeyValuePair<string, long>(_board, _score));
            Console.WriteLine("Game Center: score " + _score + " reported to '" + _board + "'");
            _callback(true);
        }

        public static void ReportProgress(string _id, double _progress, Action<bool> _callback)
        {
            mAchievements[_id] = _progress;
            Console.WriteLine("Game Center: achievement " + _id + " at " + _progress + "%");
            _callback(true);
        }

        public static void LoadAchievements(Action<IAchievement[]> _callback)
        {
            _callback(mAchievements.Select(p => (IAchievement)new Achievement { id = p.Key }).ToArray());
        }

        public static void ShowLeaderboardUI() { Console.WriteLine("Game Center: leaderboards shown"); }

        public static void ShowAchievementsUI() { Console.WriteLine("Game Center: achievements shown"); }
    }
}
