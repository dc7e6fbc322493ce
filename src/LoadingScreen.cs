/*
 * Each time the loading screen is enabled, the spinner starts at a random angle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
	public Text detailText;

	public SpriteRotator spinner;

	private void OnEnable()
	{
		if(spinner != null){
			// The int overload of Random.Range excludes 360, so the angle is a whole number from 0
			// to 359.
			this.spinner.setRotation(new Vector3(0f, 0f, UnityEngine.Random.Range(0, 360)));
		}
	}
}
