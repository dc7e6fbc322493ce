// Stand-in for the Unity engine's particle system (the legacy start values, Play/Stop, the colour-over-lifetime module) and Gradient: values are held, no particle is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		// A new gradient is opaque white from start to end.
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys.OrderBy(k => k.time).ToArray();
			this.alphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
		}

		// Blends linearly between the keys on each side of time; before the first key and after the last it holds.
		public Color Evaluate(float time)
		{
			Color c = Blend(colorKeys.Select(k => (k.time, k.color)).ToArray(), time, Color.white, Color.Lerp);
			c.a = Blend(alphaKeys.Select(k => (k.time, k.alpha)).ToArray(), time, 1f, Mathf.Lerp);
			return c;
		}

		static T Blend<T>((float time, T value)[] keys, float t, T none, Func<T, T, float, T> lerp)
		{
			if (keys.Length == 0) return none;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time)
				{
					float span = keys[i].time - keys[i - 1].time;
					return lerp(keys[i - 1].value, keys[i].value, span > 0 ? (t - keys[i - 1].time) / span : 1f);
				}
			return keys[keys.Length - 1].value;
		}
	}

	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		public float startSpeed = 5f;
		public float startSize = 1f;
		[SerializeField] Gradient colorOverLifetimeGradient = new Gradient();
		bool playing;

		public bool isPlaying => playing;

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem s in Systems(withChildren)) s.playing = true;
		}
		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem s in Systems(withChildren)) s.playing = false;
		}
		ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

		// A view of the system's colour-over-lifetime values: setting through it changes the system.
		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem system;
			internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }
			public MinMaxGradient color
			{
				get { return new MinMaxGradient(system.colorOverLifetimeGradient); }
				set { system.colorOverLifetimeGradient = value.gradient; }
			}
		}

		public struct MinMaxGradient
		{
			public Gradient gradient;
			public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }
			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}
	}
}
