using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class BriefManager : MonoBehaviour
{
	public List<EventDrivenBrief> eventDrivenActions;
	public List<BriefSlot> briefSlots;
	public EventDrivenBrief currentBrief;

	public Button continueButton;
	public Button menuButton;
	public Canvas canvas;
	public Image briefImagePrefab;
	public Text messageText;
	public Text smallMessageText;
	public Text objectiveText;
	public GameObject messageArea;
	public GameObject smallMessageArea;
	public GameObject objectiveArea;

	public float textSpeed;

	private bool characterIsSpeaking;

	private int currentIndex;

	private NpcConfiguration selected;

	private bool reachedEndOfBrief;

	public static BriefManager instance{ get; private set; }

	public bool terminateBrief{ get; set; }

	private bool briefMutex;

	public bool priorityBriefTriggered{ get; set; }

	public bool skipMessage;

	private Dictionary<string,List<GameObject>> instanitatedObjects;

	public bool continueBriefOnClick;

	private bool previousAND;

	private static string bullet = " - ";

	public static string BRIEF_EVENT = "onBriefEvent";
	public static string EVENT_TYPE = "eventType";

	//track the current event driven briefs waiting for some new condition to happen
	private List<EventDrivenBrief> briefsWithPrereqs;
	public Dictionary<string, bool> namedBoolValues;
	public Dictionary<string, float> namedNumberValues;

	public Color defaultColor;

	public Image messageBorder;
	public Image smallMessageBorder;
	public float nameFadeDelay;
	public float nameFadeDuration;

	private Coroutine fadeNameCoroutine;
	public List<Text> objectiveBullets;

	private int objectiveIndex;

	private bool sentEndOfRoundTracking;

	private Color talkingNpcColor = Color.clear;


	void Awake()
	{

		// Only one BriefManager is kept alive; a duplicate destroys its own GameObject, but the
		// rest of Awake still runs on it.
		if (instance != null && instance != this) {
			Destroy (gameObject);
		} else {

			instance = this;
		}

		currentBrief = new EventDrivenBrief ();
		resetBriefAreas ();
		setBriefMenuVisible (false);

		// Subscribes by name, so incoming brief notifications are dispatched to onBriefEvent.
		NotificationCenter.DefaultCenter.AddObserver (this, BRIEF_EVENT);
	}

	// Use this for initialization
	void Start ()
	{
		if (UIManager.instance != null) {
			UIManager.instance.assignButtonFunctions (menuButton);
			UIManager.instance.assignButtonFunctions (continueButton);
		}

		// These collections are created in Start, not Awake, so a brief event that arrives before
		// Start would find them null.
		instanitatedObjects = new Dictionary<string, List<GameObject>> ();
		briefsWithPrereqs = new List<EventDrivenBrief> ();
		namedBoolValues = new Dictionary<string, bool> ();
		namedNumberValues = new Dictionary<string, float> ();

		continueBriefOnClick = false;
		menuButton.gameObject.SetActive (false);
	}

	public void continueBrief(){
		//show objectives
		string objectiveString = string.Empty;
		// Rebuilds the objective text from the objectives already shown before currentIndex, so
		// resuming a paused brief does not lose them. With addObjective at steps 1 and 3 and
		// currentIndex 4, the result is " - A\n - B".
		for (int i = 0; i < this.currentIndex; i++) {
			BriefAction action = currentBrief.briefActions [i];
			if (action.action == ActionType.addObjective) {
				// A newline goes in front of every objective except the first, so the text never
				// starts with a blank line.
				string newLine = objectiveString != string.Empty ? "\n" : string.Empty;
				objectiveString += newLine + bullet + action.objectiveMessage;
			}

			objectiveText.text = objectiveString;
		}

		// currentIndex still holds the paused step, so execution resumes there instead of
		// restarting the brief.
		StartCoroutine (executeBrief (currentBrief));
	}

	public void stopBrief(){
		terminateBrief = true;
	}

	public IEnumerator executeBrief(EventDrivenBrief brief){

		// Only one brief runs its actions at a time; other callers spin here each frame until the
		// running brief clears briefMutex at the very end.
		while (briefMutex) {
			yield return null;
		}

		// Keeps the screen awake while a brief plays; restored to the system setting once the
		// brief finishes.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		briefMutex = true; 

		reachedEndOfBrief = false;

		resetBriefAreas ();

		if (brief.showBriefMenu) {
			UIManager.instance.showingMenu = true;
			UIManager.instance.gameHud.gameObject.SetActive (false);
			yield return new WaitForSeconds (brief.initialDelay);

			setBriefMenuVisible (true);

			setTextAreaVisible(messageText, false);
			setTextAreaVisible(smallMessageText, false);
			setTextAreaVisible(objectiveText, false);

			// The buttons are briefly enabled to be recoloured with the player's colour, then
			// hidden again until an action shows them.
			continueButton.gameObject.SetActive (true);
			continueButton.setColor (CampaignLevelManager.instance.playerConfiguration.playerColor.color, true);
			continueButton.gameObject.SetActive (false);

			UIManager.instance.gameHud.gameObject.SetActive (false);

			menuButton.gameObject.SetActive (true);
			menuButton.setColor (CampaignLevelManager.instance.playerConfiguration.playerColor.color, true);
			menuButton.gameObject.SetActive (false);
			// The menu button stays visible only if the brief asks for it.
			menuButton.gameObject.SetActive (brief.showMenuButton);

			// Objectives carried over by continueBrief stay on screen when the brief menu reopens.
			if (objectiveText.text != string.Empty) {
				setTextAreaVisible (objectiveText, true);
			}
		}

		currentBrief = brief;

		// Once a victory or defeat brief has started, every later brief skips its action loop and
		// only runs the ending and cleanup steps below.
		if (!priorityBriefTriggered) {
			if (brief.briefPriority == BriefPriority.victory) {
				priorityBriefTriggered = true;
			} else if (brief.briefPriority == BriefPriority.defeat) {
				priorityBriefTriggered = true;
			}

			// Resumes from currentIndex rather than zero, so continueBrief picks up after the step
			// that paused; currentIndex is reset to zero only once the loop finishes.
			for (int i = currentIndex; currentBrief != null && currentBrief.briefActions != null && i < currentBrief.briefActions.Count; i++) {
				if (terminateBrief) {
					terminateBrief = false;
					break;
				}
				BriefAction action = currentBrief.briefActions [i];
				switch (action.action) {
				case ActionType.setCharacterVisible:
					// The slot index comes straight from the action, so it has to be a valid index
					// into briefSlots.
					Animator borderAnim = briefSlots [action.slot].border.GetComponent<Animator>();
					if (action.show) {
						briefSlots [action.slot].border.gameObject.SetActive (action.show);

						//set the border color of the dialog to be the border color of the character
						Color borderColor = action.character.color;
						// Color.clear is the marker for "no override"; any other colour replaces
						// the character's own colour.
						if (action.npcColorOverride != Color.clear) {
							borderColor = action.npcColorOverride;
						}

						//set the border color for the character image so the typewriter matches the border
						talkingNpcColor = borderColor;

						briefSlots[action.slot].border.color = borderColor;

						borderAnim.SetTrigger ("AnimateOpen");


						// Only one name fade runs at a time; a new speaker cancels the previous
						// fade before alpha is put back to 1.
						if (fadeNameCoroutine != null) {
							StopCoroutine (fadeNameCoroutine);
						}

						briefSlots [action.slot].nameBG.color = briefSlots [action.slot].nameBG.color.setAlpha (1);
						briefSlots [action.slot].characterName.color = briefSlots [action.slot].characterName.color.setAlpha (1);

						//close the name bg after a few seconds
						fadeNameCoroutine = StartCoroutine (fadeOutCharacterName (briefSlots [action.slot].nameBG, briefSlots [action.slot].characterName));

					} else {
						borderAnim.SetTrigger ("AnimateClose");
					}

					Animator characterSlotAnim = briefSlots [action.slot].characterSlot.GetComponent<Animator> ();
					if (action.show) {
						briefSlots [action.slot].characterSlot.gameObject.SetActive (action.show);

						characterSlotAnim.SetTrigger ("AnimateOpen");
					}

					SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "briefAppear", false, 0, float.MaxValue, float.MaxValue, null, SoundDuckingSetting.DoNotDuck, 0, 1);

					if (action.show) {
						briefSlots [action.slot].assignCharacterToSlot (action.character, action.background);
					} else {
						borderAnim.SetTrigger ("AnimateClose");
					}

					break;
				case ActionType.showMessage:
					StartCoroutine (briefSlots [action.slot].characterSpeak ());

					Text textArea = null;

					// If the small message area is active it takes the message; otherwise the
					// large area is opened and used.
					if (smallMessageText.gameObject.activeSelf) {
						textArea = smallMessageText;
					} else {

						messageText.gameObject.SetActive (true);
						if (!messageArea.gameObject.activeSelf) {
							setTextAreaVisible (messageText, true);
						}
						textArea = messageText;
					}

					Color npcMessageColor = defaultColor;
					if (action.character != null) {
						npcMessageColor = action.character.color;
					}

					if (action.npcColorOverride != Color.clear) {
						npcMessageColor = action.npcColorOverride;
					}

					// The brief waits here until the typewriter finishes or the player skips the
					// message.
					yield return StartCoroutine (showMessage (action.message, textArea, true, npcMessageColor));
					briefSlots [action.slot].characterIsSpeaking = false;
					break;
				case ActionType.addObjective:
					if (!objectiveArea.activeSelf) {

						setTextAreaVisible (objectiveText, true);
						// Gives the objective area's open animation time to play before the first
						// bullet is typed.
						yield return new WaitForSeconds (0.5f);
					}

					// objectiveIndex picks the next bullet Text, so a brief can hold at most as
					// many objectives as objectiveBullets has entries; resetBriefAreas puts it
					// back to zero.
					yield return StartCoroutine (showMessage (bullet + action.objectiveMessage, objectiveBullets [objectiveIndex], false));

					objectiveIndex++;

					break;
				case ActionType.setEmotion:
					briefSlots [action.slot].assignCharacterEmotion (action.character, action.emotion);
					break;
				case ActionType.loadLevel:

					if (UIManager.instance != null) {
						if (UIManager.instance.hudAttributes.statusBox != null) {
							UIManager.instance.hudAttributes.statusBox.gameObject.SetActive (false);
						}
						if (UIManager.instance.hudAttributes.nextStageButton != null) {
							UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (false);
						}
						if (UIManager.instance.hudAttributes.menuButton != null) {
							UIManager.instance.hudAttributes.menuButton.gameObject.SetActive (false);
						}

						if (UIManager.instance.hudAttributes.cardsButton != null) {
							UIManager.instance.hudAttributes.cardsButton.gameObject.SetActive (false);
						}
					}


					//if we need to show the continue button then wait until it is clicked
					if (brief.showContinueButton) {
						continueButton.gameObject.SetActive (true);

						// Blocks until stopBrief sets terminateBrief, which happens when the
						// continue button path calls startButtonCallback without the brief having
						// reached its end.
						while (!terminateBrief) {
							yield return null;
						}
					}
					PersistantData.instance.isNewGame = action.newGame;



					// Every priority other than defeat, including none, counts as a win in the
					// analytics.
					bool isWinner = !(brief.briefPriority == BriefPriority.defeat);
					if (ApplicationManager.instance != null) {
						Dictionary<string, object> parameters = new Dictionary<string, object>();
						parameters.Add("Game Length", Time.time - GameManager.instance.campaignGameStartTime);
						parameters.Add("Number Of Turns", GameManager.instance.numberOfTurns);
						parameters.Add("Player Victorious", isWinner);
						// The end-of-game event is sent once per manager, whether it comes from
						// this action or from the victory or defeat event handlers.
						if (!sentEndOfRoundTracking) {
							Analytics.CustomEvent("Campaign Game End - " + SceneManager.GetActiveScene().name, parameters);
							sentEndOfRoundTracking = true;
						}
						ApplicationManager.instance.loadLevel (action.levelToLoad);
					} else {
						// Falls back to Unity's scene loader when there is no ApplicationManager.
						Application.LoadLevel (action.levelToLoad);
					}
					break;

				case ActionType.setContinueButtonVisible:
					continueButton.gameObject.SetActive (action.show);
					continueButton.setText (action.continueButtonText, false);

					//force that we want to move onto next once this completes even if continue is clicked
					continueBriefOnClick = action.continueBrief;

					//pause this brief until the continue button is clicked
					while (continueBriefOnClick) {
						yield return null;
					}
					break;

				case ActionType.setMenuButtonVisible:
					menuButton.gameObject.SetActive (action.show);
					break;

				case ActionType.setArmiesForTerritory:

					action.territory.setNumberOfArmies (action.amount);
					// Assigns the owner to itself, presumably so the owner setter runs again after
					// the army count changes.
					action.territory.currentOwner = action.territory.currentOwner;
					break;
				case ActionType.setTerritoryOwner:

					// A negative player number means the neutral player.
					if (action.playerNumber >= 0) {
						action.territory.currentOwner = GameManager.instance.players [action.playerNumber];
					} else {
						action.territory.currentOwner = GameManager.instance.neutralPlayer;
					}
					break;

				case ActionType.addTerritoryConnection:
					TerritoryManager.instance.addNeighborToTerritory (action.territory, action.connectedTerritory);
					if (action.twoWayConnection) {
						TerritoryManager.instance.addNeighborToTerritory (action.connectedTerritory, action.territory);
					}

					break;

				case ActionType.removeTerritoryConnection:
					TerritoryManager.instance.removeNeighborFromTerritory (action.territory, action.connectedTerritory);
					if (action.twoWayConnection) {
						TerritoryManager.instance.removeNeighborFromTerritory (action.connectedTerritory, action.territory);
					}
					break;

				case ActionType.centerOnTerritory:
					ApplicationManager.instance.cameraRig.centerOnTerritory (action.territory, true, 1);
					break;

				case ActionType.setTerritoryColor:
					action.territory.GetComponent<Renderer> ().material.color = action.color;
					break;

				case ActionType.setObjectiveAreaVisible:
					setTextAreaVisible (objectiveText, action.show, action.npcColorOverride);
					break;

				case ActionType.setMessageAreaVisible:
					setTextAreaVisible (messageText, action.show, action.npcColorOverride);
					break;

				case ActionType.setSmallMessageAreaVisible:
					setTextAreaVisible (smallMessageText, action.show, action.npcColorOverride);
					break;

				case ActionType.setGameMode:
					// The action's game mode enum is offset by one from GameMode, so action value
					// 1 maps to GameMode value 0.
					GameManager.instance.currentMode = (GameMode)((int)action.gameMode - 1);
					GameManager.instance.goToNextStage ();
					break;

				case ActionType.setTouchEnabled:

					//instead of changing a bool for turning on and off the UI lets simulate it by showing the menu
					if (UIManager.instance != null) {
						UIManager.instance.showingMenu = !action.isEnabled;
					}
					break;
				case ActionType.setIdleSpinningEnabled:
					IdleSpinning spinner = ApplicationManager.instance.cameraRig.GetComponent<IdleSpinning> ();
					if (spinner != null) {
						if (action.isEnabled) {
							spinner.rotationSpeedMax = action.speed;
							spinner.startSpinning ();
						} else {
							spinner.stopSpinning ();
						}
					}
					break;

				case ActionType.setCardsVisible:
					CardManager.instance.setCardsVisible (action.show);
					break;

				case ActionType.addCard:
					CardManager.instance.awardCard (GameManager.instance.players [action.playerNumber], (int)action.card, false);
					break;

				case ActionType.setZoom:
					ApplicationManager.instance.cameraRig.distance = action.zoomDistance;
					break;

				case ActionType.addArmiesToTerritory:
					action.territory.addArmiesToTerritory (action.amount);

					//hack add a number fighter to the territory to make it look like troops warped in
					FighterManager.instance.launchFighters (null, action.territory, action.amount);

					break;
				case ActionType.setplayerTurn:

					// Action player numbers count from 1; any negative value selects the last
					// player. For example, 2 becomes index 1, and -1 with four players becomes
					// index 3.
					int playerNumber = action.playerNumber - 1;
					if (action.playerNumber < 0) {
						playerNumber = GameManager.instance.players.Count - 1;
					}
					GameManager.instance.currentPlayersTurn = GameManager.instance.players [playerNumber];
					GameManager.instance.currentMode = GameMode.reinforce;
					GameManager.instance.goToNextStage ();
					break;

				case ActionType.instantiateObjectAtPosition:

					GameObject newObject = Instantiate (action.objectToInstantiate, action.positionToInstantiate.position, action.positionToInstantiate.rotation);
					newObject.transform.SetParent (action.positionToInstantiate);

					// Objects spawned with an identifier are grouped under it, so a later
					// destroyObject action can remove all of them together.
					if (!string.IsNullOrEmpty (action.optionalIdentifier)) {
						List<GameObject> objectsWithId;
						instanitatedObjects.TryGetValue (action.optionalIdentifier, out objectsWithId);

						if (objectsWithId != null) {

							objectsWithId.Add (newObject);
						} else {
							objectsWithId = new List<GameObject> ();

							objectsWithId.Add (newObject);

							instanitatedObjects.Add (action.optionalIdentifier, objectsWithId);
						}
					}
					break;

				case ActionType.destroyObject:

					if (action.objectToDestroy != null) {
						Destroy (action.objectToDestroy);
						if (action.explosionPrefab != null) {
							// The explosion is placed at the destroyed object's transform; Destroy
							// only takes effect at the end of the frame, so the transform can
							// still be read here.
							Instantiate (action.explosionPrefab, action.objectToDestroy.transform.position, action.objectToDestroy.transform.rotation);
						}

						if (GameManager.instance.currentMapState != null) {
							List<string> objectList = GameManager.instance.currentMapState.destroyedObjects;
							// Destroyed objects are recorded by name in the map state so the
							// destruction is kept with it.
							objectList.Add (action.objectToDestroy.name);
							GameManager.instance.currentMapState.destroyedObjects = objectList;
						}
					}

					if (!string.IsNullOrEmpty (action.optionalIdentifierToDestroy)) {

						List<GameObject> objectsWithIdToDestroy;
						instanitatedObjects.TryGetValue (action.optionalIdentifierToDestroy, out objectsWithIdToDestroy);

						if (objectsWithIdToDestroy != null) {

							foreach (GameObject objectToDestroy in objectsWithIdToDestroy) {
								if (action.explosionPrefab != null) {
									Instantiate (action.explosionPrefab, objectToDestroy.transform.position, objectToDestroy.transform.rotation);
								}
								Destroy (objectToDestroy);
							}
						}
					}
					break;

				case ActionType.enableGameObject:
					if (action.gameObjectToChange != null) {
						action.gameObjectToChange.SetActive (true);

						if (GameManager.instance.currentMapState != null) {
							Dictionary<string, bool> activeObjects = GameManager.instance.currentMapState.activeGameObjects;
							// The active flag is stored by object name in the map state, so
							// objects with duplicate names share one entry.
							GameManager.instance.currentMapState.activeGameObjects [action.gameObjectToChange.name] = true;
							GameManager.instance.currentMapState.activeGameObjects = activeObjects;
						}
					}
					break;

				case ActionType.disableGameObject:
					if (action.gameObjectToChange != null) {
						action.gameObjectToChange.SetActive (false);

						if (GameManager.instance.currentMapState != null) {
							Dictionary<string, bool> activeObjects = GameManager.instance.currentMapState.activeGameObjects;
							GameManager.instance.currentMapState.activeGameObjects [action.gameObjectToChange.name] = false;
							GameManager.instance.currentMapState.activeGameObjects = activeObjects;
						}
					}
					break;

				case ActionType.initCurrentLevel:
					//fake a click on the start button
					continueBriefOnClick = true;
					startButtonCallback ();
					break;

				case ActionType.playSoundEffect:
					AudioSource.PlayClipAtPoint (action.soundEffect, ApplicationManager.instance.cameraRig.targetCamera.transform.position);
					break;

				case ActionType.setBoolValue:
					if (namedBoolValues.ContainsKey (action.namedValue)) {
						namedBoolValues [action.namedValue] = action.boolValue;
					} else {
						namedBoolValues.Add (action.namedValue, action.boolValue);
					}
					break;

				case ActionType.setNumberValue:
					if (namedNumberValues.ContainsKey (action.namedValue)) {
						namedNumberValues [action.namedValue] = action.numberValue;
					} else {
						namedNumberValues.Add (action.namedValue, action.numberValue);
					}
					break;
				case ActionType.addToNumberValue:
					// Adds only to a value that already exists; a name that was never set is left
					// untouched.
					if (namedNumberValues.ContainsKey (action.namedValue)) {
						namedNumberValues [action.namedValue] = namedNumberValues [action.namedValue] + action.valueToAdd;
					}
					break;

				case ActionType.attemptBuyEpisode:

					//either continue or show market window to allow purchase
					if (StoreInventory.GetItemBalance (action.episodeItemName) > 0 || PersistantData.instance.freeEpisodes) {
						//code to continue level
						ApplicationManager.instance.loadLevel (action.levelToLoad);
					} else {
						//get episodes price
						MarketEntry episodeEntry = ApplicationManager.instance.marketWindow.getMarketEntry (action.episodeItemName);
						if (episodeEntry != null) {
							UserNotificationManager.instance.showConfirmationDialog ("Story continued in the next episode for " + episodeEntry.price + " credits.", "Buy Now", "Continue for " + episodeEntry.price, () => {
								//if player has enough money let them buy it here
								int credits = (int)StoreInventory.GetItemBalance ("currency_soft");
								// The purchase goes through only if soft currency covers the
								// price; otherwise the market opens, and closing it loads the
								// level only if the episode has been bought by then.
								if (credits >= episodeEntry.price) {
									ApplicationManager.instance.marketWindow.buyItemButtonCallback (null, episodeEntry);
									ApplicationManager.instance.loadLevel (action.levelToLoad);
								} else {
									ApplicationManager.instance.marketWindow.showMarketWindow (MarketTab.episodes, action.episodeItemName);
									ApplicationManager.instance.marketWindow.closeButton.setPointerEvent (PointerEventType.PointerDown, () => {

										//close menu
										UIManager.instance.toggleMenu (false);
										//if the player has this episode then run the episode
										if (StoreInventory.GetItemBalance (action.episodeItemName) > 0) {
											ApplicationManager.instance.loadLevel (action.levelToLoad);
										}
									});
								}

							}, "Menu", () => {

								ApplicationManager.instance.marketWindow.showMarketWindow (MarketTab.episodes, action.episodeItemName);
							}, true);

						}
					}
					break;
				}

				// A skip during this step replaces the step's completion delay with a fixed 0.2
				// seconds.
				if (skipMessage) {
					yield return new WaitForSeconds (0.2f);
					skipMessage = false;
				} else {
					
					yield return new WaitForSeconds (action.completionDelay);
				}
				// currentIndex moves forward only after a step fully completes, so a paused step
				// is the one continueBrief resumes from.
				currentIndex++;
			}
			// The loop can end early through terminateBrief, but the continue button's visibility
			// is always set from the brief afterwards.
			continueButton.gameObject.SetActive (brief.showContinueButton);
		}

		//brief that won the game or similar
		if (brief.briefPriority == BriefPriority.victory) {
			UIManager.instance.hudAttributes.showCenterMessage ("Victory!", 30);
			SoundManager.PlaySFX (gameObject, "win", false, 0, 0.5f, 1f, null, SoundDuckingSetting.DuckAll, 0, 1);
		} else if (brief.briefPriority == BriefPriority.defeat) {
			SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "lose", false, 0, 0.5f, 1f, null, SoundDuckingSetting.DuckAll, 0, 1);
			UIManager.instance.hudAttributes.showCenterMessage ("Defeat!", 2);
		}

		// A brief without a continue button finishes by itself: it calls the start callback so the
		// player is not left stuck behind the brief UI.
		if (!brief.showContinueButton) {
			//if this was supposed to show a button just make sure player isn't stuck
			currentBrief = null;
			startButtonCallback ();
			UIManager.instance.showingMenu = false;
		}

		//reset brief if this is only supposed to execute once
		if (GameManager.instance != null && GameManager.instance.currentMapState != null && brief.onlyExecuteOnce) {
			// Run-once briefs are recorded by name in the map state and removed from the trigger
			// list, so they cannot fire again.
			List<string> completedBriefs = GameManager.instance.currentMapState.completedBriefs;
			completedBriefs.Add (brief.briefName);
			GameManager.instance.currentMapState.completedBriefs = completedBriefs;
		}

		if (brief.onlyExecuteOnce) {
			eventDrivenActions.Remove (brief);
		}

		terminateBrief = false;
		reachedEndOfBrief = true;
		currentIndex = 0;
		// Level-load briefs mark the map state as finished once they complete.
		if (brief.trigger == BriefEvent.onLevelLoad && GameManager.instance.currentMapState != null) {
			GameManager.instance.currentMapState.finishedBrief = true;
		}

		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		// Released last, so a brief waiting on the mutex starts only after all of this brief's
		// cleanup is done.
		briefMutex = false;

	}

	private IEnumerator showMessage(string message, Text textArea, bool clearTextArea = true, Color color = default(Color)){
		//default to the main color
		if (color == default(Color)) {
			color = defaultColor;
		}
		//set the textArea border to the color of the npc if it exists
		textArea.color = color;
		smallMessageBorder.color = color;
		messageBorder.color = color;

		Typewriter typeWriter = textArea.gameObject.GetComponent<Typewriter> ();
		if (typeWriter != null) {
			typeWriter.BeginDisplayMode (message);
			// The message finishes either when the typewriter completes or when skipMessage is
			// set.
			while (typeWriter.State != Typewriter.WriterState.Finished && !skipMessage) {
				yield return null;
			}
			typeWriter.FinishImmediate ();

			// The first skip fills in the full text; the coroutine then waits for a second skip
			// before going on, and clears the flag before waiting so one tap cannot do both.
			if(skipMessage){
				skipMessage = false;
				while(!skipMessage){
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Fades the name background first, then the name text, each over nameFadeDuration seconds
	/// after a nameFadeDelay pause.
	/// </summary>
	private IEnumerator fadeOutCharacterName(Image bg, Text characterName){

		yield return new WaitForSeconds (nameFadeDelay);

		float startTime = Time.time;
		// percentComplete starts at 0 and climbs to 1 or slightly above it; the alpha for the
		// final frame can fall just below zero.
		float percentComplete = (Time.time-startTime)/nameFadeDuration;

		while (percentComplete < 1) {
			percentComplete = (Time.time - startTime) / nameFadeDuration;
			bg.color = bg.color.setAlpha (1 - percentComplete);
			yield return null;
		}

		startTime = Time.time;
		percentComplete = (Time.time-startTime)/nameFadeDuration;

		while (percentComplete < 1) {
			percentComplete = (Time.time - startTime) / nameFadeDuration;
			characterName.color = characterName.color.setAlpha (1 - percentComplete);
			yield return null;
		}
	}

	public void startButtonCallback(){

		// The game is set up only from pregame when there is no saved map state.
		if (GameManager.instance != null && GameManager.instance.currentMode == GameMode.preGame && GameManager.instance.currentMapState == null) {
			GameManager.instance.initGame (ApplicationManager.instance.persistantData.players, ApplicationManager.instance.persistantData.isOnlineGame, CampaignLevelManager.instance != null,GameManager.instance.currentMapState);
		}


		// While a brief is paused waiting for continue, this call only releases the pause; the
		// brief UI is left as it is.
		if (continueBriefOnClick) {
		} else {
			if (currentBrief != null) {
				//show the new HUD this brief specifies, and never unhide the menu again
				if (currentBrief.showBriefMenu || !currentBrief.showContinueButton) {
					UIManager.instance.showingMenu = false;
				}
			}
			currentIndex = 0;
			resetBriefAreas ();
			currentBrief = null;
			//dont call terminate if we manually reached the end of the brief
			if (!reachedEndOfBrief) {

				stopBrief ();
			}

			if (UIManager.instance != null) {
				UIManager.instance.gameHud.gameObject.SetActive (true);
			}

			TutorialManager.instance.showTutorial ("basics", false);
		}
		continueBriefOnClick = false;
	}

	/// <summary>
	/// Clears all brief text, hides every area and slot border, and resets the objective bullet
	/// counter to zero.
	/// </summary>
	private void resetBriefAreas(){
		
		messageText.text = string.Empty;
		smallMessageText.text = string.Empty;
		objectiveText.text = string.Empty;

		foreach (BriefSlot briefSlot in briefSlots) {
			briefSlot.border.gameObject.SetActive (false);
		}

		messageArea.SetActive (false);
		messageText.transform.parent.gameObject.SetActive (false);
		smallMessageArea.SetActive (false);
		smallMessageText.transform.parent.gameObject.SetActive (false);
		objectiveArea.SetActive (false);
		objectiveText.transform.parent.gameObject.SetActive (false);
		menuButton.gameObject.SetActive (false);

		//clear out the objective bullets
		foreach (Text bullet in objectiveBullets) {
			bullet.text = string.Empty;
		}
		objectiveIndex = 0;
	}

	/// <summary>
	/// Starts every brief whose trigger matches; executeBrief's mutex then runs them one after
	/// another.
	/// </summary>
	private void executeBriefFromEvent(int briefEvent){

		List<EventDrivenBrief> briefsToTrigger = new List<EventDrivenBrief>();

		foreach(EventDrivenBrief eventBrief in eventDrivenActions){
			if((int)eventBrief.trigger == briefEvent){
				briefsToTrigger.Add(eventBrief);
			}
		}

		foreach(EventDrivenBrief briefToTrigger in briefsToTrigger){
			StartCoroutine(executeBrief(briefToTrigger));
		}
	}


	/// <summary>
	/// new Color() equals Color.clear, so leaving out the colour falls back to the talking
	/// character's colour, or to defaultColor if none.
	/// </summary>
	private void setTextAreaVisible(Text textArea, bool visible, Color color = new Color()){
		if (color == Color.clear || color == default(Color)) {
			//if no color is supplied use the color of the talking character or the default
			color = defaultColor;
			if (talkingNpcColor != Color.clear) {
				color = talkingNpcColor;
			}
		}

		// The large message and objective areas each hide the small area when shown, and the small
		// area hides both of them, so the small area is never on screen together with either.
		if (textArea == messageText) {
			messageArea.SetActive (visible);
			messageText.gameObject.SetActive (visible);
			messageText.transform.parent.gameObject.SetActive (visible);
			messageBorder.color = color;
			if (visible) {

				foreach(Animator infoMask in messageArea.GetComponentsInChildren<Animator> ()) {
					if(infoMask !=null){
						infoMask.SetTrigger("AnimateSquare");	
					}
				}

				SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "messageArea", false, 0, float.MaxValue, float.MaxValue, null, SoundDuckingSetting.DoNotDuck, 0, 1);
				smallMessageArea.SetActive (false);
				smallMessageText.gameObject.SetActive (false);
				smallMessageText.transform.parent.gameObject.SetActive (false);
			}

		} else if (textArea == objectiveText) {
			objectiveArea.SetActive (visible);
			objectiveText.gameObject.SetActive (visible);
			objectiveText.transform.parent.gameObject.SetActive (visible);
			if (visible) {

				foreach(Animator infoMask in objectiveArea.GetComponentsInChildren<Animator> ()) {
					if(infoMask !=null){
						infoMask.SetTrigger("AnimateSquare");	
					}

				}
				SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "messageArea", false, 0, float.MaxValue, float.MaxValue, null, SoundDuckingSetting.DoNotDuck, 0, 1);
				smallMessageArea.SetActive (false);
				smallMessageText.gameObject.SetActive (false);
				smallMessageText.transform.parent.gameObject.SetActive (false);
			}
		} else if (textArea == smallMessageText) {
			smallMessageArea.SetActive (visible);
			smallMessageText.gameObject.SetActive (visible);
			smallMessageText.transform.parent.gameObject.SetActive (visible);

			smallMessageBorder.color = color;
			if (visible) {
				foreach(Animator infoMask in smallMessageArea.GetComponentsInChildren<Animator> ()) {
					if(infoMask !=null){
						infoMask.SetTrigger("AnimateSquare");	
					}

				}

				SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "messageArea", false, 0, float.MaxValue, float.MaxValue, null, SoundDuckingSetting.DoNotDuck, 0, 1);
				messageArea.SetActive (false);
				messageText.gameObject.SetActive (false);
				messageText.transform.parent.gameObject.SetActive (false);

				objectiveArea.SetActive (false);
				objectiveText.gameObject.SetActive (false);
				objectiveText.transform.parent.gameObject.SetActive (false);
			}
		}



	}

	public void setBriefMenuVisible(bool isVisible){

		// Slots that are already open are snapped to their open state rather than animated again.
		canvas.gameObject.SetActive (isVisible);
		if (isVisible) {

			if (smallMessageArea.gameObject.activeSelf) {
				foreach (Animator infoMask in smallMessageArea.GetComponentsInChildren<Animator> ()) {
					if (infoMask != null) {
						infoMask.SetTrigger ("OpenSquare");	
					}
				}
			}
			if (messageArea.gameObject.activeSelf) {
				foreach (Animator infoMask in messageArea.GetComponentsInChildren<Animator> ()) {
					if (infoMask != null) {
						infoMask.SetTrigger ("OpenSquare");	
					}
				}
			}

			foreach (BriefSlot briefSlot in briefSlots) {
				if (briefSlot.gameObject.activeSelf && briefSlot.border.gameObject.activeSelf && briefSlot.characterSlot.gameObject.activeSelf) {
					Animator borderAnim = briefSlot.border.GetComponent<Animator> ();
					borderAnim.SetTrigger ("SetOpen");

					Animator characterSlotAnim = briefSlot.characterSlot.GetComponent<Animator> ();
					characterSlotAnim.SetTrigger ("SetOpen");
				}
			}

			if (currentBrief != null && currentBrief.showBriefMenu) {
				UIManager.instance.hudAttributes.gameObject.SetActive (false);
				Screen.sleepTimeout = SleepTimeout.NeverSleep;

				//when just the brief area is showing, do not unhide the menu normally
				if (currentBrief.showBriefMenu) {
					UIManager.instance.showingMenu = true;
				}
			}
		}
	}

	public void onBriefEvent(NotificationCenter.Notification notification){
		Dictionary<string,object> data = notification.data;
		if (data != null) {
			object eventType = null;
			data.TryGetValue(EVENT_TYPE, out eventType);
			if(eventType != null){
				object playerIndexObject = null;
				data.TryGetValue("player",out playerIndexObject);
				Player player = null;
				if(playerIndexObject != null){
					// A negative player index means the neutral player, but only in a campaign;
					// otherwise player stays null and no brief ignores its event.
					int playerIndex = (int)playerIndexObject;
					if(playerIndex >= 0) {
						player = GameManager.instance.immutablePlayers[playerIndex];
					} else if(CampaignLevelManager.instance != null){
						player = GameManager.instance.neutralPlayer;
					}
				}

				List<EventDrivenBrief> briefsToExecute = new List<EventDrivenBrief>();

				BriefEvent briefEvent = (BriefEvent)eventType;

				switch (briefEvent) {

				case BriefEvent.conquerTerritory:
					object territoryToAttackName = null;
					data.TryGetValue ("territoryName",out territoryToAttackName);
					if (territoryToAttackName != null) {
						string fromTerritoryName = (string)territoryToAttackName;
						foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
							if (eventBrief.trigger == BriefEvent.conquerTerritory && eventBrief.territory.name == fromTerritoryName) {
								if (eventBrief.ignoreAIPlayer && player != null && !player.isHuman) {
									continue;
								}

								if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
									briefsToExecute.Add (eventBrief);
								} else {
									//if this brief is failing because of multiple prereqs we want to track it to
									//check if the prereq turns true on another call.
									briefsWithPrereqs.Add(eventBrief);	
								}
							}

						}
					}
					break;

				case BriefEvent.conquerContinent:
					object continentNameObject = null;
					data.TryGetValue ("continentName", out continentNameObject);
					if (continentNameObject != null) {
						string continentName = (string)continentNameObject;
						foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
							if (eventBrief.trigger == BriefEvent.conquerContinent && eventBrief.continent.name == continentName) {
								if (eventBrief.ignoreAIPlayer && player != null && !player.isHuman) {
									continue;
								}

								if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
									briefsToExecute.Add (eventBrief);
								} else {
									//if this brief is failing because of multiple prereqs we want to track it to
									//check if the prereq turns true on another call.
									briefsWithPrereqs.Add(eventBrief);	
								}
							}
						}
					}
					break;

				case BriefEvent.conquerPlanet:
					object planetNameObject = null;
					data.TryGetValue ("planetName", out planetNameObject);
					if (planetNameObject != null) {
						string planetName = (string)planetNameObject;
						foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
							if (eventBrief.trigger == BriefEvent.conquerPlanet && eventBrief.planet.name == planetName) {
								if (eventBrief.ignoreAIPlayer && player != null && !player.isHuman) {
									continue;
								}

								if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
									briefsToExecute.Add (eventBrief);
								} else {
									//if this brief is failing because of multiple prereqs we want to track it to
									//check if the prereq turns true on another call.
									briefsWithPrereqs.Add(eventBrief);	
								}
							}
						}
					}
					break;

				case BriefEvent.attackTerritory:
					territoryToAttackName = null;
					data.TryGetValue ("territoryName",out territoryToAttackName);
					if (territoryToAttackName != null) {
						string fromTerritoryName = (string)territoryToAttackName;
						foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
							if (eventBrief.trigger == BriefEvent.attackTerritory && eventBrief.territory != null && eventBrief.territory.name == fromTerritoryName) {
								if (eventBrief.ignoreAIPlayer && player != null && !player.isHuman) {
									continue;
								}

								if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
									briefsToExecute.Add (eventBrief);
								} else {
									//if this brief is failing because of multiple prereqs we want to track it to
									//check if the prereq turns true on another call.
									briefsWithPrereqs.Add(eventBrief);	
								}
							}
						}
					}
					break;

				case BriefEvent.placeOnTerritory:
					territoryToAttackName = null;
					data.TryGetValue ("territoryName",out territoryToAttackName);
					if (territoryToAttackName != null) {
						string fromTerritoryName = (string)territoryToAttackName;
						object amountObject = null;
						data.TryGetValue ("amount", out amountObject);
						if (amountObject != null) {
							int amount = (int)amountObject;
							foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
								// Placement fires at or above numberToPlace, whereas reinforcement
								// below needs strictly more.
								if (eventBrief.trigger == BriefEvent.placeOnTerritory && eventBrief.territory.name == fromTerritoryName && amount >= eventBrief.numberToPlace) {
									if (eventBrief.ignoreAIPlayer && player != null && !player.isHuman) {
										continue;
									}

									if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
										briefsToExecute.Add (eventBrief);
									} else {
										//if this brief is failing because of multiple prereqs we want to track it to
										//check if the prereq turns true on another call.
										briefsWithPrereqs.Add(eventBrief);	
									}
								}
							}
						}
					}
					break;

				case BriefEvent.reinforceTerritory:
					territoryToAttackName = null;
					data.TryGetValue ("territoryName",out territoryToAttackName);
					if (territoryToAttackName != null) {
						string fromTerritoryName = (string)territoryToAttackName;
						object amountObject = null;
						data.TryGetValue ("amount", out amountObject);
						if (amountObject != null) {
							int amount = (int)amountObject;
							foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
								if (eventBrief.trigger == BriefEvent.reinforceTerritory && eventBrief.territory.name == fromTerritoryName && amount > eventBrief.numberToPlace) {
									if (eventBrief.ignoreAIPlayer && player != null && !player.isHuman) {
										continue;
									}

									if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
										briefsToExecute.Add (eventBrief);
									} else {
										//if this brief is failing because of multiple prereqs we want to track it to
										//check if the prereq turns true on another call.
										briefsWithPrereqs.Add(eventBrief);	
									}
								}
							}
						}
					}
					break;

				case BriefEvent.numberOfTurns:
					object numberOfTurns = null;
					data.TryGetValue ("numberOfTurns",out numberOfTurns);
					if (numberOfTurns != null) {
						int numberOfTurnsInt = (int)numberOfTurns;
						foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
							if (eventBrief.trigger == BriefEvent.numberOfTurns && numberOfTurnsInt >= eventBrief.numberOfTurns) {
								if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
									briefsToExecute.Add (eventBrief);
								} else {
									//if this brief is failing because of multiple prereqs we want to track it to
									//check if the prereq turns true on another call.
									briefsWithPrereqs.Add(eventBrief);	
								}
							}
						}
					}
					break;

				case BriefEvent.onVictory:
					foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
						if (eventBrief.trigger == BriefEvent.onVictory) {
							if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
								briefsToExecute.Add (eventBrief);
							} else {
								//if this brief is failing because of multiple prereqs we want to track it to
								//check if the prereq turns true on another call.
								briefsWithPrereqs.Add(eventBrief);	
							}
						}
					}

					// The loop finds the current scene in campaignGames and adds one, giving the
					// next level's index; a scene that is not found ends up at 0.
					int episodeIndex = -1;

					for (int i = 0; i < ApplicationManager.instance.marketWindow.campaignGames.Count; i++) {
						if (ApplicationManager.instance.marketWindow.campaignGames [i].itemId == Application.loadedLevelName) {
							episodeIndex = i;
							break;
						}
					}
					episodeIndex++;



					// This scene name forces index 3, the lowest index the unlock check below
					// accepts.
					if (Application.loadedLevelName == "E1L1") {
						episodeIndex = 3;
					}

					if (episodeIndex >= 3 && episodeIndex < ApplicationManager.instance.marketWindow.campaignGames.Count) {
						
						//dont do call if we have already unlocked this campaign level
						if (episodeIndex > PlayerPrefs.GetInt ("AvailableCampaignIndex")) {
							
							PlayerPrefs.SetInt ("AvailableCampaignIndex", episodeIndex);

							Dictionary<string,object> transactionData = new Dictionary<string, object>();
							transactionData.Add("campaignIndex", episodeIndex);
							TransactionManager.instance.addTransaction("setUserCampaignIndex", transactionData);

							Dictionary<string,object> parameters = new Dictionary<string, object>();
							parameters.Add("Level Number", episodeIndex);
							Analytics.CustomEvent("Max Campaign Level", parameters);
						}
					}

					Dictionary<string,object> victoryParameters = new Dictionary<string, object>();
					victoryParameters.Add("Game Length", Time.time - GameManager.instance.campaignGameStartTime);
					victoryParameters.Add("Number Of Turns", GameManager.instance.numberOfTurns);
					victoryParameters.Add("Player Victorious", "true");
					if (!sentEndOfRoundTracking) {
						Analytics.CustomEvent("Campaign Game End - " + SceneManager.GetActiveScene().name, victoryParameters);
						sentEndOfRoundTracking = true;
					}
					break;

				case BriefEvent.onDefeat:
					foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
						if (eventBrief.trigger == BriefEvent.onDefeat) {
							if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
								briefsToExecute.Add (eventBrief);
							} else {
								//if this brief is failing because of multiple prereqs we want to track it to
								//check if the prereq turns true on another call.
								briefsWithPrereqs.Add(eventBrief);	
							}
						}
					}
					Dictionary<string,object> defeatParameters = new Dictionary<string, object>();
					defeatParameters.Add("Game Length", Time.time - GameManager.instance.campaignGameStartTime);
					defeatParameters.Add("Number Of Turns", GameManager.instance.numberOfTurns);
					defeatParameters.Add("Player Victorious", "false");
					if (!sentEndOfRoundTracking) {
						Analytics.CustomEvent("Campaign Game End - " + SceneManager.GetActiveScene().name, defeatParameters);
						sentEndOfRoundTracking = true;
					}
					break;

				case BriefEvent.onLevelLoad:

					foreach (EventDrivenBrief eventBrief in eventDrivenActions) {
						if (eventBrief.trigger == BriefEvent.onLevelLoad) {

							object onlyExecuteFirstActionObject = null;
							data.TryGetValue ("activateBrief", out onlyExecuteFirstActionObject);
							// When "activateBrief" is absent the full brief runs; an explicit
							// false adds the init step but does not start the brief.
							bool onlyExecuteFirstAction = true; //true by default, only execute first brief action initially
		
							if (onlyExecuteFirstActionObject != null) {
								onlyExecuteFirstAction = (bool)onlyExecuteFirstActionObject;
							}

							//always add brief event as first when the brief doesn't have a brief returned so it actually loads the level
							BriefAction loadLevelAction = new BriefAction ();
							loadLevelAction.action = ActionType.initCurrentLevel;
							// Inserted every time the level-load event fires, so each repeat adds
							// one more initCurrentLevel step to the front of the brief.
							eventBrief.briefActions.Insert (0, loadLevelAction);

							//only execute the rest of the actions if its OK to
							if (onlyExecuteFirstAction) {
								if (checkPrereqs (eventBrief.prereqs, eventBrief)) {
									briefsToExecute.Add (eventBrief);
								} else {
									//if this brief is failing because of multiple prereqs we want to track it to
									//check if the prereq turns true on another call.
									briefsWithPrereqs.Add(eventBrief);	
								}
								if (UIManager.instance != null && UIManager.instance.hudAttributes != null) {
									UIManager.instance.hudAttributes.gameObject.SetActive (false);
								}
							}
						}
					}

					break;

				default:
					break;
				}

				//see if this completion means briefs with multiple prereqs are completed
				if (briefsWithPrereqs != null && briefsWithPrereqs.Count > 0) {
					// After each event, every waiting brief is taken out of eventDrivenActions and
					// checked again. After a RemoveAt the index steps back, so the brief that moves
					// into its place is checked too.
					for (int i = 0; i < briefsWithPrereqs.Count; i++) {
						EventDrivenBrief brief = briefsWithPrereqs [i];
						//remove this from event brief list so it doesn't trigger twice unless its recurring
						eventDrivenActions.Remove (brief);

						if (checkPrereqs (brief.prereqs, brief)) {
							briefsToExecute.Add (brief);

							// A repeatable brief that passes goes back into eventDrivenActions but
							// stays in the waiting list.
							if (brief.onlyExecuteOnce) {
								briefsWithPrereqs.RemoveAt (i--);
							} else {
								//put it back if it can happen multiple times
								eventDrivenActions.Add (brief);
							}
						} else if (brief.removeIfFailPrereq) {
							//this brief said it shouldnt run if a prereq fails, remove it from tracking
							briefsWithPrereqs.RemoveAt (i--);
						}
					}
				}


				foreach(EventDrivenBrief brief in briefsToExecute){
					StartCoroutine(executeBrief(brief));
				}
			}
		}
	}

	public void enableHudIfNoBrief(){
		StartCoroutine (enableHud ());
	}

	//sometimes we dont need anything at this position so make sure user isnt stuck
	//a brief might have finished where the first brief action didnt contain anything
	private IEnumerator enableHud(){
		//if a brief is going to happen it will happen next frame, if not then HUD needs to show
		yield return new WaitForSeconds(1);
		if (currentBrief == null || string.IsNullOrEmpty (currentBrief.briefName)) {
			UIManager.instance.gameHud.gameObject.SetActive (true);
		}
	}

	//checks to see if any of the prereqs pass
	private bool checkPrereqs(List<Prereq> prereqs, EventDrivenBrief brief,bool skipNumberOfTurnsPrereq = false){
		bool foundAllPrereqs = false;
		foreach (Prereq prereq in prereqs) {

			//if this is a number of turns brief from another prereq being completed we want to skip it the second time
			if(prereq.type == PrereqType.numberOfTurns && prereq.whenOtherPrereqsAreMet && !skipNumberOfTurnsPrereq && checkPrereqs(prereqs,brief,true)){
				//dont trigger when this starts next time or if this has been triggered already
				if (brief.turnNumberWhenTriggered < 1) {
					brief.turnNumberWhenTriggered = GameManager.instance.numberOfTurns;
				}
			}

			if (prereqCheck (prereq, brief)) {
				foundAllPrereqs = true;
				//if we're looking for just one of the prereqs to succeed get out of loop
				if(brief.OR){ 
					break;
				}
			} else {
				foundAllPrereqs = false;
				//if we need ALL prereqs to pass get out of the loop, unless this is the number of turns check being skipped
				if(!brief.OR && !(prereq.type == PrereqType.numberOfTurns && skipNumberOfTurnsPrereq)){
					break;
				}
			}

			//if we're skipping the number of turns check then force it to be true
			if(prereq.type == PrereqType.numberOfTurns && skipNumberOfTurnsPrereq){
				foundAllPrereqs = true;
			}
		}

		//make sure that this returns true if there are no prereqs. null = no prereqs which is fine
		if (prereqs == null || prereqs.Count < 1) {
			foundAllPrereqs = true;
		}

		return foundAllPrereqs;
	}

	//this can only pass one prereq at a time, they should be chained together...e.g if all prereqs must pass 
	//this just passes in one at a times
	private bool prereqCheck(Prereq prereq, EventDrivenBrief brief){
		Player player = null;
		// Negative player numbers mean the neutral player in a campaign and no player otherwise;
		// indexes past the end also give no player, so ownership prereqs fail.
		if(prereq.playerNumber < 0){
			//if this is the campaign level this is the neutral player
			if(CampaignLevelManager.instance != null){
				player = GameManager.instance.neutralPlayer;
			}
		} else if(prereq.playerNumber < GameManager.instance.immutablePlayers.Count){
			player = GameManager.instance.immutablePlayers[prereq.playerNumber];
		}

		bool isValid = false;
		switch (prereq.type) {
		case PrereqType.controlTerritory:

			if(player !=null && prereq.territory.currentOwner == player){
				isValid = true;
			}
			break;

		case PrereqType.controlContinent:
			if(player != null){
				foreach (TerritoryManager.ContinentData continent in TerritoryManager.instance.continents) {
					if (continent.name == prereq.continent.name) {
						int numberOfOwnedTerritories = 0;
						foreach(TerritoryManager.TerritoryData currentTerritory in continent.territories){
							if(currentTerritory.territory.currentOwner == player){
								numberOfOwnedTerritories++;
							}
						}
						// Share of the continent's territories the player owns, compared with
						// controlPercentage; for example, 3 of 4 gives 0.75.
						float percentage = (float)numberOfOwnedTerritories/(float)continent.territories.Length;
						if(percentage >= prereq.controlPercentage){
							isValid = true;
						}
						break;
					}
				}	
			}

			break;

		case PrereqType.numberOfTurns:
				//effect is triggered when ANOTHER prereq passes, then a count is starts for this one
				if(prereq.whenOtherPrereqsAreMet){
					// Counts turns since the other prereqs were met. For example, triggered on
					// turn 5 with a requirement of 3, this passes from turn 8.
					if(GameManager.instance.numberOfTurns - brief.turnNumberWhenTriggered >= prereq.numberOfTurns){
						isValid = true;
					}
				} else if(GameManager.instance.numberOfTurns >= prereq.numberOfTurns){
				isValid = true;
			}
			break;

		case PrereqType.playerOwnsExactly:
			if(TerritoryManager.instance.getNumberOfTerritoriesOwnedByPlayer(prereq.playerNumber) == prereq.numberOfControlledTerritories){
				isValid = true;
			}
			break;

		case PrereqType.playerOwnsLessThan:
			if(TerritoryManager.instance.getNumberOfTerritoriesOwnedByPlayer(prereq.playerNumber) < prereq.numberOfControlledTerritories){
				isValid = true;
			}
			break;

		case PrereqType.playerOwnsMoreThan:
			if(TerritoryManager.instance.getNumberOfTerritoriesOwnedByPlayer(prereq.playerNumber) > prereq.numberOfControlledTerritories){
				isValid = true;
			}
			break;

		case PrereqType.boolEquals:
			if(namedBoolValues.ContainsKey(prereq.namedValue) && namedBoolValues[prereq.namedValue] == prereq.boolValue){
				isValid = true;
			}
			break;

		case PrereqType.valueEquals:
			if(namedNumberValues.ContainsKey(prereq.namedValue) && namedNumberValues[prereq.namedValue] == prereq.numberValue){
				isValid = true;
			}
			break;
		
		case PrereqType.valueGreaterThan:
			if(namedNumberValues.ContainsKey(prereq.namedValue) && namedNumberValues[prereq.namedValue] > prereq.numberValue){
				isValid = true;
			}
			break;

		case PrereqType.valueLessThan:
			if(namedNumberValues.ContainsKey(prereq.namedValue) && namedNumberValues[prereq.namedValue] < prereq.numberValue){
				isValid = true;
			}
			break;
		}
		return isValid;
	}



	/// <summary>
	/// Keeps AND and OR exclusive in the inspector: a brief with neither set and more than one
	/// prereq becomes AND, and previousAND carries over from one brief to the next in list order.
	/// </summary>
	void OnValidate ()
	{

		//a simple OR is composed of one prereq being true. If NO and no And or Or we want to make sure it slides over to an And BECAUSE the last one was
		//probably an AND...

		//only show AND prereqs when the previous one was an also (>1 prereq)
		//if neither and or or is true...it broke..keep or true
		foreach(EventDrivenBrief eventBrief in eventDrivenActions){

			if(!eventBrief.AND && !eventBrief.OR){
				if(eventBrief.prereqs.Count > 1){
					eventBrief.AND = true;
					previousAND = true;
				}
			} else {
				//if the previous one was an AND it can only be another AND now
				if(previousAND){
					if(eventBrief.OR){
						eventBrief.AND = false;
						previousAND = false;
					}
				} else if(eventBrief.AND){
					previousAND = true;
					eventBrief.OR = false;
				} else if(eventBrief.OR){
					eventBrief.AND = false;
					previousAND = false;
				}
			}
		}
	}
		
}
