/*
 * Base of the GUI widgets. It holds a rect in design units, animation and sound names, an enabled
 * flag and the screen that gets its callbacks. PixelRect turns the rect into screen pixels around
 * the screen centre, scaled by Core.YRate.
 */
using UnityEngine;

public class GuiElement : MonoBehaviour {
    public Rect mGuiRect;
    public string mStartAnimation;
    public string mEndAnimation;
    public string mShowSound;
    public string mHideSound;
    public bool mEnabled = true;

    protected BaseGameScreen mScreen = null;

    public void SetData(BaseGameScreen _screen) {
        mScreen = _screen;
    }

    public void SetEnabled(bool _enabled) {
        mEnabled = _enabled;
    }

    public bool AnimationPlaying {
        get { return animation != null && animation.isPlaying; }
    }

    public void PlayAnimation(string _animation) {
        // A missing name, no Animation component or an unknown clip all do nothing.
        if (string.IsNullOrEmpty(_animation) || animation == null || animation[_animation] == null) {
            return;
        }
        animation.Play(_animation);
    }

    public void StopAnimation() {
        if (animation != null) {
            animation.Stop();
        }
    }

    protected Rect PixelRect {
        get {
            // Example on 1024x768 with YRate 2: x -50 gives 512 - 100 = 412, and y 20 gives 384 +
            // 40 = 424.
            return new Rect(Screen.width / 2f + mGuiRect.x * Core.YRate, Screen.height / 2f + mGuiRect.y * Core.YRate,
                            mGuiRect.width * Core.YRate, mGuiRect.height * Core.YRate);
        }
    }
}
