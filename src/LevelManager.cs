/*
 * Tracks an async scene load and a flagged reload for a loading screen. OnLevelWasLoaded stamps
 * the finish time, and Update drops the operation 1.25 s later. The static reload flag chooses the
 * wait and progress reported.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
	private static bool mReload = false;
	private AsyncOperation mLoadProgress;
	private GameObject mLevelObject;
	private static float mWaitAfterLoad = 1.25f;
	private static float mReloadTime = 0.2f;
	private static float mAnimPlayTime = 1f;
	private float mLoadDoneTime = 0f;
	
	public void Update()
	{
		if( mLoadProgress == null )
		{
			return;
		}
		if( mLoadDoneTime > 0f )
		{
			if( Time.time - mLoadDoneTime >= mWaitAfterLoad )
			{
				mLoadProgress = null;
			}
		}
	}
	
	public void LoadLevel( string _levelName )
	{
		if( mLoadProgress != null )
		{
			Debug.LogError( "Try to load scene while prev scene was not loaded" );
			return;
		}
		mReload = false;
		mLoadDoneTime = 0f;
		mLoadProgress = Application.LoadLevelAsync( _levelName );
	}
	
	/// <summary>
	/// Loads nothing; it only flags a reload of the current scene and starts its timer.
	/// </summary>
	public void ReloadLevel( string _levelName )
	{
		if( _levelName == Application.loadedLevelName )
		{
			mReload = true;
			mLoadDoneTime = Time.time;
		}
	}
	
	public void UnloadCurLevel()
	{
		if( mLevelObject != null )
		{
			Destroy( mLevelObject );
			mLevelObject = null;
		}
	}
	
	public float GetLoadProgress()
	{
		if ( mLoadProgress == null )
		{
			if ( mReload )
			{
				return 1f;
			}
			return 0f;
		}
		return mLoadProgress.progress;
	}
	
	public bool IsInLoadProgress()
	{
		if ( mReload )
		{
			// During a reload, this reports loading for 1.2 s (0.2 + 1) after ReloadLevel.
			return ( ( Time.time - mLoadDoneTime ) < ( mReloadTime + mAnimPlayTime ) );
		}
		return mLoadProgress != null;
	}

	public static float GetWaitTime()
	{
		if( mReload )
		{
			return mReloadTime;
		}
		return mWaitAfterLoad;
	}

	public static bool GetIsReload()
	{
		return mReload;
	}
	
	private void OnLevelWasLoaded( int _level )
	{
		// Ignores scene loads that LoadLevel didn't start.
		if ( mLoadProgress == null )
		{
			return;
		}
		mLoadDoneTime = Time.time;
		mLevelObject = GameObject.Find( "level" );
	}
}
