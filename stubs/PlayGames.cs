// Stand-in for Google Play Games (GooglePlayGames, a sign-in service) behind Unity's Social API:
// sign-in succeeds only while the device is online; scores and achievements are kept only for a
// signed-in user, and the Show...UI calls print what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        public static bool DebugLogEnabled;

        private readonly Dictionary<string, long> scores = new Dictionary<string, long>();
        private readonly Dictionary<string, double> achievements = new Dictionary<string, double>();
        private bool signedIn;

        public static void Activate()
        {
            Social.Active = new PlayGamesPlatform();
        }

        public ILocalUser localUser => this;

        public bool authenticated => signedIn;

        public void Authenticate(Action<bool> callback)
        {
            signedIn = Application.internetReachability != NetworkReachability.NotReachable;
            callback(signedIn);
        }

        // A leaderboard keeps each player's best score.
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (signedIn)
                scores[board] = Math.Max(score, scores.GetValueOrDefault(board));

            callback(signedIn);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (signedIn)
                achievements[achievementID] = progress;

            callback(signedIn);
        }

        public void ShowLeaderboardUI()
        {
            Console.WriteLine("Leaderboard: " + string.Join(", ", scores.Select(pair => pair.Key + " " + pair.Value)));
        }

        public void ShowAchievementsUI()
        {
            Console.WriteLine("Achievements: " + string.Join(", ", achievements.Select(pair => pair.Key + " " + pair.Value + "%")));
        }
    }
}
