using UnityEngine;
 

using System.Collections.Generic;

/// <summary>
/// Serializable so lists of entries can be edited in the Unity inspector.
/// </summary>
[System.Serializable]
public class MarketEntry 
{ 
	public string itemId;
	public MarketEntryType type; 
	public bool pageBreak;
	public string friendlyName;
	public string description;
	public bool buyWithCredits;
	public int price;
	public bool hiddenInMarket;
	public bool purchaseable = true;
    public bool consumable;
	public GameObject previewObject;
	public Sprite imagePreview;
	public float previewScale;
	public bool previewTilt = true; // This is what makes the preview tilt or not.
	public float previewRotationSpeed = 30f; // change the speed of the preview rotation
	/// <summary>
	/// Local z offset of the spawned preview inside the preview slot, negative by default.
	/// </summary>
	public float zDistance = -100f;
	/// <summary>
	/// Read for store items; the lobby cell hides its resource slots and never fills them.
	/// </summary>
	public List<ResourceType> resourcesAvailableOnMap;
	public FighterType fighterType;
	
}
