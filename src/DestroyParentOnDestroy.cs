/*
 * When this component is destroyed, its parent game object is destroyed too.
 */
using UnityEngine;

public class DestroyParentOnDestroy : MonoBehaviour
{
	/**
	 * On destroy handler
	 * 
	 **/
	void OnDestroy () 
	{
	    if(transform.parent != null)
		{
			Destroy(transform.parent.gameObject);
		}
	}
}
