/*
 * Drives each turn phase for a computer player. Every phase first rebuilds ownership state and
 * then asks the subclass for a plan. The plan is played out in coroutines that wait for camera and
 * fighter animations and then call completePhase. Neutral players in campaign levels skip straight
 * to completePhase. It also provides map helpers shared by the subclasses: finding a continent's
 * border territories, and breadth-first shortest paths over all territories or only over
 * territories of one owner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public abstract class AIPlayer : Player
{
	/// <summary>
	/// Each continent is paired with its getContinentScore result. The three lists are refilled by
	/// updatePlayerControlledTerritories before every plan.
	/// </summary>
	protected List<KeyValuePair<TerritoryManager.ContinentData,float>> uncontrolledContinents;
	protected List<KeyValuePair<TerritoryManager.ContinentData,float>> partiallyControlledContinents;
	protected List<KeyValuePair<TerritoryManager.ContinentData,float>> fullyControlledContinents;
	protected List<Territory> playerControlledTerritories;
	private int aggressiveness;

	void Start()
	{
		initialize ();
	}

	/// <summary>
	/// playerControlledTerritories is not created here. It is built in
	/// updatePlayerControlledTerritories.
	/// </summary>
	public void initialize(){
		uncontrolledContinents = new List<KeyValuePair<TerritoryManager.ContinentData, float>>();
		partiallyControlledContinents = new List<KeyValuePair<TerritoryManager.ContinentData, float>>();
		fullyControlledContinents = new List<KeyValuePair<TerritoryManager.ContinentData, float>>();
		isHuman = false;
	}

	public abstract Dictionary<Territory,int> calculatePlacement();
	public abstract List<PlayerAction> calculateAttack();
	public abstract PlayerAction calculateReinforcement();

	/// <summary>
	/// Trades in cards, then sorts every continent by the fraction this player owns. A fraction of
	/// 1 counts as full, 0 as uncontrolled, and anything else as partial; for example, 2 of 5 is
	/// 0.4, which is partial. A continent with no territories gives 0/0 = NaN, which fails both
	/// tests and lands in the partial list.
	/// </summary>
	protected void updatePlayerControlledTerritories()
	{
		CardManager.instance.exchangeCardsForArmies(cards);
		uncontrolledContinents = new List<KeyValuePair<TerritoryManager.ContinentData, float>>();
		partiallyControlledContinents = new List<KeyValuePair<TerritoryManager.ContinentData, float>>();
		fullyControlledContinents = new List<KeyValuePair<TerritoryManager.ContinentData, float>>();
		playerControlledTerritories  = new List<Territory>();
		

		foreach (TerritoryManager.ContinentData continent in TerritoryManager.instance.continents)
		{
			int territoriesOwned = 0;
			foreach (TerritoryManager.TerritoryData territoryData in continent.territories) {
				if(territoryData.territory.currentOwner == this){
					playerControlledTerritories.Add (territoryData.territory);
					territoriesOwned ++;
				}
			}
			float continentControlPercent = (float)territoriesOwned / continent.territories.Length;
			if (continentControlPercent == 1f)
			{
				fullyControlledContinents.Add(new KeyValuePair<TerritoryManager.ContinentData, float>(continent,getContinentScore(continent)));
			}
			else if (continentControlPercent <= 0f)
			{
				uncontrolledContinents.Add(new KeyValuePair<TerritoryManager.ContinentData, float>(continent,getContinentScore(continent)));
			}
			else
			{
				partiallyControlledContinents.Add(new KeyValuePair<TerritoryManager.ContinentData, float>(continent,getContinentScore(continent)));
			}
		}

		// Sorts in descending order of score, so subclasses can read the best partially controlled
		// continent at index 0.
		partiallyControlledContinents.Sort(delegate(KeyValuePair<TerritoryManager.ContinentData, float> firstPair, KeyValuePair<TerritoryManager.ContinentData, float> nextPair){
			return nextPair.Value.CompareTo(firstPair.Value);
		});
	}

	protected abstract float getContinentScore(TerritoryManager.ContinentData continent);

	/// <summary>
	/// new Color() is fully transparent black. The game time scale is set to the bot speed for the
	/// bot's turn. showingMenu is cleared again by completePhase once the mode becomes reinforce.
	/// </summary>
	public override void setUpPlayerTurn()
	{
		if (!isNeutralPlayer())
		{
			UIManager.instance.setHudColor(new Color());

			
				UIManager.instance.hudAttributes.nextStageButton.typeOutText("Skip"); 
			GameManager.instance.nextStageButtonState = NextStageButtonState.skip;
			
			UIManager.instance.setStatusMessage(friendlyName + "'s Turn");

			Time.timeScale = GameManager.instance.botActionTimeScale;

			UIManager.instance.showingMenu = true;
		}

	}

	/// <summary>
	/// A neutral player's armies are zeroed and the phase ends at once. Otherwise ownership state
	/// is refreshed before the plan is computed, and defeat checks are switched off only while
	/// calculatePlacement runs.
	/// </summary>
	public override void executePlacementPhase(){
	
		if (isNeutralPlayer())
		{
			placeableArmies = 0;
			completePhase();
		}
		else{
			updatePlayerControlledTerritories ();
            GameManager.instance.checkForDefeatEnabled = false;
            Dictionary<Territory,int> placementList = calculatePlacement ();
            GameManager.instance.checkForDefeatEnabled = true;
            StartCoroutine (placementEnumerator(placementList));

		}

	}

	/// <summary>
	/// Each placement starts its own placeArmies coroutine. When botTurnTime is 0, all of them
	/// start in the same frame and the phase completes immediately. An empty or null plan also
	/// completes the phase.
	/// </summary>
	protected IEnumerator placementEnumerator(Dictionary<Territory,int> placementAmounts){

		if (placementAmounts != null && placementAmounts.Count > 0)
		{
            foreach (KeyValuePair<Territory, int> placement in placementAmounts)
	        {
                StartCoroutine(GameManager.instance.placeArmies(placement.Key, placement.Value));
                if (GameManager.instance.botTurnTime > 0) {
                    ApplicationManager.instance.cameraRig.centerOnTerritory(placement.Key, true, 1f);
                    
                    while (ApplicationManager.instance.cameraRig.isAutoRotating && FighterManager.instance.animationEnabled)
                    {
                        yield return 0;
                    }
                    FighterManager.instance.launchFighters(null, placement.Key, placement.Value, 0, false, true, false, false);
                    while (FighterManager.instance.fightersInFlight > 0 && FighterManager.instance.animationEnabled)
                    {
                        yield return 0;
                    }
                    yield return new WaitForSeconds(GameManager.instance.botTurnTime);
                }
            }
		}
		completePhase ();

		yield break;

	}

	/// <summary>
	/// The plan is computed with fighter animation and defeat checks switched off. The earlier
	/// animation setting is then restored, and resetSeed runs before attackEnumerator fights the
	/// recorded battles with territoryBattle's last argument set to true.
	/// </summary>
	public override void executeAttackPhase(){
		if (isNeutralPlayer())
		{
			completePhase();
		}
		else{
			updatePlayerControlledTerritories ();
            bool animationEnabled = FighterManager.instance.animationEnabled;
            FighterManager.instance.animationEnabled = false;
            GameManager.instance.checkForDefeatEnabled = false;
			List<PlayerAction> attackActions = calculateAttack ();
            GameManager.instance.checkForDefeatEnabled = true;
            FighterManager.instance.animationEnabled = animationEnabled;
            GameManager.instance.resetSeed();
            StartCoroutine (attackEnumerator(attackActions));
		}
	}

	/// <summary>
	/// Battles are fought in list order. Each wait loop is skipped when animation is disabled, so
	/// the whole list can finish in one frame.
	/// </summary>
	IEnumerator attackEnumerator(List<PlayerAction> attackActions){

		
		foreach (PlayerAction playerAction in attackActions){
			Territory originTerritory = TerritoryManager.instance.getTerritoryByName(playerAction.originTerritory);
			Territory destinationTerritory = TerritoryManager.instance.getTerritoryByName(playerAction.destination);
            if (FighterManager.instance.animationEnabled)
            {
                ApplicationManager.instance.cameraRig.centerOnTerritory(destinationTerritory, false, 1f);
            }
			while (ApplicationManager.instance.cameraRig.isAutoRotating && FighterManager.instance.animationEnabled)
			{
				yield return 0;
			}
			GameManager.instance.actionId = playerAction.actionId;
			Territory winner = GameManager.instance.territoryBattle(originTerritory, destinationTerritory,playerAction.quantity, true);
			
			while (FighterManager.instance.fightersInFlight > 0 && FighterManager.instance.animationEnabled)
			{
				yield return 0;
			}
			
			// On a win, the destination's owner is set here, and when animation is on the loop
			// waits for its transition to finish before the next battle.
			if (originTerritory == winner)
			{
				destinationTerritory.currentOwner = originTerritory.currentOwner;
				while(!destinationTerritory.territoryTransitionComplete && FighterManager.instance.animationEnabled)
				{
					yield return 0;
				}
			}
		}
		
		completePhase ();
		
	}

	/// <summary>
	/// A null plan means there is nothing to move, so the phase ends without a coroutine.
	/// </summary>
	public override void executeReinforcementPhase(){
		if (isNeutralPlayer())
		{
			completePhase();
		}
		else{
			updatePlayerControlledTerritories ();
			PlayerAction reinforceAction = calculateReinforcement ();
			if (reinforceAction != null){
				StartCoroutine(reinforcementEnumerator(reinforceAction));
			} else {
				completePhase();
			}

		}
		
	}

	
	/// <summary>
	/// The moved armies are taken from the origin and added to the current player's
	/// placeableArmies, and that whole pool is then placed on the destination. Any armies already
	/// left in the pool go there too; with 0 left over and quantity 4, the origin loses 4 and the
	/// destination gains 4. completePhase does not wait for the placeArmies coroutine.
	/// </summary>
	private IEnumerator reinforcementEnumerator(PlayerAction reinforceAction)
	{
		GameManager.instance.currentMode = GameMode.reinforce;
		
		Territory originTerritory = TerritoryManager.instance.getTerritoryByName(reinforceAction.originTerritory);
		Territory destinationTerritory = TerritoryManager.instance.getTerritoryByName(reinforceAction.destination);

        if (FighterManager.instance.animationEnabled)
        {
            ApplicationManager.instance.cameraRig.centerOnTerritory(destinationTerritory, false, 1f);
        }
		while (ApplicationManager.instance.cameraRig.isAutoRotating && FighterManager.instance.animationEnabled)
		{
			yield return 0;
		}
		originTerritory.addArmiesToTerritory(-reinforceAction.quantity);
		GameManager.instance.currentPlayersTurn.placeableArmies += reinforceAction.quantity;
		FighterManager.instance.launchFighters(originTerritory, destinationTerritory, GameManager.instance.currentPlayersTurn.placeableArmies, 0, false, true, false, false);
		StartCoroutine(GameManager.instance.placeArmies(destinationTerritory,GameManager.instance.currentPlayersTurn.placeableArmies));
		
		while (FighterManager.instance.fightersInFlight > 0 && FighterManager.instance.animationEnabled)
		{
			yield return 0;
		}
		
		
		completePhase();
		
		
	}

	/// <summary>
	/// Returns true if any owned territory in the continent has a neighbour owned by someone else,
	/// including neighbours in the same continent.
	/// </summary>
	protected bool hasEnemyOnFringe(TerritoryManager.ContinentData continent){
		bool hasEnemyOnFringe = false;
		foreach (TerritoryManager.TerritoryData territoryData in continent.territories) {

			foreach (Territory neighborTerritory in TerritoryManager.instance.getNeighbors(territoryData.territory)) {
				if (neighborTerritory.currentOwner != this && territoryData.territory.currentOwner == this) {
					hasEnemyOnFringe = true;
				}
			}
		}
		return hasEnemyOnFringe;
	}
	
	/// <summary>
	/// Counts against the player whose turn it is, which can differ from this instance.
	/// </summary>
	protected int getNumberOfUnownedTerritories(TerritoryManager.ContinentData continent){
		int unownedTerrCount = 0;
		foreach (TerritoryManager.TerritoryData territoryData in continent.territories) {

			if (territoryData.territory.currentOwner != GameManager.instance.currentPlayersTurn) {
				unownedTerrCount ++;
			}
		}
		return unownedTerrCount;
	}
	
	/// <summary>
	/// Border territories are the continent's own territories that have at least one neighbour in
	/// another continent, each listed once. For example, if territory A touches B and C in other
	/// continents, A appears a single time.
	/// </summary>
	protected List<Territory> getIntraContinentBridges(TerritoryManager.ContinentData continent){
		List<Territory> bridges = new List<Territory>();
		foreach (TerritoryManager.TerritoryData territoryData in continent.territories) {
			foreach (Territory neighborTerritory in TerritoryManager.instance.getNeighbors(territoryData.territory)) {
				if (TerritoryManager.instance.getContinentNameFromTerritory(neighborTerritory) != continent.name && !bridges.Contains(territoryData.territory)) {
					bridges.Add(territoryData.territory);
				}
			}
		}
		return bridges;
	}
	
	/// <summary>
	/// Returns the neighbouring territories outside the continent, each listed once, which are the
	/// other side of the borders found by getIntraContinentBridges.
	/// </summary>
	protected List<Territory> getExtraContinentBridges(TerritoryManager.ContinentData continent){
		List<Territory> extraBridges = new List<Territory>();
		foreach (TerritoryManager.TerritoryData territoryData in continent.territories) {
			foreach (Territory neighborTerritory in TerritoryManager.instance.getNeighbors(territoryData.territory)) {
				if (TerritoryManager.instance.getContinentNameFromTerritory(neighborTerritory) != continent.name && !extraBridges.Contains(neighborTerritory)) {
					extraBridges.Add(neighborTerritory);
				}
			}
		}
		return extraBridges;
		
	}

	
	/// <summary>
	/// Adds the full army count, not just the surplus, of each inner territory owned by the
	/// current-turn player that holds more than MINIMUM_ARMIES. A qualifying territory with 5
	/// armies adds 5.
	/// </summary>
	protected int getNumberOfArmiesNotOnBridges(TerritoryManager.ContinentData continent){
		int numberOfArmiesNotOnBridges = 0;
		List<Territory> intraContinentBridges = getIntraContinentBridges (continent);
		foreach (TerritoryManager.TerritoryData territoryData in continent.territories) {
			if (!intraContinentBridges.Contains(territoryData.territory) && territoryData.territory.currentOwner == GameManager.instance.currentPlayersTurn && territoryData.territory.getNumberOfArmies() > Constants.MINIMUM_ARMIES){
				numberOfArmiesNotOnBridges += territoryData.territory.getNumberOfArmies();
			}
		}
		return numberOfArmiesNotOnBridges;
	}
		
	/// <summary>
	/// Falls back to the continent's first territory when no owned inner territory has any armies.
	/// On a tie, the earlier territory is kept because the comparison is strict.
	/// </summary>
	protected Territory getNonBridgeTerritoryWithMostArmies(TerritoryManager.ContinentData continent){
		Territory nonBridgeTerritoryWithMostArmies = continent.territories[0].territory;
		int maxNumberOfArmies = 0;
		List<Territory> intraContinentBridges = getIntraContinentBridges (continent);
		
		foreach (TerritoryManager.TerritoryData territoryData in continent.territories) {
			if (!intraContinentBridges.Contains(territoryData.territory) && territoryData.territory.currentOwner == GameManager.instance.currentPlayersTurn && territoryData.territory.getNumberOfArmies() > maxNumberOfArmies){
				nonBridgeTerritoryWithMostArmies = territoryData.territory;
				maxNumberOfArmies = territoryData.territory.getNumberOfArmies();
			}
		}
		return nonBridgeTerritoryWithMostArmies;
	}
	
	/// <summary>
	/// The origin's continent must have at least one border territory, because bridges[0] is read
	/// without a check. Paths include both endpoints. If the origin is itself a border territory,
	/// its own path is [origin] with Count 1, so that path wins.
	/// </summary>
	protected List<Territory> shortestPathToBridge(Territory origin){
		
		List<Territory> pathList = new List<Territory>();
		
		List<Territory> bridges = getIntraContinentBridges(TerritoryManager.instance.getContinentFromTerritory(origin));
			

		pathList = shortestPathBetweenTerritories(origin,bridges[0]);
		
		
		foreach (Territory bridge in bridges) {
			List<Territory> currentPathList = shortestPathBetweenTerritories(origin,bridge);
			if (currentPathList.Count > 0 && (pathList.Count == 0 || currentPathList.Count < pathList.Count))
			{
				pathList = currentPathList;
			}
		}


		return pathList;
		
	}
	
	/// <summary>
	/// Same contract as shortestPathToBridge, but paths may only pass through territories with the
	/// origin's owner. A returned path of Count 1 means the origin already lies on the border.
	/// </summary>
	protected List<Territory> shortestControlledPathToBridge(Territory origin){
		
		List<Territory> pathList = new List<Territory>();
		
		List<Territory> bridges = getIntraContinentBridges(TerritoryManager.instance.getContinentFromTerritory(origin));
		
		
		pathList = shortestPathBetweenControlledTerritories(origin,bridges[0]);
		
		
		foreach (Territory bridge in bridges) {
			// Only owned border territories are tried after the first, whose path may be empty if
			// unreachable; an empty path (no path) never counts as the shortest.
			if (bridge.currentOwner == origin.currentOwner)
			{
				List<Territory> currentPathList = shortestPathBetweenControlledTerritories(origin,bridge);
				if (currentPathList.Count > 0 && (pathList.Count == 0 || currentPathList.Count < pathList.Count))
				{
					pathList = currentPathList;
				}
			}
		}
		
		
		return pathList;
		
	}
	
	/// <summary>
	/// Breadth-first search that returns the first path found, which has the fewest hops and
	/// includes both endpoints. It returns [origin] when origin equals destination, and an empty
	/// list when the destination is unreachable or the cap runs out.
	/// </summary>
	protected List<Territory> shortestPathBetweenTerritories(Territory origin, Territory destination){
		List<Territory> pathList = new List<Territory>();
		Queue<List<Territory> > queue = new Queue<List<Territory>>();
		
		List<Territory> nextPath = new List<Territory> ();
		
		nextPath.Add (origin);
		queue.Enqueue (nextPath);
		// A territory is queued once, by the first (shortest) path reaching it.
		HashSet<Territory> visited = new HashSet<Territory> { origin };
		
		// Caps the search at about 2000 expansions, since each queued entry copies its path.
		int iter = 2000;
		while (queue.Count > 0) {
			List<Territory> path = queue.Dequeue();
			Territory currentNode = path[path.Count - 1];
			
			if (currentNode == destination) {
				pathList = path;
				break;
			}
			
			foreach (Territory node in TerritoryManager.instance.getNeighbors(currentNode)) {
				List<Territory> newPath = new List<Territory>(path);
				if (visited.Add(node)){
					newPath.Add(node);
					queue.Enqueue(newPath);
				}
			}
			
			iter --;
			if (iter < 0){
				break;
			}
			
		}
		
		return pathList;
	}
	
	
	
	/// <summary>
	/// Foreign neighbours are marked visited but never queued, so only territories of the origin's
	/// owner are crossed. A destination with a different owner is never reached, and the result is
	/// then empty.
	/// </summary>
	protected List<Territory> shortestPathBetweenControlledTerritories(Territory origin, Territory destination){
		List<Territory> pathList = new List<Territory>();
		Queue<List<Territory> > queue = new Queue<List<Territory>>();
		
		List<Territory> nextPath = new List<Territory> ();
		
		nextPath.Add (origin);
		queue.Enqueue (nextPath);
		HashSet<Territory> visited = new HashSet<Territory> { origin };
		
		int iter = 2000;
		while (queue.Count > 0) {
			List<Territory> path = queue.Dequeue();
			Territory currentNode = path[path.Count - 1];
			
			if (currentNode == destination) {
				pathList = path;
				break;
			}
			
			foreach (Territory node in TerritoryManager.instance.getNeighbors(currentNode)) {
				List<Territory> newPath = new List<Territory>(path);
				if (visited.Add(node)){
					if (node.currentOwner == origin.currentOwner)
					{
						newPath.Add(node);
						queue.Enqueue(newPath);
					}
				}
			}
			
			iter --;
			if (iter < 0){
				break;
			}
			
		}
		
		return pathList;
	}

	protected bool isNeutralPlayer()
	{
		bool returnVal = false;

		// A player counts as neutral only in campaign levels, where a CampaignLevelManager exists.
		if (CampaignLevelManager.instance != null && this == GameManager.instance.neutralPlayer)
		{
			returnVal = true;
		}
		return returnVal;
	}

	/// <summary>
	/// phaseComplete is set before the stage advances. currentMode is read after goToNextStage, so
	/// it reflects the stage just entered.
	/// </summary>
	protected void completePhase(){

		phaseComplete = true;
		GameManager.instance.goToNextStage ();
		if (GameManager.instance.currentMode == GameMode.reinforce){
			UIManager.instance.showingMenu = false;
		}


	}
}
