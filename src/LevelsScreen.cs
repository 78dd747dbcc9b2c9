/*
 * Builds the level-select grid for the current episode and handles purchases from it. Start reads
 * the player's finished levels, works out the furthest unlocked level, then gives every level
 * button open, locked or starred art and records the locked ones. OnClick either passes the chosen
 * level or "back" on in mScreenData and closes the screen, or opens the yes/no unlock dialog for a
 * locked button. A "yes" answer locks input and starts the purchase until OnOperationComplete
 * fires. OnLevelsOpened is registered with the purchase singleton and reopens every recorded
 * locked button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class LevelsScreen : BaseGameScreen
{
    public LevelsScreen()
    {
        mPrefabId = "Prefabs/GUI/Screens/LevelsScreen";
    }
    
    /// <summary>
    /// The episode comes from the incoming data, while outgoing data starts empty so that only this
    /// screen's choices are passed on.
    /// </summary>
    public override void SetData(GameScreenData _data, GameObject[] _screens)
    {
        base.SetData(_data, _screens);
        mScreenData = new GameScreenData();
        mEpisodeData = Data.TryGetData<Episode>("episode");
    }

    public void Start()
    {
        base.Start();

        // This episode index selects which finished-level list is read from the current profile
        // below.
        mCurEpisode = Data.TryGetData<int>("curEpisode");

        if(mEpisodeData == null)
        {
            Debug.LogError("No Episode Data in for Levels Screen");
        }

        int curAllStars = ProfileManager.Instance.GetCurProfile().GetCurStars(0, 5);

        GuiNumbers[] numbers = mCurrentObject.GetComponentsInChildren<GuiNumbers>();
        // Only the first child GuiNumbers named "Stars" gets the total; Resize runs after the text
        // changes.
        foreach(GuiNumbers number in numbers)
        {
            if(number.name == "Stars")
            {
                number.mText = curAllStars.ToString();
                number.Resize();
                break;
            }
        }

        mYesNoDialog = mCurrentObject.GetComponentInChildren<YesNoDialog>();
        mYesNoDialog.OnButtonClick += DialogButtonClick;

        mConnectionDialog = mCurrentObject.GetComponentInChildren<AppStoreConnectionDialog>();
        if(mConnectionDialog == null)
        {
            Debug.LogError("no AppStoreConnectionDialog in screen");
        }

        // Registered so that a later successful unlock can redraw the buttons on this screen.
        InAppPurchaseIOS.Instance.mOnLevelsOpened = OnLevelsOpened;

        IList<ProfileManager.LevelResult> curEpisodesLevels = ProfileManager.Instance.GetCurProfile().GetDoneLevels(mCurEpisode);
        // A missing list is treated as no progress, so the unlock logic below falls back to
        // nextLevelInd 0.
        if (curEpisodesLevels == null) curEpisodesLevels= new List<ProfileManager.LevelResult>();

        IList<ProfileManager.LevelResult> doneLevels = curEpisodesLevels;

        int nextLevelInd = 0;

        // Finds the finished entry with the highest mLevel. If that entry has mRavelsCount 0 it
        // counts as unfinished and is itself next; otherwise the level after it is. Example:
        // entries 0, 1 and 2, with level 2 at 4 ravels, give next 3; with level 2 at 0 ravels they
        // give next 2.
        if (doneLevels.Count > 0)
        {
            int lastLevelInd = 0;

            for (int i = 0; i < doneLevels.Count; i++ )
            {
                if (doneLevels[i].mLevel > doneLevels[lastLevelInd].mLevel)
                {
                    lastLevelInd = i;
                }
            }

            ProfileManager.LevelResult lastLevel = doneLevels[lastLevelInd];
            
            nextLevelInd = (lastLevel.mRavelsCount == 0) ? lastLevel.mLevel : lastLevel.mLevel + 1;
        }
                
        mBG  = Resources.Load(mEpisodeData.TextureBackGroundName) as Texture2D;
        mCurrentObject.transform.Find("levels/backscreen").gameObject.GetComponent<GuiPanel>().mTexture=mBG;
        
        Texture2D levelNormal = Resources.Load("GUI/LevelsScreen/level_icon2") as Texture2D;
        Texture2D levelDown   = Resources.Load("GUI/LevelsScreen/level_icon_down2") as Texture2D;
        Texture2D lockedNormal= Resources.Load("GUI/LevelsScreen/level_closed") as Texture2D;
        Texture2D lockedDown  = Resources.Load("GUI/LevelsScreen/level_closed_down") as Texture2D;

        mLockedLevels = new List<string>();

        GuiButton[] buttons = mCurrentObject.GetComponentsInChildren<GuiButton>();
        foreach(GuiButton button in buttons)
        {
            // Dialog and navigation buttons are skipped; every other GuiButton is treated as a
            // level button matched by name to a level's ButtonId.
            if (button.name == "no")        continue;
            if (button.name == "yes")       continue;
            if (button.name == "back")      continue;
            if (button.name == "ok")        continue;
            if (button.name == "animation") continue;

            GuiPanel[] starsPanels = button.GetComponentsInChildren<GuiPanel>();
            // All star panels start hidden and are shown again only for levels with a result.
            foreach (GuiPanel star in starsPanels) star.enabled = false;

            ProfileManager.LevelResult level = null;
            // Finds the result whose level index maps to this button's ButtonId, skipping indices
            // outside the episode. If several match, the last one wins.
            foreach (ProfileManager.LevelResult _level in doneLevels)
            {
                if (_level.mLevel < mEpisodeData.Levels.Count && mEpisodeData.Levels[_level.mLevel].ButtonId == button.name)
                {
                    level = _level;
                }
            }

            string trueButtonName = button.name;

            // SingleOrDefault throws if two levels share this ButtonId and returns null when none
            // does.
            OneLevel curLevel = mEpisodeData.Levels.SingleOrDefault(id => id.ButtonId == trueButtonName);

            // Each of the first three child panels is shown when the score reaches its threshold
            // in Core, so a level button needs at least three GuiPanel children.
            if (level != null && level.mRavelsCount > 0)
            {
                starsPanels[0].enabled = level.mScore >= Core.mStarScores1;
                starsPanels[1].enabled = level.mScore >= Core.mStarScores2;
                starsPanels[2].enabled = level.mScore >= Core.mStarScores3;
            }
            else if (level != null && level.mRavelsCount == 0)
            {
                // A level with a result but zero ravels gets the open icon without stars.
                button.SetTextures(levelNormal, levelDown, null);
            }
            else if (curLevel != null && ((level == null && nextLevelInd >= mEpisodeData.Levels.IndexOf(curLevel)) || OptionsManager.Instance.mLevelsOpened))
            {
                // A level without a result is open when its index is at or below nextLevelInd, or
                // when every level is unlocked by the options. Example: nextLevelInd 3 opens
                // indices 0 to 3.
                button.SetTextures(levelNormal, levelDown, null);
            }
            else
            {
                button.SetTextures(lockedNormal, lockedDown, null);        
                GuiNumbers starsNumber = button.gameObject.GetComponent<GuiNumbers>();
                if(starsNumber != null)
                {
	                starsNumber.enabled = false;
                }

                // A button without a level definition is hidden. A defined level is remembered as
                // locked, so OnClick offers a purchase and OnLevelsOpened can reopen it.
                if (curLevel == null)
                {
                    button.gameObject.active = false;
                }
                else
                {
                        mLockedLevels.Add(button.name);
                }
            }
        }
    }

    public override void UninitScreen()
    {
        base.UninitScreen();

	}

    public override bool OnClick(string _buttonId)
    {
        // Input is ignored while a purchase is running or while the dialog is showing.
        if (mLockGUI) return false;

        if (mYesNoDialog.Active) return false;

        OneLevel level = mEpisodeData.Levels.SingleOrDefault(id => id.ButtonId == _buttonId);

        if (_buttonId == "back")
        {
            // The background texture is unloaded here because it was loaded by hand in Start.
            mScreenData.AddData("backButton", true);
            Resources.UnloadAsset(mBG);
            CloseScreen();
            return true;
        }

        if (level != null)
        {
            // A locked level asks for the unlock price instead of opening. The price string comes
            // from the purchase service.
            if (mLockedLevels.Contains(_buttonId))
            {
                if (mYesNoDialog.Active) return true;

                string price = InAppPurchaseIOS.Instance.GetIAPPrice("com.zalrizo.wakethecat.unlock");

                mYesNoDialog.SetData("Unlock all levels for " + price + "?");
                mYesNoDialog.SetActive(true);

                return true;
            }

            // A playable level is passed on as "selected_level", with backButton false.
            mScreenData.AddData("backButton", false);
            mScreenData.AddData("selected_level", level);
            CloseScreen();
            return true;
        }

        return false;
    }

    
    /// <summary>
    /// Only "yes" continues. The connection dialog shows and input stays locked until the purchase
    /// reports completion. The handler is attached before Buy so that the completion callback is
    /// not missed.
    /// </summary>
    private void DialogButtonClick(bool _result)
    {
        if (!_result) return;

        if (mConnectionDialog != null)
        {
            mConnectionDialog.SetActive(true);
        }

        mLockGUI = true;
        InAppPurchaseIOS.Instance.mOnOperationComplete += OnOperationComplete;
        InAppPurchaseIOS.Instance.Buy("com.zalrizo.wakethecat.unlock");
    }
    
    private void OnOperationComplete()
    {
        mLockGUI = false;
        // Unsubscribing keeps handlers from stacking when the player buys more than once.
        InAppPurchaseIOS.Instance.mOnOperationComplete -= OnOperationComplete;

        if (mConnectionDialog != null)
        {
            mConnectionDialog.SetActive(false);
        }
    }

    
    /// <summary>
    /// Gives every recorded locked button the open art and shows its star number again, then clears
    /// the list so OnClick opens those levels.
    /// </summary>
    private void OnLevelsOpened()
    {
        Debug.Log("OnLevelsOpened");

        Texture2D levelNormal = Resources.Load("GUI/LevelsScreen/level_icon2") as Texture2D;
        Texture2D levelDown   = Resources.Load("GUI/LevelsScreen/level_icon_down2") as Texture2D;

        GuiButton[] buttons = mCurrentObject.GetComponentsInChildren<GuiButton>();
        foreach(GuiButton button in buttons)
        {
            if (!mLockedLevels.Contains(button.name)) continue;
            button.SetTextures(levelNormal, levelDown, null);
            GuiNumbers starsNumber = button.gameObject.GetComponent<GuiNumbers>();
            if(starsNumber != null)
            {
	            starsNumber.enabled = true;
            }
        }

        mLockedLevels = new List<string>();
    }

    private Episode mEpisodeData;
    private int mCurEpisode;
    private Texture mBG;
    private List<string> mLockedLevels;
    private YesNoDialog mYesNoDialog;
    private AppStoreConnectionDialog mConnectionDialog;
    private bool mLockGUI;
}
