using UnityEngine;

public class DestroyAfterDelay : MonoBehaviour
{
    /** Amount of time to wait before destroying **/
    public float delay;

	/**
     * Function that initializes elements at start of game
     * 
     */
	void Start ()
    {
        Destroy(gameObject, delay);
	}
}
