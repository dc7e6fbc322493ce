/*
 * Turns a sprite about Z at rotationSpeed degrees per second. With setPersitantData on, it saves
 * the angle to PersistantData every frame and restores it at Start.
 */
using UnityEngine;

public class SpriteRotator : MonoBehaviour {

	public Transform spriteToRotate;

	public float rotationSpeed;

	public bool setPersitantData;

	// Use this for initialization
	void Start () {
		// A saved angle of exactly 0 counts as nothing saved.
		if (setPersitantData && PersistantData.instance.loadingRoation != 0)
		{
			spriteToRotate.eulerAngles = new Vector3(0, 0, PersistantData.instance.loadingRoation);
		}
	}
	
	// Update is called once per frame
	void Update () {
		spriteToRotate.Rotate (0f, 0f, rotationSpeed * Time.deltaTime);
		if (setPersitantData)
		{
			PersistantData.instance.loadingRoation = spriteToRotate.transform.rotation.eulerAngles.z;
		}
	}

	public void setRotation(Vector3 newRotation)
	{
		spriteToRotate.rotation = Quaternion.Euler (newRotation);
	}
}
