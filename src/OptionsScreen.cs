/*
 * Options screen: three checkboxes for sound, music and notifications that are saved at once, a
 * game reset that needs "Yes" held for several seconds, and purchase restore. Each button id is
 * stored as "selection". Other buttons close the screen. The reset relies on two dialog events:
 * pressing "Yes" starts a timer that Update checks, and releasing any button cancels it.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class OptionsScreen : BaseGameScreen
{
    public OptionsScreen()
    {
        mPrefabId = "Prefabs/GUI/Screens/OptionsScreen";
    }

    public void Start()
    {
        base.Start();

        // The checkboxes are found by name. All three must exist, because the lines below use them
        // without a null check.
        GuiCheckBox[] checkBoxes = mCurrentObject.GetComponentsInChildren<GuiCheckBox>();
        foreach(GuiCheckBox checkBox in checkBoxes)
        {
            if (checkBox.name == "SoundCheckBox")
                mSoundCheckBox = checkBox;
            else if (checkBox.name == "MusicCheckBox")
                mMusicCheckBox = checkBox;
            else if (checkBox.name == "NotificationCheckBox")
                mNotificationCheckBox = checkBox;
        }

        mYesNoDialog = mCurrentObject.GetComponentInChildren<YesNoDialog>();
        
        mSoundCheckBox.mChecked = OptionsManager.Instance.mSoundOn;
        mMusicCheckBox.mChecked = OptionsManager.Instance.mMusicOn;
        mNotificationCheckBox.mChecked = OptionsManager.Instance.mNotificationsOn;

        mConnectionDialog = mCurrentObject.GetComponentInChildren<AppStoreConnectionDialog>();
        if(mConnectionDialog == null)
        {
            Debug.LogError("no AppStoreConnectionDialog in screen");
        }
    }

    public void OnGUI()
    {
        if (mLockGUI) return;
    }

    public void Update()
    {
        base.Update();
        // A zero start time means no "Yes" hold is in progress. After mHoldResetDuration seconds
        // of holding, profiles are reset, the dialog handlers are removed and the screen closes
        // with selection "Back". Example: pressed at 10.0, the reset fires on the first frame at
        // or after 13.0.
        if (mYesNoDialog != null && mYesNoDialog.Active && mHoldResetStartTime != 0f)
        {
            float elapsedTime = Time.time - mHoldResetStartTime;
            if (elapsedTime >= mHoldResetDuration)
            {
                ProfileManager.Instance.ResetProfiles();

                mYesNoDialog.OnButtonClick -= DialogButtonClick;
                mYesNoDialog.OnButtonClickBegin -= DialogButtonClickBegin;
                mYesNoDialog.SetActive(false);

                mHoldResetStartTime = 0f;

                mScreenData.AddData("selection", "Back");
                CloseScreen();
            }
        }
    }
    
    /// <summary>
    /// Only a press on "Yes" starts the hold timer.
    /// </summary>
    private void DialogButtonClickBegin(bool _result)
    {
        if (_result)
        {
            mHoldResetStartTime = Time.time;
        }
    }

    /// <summary>
    /// Releasing before the duration ends clears the timer and detaches both handlers, so the reset
    /// is cancelled and the dialog must be opened again.
    /// </summary>
    private void DialogButtonClick(bool _result)
    {
        mHoldResetStartTime = 0f;

        mYesNoDialog.OnButtonClick -= DialogButtonClick;
        mYesNoDialog.OnButtonClickBegin -= DialogButtonClickBegin;
    }

    public override void SetData(GameScreenData _data, GameObject[] _screens)
    {
        base.SetData(_data, _screens);
        mScreenData = new GameScreenData();
    }

    public override void OnChecked(string _buttonId, bool _checked)
    {
        if (mLockGUI) return;

        if (_buttonId == "SoundCheckBox")
        {
            OptionsManager.Instance.mSoundOn = _checked;
        }
        else if (_buttonId == "MusicCheckBox")
        {
            OptionsManager.Instance.mMusicOn = _checked;
        }
        else if (_buttonId == "NotificationCheckBox")
        {
            OptionsManager.Instance.mNotificationsOn = _checked;
        }

        // Music playback follows the stored setting after any checkbox change, not only the music
        // checkbox.
        if (OptionsManager.Instance.mMusicOn)
        {
            SoundSystem.Instance.PlayAllMusic();
        }
        else
        {
            SoundSystem.Instance.StopAllMusic();
        }

        OptionsManager.Instance.SaveOptions();

        base.OnChecked(_buttonId, _checked);
    }

    public override bool OnClick(string _buttonId)
    {
        if (mLockGUI) return false;

        // Stored before branching, so whatever closes the screen passes on the id of the button
        // pressed.
        mScreenData.AddData("selection", _buttonId);

        if (_buttonId == "ResetGame")
        {
            // The timer is cleared and the handlers attached each time the dialog opens. They are
            // detached either on release or when the reset fires.
            mHoldResetStartTime = 0f;

            mYesNoDialog.OnButtonClick += DialogButtonClick;
            mYesNoDialog.OnButtonClickBegin += DialogButtonClickBegin;

            mYesNoDialog.SetData("All progress will be lost. Are you sure you want to reset game? (hold \"Yes\" button for 3 seconds to reset the progress)");
            mYesNoDialog.SetActive(true);

            return true;
        }
        else if (_buttonId == "Restore")
        {
            if (mConnectionDialog != null)
            {
                mConnectionDialog.SetActive(true);
            }

            // Input stays locked until the restore reports completion through OnOperationComplete.
            mLockGUI = true;
            InAppPurchaseIOS.Instance.mOnOperationComplete += OnOperationComplete;
            InAppPurchaseIOS.Instance.Restore();
            return true;
        }
        else
        {
            CloseScreen();
        }

        return true;
    }

    private void OnOperationComplete()
    {
        mLockGUI = false;
        // Unsubscribing keeps handlers from stacking over repeated restores.
        InAppPurchaseIOS.Instance.mOnOperationComplete -= OnOperationComplete;

        if (mConnectionDialog != null)
        {
            mConnectionDialog.SetActive(false);
        }
    }

    private GuiCheckBox mSoundCheckBox;
    private GuiCheckBox mMusicCheckBox;
    private GuiCheckBox mNotificationCheckBox;
    private YesNoDialog mYesNoDialog;
    private AppStoreConnectionDialog mConnectionDialog;
    private bool mLockGUI;
    private float mHoldResetStartTime;
    private float mHoldResetDuration = 3f;
}
