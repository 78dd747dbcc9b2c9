// The player: the engine player's part and no more. It sets the screen, creates what the first scene
// holds, runs frames in real time and takes typed commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Player
{
    /// <summary>
    /// Real time since start paces the frames. mLastFrame is the clock value at the previous
    /// RunFrame; it starts at 0, so the first delta hits the 0.1 s cap.
    /// </summary>
    private static readonly Stopwatch mClock = Stopwatch.StartNew();
    private static double mLastFrame;

    /// <summary>The first scene: the Core object with the managers, and the camera object.</summary>
    public static GameObject BuildFirstScene()
    {
        // The MainCamera tag is what Camera.main looks up, which KittenMainMenu uses for its touch
        // rays.
        GameObject cameraObject = new GameObject("GameCamera") { tag = "MainCamera" };
        cameraObject.transform.position = new Vector3(0f, 20f, -15f);
        cameraObject.transform.eulerAngles = new Vector3(50f, 0f, 0f);
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<HideEffect>();
        cameraObject.AddComponent<AudioListener>();
        cameraObject.AddComponent<AudioSource>().loop = true;
        for (int i = 0; i < 4; ++i) { cameraObject.AddComponent<AudioSource>(); }
        cameraObject.AddComponent<GameCamera>();

        // The camera is built first so Core can be given it as soon as Core is added.
        GameObject coreObject = new GameObject("Core");
        coreObject.AddComponent<Core>().mCameraObject = cameraObject;
        coreObject.AddComponent<LevelManager>();
        coreObject.AddComponent<AchievementGUIManager>();
        SoundSystem sound = coreObject.AddComponent<SoundSystem>();
        // Placeholder clips named as the game plays them: a name and a length.
        sound.mSounds = new[] { "RavelLost", "RavelGet", "RavelKick", "ScoresSound", "Star", "HiScores", "RoomSlide", "OpenDoor", "TurnOn", "TurnOff" }
            .Select(id => new SoundSystem.GameSound { mId = id, mClip = new AudioClip(id, 0.5f) }).ToArray();
        // Played without loop, each lasts 60 s of game time.
        sound.mMusic = new[] { new AudioClip("cat_f", 60f), new AudioClip("cat_gameplay_f", 60f) };
        coreObject.AddComponent<InAppPurchaseIOS>();
        coreObject.AddComponent<NotificationManager>();
        return coreObject;
    }

    public static void Main(string[] _args)
    {
        // Reset marks every existing object destroyed and sets a 1024x768 screen, so it has to
        // come before the scene is built.
        Engine.Reset(1024, 768);
        GameObject coreObject = BuildFirstScene();

        BlockingCollection<string> commands = new BlockingCollection<string>();
        // Console.ReadLine blocks, so lines are read on their own thread and handed over through
        // the BlockingCollection while frames keep running. End of input queues quit, and
        // IsBackground keeps this thread from holding the process open.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) { commands.Add(line); }
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        // Each pass runs one queued command or, when none waits, one frame, so commands run in the
        // order typed, ahead of idle frames.
        while (!Engine.QuitRequested)
        {
            if (commands.TryTake(out string line)) { Execute(line.Trim(), coreObject); }
            else { RunFrame(); }
        }
        PlayerPrefs.Save();
    }

    private static void Execute(string _line, GameObject _coreObject)
    {
        // Blank or all-space lines do nothing and are not echoed.
        string[] words = _line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) { return; }
        Console.WriteLine("> " + _line);
        switch (words[0])
        {
            case "click":
                // Three frames: the press, one in between, and the release, so MouseDown and
                // MouseUp arrive in different frames. A name not on screen does nothing.
                if (Press(words[1])) { RunFrame(); Release(); }
                break;
            case "hold":
                // Like click, but the mouse stays down for the given real seconds.
                if (Press(words[1])) { RunFor(Seconds(words[2])); Release(); }
                break;
            case "wait":
                RunFor(Seconds(words[1]));
                break;
            case "pause":
                Engine.ApplicationPause(true);
                break;
            case "resume":
                Engine.ApplicationPause(false);
                break;
            case "screen":
                // Prints the type names of Core's BaseGameScreen components, then every record
                // from the last Repaint.
                string screens = string.Join(", ", _coreObject.GetComponents<BaseGameScreen>().Select(s => s.GetType().Name));
                Console.WriteLine("screen: " + screens);
                foreach (DrawRecord drawn in Engine.Drawn) { Console.WriteLine("  " + drawn); }
                break;
            case "quit":
                // This is the same command the reader thread queues at end of input; the main loop
                // ends once Engine.QuitRequested is set.
                Application.Quit();
                break;
            default:
                Console.WriteLine("commands: click NAME, hold NAME SECONDS, wait SECONDS, pause, resume, screen, quit");
                break;
        }
    }

    /// <summary>
    /// Invariant culture reads "0.5" the same way in every locale.
    /// </summary>
    private static float Seconds(string _word) { return float.Parse(_word, CultureInfo.InvariantCulture); }

    /// <summary>The mouse goes down on the centre of the element of that name drawn last frame.</summary>
    private static bool Press(string _name)
    {
        // Engine.Drawn holds what the last Repaint drew. An owner may draw several records, and
        // the last one is used.
        DrawRecord[] drawn = Engine.Drawn.Where(d => d.owner == _name).ToArray();
        if (drawn.Length == 0)
        {
            Console.WriteLine("no element " + _name + " on screen");
            return false;
        }
        Vector2 centre = drawn.Last().rect.center;
        // Draw rects use y down from the top, while Engine.Mouse takes y up from the bottom. On a
        // 768-high screen a centre at y 100 is passed as 668, and Engine.Mouse turns it back to
        // 100 for the event.
        Engine.Mouse(EventType.MouseDown, new Vector2(centre.x, Screen.height - centre.y));
        RunFrame();
        return true;
    }

    private static void Release()
    {
        // Releases where the press left the mouse, since Engine.Mouse set Input.mousePosition.
        Engine.Mouse(EventType.MouseUp, Input.mousePosition);
        RunFrame();
    }

    private static void RunFor(float _seconds)
    {
        // A zero or negative time runs no frame. Each frame sleeps 30 ms, so 1 s gives at most
        // about 33 frames.
        double end = mClock.Elapsed.TotalSeconds + _seconds;
        while (mClock.Elapsed.TotalSeconds < end && !Engine.QuitRequested) { RunFrame(); }
    }

    private static void RunFrame()
    {
        double now = mClock.Elapsed.TotalSeconds;
        // Game time follows real time capped at 0.1 s, so after a 2 s gap a frame advances only
        // 0.1 s.
        Engine.Frame((float)Math.Min(0.1, now - mLastFrame));
        mLastFrame = now;
        Thread.Sleep(30);
    }
}
