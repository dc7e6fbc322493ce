/*
 * Rotates this object and the application's camera rig about the y axis by degreesPerTurn whenever
 * onFullTurnComplete runs, easing both toward their targets each frame. Start registers with
 * NotificationCenter under ON_FULL_TURN_COMPLETE and takes the current rotations as the first
 * targets.
 */
using UnityEngine;

public class TurnBasedSpinning : MonoBehaviour
{
    public float rotationSpeed;
    public float degreesPerTurn;

    float rotationAmount;
    Quaternion targetRotation;
    Quaternion cameraTargetRotation;

	// Use this for initialization
	void Start ()
	{
        NotificationCenter.DefaultCenter.AddObserver(this, Constants.ON_FULL_TURN_COMPLETE);
        targetRotation = transform.rotation;
        cameraTargetRotation = ApplicationManager.instance.cameraRig.transform.rotation;
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Only this object's angle is checked, so both stop easing once it is within 10 degrees.
        // Each frame covers rotationSpeed of the remaining angle.
        if (Quaternion.Angle(transform.rotation, targetRotation)> 10)
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, rotationSpeed);
            ApplicationManager.instance.cameraRig.transform.rotation = Quaternion.Lerp(ApplicationManager.instance.cameraRig.transform.rotation, cameraTargetRotation, rotationSpeed);
        
        }
	}

    public void onFullTurnComplete()
    {
        targetRotation = Quaternion.Euler(targetRotation.eulerAngles.x, targetRotation.eulerAngles.y + degreesPerTurn, targetRotation.eulerAngles.z);
        if (targetRotation.eulerAngles.y < 0)
        {
            targetRotation = Quaternion.Euler(targetRotation.eulerAngles.x, targetRotation.eulerAngles.y + 360, targetRotation.eulerAngles.z);
        }
        if (targetRotation.eulerAngles.y > 360)
        {
            targetRotation = Quaternion.Euler(targetRotation.eulerAngles.x, targetRotation.eulerAngles.y - 360, targetRotation.eulerAngles.z);
        }


        // Rebuilt from the rig's current rotation plus what this object has still to turn, the
        // easing it left short included: with degreesPerTurn 90, the rig at 85 degrees and this
        // object 5 degrees short of its last target, the target becomes 180.
        cameraTargetRotation = ApplicationManager.instance.cameraRig.transform.rotation;
        cameraTargetRotation = Quaternion.Euler(cameraTargetRotation.eulerAngles.x, cameraTargetRotation.eulerAngles.y + targetRotation.eulerAngles.y - transform.rotation.eulerAngles.y, cameraTargetRotation.eulerAngles.z);
    }
}
