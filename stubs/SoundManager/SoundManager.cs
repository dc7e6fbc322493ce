// Stand-in for Sound Manager Pro's SoundManager: plain, music changes are logged and effects play through silent
// audio sources on the sound manager's object.
using System;
using UnityEngine;

public enum SoundDuckingSetting { DoNotDuck, DuckAll }

public class SoundManager : MonoBehaviour
{
	static SoundManager instance;
	static string music;
	static bool paused;
	int nextSource;

	public static SoundManager Instance => instance ? instance : null;

	void Awake()
	{
		if (instance && instance != this) return;
		instance = this;
	}

	void OnDestroy()
	{
		if (ReferenceEquals(instance, this)) instance = null;
	}

	public static void Play(AudioClip clip, bool loop)
	{
		music = clip ? clip.name : "(no clip)";
		Debug.Log("SoundManager: playing music " + music + (loop ? " (looping)" : ""));
	}

	public static void StopMusic()
	{
		if (music == null) return;
		Debug.Log("SoundManager: music " + music + " stopped");
		music = null;
	}

	public static void Pause()
	{
		paused = true;
		Debug.Log("SoundManager: paused");
	}

	public static void UnPause()
	{
		if (!paused) return;
		paused = false;
		Debug.Log("SoundManager: unpaused");
	}

	// No sound groups are shipped (audio is blank), so a group gives no clip.
	public static AudioClip LoadFromGroup(string groupName)
	{
		return null;
	}

	public static void PlaySFX(string clipName, bool looping = false, float delay = 0f, float volume = float.MaxValue, float pitch = float.MaxValue, Vector3 location = default(Vector3))
	{
		Source(volume);
	}

	public static AudioSource PlaySFX(GameObject target, string clipName, bool looping = false, float delay = 0f, float volume = float.MaxValue, float pitch = float.MaxValue,
		Action runOnEndFunction = null, SoundDuckingSetting duckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
	{
		return Source(volume);
	}

	public static AudioSource PlaySFX(GameObject target, AudioClip clip, bool looping = false, float delay = 0f, float volume = float.MaxValue, float pitch = float.MaxValue,
		Action runOnEndFunction = null, SoundDuckingSetting duckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
	{
		return Source(volume);
	}

	// Effects play through a few audio sources on the sound manager's own object, used in turn; with no sound
	// manager in the scene nothing plays.
	static AudioSource Source(float volume)
	{
		if (!instance) return null;
		AudioSource[] sources = instance.GetComponents<AudioSource>();
		AudioSource source = sources.Length < 8 ? instance.gameObject.AddComponent<AudioSource>() : sources[instance.nextSource++ % sources.Length];
		source.volume = volume == float.MaxValue ? 1f : volume;
		source.Play();
		return source;
	}
}
