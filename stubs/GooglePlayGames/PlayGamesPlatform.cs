// Stand-in for the Google Play Games plug-in (sign-in service): the local player signs in; unlocked
// achievements and reported scores are kept; saved games are written to and read from a local JSON file
// (GPGS_SAVED_GAMES_PATH, default savedgames.json in the working folder); the UI calls print that they open.
// Sign-in and saved-game answers arrive a moment later, as from the service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        static PlayGamesPlatform instance;

        bool signedIn;
        public readonly HashSet<string> UnlockedAchievements = new HashSet<string>();
        public readonly Dictionary<string, long> ReportedScores = new Dictionary<string, long>();

        /// <summary>The Google Play screens opened.</summary>
        public readonly List<string> ScreensShown = new List<string>();

        static PlayGamesPlatform()
        {
            PlayerLoop.Resetting += () => instance = null;
        }

        public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

        public static bool DebugLogEnabled { get; set; }

        /// <summary>
        /// Empty body: the configuration is ignored here, whereas the real plug-in builds its
        /// client from it.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return this; } }
        public bool authenticated { get { return signedIn; } }
        public string id { get { return signedIn ? "local-player" : string.Empty; } }

        const float Latency = 0.5f;

        /// <summary>
        /// Sign-in always succeeds after Latency seconds, with no account or network check; the
        /// real service can report failure.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            PlayerLoop.After(Latency, () =>
            {
                signedIn = true;
                callback?.Invoke(true);
            });
        }

        public void SignOut()
        {
            signedIn = false;
        }

        public void SetGravityForPopups(Gravity gravity)
        {
        }

        /// <summary>
        /// Stores the latest score even when signed out and even if it is lower, while the service
        /// keeps each player's best score.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            ReportedScores[board] = score;
            callback?.Invoke(signedIn);
        }

        /// <summary>
        /// Only progress of 100 or more counts here; unlike the plug-in, lower values neither
        /// reveal nor advance an achievement.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (progress >= 100.0)
                UnlockedAchievements.Add(achievementID);
            callback?.Invoke(signedIn);
        }

        /// <summary>
        /// Returns at most the local user's own stored score, ranked 1, instead of scores loaded
        /// from the service.
        /// </summary>
        public void LoadScores(string leaderboardId, Action<IScore[]> callback)
        {
            var scores = new List<IScore>();
            if (ReportedScores.TryGetValue(leaderboardId, out long value))
                scores.Add(new Score { userID = id, leaderboardID = leaderboardId, value = value, rank = 1 });
            callback?.Invoke(scores.ToArray());
        }

        public ILeaderboard CreateLeaderboard()
        {
            return new Leaderboard { platform = this };
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            var list = new List<IAchievement>();
            foreach (string a in UnlockedAchievements)
                list.Add(new Achievement { id = a, completed = true });
            callback?.Invoke(list.ToArray());
        }

        public void ShowAchievementsUI()
        {
            ScreensShown.Add("achievements");
            Console.WriteLine("[Google Play Games] achievements screen opens");
        }

        public void ShowLeaderboardUI()
        {
            ScreensShown.Add("leaderboard");
            Console.WriteLine("[Google Play Games] leaderboard screen opens");
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            ScreensShown.Add("leaderboard " + leaderboardId);
            Console.WriteLine("[Google Play Games] leaderboard screen opens: " + leaderboardId);
        }

        public ISavedGameClient SavedGame { get { return new SavedGameClient(); } }

        class Score : IScore
        {
            public string userID { get; set; }
            public string leaderboardID { get; set; }
            public long value { get; set; }
            public int rank { get; set; }
        }

        class Achievement : IAchievement
        {
            public string id { get; set; }
            public bool completed { get; set; }
        }

        class Leaderboard : ILeaderboard
        {
            public PlayGamesPlatform platform;
            public string id { get; set; }
            public UserScope userScope { get; set; }
            public TimeScope timeScope { get; set; }
            public IScore localUserScore { get; private set; }

            public void LoadScores(Action<bool> callback)
            {
                platform.LoadScores(id, scores => localUserScore = scores.Length > 0 ? scores[0] : null);
                callback?.Invoke(platform.signedIn);
            }
        }

        class SavedGameClient : ISavedGameClient
        {
            static string FilePath
            {
                get
                {
                    string path = Environment.GetEnvironmentVariable("GPGS_SAVED_GAMES_PATH");
                    return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "savedgames.json") : path;
                }
            }

            static Dictionary<string, string> Read()
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }

            static void Write(Dictionary<string, string> files)
            {
                File.WriteAllText(FilePath, JsonSerializer.Serialize(files));
            }

            /// <summary>
            /// The data source and conflict strategy are ignored and no file is touched; only the
            /// sign-in state decides the answer.
            /// </summary>
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                bool ok = Instance.signedIn;
                PlayerLoop.After(Latency, () => callback(ok ? SavedGameRequestStatus.Success : SavedGameRequestStatus.AuthenticationError, ok ? new Metadata { filename = filename } : null));
            }

            /// <summary>
            /// The metadata update is ignored, and the data is written and reported as Success even
            /// when signed out, unlike the service.
            /// </summary>
            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                Dictionary<string, string> files = Read();
                files[((Metadata)metadata).filename] = Encoding.UTF8.GetString(updatedBinaryData);
                Write(files);
                PlayerLoop.After(Latency, () => callback(SavedGameRequestStatus.Success, metadata));
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                Read().TryGetValue(((Metadata)metadata).filename, out string data);
                PlayerLoop.After(Latency, () => completedCallback(SavedGameRequestStatus.Success, Encoding.UTF8.GetBytes(data ?? string.Empty)));
            }

            public void Delete(ISavedGameMetadata metadata)
            {
                Dictionary<string, string> files = Read();
                files.Remove(((Metadata)metadata).filename);
                Write(files);
            }

            class Metadata : ISavedGameMetadata
            {
                public string filename;
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum Gravity { BOTTOM }

    public enum DataSource { ReadCacheOrNetwork }

    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() { return this; }
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success = 1, AuthenticationError = -3 }

    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    public interface ISavedGameMetadata
    {
    }

    public struct SavedGameMetadataUpdate
    {
        public struct Builder
        {
            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime) { return this; }
            public Builder WithUpdatedDescription(string description) { return this; }
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void Delete(ISavedGameMetadata metadata);
    }
}
