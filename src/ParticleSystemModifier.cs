/*
 * Applies colour, size and speed changes to a set of particle systems assigned in the inspector,
 * and starts the parent system. setScale multiplies the current values, so repeated calls
 * compound: scaling by 2 twice gives 4 times the original. setColorOverLifetime replaces the
 * gradient's colour with a single colour but keeps the existing alpha keys, so any fade-out stays
 * as it was. Only setColorOverLifetime skips null entries in the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ParticleSystemModifier : MonoBehaviour {

	public  List<ParticleSystem> particleSystemsToModify;
	public  ParticleSystem parentSystem;

	public void setColor(Color color){
		foreach (ParticleSystem system in particleSystemsToModify) {
				system.startColor = color;
		}
	}

	public void play(){
		// Passing true also plays the parent system's child systems.
		parentSystem.Play (true);
	}

	public void setScale(float scaleFactor){
		foreach (ParticleSystem system in particleSystemsToModify) {
			system.startSpeed *= scaleFactor;
			system.startSize *= scaleFactor;
		}
	}

	public void setColorOverLifetime(Color color){

		foreach (ParticleSystem system in particleSystemsToModify) {

			if (system != null) {
				ParticleSystem.ColorOverLifetimeModule colorOverLifetime = system.colorOverLifetime;

			
				GradientAlphaKey[] currentAlphaKeys = colorOverLifetime.color.gradient.alphaKeys;
				GradientColorKey[] colorKeys = new GradientColorKey[]{ 
			new GradientColorKey(color,0f),
					new GradientColorKey(color,1f)
				};

				Gradient grad = new Gradient();
				// Reusing the current alpha keys keeps the existing transparency curve while the
				// colour becomes constant from start (0) to end (1).
				grad.SetKeys(colorKeys, currentAlphaKeys);
				colorOverLifetime.color = grad;
				system.startColor = color;
			}

		}
	}
}
