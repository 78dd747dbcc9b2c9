/*
 * Stretches and turns its object from a fixed start point toward a target. SetStartPos places the
 * object, and SetTargetPos turns it to face the target and sets its z scale.
 */
using UnityEngine;

public class DragEffect : MonoBehaviour
{
	private float mMaxDelta = 1f;
	private Vector3 mStartPos;

	public void SetData( float _maxDelta )
	{
		mMaxDelta = _maxDelta;
	}

	public void SetStartPos( Vector3 _pos )
	{
		mStartPos = _pos;
		transform.position = _pos;
	}

	public void SetTargetPos( Vector3 _pos )
	{
		Vector3 direction = _pos - mStartPos;
		float distance = direction.magnitude;
		// A zero distance keeps the old rotation, since LookRotation needs a non-zero direction.
		if( distance > 0f )
		{
			transform.rotation = Quaternion.LookRotation( direction );
		}
		Vector3 scale = transform.localScale;
		// For example, with mMaxDelta 2 a target 3 units away gives a z scale of 1.5.
		scale.z = distance / mMaxDelta;
		transform.localScale = scale;
	}
}
