using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as the player does: a fresh engine, a fresh PlayerPrefs store and the first
/// scene. Scenes are not written, so the objects a level or the main_menu scene holds are set up here
/// when the engine loads that scene.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const float mFrameTime = 1f / 30f;
    protected static readonly Vector2 mCentre = new Vector2(512, 384);

    protected GameObject mCoreObject;
    protected Core mCore;
    protected Level mLevel;
    protected MainMenuManager mMainMenu;

    [DllImport("libc", EntryPoint = "dup")] private static extern int Dup(int _fd);
    [DllImport("libc", EntryPoint = "dup2")] private static extern int Dup2(int _from, int _to);
    [DllImport("libc", EntryPoint = "close")] private static extern int Close(int _fd);

    /// <summary>What the game (Console) and the natives (printf to fd 1) print while _act runs.</summary>
    protected static string Printed(Action _act)
    {
        string file = Path.GetTempFileName();
        TextWriter console = Console.Out;
        StringWriter managed = new StringWriter();
        int saved = Dup(1);
        using (FileStream native = new FileStream(file, FileMode.Open, FileAccess.Write))
        {
            Dup2((int)native.SafeFileHandle.DangerousGetHandle(), 1);
            Console.SetOut(managed);
            try { _act(); }
            finally { Dup2(saved, 1); Close(saved); Console.SetOut(console); }
        }
        string text = managed + File.ReadAllText(file);
        File.Delete(file);
        return text;
    }

    protected GameTest()
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        File.Delete("PlayerPrefs.txt");
        Boot();
    }

    public void Dispose()
    {
        Engine.Reset(1024, 768);
    }

    /// <summary>A fresh start of the player; what PlayerPrefs saved survives it.</summary>
    protected void Boot()
    {
        Engine.Reset(1024, 768);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Engine.SceneLoaded = OnSceneLoaded;
        mCoreObject = Player.BuildFirstScene();
        mCore = mCoreObject.GetComponent<Core>();
        Frame();
    }

    protected void Frame(int _count = 1)
    {
        for (int i = 0; i < _count; ++i) { Engine.Frame(mFrameTime); }
    }

    /// <summary>Runs frames for _seconds of game time.</summary>
    protected void Run(float _seconds)
    {
        Frame(Mathf.Max(1, (int)Math.Ceiling(_seconds / mFrameTime)));
    }

    /// <summary>Runs frames until _done, giving up after ten seconds of wall time.</summary>
    protected void RunUntil(Func<bool> _done)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!_done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Frame();
            System.Threading.Thread.Sleep(2);
        }
    }

    /// <summary>Runs _build once GameTest has set up a scene whose name starts with _scene.</summary>
    protected void OnLoad(string _scene, Action _build)
    {
        Action<string> inner = Engine.SceneLoaded;
        Engine.SceneLoaded = s => { inner(s); if (s.StartsWith(_scene)) { _build(); } };
    }

    /// <summary>An Animation with clips given as "name" (1 s), "name:length" or "name:length:Loop".</summary>
    protected static Animation Anim(GameObject _go, params string[] _clips)
    {
        Animation anim = _go.AddComponent<Animation>();
        foreach (string[] c in _clips.Select(c => c.Split(':')))
        {
            anim.AddClip(new AnimationClip { length = c.Length > 1 ? float.Parse(c[1], System.Globalization.CultureInfo.InvariantCulture) : 1f,
                                             wrapMode = c.Length > 2 ? WrapMode.Loop : WrapMode.Default }, c[0]);
        }
        return anim;
    }

    protected static AnimationManager Cat(GameObject _go, AchievementManager.CatPosition _place, Collider _touch, params AnimationManager.AnimationData[] _data)
    {
        AnimationManager cat = _go.AddComponent<AnimationManager>();
        cat.mCatLocation = _place;
        cat.mTouchCollider = _touch;
        cat.mAnimationDatas = _data.ToList();
        return cat;
    }

    protected static AnimationManager.AnimationData Clip(string _id, AnimationManager.State _state)
    {
        return new AnimationManager.AnimationData { mId = _id, mState = _state, mWeight = 1f };
    }

    protected T Current<T>() where T : BaseGameScreen
    {
        return mCoreObject.GetComponents<BaseGameScreen>().OfType<T>().FirstOrDefault();
    }

    protected BaseGameScreen CurrentScreen
    {
        get { return mCoreObject.GetComponents<BaseGameScreen>().FirstOrDefault(); }
    }

    protected void WaitFor<T>() where T : BaseGameScreen
    {
        RunUntil(() => Current<T>() != null && Drawn().Length > 0);
        Run(0.5f);
    }

    protected DrawRecord[] Drawn(string _owner = null)
    {
        return Engine.Drawn.Where(d => _owner == null || d.owner == _owner).ToArray();
    }

    protected bool OnScreen(string _name) { return Drawn(_name).Length > 0; }

    protected string TextOf(string _name) { return Drawn(_name).Last().text; }

    /// <summary>Presses and releases the element of that name drawn last frame, as the player does.</summary>
    protected void Click(string _name, float _hold = 0f)
    {
        DrawRecord[] drawn = Drawn(_name);
        Assert.True(drawn.Length > 0, _name + " is not on screen");
        Vector2 centre = drawn.Last().rect.center;
        Vector2 point = new Vector2(centre.x, Screen.height - centre.y);
        Engine.Mouse(EventType.MouseDown, point);
        Frame();
        if (_hold > 0f) { Run(_hold); }
        Engine.Mouse(EventType.MouseUp, point);
        Frame();
    }

    protected void Tap(Vector2 _screenPoint)
    {
        Engine.Mouse(EventType.MouseDown, _screenPoint);
        Frame();
        Engine.Mouse(EventType.MouseUp, _screenPoint);
        Frame();
    }

    protected void ToMainMenu()
    {
        WaitFor<StartScreen>();
    }

    /// <summary>Play to the episode picker, its camera settled; gives which doors EpisodeScreen.Start left closed.</summary>
    protected bool[] ToEpisodes()
    {
        ToMainMenu();
        Click("Play");
        RunUntil(() => Current<ComicsScreen>() != null || Current<EpisodeScreen>() != null);
        if (Current<ComicsScreen>() != null) { Tap(mCentre); }
        RunUntil(() => Current<EpisodeScreen>() != null);
        Frame(2);
        bool[] closed = mMainMenu.mDoors.Select(d => d.GetComponent<EpisodeDoor>().mClosed.activeSelf).ToArray();
        WaitFor<EpisodeScreen>();
        RunUntil(mMainMenu.IsStay);
        return closed;
    }

    protected void TapDoor()
    {
        RunUntil(mMainMenu.IsStay);
        Tap(mCentre);
    }

    /// <summary>Play from the main menu to the level picker of episode 0, past the comics the first time.</summary>
    protected void ToLevels()
    {
        ToEpisodes();
        TapDoor();
        WaitFor<LevelsScreen>();
    }

    /// <summary>From the level picker into level 1 of episode 0.</summary>
    protected void ToLevel(string _button = "level1")
    {
        Click(_button);
        WaitFor<GameScreen>();
    }

    /// <summary>Drags from the ravel towards the camera and lets go: a kick of full strength.</summary>
    protected void Kick()
    {
        Engine.Mouse(EventType.MouseDown, mCentre);
        Frame();
        Engine.Mouse(EventType.MouseDrag, new Vector2(512, 200));
        Frame();
        Engine.Mouse(EventType.MouseUp, new Vector2(512, 200));
        Frame();
    }

    /// <summary>The ravel reaches the kitten: the engine's trigger messages to both.</summary>
    protected void Catch()
    {
        mLevel.mRavel.transform.position = mLevel.mKitten.transform.position;
        mLevel.mRavel.SendMessage("OnTriggerEnter", mLevel.mKitten.collider);
        mLevel.mKitten.SendMessage("OnTriggerEnter", mLevel.mRavel.collider);
    }

    /// <summary>Kicks _ravels times, the last one reaching the kitten, and waits for the result screen.</summary>
    protected void Win(int _ravels)
    {
        for (int i = 1; i < _ravels; ++i)
        {
            Kick();
            Frame();
            mLevel.mRavel.rigidbody.velocity = Vector3.zero;
            Frame(2);
        }
        Kick();
        Catch();
        WaitFor<LevelResultScreen>();
    }

    private void OnSceneLoaded(string _scene)
    {
        if (_scene == "main_menu") { mMainMenu = BuildMainMenu(); }
        else if (_scene.StartsWith("level_")) { mLevel = new Level(); }
    }

    /// <summary>What a level scene holds: the level root with the GameManager, a floor, the ravel with its
    /// touch area and the kitten, under a camera that looks at the ravel from the screen's centre.</summary>
    protected class Level
    {
        public GameManager mManager;
        public Ravel mRavel;
        public Kitten mKitten;

        public Level()
        {
            GameObject level = new GameObject("level");
            GameObject floor = new GameObject("floor") { layer = LayerMask.NameToLayer("Floor") };
            floor.transform.parent = level.transform;
            BoxCollider floorBox = floor.AddComponent<BoxCollider>();
            floorBox.center = new Vector3(0f, -0.5f, 0f);
            floorBox.size = new Vector3(100f, 1f, 100f);

            GameObject ravel = new GameObject("ravel");
            ravel.transform.parent = level.transform;
            ravel.transform.position = new Vector3(0f, 0.5f, 0f);
            ravel.AddComponent<BoxCollider>();
            ravel.AddComponent<Rigidbody>();
            GameObject touch = new GameObject("touch") { layer = LayerMask.NameToLayer("RavelTouch") };
            touch.transform.parent = ravel.transform;
            touch.transform.localPosition = Vector3.zero;
            touch.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
            mRavel = ravel.AddComponent<Ravel>();
            mRavel.mHintWaypointObject = new GameObject("waypoint");

            GameObject kitten = new GameObject("kitten");
            kitten.transform.parent = level.transform;
            kitten.transform.position = new Vector3(0f, 0.5f, 4f);
            kitten.AddComponent<BoxCollider>().isTrigger = true;
            mKitten = kitten.AddComponent<Kitten>();

            mManager = level.AddComponent<GameManager>();
            mManager.mStartCamPos = new Vector3(0f, 20f, -16.78f);
            mManager.mLevelDesc = "Kick the ravel to the kitten";
        }
    }

    /// <summary>What the main_menu scene holds: the menu with its rotating camera, its kitten, six rooms and
    /// their doors, door 1 straight ahead of the camera once it looks at room 1.</summary>
    private static MainMenuManager BuildMainMenu()
    {
        GameObject menu = new GameObject("MainMenu");
        GameObject pivot = new GameObject("pivot");
        pivot.transform.parent = menu.transform;
        GameObject camera = new GameObject("menuCamera");
        camera.transform.parent = pivot.transform;
        camera.AddComponent<Camera>();

        GameObject[] rooms = new GameObject[7];
        GameObject[] doors = new GameObject[6];
        for (int i = 0; i < 7; ++i)
        {
            rooms[i] = new GameObject("room" + i);
            rooms[i].transform.parent = menu.transform;
        }
        for (int i = 0; i < 6; ++i)
        {
            float angle = (i + 1) * 60f * Mathf.Deg2Rad;
            doors[i] = new GameObject("door" + (i + 1));
            doors[i].transform.parent = menu.transform;
            doors[i].transform.position = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * 10f;
            doors[i].AddComponent<BoxCollider>().size = new Vector3(2f, 4f, 2f);
            Anim(doors[i], "doors_open01:0.3", "doors_close01:0.3", "doors_glow:0.3");
            EpisodeDoor door = doors[i].AddComponent<EpisodeDoor>();
            door.mCurEpisode = i;
            door.mClosed = new GameObject("closed");
            door.mClosed.transform.parent = doors[i].transform;
        }

        GameObject kitten = new GameObject("menuKitten");
        kitten.transform.parent = menu.transform;
        kitten.transform.position = new Vector3(-3f, 0f, 8f);
        kitten.AddComponent<BoxCollider>();

        // Inactive until its fields are set, so that Awake sees them as it does in a loaded scene.
        menu.active = false;
        MainMenuManager manager = menu.AddComponent<MainMenuManager>();
        manager.mDoors = doors;
        manager.mRoomObjects = rooms;
        manager.mKittenMainMenu = kitten.AddComponent<KittenMainMenu>();
        menu.active = true;
        return manager;
    }
}
