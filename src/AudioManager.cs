/*
 * Plays named music and sound triggers set up in the inspector, routing them through an audio
 * mixer with AudioSource components pooled on this object. A music trigger plays an optional
 * intro, starts a looping clip after a set delay, can resume that loop where it stopped, and moves
 * the mixer to its snapshot. A sound trigger starts all its cues at once, each waiting a delay and
 * then picking a clip by random, sequence or caller index. Every clip claims a source from the
 * pool and gives it back when it ends, and all coroutines run on the singleton instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

public class AudioManager : ElriNix.EtSingletonComponent<AudioManager>
{
	[SerializeField] private AudioMixer _masterMixer = default;
	[SerializeField] private AudioMixerSnapshot _musicSilenceSnapshot = default;
	[SerializeField] private float _defaultSilenceTransitionDuration = 1.0f;
	[SerializeField] private float _defaultScreenTransitionDuration = 0.25f;
	[SerializeField, FormerlySerializedAs("_musicCues")] private List<MusicTrigger> _musicTriggers = default;
	private Dictionary<string, MusicTrigger> _musicTriggerLookupCache;
	/// <summary>
	/// Built once, on first use, from the serialized list, so later list edits are not seen;
	/// duplicate names make ToDictionary throw, and an unknown name throws when it is looked up.
	/// </summary>
	private Dictionary<string, MusicTrigger> _musicTriggerLookup => _musicTriggerLookupCache ?? (_musicTriggerLookupCache = _musicTriggers.ToDictionary(x => x.name, x => x));
	[SerializeField] private AudioMixerGroup _soundOutputGroup = default;
	[SerializeField] private List<SoundTrigger> _soundTriggers = default;
	private Dictionary<string, SoundTrigger> _soundTriggerLookupCache;
	private Dictionary<string, SoundTrigger> _soundTriggerLookup => _soundTriggerLookupCache ?? (_soundTriggerLookupCache = _soundTriggers.ToDictionary(x => x.name, x => x));

	/// <summary>
	/// StopMusic sets this to null rather than empty, and isPlaying treats both as no music.
	/// </summary>
	private string _currentMusicName = string.Empty;
	private List<AudioSource> _claimedSources = new List<AudioSource>();
	/// <summary>
	/// Idle sources ready for reuse; ClaimSource moves them to _claimedSources and ReleaseSource
	/// moves them back, and none are ever destroyed.
	/// </summary>
	private List<AudioSource> _dynamicSourcePool = new List<AudioSource>();

	public bool isPlaying(string musicTriggerName)
	{
		if (string.IsNullOrEmpty(musicTriggerName))
		{
			return false;
		}

		if (string.IsNullOrEmpty(_currentMusicName))
		{
			return false;
		}

		return string.Equals(musicTriggerName, _currentMusicName);
	}

	public enum AudioCuePlaybackStyle
	{
		Random,
		Sequence,
		Provided
	}

	[Serializable] private class MusicTrigger
	{
		public string name => _name;
		public AudioMixerSnapshot snapshot => _snapshot;

		[SerializeField] private string _name = default;
		[SerializeField] private AudioClip _intro = default;
		[SerializeField] private AudioClip _loop = default;
		/// <summary>
		/// The wait uses real time, so Time.timeScale does not change it.
		/// </summary>
		[SerializeField, Tooltip("Ignored if loop is empty, otherwise, this is the period of time to wait after triggering the intro.")] private float _loopTrigger = default;
		[SerializeField] private bool _resumeFromLastPoint = default;
		/// <summary>
		/// Set only when Stop runs while the loop is playing; zero means there is no point to
		/// resume from.
		/// </summary>
		private float _lastPlaybackSeconds = 0;
		[SerializeField] private AudioMixerSnapshot _snapshot = default;
		[SerializeField] private AudioMixerGroup _outputGroup = default;

		private Coroutine _playCoroutine = default;
		private AudioSource _introSource = default;
		private AudioSource _loopSource = default;

		public void Play()
		{
			Stop();
			// Resuming skips the intro and starts only the loop at the saved point, so a loop
			// stopped at 12.5 s restarts at 12.5 s; with no loop clip it plays nothing.
			var playCoroutine = _resumeFromLastPoint && _lastPlaybackSeconds != 0 ? ResumeCoroutine(_outputGroup) : PlayCoroutine(_outputGroup);
			_playCoroutine = instance.StartCoroutine(playCoroutine);
		}

		public void Stop()
		{
			if (!(_playCoroutine is null))
			{
				instance.StopCoroutine(_playCoroutine);
				_playCoroutine = null;
			}

			// The position is read before the source is stopped and sent back to the pool.
			if (_loopSource != null && _loopSource.isPlaying)
			{
				_lastPlaybackSeconds = _loopSource.time;
			}

			if (_introSource != null)
			{
				_introSource.Stop();
				instance.ReleaseSource(_introSource);
				_introSource = null;
			}

			if (_loopSource != null)
			{
				_loopSource.Stop();
				instance.ReleaseSource(_loopSource);
				_loopSource = null;
			}
		}

		private IEnumerator ResumeCoroutine(AudioMixerGroup outputGroup)
		{
			if (_loop != null)
			{
				_loopSource = instance.ClaimSource(outputGroup);
				_loopSource.clip = _loop;
				_loopSource.time = _lastPlaybackSeconds;
				_loopSource.loop = true;
				_loopSource.Play();
			}

			yield break;
		}

		private IEnumerator PlayCoroutine(AudioMixerGroup outputGroup)
		{
			if (_intro != null)
			{
				_introSource = instance.ClaimSource(outputGroup);
			}

			if (_loop != null)
			{
				_loopSource = instance.ClaimSource(outputGroup);
			}

			if (_intro != null)
			{
				_introSource.clip = _intro;
				_introSource.Play();
				// The loop starts _loopTrigger seconds after the intro starts, whatever the
				// intro's length.
				yield return new WaitForSecondsRealtime(_loopTrigger);
			}

			if (_loop != null)
			{
				_loopSource.clip = _loop;
				_loopSource.loop = true;
				_loopSource.Play();
			}
		}
	}

	[Serializable] private class SoundTrigger
	{
		public string name => _name;

		[SerializeField] private string _name = default;
		/// <summary>
		/// Zero or less means no limit on how many plays run at the same time.
		/// </summary>
		[SerializeField, HideInInspector] private int _limit = default;
		[SerializeField] private List<AudioCue> _cues = default;
		private int _playing = 0;
		private bool _alreadyStartedThisFrame;

		public void Play(int index = -1, float timeScale = 1f)
		{
			// A second Play in the same frame is dropped until ClearFloat-free ClearFrameLimit
			// resets the flag at the end of the frame.
			if ((_limit > 0 && _playing >= _limit) || _alreadyStartedThisFrame)
			{
				return;
			}

			_alreadyStartedThisFrame = true;
			instance.StartCoroutine(ClearFrameLimit());
			instance.StartCoroutine(PlayAllCues(index, timeScale));
		}

		private IEnumerator ClearFrameLimit()
		{
			yield return new WaitForEndOfFrame();
			_alreadyStartedThisFrame = false;
		}

		private IEnumerator PlayAllCues(int index = -1, float timeScale = 1f)
		{
			// _playing counts plays still running and drops only after every cue coroutine has
			// finished.
			_playing++;

			int activeCues = 0;

			for (int i = 0; i < _cues.Count; i++)
			{
				activeCues++;
				// Each callback lowers the shared activeCues counter captured by the lambda, which
				// the WaitUntil below checks.
				instance.StartCoroutine(PlayCueThen(_cues[i], index, timeScale, () => { activeCues--; }));
			}

			yield return new WaitUntil(() => activeCues == 0);
			_playing--;
		}

		private IEnumerator PlayCueThen(AudioCue cue, int index, float timeScale, Action then)
		{
			yield return instance.StartCoroutine(cue.PlayCoroutine(index, timeScale));
			then();
		}
	}

	[Serializable] private class AudioCue
	{
		[SerializeField] private float _time = default;
		[SerializeField] private List<AudioClip> _clips = default;
		[SerializeField] private AudioCuePlaybackStyle _playbackStyle = default;
		private int _lastPlayed = 0;

		public IEnumerator PlayCoroutine(int index = -1, float timeScale = 1.0f)
		{
			if (_clips.Count == 0)
			{
				yield break;
			}

			int playingIndex = 0;

			if (_playbackStyle == AudioCuePlaybackStyle.Provided)
			{
				if (index == -1)
				{
					index = 0;
				}

				// An index of -1 becomes 0, and larger values wrap, so index 5 with 3 clips plays
				// clip 2.
				playingIndex = index % _clips.Count();
			}
			else if (_playbackStyle == AudioCuePlaybackStyle.Random && _clips.Count > 1)
			{
				// The int Range excludes its maximum, so this gives 0 to Count-2, and shifting
				// values at or above the last index skips it: with 3 clips and 1 last played, 0
				// stays 0 and 1 becomes 2, so a clip never repeats twice in a row.
				playingIndex = UnityEngine.Random.Range(0, _clips.Count() - 1);
				if (playingIndex >= _lastPlayed)
				{
					playingIndex++;
				}
			}
			else if (_playbackStyle == AudioCuePlaybackStyle.Sequence)
			{
				// _lastPlayed starts at 0, so with 3 clips the order is 1, 2, 0; Random with a
				// single clip falls through and plays clip 0.
				playingIndex = (_lastPlayed + 1) % _clips.Count();
			}

			// This delay is scaled by Time.timeScale and by the timeScale argument, unlike the
			// realtime wait used for music.
			yield return new WaitForSeconds(_time * timeScale);
			var source = instance.ClaimSource(instance._soundOutputGroup);
			source.clip = _clips[playingIndex];
			source.Play();
			_lastPlayed = playingIndex;
			// The source goes back to the pool once the clip's length has passed, without an
			// explicit Stop.
			yield return new WaitForSeconds(source.clip.length);
			instance.ReleaseSource(source);
		}
	}

	public void PlayMusic(string musicTriggerName, float? duration = null)
	{
		StopMusic();
		var cue = _musicTriggerLookup[musicTriggerName];
		// The snapshot starts moving before the trigger plays, taking the screen duration unless
		// the caller passes one.
		cue.snapshot.TransitionTo(duration ?? _defaultScreenTransitionDuration);
		cue.Play();
		_currentMusicName = musicTriggerName;
	}

	/// <summary>
	/// The named trigger keeps playing, yet the current name is still cleared.
	/// </summary>
	public void StopMusic(string exceptTriggerWithName = null)
	{
		foreach (var trigger in _musicTriggers)
		{
			if (trigger.name == exceptTriggerWithName)
			{
				continue;
			}

			trigger.Stop();
		}

		_currentMusicName = null;
	}

	public void Silence(float? duration = null)
	{
		StopMusic();
		_musicSilenceSnapshot.TransitionTo(duration ?? _defaultSilenceTransitionDuration);
	}

	public void PlaySound(string soundTriggerName, int index = -1, float timeScale = 1f)
	{
		var trigger = _soundTriggerLookup[soundTriggerName];
		trigger.Play(index, timeScale);
	}

	public void MuteMusic()
	{
		if (_masterMixer == null) { return; }
		// -80 dB is the mixer's floor; ClearFloat below hands the parameter back to the active
		// snapshot.
		_masterMixer.SetFloat("musicVolume", -80);
	}

	public void UnMuteMusic()
	{
		if (_masterMixer == null) { return; }
		_masterMixer.ClearFloat("musicVolume");
	}

	public void MuteSfx()
	{
		if (_masterMixer == null) { return; }
		_masterMixer.SetFloat("sfxVolume", -80);
	}

	public void UnMuteSfx()
	{
		if (_masterMixer == null) { return; }
		_masterMixer.ClearFloat("sfxVolume");
	}

	/// <summary>
	/// Takes the last pooled source, adding a new component when the pool is empty, and resets loop
	/// and time left over from its previous user.
	/// </summary>
	private AudioSource ClaimSource(AudioMixerGroup outputGroup)
	{
		if (_dynamicSourcePool.Count == 0)
		{
			var source = gameObject.AddComponent<AudioSource>();
			_dynamicSourcePool.Add(source);
		}

		var lastIndex = _dynamicSourcePool.Count - 1;
		var pooledSource = _dynamicSourcePool[lastIndex];

		pooledSource.outputAudioMixerGroup = outputGroup;
		pooledSource.loop = false;
		pooledSource.time = 0;

		_dynamicSourcePool.RemoveAt(lastIndex);
		_claimedSources.Add(pooledSource);
		return pooledSource;
	}

	private void ReleaseSource(AudioSource source)
	{
		_claimedSources.Remove(source);
		_dynamicSourcePool.Add(source);
	}
}
