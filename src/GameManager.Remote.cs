/*
 * The other part of GameManager: the replay of an online game's recorded turns. When the user opens
 * an online game on their turn, loadGame appends the user's unsent actions to the map state's
 * previous actions and undoes every recorded action, newest first. executeRemotePlayerActions then
 * plays them all forward again through the game's own methods, so that the map ends as the
 * opponents left it, and hands the turn to the user.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using Newtonsoft.Json;

public partial class GameManager
{
	//game seconds a replayed worm hole may take before its result is applied without it
	const float REPLAY_WORM_HOLE_TIMEOUT = 15f;

	//who took the last territory from whom during the replay
	private Dictionary<Player,Player> replayConquerors = new Dictionary<Player, Player> ();

	/// <summary>
	/// Each entry of mapState.previousActions holds one turn, keyed by the index in players of the
	/// player who made it. The opponents' turns are animated like a bot's turn (Skip hurries them);
	/// the user's own unsent actions, the last entry, are applied at once. Nothing replayed is
	/// recorded again. Battles roll the same dice as they first did, because the seed restarts at
	/// each turn and follows each action's actionId. Afterwards defeat checks run and the user's turn
	/// resumes in the stage their unsent actions had reached.
	/// </summary>
	private IEnumerator executeRemotePlayerActions (MapState mapState)
	{
		executingPlayerActions = true;
		checkForDefeatEnabled = false;
		replayConquerors.Clear ();

		Player localPlayer = currentPlayersTurn;
		List<PlayerAction> localActions = PlayerActionManager.instance.playerActions;
		List<Dictionary<int,List<PlayerAction>>> allActions = mapState.previousActions;
		Dictionary<int,List<PlayerAction>> localEntry = null;
		if (allActions.Count > 0) {
			foreach (List<PlayerAction> actions in allActions [allActions.Count - 1].Values) {
				if (actions == localActions) {
					localEntry = allActions [allActions.Count - 1];
				}
			}
		}

		//let loadGame finish before the replay starts
		yield return null;

		//the user watches, as during a bot's turn: touch is off and the button skips
		UIManager.instance.showingMenu = true;
		UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (true);
		UIManager.instance.hudAttributes.nextStageButton.typeOutText ("Skip");
		nextStageButtonState = NextStageButtonState.skip;

		foreach (Dictionary<int,List<PlayerAction>> turn in allActions) {
			if (turn == localEntry) {
				continue;
			}
			foreach (KeyValuePair<int,List<PlayerAction>> entry in turn) {
				Player actingPlayer = (entry.Key >= 0 && entry.Key < players.Count) ? players [entry.Key] : neutralPlayer;
				if (actingPlayer == null || entry.Value == null || entry.Value.Count == 0) {
					continue;
				}

				currentPlayersTurn = actingPlayer;
				UIManager.instance.setHudColor ();
				setStatusMessage (actingPlayer.friendlyName + "'s turn");
				resetSeed ();

				for (int i = 0; i < entry.Value.Count; i++) {
					yield return StartCoroutine (replayPlayerAction (entry.Value, i, actingPlayer, mapState, true));
				}
			}
		}

		//the user's unsent actions: the turn's bonus, then the actions at once
		currentPlayersTurn = localPlayer;
		awardCard = false;
		CardManager.instance.hasUsedPowerCardThisTurn = false;
		FighterManager.instance.animationEnabled = false;
		resetSeed ();

		int placementBonus = TerritoryManager.instance.calculatePlayerPlacementBonus (localPlayer);
		int armiesLeft = placementBonus;
		GameMode resumeMode = GameMode.placement;
		bool reinforced = false;
		bool placed = false;

		for (int i = 0; i < localActions.Count; i++) {
			PlayerAction action = localActions [i];
			IEnumerator replay = replayPlayerAction (localActions, i, localPlayer, mapState, false);
			while (replay.MoveNext ()) {
			}

			switch (action.actionType) {
			case "placement":
				armiesLeft -= action.quantity;
				placed = true;
				resumeMode = GameMode.placement;
				break;
			case "attack":
				resumeMode = GameMode.attack;
				break;
			case "reinforce":
				resumeMode = GameMode.reinforce;
				reinforced = true;
				break;
			case "tradeCards":
				armiesLeft += action.quantity;
				if (resumeMode == GameMode.attack) {
					resumeMode = GameMode.placement;
				}
				break;
			case Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP:
			case Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP:
				CardManager.instance.playedPowerCards.Add (new PowerCard (action.actionType, getPlayerIndex (localPlayer)));
				break;
			case Constants.IN_GAME_CURRENCY_UNDO_POWERUP:
				if (undoResetTurn (localActions, i)) {
					armiesLeft += placementBonus;
					placed = false;
					reinforced = false;
					resumeMode = GameMode.placement;
				}
				break;
			}

			//the last army placed moves the turn on to attack
			if (resumeMode == GameMode.placement && placed && armiesLeft <= 0) {
				resumeMode = GameMode.attack;
			}
		}

		//the remembered state of the turn, as the server and the user left it
		if (allActions.Count > 0 && allActions [allActions.Count - 1] == localEntry) {
			allActions.RemoveAt (allActions.Count - 1);
		}
		actionId = mapState.actionID;
		if (localActions.Count == 0) {
			resetSeed ();
		}
		if (OrbitConnectionManager.instance != null) {
			OrbitConnectionManager.instance.setOrbiterCurrentStep (mapState.round, mapState.orbitOffset);
		}

		executingPlayerActions = false;
		FighterManager.instance.animationEnabled = true;
		UIManager.instance.showingMenu = false;

		//players left without a territory are out; the user may have lost or won. The cards of a
		//player the user beat pass to the user; those of a player an opponent beat went to that
		//opponent on their own device
		checkForDefeatEnabled = true;
		foreach (Player player in new List<Player> (players)) {
			if (currentMapState == null || currentMode == GameMode.postGame) {
				break;
			}
			Player conqueror;
			if (player != localPlayer && TerritoryManager.instance.getTerritoriesOwnedByPlayer (player).Count < 1
			    && (!replayConquerors.TryGetValue (player, out conqueror) || conqueror != localPlayer)) {
				player.removeAllCards ();
			}
			checkForDefeat (player);
		}

		if (currentMapState == null || currentMode == GameMode.postGame) {
			yield break;
		}

		//hand the turn to the user, in the stage it had reached
		localPlayer.setUpPlayerTurn ();
		localPlayer.placeableArmies = (resumeMode == GameMode.placement) ? Mathf.Max (0, armiesLeft) : 0;
		cameraRig.fud.didUtilizeReinforce = reinforced;
		UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (true);

		switch (resumeMode) {
		case GameMode.attack:
			currentMode = GameMode.placement;
			break;
		case GameMode.reinforce:
			currentMode = GameMode.attack;
			break;
		default:
			currentMode = GameMode.preGame;
			break;
		}
		goToNextStage ();
	}

	/// <summary>
	/// Plays one recorded action again for the player who made it. Animated, it waits for the camera
	/// and the fighters as a bot's turn does; otherwise it finishes without yielding.
	/// </summary>
	private IEnumerator replayPlayerAction (List<PlayerAction> actions, int index, Player actingPlayer, MapState mapState, bool animate)
	{
		PlayerAction action = actions [index];
		Territory origin = string.IsNullOrEmpty (action.originTerritory) ? null : TerritoryManager.instance.getTerritoryByName (action.originTerritory);
		Territory destination = string.IsNullOrEmpty (action.destination) ? null : TerritoryManager.instance.getTerritoryByName (action.destination);

		if (action.actionId != 0) {
			actionId = action.actionId;
		}

		if (OrbitConnectionManager.instance != null) {
			OrbitConnectionManager.instance.setOrbiterCurrentStep (action.round, mapState.orbitOffset);
		}

		switch (action.actionType) {
		case "placement":
			if (destination == null) {
				break;
			}
			currentMode = GameMode.placement;
			if (animate && FighterManager.instance.animationEnabled) {
				cameraRig.centerOnTerritory (destination, true, 1f);
				while (cameraRig.isAutoRotating && FighterManager.instance.animationEnabled) {
					yield return null;
				}
			}
			FighterManager.instance.launchFighters (null, destination, action.quantity, 0, false, true, false, false);
			destination.addArmiesToTerritory (action.quantity);
			break;

		case "attack":
			if (origin == null || destination == null) {
				break;
			}
			currentMode = GameMode.attack;
			if (animate && FighterManager.instance.animationEnabled) {
				cameraRig.centerOnTerritory (destination, false, 1f);
				while (cameraRig.isAutoRotating && FighterManager.instance.animationEnabled) {
					yield return null;
				}
			}
			Player defender = destination.currentOwner;
			Territory winner = territoryBattle (origin, destination, action.quantity, false);
			while (animate && FighterManager.instance.fightersInFlight > 0 && FighterManager.instance.animationEnabled) {
				yield return null;
			}
			//the conquered territory changes hands, as after a bot's battle
			if (winner == origin) {
				if (defender != null && defender != actingPlayer) {
					replayConquerors [defender] = actingPlayer;
				}
				destination.currentOwner = origin.currentOwner;
				while (animate && !destination.territoryTransitionComplete && FighterManager.instance.animationEnabled) {
					yield return null;
				}
			}
			break;

		case "reinforce":
			if (origin == null || destination == null) {
				break;
			}
			currentMode = GameMode.reinforce;
			if (animate && FighterManager.instance.animationEnabled) {
				cameraRig.centerOnTerritory (destination, false, 1f);
				while (cameraRig.isAutoRotating && FighterManager.instance.animationEnabled) {
					yield return null;
				}
			}
			origin.addArmiesToTerritory (-action.quantity);
			FighterManager.instance.launchFighters (origin, destination, action.quantity, 0, false, true, false, false);
			destination.addArmiesToTerritory (action.quantity);
			break;

		case "tradeCards":
			//the traded armies arrive with the placements that follow; the user's own hand loses the set
			if (actingPlayer == currentPlayersTurn && !animate && action.cards != null) {
				foreach (int cardType in action.cards) {
					Card tradedCard = actingPlayer.cards.Find (card => card != null && (int)card.cardType == cardType);
					if (tradedCard != null) {
						actingPlayer.removeCard (tradedCard);
					}
				}
			}
			break;

		case Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP:
			if (origin == null || destination == null) {
				break;
			}
			if (currentMode != GameMode.reinforce) {
				currentMode = GameMode.attack;
			}
			int originArmies = origin.getNumberOfArmies ();
			int destinationArmies = destination.getNumberOfArmies ();
			if (animate && FighterManager.instance.animationEnabled) {
				//the worm hole, shown without taking a card from the user's inventory
				CardManager.instance.animationOnly = true;
				CardManager.instance.sourceTerritory = origin;
				CardManager.instance.targetTerritory = destination;
				CardManager.instance.numberOfArmies = action.quantity;
				CardManager.instance.loadReinforce ();
				float giveUpTime = Time.time + REPLAY_WORM_HOLE_TIMEOUT;
				while (!CardManager.instance.reinforceCardExecution && Time.time < giveUpTime) {
					yield return null;
				}
				if (CardManager.instance.reinforceCardExecution) {
					CardManager.instance.executeReinforceCard ();
					while (CardManager.instance.reinforceCardExecution && Time.time < giveUpTime) {
						yield return null;
					}
				}
				if (CardManager.instance.reinforceCardExecution || CardManager.instance.sourceTerritory != null) {
					CardManager.instance.cancelReinforce ();
				}
				CardManager.instance.animationOnly = false;
				//the card lets go of touch when it ends; the replay keeps it off
				UIManager.instance.showingMenu = true;
			}
			//whatever the animation did, the armies end where the card moved them
			origin.setNumberOfArmies (originArmies - action.quantity);
			destination.setNumberOfArmies (destinationArmies + action.quantity);
			CardManager.instance.hasUsedPowerCardThisTurn = true;
			break;

		case Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP:
			if (destination == null) {
				break;
			}
			if (animate && FighterManager.instance.animationEnabled) {
				cameraRig.centerOnTerritory (destination, false, 1f);
				while (cameraRig.isAutoRotating && FighterManager.instance.animationEnabled) {
					yield return null;
				}
			}
			//the nuke leaves the territory to the neutral player with the fewest armies (the card was paid when played;
			//the attack switches fighter animation on when it ends, so the setting is kept)
			bool animationEnabled = FighterManager.instance.animationEnabled;
			CardManager.instance.animationOnly = true;
			CardManager.instance.targetTerritory = destination;
			CardManager.instance.executeNuclearCardAttack ();
			CardManager.instance.animationOnly = false;
			FighterManager.instance.animationEnabled = animationEnabled;
			break;

		case Constants.IN_GAME_CURRENCY_UNDO_POWERUP:
			//a whole-turn undo kept the undone actions in the list: take them back again
			if (undoResetTurn (actions, index)) {
				bool animationWasEnabled = FighterManager.instance.animationEnabled;
				resetPreviousActions (actions.GetRange (0, index));
				FighterManager.instance.animationEnabled = animationWasEnabled;
			}
			CardManager.instance.hasUsedPowerCardThisTurn = true;
			break;

		case "message":
			//a message from an opponent, unless the user ignores them
			if (animate && ParseUser.CurrentUser != null && !string.IsNullOrEmpty (action.originTerritory) && !string.IsNullOrEmpty (action.destination)) {
				List<string> recipients = JsonConvert.DeserializeObject<List<string>> (action.destination);
				List<string> ignored = null;
				if (mapState.ignoredPlayers != null) {
					mapState.ignoredPlayers.TryGetValue (ParseUser.CurrentUser.ObjectId, out ignored);
				}
				if (recipients != null && recipients.Contains (ParseUser.CurrentUser.ObjectId) && (ignored == null || !ignored.Contains (actingPlayer.objectId))) {
					UserNotificationManager.instance.showToast (actingPlayer.friendlyName + ": " + action.originTerritory);
				}
			}
			break;
		}

		if (animate && FighterManager.instance.animationEnabled) {
			while (FighterManager.instance.fightersInFlight > 0 && FighterManager.instance.animationEnabled) {
				yield return null;
			}
			if (botTurnTime > 0) {
				yield return new WaitForSeconds (botTurnTime);
			}
		}
	}

	/// <summary>
	/// An undo card either took back the whole turn (the undone actions stay in the list and the
	/// player places the turn's armies again, so a placement comes next) or only the current stage
	/// (the undone actions were removed from the list). Tells which one, from what followed.
	/// </summary>
	private bool undoResetTurn (List<PlayerAction> actions, int undoIndex)
	{
		for (int i = undoIndex + 1; i < actions.Count; i++) {
			switch (actions [i].actionType) {
			case "placement":
				return true;
			case "attack":
			case "reinforce":
			case "tradeCards":
			case Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP:
			case Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP:
			case Constants.IN_GAME_CURRENCY_UNDO_POWERUP:
				return false;
			}
		}
		return false;
	}
}
