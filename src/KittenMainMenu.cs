/*
 * Calls mOnKittenMainMenu for each touch that begins on its collider, using a main-camera ray of
 * up to 1000 units. It uses its own collider when none is set, and ignores touches while
 * Time.timeScale is 0.5 or less.
 */
using UnityEngine;

public class KittenMainMenu : MonoBehaviour
{
	public delegate void VoidDelegate();

	public VoidDelegate mOnKittenMainMenu;

	public Collider mTouchCollider;

	public void Start()
	{
		if( mTouchCollider == null )
		{
			mTouchCollider = gameObject.collider;
		}
	}

	public void Update()
	{
		if( Time.timeScale <= 0.5f
		   || mTouchCollider == null
		   || Camera.main == null )
		{
			return;
		}
		foreach( Touch _touch in Input.touches )
		{
			RaycastHit hit;
			if( _touch.phase == TouchPhase.Began
			   && mTouchCollider.Raycast( Camera.main.ScreenPointToRay( _touch.position ), out hit, 1000f )
			   && mOnKittenMainMenu != null )
			{
				mOnKittenMainMenu();
			}
		}
	}
}
