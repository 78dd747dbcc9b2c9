/*
 * Repeats a hand animation and makes the linked Switchable glow once per cycle, mClickTime after
 * the cycle starts. A tap outside pause hides the tutorial.
 */
using UnityEngine;

public class Tutorial_4_1 : MonoBehaviour 
{
    public void OnGUI()
    {
        if(Time.timeScale < 0.5f)
        {
            return;
        } 

        // The element is cleared after glowing, so it glows once per cycle until Start arms it
        // again.
        if (mTempToSwitch != null && mStartTime + mClickTime <= Time.time)
        {
            mTempToSwitch.PlayAnimation("ObjectGlowSlave");
            mTempToSwitch = null;
        }

        if (mHandAnimation != null && !mHandAnimation.isPlaying)
            Start();  

        if (Event.current.type == EventType.MouseDown && mHandAnimation != null)
        {          
        	gameObject.SetActiveRecursively(false);
        }
    }

	void Start () 
    {
        if(mHandAnimation != null)
        {
            mTempToSwitch = mElement;
            // StopAll stops any other clip on this Animation before the hand clip plays.
            mHandAnimation.Play(mAnimationName, PlayMode.StopAll);
            mStartTime = Time.time;
        }
	}

    public Animation mHandAnimation;
    public Switchable mElement;
    public string mAnimationName = "Take 001";
    public float mClickTime = 0.33f;
    private float mStartTime = 0;

    private Switchable mTempToSwitch;

}
