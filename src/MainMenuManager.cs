/*
 * Drives a main menu laid out as rooms around a camera pivot: room 0 is the menu itself and rooms
 * 1 to mMaxRoomNum sit 60 degrees apart on the pivot's Y axis. Drag input arrives through
 * SetCameraOffsetAngle, while ReleaseCameraOffsetAngle and the LookAt methods set a target room
 * that Update then reaches by easing the offset, switching which room objects are active on the
 * way. Each room has animated props (RoomAnims) that are started when the camera arrives and ended
 * when it leaves, moving through begin, stay and end clips. Selecting a room plays its door
 * animation and, once the door stops, reports the zero-based room index through mOnDoorOpened;
 * mOnRoomSeted reports the same index once per release when the camera comes to rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
	public KittenMainMenu mKittenMainMenu = null;
	public GameObject mMenuKitten = null;
	/// <summary>
	/// Door objects at index room minus one; index 0 also gets the help glow.
	/// </summary>
	public GameObject[] mDoors = null;
	/// <summary>
	/// Indexed directly by room number, with index 0 for the menu; SetRoomView keeps only the
	/// current entry and its two neighbours active.
	/// </summary>
	public GameObject[] mRoomObjects = null;
	/// <summary>
	/// Animation groups at index room minus one; rooms past the end of the list get no animations.
	/// </summary>
	public List<RoomAnims> mRoomAnims = null;

	/// <summary>
	/// Base yaw for the pivot; room n sits at this plus n times 60 degrees.
	/// </summary>
	private float mStartYRot = 0f;
	/// <summary>
	/// Extra yaw on top of the current room, from a drag or a slide in progress;
	/// SetCameraOffsetAngle keeps it within plus or minus 60 degrees.
	/// </summary>
	private float mCurRotOffset = 0f;
	private Camera mCurCamera = null;
	private Camera mMainCamera = null;
	/// <summary>
	/// Room count, and also the source of the 60-degree room spacing (mMaxRoomNum * 10) used
	/// throughout.
	/// </summary>
	private const int mMaxRoomNum = 6;
	/// <summary>
	/// Seconds for a one-room slide or a full spring-back; Update scales it by the angle still to
	/// cover.
	/// </summary>
	private float mRotateDuration = 0.5f;
	/// <summary>
	/// Seconds after OnKittenMainMenu ends the room animations before Update starts them again.
	/// </summary>
	private float mAnimWaitDelay = 2f;

	public int mCurRoomNum = 0;
	/// <summary>
	/// Room whose neighbourhood is shown during a slide, so SetRoomView runs only when it changes.
	/// </summary>
	private int mCurViewRoomNum = 0;
	private int mTargetRoomNum = 0;
	/// <summary>
	/// False while a drag holds the camera; Update eases the rotation only when this is true.
	/// </summary>
	private bool mReleased = true;
	private bool mImmediateRoomSwitch = false;
	/// <summary>
	/// Time.time at the last release, the starting point for Update's easing.
	/// </summary>
	private float mReleaseTime = 0f;
	private bool mRoomSeted = false;
	/// <summary>
	/// Door whose opening clip is running; while set, CurRoomSelected ignores new selections.
	/// </summary>
	private GameObject mCurDoor = null;
	private RoomAnims mCurRoomAnims = null;

	public OnRoom mOnDoorOpened = null;
	public OnRoom mOnRoomSeted = null;

	/// <summary>
	/// Nonzero means OnKittenMainMenu ended the room animations at that time and a restart is
	/// pending; several methods end animations only when this is zero, so they are not ended twice.
	/// </summary>
	private float mAnimEndTime = 0f;

	/// <summary>
	/// NONE waits to start, BEGIN plays once, STAY follows when BEGIN has stopped, END plays on
	/// exit.
	/// </summary>
	public enum AnimState
	{
		NONE,
		BEGIN,
		STAY,
		END,
	}

	/// <summary>
	/// Receives the zero-based room index, that is, the room number minus one.
	/// </summary>
	public delegate void OnRoom( int _roomNum );

	[Serializable]
	public class RoomAnims
	{
		public string mRoomId = null;
		public List< RoomAnimSet > mAnimSets = null;
	}

	/// <summary>
	/// One animated prop with alternative clip sets; Start picks one at random and Update advances
	/// it, while nested sets follow their parent through Start, End and Play rather than their own
	/// Update.
	/// </summary>
	[Serializable]
	public class RoomAnimSet
	{
		public GameObject mTargetObject ;
		public List< RoomObjectAnimSet > mObjectAnimSets ;
		/// <summary>
		/// Cross-fade seconds for STAY and END clips; BEGIN plays without fading.
		/// </summary>
		public float mFrossFadeLenght = 0.3f;

		private RoomObjectAnimSet mCurAnimSet = null;
		private Animation mAnimation = null;
		private AnimState mCurAnimState = AnimState.NONE;

		/// <summary>
		/// Any playing non-looping clip makes this wait, so an END clip finishes before a new
		/// BEGIN, while looping STAY clips don't block. Then NONE moves to BEGIN, and BEGIN moves
		/// to STAY once the animation has stopped.
		/// </summary>
		public void Update()
		{
			if( mAnimation == null )
				return;

			if( mAnimation.isPlaying == true )
				foreach( AnimationState state in mAnimation )
				{
					if( mAnimation.IsPlaying( state.name ) == true )
						if( state.wrapMode != WrapMode.Loop )
							return;
				}

			if( mCurAnimState == AnimState.BEGIN )
			{
				if( mAnimation.isPlaying == false )
					Play( AnimState.STAY );
			}
			else if( mCurAnimState == AnimState.NONE )
				Play( AnimState.BEGIN );
		}

		public void Start( bool _immediate )
		{
			if( Validate() == false )
				return;

			// A copy, so removing the previous choice leaves the serialized list intact; with
			// three sets and B used last, the draw is between the other two, while a single set is
			// always reused.
			List< RoomObjectAnimSet > animSets = new List< RoomObjectAnimSet >( mObjectAnimSets );

			if( mCurAnimSet != null )
				if( animSets.Count > 1 )
					animSets.Remove( mCurAnimSet );

			int randomNum = UnityEngine.Random.Range( 0, animSets.Count );
			mCurAnimSet = animSets[ randomNum ];

			mCurAnimState = AnimState.NONE;

			// Stopping here cancels a running END clip, so the next Update begins at once instead
			// of waiting for it to finish.
			if( _immediate == true )
				mAnimation.Stop();

			// Nested sets need their own Start so that their chosen set and Animation exist before
			// Play passes states down to them.
			foreach( RoomAnimSet animSet in mCurAnimSet.mSubAnimSets )
				animSet.Start( _immediate );
		}

		public void End()
		{
			if( mCurAnimSet == null )
				return;

			Play( AnimState.END );

			foreach( RoomAnimSet animSet in mCurAnimSet.mSubAnimSets )
				animSet.End();
		}

		/// <summary>
		/// Maps the state to the chosen set's clip name; an empty name only records the state, also
		/// stopping the animation when the state is END. The same state then goes to nested sets,
		/// which use their own clip names.
		/// </summary>
		private void Play( AnimState _animState )
		{
			if( mCurAnimSet == null )
				return;

			string animName = string.Empty;

			if( _animState == AnimState.BEGIN )
				animName = mCurAnimSet.mBeginAnim;
			else if( _animState == AnimState.STAY )
				animName = mCurAnimSet.mStayAnim;
			else if( _animState == AnimState.END )
				animName = mCurAnimSet.mEndAnim;

			mCurAnimState = _animState;

			if( string.IsNullOrEmpty( animName ) == true )
			{
				if( mCurAnimState == AnimState.END )
					mAnimation.Stop();
			}
			else if( _animState == AnimState.BEGIN )
				mAnimation.Play( animName );
			else
				mAnimation.CrossFade( animName, mFrossFadeLenght );

			foreach( RoomAnimSet animSet in mCurAnimSet.mSubAnimSets )
				animSet.Play( mCurAnimState );
		}

		/// <summary>
		/// Also caches the Animation found on the target or its children, which Update and Play
		/// rely on; on failure Start returns before choosing a new set.
		/// </summary>
		private bool Validate()
		{
			if( mTargetObject == null )
			{
				Debug.LogError( "Room anim with null target object!" );
				return false;
			}

			mAnimation = mTargetObject.GetComponentInChildren< Animation >();
			if( mAnimation == null )
			{
				Debug.LogError( "Room anim object : " + mTargetObject.name + " with null animation component!" );
				return false;
			}

			if( mObjectAnimSets.Count == 0 )
			{
				Debug.LogError( "Room anim object : " + mTargetObject.name + " with none animations!" );
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// One clip triple for a prop; any name may be empty, and sub sets are nested props driven in
	/// step with it.
	/// </summary>
	[Serializable]
	public class RoomObjectAnimSet
	{
		public List< RoomAnimSet > mSubAnimSets;
		public string mBeginAnim;
		public string mStayAnim;
		public string mEndAnim;
	}

	public Camera CurCamera
	{
		get { return mCurCamera; }
	}

	public void Awake()
	{
		mCurCamera = GetComponentInChildren< Camera >();
		// Read before the child camera is tagged MainCamera, so it refers to the camera that was
		// main beforehand, which OnDisable re-enables.
		mMainCamera = Camera.main;

		mCurCamera.enabled = true;
		mMainCamera.enabled = false;

		mCurCamera.tag = "MainCamera";

		mReleased = true;
		mReleaseTime = Time.time;

		if( mMenuKitten != null )
		{
			AnimationManager animationManager = mMenuKitten.GetComponentInChildren< AnimationManager >();
			animationManager.Init();
			animationManager.PlayAnimation( AnimationManager.State.IDLE );
		}

		// OnKittenMainMenu ends room animations; Update restarts them after mAnimWaitDelay.
		if( mKittenMainMenu != null )
			mKittenMainMenu.mOnKittenMainMenu += OnKittenMainMenu;
	}

	public void OnDisable()
	{
		if( mCurCamera != null )
			mCurCamera.enabled = false;

		if( mMainCamera != null )
			mMainCamera.enabled = true;
	}

	public void Update()
	{
		// A door clip that has stopped completes the selection.
		if( mCurDoor != null && mCurDoor.animation.isPlaying == false )
			CurRoomDone();

		if( mCurRoomAnims != null )
			foreach( RoomAnimSet animSet in mCurRoomAnims.mAnimSets )
				animSet.Update();

		if( mAnimEndTime > 0f )
			if( Time.time - mAnimEndTime > mAnimWaitDelay )
			{
				StartCurRoomAnims( false );
				mAnimEndTime = 0f;
			}

		float newRotOffset = mCurRotOffset;

		if( mReleased == true )
		{
			if( mCurRoomNum == mTargetRoomNum )
			{
				float timeMult = 1f;

				if( Mathf.Abs( mCurRotOffset ) > 0f )
				{
					// Spring-back time scales with the dragged angle: an offset of 30 gives 30 /
					// 60 = 0.5, so 0.25 seconds back to zero.
					timeMult = Mathf.Abs( mCurRotOffset ) / ( mMaxRoomNum * 10f );
				}

				float t = ( Time.time - mReleaseTime ) / ( mRotateDuration * timeMult );

				// The Lerp starts from the offset held at release, which stays fixed until
				// arrival, so t moves linearly from that value to zero.
				if( t < 1f )
					newRotOffset = Mathf.Lerp( mCurRotOffset, 0f, t );
				else
				{
					newRotOffset = mCurRotOffset = 0f;
					if( mOnRoomSeted != null && mRoomSeted == false )
						mOnRoomSeted( mCurRoomNum - 1 );
					mRoomSeted = true;
				}
			}
			else
			{
				int roomShift = Mathf.Abs( mTargetRoomNum - mCurRoomNum );

				float timeMult = 1f;
				if( Mathf.Abs( mCurRotOffset ) > 0f )
				{
					// Scaled by the angle left: releasing 20 degrees toward the next room gives
					// (60 - 20) / 60, about 0.67, so about 0.33 seconds; a two-room jump with no
					// offset takes 0.5 * 2 = 1 second.
					timeMult = ( ( mMaxRoomNum * 10f ) * roomShift - Mathf.Abs( mCurRotOffset ) ) / ( mMaxRoomNum * 10f );
				}

				// An offset already at the full distance would give zero and a division by zero.
				if( timeMult == 0f )
					timeMult = 1f;

				float t = ( Time.time - mReleaseTime ) / ( mRotateDuration * timeMult ) / roomShift;

				// The sine gives an ease-out, fast at first and slowing near the target.
				float lt = Mathf.Sin( t * Mathf.PI / 2f );
 
				if( t < 1f )
				{
					newRotOffset = Mathf.Lerp( mCurRotOffset , mMaxRoomNum * 10f * roomShift * Mathf.Sign( mTargetRoomNum - mCurRoomNum ) , lt );

					// Shows the room nearest the eased position; going from 1 to 4 with lt = 0.5
					// gives 1 + round(1.5) = 3.
					int newRoomNum = mCurRoomNum + Mathf.RoundToInt( ( mTargetRoomNum - mCurRoomNum ) * lt );

					if( mCurViewRoomNum != newRoomNum )
					{
						mCurViewRoomNum = newRoomNum;
						SetRoomView( mCurViewRoomNum ); 
					}
				}
				else
				{
					// Rotation stays continuous: the room step adds roomShift * 60 to the base,
					// exactly the offset being dropped.
					SetCurRoomNum( mTargetRoomNum );
					newRotOffset = mCurRotOffset = 0f;
					if( mOnRoomSeted != null && mRoomSeted == false )
						mOnRoomSeted( mCurRoomNum - 1 );
					mRoomSeted = true;
				}
			}
		}

		// Yaw is start + room * 60 + offset; room 3 with an offset of -10 gives start + 170.
		Vector3 r = mCurCamera.transform.parent.localEulerAngles;
		r.y = mStartYRot + mCurRoomNum * ( mMaxRoomNum * 10f ) + newRotOffset;
		mCurCamera.transform.parent.localEulerAngles = r;
	}

	/// <summary>
	/// Room 0 puts the pivot back at mStartYRot; BeginRoomAnims ignores room 0, so no animations
	/// start.
	/// </summary>
	public void LookAtMainMenu()
	{
		EndRoomAnims();
		mCurRoomAnims = null;
		SetCurRoomNum( 0 );
		mCurViewRoomNum = 0;
		mTargetRoomNum = 0;
		mReleased = true;
		mAnimEndTime = 0f;
	}
    /// <summary>
    /// Look at given room
    /// </summary>
	public void LookAtRoom( int _roomNum, bool _immediate )
	{
		// Rooms outside 1 to mMaxRoomNum are ignored.
		if( _roomNum < 1 || _roomNum > mMaxRoomNum  )
			return;

		mImmediateRoomSwitch = _immediate;

		mReleased = true;
		// Any drag is discarded, so the slide starts from the room's exact angle and
		// ReleaseCameraOffsetAngle below only restarts the release clock.
		mCurRotOffset = 0f;
        
		mCurViewRoomNum = mCurRoomNum;

		mTargetRoomNum = _roomNum;

		ReleaseCameraOffsetAngle();

		// An immediate switch starts the target room's animations now; otherwise the old room's
		// animations end, unless a restart is pending, and the new ones begin in SetCurRoomNum on
		// arrival.
		if( mImmediateRoomSwitch == true )
			BeginRoomAnims( mTargetRoomNum, mImmediateRoomSwitch );
        else if( mAnimEndTime == 0f )
            EndRoomAnims();

		// A non-immediate move to another room is left to Update to slide; otherwise the room is
		// set and the pivot snapped at once. With mImmediateRoomSwitch still true here,
		// SetCurRoomNum skips starting animations that were already started above.
		if( mImmediateRoomSwitch == false && mCurRoomNum != mTargetRoomNum )
			SoundSystem.Instance.PlaySound( "RoomSlide", false );
		else
		{
			SetCurRoomNum( mTargetRoomNum );
			Vector3 tmpR = mCurCamera.transform.parent.localEulerAngles;
			tmpR.y = mStartYRot + mCurRoomNum * ( mMaxRoomNum * 10f );
			mCurCamera.transform.parent.localEulerAngles = tmpR;
		}

		mImmediateRoomSwitch = false;
	}
    /// <summary>
    /// Look at next room
    /// </summary>
	public int LookAtNextRoom()
	{
		// Ignored at the last room; during a slide the existing target is returned unchanged, so
		// repeated presses don't queue.
		if( mCurRoomNum == mMaxRoomNum )
			return mCurRoomNum; 

		if( mCurRoomNum != mTargetRoomNum )
			return mTargetRoomNum;

		mTargetRoomNum = mCurRoomNum + 1;

		if( mAnimEndTime == 0f )
			EndRoomAnims();

		ReleaseCameraOffsetAngle();

		SoundSystem.Instance.PlaySound( "RoomSlide", false );

		return mTargetRoomNum;
	}
    /// <summary>
    /// Look at prev room
    /// </summary>
	public int LookAtPrevRoom()
	{
		// Same as LookAtNextRoom, stopping at room 1.
		if( mCurRoomNum == 1 )
			return mCurRoomNum; 

		if( mCurRoomNum != mTargetRoomNum )
			return mTargetRoomNum;

		mTargetRoomNum = mCurRoomNum - 1;

		if( mAnimEndTime == 0f )
			EndRoomAnims();

		ReleaseCameraOffsetAngle();

		SoundSystem.Instance.PlaySound( "RoomSlide", false );

		return mTargetRoomNum;
	}
    /// <summary>
    /// Sets the camera offset angle.
    /// </summary>
	public void SetCameraOffsetAngle( float _yRotOffset )
	{
		// Dragging past the first or last room is ignored, and the offset keeps its previous
		// value.
		if( ( mCurRoomNum == 1 && _yRotOffset < 0f ) || ( mCurRoomNum == mMaxRoomNum && _yRotOffset > 0f ) )
			return;
		
		if( Mathf.Abs( _yRotOffset ) > ( mMaxRoomNum * 10f ) )
			_yRotOffset = ( mMaxRoomNum * 10f ) * Mathf.Sign( _yRotOffset );

		mCurRotOffset = _yRotOffset;

		// Holds the camera; Update stops easing until a release.
		mReleased = false;
	}

	public void ReleaseCameraOffsetAngle()
	{
		mReleased = true;
		mReleaseTime = Time.time;
		// The room-settled callback goes once for each release.
		mRoomSeted = false;

		// A drag of more than 5 degrees commits to the neighbour in its direction, and smaller
		// ones spring back. The nested call back into this method from LookAtNextRoom or
		// LookAtPrevRoom ends at their target check, because the target already differs from the
		// current room.
		if( Mathf.Abs( mCurRotOffset ) > 5f )
		{
			if( Mathf.Sign( mCurRotOffset ) > 0f )
				LookAtNextRoom();
			else
				LookAtPrevRoom();
		}
	}

    /// <summary>
    /// Plays the help animation.
    /// </summary>
	public void PlayHelpAnimation()
	{
		GameObject door = mDoors[ 0 ];

		if( door.animation != null )
		{
			// Additive blending with PlayNow layers the glow over the door's current pose at once.
			door.animation[ "doors_glow" ].blendMode = AnimationBlendMode.Additive;
			door.animation.PlayQueued( "doors_glow", QueueMode.PlayNow );
		}
	}

    /// <summary>
    /// Currently selected room is opened, or start closing work with level is finished
    /// </summary>
	public void CurRoomSelected( bool _canBeOpened )
	{
		if( mCurDoor != null )
			return;

		if( mDoors.Length == 0 || mDoors.Length < mCurRoomNum )
			return;

		// A room that can't be opened skips the door and reports at once; otherwise room
		// animations end, any pending restart is cleared and the door opens, and Update calls
		// CurRoomDone when it stops.
		if( _canBeOpened == true ){
			if( mAnimEndTime == 0f )
				EndRoomAnims();

			mAnimEndTime = 0f;

			mCurDoor = mDoors[ mCurRoomNum - 1];
			if( mCurDoor.animation != null ) {
				SoundSystem.Instance.PlaySound( "OpenDoor" );
				mCurDoor.animation.Play ("doors_open01");
			}
			else
				CurRoomDone();
		}
		else
			CurRoomDone();
	}

	/// <summary>
	/// Based on the target, so during a slide these reflect where the camera is heading.
	/// </summary>
	public bool PrevEnabled()
	{
		return  mTargetRoomNum > 1;
	}

	public bool NextEnabled()
	{
		return mTargetRoomNum < mMaxRoomNum;
	}

	public bool IsStay()
	{
		return mReleased == true && mCurRotOffset == 0f && mTargetRoomNum == mCurRoomNum;
	}

	/// <summary>
	/// Animations start here only on non-immediate switches, because an immediate LookAtRoom has
	/// already started them.
	/// </summary>
	private void SetCurRoomNum( int _roomNum )
	{
		if( mCurRoomNum == _roomNum )
			return;

		mCurRoomNum = _roomNum;

		SetRoomView( mCurRoomNum );

		if( mImmediateRoomSwitch == false )
			BeginRoomAnims( mCurRoomNum, false );
	}

	private void SetRoomView( int _roomNum )
	{
		for( int i = 0; i < mRoomObjects.Length; i++ )
			mRoomObjects[ i ].SetActiveRecursively( ( i == _roomNum || i == _roomNum - 1 || i == _roomNum + 1 ) );
	}

	private void OnKittenMainMenu()
	{
		EndRoomAnims();
		mAnimEndTime = Time.time; 
	}

	private void CurRoomDone()
	{
		if( mCurDoor != null && mCurDoor.animation != null )
			mCurDoor.animation.Play ("doors_close01");

		// Cleared so CurRoomSelected accepts the next selection.
		mCurDoor = null;

		if( mOnDoorOpened != null )
			mOnDoorOpened( mCurRoomNum - 1 );
	}

	private void BeginRoomAnims( int _roomNum, bool _immediate )
	{
		// Turns the one-based room into an mRoomAnims index; room 0 gives -1 and is ignored.
		--_roomNum;

		if( _roomNum < 0 || mRoomAnims.Count == 0 || _roomNum >= mRoomAnims.Count )
			return;

		if( _immediate == false )
			if( mAnimEndTime == 0f )
				EndRoomAnims();

		// Any pending restart is dropped, since this room's animations start now.
		mAnimEndTime = 0f;

		mCurRoomAnims = mRoomAnims[ _roomNum ];

		StartCurRoomAnims( _immediate );
	}

	private void StartCurRoomAnims( bool _immediate )
	{
		if( mCurRoomAnims == null )
			return;

		foreach( RoomAnimSet animSet in mCurRoomAnims.mAnimSets )
			animSet.Start( _immediate );
	}

	private void EndRoomAnims()
	{
		if( mCurRoomAnims == null )
			return;

		foreach( RoomAnimSet animSet in mCurRoomAnims.mAnimSets )
			animSet.End();
	}
}
