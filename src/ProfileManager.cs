/*
 * Keeps player profiles and their level results in PlayerPrefs. LoadAllProfiles reads a
 * comma-separated id list under "profiles", rebuilds each Profile from its "<id>_progress" and
 * "<id>_episode" keys, then selects the one stored under "cur_profile", creating a default profile
 * when nothing is stored. Progress is turned into text by the nested ResultBuilder and parsed back
 * into a GameResult, which maps episode numbers to lists of LevelResult and keeps running score
 * and time totals. Two game-wide flags, "was_done" and "was_perfect", are stored beside the
 * profiles as 0 or 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class ProfileManager
{
	/// <summary>
	/// Id given to the profile that SetDefaultProfile creates.
	/// </summary>
	private const string mDefaultName = "Player";
	/// <summary>
	/// Keyed by profile id; AddNewProfile refuses an id already present, while the Add in
	/// LoadAllProfiles throws if the stored list repeats an id.
	/// </summary>
	private Dictionary<string, Profile> mProfiles = new Dictionary<string, Profile>();
	private Profile mCurProfile;

	/// <summary>
	/// Assigned by the constructor, so the most recently constructed manager is the one other code
	/// reaches.
	/// </summary>
	public static ProfileManager Instance { get; set; }

	/// <summary>
	/// Both flags hold 0 or 1; only LoadAllProfiles reads them back from PlayerPrefs, so they read
	/// false until it runs.
	/// </summary>
	private int mGameDone;
	private int mPerfectDone;

	public bool GameWasDone
	{
		get { return mGameDone > 0; }
	}
	
	public void GameDone()
	{
		mGameDone = 1;
		PlayerPrefs.SetInt("was_done", mGameDone);
	}
	
	public bool PerfectWasDone
	{
		get { return mPerfectDone > 0; }
	}
	
	public void PerfectDone()
	{
		mPerfectDone = 1;
		PlayerPrefs.SetInt("was_perfect", mPerfectDone);
	}

	public ProfileManager()
	{
		Instance = this;
	}
	
	/// <summary>
	/// Order matters: the profile becomes mCurProfile before SaveProfile, because SaveProfile
	/// writes whatever profile is current; SetCurProfile then persists "cur_profile".
	/// </summary>
	public void AddNewProfile(Profile _profile)
	{
		if (mProfiles.ContainsKey(_profile.mId))
		{
			Debug.LogError("Try to add profile with existing id : " + _profile.mId);
			return;
		}
		
		mProfiles.Add(_profile.mId, _profile);
		SaveProfilesId();
		mCurProfile = _profile;
		
		SaveProfile();
		SetCurProfile(_profile.mId);
	}
	
	public Profile GetCurProfile()
	{
		return mCurProfile;
	}
	
	/// <summary>
	/// An empty or unknown id is logged and ignored, leaving the current profile as it was.
	/// </summary>
	public void SetCurProfile(string _id)
	{
		if (string.IsNullOrEmpty(_id))
		{
			Debug.LogError("Try to set null profile");
			return;
		}
		
		Profile profile;
		if (!mProfiles.TryGetValue(_id, out profile))
		{
			Debug.LogError("There is no saved profile for set with id : " + _id);
			return;
		}
		
		mCurProfile = profile;
		PlayerPrefs.SetString("cur_profile", mCurProfile.mId);
	}

	/// <summary>
	/// The flags are only overwritten when their keys exist, so a first run keeps 0. For a list
	/// such as "Player,B," the split yields "Player", "B" and an empty string, which is skipped. If
	/// "cur_profile" names an id that did not load, SetCurProfile logs it and mCurProfile stays
	/// null.
	/// </summary>
	public void LoadAllProfiles()
	{
		string profilesIds = PlayerPrefs.GetString("profiles");
		
		if (PlayerPrefs.HasKey("was_done"))
		{
			mGameDone = PlayerPrefs.GetInt("was_done");
		}
		if (PlayerPrefs.HasKey("was_perfect"))
		{
			mPerfectDone = PlayerPrefs.GetInt("was_perfect");
		}

		if (string.IsNullOrEmpty(profilesIds))
		{
			SetDefaultProfile();
			return;
		}

		string[] ids = profilesIds.Split(new char[]{','});

		Profile profile = null;
		foreach (string id in ids)
		{
			if (string.IsNullOrEmpty(id))
			{
				continue;
			}

			profile = LoadProfile(id);
			if (profile == null)
			{
				Debug.LogError("There is no info for profile : " + id);
				continue;
			}
			mProfiles.Add(id, profile);
		}

		string curId = PlayerPrefs.GetString("cur_profile");
		if (!string.IsNullOrEmpty(curId))
		{
			SetCurProfile(curId);
		}
		else
		{
			SetDefaultProfile();
		}
	}
	
	/// <summary>
	/// Goes through AddNewProfile, so the new profile is stored, listed and selected; if "Player"
	/// is already in mProfiles, the call only logs.
	/// </summary>
	private void SetDefaultProfile()
	{
		Profile profile = new Profile(new GameResult());
		profile.mId = mDefaultName;
		AddNewProfile(profile);
	}
	
	/// <summary>
	/// Needs a current profile. For id "Player" it writes the keys "Player_episode" and
	/// "Player_progress".
	/// </summary>
	public void SaveProfile()
	{
		string id = mCurProfile.mId;
		PlayerPrefs.SetInt(id + "_episode", mCurProfile.mLastEpisode);
		
		ResultBuilder builder = new ResultBuilder();
		PlayerPrefs.SetString(id + "_progress", builder.BuildString(mCurProfile.GameResult));
	}
	
	/// <summary>
	/// Clears the global flags and only the current profile's progress; other stored profiles keep
	/// theirs.
	/// </summary>
	public void ResetProfiles()
	{
		mGameDone = 0;
		PlayerPrefs.SetInt("was_done", mGameDone);
		
		mPerfectDone = 0;
		PlayerPrefs.SetInt("was_perfect", mPerfectDone);
		
		mCurProfile.FullClear();
		SaveProfile();
	}

	/// <summary>
	/// A missing progress key makes GetString return an empty string, which BuildResult turns into
	/// an empty GameResult; a missing episode key reads as 0.
	/// </summary>
	private Profile LoadProfile(string _id)
	{
		if (string.IsNullOrEmpty(_id))
		{
			Debug.LogError("Try to load null profile");
			return null;
		}

		ResultBuilder builder = new ResultBuilder();
		
		string res = PlayerPrefs.GetString(_id + "_progress");
		GameResult story;
		builder.BuildResult(res, out story);
		
		Profile profile = new Profile(story) {
											mId = _id, 
											mLastEpisode = PlayerPrefs.GetInt(_id + "_episode")};
		
		return profile;
	}

	/// <summary>
	/// Joins the keys with commas and no trailing comma, e.g. keys "Player" and "B" give
	/// "Player,B". Skipping the comma by comparing against the last key works because dictionary
	/// keys are unique. No profiles deletes the key instead.
	/// </summary>
	private void SaveProfilesId()
	{	
		if (mProfiles.Count == 0)
		{
			PlayerPrefs.DeleteKey("profiles");
			return;
		}

		string ids = string.Empty;
		string lastKey = mProfiles.Keys.ElementAt(mProfiles.Keys.Count - 1);

		foreach (string key in mProfiles.Keys)
		{
			ids += key;
			if (key != lastKey)
			{
				ids += ",";
			}
		}

		PlayerPrefs.SetString("profiles", ids);
	}
	
	public class LevelResult
	{
		public int mLevel;
		public int mRavelsCount;
		public int mScore;
		public int mSeconds;
	}

	/// <summary>
	/// Text format: "story:" followed, for each episode, by "E-", each level as
	/// "level/ravels/score/seconds " and a closing ":". Example: episode 0 with level 1 (2, 300,
	/// 45) gives "story:0-1/2/300/45 :".
	/// </summary>
	private class ResultBuilder
	{
		private const string mStoryLabel = "story:";
		
		public string BuildString(GameResult _story)
		{
			StringBuilder builder = new StringBuilder();

			builder.Append(mStoryLabel);
			ApplyResult(_story, builder);

			return builder.ToString();
		}

		private void ApplyResult(GameResult _result, StringBuilder _builder)
		{
			foreach (KeyValuePair<int, List<LevelResult>> pair in _result.mLevelsDone)
			{
				_builder.Append(pair.Key);
				_builder.Append("-");
				foreach (LevelResult result in pair.Value)
				{
					_builder.Append(result.mLevel);
					_builder.Append("/");
					_builder.Append(result.mRavelsCount);
					_builder.Append("/");
					_builder.Append(result.mScore);
					_builder.Append("/");
					_builder.Append(result.mSeconds);
					_builder.Append(" ");
				}
				_builder.Append(":");
			}
		}
		
		/// <summary>
		/// Everything from the first "free" onward is cut. The first six characters, the length of
		/// mStoryLabel, are then dropped without checking their content.
		/// </summary>
		public void BuildResult(string _data, out GameResult _story)
		{
			if (string.IsNullOrEmpty(_data))
			{
				_story = new GameResult();
				return;
			}
			
			if (_data.Contains("free"))
			{
				int index = _data.IndexOf("free");
				_data = _data.Remove(index, _data.Length - index);
			}
			
			string data = _data.Substring(mStoryLabel.Length);
			_story = ParseGameResult(data);
		}
		
		/// <summary>
		/// The trailing ":" yields an empty segment, which is skipped. Entries with only two
		/// fields, such as "3/1", parse with score and seconds set to 0. A field that fails to
		/// parse drops only that level. Passing _check false means a repeated level only overwrites
		/// an entry whose ravels count is 0.
		/// </summary>
		private GameResult ParseGameResult(string _data)
		{
			GameResult result = new GameResult();

			string[] episodes = _data.Split(new char[]{':'});
			foreach (string episodeData in episodes)
			{
				if (string.IsNullOrEmpty(episodeData))
				{
					continue;
				}

				string episodeStr = episodeData.Substring(0, episodeData.IndexOf("-"));
				string[] levelsData = episodeData.Substring(episodeData.IndexOf("-") + 1).Split(new char[]{' '});

				int episode;
				if (!int.TryParse(episodeStr.Trim(), out episode))
				{
					Debug.LogError("Cant parse int:" + episodeStr);
					continue;
				}
				
				foreach (string levelData in levelsData)
				{
					if (string.IsNullOrEmpty(levelData))
					{
						continue;
					}

					string[] cur = levelData.Split(new char[]{'/'});

					int level;
					if (!int.TryParse(cur[0].Trim(), out level))
					{
						Debug.LogError("Cant parse int:" + cur[0].Trim());
						continue;
					}
					
					int ravelsCount;
					if (!int.TryParse(cur[1].Trim(), out ravelsCount))
					{
						Debug.LogError("Cant parse int:" + cur[1].Trim());
						continue;
					}

					int score;
					if (cur.Length < 3)
					{
						score = 0;
					}
					else if (!int.TryParse(cur[2].Trim(), out score))
					{
						Debug.LogError("Cant parse int:" + cur[2].Trim());
						continue;
					}

					int seconds;
					if (cur.Length < 4)
					{
						seconds = 0;
					}
					else if (!int.TryParse(cur[3].Trim(), out seconds))
					{
						Debug.LogError("Cant parse int:" + cur[3].Trim());
						continue;
					}
					
					result.AddLevelDone(episode, level, ravelsCount, score, seconds, false);
				}
			}

			return result;
		}
	}
	
	/// <summary>
	/// mScore and mSeconds are running totals that only AddLevelDone updates; nothing recomputes
	/// them from mLevelsDone.
	/// </summary>
	public class GameResult
	{
		public int mScore;
		public int mSeconds;
		public Dictionary<int, List<LevelResult>> mLevelsDone = new Dictionary<int, List<LevelResult>>();
		
		/// <summary>
		/// For a known episode this returns a read-only view of the live list, so later additions
		/// show through it. An unknown episode gets a fresh empty list.
		/// </summary>
		public IList<LevelResult> GetDoneLevels(int _episode)
		{
			if (mLevelsDone.ContainsKey(_episode))
			{
				return mLevelsDone[_episode].AsReadOnly();
			}
			
			return new List<LevelResult>();
		}
		
		/// <summary>
		/// A level not yet recorded is appended and both totals grow. A recorded level is
		/// overwritten when _check is set and the new score is higher, or whenever its stored
		/// ravels count is 0. The overwrite swaps the score in the total, e.g. 200 replaced by 300
		/// adds 100, but it keeps the old seconds. The method returns true only if something
		/// changed and _ravelsCount &gt; 0.
		/// </summary>
		public bool AddLevelDone(int _episode, int _level, int _ravelsCount, int _score, int _seconds, bool _check)
		{
			bool needToSave = false;
			if (mLevelsDone.ContainsKey(_episode))
			{
				LevelResult res = mLevelsDone[_episode].SingleOrDefault(_result => _result.mLevel == _level);
				if (res == null)
				{
					mLevelsDone[_episode].Add(new LevelResult {mLevel = _level, 
															   mRavelsCount = _ravelsCount, 
															   mScore = _score,
															   mSeconds = _seconds});
					mScore += _score;
					needToSave = true;
					mSeconds += _seconds;
				}
				else if((_check && res.mScore < _score) || res.mRavelsCount == 0)
				{
					mScore -= res.mScore;
					mScore += _score;
					res.mRavelsCount = _ravelsCount;
					res.mScore = _score;
					needToSave = true;
				}
			}
			else
			{
				mLevelsDone.Add(_episode, new List<LevelResult> {new LevelResult{mLevel = _level, 
																				 mRavelsCount = _ravelsCount, 
																				 mScore = _score,
																				 mSeconds = _seconds}});
				mScore += _score;
				needToSave = true;
				mSeconds += _seconds;
			}
			
			if (needToSave && _ravelsCount > 0)
			{
				return true;
			}

			return false;
		}
		
		public int GetDoneLevelsCount()
		{
			int res = 0;
			foreach (var pair in mLevelsDone)
			{
				res += pair.Value.Count;
			}
			return res;
		}
	}
	
	public class Profile
	{
		public string mId;
		public int mLastEpisode;
		private GameResult mGameResult = new GameResult();

		/// <summary>
		/// The passed result replaces the field initializer's GameResult.
		/// </summary>
		public Profile(GameResult _story)
		{
			mGameResult = _story;
		}
		
		public int CurScores
		{
			get { return mGameResult.mScore; }
		}
		
		public int GetScores(int _episode)
		{
			int res = 0;
			IList<LevelResult> doneLevels = GetDoneLevels(_episode);
			foreach (var level in doneLevels)
			{
				res += level.mScore;
			}

			return res;
		}
		
		/// <summary>
		/// Half-open range: from 0 until 2 sums stars over episodes 0 and 1. Each level's score is
		/// converted by Core.GetStarsCount.
		/// </summary>
		public int GetCurStars(int _fromEpisode, int _untilEpisode)
		{
			int res = 0;
			for (int i = _fromEpisode; i < _untilEpisode; ++i)
			{
				IList<LevelResult> doneLevels = GetDoneLevels(i);
				foreach (var level in doneLevels)
				{
					res += Core.GetStarsCount(level.mScore);
				}
			}
			
			return res;
		}
		
		public int TimeLevelsDone
		{
			get { return mGameResult.mSeconds; }
		}
		
		public GameResult GameResult
		{
			get { return mGameResult; }
		}

		public int GetDoneLevelsCount()
		{
			return mGameResult.GetDoneLevelsCount();
		}
		
		/// <summary>
		/// Every episode from 0 to _maxEpisode - 1 needs a done level whose index is _levelsCount -
		/// 1 or _levelsCount - 2. For 20 levels that is level 19 or 18. With _maxEpisode 0 the
		/// result is true.
		/// </summary>
		public bool AllLevelsOpened(int _maxEpisode, int _levelsCount)
		{
			for (int i = 0; i < _maxEpisode; ++i)
			{
				bool find = false;
				IList<LevelResult> levels = mGameResult.GetDoneLevels(i);
				foreach (var level in levels)
				{
					find = level.mLevel == _levelsCount - 1 || level.mLevel == _levelsCount - 2;
					if (find)
					{
						break;
					}
				}
				
				if (find)
				{
					continue;
				}
				
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Assigns a new GameResult, so references taken earlier through the GameResult property
		/// still point at the old data.
		/// </summary>
		public void ClearProgress()
		{
			mGameResult = new GameResult();
			mLastEpisode = 0;
		}
		
		public void FullClear()
		{
			ClearProgress();
		}

		/// <summary>
		/// Passes _check true, so a higher score replaces a stored one.
		/// </summary>
		public bool AddLevelDone(int _episode, int _level, int _ravelsCount, int _score, int _seconds)
		{
			return mGameResult.AddLevelDone(_episode, _level, _ravelsCount, _score, _seconds, true);
		}
		
		public IList<LevelResult> GetDoneLevels(int _episode)
		{
			return mGameResult.GetDoneLevels(_episode);
		}
		
		public bool LevelDone(int _episode, int _level)
		{
			if (mGameResult.mLevelsDone.ContainsKey(_episode))
			{
				return mGameResult.mLevelsDone[_episode].FindIndex(_g => _g.mLevel == _level) >= 0;
			}

			return false;
		}
	}
}
