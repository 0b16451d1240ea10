// Stand-in for the Google Play Games plugin for Unity (GooglePlayGames.PlayGamesPlatform): plain
// sign-in of the player in the settings GPG_USER_ID / GPG_USER_NAME, refused where GPG_USER_ID is
// not set. It keeps, per player id, the achievements unlocked in this process; showing them writes
// the list to the log.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        private readonly Dictionary<string, List<string>> unlocked = new Dictionary<string, List<string>>();

        public static PlayGamesPlatform Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The signed-in player's id and name; null while signed out.
        /// </summary>
        public string UserId { get; private set; }

        public string UserName { get; private set; }

        public bool IsAuthenticated()
        {
            return UserId != null;
        }

        /// <summary>
        /// Answers at once: true with the player in the settings, false where GPG_USER_ID is not set.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            string userId = Environment.GetEnvironmentVariable("GPG_USER_ID");
            if (!string.IsNullOrEmpty(userId))
            {
                UserId = userId;
                UserName = Environment.GetEnvironmentVariable("GPG_USER_NAME") ?? string.Empty;
            }
            callback(IsAuthenticated());
        }

        public void SignOut()
        {
            UserId = null;
            UserName = null;
        }

        /// <summary>
        /// Progress 100 or more unlocks the achievement for the signed-in player (once). Answers
        /// false while signed out.
        /// </summary>
        public void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            if (!IsAuthenticated())
            {
                callback(false);
                return;
            }
            List<string> ids = UnlockedAchievements;
            if (progress >= 100.0 && !ids.Contains(achievementId))
            {
                ids.Add(achievementId);
            }
            callback(true);
        }

        /// <summary>
        /// The achievements the signed-in player has unlocked, in unlock order; empty while signed out.
        /// </summary>
        public List<string> UnlockedAchievements
        {
            get
            {
                if (!IsAuthenticated())
                {
                    return new List<string>();
                }
                List<string> ids;
                if (!unlocked.TryGetValue(UserId, out ids))
                {
                    ids = new List<string>();
                    unlocked[UserId] = ids;
                }
                return ids;
            }
        }

        /// <summary>
        /// The achievements UI: logs the signed-in player's unlocked achievements.
        /// </summary>
        public void ShowAchievementsUI()
        {
            Debug.Log("GooglePlayGames: achievements of " + UserId + ": " + string.Join(", ", UnlockedAchievements));
        }
    }
}
