using UnityEngine;

/*
 * Class that listens to game events.
 * 
 * 
 */

public class EventManager : MonoBehaviour
{
	/** the usual singleton instance **/
	public static EventManager instance { get; private set; }

	/** On conquer territory message **/
	public static string CONQUER_TERRITORY = "onConquerTerritory";


	/**
	 * Function that initializes elements at start of game
	 * 
	 */
	void Start ()
	{
		if(instance != null && instance != this)
		{
			Destroy(gameObject);
		}
		else
		{
			instance = this;
		}
		
		NotificationCenter.DefaultCenter.AddObserver(this, CONQUER_TERRITORY);
	}

	/**
	 * Function that updates which is called every frame
	 * 
	 */
	void Update ()
	{
	
	}

	/** On conquer territory handler **/
	public void onConquerTerritory(NotificationCenter.Notification notification)
	{
	}
}
