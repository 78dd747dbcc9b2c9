/*
 * Drives a ball that stays kinematic until Kick applies an impulse. It then calls mOnLoss once
 * when the ball has moved and slowed below mRestVelocity, or has fallen below mLossHeight.
 * Entering a Kitten trigger marks it caught. While mRecordWaypoints is set, it drops a hint object
 * every mWaypointStep units and saves them on a catch. Pause and Resume freeze and restore its
 * velocities, and Reset makes it kinematic and unkicked again.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ravel : MonoBehaviour
{
	public GameObject mThread;
	public GameObject mHintWaypointObject;

	public float mRestVelocity = 0.05f;
	public float mLossHeight = -10f;

	public bool mRecordWaypoints = false;
	public float mWaypointStep = 1f;

	public GameManager.VoidDelegate mOnLoss;

	private bool mMoved;
	private bool mLossRaised;
	private bool mPaused;
	private Vector3 mPausedVelocity;
	private Vector3 mPausedAngularVelocity;

	/// <summary>
	/// Hint objects created along the path; ClearWaypoints destroys and forgets them.
	/// </summary>
	private Queue<GameObject> mWaypoints = new Queue<GameObject>();
	private Vector3 mLastWaypointPos;

	public bool IsKicked { get; private set; }
	public bool IsCatched { get; private set; }

	public bool IsBlocked()
	{
		// True from Kick until Reset, whether or not the ravel was caught.
		return IsKicked || IsCatched;
	}

	public void Kick( Vector3 _force )
	{
		IsKicked = true;
		rigidbody.isKinematic = false;
		rigidbody.AddForce( _force, ForceMode.Impulse );
		if( mThread != null )
		{
			mThread.SetActiveRecursively( true );
		}
		if( mRecordWaypoints )
		{
			// Only the path of the kick that gets caught is saved.
			ClearWaypoints();
			AddWaypoint();
		}
	}

	public void Reset()
	{
		IsKicked = false;
		IsCatched = false;
		mMoved = false;
		mLossRaised = false;
		mPaused = false;
		// Waypoint objects and the thread object are left as they are; ClearWaypoints and
		// DisableThread handle those.
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.isKinematic = true;
	}

	public void DisableThread()
	{
		if( mThread != null )
		{
			mThread.SetActiveRecursively( false );
		}
	}

	public void ClearWaypoints()
	{
		foreach( GameObject obj in mWaypoints )
		{
			Destroy( obj );
		}
		mWaypoints.Clear();
	}

	public void Pause()
	{
		if( mPaused )
		{
			return;
		}
		mPaused = true;
		// Velocities are saved before zeroing so Resume can restore them. A second Pause returns
		// early and keeps the first saved values.
		mPausedVelocity = rigidbody.velocity;
		mPausedAngularVelocity = rigidbody.angularVelocity;
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.isKinematic = true;
	}

	public void Resume()
	{
		if( !mPaused )
		{
			return;
		}
		mPaused = false;
		// Kick is what makes the body non-kinematic, so an unkicked ravel stays held.
		rigidbody.isKinematic = !IsKicked;
		rigidbody.velocity = mPausedVelocity;
		rigidbody.angularVelocity = mPausedAngularVelocity;
	}

	public void Update()
	{
		if( !IsKicked || IsCatched || mPaused )
		{
			return;
		}
		// Distance is measured in a straight line from the last hint, not along the path. With
		// step 1, moving 0.6 and then another 0.6 in the same direction drops a hint at 1.2.
		if( mRecordWaypoints
		   && Vector3.Distance( transform.position, mLastWaypointPos ) >= mWaypointStep )
		{
			AddWaypoint();
		}
		// Hints keep recording after a loss; only the loss check stops, so mOnLoss fires once per
		// kick.
		if( mLossRaised )
		{
			return;
		}
		// The impulse may only show in the velocity after the next physics step, so the ravel
		// counts as resting only once it has moved.
		float speed = rigidbody.velocity.magnitude;
		if( speed >= mRestVelocity )
		{
			mMoved = true;
		}
		// Example with mRestVelocity 0.05: speeds 0, 0, 4, 1, 0.03 give no loss on the first two
		// frames and a loss on the last one.
		if( ( mMoved && speed < mRestVelocity )
		   || transform.position.y < mLossHeight )
		{
			mLossRaised = true;
			if( mOnLoss != null )
			{
				mOnLoss();
			}
		}
	}

	public void OnTriggerEnter( Collider _other )
	{
		if( !IsKicked
		   || IsCatched
		   || _other.gameObject.GetComponent<Kitten>() == null )
		{
			return;
		}
		IsCatched = true;
		if( mRecordWaypoints )
		{
			WaypointManager.SaveWaypoints( mWaypoints, Application.loadedLevelName );
		}
	}

	public void OnCollisionEnter( Collision _collision )
	{
		// Every collision plays a sound through the SoundSystem instance, kicked or not.
		SoundSystem.Instance.PlayCollideSound( _collision.collider );
	}

	private void AddWaypoint()
	{
		mLastWaypointPos = transform.position;
		mWaypoints.Enqueue( Instantiate( mHintWaypointObject, mLastWaypointPos, Quaternion.identity ) as GameObject );
	}
}
