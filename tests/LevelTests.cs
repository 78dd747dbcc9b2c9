/*
 * Drives the game through its level flow with clicks and simulated time, then checks screen text,
 * the stored profile and the options after each step. A test that needs earlier progress seeds it
 * through AddLevelDone and SaveProfile before it navigates, because the screens read that state
 * when they open. Leave waits until the current screen object is replaced. Dialog waits half a
 * second and reads a yes/no dialog's label. BuyTheUnlock answers the unlock offer with a store
 * success callback. Hint tests write a three-point waypoint file for level_1_1, and Dispose
 * deletes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

using Object = UnityEngine.Object;

/// <summary>
/// From the episode picker to the level result: doors and stars, the level picker, loading, the pause
/// menu, hints, results, the next episode, the final result and the purchases that unlock levels and hints.
/// </summary>
public class LevelTests : GameTest, IDisposable
{
    /// <summary>
    /// Waypoint file for level_1_1, deleted on dispose so that one test's hint points are not left
    /// for the next test.
    /// </summary>
    private const string mWaypoints = "Assets/Resources/Xml/Waypoints/level_1_1.xml";

    /// <summary>
    /// The file is removed first, and only then does the base Dispose run.
    /// </summary>
    void IDisposable.Dispose()
    {
        if (File.Exists(mWaypoints)) { File.Delete(mWaypoints); }
        Dispose();
    }

    /// <summary>
    /// Read again on every access, so it always returns whatever profile is current, even after a
    /// reset or a reboot.
    /// </summary>
    private static ProfileManager.Profile Profile { get { return ProfileManager.Instance.GetCurProfile(); } }

    /// <summary>Levels 0.._count-1 of an episode done, each with one ravel and that score.</summary>
    private static void Done(int _episode, int _count, int _score)
    {
        // Levels are numbered from 0 here, while buttons and scenes count from 1, so Done(0, 1,
        // 1600) completes level_1_1. The profile is saved once, after the loop.
        for (int i = 0; i < _count; ++i) { Profile.AddLevelDone(_episode, i, 1, _score, 60); }
        ProfileManager.Instance.SaveProfile();
    }

    /// <summary>Clicks a button that closes the current screen and waits for the next one to show.</summary>
    private void Leave<T>(string _button) where T : BaseGameScreen
    {
        // The screen instance is captured before the click, so the wait also works when T is the
        // same type, as when replay builds a new GameScreen.
        BaseGameScreen from = CurrentScreen;
        Click(_button);
        RunUntil(() => !ReferenceEquals(CurrentScreen, from));
        WaitFor<T>();
    }

    private string Dialog()
    {
        // Half a second lets a dialog open or close. A dialog counts only if it has a yes button,
        // and null lets tests prove that a dialog has gone.
        Run(0.5f);
        return OnScreen("yes") ? TextOf("label") : null;
    }

    /// <summary>Takes the unlock offer on screen; the store answers it paid.</summary>
    private void BuyTheUnlock()
    {
        Assert.Equal("Unlock all levels for N/A?", Dialog());
        Click("yes");
        // Calls the store's success callback for the levels product id directly, then waits for
        // the game to apply it.
        InAppPurchaseIOS.Instance.Success(OptionsManager.mLevelsOpenedId);
        Run(0.5f);
        Assert.True(OptionsManager.Instance.mLevelsOpened);
    }

    private static int Waypoints()
    {
        // Counts the spawned markers by their clone name: 3 while a hint shows the points from
        // WriteWaypoints, and 0 once they are hidden.
        return Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Count(t => t.gameObject.name == "waypoint(Clone)");
    }

    private static void WriteWaypoints()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(mWaypoints));
        Queue<GameObject> points = new Queue<GameObject>();
        // Three points at z = 1, 2 and 3 are saved for level_1_1, so a shown hint produces three
        // markers.
        for (int i = 1; i <= 3; ++i)
        {
            GameObject point = new GameObject("point");
            point.transform.position = new Vector3(1f, 1f, i);
            points.Enqueue(point);
        }
        WaypointManager.SaveWaypoints(points, "level_1_1");
    }

    private static float HintUsedAgo(double _seconds)
    {
        // Turns "used _seconds ago" into the stored hint time, which is seconds since a fixed
        // epoch. A negative argument lies in the future, so HintUsedAgo(60)..HintUsedAgo(-60)
        // brackets now by a minute on each side.
        return (float)((DateTime.Now - new DateTime(2012, 1, 1)).TotalSeconds - _seconds);
    }

    [Fact]
    public void J09_EpisodePickerOpensAnOpenDoorOffersTheUnlockForAClosedOneAndGoesBack()
    {
        // One level at 1600 earns 3 stars. That opens door 1, but door 2 needs 15.
        Done(0, 1, 1600);
        bool[] closed = ToEpisodes();
        Assert.Equal(new[] { false, true }, closed.Take(2));
        Assert.Equal("3", TextOf("Stars"));
        // Room 0 is the start screen, and episode rooms count from 1.
        Assert.Equal(1, mMainMenu.mCurRoomNum);

        TapDoor();
        WaitFor<LevelsScreen>();
        Click("back");
        WaitFor<EpisodeScreen>();

        // Right moves to the second door. A closed door offers stars first, while the unlock
        // button offers the purchase.
        Click("Right");
        TapDoor();
        Assert.Equal(2, mMainMenu.mCurRoomNum);
        Assert.StartsWith("You don't have enough stars", Dialog());
        Click("no");
        // Null means the offer closed and the episode screen stayed.
        Assert.Null(Dialog());
        Assert.NotNull(Current<EpisodeScreen>());

        Click("unlock");
        Assert.Equal("Unlock all levels for N/A?", Dialog());
        Click("no");
        Run(0.5f);
        Click("back");
        WaitFor<StartScreen>();
        Assert.Equal(0, mMainMenu.mCurRoomNum);
    }

    [Fact]
    public void J10_LevelPickerShowsStarsOpensTheNextLevelOffersTheUnlockForLaterOnesAndGoesBack()
    {
        // 1600 gives three stars and 500 gives one, four in all. star1 is drawn for both levels,
        // star2 and star3 only for level 1.
        Profile.AddLevelDone(0, 0, 1, 1600, 60);
        Profile.AddLevelDone(0, 1, 5, 500, 60);
        ProfileManager.Instance.SaveProfile();
        // A button slot past the episode's levels is hidden.
        ((GameObject)Resources.Load("Prefabs/GUI/Screens/LevelsScreen")).transform.Find("levels/level10").name = "level11";
        ToLevels();
        Assert.False(OnScreen("level11"));
        Assert.Equal("4", TextOf("Stars"));
        Assert.Equal(2, Drawn("star1").Length);
        Assert.Single(Drawn("star2"));
        Assert.Single(Drawn("star3"));

        // With levels 1 and 2 done, level 3 is the next open one, so level 4 offers the unlock.
        Click("level4");
        Assert.Equal("Unlock all levels for N/A?", Dialog());
        Click("no");
        Run(0.5f);
        Click("back");
        WaitFor<EpisodeScreen>();
        TapDoor();
        WaitFor<LevelsScreen>();
        ToLevel("level3");
        Assert.Equal("level_1_3", Application.loadedLevelName);
    }

    [Fact]
    public void J11_LoadingShowsItsProgressAndReplayReloadsTheLevel()
    {
        ToLevels();
        Click("level1");
        List<string> texts = new List<string>();
        RunUntil(() =>
        {
            // Labels are collected every frame until the game screen exists. The first one shows
            // the starting progress, and a 50–99% value proves that progress moved.
            texts.AddRange(Drawn().Where(d => d.kind == "label" && d.text.Contains("oading")).Select(d => d.text));
            return Current<GameScreen>() != null;
        });
        Assert.Equal("Loading 0%", texts.First());
        Assert.Contains(texts, t => Regex.IsMatch(t, "^Loading [5-9][0-9]%$"));
        Assert.DoesNotContain(texts, t => t.StartsWith("Reloading"));

        WaitFor<GameScreen>();
        Win(2);
        Click("replay");
        texts.Clear();
        RunUntil(() =>
        {
            texts.AddRange(Drawn().Where(d => d.kind == "label" && d.text.Contains("oading")).Select(d => d.text));
            return Current<GameScreen>() != null;
        });
        Assert.NotEmpty(texts);
        // Replay goes through loading again, but every label must read "Reloading".
        Assert.All(texts, t => Assert.StartsWith("Reloading ", t));
        WaitFor<GameScreen>();
        Assert.Equal("level_1_1", Application.loadedLevelName);
        // The reload gives a fresh level: no ravels used and the ravel not caught.
        Assert.Equal(0, mLevel.mManager.UsedRavels);
        Assert.False(mLevel.mRavel.IsCatched);
    }

    [Fact]
    public void J13_PauseMenuFreezesTimeResumesRestartsReplaysSkipsSelectsAndQuits()
    {
        ToLevels();
        ToLevel();
        Click("Menu");
        Run(0.5f);
        // The menu pauses by setting timeScale to 0, and resume sets it back to 1.
        Assert.Equal(0f, Time.timeScale);
        Click("resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(OnScreen("resume"));

        GameScreen screen = Current<GameScreen>();
        Kick();
        Click("Menu");
        Run(0.5f);
        // restart puts the ravel back at its start on the same screen, but keeps the used count of
        // 1 from the kick.
        Click("restart");
        Assert.False(mLevel.mRavel.IsKicked);
        Assert.Equal(new Vector3(0f, 0.5f, 0f), mLevel.mRavel.transform.position);
        Assert.Equal(1, mLevel.mManager.UsedRavels);
        Assert.Same(screen, Current<GameScreen>());

        // replay instead builds a new GameScreen and clears the count.
        Leave<GameScreen>("replay");
        Assert.NotSame(screen, Current<GameScreen>());
        Assert.Equal(0, mLevel.mManager.UsedRavels);
        Assert.Equal(1f, Time.timeScale);

        Click("Menu");
        Run(0.5f);
        Leave<GameScreen>("skip");
        Assert.Equal("level_1_2", Application.loadedLevelName);

        Click("Menu");
        Run(0.5f);
        Click("levelSelect");
        WaitFor<LevelsScreen>();
        ToLevel();
        Click("Menu");
        Run(0.5f);
        Click("quit");
        WaitFor<StartScreen>();
        Assert.Equal("main_menu", Application.loadedLevelName);
        // Quitting from the paused menu leaves time running.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void J14_FreeHintAfterConfirmingShowsTheWaypointsTheButtonHidesThemThenTheOfferComes()
    {
        // Written before the level is entered, so the hint has points to show.
        WriteWaypoints();
        ToLevels();
        ToLevel();
        Click("hint");
        Assert.Equal("You can request a hint for free once per hour. Use it now?", Dialog());
        Click("yes");
        Run(1f);
        Assert.Equal(3, Waypoints());
        // The stored use time lies within a minute of now.
        Assert.InRange(OptionsManager.Instance.mLastHintUseTime, HintUsedAgo(60), HintUsedAgo(-60));

        Click("hint");
        // The second press hides the markers without a dialog, and one frame is enough.
        Frame();
        Assert.Equal(0, Waypoints());

        Click("Menu");
        Run(0.5f);
        Leave<GameScreen>("replay");
        Click("hint");
        // The hour still runs after a replay, so the hint opens the wait dialog instead, and
        // declining it shows no points.
        Assert.StartsWith("Your next hint will be available in ", Dialog());
        Click("no");
        Run(1f);
        Assert.Equal(0, Waypoints());
    }

    [Fact]
    public void J15_LevelResultCountsUpTheScoreShowsStarsAndTheRecordAndGoesToLevelsOrNext()
    {
        ToLevels();
        ToLevel();
        // Three ravels give a ball score of (21 - 3) * 60 = 1080.
        Win(3);
        Assert.Equal("3", TextOf("ballResult"));
        Assert.Equal("1080", TextOf("ballScore"));
        int score = Profile.GetDoneLevels(0)[0].mScore;
        // Just after the win the total is still counting up, so it lies between 1 and the stored
        // score.
        Assert.InRange(int.Parse(TextOf("resultScore")), 1, score - 1);
        Assert.False(OnScreen("newRecord"));
        // After two seconds the count has reached the stored score. 100 + 1080 + (300 - seconds)
        // is about 1480, which is two stars, so star3 stays off.
        Run(2f);
        Assert.Equal(score.ToString(), TextOf("resultScore"));
        Assert.True(OnScreen("star1") && OnScreen("star2"));
        Assert.False(OnScreen("star3"));
        Assert.True(OnScreen("newRecord"));

        Click("levelsSelect");
        WaitFor<LevelsScreen>();
        ToLevel();
        // One ravel gives 100 + 1200 + 300 - seconds, at least 1540 within 60 s. That means three
        // stars, and it beats the earlier score, so it is a new record.
        Win(1);
        Run(2f);
        Assert.True(OnScreen("star3") && OnScreen("newRecord"));
        Click("next");
        WaitFor<GameScreen>();
        Assert.Equal("level_1_2", Application.loadedLevelName);
    }

    [Fact]
    public void J15_CompletionDialogsComeOnceWhenEveryLevelIsDoneAndOnceWhenEveryOneHasThreeStars()
    {
        // Five episodes of ten levels are all done at 1600 except episode 0 level 0. Winning that
        // level completes everything.
        for (int e = 0; e < 5; ++e) { for (int i = 0; i < 10; ++i) { if (e + i > 0) { Profile.AddLevelDone(e, i, 1, 1600, 60); } } }
        ProfileManager.Instance.SaveProfile();
        ToLevels();
        ToLevel();
        // Three ravels fall short of three stars, so only the completion dialog shows. The
        // one-ravel replay then brings the perfection dialog.
        Win(3);
        Assert.StartsWith("You have completed all the available levels!", TextOf("label"));
        Click("ok");
        Run(0.5f);
        Click("replay");
        WaitFor<GameScreen>();
        Win(1);
        Assert.StartsWith("You have perfected every level!", TextOf("label"));
        Click("ok");
        Run(0.5f);
        Click("replay");
        WaitFor<GameScreen>();
        // A third win shows neither dialog, because each one comes only once.
        Win(1);
        Assert.False(OnScreen("ok"));
    }

    [Theory]
    [InlineData(0, 1600, 1)]
    [InlineData(0, 500, 0)]
    [InlineData(4, 1600, 4)]
    public void J16_NextAfterTheLastLevelGoesToTheNextEpisodeOnlyWithEnoughStars(int _episode, int _score, int _expected)
    {
        // Earlier episodes get five three-star levels each, 15 stars apiece. This episode gets
        // nine levels, so level10 is the one left to play.
        for (int e = 0; e < _episode; ++e) { Done(e, 5, 1600); }
        Done(_episode, 9, _score);
        // Sets the door the episode picker starts at, so TapDoor opens this episode.
        Profile.mLastEpisode = _episode;
        ProfileManager.Instance.SaveProfile();
        ToEpisodes();
        TapDoor();
        WaitFor<LevelsScreen>();
        ToLevel("level10");
        Win(1);
        Click("next");
        WaitFor<EpisodeScreen>();
        RunUntil(mMainMenu.IsStay);
        // The room is the episode index + 1. Row (0, 1600) has 27 + 3 stars, enough for door 2's
        // 15. Row (0, 500) has 9 + 3 = 12, so it stays in room 1.
        Assert.Equal(_expected + 1, mMainMenu.mCurRoomNum);
        TapDoor();
        WaitFor<LevelsScreen>();
        ToLevel();
        Assert.Equal(string.Format("level_{0}_1", _expected + 1), Application.loadedLevelName);
    }

    [Fact]
    public void J17_FinalResultCountsUpToTheProfileTotalThenNextGoesToTheMainMenu()
    {
        // 1600 + 500 is the profile total of 2100 that the final screen counts up to.
        Profile.AddLevelDone(0, 0, 1, 1600, 60);
        Profile.AddLevelDone(1, 0, 5, 500, 60);
        ToMainMenu();
        mCore.ShowScreen<FinalResultScreen>(new GameScreenData());
        WaitFor<FinalResultScreen>();
        Click("next");
        // next does nothing while the count runs, so after 1 s the screen is still there.
        Run(1f);
        Assert.NotNull(Current<FinalResultScreen>());
        Run(3.5f);
        // At 4.5 s the count is under way, and at 6.5 s it has reached 2100.
        Assert.InRange(int.Parse(TextOf("finalScore")), 1, 2099);
        Run(2f);
        Assert.Equal("2100", TextOf("finalScore"));
        Click("next");
        WaitFor<StartScreen>();
        Assert.Equal("main_menu", Application.loadedLevelName);
    }

    [Fact]
    public void J20_LevelsUnlockBoughtAtTheLevelPickerOpensThemAndTheStoresFailureFreesTheScreen()
    {
        ToLevels();
        // The first offer gets no store answer. After yes nothing opens and no connecting text
        // stays, so the picker is usable again.
        Click("level5");
        Assert.NotNull(Dialog());
        Click("yes");
        Run(0.5f);
        Assert.False(OptionsManager.Instance.mLevelsOpened);
        Assert.DoesNotContain(Drawn(), d => d.text == "Connecting to the App Store...");
        Click("level5");
        BuyTheUnlock();
        ToLevel("level5");
        Assert.Equal("level_1_5", Application.loadedLevelName);
    }

    [Fact]
    public void J20_LevelsUnlockBoughtAtTheEpisodePickerOpensEveryDoor()
    {
        Done(0, 1, 1600);
        ToEpisodes();
        Click("unlock");
        BuyTheUnlock();
        // Every door's closed marker is switched off.
        Assert.All(mMainMenu.mDoors, d => Assert.False(d.GetComponent<EpisodeDoor>().mClosed.activeSelf));
        Assert.False(OnScreen("unlock"));
    }

    [Fact]
    public void J20_InstantHintsBoughtFromTheHintOfferLiftTheHourlyWait()
    {
        WriteWaypoints();
        ToLevels();
        ToLevel();
        // The hint was just used, so the wait dialog opens. Buying the timer product lifts the
        // wait but shows no points by itself.
        OptionsManager.Instance.mLastHintUseTime = HintUsedAgo(0);
        Click("hint");
        Assert.StartsWith("Your next hint will be available in ", Dialog());
        Click("yes");
        InAppPurchaseIOS.Instance.Success(OptionsManager.mTimerUnlockedId);
        Run(0.5f);
        Assert.True(OptionsManager.Instance.mTimerUnlocked);
        Assert.Equal(0, Waypoints());

        Click("hint");
        // Once instant hints are bought, the hint shows its points without a dialog.
        Assert.Null(Dialog());
        Run(1f);
        Assert.Equal(3, Waypoints());
    }

    [Theory]
    [InlineData(3, 1)]
    [InlineData(12, 0)]
    [InlineData(22, 0)]
    public void LevelScoreIsBallAndTimeBonusAndGivesItsStars(int _ravels, int _waitSeconds)
    {
        ToLevels();
        ToLevel();
        // Real time passes for the level timer, 1.1 s for each wanted second, so the whole seconds
        // are reached.
        System.Threading.Thread.Sleep(_waitSeconds * 1100);
        Win(_ravels);
        Run(2f);
        // Score is 100 + (21 - ravels) * 60 + (300 - seconds). With 3 ravels and 1 s, that is 100
        // + 1080 + 299 = 1479, two stars. 12 ravels give about 940, one star. 22 ravels give 0
        // ball bonus and about 400, no star.
        int ballBonus = Math.Max(0, (21 - _ravels) * 60);
        // The elapsed seconds are taken from the "(N s)" part of the time label.
        int seconds = int.Parse(Regex.Match(TextOf("resultTime"), @"\((\d+) s\)").Groups[1].Value);
        Assert.InRange(seconds, _waitSeconds, _waitSeconds + 2);
        Assert.Equal(ballBonus.ToString(), TextOf("ballScore"));
        Assert.Equal((300 - seconds).ToString(), TextOf("timeScore"));
        int score = 100 + ballBonus + 300 - seconds;
        Assert.Equal(score.ToString(), TextOf("resultScore"));
        Assert.Equal(score, Profile.GetDoneLevels(0)[0].mScore);
        int stars = score >= 1540 ? 3 : score >= 1000 ? 2 : score >= 460 ? 1 : 0;
        Assert.Equal(stars, new[] { "star1", "star2", "star3" }.Count(OnScreen));
    }

    [Fact]
    public void ALevelResultReplacesAZeroRavelOneOrALowerScoreAndOnlyThenIsANewRecord()
    {
        // The stored result has zero ravels, so a 3-ravel win replaces it even though the old 1650
        // is higher than what that win can score.
        Profile.AddLevelDone(0, 0, 0, 1650, 60);
        ProfileManager.Instance.SaveProfile();
        ToLevels();
        ToLevel();
        Win(3);
        Run(2f);
        Assert.True(OnScreen("newRecord"));
        ProfileManager.LevelResult stored = Profile.GetDoneLevels(0).Single();
        Assert.Equal(3, stored.mRavelsCount);
        Assert.Equal(stored.mScore, Profile.CurScores);
        int best = stored.mScore;

        Click("replay");
        WaitFor<GameScreen>();
        // Five ravels score lower, so the stored result stays and there is no record.
        Win(5);
        Run(2f);
        Assert.False(OnScreen("newRecord"));
        Assert.Equal(3, Profile.GetDoneLevels(0).Single().mRavelsCount);
        Assert.Equal(best, Profile.CurScores);

        Click("replay");
        WaitFor<GameScreen>();
        Win(1);
        Run(2f);
        Assert.True(OnScreen("newRecord"));
        stored = Profile.GetDoneLevels(0).Single();
        Assert.Equal(1, stored.mRavelsCount);
        Assert.Equal(stored.mScore, Profile.CurScores);
        Assert.Equal(60, stored.mSeconds);
    }

    [Theory]
    [InlineData(14, false, 1)]
    [InlineData(15, false, 2)]
    [InlineData(1, true, 5)]
    public void EpisodeDoorsOpenOnTheirStarsOrTheUnlock(int _stars, bool _bought, int _open)
    {
        // _stars / 3 levels are done at three stars, plus one partial level: 1000 for two stars,
        // 500 for one. So 14 = 4 * 3 + 2 opens only door 1, and 15 opens door 2.
        Done(0, _stars / 3, 1600);
        if (_stars % 3 > 0) { Profile.AddLevelDone(0, 9, 1, _stars % 3 == 2 ? 1000 : 500, 60); }
        OptionsManager.Instance.mLevelsOpened = _bought;
        bool[] closed = ToEpisodes();
        Assert.Equal(Enumerable.Range(0, 5).Select(i => i >= _open), closed.Take(5));
        // Stars each door needs, in door order.
        Assert.Equal(new[] { 0, 15, 35, 55, 80 }, mMainMenu.mDoors.Take(5).Select(d => d.GetComponent<EpisodeDoor>().mStarsNeed));
        Assert.Equal(!_bought, OnScreen("unlock"));

        Click("Right");
        TapDoor();
        // The second door opens if it is unlocked, and otherwise offers stars.
        if (_open > 1) { WaitFor<LevelsScreen>(); }
        else { Assert.StartsWith("You don't have enough stars", Dialog()); }
    }

    [Theory]
    [InlineData(false, "level4", "level5")]
    [InlineData(true, "level10", null)]
    public void LevelPickerOpensAHighestLevelWithoutRavelsButNotTheOneAfterOrAllOnceBought(bool _bought, string _open, string _locked)
    {
        // Without the unlock, levels 1 and 4 are done, level 4 with zero ravels. Level 4 opens,
        // but level 5 after it stays locked.
        if (_bought) { OptionsManager.Instance.mLevelsOpened = true; }
        else { Profile.AddLevelDone(0, 0, 1, 1600, 60); Profile.AddLevelDone(0, 3, 0, 1600, 60); }
        ProfileManager.Instance.SaveProfile();
        ToLevels();
        if (_locked != null)
        {
            Click(_locked);
            Assert.Equal("Unlock all levels for N/A?", Dialog());
            Click("no");
            Run(0.5f);
        }
        ToLevel(_open);
        // A "levelN" button loads scene level_1_N.
        Assert.Equal("level_1_" + _open.Substring(5), Application.loadedLevelName);
    }

    [Fact]
    public void HintWithinTheHourOffersInstantHintsWithTheTimeLeftUnlessTheyAreBought()
    {
        WriteWaypoints();
        ToLevels();
        ToLevel();
        // 1800 s ago leaves about 30 minutes, shown as 29 or 30 min depending on the seconds that
        // pass. 3560 s ago leaves 40 s, shown in seconds only.
        OptionsManager.Instance.mLastHintUseTime = HintUsedAgo(1800);
        Click("hint");
        Assert.Matches(@"^Your next hint will be available in (29|30) min \d+ sec\.", Dialog());
        Click("no");
        Run(0.5f);
        OptionsManager.Instance.mLastHintUseTime = HintUsedAgo(3560);
        Click("hint");
        Assert.Matches(@"^Your next hint will be available in \d+ sec\.", Dialog());
        Click("no");
        Run(0.5f);
        Assert.Equal(0, Waypoints());
    }
}
