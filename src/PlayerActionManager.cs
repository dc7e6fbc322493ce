/*
 * Singleton that queues the human player's actions during a turn and, for online games, submits
 * them as a submitTurn transaction. On submit, the queue is serialized to JSON with the user's
 * ship choices. A successful reply replaces GameManager's map state and action id; an error
 * triggers a reload of the map state from the server. resetActionQueue undoes part or all of the
 * queue through GameManager.resetPreviousActions, then rewinds the game mode so goToNextStage
 * replays the right phase. The class also creates AI players from prefabs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SceneLoom;
using Parse;
using System.Text;
using Newtonsoft.Json;


public class PlayerActionManager : MonoBehaviour {

	List<PlayerAction> privateList;
	public static PlayerActionManager instance {get; private set;}
	public AIMedium mediumAIPrefab;
	public AITurtle turtleAIPrefab;
	public string message;
	public List<PlayerAction> playerActions {get; set;}

	// Use this for initialization
	void Awake () {
		// A duplicate destroys its own object and leaves the first as the instance.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		}
		
		instance = this;

		this.playerActions = new List<PlayerAction>();
	}

	public void addActionToActionQueue(PlayerAction action) {
		// Actions taken while an AI or remote player has the turn are not queued.
		if (GameManager.instance.currentPlayersTurn.isHuman) {
			playerActions.Add (action);
		}
	}

	public void removeActionFromActionQueue(int index){
		// Indexes at or past the end are ignored.
		if (index < playerActions.Count) {
			playerActions.RemoveAt (index);
		}
	}

	public void submitQueueToServer() {
		// Does nothing unless there are queued actions and the current map state is an online
		// game.
		if (playerActions != null && playerActions.Count > 0 && GameManager.instance.currentMapState != null && GameManager.instance.currentMapState.isOnlineGame) {
			UIManager.instance.hudAttributes.clearMessageBox();
			Dictionary<string, object> parameters = new Dictionary<string, object> ();
			List<string> shipIds = new List<string> ();
			shipIds.Add (PlayerPrefs.GetString("userSmallShip"));
			shipIds.Add (PlayerPrefs.GetString("userMediumShip"));
			shipIds.Add (PlayerPrefs.GetString("userHeavyShip"));
			shipIds.Add (PlayerPrefs.GetString("userFortress"));
			parameters.Add ("userShips", shipIds);
			// The whole queue goes out as one JSON string parameter.
			parameters.Add ("actionQueue", JsonConvert.SerializeObject(playerActions));
			parameters.Add ("mapStateId", GameManager.instance.currentMapState.ObjectId);
			
			TransactionManager.instance.addTransaction("submitTurn", parameters, onSubmitTurn);
			UIManager.instance.hudAttributes.messageButton.gameObject.SetActive(false);
			// Any PlayerPrefs entry stored under this map state's id is deleted once the turn is
			// handed off.
			if(GameManager.instance.currentMapState != null && PlayerPrefs.HasKey(GameManager.instance.currentMapState.ObjectId)) {
				PlayerPrefs.DeleteKey(GameManager.instance.currentMapState.ObjectId);
			}
			// The queue is emptied right after the transaction is queued, before any reply
			// arrives.
			playerActions.Clear();
		}
	}

	public void resetActionQueue(bool restoreActionResults = false, bool fullTurn = false) {
		// Animations are off while actions are undone and replayed, then restored to their earlier
		// setting at the end.
		bool animationWasEnabled = FighterManager.instance.animationEnabled;
		FighterManager.instance.animationEnabled = false;
		if(playerActions != null) {
			if(restoreActionResults) {
				// full turn reset, all actions will be restored and turn is restarted if it's placement or fullTurn
				if(GameManager.instance.currentMode == GameMode.placement || fullTurn) {
					GameManager.instance.resetPreviousActions(playerActions);
					// Adds the placement bonus on top of whatever placeableArmies holds after the
					// undo.
					GameManager.instance.currentPlayersTurn.placeableArmies += TerritoryManager.instance.calculatePlayerPlacementBonus(GameManager.instance.currentPlayersTurn);
					// just sets the state but does not set next stage which will be back to placement
					GameManager.instance.currentMode = GameMode.preGame;
					// moves to next stage on local instance which will reset to then be back to placement forcing player to redo turn
					GameManager.instance.goToNextStage();
				}else if(GameManager.instance.currentMode == GameMode.attack) {
					List<PlayerAction> evaluatedList = new List<PlayerAction>();
					List<PlayerAction> toBeEvaluated = new List<PlayerAction>();

					// Ends as the index of the last placement before the first tradeCards. For
					// example, with [placement, placement, tradeCards, attack], placementIndex
					// becomes 1.
					int placementIndex = -1;
					// Check for placement
					foreach(PlayerAction action in playerActions) {
						if(action.actionType == GameMode.placement.ToString()) {
							placementIndex = playerActions.IndexOf(action);
						}else if(action.actionType == "tradeCards") {
							break;
						}
					}

					// Undoes reinforce and attack actions and any trade after placementIndex, and
					// keeps placements and earlier trades. In the example above, the trade at
					// index 2 and the attack are undone.
					foreach(PlayerAction action in playerActions) {
						if(action.actionType == "tradeCards") {
							if(playerActions.IndexOf(action) > placementIndex) {
								// place after the placements happened so we may evaluate, destinations should stay as we ensured ownership
								toBeEvaluated.Add(action);
							}else {
								evaluatedList.Add (action);
							}
						}else if(action.actionType == GameMode.reinforce.ToString() || action.actionType == GameMode.attack.ToString()) {
							toBeEvaluated.Add (action);
						}else {
							evaluatedList.Add (action);
						}
					}
					
					// also resets card manager
					GameManager.instance.resetPreviousActions (toBeEvaluated);
					this.playerActions = evaluatedList;
					// Setting placement before goToNextStage makes the advance land on the stage
					// that follows placement.
					GameManager.instance.currentMode = GameMode.placement;

					GameManager.instance.goToNextStage();
				}else {
					// Any other mode keeps everything except reinforce actions, then resets to
					// attack and advances.
					List<PlayerAction> evaluatedList = new List<PlayerAction>();
					List<PlayerAction> toBeEvaluated = new List<PlayerAction>();
					// remove any other action after reinforcements, including card set actions -- simple, we just want to keep the placements
					foreach(PlayerAction action in playerActions) {
						if(action.actionType == GameMode.reinforce.ToString()) {
							
							toBeEvaluated.Add (action);
						}else {
							evaluatedList.Add (action);
						}
					}
					
					// also resets card manager
					GameManager.instance.resetPreviousActions (toBeEvaluated);
					this.playerActions = evaluatedList;
					GameManager.instance.currentMode = GameMode.attack;
					GameManager.instance.goToNextStage();
				
				}
			}else {
				// just delete everything
				playerActions.Clear();
			}
		}
		FighterManager.instance.animationEnabled = animationWasEnabled;

	}
	
	void onSubmitTurn(ParseObject result, ParseException error) {
		// On failure, the message is shown and the server's copy of the map state is reloaded,
		// dropping the local PlayerPrefs entry for it.
		if (error != null){
			UserNotificationManager.instance.showConfirmationDialog(error.Message, "Close", "Star Engine");
			if(GameManager.instance.currentMapState != null) {
				var query = new ParseQuery<MapState> ();
				
				query.GetAsync (GameManager.instance.currentMapState.ObjectId).ContinueWith (task => {
					// The Parse continuation is not guaranteed to run on Unity's main thread, so
					// the reload is queued there with Loom before touching game objects.
					Loom.QueueOnMainThread(() => {
						ParseException reloadError = task.handleErrors("reload Game", false);
						if(reloadError == null) {
							PlayerPrefs.DeleteKey(task.Result.ObjectId);
							GameManager.instance.loadGame(task.Result, true);
						}
					});
				});
			}
		} else if ( result != null ) {
			// Adopts the server's map state and action id so later actions number from the
			// server's value.
			MapState mapstate = (MapState)result;
			GameManager.instance.currentMapState = mapstate;
			GameManager.instance.actionId = mapstate.actionID;
			StartCoroutine(showStatusMessage());
		}
		// The loader is hidden whether the call failed or succeeded.
		UIManager.instance.hudAttributes.submitTurnLoader.gameObject.SetActive(false);
	}

	IEnumerator showStatusMessage() {
		UIManager.instance.hudAttributes.statusBox.typeOutText ("Turn Sent");
		yield return new WaitForSeconds(3.0f);
		// After three seconds, the status shows whose turn it now is.
		UIManager.instance.setStatusMessage(GameManager.instance.currentPlayersTurn.friendlyName + "'s turn");
	}

	public AIPlayer instantiateAIPlayer() {
		return this.instantiateAIPlayer(AIType.medium);
	}

	public AIPlayer instantiateAIPlayer(AIType aiType) {
		AIPlayer aiPlayer = null;
		// AIType.aggressive is built from mediumAIPrefab, and any value without a case returns
		// null.
		switch(aiType) {
		case AIType.medium:
			aiPlayer = Instantiate(mediumAIPrefab);
			break;
		case AIType.turtle:
			aiPlayer = Instantiate(turtleAIPrefab);
			break;
		case AIType.aggressive:
			aiPlayer = Instantiate(mediumAIPrefab);
			break;
		}

		return aiPlayer;
	}

}
