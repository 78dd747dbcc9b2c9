/*
 * Catches a kicked ravel that enters its trigger. On a catch it marks itself caught, calls
 * mOnRavelCatched at once and plays the trigger animation. Once that animation has ended, Update
 * calls mOnRavel(true). RavelLost reports mOnRavel(false) only when nothing was caught, and Reset
 * clears both flags and returns to idle.
 */
using UnityEngine;

public class Kitten : MonoBehaviour
{
	public delegate void OnRavel( bool _catched );

	public OnRavel mOnRavel;
	public GameManager.VoidDelegate mOnRavelCatched;

	private AnimationManager mAnimationManager;
	private bool mCatched;
	private bool mWakePending;

	public void Start()
	{
		mAnimationManager = GetComponentInChildren<AnimationManager>();
		if( mAnimationManager != null )
		{
			mAnimationManager.Init();
			mAnimationManager.PlayAnimation( AnimationManager.State.IDLE );
		}
	}

	public void Update()
	{
		// Without an AnimationManager, success is reported on the next Update; otherwise it waits
		// until the manager no longer reports playing.
		if( mWakePending
		   && ( mAnimationManager == null || !mAnimationManager.IsPlaying() ) )
		{
			mWakePending = false;
			if( mOnRavel != null )
			{
				mOnRavel( true );
			}
		}
	}

	public void OnTriggerEnter( Collider _other )
	{
		Ravel ravel = _other.gameObject.GetComponent<Ravel>();
		if( ravel == null
		   || !ravel.IsKicked
		   || mCatched )
		{
			return;
		}
		// After this, a second ravel or a re-entry is ignored until Reset.
		mCatched = true;
		mWakePending = true;
		if( mOnRavelCatched != null )
		{
			mOnRavelCatched();
		}
		if( mAnimationManager != null )
		{
			mAnimationManager.PlayAnimation( AnimationManager.State.ON_TRIGGER_ENTER );
		}
	}

	public void Reset()
	{
		mCatched = false;
		mWakePending = false;
		if( mAnimationManager != null )
		{
			mAnimationManager.PlayAnimation( AnimationManager.State.IDLE );
		}
	}

	public void RavelLost()
	{
		// GameCamera still reports a caught ravel that rolls out of view; the catch wins.
		if( mCatched )
		{
			return;
		}
		if( mOnRavel != null )
		{
			mOnRavel( false );
		}
	}
}
