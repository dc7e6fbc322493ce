/*
 * Supplies the continent score and the placement, attack and reinforcement plans that the AIPlayer
 * base class asks for in each phase. Placement spreads armies at random over owned territories
 * that touch a foreign neighbour in one chosen continent. Attack chains battles outward from each
 * owned territory with spare armies and records each as a PlayerAction. Reinforcement moves the
 * spare armies of the strongest inner territory one step along an owned path toward the
 * continent's edge. The continent lists and playerControlledTerritories it reads are rebuilt by
 * the base class before each plan is requested.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIMedium : AIPlayer {

	/// <summary>
	/// Score is the owned fraction minus 0.1 per border territory. For example, owning 3 of 4
	/// territories with 2 border territories gives 0.75 - 0.2 = 0.55. A continent with nothing
	/// owned gets -10, whatever its border count.
	/// </summary>
	protected override float getContinentScore(TerritoryManager.ContinentData continent){
		float score = 0f;
		float controlScore = 0f;
		int numBridges = 0;
		int territoriesOwned = 0;
		foreach (TerritoryManager.TerritoryData territoryData in continent.territories) {
			if(territoryData.territory.currentOwner == this){
				playerControlledTerritories.Add (territoryData.territory);
				territoriesOwned ++;
			}
		}
		controlScore = (float)territoriesOwned / continent.territories.Length;
		numBridges = getIntraContinentBridges(continent).Count;
		score = controlScore - numBridges * 0.1f;
		if (controlScore == 0f)
		{
			score = -10f;
		}
		return score;
	}

	void Start () {
		isHuman = false;
	}
		
	public override Dictionary<Territory,int> calculatePlacement(){
		TerritoryManager.ContinentData targetContinent = null;
		Territory capital = null;
		List<Territory> targetTerritories = new List<Territory> ();
		// partiallyControlledContinents is sorted by descending score, so index 0 is the
		// best-scoring one. A fully controlled continent is used only when no continent is partly
		// owned.
		if (partiallyControlledContinents.Count > 0){

			targetContinent = partiallyControlledContinents[0].Key;
		}
		else if (fullyControlledContinents.Count > 0){

			targetContinent = fullyControlledContinents[0].Key;
		}

		capital = null;

		if (targetContinent != null){
			foreach (TerritoryManager.TerritoryData territory in targetContinent.territories) {
				// The capital ends up as the last owned territory in the continent's order. An
				// owned territory is added to the targets at most once, because the inner loop
				// breaks on its first foreign neighbour.
				if (territory.territory.currentOwner == this){
					capital = territory.territory;
					foreach(Territory neighbor in TerritoryManager.instance.getNeighbors(territory.territory)){
						if (neighbor.currentOwner != this){

							targetTerritories.Add (territory.territory);
							break;
						}
					}
				}
			}
		}

		// This runs when no target continent was chosen or the continent holds nothing owned. It
		// needs the player to own at least one territory, because it indexes the first one.
		if (capital == null) {
			List<Territory> playerTerritories = TerritoryManager.instance.getTerritoriesOwnedByPlayer (this);
			capital = playerTerritories [0];
		}

		// When no owned territory in the continent borders a foreign one, every army goes onto the
		// capital.
		if (targetTerritories.Count < 1 && capital != null){
			targetTerritories.Add (capital);
		}

		Dictionary<Territory,int> placementList = new Dictionary<Territory, int> ();
		int armiesRemaining = placeableArmies;
		int index;
		int value;

		// Each pass places one army on a randomly chosen target. For example, 3 armies over
		// targets A and B could give A:2, B:1 or any other split adding up to 3.
		while (armiesRemaining > 0 && targetTerritories.Count > 0) {
			index = UnityEngine.Random.Range (0, targetTerritories.Count);
			value = 0;
			if (index < targetTerritories.Count && targetTerritories [index] != null) {
				// TryGetValue leaves value at 0 for a territory not yet in the dictionary, so
				// value > 0 means it already has an entry to increment.
				placementList.TryGetValue (targetTerritories [index], out value);
				if (value > 0) {
					placementList [targetTerritories [index] ]++;
				} else {
					placementList.Add (targetTerritories [index], 1);
				}
				armiesRemaining--;
			} else {
				Debug.Log ("Index == null");
			}
		}


		return placementList;
			
	}

	/// <summary>
	/// Each owned territory holding more than MINIMUM_ARMIES starts a chain of 3 to 6 hops, because
	/// the integer Random.Range excludes 7. Each hop attacks the first foreign neighbour with
	/// everything above MINIMUM_ARMIES. After a win, ownership passes to the attacker and the chain
	/// continues from the captured territory. A hop with no foreign neighbour only uses up an
	/// iteration.
	/// </summary>
	public override List<PlayerAction> calculateAttack(){
				
		
		List<PlayerAction> playerActions = new List<PlayerAction>();

		foreach (Territory originTerritory in playerControlledTerritories) {
			if (originTerritory.getNumberOfArmies() > Constants.MINIMUM_ARMIES){
				Territory currentTerritory = originTerritory;
				for (int iter = UnityEngine.Random.Range(3,7); currentTerritory.getNumberOfArmies() > Constants.MINIMUM_ARMIES && iter > 0 ; iter --){
					foreach(Territory neighbor in TerritoryManager.instance.getNeighbors(currentTerritory)){
						if (neighbor.currentOwner != this){

							// The action records the army counts from before the battle, so
							// attackEnumerator can later look the territories up by name and fight
							// the same attack again.
							playerActions.Add(new PlayerAction(GameMode.attack.ToString(),currentTerritory.getNumberOfArmies() - Constants.MINIMUM_ARMIES,currentTerritory.name,neighbor.name,currentTerritory.getNumberOfArmies(),neighbor.getNumberOfArmies()));
							Territory winner = GameManager.instance.territoryBattle(currentTerritory, neighbor, currentTerritory.getNumberOfArmies() - Constants.MINIMUM_ARMIES, false);
							if (currentTerritory == winner)
							{
								neighbor.currentOwner = currentTerritory.currentOwner;
								currentTerritory = neighbor;
							}
							break;
						}
					}
				}

			}
		}

		GameManager.instance.resetPreviousActions(playerActions);
		return playerActions;

	}

	/// <summary>
	/// Fully controlled continents are checked first, picking the one whose qualifying inner
	/// territories hold the most armies. A move is issued only if the owned path from that
	/// continent's strongest inner territory to a border territory has at least two entries.
	/// Element 0 is the origin itself, so element 1 is the next step.
	/// </summary>
	public override PlayerAction calculateReinforcement(){
		PlayerAction reinforceAction = null;
		TerritoryManager.ContinentData potentialContinent = null;
		int maxNumberOfReinforcingArmies = 0;

		if (fullyControlledContinents.Count > 0)
		{
			foreach (KeyValuePair<TerritoryManager.ContinentData,float> continentPair in fullyControlledContinents)
			{
				int armiesInTerritories = getNumberOfArmiesNotOnBridges(continentPair.Key);
				if (armiesInTerritories > maxNumberOfReinforcingArmies)
				{

					potentialContinent = continentPair.Key;
					maxNumberOfReinforcingArmies = armiesInTerritories;
				}
			}
			if (potentialContinent != null)
			{
				Territory nonBridgeTerritoryWithMostArmies = getNonBridgeTerritoryWithMostArmies(potentialContinent);
				List<Territory> shortestPathList = shortestControlledPathToBridge(nonBridgeTerritoryWithMostArmies);

				if (shortestPathList.Count > 1)
				{
					reinforceAction = new PlayerAction(GameMode.reinforce.ToString(),nonBridgeTerritoryWithMostArmies.getNumberOfArmies() - Constants.MINIMUM_ARMIES,nonBridgeTerritoryWithMostArmies.name,shortestPathList[1].name,nonBridgeTerritoryWithMostArmies.getNumberOfArmies(),shortestPathList[1].getNumberOfArmies());
				}
			
			}
		} 

		// maxNumberOfReinforcingArmies and potentialContinent carry over from the first pass. A
		// partly controlled continent therefore has to beat the best fully controlled total, or
		// the first pass's continent is tried again here.
		if (reinforceAction == null)
		{
			foreach (KeyValuePair<TerritoryManager.ContinentData,float> continentPair in partiallyControlledContinents)
			{
				int armiesInTerritories = getNumberOfArmiesNotOnBridges(continentPair.Key);
				if (armiesInTerritories > maxNumberOfReinforcingArmies)
				{
					
					potentialContinent = continentPair.Key;
					maxNumberOfReinforcingArmies = armiesInTerritories;
				}
			}
			if (potentialContinent != null)
			{
				Territory nonBridgeTerritoryWithMostArmies = getNonBridgeTerritoryWithMostArmies(potentialContinent);
				List<Territory> shortestPathList = shortestControlledPathToBridge(nonBridgeTerritoryWithMostArmies);
				
				if (shortestPathList.Count > 1 && shortestPathList[1].currentOwner == nonBridgeTerritoryWithMostArmies.currentOwner)
				{
					reinforceAction = new PlayerAction(GameMode.reinforce.ToString(),nonBridgeTerritoryWithMostArmies.getNumberOfArmies() - Constants.MINIMUM_ARMIES,nonBridgeTerritoryWithMostArmies.name,shortestPathList[1].name,nonBridgeTerritoryWithMostArmies.getNumberOfArmies(),shortestPathList[1].getNumberOfArmies());
				}

			}
		}

		return reinforceAction;
	}
}
