/*
 * Repeats a hand animation and triggers two SlipperMaster animations at set offsets in each cycle.
 * The first tap outside pause hides the whole tutorial object.
 */
using UnityEngine;

public class Tutorial_1_7 : MonoBehaviour
{
    public void OnGUI()
    {
        if (Time.timeScale < 0.5f)
        {
            return;
        }

        // Each slipper fires once per cycle when its offset has passed. With the defaults they
        // fire 0.33 s and 2.1 s after the cycle starts.
        if (mFirstTmp != null && mStartTime + mFirstTime <= Time.time)
        {
            mFirstTmp.PlayAnimation();
            mFirstTmp = null;
        }

        if (mSecondTmp != null && mStartTime + mSecondTime <= Time.time)
        {
            mSecondTmp.PlayAnimation();
            mSecondTmp = null;
        }

        // When the hand stops, Start begins a new cycle, resetting the start time and re-arming
        // both slippers.
        if (mHandAnimation != null && !mHandAnimation.isPlaying)
        {
            Start();
        }

        if (Event.current.type == EventType.MouseDown && mHandAnimation != null)
        {
            // Any tap deactivates this object and all its children, which ends the tutorial.
            gameObject.SetActiveRecursively(false);
        }
    }

    void Start()
    {
        if (mHandAnimation != null)
        {
            mFirstTmp = mFirst;
            mSecondTmp = mSecond;
            mStartTime = Time.time;

            mHandAnimation.Play(mAnimationName);
        }
    }

    public Animation mHandAnimation;
    public SlipperMaster mFirst;
    public SlipperMaster mSecond;

    public string mAnimationName = "Take 001";
    public float mFirstTime = 0.33f;
    public float mSecondTime = 2.1f;

    private SlipperMaster mFirstTmp;
    private SlipperMaster mSecondTmp;

    private float mStartTime = 0;
}
