/*
 * Spins this object about its local Y axis until the player clicks, then holds it still until
 * startSpinning is called and waitTime has passed again. Awake and the update loop share
 * elapsedTime and rotationSpeed: a click clears both, and the speed builds back up from zero.
 */
using UnityEngine;

public class IdleSpinning : MonoBehaviour
{
	public float rotationSpeedMax;
	private float rotationSpeed;
	public float waitTime;
	private float rotationAmount;
	private float elapsedTime;
	public bool ignoreTouchInput;
	public bool spinning;
	private Rigidbody spinningRigidBody;

	private void Awake()
	{
		// Starting at waitTime means the first frame's deltaTime already pushes elapsedTime past
		// waitTime, so spinning begins at once.
		this.elapsedTime = this.waitTime;
		this.spinning = true;
		// A collider without a Rigidbody gets a kinematic one with no gravity, so physics never
		// moves the object; only the Rotate call below does.
		if(this.GetComponent<Collider>() != null)
		{
			if(this.GetComponent<Rigidbody>() == null)
			{
				this.spinningRigidBody = base.gameObject.AddComponent<Rigidbody>();
				this.spinningRigidBody.useGravity = false;
				this.spinningRigidBody.isKinematic = true;
			}
			else
			{
				this.spinningRigidBody = this.GetComponent<Rigidbody>();
			}
		}
	}

	private void Update()
	{
		this.elapsedTime += Time.deltaTime;
		if(!this.ignoreTouchInput)
		{
			// Either the left or the right mouse button stops the spin, but not while the menu is
			// showing.
			if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				if(!UIManager.instance.showingMenu){
					this.stopSpinning();
				}
			}
		}

		if(this.spinning)
		{
			// While the menu is showing, the spin continues even if waitTime has not yet passed
			// since the last stop.
			if(this.elapsedTime > this.waitTime || UIManager.instance.showingMenu)
			{
				// Speed moves 1% of the remaining gap toward rotationSpeedMax each frame, so the
				// ramp depends on frame rate. With a max of 100, speed goes 0, 1, 1.99 and so on.
				this.rotationSpeed = Mathf.Lerp(this.rotationSpeed, this.rotationSpeedMax, 0.01f);
				base.transform.Rotate(Vector3.up * Time.deltaTime * this.rotationSpeed);
			}
		}
	}

	/// <summary>
	/// This also restarts the waitTime delay and drops the speed to zero, so a later startSpinning
	/// ramps up again from rest.
	/// </summary>
	public void stopSpinning()
	{
		this.elapsedTime = 0f;
		this.rotationSpeed = 0f;
		this.spinning = false;
	}

	public void startSpinning(){
		this.spinning = true;
	}
}
