using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lazy singleton that plays the music channel and the effect sounds. Clips are loaded from
/// Resources by path, and the starting mute states follow the player's settings in GameData.
/// </summary>
public class AudioManager : MonoBehaviour {
	static AudioManager 				_sharedInstance;

	//--- Member
	// Track 0 is the menu music; 1 and 2 play in game for odd and even packs.
	static readonly string[]			_bgmPaths = { "Sounds/BGM/BAP_BGM_Menu", "Sounds/BGM/BAP_BGM_Game1", "Sounds/BGM/BAP_BGM_Game2" };

	AudioSource							_bgmSource;
	AudioSource							_sfxSource;
	List<AudioSource>					_loopSources = new List<AudioSource>();
	bool								_isSfxMute;

	//--- Methods
	public static AudioManager GetSharedInstance() {
		if(_sharedInstance == null) {
			GameObject go = new GameObject("AudioManager");
			_sharedInstance = go.AddComponent<AudioManager>();
			DontDestroyOnLoad(go);
		}
		return _sharedInstance;
	}

	void Awake() {
		_bgmSource = gameObject.AddComponent<AudioSource>();
		_bgmSource.loop = true;
		_bgmSource.mute = !GameData._isOnBGM;
		_sfxSource = gameObject.AddComponent<AudioSource>();
		_isSfxMute = !GameData._isOnSFX;
		_sfxSource.mute = _isSfxMute;
	}

	public void PlaySimpleSound(string path, float volume = 1f, bool loop = false) {
		AudioClip clip = Resources.Load<AudioClip>(path);
		if(loop) {
			AudioSource source = gameObject.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.loop = true;
			source.mute = _isSfxMute;
			source.Play();
			_loopSources.Add(source);
		}
		else {
			_sfxSource.PlayOneShot(clip, volume);
		}
	}

	public void PlayBGM(int track, float volume) {
		_bgmSource.clip = Resources.Load<AudioClip>(_bgmPaths[track]);
		_bgmSource.volume = volume;
		_bgmSource.Play();
	}

	public void StopBGM() {
		_bgmSource.Stop();
	}

	public void PauseBGM() {
		_bgmSource.Pause();
	}

	public void ResumeBGM() {
		_bgmSource.UnPause();
	}

	public void SetMute(bool isMute) {
		_bgmSource.mute = isMute;
	}

	public void SetSfxMute(bool isMute) {
		_isSfxMute = isMute;
		_sfxSource.mute = isMute;
		foreach(AudioSource source in _loopSources) {
			source.mute = isMute;
		}
	}
}
