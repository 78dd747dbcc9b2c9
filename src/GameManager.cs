/*
 * Runs one level's play loop. Start finds the ravel, kitten and camera, loads the hint waypoints
 * and the drag effect, and subscribes to their events. Each Update reads touches: a press on the
 * ravel, a drag across the floor and a release become one clamped kick. Kitten and loss callbacks
 * end the level, reset it, or stop the 30-second achievement watch. Hint markers spawn one at a
 * time from a queued copy of the waypoints, and OnGUI fades the level description in and out over
 * five seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Drags shorter than mMinKickDelta kick nothing on release. Longer drags are clamped to
	/// mMaxKickDelta, and the power factor then scales the kick.
	/// </summary>
	private const float mMinKickDelta = 1f;
	private const float mMaxKickDelta = 3f;
	private const float mKickPowerKoeff = 25f;

	private Vector3 mCurKickDirection;
	private float mCurKickDelta;

	private Vector3 mStartDragKickPos;
	private Vector3 mCurDragKickPos;

	private Ravel mRavel;
	private Kitten mKitten;
	private Vector3 mStartRavelPos;

	private bool mRavelPressed;

	private DragEffect mDragEffect;
	private GameObject mDragEffectObject;

	private GameCamera mGameCamera;

	private CameraMover mMover;

	/// <summary>
	/// Loaded once per level and never consumed. A hint copies it into mCurWaypoints, which Update
	/// drains one point per mWaypointShowDelay.
	/// </summary>
	private Queue<Vector3> mTargetWaypoints;
	private float mLastWaypointShowTime;
	private Queue<Vector3> mCurWaypoints;

	private GUIStyle mGUIStyle;

	private List<GameObject> mWaypointObjects;

	public delegate void OnLevelDone( bool _win, int _ravelsCount );
	public delegate void VoidDelegate();

	public OnLevelDone mOnLevelDone;

	/// <summary>
	/// While set, Update awards the achievement once Time.time - mStartWatchTime reaches 30 s. Any
	/// ravel event, any loss or any reset clears it.
	/// </summary>
	private bool mTimeWatch;
	private float mStartWatchTime;
	private const float TIME_NONSTOPABLE_TO_ACHIEVEMENT = 30.0f;

	private float mLevelDescStartTime;

	private float mLevelDescDuration = 5.0f;
	private float mLevelDescShowAndHideDuration = 0.67f;

	private float mWaypointShowDelay = 0.2f;

	public string mLevelDesc;

	public Vector3 mStartCamPos;

	public Rect mCamFloatZone;

	private bool mPaused;

	public VoidDelegate mOnShowHintHelp;

	public void Start()
	{
		mWaypointObjects = new List<GameObject> ();
		mTargetWaypoints = WaypointManager.LoadWaypoints( Application.loadedLevelName );
		UsedRavels = 0;
		mRavel = FindObjectOfType(typeof(Ravel)) as Ravel;
		// A missing object stops setup at this point, so the later fields and event subscriptions
		// stay unset.
		if ( mRavel == null )
		{
			Debug.LogError( "Can't find Ravel Object on Level!" );
			return;
		}
		mKitten = FindObjectOfType(typeof(Kitten)) as Kitten;
		if ( mKitten == null )
		{
			Debug.LogError( "Can't find Kitten Object on Level!" );
			return;
		}
		mGameCamera = FindObjectOfType(typeof(GameCamera)) as GameCamera;
		if ( mGameCamera == null )
		{
			Debug.LogError( "Can't find GameCamera on Level!" );
			return;
		}
		mMover = mGameCamera.gameObject.GetComponentInChildren<CameraMover> ();
		mDragEffectObject = Instantiate( Resources.Load( "Prefabs/Effects/DragEffect" ) ) as GameObject;
		if ( mDragEffectObject == null )
		{
			Debug.LogWarning("Can't Load DragEffectObject on Level!");
		}
		else
		{
			mDragEffect = mDragEffectObject.GetComponent<DragEffect>();
			mDragEffect.SetData( mMaxKickDelta );
			mDragEffectObject.active = false;
		}

		mGameCamera.SetData( mRavel, mStartCamPos, mCamFloatZone );
		if ( mMover != null )
		{
			mMover.SetData( mCamFloatZone );
		}

		mStartRavelPos = mRavel.gameObject.transform.position;
		string skinName = "LevelDesc";
		// The smaller screen side picks the style: above 1024 gives the big one and 320 or less
		// the small one. For example, 768x1024 uses 768 and keeps the default.
		int screenSize = Screen.height < Screen.width? Screen.height : Screen.width;
		if( screenSize > 1024 )
		{
			skinName = "LevelDescBig";
		}
		if( screenSize <= 320 )
		{
			skinName = "LevelDescSmall";
		}
		mGUIStyle = (Resources.Load("GUISkin") as GUISkin).GetStyle( skinName );

		mKitten.mOnRavel += OnKittenRavel;
		mKitten.mOnRavelCatched += OnRavelCatched;

		mGameCamera.mOnLossRavel += OnLossRavel;
		mRavel.mOnLoss += OnLossRavel;

		mRavel.Reset();
		mGameCamera.Reset();
	}

	public void OnGUI()
	{
		// Nothing is drawn while time runs below half speed, so a timeScale of 0 also hides the
		// description.
		if( Time.timeScale < 0.5f )
		{
			return;
		}
		// Drawn only on Repaint events. A start time of 0 means no description is showing.
		if( mLevelDescStartTime > 0f
		    && Event.current.type == EventType.Repaint )
		{
			float liveTime = Time.time - mLevelDescStartTime;
			if( liveTime <= mLevelDescDuration )
			{
				Color _color = mGUIStyle.normal.textColor;
				if( liveTime < mLevelDescShowAndHideDuration )
				{
					// Fade-in: alpha rises linearly over the first 0.67 s. For example, at 0.335 s
					// it is 1 - 0.335/0.67 = 0.5.
					_color.a = Mathf.Lerp( 0f, 1f, 1f - ( mLevelDescShowAndHideDuration - liveTime ) / mLevelDescShowAndHideDuration );
				}
				else
				{
					float lastshowtime = mLevelDescDuration - mLevelDescShowAndHideDuration;
					if( liveTime > lastshowtime )
					{
						// Fade-out covers the last 0.67 s. With a 5 s duration it starts at 4.33
						// s, so at 4.665 s alpha is 0.5.
						_color.a = Mathf.Lerp( 1f, 0f, ( liveTime - lastshowtime ) / mLevelDescShowAndHideDuration );
					}
					else
					{
						_color.a = 1f;
					}
				}
				// A black copy is drawn first as a shadow, offset 4 px right and 4*YRate down. The
				// style's own colour is then restored for the main label at the same alpha.
				mGUIStyle.normal.textColor = new Color( 0f, 0f, 0f, _color.a );
				GUI.Label( new Rect( 4f, 154f * Core.YRate, Screen.width, 64f * Core.YRate ), mLevelDesc, mGUIStyle );
				mGUIStyle.normal.textColor = _color;
				GUI.Label( new Rect( 0f, 150f * Core.YRate, Screen.width, 64f * Core.YRate ), mLevelDesc, mGUIStyle );
			}
			else
			{
				// Past the duration, zeroing the start time stops further checks until
				// OnLevelBegin sets it again.
				mLevelDescStartTime = 0f;
			}
		}
	}

	public void ShowHint( bool _hintUsed )
	{
		// With _hintUsed false, the current time is stored as seconds since a fixed epoch unless
		// the timer is unlocked. Options are saved in both cases.
		if( !_hintUsed )
		{
			if( !OptionsManager.Instance.mTimerUnlocked )
			{
				OptionsManager.Instance.mLastHintUseTime = (float)( System.DateTime.Now - new System.DateTime( 2012, 1, 1 ) ).TotalSeconds;
			}
			OptionsManager.Instance.SaveOptions();
		}
		AchievementManager.Instance.AchievementDone( AchievementManager.USE_HELP );
		ShowTargetWaypoints();
	}

	public void HideHint()
	{
		if( mCurWaypoints != null )
		{
			mCurWaypoints.Clear();
		}
		foreach( GameObject obj in mWaypointObjects )
		{
			Destroy( obj );
		}
		mWaypointObjects.Clear();
	}

	private void ShowTargetWaypoints()
	{
		if( mTargetWaypoints == null )
		{
			return;
		}
		// Copying keeps mTargetWaypoints intact, so the hint can be shown again. Earlier markers
		// are destroyed before the first new one spawns.
		mCurWaypoints = new Queue<Vector3>( mTargetWaypoints );

		foreach( GameObject obj in mWaypointObjects )
		{
			Destroy( obj );
		}
		mWaypointObjects.Clear();

		ShowWaypoint();
	}

	private void ShowWaypoint()
	{
		if( mCurWaypoints == null || mCurWaypoints.Count == 0 )
		{
			return;
		}
		// Dequeues one point per call. With five points, the markers appear at 0, 0.2, 0.4, 0.6
		// and 0.8 s as Update keeps calling this.
		Vector3 pos = mCurWaypoints.Dequeue();
		mWaypointObjects.Add( Instantiate( mRavel.mHintWaypointObject, pos, Quaternion.identity ) as GameObject );
		mLastWaypointShowTime = Time.time;
	}

	private void CheckTouch()
	{
		// The three checks are independent for each touch. A Began on the ravel claims the finger
		// id, and only that finger's Moved and Ended events steer and release the kick.
		foreach( Touch _touch in Input.touches )
		{
			if( _touch.phase == TouchPhase.Began
			   && !mRavelPressed
			   && TouchDown( _touch.position ) )
			{
				mFingerId = _touch.fingerId;
			}

			if( _touch.phase == TouchPhase.Ended
			   && _touch.fingerId == mFingerId )
			{
				TouchUp( _touch.position );
			}

			if( _touch.phase == TouchPhase.Moved
			   && mRavelPressed
			   && _touch.fingerId == mFingerId )
			{
				TouchMove( _touch.position );
			}
		}
	}

	private void TurnOffDescription()
	{
		if( mLevelDescStartTime > 0f )
		{
			float liveTime = Time.time - mLevelDescStartTime;
			if( liveTime <= mLevelDescDuration )
			{
				float lastshowtime = mLevelDescDuration - mLevelDescShowAndHideDuration;
				if( liveTime < lastshowtime )
				{
					// Moving the start time back puts liveTime at the fade-out point, so a touch
					// skips to the final 0.67 s. For example, start 10 and a touch at 11 give a
					// new start of 11 - 4.33 = 6.67.
					mLevelDescStartTime = Time.time - lastshowtime;
				}
			}
		}
	}

	private bool TouchDown( Vector3 _position )
	{
		TurnOffDescription();

		Ray ray = Camera.main.ScreenPointToRay( _position );
		RaycastHit[] hits = Physics.RaycastAll( ray, 1024 );
		foreach( RaycastHit hit in hits )
		{
			// Only a collider on the RavelTouch layer within 1024 units starts a drag. The start
			// point is the ravel's position flattened to y = 0, so the drag vector lies on the
			// floor plane.
			if( hit.collider.gameObject.layer == LayerMask.NameToLayer( "RavelTouch" ) )
			{
				if( mMover != null )
				{
					mMover.Hold( true );
				}
				mRavelPressed = true;
				mCurDragKickPos = mStartDragKickPos = new Vector3( mRavel.transform.position.x, 0f, mRavel.transform.position.z );
				mDragEffectObject.active = true;
				mDragEffect.SetStartPos( mStartDragKickPos );
				CalcKickData();
				return true;
			}
		}
		return false;
	}

	private void TouchUp( Vector3 _position )
	{
		if( mRavelPressed )
		{
			// A pressed ravel is kicked with the last computed drag. The camera mover stays held
			// until Reset releases it.
			KickRavel( _position );
		}
		else if( mMover != null )
		{
			mMover.Hold( false );
		}
		mRavelPressed = false;
		mDragEffectObject.active = false;
		mStartDragKickPos = Vector3.zero;
		mCurDragKickPos = Vector3.zero;
		mCurKickDirection = Vector3.zero;
	}

	private void TouchMove( Vector3 _position )
	{
		Ray ray = Camera.main.ScreenPointToRay( _position );
		RaycastHit[] hits = Physics.RaycastAll( ray, 1024 );
		foreach( RaycastHit hit in hits )
		{
			// There is no break, so when several floor colliders are hit, the last one in the hit
			// array sets the drag point.
			if( hit.collider.gameObject.layer == LayerMask.NameToLayer( "Floor" ) )
			{
				mCurDragKickPos = new Vector3( hit.point.x, 0f, hit.point.z );
				CalcKickData();
			}
		}
	}

	public void Update()
	{
		if( Time.timeScale < 0.5f )
		{
			return;
		}
		if( mTimeWatch && mPaused )
		{
			// While paused, the start time moves forward by each frame's delta, so paused frames
			// don't count toward the 30 s.
			mStartWatchTime += Time.deltaTime;
		}
		if( mTimeWatch
		   && Time.time - mStartWatchTime >= TIME_NONSTOPABLE_TO_ACHIEVEMENT )
		{
			mTimeWatch = false;
			AchievementManager.Instance.AchievementDone( AchievementManager.MOVING_30_SEC );
		}
		if( mCurWaypoints != null
		   && mCurWaypoints.Count > 0
		   && Time.time - mLastWaypointShowTime >= mWaypointShowDelay )
		{
			ShowWaypoint();
		}
		// Touch input is read only when the ravel isn't blocked and the game isn't paused.
		if( !mRavel.IsBlocked()
		   && !mPaused )
		{
			CheckTouch();
		}
	}

	public void OnLevelBegin()
	{
		mLevelDescStartTime = Time.time;
		SoundSystem.Instance.PlayMusic( "cat_gameplay_f" );
	}

	public void OnLevelPause( bool _paused )
	{
		if( _paused )
		{
			SoundSystem.Instance.PauseMusic( "cat_gameplay_f" );
		}
		else
		{
			SoundSystem.Instance.PlayMusic( "cat_gameplay_f" );
		}
	}

	public void OnLevelEnd()
	{
	}

	public void OnDestroy()
	{
		if( mRavel != null )
		{
			// Assigning null drops every subscriber on these delegates, so the ravel and camera
			// stop calling into this destroyed object.
			mRavel.mOnLoss = null;
		}
		if( mGameCamera != null )
		{
			mGameCamera.mOnLossRavel = null;
		}
	}

	public void Pause()
	{
		mRavel.Pause();
		mPaused = true;
	}

	public void Resume()
	{
		mPaused = false;
		mRavel.Resume();
	}

	public void Reset()
	{
		// The hint-help callback fires when the count is a multiple of 8 (0, 8, 16, ...) and the
		// ravel is blocked.
		if( UsedRavels % 8 == 0
		   && mRavel.IsBlocked()
		   && mOnShowHintHelp != null )
		{
			mOnShowHintHelp();
		}

		mTimeWatch = false;
		mKitten.Reset();
		mRavel.Reset();
		mRavel.DisableThread();
		mRavel.transform.position = mStartRavelPos;
		mGameCamera.Reset();
		if( mMover != null )
		{
			mMover.Hold( false );
		}
	}

	public void Replay()
	{
		Reset();
		mLevelDescStartTime = 0f;
		// Unlike Reset, Replay also zeroes the kick count, the description timer and the watch
		// start, and clears all hint markers.
		UsedRavels = 0;
		mStartWatchTime = 0f;
		if( mCurWaypoints != null )
		{
			mCurWaypoints.Clear();
		}
		if( mWaypointObjects != null )
		{
			foreach( GameObject obj in mWaypointObjects )
			{
				Destroy( obj );
			}
			mWaypointObjects.Clear();
		}
		if( mRavel != null )
		{
			mRavel.ClearWaypoints();
		}
	}

	private void CalcKickData()
	{
		// Example: start (0,0,0) and drag point (4,0,0) give length 4, clamped to 3, direction
		// (1,0,0) and an effect target at (3,0,0). A zero drag normalizes to a zero direction.
		mCurKickDirection = ( mCurDragKickPos - mStartDragKickPos );
		mCurKickDelta = mCurKickDirection.magnitude;
		mCurKickDelta = mCurKickDelta > mMaxKickDelta ? mMaxKickDelta : mCurKickDelta;
		mCurKickDirection.Normalize();
		mDragEffect.SetTargetPos( mStartDragKickPos + mCurKickDirection * mCurKickDelta );
	}

	public int UsedRavels { get; set; }

	private void IncreaseUsedRavel()
	{
		UsedRavels += 1;
	}

	private void OnLossRavel()
	{
		// Fires only when the count is exactly 33 at the moment of loss.
		if( UsedRavels == 33 )
		{
			AchievementManager.Instance.AchievementDone( AchievementManager.RAVEL_LOST_33 );
		}
		mTimeWatch = false;
		mKitten.RavelLost();
		if( SoundSystem.Instance != null )
		{
			SoundSystem.Instance.PlaySound( "RavelLost" );
		}
	}

	private void OnRavelCatched()
	{
		mTimeWatch = false;
	}

	private void OnKittenRavel( bool _catched )
	{
		mTimeWatch = false;
		if( _catched )
		{
			if( SoundSystem.Instance != null )
			{
				SoundSystem.Instance.PlaySound( "RavelGet" );
			}
			if( mOnLevelDone != null )
			{
				// The win report carries the number of kicks made this level.
				mOnLevelDone.Invoke( true, UsedRavels );
			}
		}
		else
		{
			// A missed ravel resets the level and broadcasts OnLevelReset to this object and its
			// children, none of which is required to handle it.
			Reset();
			BroadcastMessage( "OnLevelReset", SendMessageOptions.DontRequireReceiver );
		}
	}

	private void KickRavel( Vector3 _position )
	{
		// Drags shorter than 1 unit kick nothing and aren't counted as a used ravel.
		if( mCurKickDelta < mMinKickDelta )
		{
			return;
		}

		Ray ray = Camera.main.ScreenPointToRay( _position );
		RaycastHit[] hits = Physics.RaycastAll( ray, 1024 );
		foreach( RaycastHit hit in hits )
		{
			// The release point must hit the Floor layer. The first such hit counts the kick,
			// starts the 30 s watch and applies direction * length * 25, so a clamped 3-unit drag
			// gives a vector of length 75.
			if( hit.collider.gameObject.layer == LayerMask.NameToLayer( "Floor" ) )
			{
				IncreaseUsedRavel();
				mTimeWatch = true;
				mStartWatchTime = Time.time;
				mRavel.Kick( mCurKickDirection * mCurKickDelta * mKickPowerKoeff );
				if( SoundSystem.Instance != null )
				{
					SoundSystem.Instance.PlaySound( "RavelKick" );
				}
				break;
			}
		}
	}

	/// <summary>
	/// Id of the finger that grabbed the ravel. CheckTouch sets it and compares it for Moved and
	/// Ended events.
	/// </summary>
	public int mFingerId;
}
