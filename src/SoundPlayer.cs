/*
 * Starts a looping AudioSource only when asked while sound is on, and stops it otherwise. Play is
 * skipped while the source is already playing, so the loop never restarts.
 */
using UnityEngine;

public class SoundPlayer : MonoBehaviour
{
	private AudioSource mAudioSource;

	public void Awake()
	{
		mAudioSource = GetComponent<AudioSource>();
	}

	public void SetActive( bool _active )
	{
		if( mAudioSource == null )
		{
			return;
		}
		if( _active && OptionsManager.Instance.mSoundOn )
		{
			mAudioSource.loop = true;
			if( !mAudioSource.isPlaying )
			{
				mAudioSource.Play();
			}
		}
		else
		{
			mAudioSource.Stop();
		}
	}
}
