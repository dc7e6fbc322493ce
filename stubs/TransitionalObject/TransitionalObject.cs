// Stand-in for the Transitions package's TransitionalObject: a transition in shows its object, a fade out hides it.
using UnityEngine;

public class TransitionalObject : MonoBehaviour
{
	public void TriggerTransition()
	{
		gameObject.SetActive(true);
	}

	public void TriggerFadeOut()
	{
		gameObject.SetActive(false);
	}
}
