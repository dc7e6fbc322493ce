/*
 * A single instance creates one copy of each listed prefab far from the scene origin and keeps the
 * copies. Its Start then unpauses sound and raises initializationComplete.
 */
using System.Collections.Generic;
using UnityEngine;

public class Initializer : MonoBehaviour
{
	public List<GameObject> gameObjectsToIntialize;
	private List<GameObject> initializedObjects;

	public bool initializationComplete = false;
	
	public static Initializer instance { get; private set;}

	private void Awake()
	{
		if(instance != null && instance != this){
			Destroy(this.gameObject);
			// Returning here stops the duplicate from taking over instance and from creating a
			// second set of copies.
			return;
		}

		instance = this;
		this.initializedObjects = new List<GameObject>();
		foreach (GameObject current in this.gameObjectsToIntialize)
		{
		    this.initializedObjects.Add(Instantiate(current, new Vector3(9999f, 9999f, 9999f), Quaternion.identity));
		}
	}

	private void Start(){
		SoundManager.UnPause();
		initializationComplete = true;
	}
}
