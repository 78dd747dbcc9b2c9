/*
 * Plays a looping hand hint when the level starts and whenever the kitten reports an unfinished
 * ravel. The first tap ends the loop and queues an additive fade.
 */
using UnityEngine;

public class Tutorial_1_1 : MonoBehaviour
{

	// Use this for initialization
	void Start () 
	{
		mKitten = FindObjectOfType(typeof(Kitten)) as Kitten;
		mKitten.mOnRavel += OnRavel;
		// Called directly so that the hint plays before any ravel event.
		OnRavel(false);
	}

	void OnRavel(bool _done)
	{
		if (!_done)
		{
			mAnimationName = "HandTutor1";
			mTempAnimation = mHandAnimation;
			if(mTempAnimation != null)
		    {		
				mTempAnimation[mAnimationName].wrapMode = WrapMode.Loop;
			    mTempAnimation.Play(mAnimationName);
			}
		}
	}

	public void OnGUI()
    {
        // Taps are ignored while the game is paused or slowed below half speed.
        if (Time.timeScale < 0.5f)
        {
            return;
        }

        // The hand finishes its current loop once, and QueuedAlpha plays at once on top of it.
        // Clearing mTempAnimation makes later taps do nothing until OnRavel sets it again.
        if (Event.current.type == EventType.MouseDown && mTempAnimation != null)
        {
            mAnimationName = "HandTutor1";
            mTempAnimation[mAnimationName].wrapMode = WrapMode.Once;

            mAnimationName = "QueuedAlpha";
            mTempAnimation[mAnimationName].blendMode = AnimationBlendMode.Additive;
            mTempAnimation.PlayQueued(mAnimationName, QueueMode.PlayNow);

            mAnimationName = "HandTutor1";

            mTempAnimation = null;
        }
    }


	private Animation mTempAnimation;
	private Kitten mKitten;

    public Animation mHandAnimation;

    private string mAnimationName = "HandTutor1";
}
