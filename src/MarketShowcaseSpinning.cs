/*
 * Spins its object about the vertical axis while the UI manager's spinning flag is on. It either
 * turns at a fixed speed from a random starting angle, or ramps up from zero to that speed over
 * five seconds.
 */
using System.Collections;
using UnityEngine;

public class MarketShowcaseSpinning : MonoBehaviour
{
	/// <summary>
	/// -1 means the ramp has not started; it is 0 while the coroutine waits for its first frame.
	/// </summary>
	private float localRotationSpeed;

	public bool accelerateToSpeed;

	public float yRotationSpeed = 30f;

	public bool tiltVeiw = true;

	private void Start()
	{
		if (tiltVeiw)
		{
			base.transform.Rotate(25f, 0f, 0f);
		}
		if (!accelerateToSpeed)
		{
			base.transform.Rotate(0f, Random.Range(0, 360), 0f);
		}
		localRotationSpeed = -1f;
	}

	private void Update()
	{
		if (UIManager.instance != null && UIManager.instance.marketSpinningEnabled)
		{
			if (!accelerateToSpeed)
			{
				base.transform.Rotate(Vector3.up, Time.deltaTime * yRotationSpeed);
			}
			else if (localRotationSpeed < 0f)
			{
				localRotationSpeed = 0f;
				StartCoroutine(accelerateSpinningSpeed());
			}
			else if (localRotationSpeed > 0f)
			{
				base.transform.Rotate(Vector3.up, Time.deltaTime * localRotationSpeed);
			}
		}
	}

	private IEnumerator accelerateSpinningSpeed()
	{
		// The speed rises linearly: with yRotationSpeed 30 it is 15 degrees per second at 2.5 s.
		// Lerp clamps at the end, so it then stays at 30.
		yield return null;
		float elpasedTime = 0f;
		float overTime = 5f;
		while (elpasedTime / overTime < 1f)
		{
			elpasedTime += Time.deltaTime;
			localRotationSpeed = Mathf.Lerp(0f, yRotationSpeed, elpasedTime / overTime);
			yield return null;
		}
	}
}
