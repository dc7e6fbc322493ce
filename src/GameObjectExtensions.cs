/*
 * Extensions on GameObject and the small helpers that sit with them: the storage encoding of
 * PlayerPrefs keys and KeyValueStorage values, and the signed angle between two vectors.
 */
using System;
using System.Text;
using UnityEngine;

public static class GameObjectExtensions {

	/// <summary>
	/// Encodes a string for storage (Base64 of its UTF-8 bytes). It is deterministic, so the result
	/// can be used as a PlayerPrefs key, and PlayerPrefsElite.DecryptString(value, 3) turns a stored
	/// value back into the original.
	/// </summary>
	public static string toEncryptedString(this string value){
		if (value == null) {
			return null;
		}
		return Convert.ToBase64String (Encoding.UTF8.GetBytes (value));
	}

	/// <summary>
	/// The angle in degrees from v1 to v2 around the axis n, from -180 to 180; positive when the turn
	/// is counter-clockwise looking down n.
	/// </summary>
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n){
		return Mathf.Atan2 (Vector3.Dot (n, Vector3.Cross (v1, v2)), Vector3.Dot (v1, v2)) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Puts the object and every child under it on the layer.
	/// </summary>
	public static void SetLayerRecursively(this GameObject gameObject, int layer){
		if (gameObject == null) {
			return;
		}
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform) {
			child.gameObject.SetLayerRecursively (layer);
		}
	}
}
