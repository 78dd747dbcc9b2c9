/*
 * Reports scores and achievements through Unity's Social API. Start authenticates if needed, and
 * the authentication callback runs TrySyncGC. TrySyncGC reloads achievements and re-sends
 * per-episode and total scores when OptionsManager asks for it. Every report first requires
 * IsGCAvailable: an authenticated user and some network reachability. Callback results are
 * forwarded to the optional static delegates.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public static class SocialManager
{
	/// <summary>
	/// Listener hooks that other code may assign; each is invoked only when non-null.
	/// </summary>
	public static Action<bool> mOnReportAchievementDone;
	public static Action<IAchievement[]> mOnLoadAchievements;

	/// <summary>
	/// One leaderboard for the total score and one per episode, mapped to episodes 0 to 4 in
	/// ReportHiScore.
	/// </summary>
	private static string mLeaderboardTotalId = "com.example.game.totalscore";
	private static string mLeaderboardHallId = "com.example.game.score_hall";
	private static string mLeaderboardKitchenId = "com.example.game.score_kitchen";
	private static string mLeaderboardPlayroomId = "com.example.game.score_playroom";
	private static string mLeaderboardStoreroomId = "com.example.game.score_storeroom";
	private static string mLeaderboardYardId = "com.example.game.score_yard";

	public static void Start()
	{
		if(!Social.localUser.authenticated)
		{
			Social.localUser.Authenticate(ProcessAuthentication);
		}
		else
		{
			ProcessAuthentication(true);
		}
	}

	/// <summary>
	/// A zero score is never sent. Episode numbers 0 to 4 select their own leaderboard.
	/// </summary>
	public static void ReportHiScore(int _episode, int _scores)
	{
		if (_scores == 0)
		{
			return;
		}
		
		if(IsGCAvailable())
		{
			string leaderboard = string.Empty;
			switch (_episode)
			{
				case 0:
					leaderboard = mLeaderboardHallId;
					break;
				case 1:
					leaderboard = mLeaderboardKitchenId;
					break;
				case 2:
					leaderboard = mLeaderboardPlayroomId;
					break;
				case 3:
					leaderboard = mLeaderboardStoreroomId;
					break;
				case 4:
					leaderboard = mLeaderboardYardId;
					break;
			}
			
			Social.ReportScore(_scores, leaderboard, OnReportScore);
		}
	}
	
	public static void ReportSummScore(int _summScore)
	{
		if (_summScore == 0)
		{
			return;
		}

		if(IsGCAvailable())
		{
			Social.ReportScore(_summScore, mLeaderboardTotalId, OnReportScore);
		}
	}

	/// <summary>
	/// Reports 100 percent progress, i.e. the achievement is unlocked outright.
	/// </summary>
	public static void ReportAchievement(string _id)
	{
		if(IsGCAvailable())
		{
			Social.ReportProgress(_id, 100, OnReportAchievement);
		}
	}

	public static void ShowLeaderboardGUI()
	{
		Social.ShowLeaderboardUI();
	}

	public static void ShowAchievementsGUI()
	{
		Social.ShowAchievementsUI();
	}

	/// <summary>
	/// Each sync flag is cleared and saved as soon as its requests are issued, not when a callback
	/// confirms success.
	/// </summary>
	public static void TrySyncGC()
	{
		if (!IsGCAvailable())
		{
			return;
		}

		if (OptionsManager.Instance.mSyncAchievements)
		{
			OptionsManager.Instance.mSyncAchievements = false;
			Social.LoadAchievements(OnLoadAchievements);
			OptionsManager.Instance.SaveOptions();
		}
		
		if (OptionsManager.Instance.mSyncLeaderboards)
		{
			OptionsManager.Instance.mSyncLeaderboards = false;

			ProfileManager.Profile profile = ProfileManager.Instance.GetCurProfile();
			if (profile != null)
			{
				ReportHiScore(0, profile.GetScores(0));
				ReportHiScore(1, profile.GetScores(1));
				ReportHiScore(2, profile.GetScores(2));
				ReportHiScore(3, profile.GetScores(3));
				ReportHiScore(4, profile.GetScores(4));
				
				ReportSummScore(profile.CurScores);
			}

			OptionsManager.Instance.SaveOptions();
		}
	}
	
	public static bool IsGCAvailable()
	{
		return Social.localUser.authenticated && Application.internetReachability != NetworkReachability.NotReachable;
	}
	
	/// <summary>
	/// TrySyncGC runs whatever the outcome; after a failure IsGCAvailable is false, so it returns
	/// early.
	/// </summary>
	private static void ProcessAuthentication(bool _success)
	{
        Debug.Log("Authentication Success : " + _success);
		
		TrySyncGC();
	}
	
	private static void OnLoadAchievements(IAchievement[] _achieves)
	{
        Debug.Log("OnLoadAchievements SM: " + _achieves.Length);

		if (mOnLoadAchievements != null)
		{
			mOnLoadAchievements(_achieves);
		}
	}
	
	private static void OnReportScore(bool _success)
	{
		Debug.Log("OnReportScore : " + _success);
	}

	private static void OnReportAchievement(bool _success)
	{
		Debug.Log("OnReportAchievement: " + _success);
		if (mOnReportAchievementDone != null)
		{
			mOnReportAchievementDone(_success);
		}
	}
}
