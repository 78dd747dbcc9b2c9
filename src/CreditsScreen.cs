/*
 * Shows the credits prefab and closes on any button, passing an empty GameScreenData to the done
 * handlers.
 */
using UnityEngine;

#pragma warning disable 108

public class CreditsScreen : BaseGameScreen {
    private ProfileManager.Profile mCurPlayer;
    
    public CreditsScreen() {
        mPrefabId = "Prefabs/GUI/Screens/CreditsScreen";
    }
    
    public override void SetData(GameScreenData _data, GameObject[] _screens) {
        base.SetData(_data, _screens);
        
        mScreenData = new GameScreenData();
    }
    
    /// <summary>
    /// Every id closes the screen, whether it is known or not.
    /// </summary>
    public override bool OnClick(string _buttonId) {
        CloseScreen();
        return true;
    }
}
