/*
 * Holds player settings and purchase flags in a plain singleton, read and written through
 * PlayerPrefs. Booleans are stored as 1 or 0, and LoadOptions treats any other stored value as
 * false. Missing keys fall back to on for music, sound, notifications and both sync flags, off for
 * the timer and level unlock flags, and 0 for the last hint time.
 */
using UnityEngine;

public class OptionsManager
{
    /// <summary>
    /// Public constants for other code; nothing in this class reads them.
    /// </summary>
    public const string mTimerUnlockedId = "com.zalrizo.wakethecat.instanthints";
    public const string mLevelsOpenedId = "com.zalrizo.wakethecat.unlock";
    public const int mHintTimer = 3600;

    public static OptionsManager Instance { get; set; }

    public bool mMusicOn;
    public bool mSoundOn;
    public bool mNotificationsOn;
    public bool mTimerUnlocked;
    public bool mLevelsOpened;
    public bool mSyncLeaderboards;
    public bool mSyncAchievements;
    public float mLastHintUseTime;

    /// <summary>
    /// Each new instance replaces Instance, so the last one constructed is the shared one.
    /// </summary>
    public OptionsManager()
    {
        Instance = this;
    }

    /// <summary>
    /// Until this runs, every field holds false or 0, not the defaults below.
    /// </summary>
    public void LoadOptions()
    {
        mMusicOn = PlayerPrefs.GetInt("music_on", 1) == 1;
        mSoundOn = PlayerPrefs.GetInt("sound_on", 1) == 1;
        mNotificationsOn = PlayerPrefs.GetInt("notifications_on", 1) == 1;
        mTimerUnlocked = PlayerPrefs.GetInt("timer_unlocked", 0) == 1;
        mLevelsOpened = PlayerPrefs.GetInt("levels_opened", 0) == 1;
        mSyncLeaderboards = PlayerPrefs.GetInt("sync_leaderboards", 1) == 1;
        mSyncAchievements = PlayerPrefs.GetInt("sync_achievements", 1) == 1;
        mLastHintUseTime = PlayerPrefs.GetFloat("last_hint_use_time", 0f);
    }

    /// <summary>
    /// Writes every field under the same keys that LoadOptions reads, so a save followed by a load
    /// round-trips all values.
    /// </summary>
    public void SaveOptions()
    {
        PlayerPrefs.SetInt("music_on", mMusicOn ? 1 : 0);
        PlayerPrefs.SetInt("sound_on", mSoundOn ? 1 : 0);
        PlayerPrefs.SetInt("notifications_on", mNotificationsOn ? 1 : 0);
        PlayerPrefs.SetInt("timer_unlocked", mTimerUnlocked ? 1 : 0);
        PlayerPrefs.SetInt("levels_opened", mLevelsOpened ? 1 : 0);
        PlayerPrefs.SetInt("sync_leaderboards", mSyncLeaderboards ? 1 : 0);
        PlayerPrefs.SetInt("sync_achievements", mSyncAchievements ? 1 : 0);
        PlayerPrefs.SetFloat("last_hint_use_time", mLastHintUseTime);
    }
}
