/*
 * Shows and hides a dialog hierarchy and runs the main element's start or end animation with its
 * sound. When there is an end animation, hiding is deferred: Update waits until that animation
 * stops and then deactivates the whole hierarchy.
 */
using UnityEngine;

#pragma warning disable 108

[AddComponentMenu("Gui/Dialog")]
public class BaseDialog : BaseGameScreen, IDialog {
    protected GuiLabel mText = null;
    public GuiElement mMainElementForAnimation;
    public bool mActiveOnStart = false;
    
    private bool mAnimationPlaying = false;
    
    // Use this for initialization
    public new void Start () {
        mText = GetComponentInChildren<GuiLabel>();
        if (!mActiveOnStart) {
            if (mMainElementForAnimation != null) {
                mMainElementForAnimation.StopAnimation();
            }
            gameObject.SetActiveRecursively(false);
        }
        else {
            SetActive(true);
        }
    }
    
    // Update is called once per frame
    public new void Update () {
        if (mAnimationPlaying && !mMainElementForAnimation.AnimationPlaying) {
            mAnimationPlaying = false;
            gameObject.SetActiveRecursively(false);
        }
    }
    
    /// <summary>
    /// Relies on Start having found the child label; before that mText is null.
    /// </summary>
    public void SetData(string _text) {
        mText.mText = _text;
    }

    public void SetActive(bool _active) {
        if (_active) {
            gameObject.SetActiveRecursively(true);
            if (mMainElementForAnimation != null && !string.IsNullOrEmpty(mMainElementForAnimation.mStartAnimation)) {
                mMainElementForAnimation.PlayAnimation(mMainElementForAnimation.mStartAnimation);
                SoundSystem.Instance.PlaySound(mMainElementForAnimation.mShowSound);
            }
        } else {
            if (mMainElementForAnimation != null && !string.IsNullOrEmpty(mMainElementForAnimation.mEndAnimation)) {
                mMainElementForAnimation.PlayAnimation(mMainElementForAnimation.mEndAnimation);
                SoundSystem.Instance.PlaySound(mMainElementForAnimation.mHideSound);
                // Deactivation waits for Update, so until then Active still reports true.
                mAnimationPlaying = true;
            } else {
                gameObject.SetActiveRecursively(false);
            }
        }
    }
    
    public bool Active {
        get { return gameObject.active; }
    }
}
