/*
 * Each frame after `delay`, lowers volume linearly from 1, reaching 0 at `fadeOutTime` seconds
 * past the delay.
 */
using UnityEngine;

public class FadeOutSoundEffect : MonoBehaviour {
    public AudioSource effect;
    public float delay = 0;
    public float fadeOutTime;
    private float elapsedTime;


    void Update() {
        elapsedTime += Time.deltaTime;
        if (elapsedTime > delay && effect != null)
        {
            effect.volume = 1f - (elapsedTime - delay) / fadeOutTime;
        }
    }
}
