/*
 * Spins the object every frame, amount giving degrees per second on each axis.
 */
using UnityEngine;

public class ConstantRotate : MonoBehaviour
{
	public Vector3 amount;

	void Update()
	{
		this.transform.Rotate(this.amount*Time.deltaTime);
	}
}
