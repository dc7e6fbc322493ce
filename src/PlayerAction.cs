/*
 * Records one game action as plain fields so it can be serialized to JSON: the type, the army
 * count, the origin and destination territory names, and the armies and owner before the action.
 * The full constructor stamps the current action id and round from GameManager.
 */
using UnityEngine;
using Newtonsoft.Json;
using Parse;

public class PlayerAction {

	public string actionType;
	public int quantity;
	public string originTerritory;
	public int originPreviousArmies;
	public string destination;
	public int destinationPreviousArmies;
	/// <summary>
	/// Holds the player index of the destination's owner at construction, and stays 0 when the
	/// destination is empty or not found.
	/// </summary>
	public int destinationPreviousOwner;
	public long actionId;
	public int round;
	public int[] cards;

	/// <summary>
	/// Lets Json.NET create instances when deserializing.
	/// </summary>
	public PlayerAction(){}

	public PlayerAction(string type, int numberOfArmies , string origin, string destinationTerritory, int originBeforeArmies, int destinationBeforeArmies) {
		actionType = type;
		quantity = numberOfArmies;
		originTerritory = origin;
		destination = destinationTerritory;
		actionId = GameManager.instance.actionId;
		originPreviousArmies = originBeforeArmies;
		destinationPreviousArmies = destinationBeforeArmies;

		if(!string.IsNullOrEmpty(destinationTerritory)) {
			Territory territory = TerritoryManager.instance.getTerritoryByName(destinationTerritory);
			if(territory != null) {
				destinationPreviousOwner = GameManager.instance.getPlayerIndex(territory.currentOwner);
			}
		}

		// With a map state, the round is read from it; otherwise the local turn count is used.
		if (GameManager.instance.currentMapState != null) {
			round = GameManager.instance.currentMapState.round;
		} else {
			round = GameManager.instance.numberOfTurns;
		}
	}


}
