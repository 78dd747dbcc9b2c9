/*
 * Shows earned achievements as popups, one at a time. ShowAchievement queues ids. When no popup is
 * on screen, Update dequeues the next id and ShowGUI clones the screen prefab, filling in the icon
 * and name from the table that Start builds. Update then steps the popup through NONE, SHOW and
 * HIDE, waiting each time for the panel's animation to finish, and destroys it at the end. Start
 * must run before ShowAchievement, because Start creates the queue.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementGUIManager : MonoBehaviour
{
    /// <summary>
    /// Screen prefab, loaded once in Start and cloned for every popup.
    /// </summary>
    private UnityEngine.Object mPrefab;
    /// <summary>
    /// Maps an achievement id to its icon resource path and display name; ShowGUI drops any id that
    /// has no entry here.
    /// </summary>
    private Dictionary<string, AchievementData> mAchievementsData;

    /// <summary>
    /// The popup on screen, or null when there is none; Update dequeues only while this is null, so
    /// popups never overlap.
    /// </summary>
    private GameObject mGUIObject;
    private GuiPanel mGUIObjectPanel;
    private Queue<string> mAchievementsQueue;
    /// <summary>
    /// Step of the current popup's cycle; it is set back to NONE when the popup is destroyed, so
    /// the next popup starts with its start animation.
    /// </summary>
    private GUIState mGUIState;

    public void Start()
    {
        mPrefab = Resources.Load("Prefabs/GUI/Screens/AchievementScreen");
        mAchievementsQueue = new Queue<string>();

        mAchievementsData = new Dictionary<string, AchievementData>();

        // Dictionary.Add throws ArgumentException if two constants share a value, so every id used
        // here must be distinct.
        mAchievementsData.Add(AchievementManager.ALL_1, new AchievementData("GUI/Achivement_01", "Wake up!"));
        mAchievementsData.Add(AchievementManager.ALL_2, new AchievementData("GUI/Achivement_01", "Cat Food"));
        mAchievementsData.Add(AchievementManager.ALL_3, new AchievementData("GUI/Achivement_01", "Play Time"));
        mAchievementsData.Add(AchievementManager.ALL_4, new AchievementData("GUI/Achivement_01", "Store Cupboard"));
        mAchievementsData.Add(AchievementManager.ALL_5, new AchievementData("GUI/Achivement_01", "Yard Cat"));

        mAchievementsData.Add(AchievementManager.ALL_1_3, new AchievementData("GUI/Achivement_01", "Perfect Hall"));
        mAchievementsData.Add(AchievementManager.ALL_2_3, new AchievementData("GUI/Achivement_01", "Perfect Kitchen"));
        mAchievementsData.Add(AchievementManager.ALL_3_3, new AchievementData("GUI/Achivement_01", "Perfect Playroom"));
        mAchievementsData.Add(AchievementManager.ALL_4_3, new AchievementData("GUI/Achivement_01", "Perfect Storeroom"));
        mAchievementsData.Add(AchievementManager.ALL_5_3, new AchievementData("GUI/Achivement_01", "Perfect Yard"));

        mAchievementsData.Add(AchievementManager.MORE_THEN_5_MIN, new AchievementData("GUI/Achivement_02", "Sleepy Kitty"));
        mAchievementsData.Add(AchievementManager.LESS_THEN_5_SEC, new AchievementData("GUI/Achivement_02", "Cat-like Reflexes"));
        mAchievementsData.Add(AchievementManager.MOVING_30_SEC, new AchievementData("GUI/Achivement_02", "Perpetual Motion"));
        mAchievementsData.Add(AchievementManager.LEVEL_FOR_ZERO_STARS, new AchievementData("GUI/Achivement_02", "Never Give Up!"));
        mAchievementsData.Add(AchievementManager.RAVEL_LOST_33, new AchievementData("GUI/Achivement_02", "Never Surrender!"));


        mAchievementsData.Add(AchievementManager.PUSH_THE_CAT, new AchievementData("GUI/Achivement_02", "Happy Kitty"));
        mAchievementsData.Add(AchievementManager.LOOK_TO_CREDITS, new AchievementData("GUI/Achivement_02", "Curiosity is Harmless"));
        mAchievementsData.Add(AchievementManager.USE_HELP, new AchievementData("GUI/Achivement_02", "I get the hint"));
        mAchievementsData.Add(AchievementManager.SLIPPER_PRESSED, new AchievementData("GUI/Achivement_02", "Cosy Portal"));
        mAchievementsData.Add(AchievementManager.BUTTON_PRESSED, new AchievementData("GUI/Achivement_02", "Push the Button"));
    }

    public void Update()
    {
        // If ShowGUI finds no data for the id, mGUIObject stays null and the next queued id is
        // tried on the next frame.
        if(mAchievementsQueue.Count > 0 && mGUIObject == null)
        {
            ShowGUI(mAchievementsQueue.Dequeue());
        }

        // Each branch runs only once the panel's current animation has ended, so a popup plays its
        // start animation, then its end animation, and is destroyed on a later frame.
        if(mGUIObject != null && !mGUIObjectPanel.AnimationPlaying)
        {
            if(mGUIState == GUIState.NONE)
            {
                mGUIObjectPanel.PlayAnimation(mGUIObjectPanel.mStartAnimation);
                mGUIState = GUIState.SHOW;
            }
            else if(mGUIState == GUIState.SHOW)
            {
                mGUIObjectPanel.PlayAnimation(mGUIObjectPanel.mEndAnimation);
                mGUIState = GUIState.HIDE;
            }
            else if(mGUIState == GUIState.HIDE)
            {
                mGUIState = GUIState.NONE;
                Destroy(mGUIObject);
                mGUIObject = null;
                mGUIObjectPanel = null;
            }
        }
    }

    public void ShowAchievement(string _id)
    {
        if(string.IsNullOrEmpty(_id))
        {
            return;
        }
        // An id that is already waiting is not queued twice; an id whose popup is on screen has
        // already been dequeued, so it can be queued again.
        if(!mAchievementsQueue.Contains(_id))
        {
            mAchievementsQueue.Enqueue(_id);
        }
    }

    /// <summary>
    /// Shows a GUI.
    /// </summary>
    private void ShowGUI(string _id)
    {
        AchievementData curAchData;
        if(!mAchievementsData.TryGetValue(_id, out curAchData))
        {
            return;
        }

        mGUIObject = Instantiate(mPrefab) as GameObject;
        mGUIObjectPanel = mGUIObject.GetComponent<GuiPanel>();

        // The prefab must have children named AchievementIcon and AchievementName with these
        // components; Transform.Find returns null for a missing child and the next access then
        // throws.
        GuiPanel iconPanel = mGUIObject.transform.Find("AchievementIcon").gameObject.GetComponent<GuiPanel>();
        iconPanel.mTexture = Resources.Load(curAchData.mIconId) as Texture;
        GuiLabel iconLabel = mGUIObject.transform.Find("AchievementName").gameObject.GetComponent<GuiLabel>();
        iconLabel.mText = curAchData.mName;

        // Keeps the popup alive across scene loads.
        DontDestroyOnLoad(mGUIObject);

    }

    /// <summary>
    /// Icon resource path and display name for one achievement.
    /// </summary>
    private class AchievementData
    {
        public string mIconId;
        public string mName;

        public AchievementData(string _icon, string _name)
        {
            mIconId = _icon;
            mName = _name;
        }
    }

    /// <summary>
    /// Popup lifecycle steps that Update walks through in order, then resets to NONE.
    /// </summary>
    private enum GUIState
    {
        NONE    = 0,
        SHOW    = 1,
        HIDE    = 2,
    }



}
