/*
 * Holds an on/off state for a scene object. When the state changes, it plays the turn-on or
 * turn-off sound and drives an optional SoundPlayer, and it can reset to the state set in the
 * inspector when a level is replayed.
 */
using UnityEngine;

#pragma warning disable 108

public class Switchable : MonoBehaviour {
    private SoundPlayer mSoundPlayer;
    public Animation mClickAnimation;
    public bool mCurState = true;
    protected bool mDefaultState;

    // Use this for initialization
    public void Awake() {
        // The inspector value of mCurState becomes the state that SetDefaultState restores.
        mDefaultState = mCurState;
        mSoundPlayer = gameObject.GetComponent<SoundPlayer>();
        if (mClickAnimation != null) {
            if (mClickAnimation ["Click"] != null) {
                // Additive blending lets these clips layer over whatever the object is already
                // playing.
                mClickAnimation ["Click"].blendMode = AnimationBlendMode.Additive;
            }
            if (mClickAnimation ["ObjectGlowSlave"] != null) {
                mClickAnimation ["ObjectGlowSlave"].blendMode = AnimationBlendMode.Additive;
            }
        }
    }
    
    public virtual void Switch(bool _on) {
        if (mCurState == _on) {
            return;
        }
        mCurState = _on;
        // Without a SoundSystem the state still changes, but no sound plays and the SoundPlayer is
        // not updated.
        if (SoundSystem.Instance != null) {
            if (mCurState) {
                SoundSystem.Instance.PlaySound("TurnOn", false);
            }
            else {
                SoundSystem.Instance.PlaySound("TurnOff", false);
            }
            if (mSoundPlayer != null) {
                mSoundPlayer.SetActive(mCurState);
            }
        }
    }
    
    public void PlayAnimation(string _anim) {
        if (string.IsNullOrEmpty(_anim)) {
            return;
        }
        if (mClickAnimation != null && !mClickAnimation.IsPlaying(_anim)) {
            // Queued to start after the current animations finish; a clip that is already playing
            // is not queued again.
            mClickAnimation.PlayQueued(_anim, QueueMode.CompleteOthers);
        }
    }
    
    public void OnLevelReplay() {
        SetDefaultState();
    }

    public virtual void SetDefaultState() {
        if (mDefaultState == mCurState) {
            return;
        }
        mCurState = mDefaultState;
        if (SoundSystem.Instance != null && mSoundPlayer != null) {
            mSoundPlayer.SetActive(mCurState);
        }
    }
}
