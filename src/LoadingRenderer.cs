/*
 * Shows "Loading" or "Reloading" with a percentage that eases toward the LevelManager's load
 * progress instead of jumping to it.
 */
using UnityEngine;

public class LoadingRenderer : GuiElement {
    public GUIStyle mTextStyle = new GUIStyle();

    private LevelManager mLevelManager = null;
    private float mProgress = 0f;

    public void SetLevelManager(LevelManager _levelManager) {
        mLevelManager = _levelManager;
        mProgress = 0f;
    }

    public void Update() {
        if (mLevelManager != null && mLevelManager.IsInLoadProgress()) {
            // The step is deltaTime divided by the wait time, so going from 0 to 1 takes at least
            // GetWaitTime seconds. For example, a wait of 2 s with 0.1 s frames moves 0.05 per
            // frame.
            mProgress = Mathf.MoveTowards(mProgress, mLevelManager.GetLoadProgress(), Time.deltaTime / LevelManager.GetWaitTime());
        }
    }

    public void OnGUI() {
        if (mLevelManager == null || Event.current.type != EventType.Repaint) {
            return;
        }
        string text = LevelManager.GetIsReload() ? "Reloading " : "Loading ";
        mTextStyle.font = Core.CurrentFont;
        // The cast truncates, so 0.999 shows as 99%.
        GUI.Label(PixelRect, text + (int)(mProgress * 100f) + "%", mTextStyle);
    }
}
