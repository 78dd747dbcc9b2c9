/*
 * Runs the episode selection view. The player drags horizontally to turn the manager's camera,
 * taps a door, and MainMenuManager reports back which episode's door opened. Episodes after the
 * first unlock once the profile's total stars reach that episode's NeedToOpen, or all at once
 * through the in-app purchase. Choosing an available episode writes it into mScreenData and closes
 * the screen. Choosing a locked one offers the purchase in a yes/no dialog, and a confirmed
 * purchase locks input until InAppPurchaseIOS reports the operation complete.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 108

public class EpisodeScreen : BaseGameScreen {
    private GuiButton mLeft;
    private GuiButton mRight;
    
    private LevelsSet mEpisodes = null;
    private int mCurEpisode = 0;
    private YesNoDialog mYesNoDialog = null;
    private List<GuiButton> mRoomButtons = null;
    private MainMenuManager mManager = null;
    
    private GuiButton mUnlockButton;
    private AppStoreConnectionDialog mConnectionDialog = null;

    /// <summary>
    /// Set while a purchase is pending; it blocks drags, door taps and buttons.
    /// </summary>
    private bool mLockGUI = false;
    
    private int mCurStars;
    
    /// <summary>
    /// X position where the current drag started; null when no drag is in progress.
    /// </summary>
    private float? mCoordInitial = null;
    private float mCoordLast;
    
    private EpisodeDoor[] mDoors;
    /// <summary>
    /// The door hit by the last mouse-up. While it is set, input is ignored until OnDoorOpened
    /// clears it.
    /// </summary>
    private EpisodeDoor mCurClicked;
    
    public EpisodeScreen() {
        mPrefabId = "Prefabs/GUI/Screens/EpisodeScreen";
    }
    
    public override void SetData(GameScreenData _data, GameObject[] _screens) {
        base.SetData(_data, _screens);
        
        mScreenData = new GameScreenData();
        
        // Passes the incoming episode through so the handlers still get it. GoToEpisode overwrites
        // it, and "back" discards the whole bag.
        mScreenData.AddData<int>("curEpisode", Data.TryGetData<int>("curEpisode"));
    }
    
    public new void Start() {
        base.Start();
        
        mRoomButtons = new List<GuiButton>();
        
        mManager = FindObjectOfType(typeof(MainMenuManager)) as MainMenuManager;
        
        if (mManager == null) {
            throw new System.Exception("No MainMenuManager in scene");
        }
        
        mConnectionDialog = mCurrentObject.GetComponentInChildren<AppStoreConnectionDialog>();
        if (mConnectionDialog == null) {
            Debug.LogError("no AppStoreConnectionDialog in screen");
        }
        
        // These are plain assignments, so the purchase and manager callbacks hold only this
        // screen's handlers and replace any earlier ones.
        InAppPurchaseIOS.Instance.mOnLevelsOpened = OnLevelsOpened;
        
        mManager.mOnDoorOpened = OnDoorOpened;
        mManager.mOnRoomSeted = SetCurRoom;
        
        mCurEpisode = Data.TryGetData<int>("curEpisode");
        
        // -1 means no previous episode was passed in.
        int prev_curEpisode = -1;
        if (Data.HasData<int>("prevEpisode")) {
            prev_curEpisode = Data.TryGetData<int>("prevEpisode");
        }
        
        mYesNoDialog = mCurrentObject.GetComponentInChildren<YesNoDialog>();
        mYesNoDialog.OnButtonClick += DialogButtonClick;
        
        GuiButton[] allbuttons = mCurrentObject.GetComponentsInChildren<GuiButton>();
        
        // Single throws unless exactly one button has each of these names.
        mLeft = allbuttons.Single(g => g.name == "Left");
        mRight = allbuttons.Single(g => g.name == "Right");
        
        mEpisodes = Data.TryGetData<LevelsSet>("Episodes");
        
        mRoomButtons.Add(allbuttons.Single(g => g.name == "room1"));
        mRoomButtons.Add(allbuttons.Single(g => g.name == "room2"));
        mRoomButtons.Add(allbuttons.Single(g => g.name == "room3"));
        mRoomButtons.Add(allbuttons.Single(g => g.name == "room4"));
        mRoomButtons.Add(allbuttons.Single(g => g.name == "room5"));
        mRoomButtons.Add(allbuttons.Single(g => g.name == "room6"));
        
        mUnlockButton = allbuttons.Single(g => g.name == "unlock");
        // Shown only while the purchase is not owned and the profile has not opened every level.
        // Episodes[0] requires at least one episode to exist.
        mUnlockButton.gameObject.active = 
            !OptionsManager.Instance.mLevelsOpened &&
            !ProfileManager.Instance.GetCurProfile().AllLevelsOpened(mEpisodes.Episodes.Count, mEpisodes.Episodes[0].Levels.Count);
        
        // Room numbers are the episode index plus one, so episode 2 is room 3. With a previous
        // episode, the camera is first placed on its room and then sent to the current one.
        if (prev_curEpisode == -1) {
            mManager.LookAtRoom(mCurEpisode+1, false);
        }
        else {
            mManager.LookAtRoom(prev_curEpisode + 1, true);
            mManager.LookAtRoom(mCurEpisode + 1, prev_curEpisode == mCurEpisode);    
        }
        
        SetButtons();
        
        mDoors = FindSceneObjectsOfType(typeof(EpisodeDoor)) as EpisodeDoor[];
        int num_opened = 0;
        // Must be set before the loop, because EpisodeAvailable compares against it.
        mCurStars = ProfileManager.Instance.GetCurProfile().GetCurStars(0, mEpisodes.Episodes.Count);
        for (int i = 0; i < mEpisodes.Episodes.Count; ++i) {
            bool available = EpisodeAvailable(i) || OptionsManager.Instance.mLevelsOpened;
            if (available) {
                ++num_opened;
            }
            int need_to_open = mEpisodes.Episodes[i].NeedToOpen;
            foreach (EpisodeDoor cur_door in mDoors) {
                if (cur_door.mCurEpisode == i) {
                    cur_door.mStarsNeed = need_to_open;
                    // Several doors can share one episode. Each gets the star requirement and
                    // shows its closed overlay only while the episode is locked.
                    cur_door.mClosed.SetActiveRecursively(!available);
                }
            }
        }
        
        GuiNumbers[] numbers = mCurrentObject.GetComponentsInChildren<GuiNumbers>();
        foreach (GuiNumbers number in numbers) {
            if (number.name == "Stars") {
                number.mText = mCurStars.ToString();
                number.Resize();
                break;
            }
        }
        
        // Plays the help animation while no level of the first episode is done.
        if (ProfileManager.Instance.GetCurProfile().GetDoneLevels(0).Count == 0) {
            mManager.PlayHelpAnimation();
        }
    }

    public void UnlockAllDoors() {
        foreach (EpisodeDoor cur in mDoors) {
            if (cur.mClosed != null) {
                cur.mClosed.SetActiveRecursively(false);
            }
        }
    }
    
    private void OnGUI() {
        if (mLockGUI) {
            return;
        }
        
        if (mCurClicked != null) {
            return;
        }
        
        if (mYesNoDialog.Active) {
            return;
        }
        
        // The first drag event only records the start, and only when the manager reports IsStay.
        // Later events turn the camera by the distance from that start divided by 20: a start of
        // 400 and a current x of 340 give an offset of 3.
        if (Event.current.type == EventType.MouseDrag) {
            if (mCoordInitial == null) {
                if (mManager.IsStay()) {
                    mCoordInitial = Input.mousePosition.x;
                    mCoordLast = Input.mousePosition.x;
                }
                return;
            }
            
            float offset_angle = mCoordLast - Input.mousePosition.x;
            mManager.SetCameraOffsetAngle(offset_angle / 20.0f);
        }
        // On release, a door is picked only when the manager reports IsStay. A drag that was in
        // progress then ends through ReleaseCameraOffsetAngle and refreshes the arrow buttons.
        if (Event.current.type == EventType.mouseUp) {
            if (mManager.IsStay()) {
                mCurClicked = ClickOnDoor();
            }
            if (mCurClicked != null) {
                mManager.CurRoomSelected(EpisodeAvailable(mCurClicked.mCurEpisode));
            }
            if (mCoordInitial == null) {
                return;
            }
            mManager.ReleaseCameraOffsetAngle();
            SetButtons();
            mCoordInitial = null;
        }
    }
            
    /// <summary>
    /// Only "yes" starts the purchase. The completion handler is added before Buy, so a callback
    /// raised during Buy is still caught.
    /// </summary>
    private void DialogButtonClick(bool _result) {
        if (!_result) {
            return;
        }
        
        if (mConnectionDialog != null) {
            mConnectionDialog.SetActive(true);
        }
        
        mLockGUI = true;
        
        InAppPurchaseIOS.Instance.mOnOperationComplete += OnOperationComplete;
        InAppPurchaseIOS.Instance.Buy(OptionsManager.mLevelsOpenedId);

    }
    
    /// <summary>
    /// Removes itself, so repeated purchases do not stack handlers.
    /// </summary>
    private void OnOperationComplete() {
        mLockGUI = false;
        
        InAppPurchaseIOS.Instance.mOnOperationComplete -= OnOperationComplete;
        if (mConnectionDialog != null) {
            mConnectionDialog.SetActive(false);
        }
    }
    
    private void OnLevelsOpened() {
        Debug.Log("OnLevelsOpened");
        UnlockAllDoors();
        if (mUnlockButton != null) {
            mUnlockButton.gameObject.active = false;
        }
    }
    
    private void OnDoorOpened(int _episodeNum) {
        if (mCurClicked == null) {
            Debug.LogWarning("Call OnDoorOpened with null mCurClicked");
            return;
        }

        GoToEpisode(_episodeNum);
        mCurClicked = null;
    }
    
    /// <summary>
    /// Episode 0 and negative indexes are always open. Otherwise, for example, 25 stars against a
    /// NeedToOpen of 30 keeps the episode locked.
    /// </summary>
    private bool EpisodeAvailable(int _episodeNum) {
        if (OptionsManager.Instance.mLevelsOpened) {
            return true;
        }
        if (_episodeNum <= 0) {
            return true;
        }
        
        int need_to_open = mEpisodes.Episodes[_episodeNum].NeedToOpen;
        
        bool available = mCurStars >= need_to_open;
        
        return available;
    }
    
    /// <summary>
    /// mCurEpisode changes even when the episode is locked and the purchase dialog is shown instead
    /// of closing the screen.
    /// </summary>
    private void GoToEpisode(int _episodeNum) {
        mCurEpisode = _episodeNum;
        
        if (mCurEpisode > 0 && !EpisodeAvailable(_episodeNum) && !OptionsManager.Instance.mLevelsOpened) {
            string price = InAppPurchaseIOS.Instance.GetIAPPrice(OptionsManager.mLevelsOpenedId);
            mYesNoDialog.SetData("You don't have enough stars. Earn more by playing the levels, or unlock all levels for " + price + ".");
            mYesNoDialog.SetActive(true);
        }
        else {
            // This AddData overwrites the "curEpisode" copied in SetData.
            mScreenData.AddData<Episode>("episode", mEpisodes.Episodes[mCurEpisode]);
            mScreenData.AddData<int>("curEpisode", mCurEpisode);
            
            ProfileManager.Instance.GetCurProfile().mLastEpisode = mCurEpisode;
            
            ProfileManager.Instance.SaveProfile();
            
            CloseScreen();
        }
    }
    
    private void UnlockAll() {
        if (mYesNoDialog.Active) {
            return;
        }
        string price = InAppPurchaseIOS.Instance.GetIAPPrice(OptionsManager.mLevelsOpenedId);
        mYesNoDialog.SetData("Unlock all levels for " + price + "?");
        mYesNoDialog.SetActive(true);
    }
    
    /// <summary>
    /// Returns the EpisodeDoor on the first hit in the array RaycastAll returns, searching the hit
    /// object and its children; null when nothing matches.
    /// </summary>
    private EpisodeDoor ClickOnDoor() {
        Ray screen_point = mManager.CurCamera.ScreenPointToRay(Input.mousePosition);
        
        RaycastHit[] hits = Physics.RaycastAll(screen_point);
        
        EpisodeDoor r;
        
        foreach (RaycastHit hit in hits) {            
            if ((r = hit.collider.gameObject.GetComponentInChildren<EpisodeDoor>()) != null) {
                return r;
            }
        }
        
        return null;
    }
    
    private void SetButtons() {
        mLeft.enabled = mManager.PrevEnabled();
        mRight.enabled = mManager.NextEnabled();
    }
    
    private void MoveLeft() {
        mManager.LookAtPrevRoom();
        SetButtons();
    }
    
    private void MoveRight() {
        mManager.LookAtNextRoom();
        SetButtons();
    }
    
    /// <summary>
    /// Disables the button at index _roomNum and enables the others.
    /// </summary>
    private void SetCurRoom(int _roomNum) {
        for (int i = 0; i < mRoomButtons.Count; ++i) {
            mRoomButtons[i].SetEnabled(i != _roomNum);
        }
    }
    
    /// <summary>
    /// Returns false for every id, handled or not. Clicks are ignored while a purchase, door
    /// selection or dialog is pending.
    /// </summary>
    public override bool OnClick(string _buttonId) {
        if (mLockGUI) {
            return false;
        }
        
        if (mCurClicked != null) {
            return false;
        }
        if (mYesNoDialog.Active) {
            return false;
        }
        
        switch (_buttonId) {
        case "back":
            mManager.LookAtMainMenu();
            // Nulling mScreenData makes the done handlers receive null instead of an episode.
            mScreenData = null;
            CloseScreen();
            break;
        case "Left":
            MoveLeft();
            break;
        case "Right":
            MoveRight();
            break;
        case "unlock":
            UnlockAll();
            break;
        default:
            return false;
        }
        return false;
    }
}
