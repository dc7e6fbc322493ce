/*
 * Coroutines that animate a Transform's position or uniform local scale over time seconds,
 * interpolating linearly or spherically, then snapping exactly to the target.
 */
using System.Collections;
using UnityEngine;

public static class TransformExtensions {

	public static IEnumerator moveTo(this Transform transform, Vector3 position, float time){
		Vector3 start = transform.position;
		Vector3 end = position;
		
		
		float t = 0;
		while ( t < 1.0f ){
			yield return null;
			
			// Progress grows by frame time over duration; for example, 0.5 seconds at 60 frames
			// per second finishes in about 30 frames.
			t += Time.deltaTime / time;

			transform.position = Vector3.Lerp(start, end, t);
		}
		transform.position = end;
	}

	public static IEnumerator setScale(this Transform transform, float scale, float time){
		Vector3 start = transform.localScale;
		Vector3 end = Vector3.one * scale;
		
		
		float t = 0;
		while ( t < 1.0f ){
			yield return null;
			
			t += Time.deltaTime / time;
			
			transform.localScale = Vector3.Slerp(start, end, t);
		}
		transform.localScale = end;
	}
}
