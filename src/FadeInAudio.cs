/*
 * Starts the attached audio after `delay` seconds and raises its volume by 1/`fadeInTime` per
 * second, stopping at `finalVolume`. For example, with `finalVolume` 0.5 and `fadeInTime` 2, full
 * level is reached after 1 second.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class FadeInAudio : MonoBehaviour {
	public AudioSource audioSource;
	[Range(0, 1)]
	public float finalVolume = 1f;
	public float delay = 0f;
	public float fadeInTime = 1f;
	float accumulatedDelay = 0f;
	bool fadeComplete = false;

	// Use this for initialization
	IEnumerator Start() {
		
		if (audioSource != null) {
			yield return new WaitForSeconds(delay);
			StartCoroutine(fadeIn());
		}
	}

	IEnumerator fadeIn() {
		audioSource.volume = 0f;
		audioSource.Play();
		while ((accumulatedDelay / fadeInTime) < finalVolume) {
			accumulatedDelay += Time.deltaTime;
			audioSource.volume = (accumulatedDelay / fadeInTime);
			yield return null;
		}
		// Pins the volume exactly, since the last frame's ratio can overshoot.
		audioSource.volume = finalVolume;
	}
}
