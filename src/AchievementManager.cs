/*
 * Tracks which achievements the player has earned as a lazily created singleton, keeping the list
 * in PlayerPrefs as a ';'-joined string. SetData must be called first, because it loads the list,
 * and AchievementDone does nothing while the list is null. For each newly earned id,
 * AchievementDone reports it to the social service when that service is available and otherwise
 * flags the options for a later sync. It then queues the popup on the GUI manager and saves. When
 * the social service loads its achievements, the two sets are merged in both directions. Cat
 * pushes at three places are kept as a bit mask that unlocks one achievement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementManager
{
    public const string ALL_1 = "com.zalrizo.wakethecat.hall_complete";
    public const string ALL_2 = "com.zalrizo.wakethecat.kitchen_complete";
    public const string ALL_3 = "com.zalrizo.wakethecat.play_complete";
    public const string ALL_4 = "com.zalrizo.wakethecat.store_complete";
    public const string ALL_5 = "com.zalrizo.wakethecat.yard_complete";

    public const string ALL_1_3 = "com.zalrizo.wakethecat.hall_perfect";
    public const string ALL_2_3 = "com.zalrizo.wakethecat.kitchen_perfect";
    public const string ALL_3_3 = "com.zalrizo.wakethecat.play_perfect";
    public const string ALL_4_3 = "com.zalrizo.wakethecat.store_perfect";
    public const string ALL_5_3 = "com.zalrizo.wakethecat.yard_perfect";

    public const string MORE_THEN_5_MIN = "com.zalrizo.wakethecat.sleepy";
    public const string LESS_THEN_5_SEC = "com.zalrizo.wakethecat.catlike";

    public const string MOVING_30_SEC = "com.zalrizo.wakethecat.perpetual";

    public const string LEVEL_FOR_ZERO_STARS = "com.zalrizo.wakethecat.nevergivup";
    public const string RAVEL_LOST_33 = "com.zalrizo.wakethecat.neversurrender";

    public const string PUSH_THE_CAT = "com.zalrizo.wakethecat.happykitty";
    public const string LOOK_TO_CREDITS = "com.zalrizo.wakethecat.curiosity";
    public const string USE_HELP = "com.zalrizo.wakethecat.hint";
    public const string SLIPPER_PRESSED = "com.zalrizo.wakethecat.slippers";
    public const string BUTTON_PRESSED = "com.zalrizo.wakethecat.button";

    /// <summary>
    /// Maps keys 101–105 to the completion ids and keys 111–115 to the matching perfect ids.
    /// </summary>
    public static readonly Dictionary<int, string> mLinks = new Dictionary<int, string>()
    {
        {101, AchievementManager.ALL_1},
        {102, AchievementManager.ALL_2},
        {103, AchievementManager.ALL_3},
        {104, AchievementManager.ALL_4},
        {105, AchievementManager.ALL_5},

        {111, AchievementManager.ALL_1_3},
        {112, AchievementManager.ALL_2_3},
        {113, AchievementManager.ALL_3_3},
        {114, AchievementManager.ALL_4_3},
        {115, AchievementManager.ALL_5_3},
    };

    /// <summary>
    /// Bit flags, one for each place the cat can be pushed; PushTheCat ORs them together, and all
    /// three set give 0x7.
    /// </summary>
    public enum CatPosition
    {
        MAIN_MENU       = 0x1,
        GAME            = 0x2,
        EPISODE_SCREEN  = 0x4,
    }

    private static AchievementManager mInstance;

    private AchievementGUIManager mGuiManager;

    /// <summary>
    /// Earned ids; stays null until Load runs, and AchievementDone is inert until then.
    /// </summary>
    private List<string> mAcceptedAchievements;

    /// <summary>
    /// Bit mask of the CatPosition values already pushed, stored under "kitty_progress".
    /// </summary>
    private int mPushes;

    /// <summary>
    /// Created on first access, and creating it also subscribes to the SocialManager events.
    /// </summary>
    public static AchievementManager Instance
    {
        get
        {
            if(mInstance == null)
            {
                mInstance = new AchievementManager();
            }
            return mInstance;
        }
    }

    private AchievementManager()
    {
        // mInstance is set only while it is null, so these handlers are attached once.
        SocialManager.mOnLoadAchievements += OnLoadAchievements;
        SocialManager.mOnReportAchievementDone += OnReportAchievementDone;
    }


    /// <summary>
    /// Calling this again replaces the in-memory list with what PlayerPrefs holds.
    /// </summary>
    public void SetData(AchievementGUIManager _guiManager)
    {
        if(_guiManager == null)
        {
            throw new System.ArgumentNullException("_guiManager is null");
        }
        mGuiManager = _guiManager;

        Load();
    }

    public void AchievementDone(string _id)
    {
        // Returns before SetData has run and for ids already earned, so each id is reported, shown
        // and saved at most once.
        if(mAcceptedAchievements == null || mAcceptedAchievements.Contains(_id))
        {
            return;
        }

        Debug.Log("AchievementDone: " + _id);

        mAcceptedAchievements.Add(_id);

        if(SocialManager.IsGCAvailable())
        {
            SocialManager.ReportAchievement(_id);
        }
        else
        {
            // Without the social service, the id is kept only locally and this flag records that a
            // sync is owed.
            OptionsManager.Instance.mSyncAchievements = true; 
            OptionsManager.Instance.SaveOptions();
        }

        if(mGuiManager != null)
        {
            mGuiManager.ShowAchievement(_id);
        }


        Save();
    }

    private void Load()
    {
        // An absent key leaves progress empty; Split then yields one empty entry, which the check
        // below skips, so the list starts empty.
        mAcceptedAchievements = new List<string>();
        string progress = string.Empty;
        if(PlayerPrefs.HasKey("achievement_progress"))
        {
            progress = PlayerPrefs.GetString("achievement_progress");
        }

        mPushes = PlayerPrefs.GetInt("kitty_progress", 0);

        // For example, "a;b" loads as [a, b].
        string[] achieves = progress.Split(';');
        foreach(string curAch in achieves)
        {
            if(!string.IsNullOrEmpty(curAch))
            {
                mAcceptedAchievements.Add(curAch);
            }
        }
    }

    private void Save()
    {
        string progress = string.Empty;
        foreach(string curAch in mAcceptedAchievements)
        {
            progress = progress + curAch + ";";
        }
        // Removes the trailing ';', so [a, b] is saved as "a;b".
        progress = progress.Trim(';');
        PlayerPrefs.SetString("achievement_progress", progress);
    }

    /// <summary>
    /// Resets stored and in-memory progress; the options sync flag is left untouched.
    /// </summary>
    public void Clear()
    {
        PlayerPrefs.SetString("achievement_progress", string.Empty);
        PlayerPrefs.SetInt("kitty_progress", 0);
        mPushes = 0; 
        if(mAcceptedAchievements != null)
        {
            mAcceptedAchievements.Clear();
        }
    }

    private void OnReportAchievementDone(bool _result)
    {
    }


    /// <summary>
    /// Worked example: local {A, B} and service {B, C}. C is added locally, B is removed from
    /// dontAchieved, and A remains, so A is reported to the service. The local list becomes {A, B,
    /// C}.
    /// </summary>
    private void OnLoadAchievements(IAchievement[] _achieves)
    {
        // The copy is taken before the loop, so ids that arrive from the service are never
        // reported back to it.
        List<string> dontAchieved = new List<string>(mAcceptedAchievements);

        foreach(IAchievement curAch in _achieves)
        {
            if(!mAcceptedAchievements.Contains(curAch.id))
            {
                mAcceptedAchievements.Add(curAch.id);
            }
            else
            {
                dontAchieved.Remove(curAch.id);
            }
        }

        foreach(string curDontAch in dontAchieved)
        {
            SocialManager.ReportAchievement(curDontAch);
        }
        Save();
    }

    public void PushTheCat(CatPosition _position)
    {
        // Once all three positions are set, returns early so the achievement is not requested
        // again.
        if(mPushes == 0x7)
        {
            return;
        }

        // For example, pushes at 0x1 then 0x4 give 0x5, and a later 0x2 gives 0x7 and grants the
        // achievement; repeating a position leaves the mask unchanged.
        mPushes = mPushes | (int)_position;
        PlayerPrefs.SetInt("kitty_progress", mPushes); 

        if(mPushes == 0x7)
        {
            AchievementDone(AchievementManager.PUSH_THE_CAT);
        }
    }
}
