/*
 * Moves orbiting planets and rewires their board links. Each orbiter steps through its neighbor
 * list, one step per full turn or set directly from a round number. Each step swaps the
 * territory's two-way link from the old neighbor to the new one. Every frame outside waiting mode,
 * ribbons are drawn to the current neighbors and each orbit's transform turns toward them.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(LineRenderer))]
public class OrbitConnectionManager : MonoBehaviour
{
	public float movementSpeed;
	public LineRenderer lineRenderer;
	public List<OrbitConnection> orbitConnections;
	private int orbitOffset = 0;
	public static OrbitConnectionManager instance {get; private set;}

	private void Awake(){
		// Only the first instance survives; any later copy destroys its game object before
		// registering or cloning lines.
		if(instance != null && instance != this){
			Destroy(gameObject);
			return;
		}
		instance = this;
		NotificationCenter.DefaultCenter.AddObserver(this, Constants.ON_FULL_TURN_COMPLETE);
		lineRenderer.sortingLayerName = "OrbitLines";
		foreach (var orbitConnection in orbitConnections) {
			foreach (var orbiter in orbitConnection.orbiters) {
				//create new lines to represent the a ribbon type line between tow planets
				orbiter.lineRenderer = Instantiate(lineRenderer);
				orbiter.lineRenderer.enabled = false;
			}
		}
	}
	
	public void setOrbiterCurrentStep(int round, int offset){
		// The step is (round + offset) modulo the neighbor count, e.g. round 7, offset 1 and three
		// neighbors give step 2.
		round += offset;
		foreach (var orbitConnection in orbitConnections) {
			foreach (var orbiter in orbitConnection.orbiters) {
				int oldStep = orbiter.currentOrbitStep;
				int newStep = round % orbiter.neighbors.Count;
				orbiter.currentOrbitStep = newStep;
				// The link to the neighbor at the previous step is dropped before the new one is
				// added, so when both steps match, the same link is removed and restored.
				updateTerritoryConnections(orbiter.territory,orbiter.neighbors[orbiter.currentOrbitStep], orbiter.neighbors[oldStep]);
			}
		}
		FastSwitch.instance.fastSwitchTerritory = FastSwitch.instance.getNextFastSwitchTerritory();
	}
	
	private void updateTerritoryConnections(Territory territory,Territory newConnection, Territory oldConnection = null){
		
		//remove oldConnection
		if(oldConnection != null){
			// Links are removed and added in both directions so each territory lists the other.
			TerritoryManager.instance.removeNeighborFromTerritory(territory,oldConnection);
			TerritoryManager.instance.removeNeighborFromTerritory(oldConnection,territory);
		}
		
		//add newConnection
		TerritoryManager.instance.addNeighborToTerritory(territory,newConnection);
		TerritoryManager.instance.addNeighborToTerritory(newConnection,territory);	
	}
	
	public void onFullTurnComplete(){
		foreach (var orbitConnection in orbitConnections) {
			foreach (var orbiter in orbitConnection.orbiters) {
				int oldStep = orbiter.currentOrbitStep;
				orbiter.currentOrbitStep++;
				// Wraps to the first neighbor, e.g. step 2 of three neighbors advances to 0.
				if(orbiter.currentOrbitStep >= orbiter.neighbors.Count){
					orbiter.currentOrbitStep = 0;
				}
				updateTerritoryConnections(orbiter.territory,orbiter.neighbors[orbiter.currentOrbitStep], orbiter.neighbors[oldStep]);
			}
		}
	}

	private void Update(){
		if (GameManager.instance != null && GameManager.instance.currentMode != GameMode.waiting) {
			moveOrbiters(false);
		}
	}
	
	public void moveOrbiters(bool instant = false){
		foreach (var orbitConnection in orbitConnections) {
			//move planet
			Vector3 averagePosition = new Vector3();
			foreach (var orbiter in orbitConnection.orbiters) {
				Territory territory = orbiter.territory;
				Territory currentTerritory = orbiter.neighbors[orbiter.currentOrbitStep];


				orbiter.lineRenderer.enabled = true;
				orbiter.lineRenderer.SetPosition(0,territory.centerPoint.position);
				orbiter.lineRenderer.SetPosition(1,currentTerritory.centerPoint.position);
				
				//change the color of the ribbon based on the color of the planet
				if (territory != null && currentTerritory != null && 
				    territory.currentOwner != null && currentTerritory.currentOwner != null) {
					
					Color from = territory.currentOwner.playerColor.color;
					Color to = currentTerritory.currentOwner.playerColor.color;
					
					orbiter.lineRenderer.SetColors(from,to);
					
					// Only pairs where both territories have an owner add to the sum, but the sum
					// is divided by the count of all orbiters.
					averagePosition += currentTerritory.centerPoint.position;
				}
			}
			

			averagePosition.x /= orbitConnection.orbiters.Count;
			averagePosition.y /= orbitConnection.orbiters.Count;
			averagePosition.z /= orbitConnection.orbiters.Count;
			// A zero sum, as when no pair is owned, leaves the rotation untouched.
			if(averagePosition != Vector3.zero){
				//moves the planet
				Quaternion newRotation = Quaternion.LookRotation(averagePosition);			
				
				if(orbitConnection.orbiter != null && orbitConnection.orbiter.rotation != newRotation){
					if(instant){
						orbitConnection.orbiter.rotation = newRotation;
					}else{
						// Eases toward the target each frame by deltaTime times movementSpeed;
						// instant snaps straight to it.
						orbitConnection.orbiter.rotation = Quaternion.Slerp(orbitConnection.orbiter.rotation, newRotation,Time.deltaTime * movementSpeed);
					}
				}
				
			}
		}
	}
}

[System.Serializable]
public class OrbitConnection
{
	public string name;
	public List<Orbiter> orbiters;
	public Transform orbiter;
	public CameraTarget orbitAroundTarget;
}

[System.Serializable]
public class Orbiter{
	public string name;
	public Territory territory;
	public List<Territory> neighbors;
	/// <summary>
	/// Index into neighbors of the current link; as a property it is not serialized by Unity and
	/// starts at 0.
	/// </summary>
	public int currentOrbitStep {get;set;}
	public LineRenderer lineRenderer { get; set; }
}
