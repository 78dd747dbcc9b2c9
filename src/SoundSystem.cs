/*
 * Plays one-shot sounds and looping music through AudioSource components on the camera's
 * AudioListener object. SetCamera must run first: it puts looping sources into the music pool and
 * the rest into the sound pool. Until then both pools are empty and every play request returns
 * silently. mPlayedSounds records which named sounds were started and on which sources. Update
 * drops entries once all their sources stop, and IsPlaying reads that record. Sound and music
 * toggles come from OptionsManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundSystem : MonoBehaviour
{
	public List<CollideSound> mCollideSounds;
	public GameSound[] mSounds;
	public AudioClip[] mMusic;

	private AudioListener mListener;
	private List<AudioSource> mSoundSources;
	private List<AudioSource> mMusicSources;
	/// <summary>
	/// Key presence is what IsPlaying reports; the list holds every source a sound id was started
	/// on.
	/// </summary>
	private Dictionary<string, List<AudioSource>> mPlayedSounds;

	public static SoundSystem Instance
	{
		get;
		set;
	}

	public void Awake()
	{
		Instance = this;
		mPlayedSounds = new Dictionary<string, List<AudioSource>>();
		mSoundSources = new List<AudioSource>();
		mMusicSources = new List<AudioSource>();
	}
	
	/// <summary>
	/// Within an entry, clips are cleared from stopped sources only up to the first playing one.
	/// The entry is removed only when none of its sources is playing.
	/// </summary>
	public void Update()
	{
		if (mPlayedSounds.Count > 0)
		{
			List<string> toRemove = new List<string>();
			bool playing = false;
			foreach (var src in mPlayedSounds)
			{
				playing = false;
				foreach (var s in src.Value)
				{
					if (s.isPlaying)
					{
						playing = true;
						break;
					}
					s.clip = null;
				}
				
				if (!playing)
				{
					toRemove.Add(src.Key);
				}
			}
			
			foreach (var key in toRemove)
			{
				mPlayedSounds.Remove(key);
			}
		}
	}

	public void SetCamera(GameObject _cameraObject)
	{
		if (_cameraObject == null)
		{
			Debug.LogError("Try to set null camera");
			return;
		}
		
		// Sources are taken from the listener's own GameObject, and their loop flag, as set on the
		// component, decides their pool.
		mListener = _cameraObject.GetComponentInChildren<AudioListener>();
		AudioSource[] srcs = mListener.GetComponents<AudioSource>();
		foreach (var src in srcs)
		{
			if (src.loop)
			{
				mMusicSources.Add(src);
			}
			else
			{
				mSoundSources.Add(src);
			}
		}
	}
	
	/// <summary>
	/// Each early return plays nothing, so a collision without a physic material, a matching clip
	/// or a free source is silent.
	/// </summary>
	public void PlayCollideSound(Collider _objCollider)
	{
		if(!OptionsManager.Instance.mSoundOn)
		{
			return;
		}
		
		if (_objCollider == null)
		{
			return;
		}
		
		if (_objCollider.material == null)
		{
			return;
		}
		
		AudioSource sound = GetFreeAudioSource(false);
		if (sound == null)
		{
			return;
		}

		AudioClip clip = GetSoundByMaterial(_objCollider.material);
		if (clip == null)
		{
			return;
		}

		sound.clip = clip;
		sound.Play();
	}
	
	public void PlaySound(string _sound)
	{
		PlaySound(_sound, true, false);
	}

	public void PlaySound(string _sound, bool _unic)
	{
		PlaySound(_sound, _unic, false);
	}
	
	/// <summary>
	/// With _unic, an id already tracked in mPlayedSounds is not started again. The chosen source
	/// is still recorded under that id, even when playback was skipped.
	/// </summary>
	public void PlaySound(string _sound, bool _unic, bool _loop)
	{
		if(!OptionsManager.Instance.mSoundOn)
		{
			return;
		}
		
		if (string.IsNullOrEmpty(_sound))
		{
			return;
		}
		
		AudioSource source = GetFreeAudioSource(false);
		if (source == null)
		{
			return;
		}

		AudioClip clip = GetSoundByName(_sound);
		if (clip == null)
		{
			Debug.LogWarning("Can't find clip with id : " + _sound);
			return;
		}

		if (!_unic || _unic && !IsPlaying(_sound))
		{
			source.clip = clip;
			source.loop = _loop;
			source.Play();
		}
		
		if (!mPlayedSounds.ContainsKey(_sound))
		{
			mPlayedSounds.Add(_sound, new List<AudioSource>());
		}
		mPlayedSounds[_sound].Add(source);
	}
	
	/// <summary>
	/// Resetting loop keeps a source that was looping from repeating when it is next reused.
	/// </summary>
	public void StopSound(string _sound)
	{
		if (string.IsNullOrEmpty(_sound))
		{
			return;
		}
		
		List<AudioSource> toStop;
		if (!mPlayedSounds.TryGetValue(_sound, out toStop))
		{
			return;
		}
		
		foreach (var s in toStop)
		{
			s.Stop();
			s.loop = false;
		}
		
		mPlayedSounds.Remove(_sound);
	}

	/// <summary>
	/// The first music source is always the one used, so a new clip replaces the current one. With
	/// music off, the clip is assigned but not started; the same clip already playing is left
	/// alone.
	/// </summary>
	public void PlayMusic(string _music)
	{
		if (string.IsNullOrEmpty(_music))
		{
			return;
		}

		AudioSource source = GetFreeAudioSource(true);
		if (source == null)
		{
			return;
		}

		AudioClip clip = GetMusicByName(_music);
		if (clip == null)
		{
			Debug.LogWarning("Can't find clip with id : " + _music);
			return;
		}

		if (source.clip != clip)
		{
			source.clip = clip;
			source.loop = true;
		}
		
		if (OptionsManager.Instance.mMusicOn && !source.isPlaying)
		{
			source.Play();
		}
    }
	
	public void StopMusic(string _music)
	{
		if (string.IsNullOrEmpty(_music))
		{
			return;
		}
		
		foreach (var src in mMusicSources)
		{
			if (src.isPlaying && src.clip.name == _music)
			{
				src.Stop();
			}
		}
	}
	
	public void PauseMusic(string _music)
	{
		if (string.IsNullOrEmpty(_music))
		{
			return;
		}
		
		foreach (var src in mMusicSources)
		{
			if (src.clip.name == _music)
			{
				src.Pause();
			}
		}
	}

	public void StopAllMusic()
	{
		foreach (var src in mMusicSources)
		{
			if (src.isPlaying)
			{
				src.Stop();
			}
		}
	}
	
	public void PlayAllMusic()
	{
		foreach (var src in mMusicSources)
		{
			if (!src.isPlaying)
			{
				src.Play();
			}
		}
	}

	public bool IsPlaying(string _clip)
	{
		return mPlayedSounds.ContainsKey(_clip);
	}

	private AudioClip GetSoundByName(string _clip)
	{
		foreach (var sound in mSounds)
		{
			if (sound.mId == _clip)
			{
				return sound.mClip;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Matches by substring, so a runtime material named "Wood (Instance)" still matches an entry
	/// whose material is "Wood".
	/// </summary>
	private AudioClip GetSoundByMaterial(PhysicMaterial _mat)
	{
		foreach (var col in mCollideSounds)
		{
			if (_mat.name.Contains(col.mMaterial.name))
			{
				return col.mClip;
			}
		}
		
		return null;
	}

	/// <summary>
	/// For music, the first source is returned whatever its state. For sounds, it is the first
	/// source not currently playing, or null when all are busy.
	/// </summary>
	private AudioSource GetFreeAudioSource(bool _forMusic)
	{
		List<AudioSource> sources = _forMusic ? mMusicSources : mSoundSources;
		foreach (var src in sources)
		{
			if (_forMusic || !_forMusic && !src.isPlaying)
			{
				return src;
			}
		}
		
		return null;
	}
	
	private AudioClip GetMusicByName(string _clip)
	{
		foreach (var clip in mMusic)
		{
			if (clip.name == _clip)
			{
				return clip;
			}
		}

		return null;
	}
	
	[Serializable]
	public class CollideSound
	{
		public AudioClip mClip;
		public PhysicMaterial mMaterial;
	}

	[Serializable]
	public class GameSound
	{
		public string mId;
		public AudioClip mClip;
	}
}
