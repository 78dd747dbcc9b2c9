/*
 * Shows the legal screen. "back" closes it, and the EULA, Policy and Terms buttons open their
 * pages in the system browser through Application.OpenURL.
 */
using UnityEngine;

#pragma warning disable 108

public class EULAScreen : BaseGameScreen {
    private ProfileManager.Profile mCurPlayer;
    
    public EULAScreen() {
        mPrefabId = "Prefabs/GUI/Screens/EULAScreen";
    }
    
    public override void SetData(GameScreenData _data, GameObject[] _screens) {
        base.SetData(_data, _screens);
        
        mScreenData = new GameScreenData();
    }
    
    /// <summary>
    /// Reports true for every id, including ones it ignores; the done handlers receive an empty
    /// GameScreenData.
    /// </summary>
    public override bool OnClick(string _buttonId) {
        if (_buttonId == "back") {
            CloseScreen();
        }
        if (_buttonId == "EULA") {
            Application.OpenURL( "http://terms.example/legalapp/mobileeula/US/en/OTHER/");
        } else if (_buttonId == "Policy") {
            Application.OpenURL( "http://terms.example/legalapp/WEBPRIVACY/US/en/PC/");
        } else if (_buttonId == "Terms") {
            Application.OpenURL( "http://terms.example/legalapp/WEBTERMS/US/en/PC/");
        }
        return true;
    }
}
