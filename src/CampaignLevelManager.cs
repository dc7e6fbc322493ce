using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scene singleton for the campaign map; a second copy destroys its own GameObject in Awake.
/// </summary>
public class CampaignLevelManager : MonoBehaviour {

	public bool autoCenterOnLoad = true;
	
	public PlayerConfiguration playerConfiguration;
	
	public List<PlayerConfiguration> enemyConfigurations;
	
	public PlayerConfiguration neutralPlayerConfiguration;

	Player _neutralPlayer;

	/// <summary>
	/// Gets the neutral player.
	/// </summary>
	/// <value>The neutral player.</value>
	public Player neutralPlayer { get { return _neutralPlayer; } set { _neutralPlayer = value; } }

	/// <summary>
	/// Gets the singletone instance for accessing the campaign map.
	/// </summary>
	/// <value>The instance.</value>
	public static CampaignLevelManager instance { get; private set; }


	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake () 
	{
		// Return right away so a duplicate never overwrites instance.
		if (instance != null && instance != this) {
			GameObject.Destroy (gameObject);
			return;
		} else {
			instance = this;
		}
	}
	
	void Start () 
	{
		// Remembers the current scene name so the campaign level can be looked up again from
		// PlayerPrefs.
		PlayerPrefs.SetString ("CurrentCampaignLevel", Application.loadedLevelName);
	}

}
