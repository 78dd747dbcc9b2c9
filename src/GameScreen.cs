/*
 * Runs the in-level HUD: it binds to the scene's GameManager, shows the used-ravel count, drives
 * the pause menu, and manages the hint button, its one-hour cooldown and the in-app purchase that
 * removes that cooldown. GameManager reports level completion through mOnLevelDone, after which
 * the screen records win, ravel count and play time in mScreenData and closes; buttons set the
 * quit, changeLevel, skip or restart flags instead. Level time excludes both menu pauses and store
 * waits, tracked in mPauseTime and mLockTime.
 */
using System;
using UnityEngine;

public class GameScreen : BaseGameScreen {

    public GameScreen() {
        mPrefabId = "Prefabs/GUI/Screens/GameScreen";
    }

    public override void SetData(GameScreenData _data, GameObject[] _screens) {
        base.SetData(_data, _screens);

        mScreenData = new GameScreenData();

        // All four exit flags start false, so the next screen can read each one however this
        // screen is closed; the handler for the chosen button later overwrites one with true.
        mScreenData.AddData("quit", false);
        mScreenData.AddData("changeLevel", false);
        mScreenData.AddData("skip", false);
        mScreenData.AddData("restart", false);
    }

    public void Start() {
        base.Start();

        // When the store reports the timer unlocked, OnUnlockHints refreshes the hint button
        // textures.
        InAppPurchaseIOS.Instance.mOnTimerUnlocked = OnUnlockHints;

        mGameManager = FindObjectOfType(typeof(GameManager)) as GameManager;

        // Without a GameManager the rest of setup is skipped, leaving labels, menu and callbacks
        // unbound.
        if (mGameManager == null) {
            Debug.LogError("No GameManager in level");
            return;
        }

        LoadResources();     
        
        mRavelsCountLabel = mCurrentObject.transform.Find("ravelsCount").gameObject.GetComponent<GuiNumbers>();
        if (mRavelsCountLabel == null) {
            Debug.LogError("Can't find Ravel counter label Object on Level!");
            return;
        }        

		mHintButton = mCurrentObject.transform.Find("hint").gameObject.GetComponent<GuiButton>();
		if (mHintButton == null) {
			Debug.LogError("Can't find Hint button label Object on Level!");
			return;
		}

        // The counter text gets a leading space; mLastRavelsCount lets Update rewrite it only when
        // the count changes.
        mRavelsCountLabel.mText = string.Format(" {0}", mGameManager.UsedRavels);
        mRavelsCountLabel.Resize();
        mLastRavelsCount = mGameManager.UsedRavels;

        // GameManager calls back into this screen when the level ends and when it wants the hint
        // help panel shown.
        mGameManager.mOnLevelDone = OnLevelDone;
        mGameManager.mOnShowHintHelp = OnHintHelp;

        // Menu
        mMenuActive = false;
        mMenu = mCurrentObject.transform.Find("panel").gameObject.GetComponent<GuiPanel>();
        mMenu.gameObject.SetActiveRecursively(mMenuActive);

        mHintHelpActive = false;
        mHintHelp = mCurrentObject.transform.Find("unlockHelp").gameObject.GetComponent<GuiPanel>();
        mHintHelp.SetEnabled(mHintHelpActive);

        mConnectionDialog = mCurrentObject.GetComponentInChildren<AppStoreConnectionDialog>();
        mYesNoDialog = mCurrentObject.transform.Find("YesNoDialog").gameObject.GetComponent<YesNoDialog>();

        // Level time is measured from here; OnLevelDone subtracts paused and store-wait spans from
        // it.
        mStartTime = DateTime.Now;

        mGameManager.BroadcastMessage("OnLevelBegin", SendMessageOptions.DontRequireReceiver);

        InitHintGUI();
    }

    /// <summary>
    /// When the application is sent to the background, the pause menu is opened if it is not
    /// already, which also starts the pause timer.
    /// </summary>
    public void OnApplicationPause(bool pause) {
        if (pause) {
            if (!mMenuActive)
                SwitchMenu();
        }
    }

    public void Update() {
        base.Update();

        if (mGameManager != null) {
            if (mLastRavelsCount != mGameManager.UsedRavels) {
                mRavelsCountLabel.mText = string.Format(" {0}", mGameManager.UsedRavels);
                mRavelsCountLabel.Resize();
                mLastRavelsCount = mGameManager.UsedRavels;
            }
        }

        // Time is frozen only after the menu's opening animation has finished, so the animation
        // plays out before the game stops.
        if (mMenuActivated) {
            if (!mMenu.AnimationPlaying ) {
                mMenuActivated = false;
                Time.timeScale = 0;
            }
        }
    }

    public override void UninitScreen() {
        if (mGameManager != null) {
            mGameManager = null;
        }

        base.UninitScreen();
    }

    /// <summary>
    /// Each exit path calls this, so listeners on the GameManager get OnLevelEnd before the screen
    /// closes; mGameManager must still be set at this point.
    /// </summary>
    protected override void CloseScreen() {
        mGameManager.BroadcastMessage("OnLevelEnd", SendMessageOptions.DontRequireReceiver);

        base.CloseScreen();
    }

    // ---------------------------------------------------------------------------------------------------
    private void OnTimerUnlockButtonClick(bool _result) {
        // On yes, the GUI is locked, the game paused and the store purchase started;
        // OnOperationComplete undoes the lock and pause. The dialog handler is removed whatever
        // the answer, so it fires only for this one dialog.
        if (_result) {
            if (mConnectionDialog != null)
                mConnectionDialog.SetActive(true);

            mLockGUI = true;
            mStartLockTime = DateTime.Now;

            mGameManager.Pause();

            InAppPurchaseIOS.Instance.mOnOperationComplete += OnOperationComplete;
            
            InAppPurchaseIOS.Instance.Buy(OptionsManager.mTimerUnlockedId);
        }

        mYesNoDialog.OnButtonClick -= OnTimerUnlockButtonClick;
    }

    private void OnOperationComplete() {
        // Every store wait of the level is taken off the level time.
        mLockTime += (DateTime.Now - mStartLockTime);
        mLockGUI = false;

        // Resumes the game paused in OnTimerUnlockButtonClick and unsubscribes so later store
        // operations don't reach this handler.
        mGameManager.Resume();

        InAppPurchaseIOS.Instance.mOnOperationComplete -= OnOperationComplete;

        if (mConnectionDialog != null)
            mConnectionDialog.SetActive(false);
    }

    // ---------------------------------------------------------------------------------------------------
    private void OnHintUseButtonClick(bool _result) {
        // On yes, the hint is shown and the button switches to its hide textures; the dialog
        // handler is removed in every case.
        if (_result) {
            if (mHintState == HintState.NONE) {
                mGameManager.ShowHint(mHintState == HintState.HIDED);
                mHintState = HintState.ACTIVE;
                InitHintGUI();
            }
        }

        mYesNoDialog.OnButtonClick -= OnHintUseButtonClick;
    }

    // Level completed
    private void OnLevelDone(bool _win, int _ravelsCount) {
        mScreenData.AddData("win", _win);
        mScreenData.AddData("ravelsCount", _ravelsCount);        
        // Reported time is wall-clock time since Start minus menu pauses and store waits; e.g. 5
        // min elapsed, 40 s paused and 20 s in the store gives 4 min.
        mScreenData.AddData("time", (DateTime.Now - mStartTime) - mPauseTime - mLockTime);

        CloseScreen();
    }

    private void OnHintHelp() {
        // The flag keeps the start animation from replaying while the panel is already shown.
        if (mHintHelp == null || mHintHelpActive)
            return;

        mHintHelpActive = true;
        mHintHelp.SetEnabled(mHintHelpActive);

        mHintHelp.PlayAnimation("UnlockHelpStart");
    }

    private void HideHintHelp() {
        if (mHintHelp == null || !mHintHelpActive)
            return;

        mHintHelp.PlayAnimation("UnlockHelpEnd");

        mHintHelpActive = false;
        mHintHelp.SetEnabled(mHintHelpActive);       
    }

    public void OnGUI() {
        // Any mouse press anywhere hides the hint help panel.
        if (Event.current.type == EventType.mouseDown) {
            HideHintHelp();
        }
    }
    

    public override bool OnClick(string _buttonId) {
        // Returns false for every button while a purchase is pending.
        if (mLockGUI)
            return false;

        switch (_buttonId) {
            case "replay":
                // Replay sets the restart flag and closes the screen, while restart below resets
                // the level in place and keeps the screen open.
                mScreenData.AddData("restart", true);
                if (mGameManager != null) {
                    mGameManager.BroadcastMessage("OnLevelReplay", SendMessageOptions.DontRequireReceiver);
                    mGameManager.Replay();
                }
                CloseScreen();
                break;
            case "restart":
                mGameManager.BroadcastMessage("OnLevelReset", SendMessageOptions.DontRequireReceiver);
                mGameManager.Reset();
                break;
            // Both buttons toggle the pause menu, opening or closing it.
            case "Menu":
            case "resume":
                SwitchMenu();
                break;
            case "levelSelect":
                mScreenData.AddData("changeLevel", true);
                CloseScreen();
                break;

            case "skip":
                mScreenData.AddData("skip", true);
                CloseScreen();
                break;

            case "quit":
                mScreenData.AddData("quit", true);
                CloseScreen();
                break;

            case "hint":
				OnHintPressed();
                break;
            
            default:
                return false;
        }
        return true;
    }

    private void OnUnlockHints() {
        InitHintGUI();
    }

    private void OnHintPressed() {
		// Cooldown is 3600 seconds. mLastHintUseTime counts seconds from a fixed base date; e.g. a
		// last use 2700 seconds ago leaves 900 seconds, shown as 15 min 0 sec.
		int _time = 3600;
		
		DateTime _currentTime = new DateTime(2012, 1, 1).AddSeconds(OptionsManager.Instance.mLastHintUseTime); 				
		int _diffTime = (int)(DateTime.Now - _currentTime).TotalSeconds;

		int _timeLeft = _time - _diffTime;
        
        if(   _timeLeft  >  0     ) {
            
            // During the cooldown, with the timer not unlocked and no hint shown yet, the player
            // is offered the purchase, with the no button showing the wait textures; otherwise the
            // hint toggles between shown and hidden.
            if(   !OptionsManager.Instance.mTimerUnlocked    &&    mHintState == HintState.NONE   ) {
                int _mins = Mathf.FloorToInt(   _timeLeft / 60.0f   );
                int _secs = _timeLeft - _mins * 60;
                
                string _text;
                string   _price   =   InAppPurchaseIOS.Instance.GetIAPPrice(   OptionsManager.mTimerUnlockedId   );

                if(   _mins  >  0   ) 
                    _text  =    string.Format(  "Your next hint will be available in {0} min {1} sec. Don't want to wait between hints? Removes the delay between hints for " + _price + "!",   _mins,  _secs   );
                else 
                    _text  =   string.Format(  "Your next hint will be available in {0} sec. Don't want to wait between hints? Removes the delay between hints for " + _price + "!",   _secs   );

                mYesNoDialog.SetButton("no", mWaitNorm, mWaitPressed);
                mYesNoDialog.OnButtonClick += OnTimerUnlockButtonClick;
                mYesNoDialog.SetData(_text);            
                mYesNoDialog.SetActive(true);
            }
            else if (mHintState == HintState.NONE || mHintState == HintState.HIDED) {
                // The argument is true when a hidden hint is being shown again.
                mGameManager.ShowHint(mHintState == HintState.HIDED);
                mHintState = HintState.ACTIVE;
            }
            else if (mHintState == HintState.ACTIVE) {
                mGameManager.HideHint();
                mHintState = HintState.HIDED;
            }
        }
        else {            
            // After the cooldown, the first hint of the level asks for confirmation and is shown
            // through OnHintUseButtonClick.
            if (!OptionsManager.Instance.mTimerUnlocked && mHintState == HintState.NONE) {
                string _text = "You can request a hint for free once per hour. Use it now?";
                mYesNoDialog.SetButton("no", mNoNorm, mNoPressed);
                mYesNoDialog.OnButtonClick += OnHintUseButtonClick;
                mYesNoDialog.SetData(_text);
                mYesNoDialog.SetActive(true);
            }
            else if (mHintState == HintState.NONE || mHintState == HintState.HIDED) {
                mGameManager.ShowHint(mHintState == HintState.HIDED);
                mHintState = HintState.ACTIVE;
            }
            else if (mHintState == HintState.ACTIVE) {
                mGameManager.HideHint();
                mHintState = HintState.HIDED;
            }           
        }

        // Button textures are refreshed after every press so they match the new state and
        // cooldown.
        InitHintGUI();       
	}

    private void InitHintGUI() {
        // Texture pairs follow the state: timer textures while the cooldown runs and the timer is
        // not unlocked, plain hint textures otherwise, used textures when hidden and hide textures
        // when shown.
        if (mHintState == HintState.NONE) {            
			int _time = 3600;		
		
			DateTime _currentTime = new DateTime(2012, 1, 1).AddSeconds(OptionsManager.Instance.mLastHintUseTime);
			int _diffTime = (int)(DateTime.Now - _currentTime).TotalSeconds;
		
			int _timeLeft = _time - _diffTime;

			if (_timeLeft > 0 && !OptionsManager.Instance.mTimerUnlocked) {
				mHintButton.SetTextures(mHintTimerNorm, mHintTimerPressed, null);
			}
			else {
				mHintButton.SetTextures(mHintNorm, mHintPressed, null);         
			}			
        }
        else if (mHintState == HintState.HIDED) {
            mHintButton.SetTextures(mHintUsedNorm, mHintUsedPressed, null);
        }
        else if (mHintState == HintState.ACTIVE) {
            mHintButton.SetTextures(mHintHideNorm, mHintHidePressed, null);
        }
    }

    // Func for switch menu
    private void SwitchMenu() {
        // Clicks are ignored while the opening animation runs, since Update still has to freeze
        // time when it ends.
        if (mMenuActivated)
            return;

        mMenuActive = !mMenuActive;

        mMenu.gameObject.SetActiveRecursively(mMenuActive);

        mGameManager.BroadcastMessage("OnLevelPause", mMenuActive, SendMessageOptions.DontRequireReceiver);

        // Closing restores normal time and adds this pause to mPauseTime; opening starts the pause
        // clock and lets Update set timeScale to zero after the animation.
        if (!mMenuActive) {
            Time.timeScale = 1.0f;
            mPauseTime += (DateTime.Now - mPauseStart);
        }
        else {
            mMenu.PlayAnimation("GameScreenAnim");
            SoundSystem.Instance.PlaySound(mMenu.mShowSound);

            mPauseStart = DateTime.Now;
            mMenuActivated = true;
        }
    }

    /// <summary>
    /// Hint lifecycle within one level: none shown yet, currently shown, or shown and then hidden.
    /// </summary>
    private enum HintState {
        NONE = 0,
        ACTIVE = 1,
        HIDED = 2,
    }


    // Data for GUI ---------------------------------
    private GameManager   mGameManager;

    private GuiPanel      mMenu;
    private GuiPanel      mHintHelp;

    /// <summary>
    /// mMenuActive tracks whether the pause menu is open; mHintHelpActive whether the hint help
    /// panel is shown.
    /// </summary>
    private bool          mMenuActive;
    private bool          mHintHelpActive;

    private GuiNumbers    mRavelsCountLabel;
    private int           mLastRavelsCount;

    private DateTime      mStartTime;


    private YesNoDialog   mYesNoDialog;


    // ---------------------------------------------
    private GuiButton     mHintButton;
    private HintState     mHintState = HintState.NONE;

    private Texture       mHintNorm;
    private Texture       mHintPressed;
    private Texture       mHintUsedNorm;
    private Texture       mHintUsedPressed;
    private Texture       mHintHideNorm;
    private Texture       mHintHidePressed;
    private Texture       mHintTimerNorm;
    private Texture       mHintTimerPressed;

    private Texture       mNoNorm;
    private Texture       mNoPressed;

    private Texture       mWaitNorm;
    private Texture       mWaitPressed;

    /// <summary>
    /// Resources.Load with an as cast leaves a field null if the asset is missing or isn't a
    /// texture.
    /// </summary>
    private void LoadResources() {      
        mHintNorm       =   ( Resources.Load(  "GUI/hint1"  )          as Texture );
        mHintPressed    =   ( Resources.Load(  "GUI/hint1_pressed"  )  as Texture );

        mHintUsedNorm       =   ( Resources.Load(  "GUI/hint2"          )  as Texture );
        mHintUsedPressed    =   ( Resources.Load(  "GUI/hint2_pressed"  )  as Texture );

        mHintHideNorm       =   ( Resources.Load(  "GUI/hint3"          )  as Texture );
        mHintHidePressed    =   ( Resources.Load(  "GUI/hint3_pressed"  )  as Texture );

        mHintTimerNorm      =   ( Resources.Load(  "GUI/hint4"          )  as Texture );
        mHintTimerPressed   =   ( Resources.Load(  "GUI/hint4_pressed"  )  as Texture );


        mNoNorm             =   ( Resources.Load(  "GUI/No"          )  as Texture );
        mNoPressed          =   ( Resources.Load(  "GUI/No_press"    )  as Texture );

        mWaitNorm           =   ( Resources.Load(  "GUI/I_ll_ wait"         )  as Texture );
        mWaitPressed        =   ( Resources.Load(  "GUI/I_ll_ wait_press"   )  as Texture );
    }


    private AppStoreConnectionDialog  mConnectionDialog;

    /// <summary>
    /// True from the purchase start until OnOperationComplete; mStartLockTime marks when it began
    /// and mLockTime totals all such waits.
    /// </summary>
    private bool        mLockGUI        =   false;
    private DateTime    mStartLockTime        ;
    private TimeSpan    mLockTime             ;


    // for time
    private TimeSpan          mPauseTime   =   new TimeSpan(0);
    private DateTime          mPauseStart       ;    // when we pause time

    /// <summary>
    /// Set while the menu's opening animation plays; Update clears it and freezes time once the
    /// animation is done.
    /// </summary>
    private bool              mMenuActivated  ;
}
