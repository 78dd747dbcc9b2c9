/*
 * Main menu: achievements and leaderboards open native overlays and keep this screen open. Any
 * other button hides the UI managed by CrystalSlimlineManager and closes the screen with that
 * button id as "selection".
 */
using System.Runtime.InteropServices;
using UnityEngine;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class StartScreen : BaseGameScreen
{
    private ProfileManager.Profile mCurPlayer;

    public StartScreen()
    {
        mPrefabId = "Prefabs/GUI/Screens/StartScreen";
    }

    /// <summary>
    /// "__Internal" binds these to native functions linked statically into the player, so they
    /// exist only in native device builds.
    /// </summary>
    [DllImport ("__Internal", EntryPoint="ShowLeaderboardUI")]
    public static extern void ShowLeaderboardUI(string _leaderboardId, bool _hideCrystal);

    [DllImport ("__Internal", EntryPoint="ShowAchievementUI")]
    public static extern void ShowAchievementUI(bool _hideCrystal);

    public override void OnStartAnimationDone()
    {
        base.OnStartAnimationDone();
        // The managed UI is switched on only once the intro animation ends, and only if it is not
        // already active.
        if(!CrystalSlimlineManager.IsCrystallUIActive())
        {
            CrystalSlimlineManager.ActivateCrystalUI();
        }
    }

    public override void SetData(GameScreenData _data, GameObject[] _screens)
    {
        base.SetData(_data, _screens);
        mScreenData = new GameScreenData();
    }

    public override bool OnClick(string _buttonId)
    {
        // The boolean passed to both native calls is the inverse of this device-generation check.
        bool iPadDevice = iPhone.generation == iPhoneGeneration.iPad1Gen ||
                          iPhone.generation == iPhoneGeneration.iPad2Gen ||
                          iPhone.generation == iPhoneGeneration.iPad3Gen ||
                          (int)iPhone.generation == 10002;

        if (_buttonId == "Achievements")
        {
            ShowAchievementUI(!iPadDevice);
            return true;
        }
        else if (_buttonId == "Leaderboards")
        {
            // An empty leaderboard id is passed to the native call.
            ShowLeaderboardUI(string.Empty,!iPadDevice);
            return true;
        }

        if(CrystalSlimlineManager.IsCrystallUIActive())
        {
            CrystalSlimlineManager.DeactivateCrystalUI();
        }
        
        mScreenData.AddData("selection", _buttonId);
        CloseScreen();
        
        return true;
    }
}
