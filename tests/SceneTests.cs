/*
 * The tests build a scene's gadgets in code, either in an OnLoad callback as the scene loads or
 * directly on the running level. They then drive them with taps, clicks, raw mouse events and
 * fixed frame steps, and assert on transforms, animation state, PlayerPrefs and what Social
 * recorded. ScreenOf turns world points into input pixels so taps land on 3D objects, and Thing
 * makes positioned, optionally collidable objects. Offline switches reachability so reports wait
 * until a resume or restart. Several tests call PlayerPrefs.Save and then Boot to check what
 * survives a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Achievements, leaderboards, the level list and waypoints, the main menu's kitten and rooms, the
/// level gadgets, and the rules they rest on. Gadgets a scene would hold are added when the engine loads it.</summary>
public class SceneTests : GameTest
{
    private const string mHall = "com.example.game.score_hall", mTotal = "com.example.game.totalscore";

    /// <summary>Where a world point shows through the main camera, in input pixels (y up).</summary>
    private static Vector2 ScreenOf(Vector3 _point)
    {
        Camera cam = Camera.main;
        Transform t = cam.transform;
        Vector3 v = _point - t.position;
        // z is the depth along the camera's forward axis and tan is the tangent of half the
        // vertical field of view. The point must be in front of the camera: at z = 0 the division
        // gives infinity, and points behind it come out mirrored.
        float z = Vector3.Dot(v, t.forward), tan = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // Each axis is scaled into -1..1 across the view and then into pixels. With a 60 degree
        // field of view (tan ≈ 0.577), a point 10 ahead and 5.77 up maps to y = 2 · height / 2 =
        // Screen.height, and a point on the forward axis maps to the screen centre.
        return new Vector2((Vector3.Dot(v, t.right) / (z * tan * cam.aspect) + 1f) * Screen.width / 2f,
                           (Vector3.Dot(v, t.up) / (z * tan) + 1f) * Screen.height / 2f);
    }

    private static GameObject Thing(string _name, Transform _parent, Vector3 _position, bool _collider = false)
    {
        GameObject go = new GameObject(_name);
        // The position is set after parenting, so _position is in world space whatever the
        // parent's transform is.
        go.transform.parent = _parent;
        go.transform.position = _position;
        // Objects the tests tap are made with a collider, and the others are made without one.
        if (_collider) { go.AddComponent<BoxCollider>(); }
        return go;
    }

    private static string[] GameCenterAchievements()
    {
        string[] ids = null;
        // The ids are sorted so comparisons don't depend on the order Social reports them in. The
        // result is only filled if the callback runs before LoadAchievements returns; otherwise
        // null is returned.
        Social.LoadAchievements(a => ids = a.Select(x => x.id).OrderBy(x => x).ToArray());
        return ids;
    }

    private void Offline(bool _offline)
    {
        // True means no reachability and false means a local-network connection, which is the
        // switch the achievement and leaderboard tests flip.
        Application.internetReachability = _offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    [Fact]
    public void J18_AnAchievementPopsUpAndReachesGameCenterOnResumeWhenItWasAway()
    {
        ToMainMenu();
        // While offline, the Credits achievement still pops up, but nothing reaches Game Center
        // until the resume below.
        Offline(true);
        Click("Credits");
        RunUntil(() => OnScreen("AchievementName"));
        Assert.Equal("Curiosity is Harmless", TextOf("AchievementName"));
        Assert.Empty(GameCenterAchievements());
        // After 1.5 seconds the pop-up has gone.
        Run(1.5f);
        Assert.False(OnScreen("AchievementName"));

        Offline(false);
        // Resuming while back online sends the id that was held back.
        Engine.ApplicationPause(false);
        Assert.Equal(new[] { AchievementManager.LOOK_TO_CREDITS }, GameCenterAchievements());
    }

    [Fact]
    public void J19_ANewRecordGoesToTheLeaderboardsOrWaitsForGameCenterToComeBack()
    {
        ToLevels();
        ToLevel();
        Win(2);
        int first = ProfileManager.Instance.GetCurProfile().CurScores;
        // A first win is a record, so the same score goes to both the hall and the total
        // leaderboard, in that order.
        Assert.Equal(new[] { (mHall, (long)first), (mTotal, (long)first) }, Social.ReportedScores.Select(p => (p.Key, p.Value)));

        // The list is cleared so the offline win below can be shown to report nothing.
        Social.ReportedScores.Clear();
        Offline(true);
        Click("replay");
        WaitFor<GameScreen>();
        Win(1);
        int record = ProfileManager.Instance.GetCurProfile().CurScores;
        // The replay, won with Win(1), must beat the first score, so it is a new record that has
        // to wait while offline.
        Assert.True(record > first);
        Assert.Empty(Social.ReportedScores);

        Offline(false);
        Engine.ApplicationPause(false);
        // Resuming online sends the waiting record to both boards.
        Assert.Equal(new[] { (mHall, (long)record), (mTotal, (long)record) }, Social.ReportedScores.Select(p => (p.Key, p.Value)));
    }

    [Fact]
    public void J24_TheLevelListComesFromXmlAndACaughtRunsWaypointsAreSavedAndLoaded()
    {
        LevelsSet set = LevelSetParser.GetLevelSet("Xml/Levels");
        // The XML defines five episodes of ten levels each.
        Assert.Equal(new[] { 10, 10, 10, 10, 10 }, set.Episodes.Select(e => e.Levels.Count));
        // Levels link to their successor: the second level of the second episode points on to
        // level_2_3. The last level of the last episode has no next level.
        Assert.Equal("level_2_3", set.Episodes[1].Levels[1].NextLevel.SceneId);
        Assert.Null(set.Episodes[4].Levels[9].NextLevel);

        ToLevels();
        Assert.All(Enumerable.Range(1, 10), i => Assert.True(OnScreen("level" + i)));
        ToLevel();
        Assert.Equal("level_1_1", Application.loadedLevelName);

        // Recording writes this file, and the finally block deletes it so no run leaves it behind
        // for the next.
        string file = "Assets/Resources/Xml/Waypoints/level_1_1.xml";
        try
        {
            mLevel.mRavel.mRecordWaypoints = true;
            Kick();
            // Moving the ravel after the kick adds a second waypoint, so the saved list holds the
            // start point followed by this position.
            mLevel.mRavel.transform.position = new Vector3(-1.5f, 0.5f, 2f);
            Frame();
            Catch();
            Assert.True(File.Exists(file));
            Assert.Equal(new[] { new Vector3(0f, 0.5f, 0f), new Vector3(-1.5f, 0.5f, 2f) }, WaypointManager.LoadWaypoints("level_1_1"));
        }
        finally
        {
            if (File.Exists(file)) { File.Delete(file); }
        }
    }

    [Fact]
    public void J25_MenuKittenAndRoomsAnimateAndPushingTheCatInAllThreePlacesMakesAHappyKitty()
    {
        Animation[] rooms = new Animation[2];
        AnimationManager levelCat = null;
        GameObject menuKitten = null;
        int kittenTouched = 0;
        OnLoad("main_menu", () =>
        {
            for (int i = 0; i < 2; ++i)
            {
                // Each lamp hangs under room object i + 1 and gets begin, stay and end clip names
                // matching its clips. Each is registered under room id room1 or room2.
                rooms[i] = Anim(Thing("lamp", mMainMenu.mRoomObjects[i + 1].transform, Vector3.zero), "begin:0.5", "stay:1:Loop", "end:0.5");
                MainMenuManager.RoomObjectAnimSet set = new MainMenuManager.RoomObjectAnimSet { mSubAnimSets = new List<MainMenuManager.RoomAnimSet>(), mBeginAnim = "begin", mStayAnim = "stay", mEndAnim = "end" };
                MainMenuManager.RoomAnimSet lamp = new MainMenuManager.RoomAnimSet { mTargetObject = rooms[i].gameObject, mObjectAnimSets = new List<MainMenuManager.RoomObjectAnimSet> { set } };
                mMainMenu.mRoomAnims.Add(new MainMenuManager.RoomAnims { mRoomId = "room" + (i + 1), mAnimSets = new List<MainMenuManager.RoomAnimSet> { lamp } });
            }
            menuKitten = mMainMenu.mKittenMainMenu.gameObject;
            Cat(menuKitten, AchievementManager.CatPosition.MAIN_MENU, menuKitten.collider);
            // The counter shows later that only the main-menu tap fires this kitten's event.
            mMainMenu.mKittenMainMenu.mOnKittenMainMenu += () => ++kittenTouched;
        });
        OnLoad("level_", () =>
        {
            GameObject anim = Thing("kittenAnim", mLevel.mKitten.transform, mLevel.mKitten.transform.position);
            Anim(anim, "sleep:2:Loop");
            levelCat = Cat(anim, AchievementManager.CatPosition.GAME, mLevel.mKitten.collider, Clip("sleep", AnimationManager.State.IDLE));
        });

        ToMainMenu();
        Tap(ScreenOf(menuKitten.transform.position));
        Assert.Equal(1, kittenTouched);
        // Letting the menu animate for 2.5 s must print no exception.
        Assert.DoesNotContain("Exception", Printed(() => Run(2.5f)));

        Click("Play");
        RunUntil(() => Current<ComicsScreen>() != null);
        Tap(mCentre);
        WaitFor<EpisodeScreen>();
        Run(1f);
        // After a second in the first room, its lamp is in its stay loop. Right switches it to
        // end, and after the move the second room's lamp loops.
        Assert.True(rooms[0].IsPlaying("stay"));
        Click("Right");
        Assert.True(rooms[0].IsPlaying("end"));
        Run(1.5f);
        Assert.Equal(2, mMainMenu.mCurRoomNum);
        Assert.True(rooms[1].IsPlaying("stay"));
        Click("Left");
        Run(1.5f);

        // The offset is turned by 60 degrees, the yaw the menu camera has in room 1, so the kitten
        // stands where that view can tap it.
        GameObject roomKitten = Thing("roomKitten", mMainMenu.mRoomObjects[1].transform, Quaternion.Euler(0f, 60f, 0f) * new Vector3(-3f, 0f, 8f), true);
        Cat(roomKitten, AchievementManager.CatPosition.EPISODE_SCREEN, roomKitten.collider);
        Frame();
        Tap(ScreenOf(roomKitten.transform.position));
        // This is the progress after the menu and episode-screen pushes. The level push below
        // completes the set and brings up Happy Kitty.
        Assert.Equal(5, PlayerPrefs.GetInt("kitty_progress"));

        Tap(mCentre);
        WaitFor<LevelsScreen>();
        ToLevel();
        Assert.True(levelCat.GetComponent<Animation>().IsPlaying("sleep"));
        Tap(ScreenOf(mLevel.mKitten.transform.position));
        RunUntil(() => OnScreen("AchievementName"));
        Assert.Equal("Happy Kitty", TextOf("AchievementName"));
        // The count is still 1: the room and level taps don't fire the main-menu kitten's event.
        Assert.Equal(1, kittenTouched);
    }

    [Fact]
    public void J26_ASwitcherTapTogglesItWithSoundAndAReplayRestoresIt()
    {
        Switchable lamp = null;
        OnLoad("level_", () =>
        {
            GameObject go = Thing("lamp", mLevel.mManager.transform, new Vector3(-4f, 0.5f, 2f), true);
            // The hum source is what the lamp plays while it is on.
            go.AddComponent<AudioSource>().clip = new AudioClip("hum", 1f);
            go.AddComponent<SoundPlayer>();
            lamp = go.AddComponent<Switchable>();
            lamp.mClickAnimation = Anim(go, "Click:0.3");
            go.AddComponent<Switcher>();
        });
        ToLevels();
        ToLevel();
        AudioSource hum = lamp.GetComponent<AudioSource>();
        Vector2 at = ScreenOf(lamp.transform.position);

        // The lamp starts on, so the first tap turns it off with the TurnOff sound and the click
        // clip.
        Tap(at);
        Assert.False(lamp.mCurState);
        Assert.True(SoundSystem.Instance.IsPlaying("TurnOff"));
        Assert.True(lamp.mClickAnimation.IsPlaying("Click"));
        Run(1f);
        Tap(at);
        // Turning it on starts the hum, looped.
        Assert.True(lamp.mCurState && hum.isPlaying && hum.loop);
        Assert.True(SoundSystem.Instance.IsPlaying("TurnOn"));
        Tap(at);
        Assert.False(lamp.mCurState || hum.isPlaying);

        Click("Menu");
        Run(1f);
        Click("replay");
        // Replaying restores the on state and the hum, although the lamp was left off.
        Assert.True(lamp.mCurState && hum.isPlaying);
    }

    [Fact]
    public void J26_TutorialHintsRunTheirHandsAndHideOnTheFirstTouch()
    {
        ToLevels();
        ToLevel();
        Transform level = mLevel.mManager.transform;
        GameObject button = Thing("button", level, new Vector3(-4f, 0.5f, 2f), true);
        Switchable element = button.AddComponent<Switchable>();
        element.mClickAnimation = Anim(button, "ObjectGlowSlave:1");
        Switcher switcher = button.AddComponent<Switcher>();

        // These objects are added to a level that is already running.
        Tutorial_1_1 t11 = Thing("t11", level, Vector3.zero).AddComponent<Tutorial_1_1>();
        t11.mHandAnimation = Anim(t11.gameObject, "HandTutor1", "QueuedAlpha");
        Tutorial_1_7 t17 = Thing("t17", level, Vector3.zero).AddComponent<Tutorial_1_7>();
        t17.mHandAnimation = Anim(t17.gameObject, "Take 001:5");
        t17.mFirst = Thing("slipper1", level, Vector3.zero).AddComponent<SlipperMaster>();
        t17.mSecond = Thing("slipper2", level, Vector3.zero).AddComponent<SlipperMaster>();
        Animation slipper1 = Anim(t17.mFirst.gameObject, "press"), slipper2 = Anim(t17.mSecond.gameObject, "press");
        Tutorial_1_8 t18 = Thing("t18", level, Vector3.zero).AddComponent<Tutorial_1_8>();
        t18.mToManaged = switcher;
        Tutorial_2_10 t210 = Thing("t210", level, Vector3.zero).AddComponent<Tutorial_2_10>();
        t210.mHandAnimation = Anim(t210.gameObject, "hand:0.5");
        Tutorial_4_1 t41 = Thing("t41", level, Vector3.zero).AddComponent<Tutorial_4_1>();
        t41.mHandAnimation = Anim(t41.gameObject, "Take 001:5");
        t41.mElement = element;

        Run(0.5f);
        // Half a second in, the 1_1, 1_7 and 4_1 hands run, only the first slipper is pressed, and
        // 4_1's element glows.
        Assert.True(t11.mHandAnimation.IsPlaying("HandTutor1") && t17.mHandAnimation.isPlaying && t41.mHandAnimation.isPlaying);
        Assert.True(slipper1.isPlaying && !slipper2.isPlaying);
        Assert.True(element.mClickAnimation.IsPlaying("ObjectGlowSlave"));
        Run(2f);
        // By 2.5 s the second slipper and the 2_10 hand have started as well.
        Assert.True(slipper2.isPlaying && t210.mHandAnimation.isPlaying);

        Tap(ScreenOf(button.transform.position));
        // The first touch of a switcher hides the 1_7, 1_8, 2_10 and 4_1 hints.
        Assert.False(t17.gameObject.active || t18.gameObject.active || t210.gameObject.active || t41.gameObject.active);
        // Hint 1_1 is not hidden: its hand clip is set to play once and QueuedAlpha follows it.
        Assert.Equal(WrapMode.Once, t11.mHandAnimation["HandTutor1"].wrapMode);
        Assert.True(t11.mHandAnimation.IsPlaying("QueuedAlpha"));
    }

    [Fact]
    public void J26_LevelPropsFreezeFollowTheirTargetRescaleTheirTextureAndDrawTheFingerLine()
    {
        GameObject frozen = Thing("frozen", null, new Vector3(1f, 2f, 3f));
        // Only the position is locked here.
        frozen.AddComponent<Freezer>().mLockPos = true;
        Transform target = Thing("target", null, Vector3.zero).transform;
        ShadowProjection shadow = Thing("shadow", null, Vector3.zero).AddComponent<ShadowProjection>();
        shadow.m_Target = target;
        GameObject lost = Thing("lostShadow", null, Vector3.zero);
        lost.AddComponent<ShadowProjection>();
        MeshRenderer wall = Thing("wall", null, Vector3.zero).AddComponent<MeshRenderer>();
        GameObject tiles = Thing("tiles", null, Vector3.zero);
        tiles.transform.localScale = new Vector3(2f, 3f, 1f);
        UvCorrection uv = tiles.AddComponent<UvCorrection>();
        uv.m_Target = wall;
        uv.m_WeightX = 0.5f;
        uv.m_WeightY = 2f;
        TestFinger finger = Thing("finger", null, Vector3.zero).AddComponent<TestFinger>();
        finger.m_lineRenderer = finger.gameObject.AddComponent<LineRenderer>();
        finger.m_Ravel = Thing("ravel", null, new Vector3(0f, 0.5f, 0f)).transform;
        finger.m_Target = target;

        Frame();
        frozen.transform.position = new Vector3(5f, 5f, 5f);
        frozen.transform.eulerAngles = new Vector3(0f, 90f, 0f);
        target.position = new Vector3(4f, 0f, -2f);
        Frame();
        // The position is pulled back to (1, 2, 3) while the 90 degree turn stays.
        Assert.Equal(new Vector3(1f, 2f, 3f), frozen.transform.position);
        Assert.Equal(90f, frozen.transform.eulerAngles.y, 3);
        Assert.Equal(target.position, shadow.transform.position);
        // A shadow with no target destroys its own object, which then compares equal to null.
        Assert.True(lost == null);
        // The wall texture is scaled by the object's scale times the weights: x = 2 · 0.5 = 1 and
        // y = 3 · 2 = 6. The component then removes itself.
        Assert.Equal(new Vector2(1f, 6f), wall.material.mainTextureScale);
        Assert.Null(tiles.GetComponent<UvCorrection>());
        // The line runs from the ravel to the target.
        Assert.Equal(new Vector3(0f, 0.5f, 0f), finger.m_lineRenderer.GetPosition(0));
        Assert.Equal(target.position, finger.m_lineRenderer.GetPosition(1));
    }

    [Fact]
    public void J26_FpsLabelShowsTheFrameRateInItsColourAndTheQuitButtonQuits()
    {
        GameObject fps = Thing("fps", null, Vector3.zero);
        GuiLabel label = fps.AddComponent<GuiLabel>();
        label.mGuiRect = new Rect(-500f, -380f, 100f, 40f);
        fps.AddComponent<HUDFPS>();
        Thing("quitButton", null, Vector3.zero).AddComponent<Quit>();
        for (int i = 0; i < 30; ++i) { Engine.Frame(0.02f); }
        // Thirty frames of 0.02 s read 1 / 0.02 = 50 fps, shown in green.
        Assert.Equal("50", TextOf("fps"));
        Assert.Equal(Color.green, label.mTextStyle.normal.textColor);
        for (int i = 0; i < 8; ++i) { Engine.Frame(0.2f); }
        // Eight frames of 0.2 s bring it down to 1 / 0.2 = 5 fps, shown in red.
        Assert.Equal("5", TextOf("fps"));
        Assert.Equal(Color.red, label.mTextStyle.normal.textColor);

        Assert.Equal("Quit", TextOf("quitButton"));
        Click("quitButton");
        // The button's click only asks the engine to quit.
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void J26_TheCameraPansByDragFollowsAKickedRavelAndLosesItOutOfView()
    {
        CameraMover mover = null;
        OnLoad("level_", () =>
        {
            // The mover measures its ground offset on Awake, from where the level starts the camera.
            mCore.mCameraObject.transform.position = mLevel.mManager.mStartCamPos;
            mover = mCore.mCameraObject.AddComponent<CameraMover>();
            mLevel.mManager.mCamFloatZone = new Rect(-10f, -16.78f, 20f, 0f);
        });
        ToLevels();
        ToLevel();
        Transform cam = mCore.mCameraObject.transform;

        Engine.Mouse(EventType.MouseDown, new Vector2(300, 300));
        Frame();
        Engine.Mouse(EventType.MouseDrag, new Vector2(340, 300));
        Frame();
        Engine.Mouse(EventType.MouseUp, new Vector2(340, 300));
        Run(2f);
        float panned = cam.position.x;
        // A drag of 40 pixels to the right leaves the camera more than half a unit to the left
        // once it settles.
        Assert.True(panned < -0.5f, "panned to " + panned);

        Vector2 ravel = ScreenOf(mLevel.mRavel.transform.position);
        Engine.Mouse(EventType.MouseDown, ravel);
        Frame();
        Engine.Mouse(EventType.MouseDrag, ravel - new Vector2(0, 150));
        Frame();
        Engine.Mouse(EventType.MouseUp, ravel - new Vector2(0, 150));
        Frame();
        Assert.True(mLevel.mRavel.IsKicked);
        // Dragging down from the ravel kicks it, and the camera does not move on that frame.
        Assert.Equal(panned, cam.position.x, 3);

        // GameCamera found no mover on start-up (the player's camera has none), so it would not re-measure
        // this one while following: the follow runs without it, as in the player.
        UnityEngine.Object.Destroy(mover);
        mLevel.mRavel.transform.position = new Vector3(4f, 0.5f, 0f);
        Run(1f);
        // The camera follows the kicked ravel to the right.
        Assert.True(cam.position.x > 3f, "followed to " + cam.position.x);
        mLevel.mRavel.transform.position = new Vector3(60f, 0.5f, 0f);
        Frame();
        Assert.False(mLevel.mRavel.IsKicked);
        // A ravel at x = 60 is lost out of view on the next frame and reset to its start point.
        Assert.Equal(new Vector3(0f, 0.5f, 0f), mLevel.mRavel.transform.position);
    }

    [Fact]
    public void ProfileManager_KeepsTheBestResultInItsProgressStringAndReadsItBackAfterARestart()
    {
        ProfileManager.Profile profile = ProfileManager.Instance.GetCurProfile();
        // The 5-ravel, 900-point result is refused, while the 2-ravel, 1400-point one replaces the
        // stored result.
        Assert.True(profile.AddLevelDone(0, 0, 3, 1200, 40));
        Assert.False(profile.AddLevelDone(0, 0, 5, 900, 60));
        Assert.True(profile.AddLevelDone(0, 0, 2, 1400, 30));
        Assert.True(profile.AddLevelDone(2, 4, 1, 1600, 5));
        profile.mLastEpisode = 2;
        ProfileManager.Instance.SaveProfile();
        // Each entry is episode-level/ravels/score/seconds followed by " :". The stored seconds
        // stay 40, from the first result, although the run that replaced it took 30.
        Assert.Equal("story:0-0/2/1400/40 :2-4/1/1600/5 :", PlayerPrefs.GetString("Player_progress"));

        PlayerPrefs.Save();
        Boot();
        profile = ProfileManager.Instance.GetCurProfile();
        Assert.Equal(2, profile.mLastEpisode);
        Assert.Equal(new[] { (0, 2, 1400, 40) }, profile.GetDoneLevels(0).Select(r => (r.mLevel, r.mRavelsCount, r.mScore, r.mSeconds)));
        Assert.Equal(new[] { (4, 1, 1600, 5) }, profile.GetDoneLevels(2).Select(r => (r.mLevel, r.mRavelsCount, r.mScore, r.mSeconds)));
        // The current score sums the best of each level: 1400 + 1600 = 3000.
        Assert.Equal(3000, profile.CurScores);
        Assert.Equal(5, profile.GetCurStars(0, 5));

        ProfileManager.Instance.AddNewProfile(new ProfileManager.Profile(new ProfileManager.GameResult()) { mId = "Bob" });
        Assert.True(ProfileManager.Instance.GetCurProfile().AddLevelDone(1, 0, 1, 900, 20));
        ProfileManager.Instance.SaveProfile();
        PlayerPrefs.Save();
        Boot();
        Assert.Equal("Bob", ProfileManager.Instance.GetCurProfile().mId);
        Assert.Equal(900, ProfileManager.Instance.GetCurProfile().CurScores);
        // The new profile Bob is current after the restart with only his 900 points, and
        // Player_progress still holds the first profile's string.
        Assert.Equal("story:0-0/2/1400/40 :2-4/1/1600/5 :", PlayerPrefs.GetString("Player_progress"));
    }

    [Fact]
    public void AchievementManager_AcceptsAnIdOnceShowsPopUpsInTurnAndSyncsOfflineOnesOnTheNextStart()
    {
        Offline(true);
        AchievementManager.Instance.AchievementDone(AchievementManager.USE_HELP);
        AchievementManager.Instance.AchievementDone(AchievementManager.BUTTON_PRESSED);
        // The repeated USE_HELP is accepted only once.
        AchievementManager.Instance.AchievementDone(AchievementManager.USE_HELP);
        List<string> shown = new List<string>();
        GameObject last = null;
        for (int i = 0; i < 120; ++i)
        {
            Frame();
            GameObject popUp = GameObject.Find("AchievementScreen(Clone)");
            if (popUp != null && popUp != last)
            {
                shown.Add(popUp.transform.Find("AchievementName").GetComponent<GuiLabel>().mText);
                last = popUp;
            }
            // Each new pop-up instance is recorded, and at most one name label is drawn in any
            // frame, so the pop-ups come in turn.
            Assert.True(Drawn("AchievementName").Length <= 1);
        }
        Assert.Equal(new[] { "I get the hint", "Push the Button" }, shown);
        // Progress is saved in the order the achievements were done, joined by ';'.
        Assert.Equal(AchievementManager.USE_HELP + ";" + AchievementManager.BUTTON_PRESSED, PlayerPrefs.GetString("achievement_progress"));
        Assert.Empty(GameCenterAchievements());

        PlayerPrefs.Save();
        Boot();
        // After the restart, the ids done offline reach Game Center.
        Assert.Equal(new[] { AchievementManager.BUTTON_PRESSED, AchievementManager.USE_HELP }, GameCenterAchievements());
        AchievementManager.Instance.AchievementDone(AchievementManager.USE_HELP);
        Run(0.5f);
        // Doing an achievement that is already done shows no pop-up.
        Assert.False(OnScreen("AchievementName"));
    }

    [Fact]
    public void AnimationManager_NeverRepeatsADontPlayTwiceClipHoldsTriggerClipsBlendsInIdleAndCountsTaps()
    {
        // The cat is placed 10 units along the ray through pixel (200, 500), so it sits on screen
        // and can be tapped.
        GameObject go = Thing("cat", null, Camera.main.ScreenPointToRay(new Vector2(200, 500)).GetPoint(10f), true);
        Animation anim = Anim(go, "idleA", "idleB", "paw", "yawn", "wake");
        AnimationManager.AnimationData[] data =
        {
            Clip("idleA", AnimationManager.State.IDLE), Clip("idleB", AnimationManager.State.IDLE), Clip("paw", AnimationManager.State.IDLE),
            Clip("missing", AnimationManager.State.IDLE), Clip("yawn", AnimationManager.State.FOR_BLEND), Clip("wake", AnimationManager.State.ON_TRIGGER_ENTER),
        };
        data[0].mDontPlayTwice = data[1].mDontPlayTwice = data[0].mWithBlendAnimations = data[1].mWithBlendAnimations = true;
        data[2].mPlayOnClick = true;
        // The "missing" idle clip has weight 5 but no clip on the Animation. Across twelve picks,
        // neither it nor the click-only paw ever plays, and idleA and idleB never repeat back to
        // back.
        data[3].mWeight = 5f;
        AnimationManager cat = Cat(go, AchievementManager.CatPosition.MAIN_MENU, go.collider, data);
        cat.Init();

        string previous = null;
        for (int i = 0; i < 12; ++i)
        {
            cat.PlayAnimation(AnimationManager.State.IDLE);
            string[] playing = new[] { "idleA", "idleB", "paw" }.Where(anim.IsPlaying).ToArray();
            Assert.True(playing.Length == 1 && playing[0] != "paw" && playing[0] != previous, string.Join(",", playing));
            previous = playing[0];
        }
        Frame();
        Assert.True(anim.IsPlaying("yawn") && anim.IsPlaying(previous));
        Assert.Equal(AnimationBlendMode.Additive, anim["yawn"].blendMode);
        // After a frame, the FOR_BLEND yawn plays additively on a layer above the current idle.
        Assert.True(anim["yawn"].layer > anim[previous].layer);

        cat.PlayAnimation(AnimationManager.State.ON_TRIGGER_ENTER);
        Run(2f);
        Assert.True(anim.IsPlaying("wake"));

        Vector2 at = ScreenOf(go.transform.position);
        Time.timeScale = 0.5f;
        Tap(at);
        // A tap while time runs at half speed records no progress.
        Assert.Equal(0, PlayerPrefs.GetInt("kitty_progress"));
        Time.timeScale = 1f;
        Tap(at);
        // At normal speed the tap stores the main-menu position in kitty_progress.
        Assert.Equal((int)AchievementManager.CatPosition.MAIN_MENU, PlayerPrefs.GetInt("kitty_progress"));
    }

    [Fact]
    public void MainMenuManager_RoomMovesStopAtBothEndsAndADragOverFiveDegreesCommits()
    {
        ToMainMenu();
        MainMenuManager menu = mMainMenu;
        // How far the menu camera's yaw is from _yaw, in -180..180.
        Func<float, float> off = _yaw => ((menu.CurCamera.transform.parent.localEulerAngles.y - _yaw) % 360f + 540f) % 360f - 180f;
        menu.LookAtRoom(1, true);
        Frame();
        // Room n faces yaw n · 60, so room 1 faces 60 degrees.
        Assert.Equal(0f, off(60f), 2);
        Assert.Equal(1, menu.LookAtPrevRoom());
        Assert.Equal(2, menu.LookAtNextRoom());
        // Previous from room 1 stays at 1, and a second call to next in the same frame also
        // returns 2.
        Assert.Equal(2, menu.LookAtNextRoom());
        Run(1f);
        Assert.Equal(2, menu.mCurRoomNum);
        // Only room 2 and its neighbours, rooms 1 and 3, are active.
        Assert.Equal(new[] { false, true, true, true, false, false, false }, menu.mRoomObjects.Select(r => r.active));

        menu.SetCameraOffsetAngle(4f);
        Frame();
        Assert.Equal(0f, off(124f), 2);
        menu.ReleaseCameraOffsetAngle();
        Run(1f);
        Assert.Equal(2, menu.mCurRoomNum);
        // A 4 degree offset shows at yaw 124 and springs back to 120 on release, so room 2 stays
        // current.
        Assert.Equal(0f, off(120f), 2);

        menu.SetCameraOffsetAngle(-100f);
        Frame();
        // The -100 degree offset only reaches room 1's yaw of 60. Releasing it commits the move to
        // room 1.
        Assert.Equal(0f, off(60f), 2);
        menu.ReleaseCameraOffsetAngle();
        Run(1f);
        Assert.Equal(1, menu.mCurRoomNum);

        menu.LookAtRoom(6, true);
        Assert.Equal(6, menu.LookAtNextRoom());
        Assert.False(menu.NextEnabled());
        menu.SetCameraOffsetAngle(30f);
        Frame();
        // At the last room, next stays 6 and is disabled, and a +30 degree offset leaves the
        // camera at room 6's yaw of 360.
        Assert.Equal(0f, off(360f), 2);
    }
}
