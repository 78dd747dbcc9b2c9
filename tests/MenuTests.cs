/*
 * Clicks through the main menu, options, credits, EULA, notifications and sound in the running
 * game, and adds two direct checks of GameScreenData lookups and OptionsManager defaults. Side
 * effects are read from what the test engine records: overlay and URL calls through Printed,
 * reminders through NotificationServices, and music and effects through the camera's AudioSource
 * components. Options tests start from the options screen via ToOptions.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// The three toggles that are clicked together. Their stored keys are sound_on, music_on and
    /// notifications_on.
    /// </summary>
    private static readonly string[] mToggles = { "SoundCheckBox", "MusicCheckBox", "NotificationCheckBox" };

    /// <summary>
    /// Index 0 carries the music, and the sources after it play effects.
    /// </summary>
    private AudioSource[] Sources { get { return mCore.mCameraObject.GetComponents<AudioSource>(); } }

    private void ToOptions()
    {
        ToMainMenu();
        Click("Options");
        WaitFor<OptionsScreen>();
    }

    [Fact]
    public void J02_MenuButtonsOpenTheirScreensAndGameCenterOverlaysKeepTheMenu()
    {
        ToMainMenu();
        // Both overlay buttons only print, and the start screen stays with its crystal UI shown.
        string printed = Printed(() => { Click("Achievements"); Click("Leaderboards"); Run(1f); });
        Assert.Contains("achievements overlay opened", printed);
        Assert.Contains("leaderboard overlay opened", printed);
        Assert.NotNull(Current<StartScreen>());
        Assert.True(OnScreen("Play") && CrystalSlimlineManager.IsCrystallUIActive());

        Click("Options");
        WaitFor<OptionsScreen>();
        // The options screen hides the crystal UI.
        Assert.False(CrystalSlimlineManager.IsCrystallUIActive());
        Click("Back");
        WaitFor<StartScreen>();
        Click("Credits");
        WaitFor<CreditsScreen>();
        Click("back");
        WaitFor<StartScreen>();
        Click("Play");
        RunUntil(() => Current<ComicsScreen>() != null);
    }

    [Fact]
    public void J03_OptionsTogglesAreSavedAndApplied()
    {
        ToOptions();
        // Last() is a toggle's most recent drawing: on at first, off after one click each.
        Assert.All(mToggles, t => Assert.Equal("toggle on", Drawn(t).Last().kind));
        Assert.True(Sources[0].isPlaying);

        foreach (string toggle in mToggles) { Click(toggle); }
        Run(0.2f);
        Assert.All(mToggles, t => Assert.Equal("toggle off", Drawn(t).Last().kind));
        OptionsManager options = OptionsManager.Instance;
        Assert.False(options.mSoundOn || options.mMusicOn || options.mNotificationsOn);
        // The default of 1 makes a missing key fail, so each key must be stored as 0.
        Assert.All(new[] { "sound_on", "music_on", "notifications_on" }, k => Assert.Equal(0, PlayerPrefs.GetInt(k, 1)));
        Assert.False(Sources[0].isPlaying);

        // Turning music back on restarts the source at once.
        Click("MusicCheckBox");
        Assert.True(options.mMusicOn);
        Assert.Equal(1, PlayerPrefs.GetInt("music_on"));
        Assert.True(Sources[0].isPlaying);
    }

    [Fact]
    public void J04_HoldingYesThreeSecondsResetsProgressButReleasingEarlyDoesNot()
    {
        ProfileManager.Instance.GetCurProfile().AddLevelDone(0, 0, 2, 1200, 30);
        ToOptions();

        Click("ResetGame");
        Run(0.5f);
        // A 2 s hold closes the dialog without a reset. The 3.2 s hold below passes three seconds,
        // clears the progress and returns to the start screen.
        Click("yes", 2f);
        Run(0.5f);
        Assert.Single(ProfileManager.Instance.GetCurProfile().GetDoneLevels(0));
        Assert.NotNull(Current<OptionsScreen>());
        Assert.False(OnScreen("yes"));

        Click("ResetGame");
        Run(0.5f);
        Click("yes", 3.2f);
        WaitFor<StartScreen>();
        Assert.Empty(ProfileManager.Instance.GetCurProfile().GetDoneLevels(0));
    }

    [Fact]
    public void J05_RestoreIsAnsweredAndFreesTheScreen_AnUnlockIdOpensTheLevels()
    {
        ToOptions();
        // With no store answer, Restore still frees the screen and opens nothing. The restore
        // callback with the levels id then opens them, so level 5 can be entered.
        Click("Restore");
        Run(1f);
        Assert.DoesNotContain(Drawn("label"), d => d.text.StartsWith("Connecting"));
        Assert.False(OptionsManager.Instance.mLevelsOpened);
        Click("Back");
        WaitFor<StartScreen>();

        Click("Options");
        WaitFor<OptionsScreen>();
        Click("Restore");
        InAppPurchaseIOS.Instance.OnRestore(OptionsManager.mLevelsOpenedId);
        Run(1f);
        Assert.True(OptionsManager.Instance.mLevelsOpened);
        Click("Back");
        ToLevels();
        ToLevel("level5");
    }

    [Fact]
    public void J06_EulaLinksOpenAndBackReturnsToOptions()
    {
        ToOptions();
        Click("EULA");
        WaitFor<EULAScreen>();
        string printed = Printed(() => { Click("EULA"); Click("Policy"); Click("Terms"); Run(0.5f); });
        // Each of the three links prints one OpenURL line with a shared prefix, and the lines
        // differ by document name.
        Assert.Equal(3, printed.Split('\n').Count(l => l.StartsWith("OpenURL: http://terms.example/legalapp/")));
        Assert.Contains("mobileeula", printed);
        Assert.Contains("WEBPRIVACY", printed);
        Assert.Contains("WEBTERMS", printed);
        Assert.NotNull(Current<EULAScreen>());

        Click("back");
        WaitFor<OptionsScreen>();
    }

    [Fact]
    public void J07_CreditsShowItsAchievementPopUpThenItGoesAndTheAchievementIsSaved()
    {
        ToMainMenu();
        Click("Credits");
        // Opening the credits shows an achievement popup that later hides, and the achievement id
        // is saved in the achievement_progress string.
        RunUntil(() => OnScreen("AchievementName"));
        Assert.Equal("Curiosity is Harmless", TextOf("AchievementName"));
        RunUntil(() => !OnScreen("AchievementName"));
        Assert.NotNull(Current<CreditsScreen>());
        Assert.Contains(AchievementManager.LOOK_TO_CREDITS, PlayerPrefs.GetString("achievement_progress"));
    }

    [Fact]
    public void J08_FirstPlayShowsTheComicsThenTheEpisodePicker_NotOnceALevelIsDone()
    {
        ToMainMenu();
        Click("Play");
        RunUntil(() => Current<ComicsScreen>() != null);
        WaitFor<EpisodeScreen>();
        Assert.True(Camera.main != null && Camera.main.enabled);
        Click("back");
        WaitFor<StartScreen>();

        // With a level done, Play skips the comics. The wait ends on whichever screen appears
        // first.
        ProfileManager.Instance.GetCurProfile().AddLevelDone(0, 0, 2, 1200, 30);
        Click("Play");
        RunUntil(() => Current<ComicsScreen>() != null || Current<EpisodeScreen>() != null);
        Assert.Null(Current<ComicsScreen>());
    }

    [Fact]
    public void J21_ProgressAndOptionsAreKeptAcrossRestarts()
    {
        ToOptions();
        Click("MusicCheckBox");
        Click("Back");
        ToLevels();
        ToLevel();
        Win(1);

        // Quit and Boot restart the game, so only saved state survives: one done level and music
        // off.
        Application.Quit();
        Boot();
        ToMainMenu();
        Assert.Single(ProfileManager.Instance.GetCurProfile().GetDoneLevels(0));
        Assert.False(OptionsManager.Instance.mMusicOn);
        Assert.False(Sources[0].isPlaying);
    }

    [Fact]
    public void J22_PauseSchedulesOneReminderAndResumeCancelsIt_NoneWhenNotificationsAreOff()
    {
        ToMainMenu();
        Engine.ApplicationPause(true);
        // Two pauses schedule one reminder, due more than 23 hours ahead, and resuming cancels it.
        Engine.ApplicationPause(true);
        Assert.Equal(1, NotificationServices.localNotificationCount);
        Assert.True(NotificationServices.scheduledLocalNotifications[0].fireDate > DateTime.Now.AddHours(23));
        Engine.ApplicationPause(false);
        Assert.Equal(0, NotificationServices.localNotificationCount);

        Click("Options");
        WaitFor<OptionsScreen>();
        // With notifications off, a pause schedules nothing.
        Click("NotificationCheckBox");
        Engine.ApplicationPause(true);
        Assert.Equal(0, NotificationServices.localNotificationCount);
    }

    [Fact]
    public void J23_MenuAndGameplayMusicOnTheLoopingSource_EffectsOnlyWithSoundOn()
    {
        ToMainMenu();
        AudioSource music = Sources[0];
        Assert.True(music.isPlaying);
        // Menu and gameplay play different clips on the same source.
        Assert.Equal("cat_f", music.clip.name);

        ToLevels();
        ToLevel();
        Assert.True(music.isPlaying);
        Assert.Equal("cat_gameplay_f", music.clip.name);

        Kick();
        Assert.True(SoundSystem.Instance.IsPlaying("RavelKick"));
        Assert.Contains(Sources.Skip(1), s => s.isPlaying && s.clip.name == "RavelKick");
        // The ravel hits a wall whose material has a collide sound: the engine's collision message.
        SoundSystem.Instance.mCollideSounds.Add(new SoundSystem.CollideSound { mClip = new AudioClip("Knock", 0.5f), mMaterial = new PhysicMaterial { name = "Wood" } });
        // The sound's material "Wood" matches the collider's "Wood (Instance)", so the knock
        // plays.
        Collision hit = new Collision { collider = new GameObject("wall").AddComponent<BoxCollider>() };
        hit.collider.material = new PhysicMaterial { name = "Wood (Instance)" };
        mLevel.mRavel.SendMessage("OnCollisionEnter", hit);
        Assert.Contains(Sources.Skip(1), s => s.isPlaying && s.clip.name == "Knock");
        Assert.Equal("cat_gameplay_f", music.clip.name);
        Run(0.6f);
        Assert.False(SoundSystem.Instance.IsPlaying("RavelKick"));

        OptionsManager.Instance.mSoundOn = false;
        // The ravel is stopped so it can be kicked again. The count of 2 shows the kick happened
        // even though no effect played.
        mLevel.mRavel.rigidbody.velocity = Vector3.zero;
        Frame(2);
        Kick();
        mLevel.mRavel.SendMessage("OnCollisionEnter", hit);
        Assert.Equal(2, mLevel.mManager.UsedRavels);
        Assert.False(SoundSystem.Instance.IsPlaying("RavelKick"));
        Assert.DoesNotContain(Sources, s => s.isPlaying && s != music);
    }

    [Fact]
    public void GameScreenData_MissingKeysAndWrongTypesGiveDefaults()
    {
        GameScreenData data = new GameScreenData();
        // TryGetData gives the type's default for a missing, empty or null key, and for a stored
        // value of another type.
        data.AddData("number", 5);
        Assert.Equal(5, data.TryGetData<int>("number"));
        Assert.Equal(0, data.TryGetData<int>("missing"));
        Assert.Null(data.TryGetData<string>("missing"));
        Assert.Null(data.TryGetData<string>("number"));
        Assert.False(data.TryGetData<bool>("number"));
        Assert.Equal(0, data.TryGetData<int>(""));
        Assert.Null(data.TryGetData<string>(null));
    }

    [Fact]
    public void OptionsManager_DefaultsWhenNothingIsStored()
    {
        // With nothing stored, the toggles default to on, both purchases to off and the last hint
        // time to 0.
        PlayerPrefs.DeleteAll();
        OptionsManager options = new OptionsManager();
        options.LoadOptions();
        Assert.True(options.mMusicOn && options.mSoundOn && options.mNotificationsOn);
        Assert.True(options.mSyncLeaderboards && options.mSyncAchievements);
        Assert.False(options.mTimerUnlocked || options.mLevelsOpened);
        Assert.Equal(0f, options.mLastHintUseTime);
    }
}
