/*
 * Turns the rotator toward a fighter, using the turret's offset from its parent as the up
 * direction, and keeps that fighter as its target.
 */
using UnityEngine;

public class Turret : MonoBehaviour
{
	private Fighter fighterTarget;
	public Transform rotator;

	// Use this for initialization
	void Start ()
	{
	
	}

	public void lookAtFighter(Fighter fighter)
	{
		fighterTarget = fighter;
		Vector3 directionToFighter = fighter.transform.position - transform.position;
		directionToFighter = directionToFighter.normalized;
		// This needs transform.parent, which must exist.
		Quaternion lookRotation = Quaternion.LookRotation(directionToFighter, (transform.position - transform.parent.transform.position).normalized);
		rotator.rotation = lookRotation;
	}
	
	public void fire()
	{
		if(fighterTarget  != null)
		{
			if(fighterTarget.markedForDestruction == true)
			{
			}
		}
		else
		{
	
		}
	}
}
