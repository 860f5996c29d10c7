using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sounds and music. One-shot sounds play on a pool of AudioSources on child objects, looping sounds
/// each on a child object of their own, music on one music source: an intro, then its loop.
/// The player's sound and music settings are kept in KeychainPrefs under SOUND_PARAM and MUSIC_PARAM as slider values
/// (0 to 1); the volumes are those values times volumeScalingFactor. While game sound is muted (the menus over the game
/// view), game, environment and voice sounds are silent and GetSoundVol gives 0; GUI sounds and music go on.
/// </summary>
public class SoundManager : MonoBehaviour
{
	public enum SoundType
	{
		GameSounds,
		GUISounds,
		Environment,
		VO,
		Music
	}

	public static string SOUND_PARAM = "SoundVolume";
	public static string MUSIC_PARAM = "MusicVolume";

	public AudioClip activateSound;
	public AudioClip buySound;
	public AudioClip ringSound;

	// The volume of a setting at full.
	public float volumeScalingFactor = 0.8f;

	// The level of each type of sound against the others.
	public float gameSoundsMix = 1f;
	public float guiSoundsMix = 1f;
	public float environmentMix = 0.3f;
	public float voMix = 1f;
	public float musicMix = 1f;

	// One-shot sources made at most; when all are busy, the one that has played longest is taken.
	public int maxOneShotSources = 16;

	private static SoundManager instance;

	private bool initialized;
	private float soundVol;
	private float musicVol;
	private bool gameSoundMuted;

	private AudioSource musicSource;
	private AudioClip pendingMusicLoop;
	private bool musicPaused;

	private List<AudioSource> oneShots = new List<AudioSource>();
	private List<AudioSource> loops = new List<AudioSource>();
	private HashSet<AudioSource> delayed = new HashSet<AudioSource>();
	private Dictionary<AudioSource, SoundType> sourceTypes = new Dictionary<AudioSource, SoundType>();

	public static SoundManager GetInstance
	{
		get
		{
			if (instance == null) {
				instance = (SoundManager)FindObjectOfType(typeof(SoundManager));
			}
			if (instance != null) {
				instance.Init();
			}
			return instance;
		}
	}

	void Awake()
	{
		instance = this;
		Init();
	}

	/// <summary>
	/// Reads the saved settings (a first start saves both at full) and makes the music source.
	/// </summary>
	private void Init()
	{
		if (initialized) {
			return;
		}
		initialized = true;

		if (!KeychainPrefs.HasKey(SOUND_PARAM)) {
			KeychainPrefs.SetFloat(SOUND_PARAM, 1f);
		}
		if (!KeychainPrefs.HasKey(MUSIC_PARAM)) {
			KeychainPrefs.SetFloat(MUSIC_PARAM, 1f);
		}
		soundVol = KeychainPrefs.GetFloat(SOUND_PARAM) * volumeScalingFactor;
		musicVol = KeychainPrefs.GetFloat(MUSIC_PARAM) * volumeScalingFactor;

		musicSource = NewSource("Music");
		sourceTypes[musicSource] = SoundType.Music;
		musicSource.volume = LoopVolume(SoundType.Music);
	}

	void Update()
	{
		// The intro has ended: its loop follows.
		if (pendingMusicLoop != null && !musicPaused && !musicSource.isPlaying) {
			PlayMusicLoop(pendingMusicLoop);
		}
	}

	// ----- Volumes

	public float GetSoundVol()
	{
		return gameSoundMuted ? 0f : soundVol;
	}

	public float GetGuiSoundVol()
	{
		return soundVol;
	}

	public float GetMusicVol()
	{
		return musicVol;
	}

	public bool GetSoundOn()
	{
		return soundVol > 0f;
	}

	public bool GetMusicOn()
	{
		return musicVol > 0f;
	}

	public float GetVolumeByType(SoundType type)
	{
		switch (type) {
			case SoundType.GUISounds: return guiSoundsMix;
			case SoundType.Environment: return environmentMix;
			case SoundType.VO: return voMix;
			case SoundType.Music: return musicMix;
			default: return gameSoundsMix;
		}
	}

	public void SetSoundVol(float vol)
	{
		soundVol = Mathf.Max(0f, vol);
		UpdateLoopVolumes();
	}

	public void SetMusicVol(float vol)
	{
		musicVol = Mathf.Max(0f, vol);
		UpdateLoopVolumes();
	}

	public void MuteGameSound()
	{
		gameSoundMuted = true;
		UpdateMutes();
	}

	public void UnmuteGameSound()
	{
		gameSoundMuted = false;
		UpdateMutes();
	}

	// ----- One-shot and looping sounds

	/// <summary>
	/// Plays clip once at volume (times its type's level), after delay seconds if given, and returns the source it plays on.
	/// </summary>
	public AudioSource PlaySoundNoSource(AudioClip clip, float volume, SoundType type = SoundType.GameSounds, float pitch = 1f, float delay = 0f)
	{
		if (clip == null) {
			return null;
		}
		AudioSource source = FreeOneShotSource();
		source.Stop();
		source.clip = clip;
		source.loop = false;
		source.pitch = pitch;
		source.volume = volume * GetVolumeByType(type);
		SetType(source, type);

		if (delay > 0f) {
			delayed.Add(source);
			StartCoroutine(PlayDelayed(source, delay));
		} else {
			source.Play();
		}
		return source;
	}

	public void PlayRingSound(float pitch)
	{
		PlaySoundNoSource(ringSound, GetSoundVol(), SoundType.GameSounds, pitch);
	}

	/// <summary>
	/// Starts clip looping at the volume of its type. On the music source (onMusicSource) it replaces the music;
	/// otherwise it gets a source of its own, which the caller stops or hands back to RemoveAndDestroyLoopingSound.
	/// </summary>
	public AudioSource PlaySoundLoopingNoSource(AudioClip clip, SoundType type, bool onMusicSource = false)
	{
		if (clip == null) {
			return null;
		}
		if (onMusicSource) {
			PlayOnMusicSource(clip, true, type);
			return musicSource;
		}
		AudioSource source = NewSource("Loop " + clip.name);
		source.clip = clip;
		source.loop = true;
		loops.Add(source);
		SetType(source, type);
		source.volume = LoopVolume(type);
		source.Play();
		return source;
	}

	public void RemoveAndDestroyLoopingSound(AudioSource source)
	{
		if (source == null) {
			return;
		}
		source.Stop();
		// Only the looping sources made here are destroyed.
		if (loops.Remove(source)) {
			sourceTypes.Remove(source);
			Destroy(source.gameObject);
		}
	}

	public bool IsPlaying(AudioClip clip)
	{
		if (clip == null) {
			return false;
		}
		foreach (AudioSource source in sourceTypes.Keys) {
			if (source != null && source.clip == clip && source.isPlaying) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Stops every sound, drops the delayed ones and destroys the looping sources. The music goes on.
	/// </summary>
	public void CleanAllSources()
	{
		StopAllCoroutines();
		delayed.Clear();
		foreach (AudioSource source in oneShots) {
			source.Stop();
		}
		foreach (AudioSource source in loops) {
			sourceTypes.Remove(source);
			if (source != null) {
				source.Stop();
				Destroy(source.gameObject);
			}
		}
		loops.Clear();
	}

	// ----- Music

	/// <summary>
	/// Plays intro once, then loop for good.
	/// </summary>
	public void PlayMusic(AudioClip intro, AudioClip loop)
	{
		if (intro == null) {
			PlayMusicLoop(loop);
			return;
		}
		PlayOnMusicSource(intro, false, SoundType.Music);
		pendingMusicLoop = loop;
	}

	public void PlayMusicLoop(AudioClip loop)
	{
		if (loop == null) {
			StopMusic();
			return;
		}
		PlayOnMusicSource(loop, true, SoundType.Music);
	}

	/// <summary>
	/// Cuts a playing intro short for its loop; paused music goes on.
	/// </summary>
	public void SkipToMusicLoop()
	{
		if (pendingMusicLoop != null) {
			PlayMusicLoop(pendingMusicLoop);
		} else if (musicPaused) {
			musicPaused = false;
			musicSource.Play();
		}
	}

	public void PauseMusic()
	{
		musicSource.Pause();
		musicPaused = true;
	}

	public void StopMusic()
	{
		musicSource.Stop();
		pendingMusicLoop = null;
		musicPaused = false;
	}

	// ----- Helpers

	private void PlayOnMusicSource(AudioClip clip, bool loop, SoundType type)
	{
		musicSource.Stop();
		musicSource.clip = clip;
		musicSource.loop = loop;
		musicSource.pitch = 1f;
		SetType(musicSource, type);
		musicSource.volume = LoopVolume(type);
		pendingMusicLoop = null;
		musicPaused = false;
		musicSource.Play();
	}

	private IEnumerator PlayDelayed(AudioSource source, float delay)
	{
		yield return new WaitForSeconds(delay);
		// CleanAllSources may have dropped it meanwhile.
		if (delayed.Remove(source)) {
			source.Play();
		}
	}

	private AudioSource FreeOneShotSource()
	{
		AudioSource longest = null;
		foreach (AudioSource source in oneShots) {
			if (delayed.Contains(source)) {
				continue;
			}
			if (!source.isPlaying) {
				return source;
			}
			if (longest == null || source.time > longest.time) {
				longest = source;
			}
		}
		if (longest != null && oneShots.Count >= maxOneShotSources) {
			return longest;
		}
		AudioSource made = NewSource("Sound " + oneShots.Count);
		oneShots.Add(made);
		return made;
	}

	private AudioSource NewSource(string sourceName)
	{
		GameObject go = new GameObject(sourceName);
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		AudioSource source = go.AddComponent<AudioSource>();
		source.playOnAwake = false;
		return source;
	}

	private static bool IsGameSound(SoundType type)
	{
		return type == SoundType.GameSounds || type == SoundType.Environment || type == SoundType.VO;
	}

	private void SetType(AudioSource source, SoundType type)
	{
		sourceTypes[source] = type;
		source.mute = gameSoundMuted && IsGameSound(type);
	}

	private float LoopVolume(SoundType type)
	{
		return (type == SoundType.Music ? musicVol : soundVol) * GetVolumeByType(type);
	}

	private void UpdateLoopVolumes()
	{
		foreach (AudioSource source in loops) {
			if (source != null) {
				source.volume = LoopVolume(sourceTypes[source]);
			}
		}
		musicSource.volume = LoopVolume(sourceTypes[musicSource]);
	}

	private void UpdateMutes()
	{
		foreach (KeyValuePair<AudioSource, SoundType> pair in sourceTypes) {
			if (pair.Key != null) {
				pair.Key.mute = gameSoundMuted && IsGameSound(pair.Value);
			}
		}
	}
}
