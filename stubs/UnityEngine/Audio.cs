// Stand-in for the Unity engine's audio (AudioClip, AudioSource): sources hold their clip, volume and play state; no sound is made.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		[SerializeField] float lengthValue;
		public float length => lengthValue;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, lengthValue = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		[SerializeField] float volumeValue = 1f;
		bool started;
		float startedAt;

		public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }

		// Playing from Play until Stop, or until the clip has run its length (audio runs in real time).
		public bool isPlaying => started && clip && enabled && gameObject.activeInHierarchy && (loop || Time.unscaledTime - startedAt < clip.length);

		public void Play()
		{
			started = true;
			startedAt = Time.unscaledTime;
		}
		public void Stop() { started = false; }

		// As the engine does: a temporary "One shot audio" object plays the clip there and goes when it ends.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			if (!clip) return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.Play();
			Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}
	}
}
