/*
 * Shows a comic as a full-screen animation, swapping the main camera for the prefab's own camera.
 * The screen closes when the animation ends or on any mouse press.
 */
using UnityEngine;

#pragma warning disable 108

public class ComicsScreen : BaseGameScreen {
    private Camera mMainCamera = null;
    private Camera mComicsCamera = null;
    private Animation mComicsAnim = null;

    public ComicsScreen() {
        mPrefabId = "Prefabs/GUI/Screens/ComicsScreen";
    }
    
    // Use this for initialization
    public new void Start () {
        base.Start();
        mMainCamera = Camera.main;
        mMainCamera.enabled = false;
        mComicsCamera = mCurrentObject.GetComponentInChildren<Camera>();
        mComicsAnim = mCurrentObject.GetComponentInChildren<ComicsAnimation>().mComics;
        mComicsAnim.Play();
    }
    
    public void OnGUI() {
        if (Event.current.type == EventType.mouseDown)
        {
            CloseComics();
        }
    }

    // Update is called once per frame
    public new void Update () {
        base.Update();
        if (mComicsAnim == null) {
            return;
        }
        
        if (!mComicsAnim.isPlaying) {
            CloseComics();
            // Clearing the reference stops Update from closing the screen again on later frames.
            mComicsAnim = null;
        }
    }
    
    private void CloseComics() {
        // mScreenData is never set here, so the done handlers receive null.
        mMainCamera.enabled = true;
        mComicsCamera.gameObject.SetActiveRecursively(false);
        CloseScreen();
    }
    
    public override void UninitScreen() {
        base.UninitScreen();
    }
}
