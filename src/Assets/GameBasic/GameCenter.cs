/*
 * Wraps Google Play Games behind Unity's Social API for sign-in, leaderboards, achievements and
 * cloud saves stored as UTF-8 strings. Two dictionaries cache the best known score per leaderboard
 * and a 0–100 progress per achievement. Reports that would not raise a cached value are answered
 * locally with success and never reach the server. Login must succeed first: most calls check
 * Authenticated and otherwise answer with false, null or an empty callback. Saved-game calls open
 * the file with automatic conflict resolution, then chain through private handlers that read
 * static callback fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

public static class GameCenter {

	private static bool mAuthenticating = false;
	/// <summary>
	/// Only one login callback is held; a Login made while authenticating replaces it, so only the
	/// latest caller is notified.
	/// </summary>
	private static Action<bool> mOnLoginCallback = null;
	/// <summary>
	/// Shared by all saves; a second SaveGame overwrites it before the first save's commit handler
	/// runs.
	/// </summary>
	private static Action<bool> mOnSaveCallback = null;
	/// <summary>
	/// Shared by all loads, like the save callback, and read by both load handlers.
	/// </summary>
	private static Action<string> mOnLoadCallback = null;

	/// <summary>
	/// Progress per achievement id, where 100 means unlocked; a missing id counts as not unlocked.
	/// </summary>
	private static Dictionary<string, int>  mAchievements = new Dictionary<string, int>();
	/// <summary>
	/// Best known score per leaderboard id; a first report inserts 0, so scores of 0 or below are
	/// never sent.
	/// </summary>
	private static Dictionary<string, long> mLeaderboards = new Dictionary<string, long>();

	public static bool Authenticating
	{
		get { return mAuthenticating; }
	}

	public static bool Authenticated
	{
		get { return Social.Active.localUser.authenticated; }
	}

	public static string USER_ID
	{
		get { return Authenticated ? Social.Active.localUser.id : string.Empty; }
	}

	public static void Login(Action<bool> _callback)
	{
		if (Authenticated) {
			if (_callback != null) {
                _callback(true);
			}
			return;
		}

		// A sign-in is already running; its Authenticate handler will call whichever callback is
		// stored here.
		if (mAuthenticating) {
			mOnLoginCallback = _callback;
			return;
		}

		// Editor runs skip Play Games entirely and report failure at once.
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
			mAuthenticating = false;
			if (_callback != null) {
				_callback(false);
			}
			return;
		}

		mAuthenticating = true;
		mOnLoginCallback = _callback;


		// Saved games are enabled here because SaveGame, LoadGame and DeleteGameData use the
		// SavedGame client; Activate then makes Play Games the Social.Active platform.
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.EnableSavedGames()
			.Build();

		PlayGamesPlatform.InitializeInstance(config);

		PlayGamesPlatform.DebugLogEnabled = false;

		PlayGamesPlatform.Activate();

        // The handler reads the field rather than _callback, so a callback re-registered during
        // sign-in still gets the result; it is cleared afterwards.
        Social.localUser.Authenticate((bool _success) =>
		{
			mAuthenticating = false;
			if (_success) {
				(Social.Active as PlayGamesPlatform).SetGravityForPopups(Gravity.BOTTOM);
			}
			if (mOnLoginCallback != null) {
				mOnLoginCallback(_success);		
			}
			mOnLoginCallback = null;
		});

	}

	public static void Logout()
	{
		PlayGamesPlatform.Instance.SignOut();
	}

	public static void ReportLeaderboard(string _leaderId, long _score, Action<bool> _callback = null)
	{
		if (!Authenticated || string.IsNullOrEmpty(_leaderId)) {

			if (_callback != null) {
				_callback(false);
			}
				
			return;
		}

		if (!mLeaderboards.ContainsKey(_leaderId)) {
			mLeaderboards.Add(_leaderId, 0);
		}

		// Example: cached 500, report 400 gives callback(true) with no network call; the cache
		// only changes after the server accepts a higher score.
		if (mLeaderboards[_leaderId] >= _score) {
			if (_callback != null) {
				_callback(true);
			}
			return;
		}

		Social.ReportScore(_score, _leaderId, (bool _success) =>
		{
			if (_success) {
				mLeaderboards[_leaderId] = _score;
			}
			if (_callback != null) {
				_callback(_success);
			}
		});
	}

	public static void LoadLeaderboard(string _leaderId, Action _callback)
	{
		if (!Authenticated || string.IsNullOrEmpty(_leaderId)) {
			if (_callback != null) {
				_callback();
			}
			return;
		}

		// Only the local user's entry is used, and the scan stops at the first match; if the user
		// has no entry the cache is left unchanged, but the callback still runs.
		PlayGamesPlatform.Instance.LoadScores(_leaderId, (IScore[] _datas) =>
		{
			for (int i = 0, length = _datas.Length; i < length; ++i) {
				var _data = _datas[i];
				if (_data.userID == USER_ID) {
					if (mLeaderboards.ContainsKey(_data.leaderboardID)) {
						mLeaderboards[_data.leaderboardID] = _data.value;
					} else {
                        mLeaderboards.Add(_data.leaderboardID, _data.value);
					}
					break;
				}
			}

			if (_callback != null) {
				_callback();
			}
		});
	}

	/// <summary>
	/// Loads the listed leaderboards one after another, each started from the previous one's
	/// callback; with three ids and index 0 it loads 0, 1, 2 and then calls _callback once.
	/// </summary>
	public static void LoadLeaderboard(int _index, string[] _list, Action _callback)
	{
		if (!Authenticated || _list == null || _list.Length < 1) {
			if (_callback != null) {
				_callback();
			}
			return;
		}

		LoadLeaderboard(_list[_index], () => {
			
			if (_index + 1 < _list.Length) {
				LoadLeaderboard(_index + 1, _list, _callback);
			} else {

				if (_callback != null) {
					_callback();
				}
			}

		});
	}

	public static void LoadLeaderboardMyRank(string _leaderId, long _score, Action<int, long> _callback)
	{

		// Stays 0 when loading fails or the user has no score, so the callback then gets rank 0
		// and the score that was passed in.
		int my_rank = 0;

		if (!Authenticated || string.IsNullOrEmpty(_leaderId)) {
			if (_callback != null) {
				_callback(my_rank, 0);
			}
			return;
		}

		ILeaderboard lb = PlayGamesPlatform.Instance.CreateLeaderboard();
		lb.id = _leaderId;
		lb.userScope = UserScope.Global;
		lb.timeScope = TimeScope.AllTime;

		// On success the server's score replaces the caller's _score and refreshes the cache.
		lb.LoadScores(_success => {
			if (_success && lb.localUserScore != null) {
				my_rank = lb.localUserScore.rank;
				_score = lb.localUserScore.value;
				if (mLeaderboards.ContainsKey(_leaderId)) {
					mLeaderboards[_leaderId] = _score;
				} else {
					mLeaderboards.Add(_leaderId, _score);
				}
			}

			if (_callback != null) {
				_callback(my_rank, _score);
			}
		});
	}

	public static void ShowLeaderboardUI()
	{
		if (Authenticated) {
			Social.ShowLeaderboardUI();
		}
	}

	public static void ShowLeaderboardUI(string _leaderId)
	{
		if (Authenticated) {
			PlayGamesPlatform.Instance.ShowLeaderboardUI(_leaderId);
		}
	}

	/// <summary>
	/// Answers only from the cache, so LoadAchievement or UnlockAchievement must have run for a
	/// true result.
	/// </summary>
	public static bool IsUnlockAchievement(string _achId)
	{
		if (!mAchievements.ContainsKey(_achId)) {
			return false;
		}

		return mAchievements[_achId] >= 100;
	}

	public static void UnlockAchievement(string _achId, Action<bool> _callback = null)
	{
		if (!Authenticated || string.IsNullOrEmpty(_achId)) {
			if (_callback != null) {
				_callback(false);
			}
			return;
		}

		if (!mAchievements.ContainsKey(_achId)) {
			mAchievements.Add(_achId, 0);
		}

		if (mAchievements[_achId] >= 100) {
			if (_callback != null) {
				_callback(true);
			}
			return;
		}

		// 100.0 is full progress for Social.ReportProgress, matching the cache's unlocked value.
		Social.ReportProgress(_achId, 100.0, (bool _success) =>
		{
			if (_success) {
				mAchievements[_achId] = 100;
			}

			if (_callback != null) {
				_callback(_success);
			}
		});
	}

	/// <summary>
	/// _steps is sent as the absolute progress value, not added to the cached one; for example,
	/// cached 3 and _steps 2 returns true without reporting.
	/// </summary>
	public static void IncrementAchievement(string _achId, int _steps, Action<bool> _callback)
	{
		if (!Authenticated || string.IsNullOrEmpty(_achId)) {
			if (_callback != null) {
				_callback(false);
			}
			return;
		}

		if (!mAchievements.ContainsKey(_achId)) {
			mAchievements.Add(_achId, 0);
		}

		if (mAchievements[_achId] >= _steps) {
			if (_callback != null) {
				_callback(true);
			}
			return;
		}

		Social.ReportProgress(_achId, _steps, (bool _success) =>
		{
			if (_success) {
				mAchievements[_achId] = _steps;
			}
			if (_callback != null) {
				_callback(_success);
			}
		});
	}

	public static void LoadAchievement(Action _callback)
	{
		if (!Authenticated) {
			if (_callback != null) {
				_callback();
			}
			return;
		}

		// Only the completed flag is read, so any incomplete achievement is cached as 0 and
		// completed ones as 100, overwriting values set by IncrementAchievement.
		PlayGamesPlatform.Instance.LoadAchievements((IAchievement[] _datas) =>
		{
			if (_datas != null) {

				for (int i = 0, length = _datas.Length; i < length; ++i) {
					var _data = _datas[i];

					int _steps = 0;
					if (_data.completed) {
						_steps = 100;
					}

					if (mAchievements.ContainsKey(_data.id)) {
						mAchievements[_data.id] = _steps;
					} else {
						mAchievements.Add(_data.id, _steps);
					}
				}
			}

			if (_callback != null) {
				_callback();
			}
		});
	}

	public static void ShowAchievementsUI()
	{
		if (Authenticated) {
			Social.ShowAchievementsUI();
		}
	}

	public static void SaveGame(string _filename, string _data, Action<bool> _onSuccess)
	{
		if (!Authenticated) {
			if (_onSuccess != null) {
				_onSuccess(false);
			}
			return;
		}

		mOnSaveCallback = _onSuccess;

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		// Opens or creates the named save, then writes to it only if the open succeeded; a failed
		// open reports false directly.
		savedGameClient.OpenWithAutomaticConflictResolution( _filename, 	// file name for the saved game
        	DataSource.ReadCacheOrNetwork, // Use caching with network asedd to load the meta data
        ConflictResolutionStrategy.UseLongestPlaytime, // playing on multiple devices then use the one that's been played the most,
        (SavedGameRequestStatus _status, ISavedGameMetadata _game) =>
			{
				if (_status == SavedGameRequestStatus.Success) {
        			// The played time sent is the current clock in ticks, not time actually
        			// played, so a later save has a larger value under UseLongestPlaytime.
        			SaveGame(_game, Encoding.UTF8.GetBytes(_data), new TimeSpan(DateTime.Now.Ticks));
				} else {
					if (_onSuccess != null) {
						_onSuccess(false);
					}
				}
			}
		);
	}
		
    private static void SaveGame(ISavedGameMetadata _game, byte[] _savedData, TimeSpan _totalPlaytime) {
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        SavedGameMetadataUpdate.Builder builder;
        builder = new SavedGameMetadataUpdate.Builder();

        builder = builder
		.WithUpdatedPlayedTime(_totalPlaytime)
		.WithUpdatedDescription("Saved game at " + DateTime.Now);

        SavedGameMetadataUpdate updateForMetadata = builder.Build();
        savedGameClient.CommitUpdate(_game, updateForMetadata, _savedData, OnSavedGameWritten);

    }

    /// <summary>
    /// Finishes SaveGame by passing the commit result to whichever save callback was stored last.
    /// </summary>
    private static void OnSavedGameWritten(SavedGameRequestStatus _status, ISavedGameMetadata _game) {
		if (_status == SavedGameRequestStatus.Success) {
			if (mOnSaveCallback != null) {
				mOnSaveCallback(true);
			}
        } else {
			if (mOnSaveCallback != null) {
				mOnSaveCallback(false);
			}
        }
    }

	/// <summary>
	/// Open, then read, then decode: any failing step hands null to the callback, and success hands
	/// the UTF-8 text.
	/// </summary>
	public static void LoadGame(string _filename, Action<string> _onCallback)
	{
		if (!Authenticated) {
			if (_onCallback != null) {
				_onCallback(null);
			}
			return;
		}

		mOnLoadCallback = _onCallback;

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

		savedGameClient.OpenWithAutomaticConflictResolution( _filename,
			DataSource.ReadCacheOrNetwork, // Use caching with network asedd to load the meta data
			ConflictResolutionStrategy.UseLongestPlaytime, // playing on multiple devices then use the one that's been played the most,
			OnLoadGameOpened
		);
        
	}

	private static void OnLoadGameOpened(SavedGameRequestStatus _status, ISavedGameMetadata _game) 
    {
		if (_status == SavedGameRequestStatus.Success) {
            LoadGame(_game);
        } else {

			if (mOnLoadCallback != null) {
				mOnLoadCallback(null);
			}
            
        }
    }

    private static void LoadGame(ISavedGameMetadata _game) {

        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		savedGameClient.ReadBinaryData(_game, OnSavedGameDataRead);

    }

    private static void OnSavedGameDataRead(SavedGameRequestStatus _status, byte[] _data) {

        if (_status == SavedGameRequestStatus.Success) {
			if (mOnLoadCallback != null) {
				mOnLoadCallback(Encoding.UTF8.GetString(_data));
			}
        } else {
			if (mOnLoadCallback != null) {
				mOnLoadCallback(null);
			}
        }
        
    }

	/// <summary>
	/// Unlike the other saved-game calls it checks no sign-in and takes no callback; deletion only
	/// happens if opening the file succeeds, and failures are silent.
	/// </summary>
	public static void DeleteGameData(string filename) 
	{
		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		savedGameClient.OpenWithAutomaticConflictResolution(
			filename,
			DataSource.ReadCacheOrNetwork,
			ConflictResolutionStrategy.UseLongestPlaytime,
			DeleteSavedGame
		);
	}

	private static void DeleteSavedGame(SavedGameRequestStatus status, ISavedGameMetadata game) 
	{
		if (status == SavedGameRequestStatus.Success) {
			ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
			savedGameClient.Delete(game);
		}
	}
}
