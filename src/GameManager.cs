using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using System;
using Parse;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;


public partial class GameManager : MonoBehaviour
{
	//the gamemanager determines what the game is being played on (computer, mobile device, multiplayer/single player, AI positioning, map and other game modes) 
	public RotateAroundObject cameraRig;
	public static GameManager instance{ get; private set; }
	public Player playerPrefab;
	private int currentPlayerIndex;
	public List<Player> players{ get; private set; } //each player in the game
	public List<Player> immutablePlayers{ get; private set; } //unlike players, contains all players that join a game initialy, and does not remove them once the players are defeated
	public int numberOfBots{ get; set; }
	public Player currentPlayersTurn{ get; set; }
	public GameMode currentMode{ get; set; } 
	private Queue<Territory> territoryQueue; // queue of territories for attack
	private Territory attackOrigin;
	public bool isEnqueuingTerritories{ get; private set; }
	public int attackRange{ get; private set; }
	public MapState currentMapState{ get; set; }
	public bool awardCard;
	private Button nextStageButton;
	private long seed;
	private long actionIdMember;
	public int numberOfTurns;
	public bool checkForDefeatEnabled{ get; set; }
	public float campaignGameStartTime { get; set;}
	private bool isCampaignGame;
	private int numberOfArmiesPlacedThisTurn;
	public Player neutralPlayer { get; set; }
	public float botActionTimeScale;
	public bool executingPlayerActions{ get; set; }
	private bool nextStageMutex; //prevents premature transition to next phase
	private Player previousPlayer;
	public float skipDelay;
	public NextStageButtonState nextStageButtonState;

	private bool initialized;

	public PlayerConfiguration neutralPlayerConfiguration;
	private bool firstHumanPlayer;

	private bool showedAdThisGame;

	public float botTurnTime = 0.3f;


	//MonoBehaviour methods
	void Awake ()
	{
		//destroy any other instances.
		if (instance != null && instance != this) {
			Destroy (this.gameObject);
		} else {
			instance = this;
			players = new List<Player> ();
			immutablePlayers = new List<Player> ();
			currentMode = GameMode.preGame;
			checkForDefeatEnabled = true;
		}

	}

	void Start ()
	{
		territoryQueue = new Queue<Territory> ();

		if (currentMode == GameMode.preGame) {
			setStatusMessage ("Press New Game to begin");
		}
	}



	//when creating an offline game get a list of all players who aren't the logged in user
	public List<Player> outsidePlayers {
		get {
			List<Player> returnList = new List<Player> ();
			foreach (Player player in players) {
				if (ParseUser.CurrentUser == null || player.objectId != ParseUser.CurrentUser.ObjectId) {
					returnList.Add (player);
				}
			}
			return returnList;
		}
	}



	//increments the round to the next stage
	//order : placemen->attack->reinforce->placement
	public void goToNextStage ()
	{
		if (instance != null) {
			StartCoroutine (goToNextStageEnumerator ());

		}
	}

	//this method is async and synchronized, and mutex prevents it from be called excessively
	private IEnumerator goToNextStageEnumerator ()
	{
		// Waits until any transition already running has finished, so two calls can't advance the
		// game two phases at once.
		while (nextStageMutex) {
			yield return 0;
		}
		nextStageMutex = true;

		cameraRig.fud.hideFUD(false);


		ApplicationManager.instance.cameraRig.resetPreZoomDistance (ApplicationManager.instance.cameraRig.orbitTarget.defaultDistance);

		// While waiting for a remote player, and after the game ends, the button has no effect, so
		// stages can't be skipped.
		if (currentMode != GameMode.awaitingRemote && currentMode != GameMode.postGame) { //prevents button from spamming throu stages if at end or post
			if (currentMode == GameMode.preGame && (players == null || players.Count <= 0)) {
				showNewGameMenu ();
			} else if (currentMode == GameMode.preGame) {
				currentMode = GameMode.placement;
				UIManager.instance.hudAttributes.showCenterMessage (gameModeFriendlyString (currentMode), 2f);

				setStatusMessage (gameModeFriendlyString (currentMode));

				currentPlayersTurn.phaseComplete = false;
				currentPlayersTurn.executePlacementPhase ();
				// The coroutine holds the mutex until the player reports that the phase is
				// complete, so any further goToNextStage calls wait in line behind it.
				while (currentPlayersTurn.phaseComplete == false) {
					yield return 0;
				}
			} else if (currentMode == GameMode.placement && currentPlayersTurn.placeableArmies > 0) {
				setStatusMessage ("Must place all Fighters before advancing");
			} else if (currentMode == GameMode.placement) {
				//must have 4 or less cards to advance


				if (currentPlayersTurn.cards.Count > 4) {
					setStatusMessage (gameModeFriendlyString (currentMode));
				} else {
					currentMode = GameMode.attack;

					if (currentPlayersTurn.isHuman && currentPlayersTurn.GetType () != typeof(RemotePlayer)) {
						TutorialManager.instance.showTutorial ("attack", false);
					}

					//hide cards
					CardManager.instance.setCardsVisible (false, null);

					if (currentPlayersTurn.GetType () != typeof(RemotePlayer)) {
						//set Status message
						setStatusMessage (gameModeFriendlyString (currentMode));
						UIManager.instance.hudAttributes.showCenterMessage (gameModeFriendlyString (currentMode), 2f);
						UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (true);
					}

					currentPlayersTurn.phaseComplete = false;
					currentPlayersTurn.executeAttackPhase ();
					//wait to for current player to inform that attack phase is complete again
					while (currentPlayersTurn.phaseComplete == false) {
						yield return 0;
					}
				}
			} else if (currentMode == GameMode.attack) {
				currentMode = GameMode.reinforce;

				if (currentPlayersTurn.isHuman && currentPlayersTurn.GetType () != typeof(RemotePlayer)) {
					TutorialManager.instance.showTutorial ("reinforce", false);
				}


				if (currentPlayersTurn.GetType () != typeof(RemotePlayer)) {
					setStatusMessage (gameModeFriendlyString (currentMode));

					UIManager.instance.hudAttributes.showCenterMessage (gameModeFriendlyString (currentMode), 2f);
				}

				currentPlayersTurn.phaseComplete = false;
				currentPlayersTurn.executeReinforcementPhase ();
				while (currentPlayersTurn.phaseComplete == false) {
					yield return 0;
				}
			} else if (currentMode == GameMode.reinforce && !CardManager.instance.reinforceCardExecution) {

				if (awardCard) {
					currentPlayersTurn.awardCard ();
					awardCard = false;

					if (currentPlayersTurn.GetType () != typeof(RemotePlayer) && currentPlayersTurn.isHuman) {
						UIManager.instance.hudAttributes.hideCenterMessage ();

						setStatusMessage ("Reinforcement Card");


						//next stage will pop up again as soon as message animation is done
						UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (false);
						// The next-stage button stays hidden for 2.8 s while the card message
						// animates.
						yield return new WaitForSeconds (2.8f);
						UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (true);


					}
				}

				//hide cards
				CardManager.instance.setCardsVisible (false, null);
				//disable fud
				cameraRig.fud.didUtilizeReinforce=false;
				// setupNextPlayersTurn switches currentPlayersTurn, so every check below refers to
				// the incoming player.
				setupNextPlayersTurn ();

				if (currentPlayersTurn.GetType () == typeof(RemotePlayer)) {
					currentMode = GameMode.awaitingRemote;

					if (currentMapState != null) {
						currentMapState.playersTurn = currentPlayerIndex;
					}

					UIManager.instance.hudAttributes.submitTurnLoader.gameObject.SetActive (true);
					UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (false);

					//show advertisements
					if (AdvertisementManager.instance != null && !showedAdThisGame) {
						showedAdThisGame = true;
						AdvertisementManager.instance.showAd (2f);
					}

				}

				numberOfArmiesPlacedThisTurn=0;

				//give time for action to finish animating before going into to AI's turn
				if (previousPlayer.isHuman && !currentPlayersTurn.isHuman) {

					float timeTowait;
					if (currentPlayersTurn != neutralPlayer) {
						timeTowait = skipDelay;
					} else {
						timeTowait = 0;
					}

					float startTime = Time.time;
					// Waits before an AI turn that follows a human turn, but only while animation
					// is enabled. The neutral player gets no delay.
					while (Time.time < startTime + timeTowait && FighterManager.instance.animationEnabled) {
						yield return 0;
					}

				}

				currentPlayersTurn.executePlacementPhase ();

			} 

			//update mapstate

			if (this.currentMapState != null && !this.currentMapState.isOnlineGame) {
				this.currentMapState.currentGameMode = this.currentMode.ToString ();
				this.currentMapState.playersTurn = this.getPlayerIndex (currentPlayersTurn);
			}
		}

		nextStageMutex = false;

	}

	private void setupNextPlayersTurn(){
		bool completedROund = false;
		//switch to next player
		currentPlayerIndex++;
		// Wrapping back to index 0 marks a full round. Offline games count rounds locally, and the
		// expiry time is pushed 72 h ahead.
		if (currentPlayerIndex >= players.Count) {
			currentPlayerIndex = 0; //set it back to first player
			completedROund = true;

			//update round that game is on
			if (!currentMapState.isOnlineGame) {
				// currentMapState must not be null here, because it is dereferenced without a
				// check.
				currentMapState.round++;
			}

			// 72 h from now, converted to Unix time.
			TimeSpan gameLiveExpire = new TimeSpan (72, 0, 0);
			currentMapState.expireTime = ((DateTime.Now + gameLiveExpire).toUnixTime ());
		} 
		//reset if player used a reinforceCard this turn
		CardManager.instance.hasUsedPowerCardThisTurn = false;

		previousPlayer = currentPlayersTurn;
		//change players
		if (currentPlayerIndex < players.Count) {
			currentPlayersTurn = players [currentPlayerIndex];
		}

		// The placement bonus is added to any armies left over, not used in place of them.
		currentPlayersTurn.placeableArmies += TerritoryManager.instance.calculatePlayerPlacementBonus (currentPlayersTurn);
		currentMode = GameMode.placement;

		if(CampaignLevelManager.instance==null || currentPlayersTurn != neutralPlayer){
			setStatusMessage (currentPlayersTurn.placeableArmies + " fighters to place");
			UIManager.instance.hudAttributes.showCenterMessage ("Placement Mode", 2f);
		}



		//submit this data to the server for the current round
		if (currentPlayersTurn.isHuman && currentMapState != null && currentMapState.isOnlineGame) {
			PlayerActionManager.instance.submitQueueToServer ();
			seed = 0;
		} else {
			PlayerActionManager.instance.resetActionQueue (false);
			// The float upper bound loses precision, so actionIds are coarsely spaced, but they
			// stay well inside the range of a long.
			actionId = (long)UnityEngine.Random.Range (0, 5656565646464f);
			seed = 0;
		}

		if (completedROund) {
			numberOfTurns++;
			//post a notification to NotificationCenter 
			Dictionary<string, object> parameters = new Dictionary<string, object>();

			parameters.Add(BriefManager.EVENT_TYPE, BriefEvent.numberOfTurns);
			parameters.Add("numberOfTurns", numberOfTurns);
			NotificationCenter.DefaultCenter.PostNotification(this, BriefManager.BRIEF_EVENT, parameters);

			NotificationCenter.DefaultCenter.PostNotification (this, Constants.ON_FULL_TURN_COMPLETE);
		}

		currentPlayersTurn.setUpPlayerTurn ();


	}


	public void addPlayer (PlayerConfiguration configuration)
	{
		Player newPlayer;
		//instantiate a new player from prefa
		if (configuration.isHuman) {
			newPlayer = Instantiate (playerPrefab);
		} else {
			newPlayer = PlayerActionManager.instance.instantiateAIPlayer ();
		}

		//call apply player configuration om person and sotre them in players array.
		newPlayer.applyPlayerConfiguration (configuration);
		players.Add (newPlayer);
	}

	private void resetPlayers(){
		if (players != null && players.Count > 0) {
			foreach (Player player in players) {
				if (player != null) {
					player.resetPlayer ();
				}
			}
		}
	}

	//human readable format of gamemode enum
	public string gameModeFriendlyString (GameMode mode)
	{
		string result=string.Empty;

		switch (mode) {
		case GameMode.placement:
			// Too many cards: the result asks for the trade.
			if (currentPlayersTurn.cards.Count > 4) {
				result = "Must Trade in card set";
			} else if (currentPlayersTurn.placeableArmies > 0) {
				result = currentPlayersTurn.placeableArmies + " fighters to place";
			} else {
				result = "Placement Mode";
			}
			break;
		case GameMode.attack:
			result = "Attack Mode";
			break;
		case GameMode.reinforce:
			result = "Reinforcement Mode";
			break;
		case GameMode.preGame:
			break;
		case GameMode.postGame:
			break;
		case GameMode.awaitingRemote:
			break;
		}
		return result;
	}


	private void showNewGameMenu ()
	{	
		UIManager.instance.showingMenu = true;
		UIManager.instance.showNewGameMenu ();
	}

	public void startBrief(List<Player> newPlayers,string levelName, bool onlineGame=false){
		ApplicationManager.instance.persistantData.players = newPlayers;
		ApplicationManager.instance.persistantData.isNewGame = true;
		ApplicationManager.instance.persistantData.isOnlineGame =onlineGame;
		ApplicationManager.instance.persistantData.currentGames = ApplicationManager.instance.onlineGames;

		initialized = false;
		//remove players
		deletePlayers();

		if(levelName!=Application.loadedLevelName){
			ApplicationManager.instance.loadLevel(levelName);
		}else{

			//check brief manager instance
			if (BriefManager.instance != null) {
				
				if(UIManager.instance.gameHud!=null){
					UIManager.instance.gameHud.gameObject.SetActive (false);
				}

				initGame (ApplicationManager.instance.persistantData.players, ApplicationManager.instance.persistantData.isOnlineGame, CampaignLevelManager.instance != null,null); 
				BriefManager.instance.gameObject.SetActive (true);

			} else {
				//no brief so show menu

				if(UIManager.instance!=null){
					UIManager.instance.gameHud.gameObject.SetActive (true);
				}

				initGame (ApplicationManager.instance.persistantData.players, ApplicationManager.instance.persistantData.isOnlineGame); 
			}

			//close newGame menues if neccesary
			if(ApplicationManager.instance.marketWindow.visible){
				UIManager.instance.toggleMenu ();
			} 



		}



	}

	//starts a new game
	public void initGame (List<Player> newPlayers, bool onlineGame = false, bool campaignGame = false,MapState mapState=null)
	{
		//do not init if it al ready called
		if(initialized){
			return;
		}

		if(ApplicationManager.instance== null || PlayerActionManager.instance == null){
			return;
		}



		PlayerActionManager.instance.resetActionQueue ();
		currentMode = GameMode.preGame;

		numberOfTurns = 0;

		//ensure clear animation isnt playing

		ApplicationManager.instance.cameraRig.stopVictoryCamera();
		Time.timeScale = 1f;

		//hide menu button (if present)
		if (UIManager.instance != null) {
			UIManager.instance.hudAttributes.clearMessageBox ();
			UIManager.instance.hudAttributes.messageButton.gameObject.SetActive (false);

			if (UIManager.instance.hudAttributes.nextStageButton != null) {
				UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (true);
			}

			if (UIManager.instance.hudAttributes.cardsButton != null) {
				UIManager.instance.hudAttributes.cardsButton.gameObject.SetActive (true);
			}

			if (UIManager.instance.hudAttributes.helpButton != null) {
				UIManager.instance.hudAttributes.helpButton.gameObject.SetActive (true);
			}

		}

		//re-enable fast switch
		if (FastSwitch.instance != null) {
			FastSwitch.instance.enableButton ();
		}

		//Clear all cards form decks
		if (CardManager.instance != null) {
			CardManager.instance.Start ();
		}


		// Clears the players of any previous game before this one sets up the list. deletePlayers
		// also destroys neutralPlayer, which is recreated just below for non-campaign games.
		deletePlayers ();

		awardCard = false;

		if(!campaignGame){
			neutralPlayer = PlayerActionManager.instance.instantiateAIPlayer ();
			neutralPlayer.applyPlayerConfiguration (neutralPlayerConfiguration);
		}

		//reset Territories
		TerritoryManager.instance.resetTerritoryArmies ();

		ResourceManager.instance.loadedMap = Application.loadedLevelName;


		isCampaignGame = campaignGame;

		//if campaign generate player and computer  players according to campaign level manager
		if (isCampaignGame) {
			Analytics.CustomEvent ("Campaign Game Start - " + SceneManager.GetActiveScene ().name);
			campaignGameStartTime = Time.time;
			players = new List<Player> ();
			players.Add (Instantiate (playerPrefab));
			players [0].applyPlayerConfiguration (CampaignLevelManager.instance.playerConfiguration);

			foreach (PlayerConfiguration configuration in CampaignLevelManager.instance.enemyConfigurations) {

				AIPlayer AIplayer = PlayerActionManager.instance.instantiateAIPlayer (configuration.aiType);
				AIplayer.applyPlayerConfiguration (configuration);
				players.Add (AIplayer);
			}
		} else {
			//initialize the players list and create a world based on playermanager
			players = newPlayers;
			UIManager.instance.showingMenu = false;

			//Analytics
			Dictionary<string,object> segmentation = new Dictionary<string,object>{{"Level",Application.loadedLevelName},{"Online Game",onlineGame},{"Number of Players",players.Count}};

			Analytics.CustomEvent ("Custom Game Start",segmentation);
		}

		if (players != null && players.Count > 0) {
			currentPlayersTurn = players [0];
		}

		//create an immutable player list
		immutablePlayers = new List<Player> (players);

		// The new actionId gives offline dice a fresh seed.
		actionId = (long)UnityEngine.Random.Range (0, 5656565646464f);

		//if this is a campaign game and territories have no default owner assign them to a neutral player
		int territoriesWithoutDefaultOwner = 0;
		// Territories with defaultOwner -1 need a neutral owner in campaigns. The neutral player
		// is added only if one doesn't already exist.
		if (campaignGame) {
			//count the number of territories without a default owner.
			foreach (TerritoryManager.ContinentData continent in TerritoryManager.instance.continents) {
				foreach (TerritoryManager.TerritoryData territory in continent.territories) {
					if (territory.defaultOwner == -1) {
						territoriesWithoutDefaultOwner++;
					}
				}
			}


			if (territoriesWithoutDefaultOwner > 0 && neutralPlayer == null) {
				neutralPlayer = PlayerActionManager.instance.instantiateAIPlayer (CampaignLevelManager.instance.neutralPlayerConfiguration.aiType);
				neutralPlayer.applyPlayerConfiguration (CampaignLevelManager.instance.neutralPlayerConfiguration);
				players.Add (neutralPlayer);
				immutablePlayers.Add (neutralPlayer);
			}

		}



		//for mapState purposes
		List<string> friendlyUserNames = new List<string> ();
		List<string> playerTypes = new List<string> ();
		List<int> playerColors = new List<int> ();
		List<int> playerShips = new List<int> ();
		List<string> lastActionedTerritory = new List<string> ();
		List<PlayerData> playerData = new List<PlayerData> ();


		firstHumanPlayer = true;
		//create Player Data and Set up orbiters
		foreach (Player current in players) {
			if (UIManager.instance == null) {
				return;
			}
			// Colour and faction are saved as indexes into UIManager's lists. An item missing from
			// the list gives -1, which loading treats as the neutral fallback.
			playerData.Add (new PlayerData (UIManager.instance.playerColors.IndexOf (current.playerColor), UIManager.instance.factions.IndexOf (current.playerColor.faction), current.playerColor.fighterSet.toUnserializedSet (), current.friendlyName, current.friendlyName, new List<int> (), 0, 0, 0));
			friendlyUserNames.Add (current.friendlyName);
			playerColors.Add (UIManager.instance.playerColors.IndexOf (current.playerColor));
			playerShips.Add (UIManager.instance.factions.IndexOf (current.playerColor.faction));

			// This runs inside the loop, but only the first matching human player is updated per
			// call, because of the firstHumanPlayer flag and the break.
			updateUserShips (onlineGame);

			if (current == neutralPlayer) {
				playerTypes.Add ("Neutral");
			} else {
				playerTypes.Add (current.GetType ().ToString ());
			}

			lastActionedTerritory.Add ("none");
		}


		if (onlineGame) {
			UIManager.instance.hudAttributes.messageButton.gameObject.SetActive (true);
			// The player at index 0 is assumed to be the local user in online games.
			players [0].friendlyName = UserManager.instance.loggedInUserName;

			//generate data for server transaction
			Dictionary<string,object> parameters = new Dictionary<string,object> { { "mapName", Application.loadedLevelName }, { "numberOfPlayers", players.Count } };

			if (FB.IsLoggedIn) {
				parameters.Add ("facebookId", AccessToken.CurrentAccessToken.UserId);
			}

			parameters.Add ("playerColors", playerColors);
			parameters.Add ("factions", playerShips);
			parameters.Add ("playerNames", friendlyUserNames);


			List<string> playerIds = new List<string> ();

			//create a list of playerIds to invite
			foreach (Player player in players) {
				if (!string.IsNullOrEmpty (player.objectId)) {
					playerIds.Add (player.objectId);
				} else if (!string.IsNullOrEmpty (player.faceBookId)) {
					playerIds.Add (UserManager.instance.getObjectIdFromFacebookId (player.faceBookId));
				}
			}


			List<string> ships = new List<string> ();

			ships.Add (PlayerPrefs.GetString ("userSmallShip"));
			ships.Add (PlayerPrefs.GetString ("userMediumShip"));
			ships.Add (PlayerPrefs.GetString ("userHeavyShip"));
			ships.Add (PlayerPrefs.GetString ("userFortress"));

			parameters.Add ("userShips", ships);


			parameters.Add ("userIds", playerIds);

			TransactionManager.instance.addTransaction ("requestNewMap", parameters, this.onNewMap);
			UIManager.instance.setStatusMessage ("Loading Battle Space");
		}else if(TerritoryManager.instance!=null){
			//set up playerData

			if (mapState == null) {
				mapState = new MapState ();

				//create unique ID
				string uID = string.Empty;
				// Keeps generating 10-character ids until one matches no saved online or offline
				// game.
				bool match = true;
				while (match) {
					match = false;
					uID = ApplicationManager.instance.randomString (10);
					foreach (MapState current in ApplicationManager.instance.onlineGames) {
						if (current.ObjectId == uID) {
							match = true;
						}
					}
					foreach (MapState current in ApplicationManager.instance.offlineGames) {
						if (current.ObjectId == uID) {
							match = true;
						}
					}

				}
				mapState.ObjectId = uID;
				mapState.saveToFile ();

				//map specific stuff

				mapState.isOnlineGame = false;
				mapState.isCampaignGame = isCampaignGame;

				if (OrbitConnectionManager.instance != null) {
					mapState.orbitOffset = UnityEngine.Random.Range (0, OrbitConnectionManager.instance.orbitConnections [0].orbiters [0].neighbors.Count);
				}
				mapState.players = playerData;
				mapState.immutablePlayers = playerData;
				mapState.mapName = Application.loadedLevelName;
				mapState.playerTypes = playerTypes;
				mapState.round = 0;
				mapState.playersTurn = 0;
				mapState.currentGameMode = currentMode.ToString ();
				mapState.lastActionedTerritory = lastActionedTerritory;
				TimeSpan gameLiveExpire = new TimeSpan (72, 0, 0);
				mapState.expireTime = ((DateTime.Now + gameLiveExpire).toUnixTime ());
				ApplicationManager.instance.addNewGame (mapState);
			}

			// Territories must be assigned before the placement bonus is calculated, because the
			// bonus depends on ownership.
			TerritoryManager.instance.assignPlayersToTerritories (immutablePlayers, null, true,CampaignLevelManager.instance!=null);
			currentPlayersTurn.placeableArmies += TerritoryManager.instance.calculatePlayerPlacementBonus (currentPlayersTurn);
			setStatusMessage ((currentPlayersTurn.placeableArmies) + " fighters to place");


			TerritoryManager.instance.updateMapState (mapState);

			if (OrbitConnectionManager.instance != null) {
				OrbitConnectionManager.instance.setOrbiterCurrentStep (0, mapState.orbitOffset);
				OrbitConnectionManager.instance.moveOrbiters (true);
			}

			//save
			mapState.saveToFile ();
			currentMapState = mapState;

		}

		//shows continents if hud is toggled off
		if (UIManager.instance != null) {
			// The HUD is turned on briefly so its button text can update, then put back to its
			// earlier visibility.
			bool activeState = UIManager.instance.gameHud.gameObject.activeSelf;
			UIManager.instance.gameHud.gameObject.SetActive (true);

			instance.nextStageButtonState = NextStageButtonState.nextStage;
			nextStageButton.typeOutText ("Next Stage");

			UIManager.instance.gameHud.gameObject.SetActive (activeState);
			UIManager.instance.hudAttributes.cardsButton.gameObject.SetActive (true);
			UIManager.instance.setHudColor ();

		}

		// Moves the game from preGame into placement for the first player.
		goToNextStage ();
		initialized = true;

		//hide loader

		if(!onlineGame){
			if(ApplicationManager.instance!=null){
				ApplicationManager.instance.loadingScreen.gameObject.SetActive (false);
			}

		}


		//load ad
		if (AdvertisementManager.instance != null &&!onlineGame) {
			AdvertisementManager.instance.showAd (0f);
		}

		if(!campaignGame && TutorialManager.instance!=null){
			TutorialManager.instance.showTutorial ("basics", false);
		}


		//stats
		if(ApplicationManager.instance!=null){
			ApplicationManager.instance.numberOfGamesPlayedLifetime++;
		}

		if(PersistantData.instance!=null){
			PersistantData.instance.numberOfGamesPlayedThisSession++;
		}

	}

	//loads a game from existing save
	public void loadGame (MapState mapState,bool initialize=false)
	{
		if (mapState != null && mapState.mapName != Application.loadedLevelName) { //load a new map
			//unit initialize
			initialized = false;


			ApplicationManager.instance.persistantData.isNewGame = false;
			ApplicationManager.instance.persistantData.mapState = mapState;
			ApplicationManager.instance.persistantData.currentGames = ApplicationManager.instance.onlineGames;
			ApplicationManager.instance.loadLevel (mapState.mapName);
		} else {
			List<PlayerData> mapStatePlayers = mapState.players;

			if(ApplicationManager.instance.marketWindow.visible){
				UIManager.instance.toggleMenu ();
			}

			// Loading a different map state forces a full reinit even if a game was already
			// initialized.
			if(currentMapState==null || currentMapState.ObjectId != mapState.ObjectId){
				initialized = false;
			}

			if(initialized && !initialize){
				UIManager.instance.gameHud.gameObject.SetActive (true);
				return;
			}


			//stop bot from taking action

			StopAllCoroutines ();
			// a stopped stage transition can no longer release its mutex
			nextStageMutex = false;

			ApplicationManager.instance.cameraRig.stopVictoryCamera();

			//hide any center messages from last game
			UIManager.instance.hudAttributes.clearMessageBox ();
			UIManager.instance.hudAttributes.messageButton.gameObject.SetActive (false);


			//delete any fighters from previous game
			FighterManager.instance.destroyAllFighterAnimations(false);

			Time.timeScale = 1;

			//re-enable fast switch
			FastSwitch.instance.enableButton ();

			//Clear all cards form decks
			CardManager.instance.Start ();

			//in case its enabled from last play
			UIManager.instance.showingMenu = false;
			UIManager.instance.newGameMenuPrefab.gameObject.SetActive (false);

			awardCard = false;

			deletePlayers ();

			//reset action queue
			PlayerActionManager.instance.resetActionQueue ();

			//get current round
			numberOfTurns = mapState.round;

			//restore turn buttons (if present
			if (UIManager.instance != null) {
				UIManager.instance.hudAttributes.helpButton.gameObject.SetActive (true);
				UIManager.instance.hudAttributes.cardsButton.gameObject.SetActive (true);
				UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (true);
			}

			//reset Territories
			TerritoryManager.instance.resetTerritoryArmies ();

			ResourceManager.instance.loadedMap = Application.loadedLevelName;

			resetPlayers ();
			//initialize the players list and create a world based on playermanager
			players = new List<Player> ();
			if (neutralPlayer == null && CampaignLevelManager.instance==null) {
				neutralPlayer = PlayerActionManager.instance.instantiateAIPlayer ();
				neutralPlayer.applyPlayerConfiguration (neutralPlayerConfiguration);
			}

			if (CampaignLevelManager.instance != null) {
				//the neutral player is the same across all campaign levels
				neutralPlayer = CampaignLevelManager.instance.neutralPlayer;
			}
			//create neutral plyaer even if we dont need it so MapState works.
			if (neutralPlayer == null) {
				neutralPlayer = PlayerActionManager.instance.instantiateAIPlayer ();
				neutralPlayer.applyPlayerConfiguration (neutralPlayerConfiguration);
			}

			if (neutralPlayer != null) {
				neutralPlayer.objectId = neutralPlayer.friendlyName;
			}


			players = new List<Player> ();

			for (int i = 0; i < mapState.players.Count; i++) {
				PlayerData current = mapState.players [i];


				//set colors and prepare new player configuration
				PlayerColor color = neutralPlayer.playerColor;
				// A negative colour or ship index falls back to the neutral player's settings.
				if (current.color >= 0) {
					color = UIManager.instance.playerColors [current.color];
				}

				Faction faction = neutralPlayerConfiguration.faction;
				if (current.ships >= 0) {
					faction = UIManager.instance.factions [current.ships];
				}

				string type = (mapState.playerTypes != null && i < mapState.playerTypes.Count) ? mapState.playerTypes [i] : string.Empty;

				PlayerConfiguration newPlayerConfig = new PlayerConfiguration (color, faction, 
					                                      true, true, current.playerName, current.userId, 
					                                      UserManager.instance.getFacebookIdFromObjectId (current.userId));


				Player newPlayer = createPlayerFromMapstate (newPlayerConfig, current.userId, type, mapState.isOnlineGame);


				color.customFighters = current.fighterSet;

				//only add the player if the player has a territory (Multiplayer players can be added by AI Players)
				int territoriesOwned = TerritoryManager.instance.getNumberOfTerritoriesOwnedByPlayer (i, mapState);

				//Do not add a player if one will be created in immutablePlayers
				if (mapState.isOnlineGame) {
					players.Add (newPlayer);
				} else if (territoriesOwned > 0) {
					players.Add (newPlayer);
				}

				if (mapState.isOnlineGame) {
					UserManager.instance.addRecentFriend (newPlayer);
				}

			}

			//build immutablePlayers
			immutablePlayers = new List<Player> ();
			for (int i = 0; i < mapState.immutablePlayers.Count; i++) {
				PlayerData current = mapState.immutablePlayers [i];


				//set colors and prepare new player configuration
				PlayerColor color = neutralPlayer.playerColor;
				if (current.color >= 0) {
					color = UIManager.instance.playerColors [current.color];
				}
				color.customFighters = current.fighterSet;//update fighter set

				updateUserShips (mapState.isOnlineGame);

				Faction faction = neutralPlayerConfiguration.faction;
				if (current.ships >= 0) {
					faction = UIManager.instance.factions [current.ships];
				}

				string type = (mapState.playerTypes != null && i < mapState.playerTypes.Count) ? mapState.playerTypes [i] : string.Empty;


				PlayerConfiguration newPlayerConfig = new PlayerConfiguration (color, faction, 
					                                      true, true, current.playerName, current.userId, 
					                                      UserManager.instance.getFacebookIdFromObjectId (current.userId));


				//determine if this player is already apart of players array


				int existingPlayerIndex = -1;
				// When ids repeat, the last match wins. Reusing the same object keeps players and
				// immutablePlayers in sync.
				for (int j = 0; j < players.Count; j++) {
					if (players [j].objectId == current.userId) {
						existingPlayerIndex = j;
					}

				}


				if (existingPlayerIndex >= 0) {
					immutablePlayers.Add (players [existingPlayerIndex]);
				} else {
					immutablePlayers.Add (createPlayerFromMapstate (newPlayerConfig, current.userId, type, mapState.isOnlineGame));
				}


			}

			if (mapState.isOnlineGame) {
				actionId = mapState.actionID;
				checkForDefeatEnabled = false;
				//restore turn from previous play
				if (PlayerPrefs.HasKey (mapState.ObjectId) && JsonConvert.DeserializeObject (PlayerPrefs.GetString (mapState.ObjectId)).GetType () == typeof(JArray)) {
					JArray previousSavedStateOfPlayerActions = (JArray)JsonConvert.DeserializeObject (PlayerPrefs.GetString (mapState.ObjectId));
					PlayerActionManager.instance.playerActions = previousSavedStateOfPlayerActions.ToObject<List<PlayerAction>> ();

					PlayerPrefs.DeleteKey(mapState.ObjectId);

				}
			}


			foreach (Player current in players) {
				current.cards.Clear ();
				if (mapState.reinforcementCards != null) {
					List<int> currentPlayersCards;
					mapState.reinforcementCards.TryGetValue (current.objectId, out currentPlayersCards);
					if (currentPlayersCards != null) {
						current.cards = new List<Card> ();
						foreach (int card in currentPlayersCards) {
							current.cards.Add (Instantiate (CardManager.instance.cardInstances [card]));
						}
					}
				}

			}



			// Offline games save the turn as an immutablePlayers index (getPlayerIndex), online games as a players index.
			currentPlayerIndex = mapState.isOnlineGame || mapState.playersTurn < 0 ? mapState.playersTurn : players.IndexOf (immutablePlayers [mapState.playersTurn]);
			currentMode = (GameMode)Enum.Parse (typeof(GameMode), mapState.currentGameMode);
			CardManager.instance.playedPowerCards = mapState.usedPowerCards;


			//initialize map based off mapstate
			FighterManager.instance.animationEnabled = false;

			foreach (KeyValuePair<string,int> entry in mapState.territoryToOwnerMap) {


				Territory territory = TerritoryManager.instance.getTerritoryByName (entry.Key);

				// Owner indices point into immutablePlayers, and a negative value means neutral.
				// An index outside the list leaves the owner unchanged.
				if (territory != null && entry.Value < immutablePlayers.Count) {
					if (entry.Value < 0) {
						territory.currentOwner = neutralPlayer;
					} else {
						territory.currentOwner = immutablePlayers [entry.Value];
					}

				}


				//only take place if it exist
				if (mapState.territoryArmyMap.ContainsKey (entry.Key)) {

					territory.setNumberOfArmies (mapState.territoryArmyMap [entry.Key]);
				}
			}


			FighterManager.instance.animationEnabled = true;



			currentMapState = mapState;
			isCampaignGame = mapState.isCampaignGame;


			// A negative index (the neutral player's turn) falls back to the neutral player.
			if (currentPlayerIndex >= 0 && currentPlayerIndex < players.Count) {
				currentPlayersTurn = players [currentPlayerIndex];
			} else {
				currentPlayersTurn = neutralPlayer;
			}

			//for loaded games to start up again if users were placeing armies.
			if (currentMode == GameMode.preGame) {
				goToNextStage ();
			}
				
			//check for remote player
			if (mapState.isOnlineGame) {
				//check if users turn

				if (ParseUser.CurrentUser != null) {
					// If it isn't the logged-in user's turn, the game waits for the remote player.
					if (mapState.players [currentPlayerIndex].userId != ParseUser.CurrentUser.ObjectId) {
						currentMode = GameMode.awaitingRemote;
						setStatusMessage (currentPlayersTurn.friendlyName + "'s turn");
						UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (false);
					} else {
						UIManager.instance.hudAttributes.messageButton.gameObject.SetActive (true);



						//place the users current not on the server move on the end of old moves
						List<Dictionary<int,List<PlayerAction>>>  allActions = mapState.previousActions;

						Dictionary<int,List<PlayerAction>> currentAction = new Dictionary<int, List<PlayerAction>> ();

						// Adds the local unsent actions as the newest entry, so that undoing and
						// replaying covers them too.
						currentAction.Add (currentPlayersTurn.playerIndex, PlayerActionManager.instance.playerActions);
						allActions.Add (currentAction);

						//start executing playeractions
						if (allActions != null && players.Count > 1) {
							//undo the actions starting from the latest
							for (int actionCounter = (allActions.Count - 1); actionCounter >= 0; actionCounter--) {

								foreach (KeyValuePair<int, List<PlayerAction>> entry in allActions [actionCounter]) {

									this.resetPreviousActions (entry.Value);

								}
							}

							//execute the previous moves with a coroutine

							StartCoroutine (executeRemotePlayerActions (mapState));


						} else {
							for (int i = 0; i < players.Count; i++) {
								this.checkForDefeat (players [i]);
							}
						}



					}
				}

				if (OrbitConnectionManager.instance != null) {
					OrbitConnectionManager.instance.setOrbiterCurrentStep (mapState.round, mapState.orbitOffset);
					OrbitConnectionManager.instance.moveOrbiters (true);
				}
			} else {

				if (OrbitConnectionManager.instance != null) {
					OrbitConnectionManager.instance.setOrbiterCurrentStep (mapState.round, mapState.orbitOffset);
					OrbitConnectionManager.instance.moveOrbiters (true);
				}
				//Update player placeable armies incase of a neutral player owning a lot of territories at game start
				instance.currentPlayersTurn.placeableArmies += TerritoryManager.instance.calculatePlayerPlacementBonus (instance.currentPlayersTurn);

				instance.nextStageButtonState = NextStageButtonState.nextStage;
				nextStageButton.setText ("Next Stage");
				nextStageButton.typeOutText ("Next Stage");
				//focus camera back on last touched territory
				if (mapState.playersTurn >= 0) {
					cameraRig.centerOnTerritory (TerritoryManager.instance.getTerritoryByName (mapState.lastActionedTerritory [mapState.playersTurn]));
				}

				// This overwrites the bonus added just above with the saved count.
				currentPlayersTurn.placeableArmies = mapState.placeableArmies;
				setStatusMessage (gameModeFriendlyString (currentMode));

				//awardcard method
				awardCard = mapState.awardCard;
				CardManager.instance.hasUsedPowerCardThisTurn = mapState.userPowerCardThisTurn;
			}

			//Always show next stage button
			bool hudState = UIManager.instance.gameHud.gameObject.activeSelf;

			UIManager.instance.gameHud.gameObject.SetActive (true);

			UIManager.instance.hudAttributes.cardsButton.gameObject.SetActive (true);
			UIManager.instance.setHudColor ();
			UIManager.instance.gameHud.gameObject.SetActive (hudState);

			//if its a campaign game

			if (mapState.isCampaignGame && BriefManager.instance != null) {
				BriefManager.instance.namedBoolValues = mapState.namedBoolValues;
				BriefManager.instance.namedNumberValues = mapState.namedNumberValues;

				if (mapState.destroyedObjects!=null && mapState.destroyedObjects.Count > 0) {
					foreach (string gameObjectName in mapState.destroyedObjects) {
						Destroy (GameObject.Find (gameObjectName));
					}
				}

				if (mapState.activeGameObjects!=null && mapState.activeGameObjects.Count > 0) {
					foreach (KeyValuePair<string,bool> entry in mapState.activeGameObjects) {

						GameObject go = GameObject.Find (entry.Key);

						if (go != null) {
							go.SetActive (entry.Value);
						}
					}
				}

				List<EventDrivenBrief> triggerableBreifs = new List<EventDrivenBrief> ();

				foreach (EventDrivenBrief brief in BriefManager.instance.eventDrivenActions) {

					if (!mapState.completedBriefs.Contains (brief.briefName)) {
						triggerableBreifs.Add (brief);
					}
				}

				BriefManager.instance.eventDrivenActions = triggerableBreifs;

				if (BriefManager.instance.currentBrief == null) {
					BriefManager.instance.continueBriefOnClick = false;
				}

				BriefManager.instance.enableHudIfNoBrief ();


			}


			// Bots resume the saved phase at once. Any mode other than placement or attack runs
			// reinforcement.
			if (!currentPlayersTurn.isHuman) {
				currentPlayersTurn.setUpPlayerTurn ();
				if (currentMode == GameMode.placement) {
					currentPlayersTurn.executePlacementPhase ();
				} else if (currentMode == GameMode.attack) {
					currentPlayersTurn.executeAttackPhase ();
				} else {
					currentPlayersTurn.executeReinforcementPhase ();
				}

			} else {
				//show cards if neccesary
				if (currentPlayersTurn.GetType () != typeof(RemotePlayer) && currentPlayersTurn.cards != null && currentPlayersTurn.cards.Count > 4) {
					UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (true);
					CardManager.instance.setCardsVisible (true, currentPlayersTurn);
				}
			}


			PersistantData.instance.mapState = null;
			initialized = true;

			//hide loader


			ApplicationManager.instance.loadingScreen.gameObject.SetActive (false);


			//show load ad
			if (AdvertisementManager.instance != null && !mapState.isOnlineGame) {
				AdvertisementManager.instance.showAd (0f);
			}




			//stats
			if(ApplicationManager.instance!=null){
				ApplicationManager.instance.numberOfGamesPlayedLifetime++;
			}

			if(PersistantData.instance!=null){
				PersistantData.instance.numberOfGamesPlayedThisSession++;
			}
		}
	}

	//called when a player leaves a game from the main menu
	public void tearDownGame ()
	{
		//reset armies on territories
		TerritoryManager.instance.resetTerritoryArmies ();
		//update lines
		TerritoryManager.instance.updateConnectorLineColors ();
		//get a list of all goals and remove any materials/textures
		foreach (TerritoryManager.ContinentData continent in TerritoryManager.instance.continents) {
			currentMode = GameMode.preGame;


			foreach (TerritoryManager.TerritoryData territory in continent.territories) {
				//remove fortress
				if (territory.territory.fortress != null) {
					Destroy (territory.territory.fortress.gameObject);
				}
				territory.territory.fortressBase.gameObject.SetActive (false);
			}
		}

		//set nextstage button back to new game
		setStatusMessage ("Press New Game to begin");
		nextStageButton.setText ("New Game");
		nextStageButtonState = NextStageButtonState.newgame;

		UIManager.instance.setHudColor (UIManager.instance.hudAttributes.defaultColor); //set it back to the default color.
		UIManager.instance.hudAttributes.messageButton.gameObject.SetActive (false);



		currentMapState = null;
	}

	public void updateUserShips (bool onlineGame)
	{


		// Works without a login only for the first human player in a session.
		if (ParseUser.CurrentUser != null || firstHumanPlayer) { //updated because we need ships to be updated if logged out
			//set any human player colors to the new fightersets if they are in an online game and use the logged in user
			if (players != null && ApplicationManager.instance != null && ApplicationManager.instance.marketWindow != null) {
				foreach (Player current in players) {

					if(current==null){
						continue;
					}

						//determine if we're in an online game and the player is a human player
					bool update = false;
					if (onlineGame) {
						if (ParseUser.CurrentUser != null && current.objectId == ParseUser.CurrentUser.ObjectId) {
							update = true;
						}
					} else if (current.isHuman) {
						update = true;
					}

					// Only the first eligible player gets the user's market ships, because of the
					// break below.
					if (update) { //if its an online game and not a human update ships to use the humans ships

						FighterSetUnSerialized customShips = new FighterSetUnSerialized ();

						MarketEntry entry = null;
						Fighter ship = null;
						if (PlayerPrefs.HasKey ("userSmallShip")) {
							entry = ApplicationManager.instance.marketWindow.getMarketEntry (PlayerPrefs.GetString ("userSmallShip"));
							if (entry != null && entry.previewObject != null) {
								ship = entry.previewObject.GetComponent<Fighter> ();
								if (ship != null) {
									customShips.smallFighter = ship.name;
								}
							}
						}

						if (PlayerPrefs.HasKey ("userMediumShip")) {
							entry = null;
							ship = null;
							entry = ApplicationManager.instance.marketWindow.getMarketEntry (PlayerPrefs.GetString ("userMediumShip"));
							if (entry != null && entry.previewObject != null) {
								ship = entry.previewObject.GetComponent<Fighter> (); 
								if (ship != null) {
									customShips.mediumFighter = ship.name;
								}

							}
						}

						if (PlayerPrefs.HasKey ("userHeavyShip")) {
							entry = null;
							ship = null;
							entry = ApplicationManager.instance.marketWindow.getMarketEntry (PlayerPrefs.GetString ("userHeavyShip"));
							if (entry != null && entry.previewObject != null) {
								ship = entry.previewObject.GetComponent<Fighter> ();
								if (ship != null) {
									customShips.largeFighter = ship.name;
								}
							}
						}

						if (current != null && current.playerColor != null) {
							current.playerColor.customFighters = customShips;
						}



						firstHumanPlayer = false;
						break;
					}


				}
			}
		}
	}


	//deletes players from the game
	public void deletePlayers ()
	{
		for (int i = 0; i < immutablePlayers.Count; i++) {
			if (immutablePlayers [i] != null) {
				Destroy (immutablePlayers [i].gameObject);
			}
			immutablePlayers [i] = null;
		}

		for (int i = 0; i < players.Count; i++) {
			if (players [i] != null) {
				Destroy (players [i].gameObject);
			}
			players [i] = null;
		}

		//neutral player must be done through an immediate delete. A regular destroy command causes a new neutral player to spawn on the next level.
		if (neutralPlayer != null) {
			DestroyImmediate (neutralPlayer.gameObject);
		}

		if (CampaignLevelManager.instance != null && neutralPlayer != null) {
			Destroy (neutralPlayer.gameObject);
		}



	}

	//returns a player based on its playerType
	private Player createPlayerFromMapstate (PlayerConfiguration playerConfiguration, string userId, string playerType, bool isOnlineGame)
	{
		Player result = null;

		if (isOnlineGame) {
			// Online, the logged-in user is local, "Neutral" is the neutral AI, and anyone else is
			// a RemotePlayer.
			if (ParseUser.CurrentUser.ObjectId == userId) {
				Player newPlayer = Instantiate (playerPrefab);
				newPlayer.applyPlayerConfiguration (playerConfiguration);
				result = newPlayer;

			} else if (userId == "Neutral") {
				neutralPlayer = PlayerActionManager.instance.instantiateAIPlayer (neutralPlayerConfiguration.aiType);
				neutralPlayer.applyPlayerConfiguration (neutralPlayerConfiguration);
				neutralPlayer.objectId = neutralPlayer.friendlyName;
				result = neutralPlayer;
			} else {
				RemotePlayer newPlayer = Instantiate (UIManager.instance.remotePlayerPrefab);
				newPlayer.applyPlayerConfiguration (playerConfiguration);
				result = newPlayer;
			}
		} else {
			//create a human player
			if (playerType == "Player") {
				Player newPlayer = Instantiate (playerPrefab);
				newPlayer.applyPlayerConfiguration (playerConfiguration);
				result = newPlayer;
				newPlayer.objectId = newPlayer.friendlyName;
				//create neutral player
			} else if (playerType == "Neutral") {
				// This requires a CampaignLevelManager, even though it is dereferenced without a
				// check.
				neutralPlayer = PlayerActionManager.instance.instantiateAIPlayer (
					CampaignLevelManager.instance.neutralPlayerConfiguration.aiType);
				neutralPlayer.applyPlayerConfiguration (CampaignLevelManager.instance.neutralPlayerConfiguration);
				neutralPlayer.objectId = neutralPlayer.friendlyName;
				result = neutralPlayer;
			} else {
				//create an ai player
				AIPlayer newPlayer = PlayerActionManager.instance.instantiateAIPlayer ();
				newPlayer.applyPlayerConfiguration (playerConfiguration);
				newPlayer.objectId = newPlayer.friendlyName;
				newPlayer.initialize ();
				result = newPlayer;


			}
		}

		return result;

	}
	//resets the previous actions, GameManager should be executing the actions, but for backwords compatibility's sake, just call gameManager from actions.
	public void resetPreviousActions (List<PlayerAction> actions)
	{
		FighterManager.instance.animationEnabled = false;
	

		//reset territories starting from the last action in order
		for (int actionCounter = (actions.Count - 1); actionCounter >= 0; actionCounter--) {
			//reset ownerships

			PlayerAction action = actions [actionCounter];

			//reset orbiters
			if (OrbitConnectionManager.instance != null) {
				OrbitConnectionManager.instance.setOrbiterCurrentStep (action.round, currentMapState.orbitOffset);
			}

			//get territories
			Territory originTer = null;
			Territory destinationTer = null;

			if (!string.IsNullOrEmpty (action.destination)) {

				destinationTer = TerritoryManager.instance.getTerritoryByName (action.destination);
				if (destinationTer != null) {
					// destinationPreviousArmies is restored before the switch.
					destinationTer.setNumberOfArmies (action.destinationPreviousArmies);
				}

			}

			switch (action.actionType) {
			case "placement":
				break;

			case "attack":
				if (action.destinationPreviousOwner == -1) {
					destinationTer.currentOwner = neutralPlayer; 
				} else {
					// destinationPreviousOwner indexes immutablePlayers, and -1 means neutral.
					// This matches what getPlayerIndex returns.
					destinationTer.currentOwner = immutablePlayers [action.destinationPreviousOwner];
				}

				originTer = TerritoryManager.instance.getTerritoryByName (action.originTerritory);
				originTer.setNumberOfArmies (action.originPreviousArmies);
				break;

			case "reinforce_card":
			case "reinforce":
				originTer = TerritoryManager.instance.getTerritoryByName (action.originTerritory);
				originTer.setNumberOfArmies (action.originPreviousArmies);
				break;

			case "nuke_card":
				if (action.destinationPreviousOwner == -1) {
					destinationTer.currentOwner = neutralPlayer;
				} else {
					destinationTer.currentOwner = immutablePlayers [action.destinationPreviousOwner];
				}

				destinationTer.setNumberOfArmies (action.destinationPreviousArmies);

				break;

			case "tradeCards":

				// Traded cards are given back only when there is no current map state. With a map
				// state, the cards come from reinforcementCards instead.
				if (currentMapState == null) {
					foreach (int card in action.cards) {

						CardManager.instance.awardCard (GameManager.instance.currentPlayersTurn, card, false);
					}
				}

				break;

			}

		}
		FighterManager.instance.animationEnabled = true;
	}

	//called when the server has created the map for a new online game
	private void onNewMap (ParseObject result, ParseException error)
	{
		if (error == null) {
			MapState newMapState = (MapState)result;
			currentMapState = newMapState;

			//assign territories to their owners
			FighterManager.instance.animationEnabled = false;
			Dictionary<string, object> territoryOwners = (Dictionary<string, object>)newMapState ["territoryToOwnerMap"];
			if (territoryOwners != null) {
				foreach (KeyValuePair<string, object> entry in territoryOwners) {
					int ownerIndex = int.Parse (entry.Value.ToString ());
					// Owner indices from the server point into players in the order they were
					// sent.
					TerritoryManager.instance.getTerritoryByName (entry.Key).currentOwner = players [ownerIndex];
				}
			} else {
				Debug.Log ("territory owners not found in result object");
			}
			FighterManager.instance.animationEnabled = true;

			actionId = newMapState.actionID;
			if (actionId == 0) {
				Debug.Log ("action ids not found in result object");
			}

			ApplicationManager.instance.addNewGame (newMapState);

			currentPlayersTurn.placeableArmies += TerritoryManager.instance.calculatePlayerPlacementBonus (currentPlayersTurn);

			//focus the camera on one of the first players territories
			List<Territory> ownedTerritories = TerritoryManager.instance.getTerritoriesOwnedByPlayer (players [0]);
			// Assumes the first player owns at least one territory, otherwise the index is out of
			// range.
			cameraRig.centerOnTerritory (ownedTerritories [UnityEngine.Random.Range (0, ownedTerritories.Count)], false, 1.5f);

			setStatusMessage (currentPlayersTurn.placeableArmies + " fighters to place");
			UIManager.instance.setHudColor ();

			//hide loader
			ApplicationManager.instance.loadingScreen.gameObject.SetActive (false);
		} else {
			UserNotificationManager.instance.showConfirmationDialog (error.Message, "Close", "Star Engine");
			ApplicationManager.instance.loadingScreen.gameObject.SetActive (false);
		}
	}

	//Show feedback menus from hocky app
	public void showFeedBackMenu (string labelName = null)
	{
		AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
		AndroidJavaClass plugin = new AndroidJavaClass ("net.hockeyapp.unity.HockeyUnityPlugin");
		plugin.CallStatic ("startFeedbackForm", "YOUR_HOCKEYAPP_APP_ID", currentActivity);

	}

	//need a safe way to get player index
	public int getPlayerIndex (Player player)
	{
		// Returns -1 for the neutral player and otherwise the index in immutablePlayers. That
		// index stays stable after eliminations, unlike an index into players.
		int playerIndex = 0;
		if (player == neutralPlayer) {
			playerIndex = -1;
		} else {
			playerIndex = immutablePlayers.IndexOf (player);
		}
		return playerIndex;
	}




	//invoked by a button click, use to give button clicks verbage
	public IEnumerator placeArmies (Territory territoryToPlace, int numberToPlace = 1)
	{


		numberOfArmiesPlacedThisTurn += numberToPlace;

		if (currentMode == GameMode.reinforce) {
			//post a notification to NotificationCenter 
			Dictionary<string, object> reinforceParameters = new Dictionary<string, object> ();

			reinforceParameters.Add (BriefManager.EVENT_TYPE, BriefEvent.reinforceTerritory);
			reinforceParameters.Add ("territoryName", territoryToPlace.name);
			reinforceParameters.Add ("amount", numberOfArmiesPlacedThisTurn);
			reinforceParameters.Add ("player", immutablePlayers.IndexOf (currentPlayersTurn));
			NotificationCenter.DefaultCenter.PostNotification (this, BriefManager.BRIEF_EVENT, reinforceParameters);
		}

		//post a notification to NotificationCenter 
		Dictionary<string, object> parameters = new Dictionary<string, object> ();

		parameters.Add (BriefManager.EVENT_TYPE, BriefEvent.placeOnTerritory);
		parameters.Add ("territoryName", territoryToPlace.name);
		parameters.Add ("amount", numberOfArmiesPlacedThisTurn);
		parameters.Add ("player", immutablePlayers.IndexOf (currentPlayersTurn));
		NotificationCenter.DefaultCenter.PostNotification (this, BriefManager.BRIEF_EVENT, parameters);


		if (territoryToPlace.currentOwner.isHuman) {
			cameraRig.centerOnTerritory (territoryToPlace);
		}



		// Armies are placed only on the current player's own territory while they have any left.
		// The notifications above fire in every case.
		if (currentPlayersTurn.placeableArmies > 0 && currentPlayersTurn == territoryToPlace.currentOwner) {
			territoryToPlace.addArmiesToTerritory (numberToPlace);
			currentPlayersTurn.placeableArmies -= numberToPlace;
		}


		//only go to the next stage when all the ships are flown in and human placed the ships
		if (currentPlayersTurn.placeableArmies <= 0 && currentMode == GameMode.placement && currentPlayersTurn.isHuman) {

			//check if ships are still being place don, if so, wait
			while (FighterManager.instance.fightersInFlight > 0) {
				yield return null;

			}

			if (currentPlayersTurn.placeableArmies <= 0 && currentMode == GameMode.placement && currentPlayersTurn.isHuman) {

		
				goToNextStage ();
			}
		}
	}

	//start a new attack after the phase has started has started
	public void beginAttack (Territory attackingTerritory)
	{
		isEnqueuingTerritories = true;
		attackOrigin = attackingTerritory;
		attackOrigin.setHighlighted (true);
		// The number of territories that can be queued equals the armies above MINIMUM_ARMIES.
		// Each one queued lowers it by one.
		attackRange = attackingTerritory.getNumberOfArmies () - Constants.MINIMUM_ARMIES;
	}

	//sets the message banner below the hud
	public void setStatusMessage (string message)
	{
		UIManager.instance.setStatusMessage (message);
	}

	public void setNextStageButton (Button button)
	{
		this.nextStageButton = button;

	}

	//keep track of attack queue of territories
	public void addTerritoryToAttackQueue (Territory territoryToBeAttacked)
	{
		territoryQueue.Enqueue (territoryToBeAttacked); 
		attackRange--;
	}

	//attack all the territories in the queue
	public void executeAttackOnQueuedTerritories ()
	{

		//stop enqueueing, barricade any further additions to queue
		isEnqueuingTerritories = false;

		//all the territories in queue will get attacked until they can't any longer due to fighter loss
		foreach (Territory currentTerritory in territoryQueue) {
			attackOrigin.setHighlighted (false);
			attackOrigin.startedAttackFromThisTerritory = false;

			//check attacking territory hold more than one fighter
			if (attackOrigin.getNumberOfArmies () > Constants.MINIMUM_ARMIES) {
				Territory attackOutcome = territoryBattle (attackOrigin, currentTerritory, attackOrigin.getNumberOfArmies () - Constants.MINIMUM_ARMIES);

				//IF the attacker won continue the attack from the conquered territory
				if (attackOutcome == attackOrigin) {
					// The conquered territory becomes the origin for the next target in the queue.
					attackOrigin = currentTerritory;

				}
			}

			//clear highlights and adjacent collections
			currentTerritory.setHighlighted (false);
			currentTerritory.isInAttackQueue = false;
		}

		//clear queue
		territoryQueue.Clear ();

		//hide attack border
		TerritoryManager.instance.clearAttackableNeighbors ();


	}


	//check to see if attack is valid
	private bool canAttackTerritory (Territory attackingTerritory, Territory defendingTerritory)
	{
		return true;
	}

	public Territory territoryBattle (Territory attackingTerritory, Territory defendingTerritory, int numberOfAtackingArmies, bool recordAction = true)
	{
		//record Action
		if (recordAction) {
			// The action is recorded with the pre-battle army counts. resetPreviousActions relies
			// on these counts to undo the battle.
			PlayerActionManager.instance.addActionToActionQueue (new PlayerAction (currentMode.ToString (), 
				numberOfAtackingArmies, attackingTerritory.name, defendingTerritory.name, 
				attackingTerritory.getNumberOfArmies (), defendingTerritory.getNumberOfArmies ()));
		}



		//begin battle
		Territory battleWinner = defendingTerritory;
		Player previousOwner = defendingTerritory.currentOwner;
		int numberOfAttackingRemaining = numberOfAtackingArmies;
		int numberOfAttackersKilled = 0;
		int damageDealt = 0;
		// The defender count is taken before the battle so that the fighter animation below shows
		// the opposing force as it started.
		int numberOfOpposingArmies = defendingTerritory.getNumberOfArmies () - Constants.MINIMUM_ARMIES;

		//post a notification to NotificationCenter 
		Dictionary<string, object> parameters = new Dictionary<string, object> ();

		parameters.Add (BriefManager.EVENT_TYPE, BriefEvent.attackTerritory);
		parameters.Add ("territoryName", defendingTerritory.name);
		parameters.Add ("player", immutablePlayers.IndexOf (currentPlayersTurn));

		NotificationCenter.DefaultCenter.PostNotification (this, BriefManager.BRIEF_EVENT, parameters);


		//detectc if recent transfer as oppesed to battle:
		bool wasTransfer = false;
		// In a campaign, attacking a neutral territory of the same faction is a transfer with no
		// dice. It removes one defending army and moves all attacking armies in, and no card is
		// awarded for it.
		if (isCampaignGame && defendingTerritory.currentOwner == neutralPlayer && attackingTerritory.currentOwner.playerColor.faction == defendingTerritory.currentOwner.playerColor.faction) {
			battleWinner = attackingTerritory;
			defendingTerritory.addArmiesToTerritory (-1);
			moveArmiesFromTerritoryToTerritory (attackingTerritory, defendingTerritory, numberOfAtackingArmies);
			defendingTerritory.currentOwner = attackingTerritory.currentOwner;
			wasTransfer = true;
		} else if (attackingTerritory.getNumberOfArmies () > Constants.MINIMUM_ARMIES) {
			if (defendingTerritory.getNumberOfArmies () >= Constants.MINIMUM_ARMIES) {
				List<int> attackerRolls = new List<int> ();
				List<int> defenderRolls = new List<int> ();

				//loop while the defender has 1 or more armies, or the attacker withdraws
				while (defendingTerritory.getNumberOfArmies () > 0) {
					//the defender can only roll up to two dice
					int currentRounDefendingArmies;
					//the attacker can only roll up to 3
					int currentRounAttackingArmies;

					// The attacker rolls at most 3 dice and the defender at most 2, following the
					// dice counts stated in the comments above.
					if (numberOfAttackingRemaining > 3) {
						currentRounAttackingArmies = 3;
					} else {
						currentRounAttackingArmies = numberOfAttackingRemaining;
					}

					if (defendingTerritory.getNumberOfArmies () > 2) {
						currentRounDefendingArmies = 2;
					} else {
						currentRounDefendingArmies = defendingTerritory.getNumberOfArmies ();
					}

					//roll the dice
					attackerRolls.Clear ();
					// Every roll uses the shared seed, so the number of dice rolled and the order
					// of the rolls must not change, or replayed battles will give different
					// results.
					for (int i = 0; i < currentRounAttackingArmies; i++) {
						attackerRolls.Add (randomRoll ());
					}

					// Sorting in descending order pairs the highest attacker die with the highest
					// defender die. The loop below compares only min(attacker, defender) pairs.
					attackerRolls.Sort ();
					attackerRolls.Reverse ();

					defenderRolls.Clear ();
					for (int i = 0; i < currentRounDefendingArmies; i++) {
						defenderRolls.Add (randomRoll ());
					}
					defenderRolls.Sort ();
					defenderRolls.Reverse ();

					//then match up the dice based off highest role to see who lost, ties go to the defender
					for (int i = 0; i < Math.Min (attackerRolls.Count, defenderRolls.Count); i++) {
						int currentAttackerRoll = attackerRolls [i];
						int currentDefenderRoll = defenderRolls [i];

						// A strictly greater roll is needed, so a tie removes an attacker army.
						// Example: 5 against 5 costs the attacker one army.
						if (currentAttackerRoll > currentDefenderRoll) { //defender loses
							//remove an army from a given territory
							defendingTerritory.addArmiesToTerritory (-1);
							damageDealt++;
						} else { //attacker loses
							attackingTerritory.addArmiesToTerritory (-1);
							numberOfAttackingRemaining--;
							numberOfAttackersKilled++;
						}
					}

					//attacker has no armies left, defender was successful
					if (attackingTerritory.getNumberOfArmies () <= Constants.MINIMUM_ARMIES) {
						battleWinner = defendingTerritory;
						break;

						//attacker has more than one army left but defender losts all of its, attacker is success. Attacker must move one army in
					} else if (defendingTerritory.getNumberOfArmies () < Constants.MINIMUM_ARMIES) {
						battleWinner = attackingTerritory;
						//make the fortress crumble
						if (defendingTerritory.fortress != null) {
							defendingTerritory.fortress.markedForDestruction = true;
						}
						// Setting the count to zero before moving the survivors in means the new
						// owner holds exactly numberOfAttackingRemaining armies.
						defendingTerritory.setNumberOfArmies (0);

						moveArmiesFromTerritoryToTerritory (attackingTerritory, defendingTerritory, numberOfAttackingRemaining);
						break;
						//no attacking armies left to roll
					} else if (numberOfAttackingRemaining < 1) {
						break;
					}
				}
			} else { //territory has no troops
				battleWinner = attackingTerritory;
				//make the fortress crumble
				if (defendingTerritory.fortress != null) {
					defendingTerritory.fortress.markedForDestruction = true;
				}
			}
		}


		//if the attacker is the winner award card and check to see if the defender has been eliminated
		if (battleWinner == attackingTerritory) {
			//if there was no transfer from a neutral territory award a card (a card earned earlier this turn stays)
			awardCard = awardCard || (!wasTransfer && currentPlayersTurn.GetType () != typeof (RemotePlayer));

			string continentName = TerritoryManager.instance.getContinentNameFromTerritory (defendingTerritory);
			if (recordAction) { //record this action if it was player initiated
				if (TerritoryManager.instance.doesPlayerControlContinent (currentPlayersTurn, continentName, defendingTerritory)) {
					//post a notification to NotificationCenter 
					Dictionary<string, object> continentParameters = new Dictionary<string, object> ();

					continentParameters.Add (BriefManager.EVENT_TYPE, BriefEvent.conquerContinent);
					continentParameters.Add ("continentName", continentName);
					continentParameters.Add ("player", immutablePlayers.IndexOf (currentPlayersTurn));

					NotificationCenter.DefaultCenter.PostNotification (this, BriefManager.BRIEF_EVENT, continentParameters);
				}

				if (TerritoryManager.instance.doesPlayerControlPlanet (currentPlayersTurn, defendingTerritory, defendingTerritory)) {
					//post a notification to NotificationCenter  
					Dictionary<string, object> planetParameters = new Dictionary<string, object> ();

					planetParameters.Add (BriefManager.EVENT_TYPE, BriefEvent.conquerPlanet);
					planetParameters.Add ("planetName", defendingTerritory.cameraTarget.name);
					planetParameters.Add ("player", immutablePlayers.IndexOf (currentPlayersTurn));
					NotificationCenter.DefaultCenter.PostNotification (this, BriefManager.BRIEF_EVENT, planetParameters);
				}
			}

			//if a human player won take the camera to it
			if (battleWinner.currentOwner.isHuman 
				&& battleWinner.currentOwner.GetType () != typeof(RemotePlayer) 
				|| FighterManager.instance.animationEnabled) {
				cameraRig.centerOnTerritory (defendingTerritory);
			}

			//check for replenish if not a remote player
			if (battleWinner.currentOwner.isHuman && battleWinner.currentOwner.GetType () != typeof(RemotePlayer) && recordAction) {
				ResourceManager.instance.dropLoot (defendingTerritory);
			}
		}

		// This check runs for the previous owner even when the defender wins, and it must run only
		// after ownership has changed.
		checkForDefeat (previousOwner);


		//Animate fighters

		FighterManager.instance.launchFighters (attackingTerritory, defendingTerritory, numberOfAtackingArmies, numberOfAttackersKilled, false, true, false, false);
		FighterManager.instance.launchFighters (defendingTerritory, attackingTerritory, numberOfOpposingArmies, damageDealt, true, false, false, false);

		return battleWinner;

	}

	//checks to see how many territories a player has and eliminates the player if they have none left
	public bool checkForDefeat (Player player)
	{
		bool playerWasEliminated = false;

		//do not perform deafeat check when opponents are dynamically generated. //do not check for defeat if this is a remote multiplayer game

		if (player != null && checkForDefeatEnabled && players != null) {
			TerritoryManager.instance.updateMapState (currentMapState);
			int playerIndex = getPlayerIndex (player);

			int territoriesOwned = TerritoryManager.instance.getNumberOfTerritoriesOwnedByPlayer (playerIndex, currentMapState);
			if (territoriesOwned < 1) {
				playerWasEliminated = true;
				//remove this cards that player played (if any);
				List<PowerCard> newList = new List<PowerCard> ();
				//remove power cards the player has left behind
				if(CardManager.instance!=null && CardManager.instance.playedPowerCards!=null ){
					for (int i = 0; i < CardManager.instance.playedPowerCards.Count; i++) {
						if (CardManager.instance.playedPowerCards [i].player != getPlayerIndex (player)) {
							newList.Add (CardManager.instance.playedPowerCards [i]);
						}
					}
					CardManager.instance.playedPowerCards = newList;
				}


				//add this players cards to current players turn
				if (currentPlayersTurn != player && player.cards != null) {
					
					foreach (Card card in player.cards) {
						CardManager.instance.awardCard (currentPlayersTurn, (int)card.cardType, currentPlayersTurn.GetType () == typeof(Player));
					}
				}


				//hide the cards
				if (CardManager.instance != null) {
					CardManager.instance.setCardsVisible (false, null);
				}

				player.removeAllCards ();

				//remove them from the players list
				int listIndex = players.IndexOf (player);
				players.Remove (player);

				//decrement the current player index accordingly

				if (listIndex >= 0 && listIndex < currentPlayerIndex) { //lower than
					currentPlayerIndex--;
				}

				//reset player index to first person if last player died
				if (currentPlayerIndex >= players.Count) {
					currentPlayerIndex = 0;
				}


				//show status message that player was eliminated
				if (player != neutralPlayer) {
					setStatusMessage (player.friendlyName + " eliminated!");
				} else {
					//dont display status message for neutral
					//only remove neutral player from players for single player and campaign games
					if (!currentMapState.isOnlineGame || currentMapState.isCampaignGame) {
						players.Remove (neutralPlayer);
					}
				}


				//check for victory for all left over ai, if true, also remove player
				bool computerVictory = true;
				foreach (Player currentPlayer in players) {
					if (currentPlayer.isHuman) {
						computerVictory = false;
						break;

					}
				}

				if (computerVictory) {
					//probably by a neutral player and a bot that wasn't deleted in the previous check because there are still cards to be awarded. Remove neutral player
					if (players.Contains (neutralPlayer)) {
						players.Remove (neutralPlayer);
					}
				}



				// More than 5 cards after taking the eliminated player's hand forces a trade-in
				// before play continues. A remote player's trade is resolved automatically.
				if (currentPlayersTurn.cards.Count > 5 && currentPlayersTurn.isHuman && CardManager.instance!=null) {

					if (currentPlayersTurn.GetType () != typeof(RemotePlayer)) {
						currentMode = GameMode.placement;
						UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (true);
						CardManager.instance.setCardsVisible (true);
						setStatusMessage ("Must Trade in card set");
					} else {
						CardManager.instance.exchangeCardsForArmies (currentPlayersTurn.cards);
						currentPlayersTurn.executePlacementPhase ();
					}
				}

				//for online games, make the player say that they lost
				if (currentMapState != null && currentMapState.isOnlineGame && ParseUser.CurrentUser.ObjectId == player.objectId) {
					SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "lose", false, 0, 0.5f, 1);
					setStatusMessage ("You have been defeated");
					UIManager.instance.hudAttributes.showCenterMessage ("Defeat!", 10);
					UIManager.instance.hudAttributes.messageButton.gameObject.SetActive (false);

					currentMode = GameMode.postGame;

					UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive (false);

					//adds a blank playAction so the battle starts animating 
					PlayerAction playerDefeat = new PlayerAction ();
					playerDefeat.actionType = "playerDefeat";
					PlayerActionManager.instance.addActionToActionQueue (playerDefeat);
					PlayerActionManager.instance.submitQueueToServer ();

					ApplicationManager.instance.removeGame (currentMapState);
					currentMapState = null;

					ParseUser.CurrentUser.Increment ("losses");
				}

			}
		}
		// Victory needs both a single player left and no neutral territories remaining. Otherwise
		// play simply moves to the next stage.
		if (players.Count == 1) { //player has men killed all the others

			if (TerritoryManager.instance.getNumberOfNeutralTerritories () < 1) {
				if (CardManager.instance != null) {
					CardManager.instance.setCardsVisible (false);
					CardManager.instance.tradeButton.gameObject.SetActive (false);
				}
				UIManager.instance.hudAttributes.cardsButton.gameObject.SetActive (false);
				currentPlayersTurn.removeAllCards ();
				setStatusMessage (players [0].friendlyName + " is the winner!");

				currentMode = GameMode.postGame;

				// The queue is not submitted when the saved mode is attack. This branch covers the
				// other modes only.
				if (currentMapState != null && (GameMode)Enum.Parse (typeof(GameMode), currentMapState.currentGameMode) != GameMode.attack) {
					PlayerActionManager.instance.submitQueueToServer ();

				}


				//victory condition

				if (BriefManager.instance != null) {
					BriefManager.instance.gameObject.SetActive (true);
				}

				if (!players [0].isHuman || players [0].GetType () == typeof(RemotePlayer)) {
					SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "lose", false, 0, 0.5f, 1);
					UIManager.instance.hudAttributes.showCenterMessage ("Defeat!", 10);

					Dictionary <string, object> parameters = new Dictionary<string, object> ();
					parameters.Add (BriefManager.EVENT_TYPE, BriefEvent.onDefeat);
					NotificationCenter.DefaultCenter.PostNotification (this, BriefManager.BRIEF_EVENT, parameters);


					if (isCampaignGame) {
						nextStageButton.typeOutText ("Restart");
						instance.nextStageButtonState = NextStageButtonState.restart;

					}
					players [0].phaseComplete = true; //to prevent players who were eliminated in the middle of their turn from ending the game
					UIManager.instance.showingMenu = false;

					if (currentMapState != null && currentMapState.isOnlineGame && currentMapState.round>0) {
						ParseUser.CurrentUser.Increment ("losses");
					}

					//change name of gameButtonToNewGame
					if (!isCampaignGame) {
						nextStageButton.typeOutText ("New Game");
						instance.nextStageButtonState = NextStageButtonState.newgame;
					}
				} else {
					UIManager.instance.hudAttributes.showCenterMessage ("Victory!", 30);
					SoundManager.PlaySFX (this.gameObject, "win", false, 0, 0.5f, 1);

					Dictionary <string, object> parameters = new Dictionary<string, object> ();
					parameters.Add (BriefManager.EVENT_TYPE, BriefEvent.onVictory);
					NotificationCenter.DefaultCenter.PostNotification (this, BriefManager.BRIEF_EVENT, parameters);

					//show rating dialog
					StartCoroutine (showRateDialogwithDelay ());


					if (isCampaignGame) {
						nextStageButton.gameObject.SetActive (false);
					} else if (currentMapState != null && currentMapState.isOnlineGame) {
						//adds a blank playAction so the battle starts animating 
						PlayerAction playerVictory = new PlayerAction ();
						playerVictory.actionType = "playerVictory";
						PlayerActionManager.instance.addActionToActionQueue (playerVictory);
						PlayerActionManager.instance.submitQueueToServer ();

						if (currentMapState.round > 0) {
							ParseUser.CurrentUser.Increment ("wins");
						}
					}
				}


				//change name of gameButtonToNewGame
				if (!isCampaignGame) {
					nextStageButton.typeOutText ("New Game");
					nextStageButtonState = NextStageButtonState.newgame;
				}


				if (currentMapState != null) {
					ApplicationManager.instance.removeGame (currentMapState);


					//Delete mapState if a human won. leave and allow remote player to win
					if (ParseUser.CurrentUser != null && players [0].objectId != ParseUser.CurrentUser.ObjectId) {
						currentMapState.DeleteAsync ();
					}

					currentMapState = null;
				}

				Time.timeScale = 1;

			}
			goToNextStage ();
			UIManager.instance.hudAttributes.stopCardAnimation ();
		}

		//Save the mapstate if its not a multiplayer game and territories were captured.
		if (currentMapState != null && !currentMapState.isOnlineGame) {
			TerritoryManager.instance.updateMapState (currentMapState);
		}

		return playerWasEliminated;
	}

	private IEnumerator showRateDialogwithDelay ()
	{
		yield return new WaitForSeconds (3.5f);
		UserNotificationManager.instance.showRatingDialog ();
	}

	//rearrnage armies when the attacker is winner

	private void moveArmiesFromTerritoryToTerritory (Territory sourceTerritory, Territory destinationTerritory, int amount)
	{
		destinationTerritory.addArmiesToTerritory (amount);
		sourceTerritory.addArmiesToTerritory (-amount);
	}

	//preset seed/actionID
	public long actionId {
		get {
			return actionIdMember;
		}
		set {

			//wipe random seed whenever actionId changes
			if (actionIdMember != value) {
				seed = 0;
			}
			actionIdMember = value;

		}
	}

	//resets seed, should only happen if starting a new round.
	public void resetSeed ()
	{
		seed = 0;
	}


	//setter for seed with range matching on original roll
	public int nextRandom (int min, int max)
	{
		// Zero is the "not started" marker, so the sequence restarts from actionId. If a step ever
		// lands exactly on 0, the next call also restarts from actionId.
		if (seed == 0) {
			// The whole dice sequence follows from actionId alone, so a peer that has the same
			// actionId and makes the calls in the same order gets the same rolls.
			seed = actionId;
		}
		//algorithm from Numerical Recipes with modifications
		seed = (seed * 9301L + 49297L) % 233280L;
		// Scales the seed into [0, 1), so the result falls in [min, max). With min 1 and max 7
		// that gives a die face of 1 to 6, and 58598/233280 ≈ 0.251 gives 1 + 1.507 = 2.
		float floatSeed = (float)seed / 233280f;
		int result = (int)((float)min + floatSeed * ((float)max - (float)min));
		return result;
	}

	//returns a semi-random value
	private int randomRoll ()
	{
		// The upper bound is exclusive, because the scaled seed is always below 1 and is
		// truncated, so 7 itself never comes back.
		int result = nextRandom (1, 7);

		return result;

	}
}
