/*
 * Core stays alive across scene loads and runs the whole game flow. On start it loads level data,
 * profiles and options, picks a UI font and scale factor, and then shows the first logo screen.
 * Each screen is added as a component on this object. When a screen reports it is done,
 * OnScreenDone checks the type of the current screen and picks the next one, often passing the
 * same GameScreenData onward with more keys added. Level scenes are reached through LoadingScreen,
 * whose scene_id decides what follows, and won levels are scored, saved to the profile, checked
 * for achievements and logged to analytics.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Core : MonoBehaviour
{
    /// <summary>
    /// Reference screen height that YRate is measured against.
    /// </summary>
    private const float mDefaultHeight = 768.0f;

    /// <summary>
    /// Pairs a font with the smallest shorter-screen-side size, in pixels, at which it may be used;
    /// Start chooses one from a list of these.
    /// </summary>
    [Serializable]
    public class FontElement
    {
        public int     mScrenHeight;
        public Font    mFont;
    }

    public GameObject mCameraObject;
    /// <summary>
    /// Sorted ascending by mScrenHeight in Start, so the last entry not larger than the shorter
    /// screen side is the one kept.
    /// </summary>
    public List<FontElement> mFonts;

    private ProfileManager mProfileManager        = null;
    private OptionsManager mOptionsManager        = null;
    private LevelManager   mLevelManager          = null;
    private BaseGameScreen mCurGameScreen         = null;
    private AchievementManager mAchievementManager= null;
    private GameScreenData mLastScreenData        = null;

    private LevelsSet      mLevels                = null;
    private OneLevel       mCurLevel              = null;
    /// <summary>
    /// Zero-based index into mLevels.Episodes; analytics labels and the result screen show it plus
    /// one.
    /// </summary>
    private int            mCurEpisode            = 0;
    private int            mLevelsCount           = 0;
    private FlurryAgent    mFlurry                = null;

    /// <summary>
    /// Score thresholds for one, two and three stars, read by GetStarsCount.
    /// </summary>
    public static int     mStarScores1      = 460;
    public static int     mStarScores2      = 1000;
    public static int     mStarScores3      = 1540;

    /// <summary>
    /// Shorter screen side divided by 768, e.g. a 1536-pixel side gives 2.0; set once in Start.
    /// </summary>
    public static float    YRate { get; private set; }
    public static Font     CurrentFont { get; private set; }

    /// <summary>
    /// Tests the highest threshold first, so e.g. a score of 1240 fails 1540, passes 1000 and
    /// returns 2; anything below 460 returns 0.
    /// </summary>
    public static int GetStarsCount(int _score)
    {
        if (_score >= mStarScores3) { return 3; }
        if (_score >= mStarScores2) { return 2; }
        if (_score >= mStarScores1) { return 1; }
        return 0;
    }

    public void Start()
    {
        AchievementGUIManager agui  = GetComponent<AchievementGUIManager>();

        mAchievementManager = AchievementManager.Instance;
        mAchievementManager.SetData(agui);

        // Kept alive so the screen components and the current level state survive the scene loads
        // that LevelManager performs.
        DontDestroyOnLoad(gameObject);

        // Using the shorter side makes scale and font choice the same in portrait and landscape.
        int minSize = Screen.height < Screen.width ? Screen.height : Screen.width;

        YRate = 1.0f * minSize / mDefaultHeight;

        mFonts.Sort((FontElement _element, FontElement _fontElement) => _element.mScrenHeight.CompareTo(_fontElement.mScrenHeight));
        // After the ascending sort each threshold not above minSize overwrites CurrentFont, so the
        // largest fitting one stays; e.g. thresholds 480, 768 and 1080 with minSize 900 pick the
        // 768 font. If none fits, CurrentFont is not assigned here.
        foreach(FontElement element in mFonts)
        {
            if (element.mScrenHeight <= minSize)
            {
                CurrentFont = element.mFont;
            }
        }

        mFlurry = FlurryAgent.Instance;
        mFlurry.onStartSession();

        mCurEpisode = 0;
        mLevelsCount = 0;

        mLevels = LevelSetParser.GetLevelSet("Xml/Levels");
        foreach (Episode episode in mLevels.Episodes)
        {
            mLevelsCount += episode.Levels.Count;
        }

        mLevelManager            = GetComponent<LevelManager>();

        mProfileManager          = new ProfileManager();
        mProfileManager.LoadAllProfiles();

        mOptionsManager = new OptionsManager();
        mOptionsManager.LoadOptions();

        SocialManager.Start();

        // The logo chain starts at number 1; the LogoScreen branch of OnScreenDone uses this
        // number to show the second logo and then the main menu.
        GameScreenData data = new GameScreenData();
        data.TryAddData<string>("logoName", "Zalrizo");
        data.TryAddData<int>("number", 1);
        ShowScreen<LogoScreen>(data);

        // GameCamera.Init only adjusts the camera height for narrow aspect ratios.
        SoundSystem.Instance.SetCamera(mCameraObject);
        mCameraObject.GetComponent<GameCamera>().Init();
    }

    public void OnApplicationPause(bool pause)
    {
        // Sync is only attempted when the app resumes; pausing does nothing.
        if (!pause)
        {
            SocialManager.TrySyncGC();
        }
    }

    /// <summary>
    /// Replaces the current screen with a new component of type T on this object. The old screen
    /// has its handlers cleared before it is uninitialised and destroyed, so only the new screen
    /// reports to OnScreenDone. Null data is logged and leaves the current screen in place.
    /// </summary>
    public void ShowScreen<T>(GameScreenData _screenData) where T : BaseGameScreen
    {
        if (_screenData == null)
        {
            Debug.LogError("Try to ShowScreen with null GameScreenData");
            return;
        }

        if (mCurGameScreen != null)
        {
            mCurGameScreen.ClearHandlers();
            mCurGameScreen.UninitScreen();
            Destroy(mCurGameScreen);
            mCurGameScreen = null;
        }

        mLastScreenData = _screenData;

        mCurGameScreen = gameObject.AddComponent<T>();
        mCurGameScreen.AddScreenDoneHandler(OnScreenDone);
        mCurGameScreen.SetData(mLastScreenData, new GameObject[0]);
    }

    /// <summary>
    /// Non-level screens are shown after loading the main_menu scene; _screen is the scene_id that
    /// the LoadingScreen branch of OnScreenDone checks once loading ends, e.g. "select_level" leads
    /// to LevelsScreen.
    /// </summary>
    private void LoadStartScreen(GameScreenData _screenData, string _screen)
    {
        mLevelManager.LoadLevel("main_menu");
        BeginLoading(_screenData, _screen);
    }

    /// <summary>
    /// Adds the level manager and scene id to the data and switches to LoadingScreen. Callers ask
    /// LevelManager to load, reload or switch scenes before calling this.
    /// </summary>
    private void BeginLoading(GameScreenData _screenData, string _sceneId)
    {
        _screenData.AddData<LevelManager>("level_manager", mLevelManager);
        _screenData.AddData<string>("scene_id", _sceneId);
        ShowScreen<LoadingScreen>(_screenData);

        // Music is stopped when heading to the main menu or when the currently loaded scene is
        // main_menu.
        if (_sceneId == "main_menu" || Application.loadedLevelName == "main_menu")
        {
            SoundSystem.Instance.StopAllMusic();
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Score is 100 + ballScore + timeScore, where ballScore = (21 - ravels) * 60 and timeScore =
    /// 300 - seconds, each floored at 0. E.g. 5 ravels in 120 s gives 960 + 180 + 100 = 1240. With
    /// 22 or more ravels, or more than 300 s, that part is 0, so the minimum is 100.
    /// </summary>
    private int GetLevelScore(int _ravelsCount, int _totalSeconds, out int _ballScore, out int _timeScore)
    {
        _ballScore = 21 - _ravelsCount;
        _ballScore *= 60;
        if (_ballScore < 0) { _ballScore = 0; }
        
        _timeScore = 300 - _totalSeconds;
        if (_timeScore < 0) { _timeScore = 0; }

        return 100 + _ballScore + _timeScore;
    }

    /// <summary>
    /// Transition table keyed on the type of the screen that just finished; if the current screen
    /// matches no branch, nothing happens.
    /// </summary>
    private void OnScreenDone(GameScreenData _screenData)
    {
        if (mCurGameScreen is StartScreen)
        {
            StartScreenDone(_screenData);
        }
        else if (mCurGameScreen is OptionsScreen)
        {
            OptionsScreenDone(_screenData);
        }
        else if (mCurGameScreen is EULAScreen)
        {
            this.ShowScreen<OptionsScreen>(_screenData);
        }
        else if (mCurGameScreen is CreditsScreen)
        {
            this.ShowScreen<StartScreen>(_screenData);
        }
        else if (mCurGameScreen is LoadingScreen)
        {
            string scene_id = _screenData.TryGetData<string>("scene_id");
            // Any scene_id other than the four menu ids is treated as a level scene and opens
            // GameScreen with mCurLevel.
            if (scene_id == "main_menu")
            {
                SoundSystem.Instance.PlayMusic("cat_f");
                this.ShowScreen<StartScreen>(_screenData);
            }
            else if (scene_id == "select_level")
            {
                SoundSystem.Instance.PlayMusic("cat_f");
                this.ShowScreen<LevelsScreen>(_screenData);
            }
            else if (scene_id == "EpisodeScreen")
            {
                SoundSystem.Instance.PlayMusic("cat_f");
                this.ShowScreen<EpisodeScreen>(_screenData);
            }
            else if (scene_id == "CreditsScreen")
            {
                SoundSystem.Instance.PlayMusic("cat_f");
                this.ShowScreen<CreditsScreen>(_screenData);
            }
            else
            {
                _screenData.AddData<OneLevel>("level", mCurLevel);
                this.ShowScreen<GameScreen>(_screenData);
            }
        }
        else if (mCurGameScreen is GameScreen)
        {
            GameScreenDone(_screenData);
        }
        else if (mCurGameScreen is LogoScreen)
        {
            int number = _screenData.TryGetData<int>("number");
            // Number 1 shows the second logo as number 2, number 2 loads the main menu, and any
            // other value leaves the logo screen shown.
            switch(number)
            {
                case 1:
                    _screenData.AddData<string>("logoName", "SylaRia");
                    _screenData.AddData<int>("number", 2);
                    this.ShowScreen<LogoScreen>(_screenData);
                    break;
                case 2:
                    this.LoadStartScreen(_screenData, "main_menu");
                    break;
                default:
                    break;
            }
        }
        else if (mCurGameScreen is EpisodeScreen)
        {
            // Null data returns to the start screen with fresh data.
            if (_screenData == null)
            {
                this.ShowScreen<StartScreen>(new GameScreenData());
                return;
            }

            // Remembers the chosen episode for the levels screen and the later result handling.
            mCurEpisode = _screenData.TryGetData<int>("curEpisode");
            this.ShowScreen<LevelsScreen>(_screenData);
        }
        else if (mCurGameScreen is LevelsScreen)
        {
            bool backButton = _screenData.TryGetData<bool>("backButton");
            // The back button returns to the episode screen with the current episode as both
            // current and previous.
            if (backButton)
            {
                _screenData.AddData<LevelsSet>("Episodes", mLevels);
                _screenData.AddData<int>("curEpisode", mCurEpisode);
                _screenData.AddData<int>("prevEpisode", mCurEpisode);
                this.ShowScreen<EpisodeScreen>(_screenData);
                return;
            }

            mCurLevel = _screenData.TryGetData<OneLevel>("selected_level");

            // IndexOf is zero-based and gives -1 if the level is not in the episode; the label is
            // 1-based, e.g. episode 0 and index 2 give "1-3".
            int levelIndex = mLevels.Episodes[mCurEpisode].Levels.IndexOf(mCurLevel);

            Dictionary<string, string> flurryParams = new Dictionary<string, string>();
            flurryParams.Add("Level", String.Format("{0}-{1}", mCurEpisode + 1, levelIndex + 1));
            mFlurry.logEvent("Start Level", flurryParams);

            // Once loading finishes, the default scene_id branch above opens GameScreen for this
            // level.
            mLevelManager.LoadLevel(mCurLevel.SceneId);
            BeginLoading(_screenData, mCurLevel.SceneId);
        }
        else if (mCurGameScreen is LevelResultScreen)
        {
            LevelResultScreenDone(_screenData);
        }
        else if(mCurGameScreen is FinalResultScreen)
        {
            FinalResultScreenDone(_screenData);
        }
        else if(mCurGameScreen is ComicsScreen)
        {
            // After the comic, fresh data opens the episode screen at episode 0.
            _screenData = new GameScreenData();
            _screenData.AddData<LevelsSet>("Episodes", mLevels);
            _screenData.AddData<int>("curEpisode", 0);
            _screenData.AddData<int>("prevEpisode", 0);
            this.ShowScreen<EpisodeScreen>(_screenData);
        }
    }

    /// <summary>
    /// Flags are checked in priority order: restart, then quit, changeLevel and skip; if none is
    /// set, the result is a win or a loss.
    /// </summary>
    private void GameScreenDone(GameScreenData _screenData)
    {
        // Resets time scale to normal before any other screen runs, whatever the game screen left
        // it at.
        Time.timeScale = 1.0f;

        bool quit       = _screenData.TryGetData<bool>("quit");
        bool changeLevel= _screenData.TryGetData<bool>("changeLevel");
        bool skip       = _screenData.TryGetData<bool>("skip");
        bool restart    = _screenData.TryGetData<bool>("restart");

        if (restart)
        {
            int levelIndex = mLevels.Episodes[mCurEpisode].Levels.IndexOf(mCurLevel);

            Dictionary<string, string> flurryParams = new Dictionary<string, string>();
            flurryParams.Add("Level", String.Format("{0}-{1}", mCurEpisode + 1, levelIndex + 1));
            mFlurry.logEvent("Replay Level", flurryParams);

            // Restart reloads the scene and returns before the unload step below.
            mLevelManager.ReloadLevel(mCurLevel.SceneId);
            BeginLoading(_screenData, mCurLevel.SceneId);
            return;
        }

        if (quit || changeLevel || skip)
        {
            // Leaving the level by any of these three flags unloads it first.
            mLevelManager.UnloadCurLevel();
        }

        if (quit)
        {
            LoadStartScreen(_screenData, "main_menu");
        }
        else if (changeLevel)
        {
            _screenData.AddData<Episode>("episode", mLevels.Episodes[mCurEpisode]);
            _screenData.AddData<int>("curEpisode", mCurEpisode);
            LoadStartScreen(_screenData, "select_level");
        }
        else if (skip)
        {
            // Skip moves to NextLevel; null means the skipped level was the last of its episode,
            // and the episode screen opens on the same episode.
            mCurLevel = mCurLevel.NextLevel;
            if (mCurLevel == null)
            {
                _screenData.AddData<LevelsSet>("Episodes", mLevels);
                _screenData.AddData<int>("curEpisode", mCurEpisode);
                _screenData.AddData<int>("prevEpisode", mCurEpisode);
                LoadStartScreen(_screenData, "EpisodeScreen");
            }
            else
            {
                int levelIndex = mLevels.Episodes[mCurEpisode].Levels.IndexOf(mCurLevel);

                Dictionary<string, string> flurryParams = new Dictionary<string, string>();
                flurryParams.Add("Level", String.Format("{0}-{1}", mCurEpisode + 1, levelIndex + 1));
                mFlurry.logEvent("Start Level", flurryParams);

                mLevelManager.LoadLevel(mCurLevel.SceneId);
                BeginLoading(_screenData, mCurLevel.SceneId);
            }
        }
        else
        {
            bool win = _screenData.TryGetData<bool>("win");
            if (win)
            {
                int ravelsCount = _screenData.TryGetData<int>("ravelsCount");
                TimeSpan time = _screenData.TryGetData<TimeSpan>("time");

                int levelIndex = mLevels.Episodes[mCurEpisode].Levels.IndexOf(mCurLevel);

                Dictionary<string, string> flurryParams = new Dictionary<string, string>();
                string level_value = String.Format("{0}-{1}", mCurEpisode + 1, levelIndex + 1);
                flurryParams.Add("Attempts", ravelsCount.ToString());
                flurryParams.Add("Time", time.TotalSeconds.ToString());
                // The event name itself carries the level label, e.g. "PassLevel1-3".
                mFlurry.logEvent("PassLevel"+level_value, flurryParams);

                int timeScore, ballScore;
                int score = GetLevelScore(ravelsCount, (int)time.TotalSeconds, out ballScore, out timeScore);

                // The profile is saved right away; newRecord later decides whether
                // CheckAchievements reports leaderboard scores.
                bool newRecord = ProfileManager.Instance.GetCurProfile().AddLevelDone(mCurEpisode, levelIndex, ravelsCount, score, (int)time.TotalSeconds);
                ProfileManager.Instance.SaveProfile();

                CheckAchievements(time, score, ravelsCount, newRecord);

                // Sums the level count over all episodes and the stars over every done level in
                // every episode, for the result screen.
                int levelsCount = 0;
                int levelNumber = 1;
                int starsCount = 0;
                for (int i = 0; i < mLevels.Episodes.Count; i++)
                {
                    levelsCount += mLevels.Episodes[i].Levels.Count;
                    IList<ProfileManager.LevelResult> doneLevels = ProfileManager.Instance.GetCurProfile().GetDoneLevels(i);
                    foreach( ProfileManager.LevelResult lr in doneLevels)
                    {
                        starsCount += GetStarsCount(lr.mScore);
                    }
                }
                // Same 1-based number as levelIndex + 1.
                levelNumber += levelIndex;

                _screenData.AddData<string>("curLevel", String.Format("{0}-{1}", mCurEpisode + 1, levelNumber));
                _screenData.AddData<int>("levelIndex", levelIndex);
                _screenData.AddData<int>("score", score);
                _screenData.AddData<int>("timeBonus", timeScore);
                _screenData.AddData<int>("ballBonus", ballScore);
                _screenData.AddData<bool>("newRecord", newRecord);
                _screenData.AddData<int>("levelsCount", levelsCount);
                _screenData.AddData<int>("starsCount", starsCount);

                ShowScreen<LevelResultScreen>(_screenData);
            }
            else
            {
                // A loss unloads the level and shows FinalResultScreen, which leads back to the
                // main menu.
                mLevelManager.UnloadCurLevel();
                ShowScreen<FinalResultScreen>(_screenData);
            }
        }
    }

    /// <summary>
    /// Awards the time and zero-star achievements, plus completion and all-three-stars achievements
    /// when every level of the current episode is done. Only when _saveScore is true does it report
    /// the episode total and the profile's CurScores, or, if the service is unavailable, set
    /// mSyncLeaderboards and save the options.
    /// </summary>
    private void CheckAchievements(TimeSpan _time, int _score, int _ravels, bool _saveScore)
    {
        // The over-5-minute and under-5-second checks are independent of each other.
        if (_time.TotalMinutes > 5)
        {
            mAchievementManager.AchievementDone(AchievementManager.MORE_THEN_5_MIN);
        }
        if (_time.TotalSeconds < 5)
        {
            mAchievementManager.AchievementDone(AchievementManager.LESS_THEN_5_SEC);
        }

        if (GetStarsCount(_score) == 0)
        {
            mAchievementManager.AchievementDone(AchievementManager.LEVEL_FOR_ZERO_STARS);
        }
            
        IList<ProfileManager.LevelResult> results = ProfileManager.Instance.GetCurProfile().GetDoneLevels(mCurEpisode);
        int levelsCount = mLevels.Episodes[mCurEpisode].Levels.Count;

        // Summed in the completion branch in every case, but otherwise only when it will be
        // reported.
        int totalScore = 0;
        // Compares counts only, relying on the episode's done results holding one entry per level.
        if (results.Count == levelsCount)
        {
            mAchievementManager.AchievementDone(AchievementManager.mLinks[mCurEpisode + 101]);
            int perfectScores = 0;
            foreach (ProfileManager.LevelResult result in results)
            {
                totalScore += result.mScore;
                int stars = GetStarsCount(result.mScore);
                if (stars == 3)
                {
                    ++perfectScores;
                }
            }
            // Every level of the episode has three stars, i.e. each score is at least 1540.
            if (perfectScores == levelsCount)
            {
                mAchievementManager.AchievementDone(AchievementManager.mLinks[mCurEpisode + 111]);
            }
        }
        else if (_saveScore)
        {
            foreach (ProfileManager.LevelResult result in results)
            {
                totalScore += result.mScore;
            }
        }

        if (_saveScore)
        {
            if (SocialManager.IsGCAvailable())
            {
                SocialManager.ReportHiScore(mCurEpisode, totalScore);
                SocialManager.ReportSummScore(ProfileManager.Instance.GetCurProfile().CurScores);
            }
            else
            {
                OptionsManager.Instance.mSyncLeaderboards = true;
                OptionsManager.Instance.SaveOptions();
            }
        }
    }

    private void FinalResultScreenDone(GameScreenData _screenData)
    {
        LoadStartScreen(_screenData, "main_menu");
    }

    /// <summary>
    /// Replay reloads the same level, "levels" goes to the level list, and otherwise play moves on
    /// to the next level or episode.
    /// </summary>
    private void LevelResultScreenDone(GameScreenData _screenData)
    {
        bool replay = _screenData.TryGetData<bool>("replay");
        bool onLevels = _screenData.TryGetData<bool>("levels");
        if (replay)
        {
            int levelIndex = mLevels.Episodes[mCurEpisode].Levels.IndexOf(mCurLevel);

            Dictionary<string, string> flurryParams = new Dictionary<string, string>();
            flurryParams.Add("Level", String.Format("{0}-{1}", mCurEpisode + 1, levelIndex + 1));
            mFlurry.logEvent("Replay Level", flurryParams);

            mLevelManager.ReloadLevel(mCurLevel.SceneId);
            BeginLoading(_screenData, mCurLevel.SceneId);
        }
        else
        {
            mLevelManager.UnloadCurLevel();
            if (onLevels)
            {
                _screenData.AddData<Episode>("episode", mLevels.Episodes[mCurEpisode]);
                _screenData.AddData<int>("curEpisode", mCurEpisode);
                LoadStartScreen(_screenData, "select_level");
            }
            else
            {
                // When the episode has no next level, play moves to the next episode.
                mCurLevel = mCurLevel.NextLevel;
                if (mCurLevel == null)
                {
                    mCurEpisode++;
                    // Past the last episode the index is clamped back to the last one and the
                    // episode screen opens there.
                    if (mCurEpisode >= mLevels.Episodes.Count)
                    {
                        mCurEpisode = mLevels.Episodes.Count - 1;
                        _screenData.AddData<LevelsSet>("Episodes", mLevels);
                        _screenData.AddData<int>("curEpisode", mCurEpisode);
                        _screenData.AddData<int>("prevEpisode", mCurEpisode);
                        LoadStartScreen(_screenData, "EpisodeScreen");
                    }
                    else
                    {
                        // prevEpisode is the episode just finished. If the stars earned across all
                        // episodes are fewer than the next episode's NeedToOpen, the index steps
                        // back; e.g. needing 20 with 15 stars leaves curEpisode equal to
                        // prevEpisode.
                        int prevEpisode = mCurEpisode - 1;
                        int needToOpen = mLevels.Episodes[mCurEpisode].NeedToOpen;
                        int curStars = ProfileManager.Instance.GetCurProfile().GetCurStars(0, mLevels.Episodes.Count);
                        if (needToOpen > curStars) { mCurEpisode--; }
                        _screenData.AddData<LevelsSet>("Episodes", mLevels);
                        _screenData.AddData<int>("curEpisode", mCurEpisode);
                        _screenData.AddData<int>("prevEpisode", prevEpisode);
                        LoadStartScreen(_screenData, "EpisodeScreen");
                    }
                }
                else
                {
                    int levelIndex = mLevels.Episodes[mCurEpisode].Levels.IndexOf(mCurLevel);

                    Dictionary<string, string> flurryParams = new Dictionary<string, string>();
                    flurryParams.Add("Level", String.Format("{0}-{1}", mCurEpisode + 1, levelIndex + 1));
                    mFlurry.logEvent("Start Level", flurryParams);

                    mLevelManager.LoadLevel(mCurLevel.SceneId);
                    BeginLoading(_screenData, mCurLevel.SceneId);
                }
            }
        }
    }

    private void OptionsScreenDone(GameScreenData _screenData)
    {
        // "Back" returns to the start screen and "EULA" opens EULAScreen, whose completion comes
        // back to options; any other selection does nothing.
        if (_screenData.TryGetData<string>("selection") == "Back")
        {
            this.ShowScreen<StartScreen>(_screenData);
        }
        else if (_screenData.TryGetData<string>("selection") == "EULA")
        {
            this.ShowScreen<EULAScreen>(_screenData);
        } 
    }

    /// <summary>
    /// Each branch starts with fresh data, dropping the start screen's keys.
    /// </summary>
    private void StartScreenDone(GameScreenData _screenData)
    {
        string selection = _screenData.TryGetData<string>("selection");
        if (selection == "Play")
        {
            _screenData = new GameScreenData();
            // Players with no done levels in episode 0 see the comic first; others resume at the
            // profile's mLastEpisode.
            if (ProfileManager.Instance.GetCurProfile().GetDoneLevels(0).Count == 0)
            {
                this.ShowScreen<ComicsScreen>(_screenData);
            }
            else
            {
                mCurEpisode = ProfileManager.Instance.GetCurProfile().mLastEpisode;
                _screenData.AddData<LevelsSet>("Episodes", mLevels);
                _screenData.AddData<int>("curEpisode", mCurEpisode);

                this.ShowScreen<EpisodeScreen>(_screenData);
            }
        }
        else if (selection == "Options")
        {
            _screenData = new GameScreenData();
            this.ShowScreen<OptionsScreen>(_screenData);
        }
        else if (selection == "Credits")
        {
            // Opening the credits awards an achievement each time it is chosen.
            mAchievementManager.AchievementDone(AchievementManager.LOOK_TO_CREDITS);

            _screenData = new GameScreenData();
            this.ShowScreen<CreditsScreen>(_screenData);
        }
    }
}
