using UnityEngine;

public class MoveForwards : MonoBehaviour {

	public float speed;

	public float destroyTime;
	// Use this for initialization
	void Start () {
		// Zero or less leaves the object alive indefinitely.
		if(destroyTime > 0)
			Destroy(this.gameObject, destroyTime);
	}
	
	// Update is called once per frame
	void Update () {
	// Moves along world Z regardless of rotation.
	transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z+speed*Time.deltaTime);
	}
}
