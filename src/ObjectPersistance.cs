/*
 * Marks its own game object and each listed game object to survive scene loads; objectsToPersist is reset at Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPersistance : MonoBehaviour
{
	public List<object> objectsToPersist;
	public List<GameObject> gameObjectsToPersist;

	private void Awake(){
		DontDestroyOnLoad (gameObject);
		objectsToPersist = new List<object> ();
		gameObjectsToPersist = gameObjectsToPersist ?? new List<GameObject> ();
		foreach (var gameobject in gameObjectsToPersist) {
			DontDestroyOnLoad (gameobject);
		}
	}
	
}
