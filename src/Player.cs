/*
 * Holds one participant's state across scene loads: card hand, armies to place, color and faction,
 * display name and the last territory acted on. applyPlayerConfiguration copies a
 * PlayerConfiguration in and matches the faction to a fighter set. The virtual turn methods give
 * base behavior that subclasses can override, and each execute method sets phaseComplete to true
 * when it finishes. resetPlayer and OnDestroy tear down the cards and the fortress.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Parse;

public class Player : MonoBehaviour {

	private List<Card> playerCards;
	public bool isHuman;
	public bool isFirstTurn;
	public bool phaseComplete;
	private Territory lastTerritory;

	private string privateFriendlyName;

	public string faceBookId {get; set;}
	public string objectId {get; set;}
	public PlayerColor playerColor {get; set;}
	public int placeableArmies {get; set;} // Armies you get to place at beginning of turn

	/// <summary>
	/// Copied from GameManager in Awake and written back to GameManager at the start of each of
	/// this player's turns.
	/// </summary>
	private float botTurnTime;

	public bool isRemote {
		// Compares the exact type, so only a RemotePlayer instance itself reports true, not a
		// subclass of it.
		get { return this.GetType () == typeof(RemotePlayer); }
	}

	// Use this for initialization
	void Start () {

		this.isHuman = true;

	}

	void Awake() {
		isHuman = true;
		// Keeps the player object alive when a new scene loads.
		DontDestroyOnLoad (this.gameObject);
		botTurnTime = GameManager.instance.botTurnTime;
	}
	
	public void applyPlayerConfiguration (PlayerConfiguration configuration) {
		this.isHuman = configuration.isHuman;
		this.playerColor = configuration.playerColor;
		this.playerColor.faction = configuration.faction;
		// Must be set before friendlyName, whose setter looks the name up by objectId.
		this.objectId = configuration.objectId;
		// The chained assignment gives the GameObject name the raw configuration value; only
		// friendlyName goes through the setter's lookup and title casing.
		this.name = this.friendlyName = configuration.friendlyName;
		this.isFirstTurn = true;
		this.faceBookId = configuration.faceBookId;

		// ensure fighter set is correct, may have changed
		foreach (FighterSetSlector fighterSelector in FighterManager.instance.fighterSelector) {
			if (this.playerColor.faction != null) {
				if (fighterSelector.name == this.playerColor.faction.name) {
					this.playerColor.fighterSet = fighterSelector.fighterSet;
				}
			}
		}

	}

	public string friendlyName {
		get { 
			return privateFriendlyName;
		} 
		set {
			string facebookName = UserManager.instance.getFacebookNameFromObjectId(this.objectId);

			// attempt to grab name from cache, else use passed value
			if (!String.IsNullOrEmpty (facebookName)) {
				privateFriendlyName = facebookName;
			} else {
				privateFriendlyName = value;
			}
			// Lowercasing first matters because ToTitleCase leaves all-caps words alone, so "ALPHA
			// TEAM" becomes "Alpha Team" rather than staying as it was.
			privateFriendlyName = ApplicationManager.instance.textInfo.ToTitleCase (privateFriendlyName.ToLower ());
		}
	}

	public string coloredFriendlyName {
		get {
			// Wraps the name in a Unity rich-text color tag built from the player color's RGBA
			// hex.
			return "<color=#" + RichTextUtils.ColorToRGBAHex (this.playerColor.color) + ">" + privateFriendlyName + "</color>";
		}
	}

	public Territory lastActionedTerritory {
		get {
			return lastTerritory;
		}
		set {
			lastTerritory = value;
			if(GameManager.instance.currentMapState != null) {
				// Only offline games record the territory, by name, in the map state's per-player
				// array.
				if (!GameManager.instance.currentMapState.isOnlineGame && lastTerritory != null) {
					// The slot comes from whoever's turn it is, not from this player, and a
					// negative index skips the write.
					int playerNumber = GameManager.instance.getPlayerIndex(GameManager.instance.currentPlayersTurn) ;
					if(playerNumber >= 0) {
						GameManager.instance.currentMapState.lastActionedTerritory[playerNumber] = lastTerritory.name;
					}
				}
			}
		}
	}

	public void awardCard() {
		bool isHumanCard = false;
		// Only an object whose exact type is Player counts as human here; subclasses such as AI or
		// remote players get false.
		if (this.GetType () == typeof(Player)) {
			isHumanCard = true;
		}
		CardManager.instance.awardCard(this, -1, isHumanCard);
	}

	public void removeAllCards() {
		if(this.cards != null) {
			foreach (Card card in cards) {
				if(card != null && card.gameObject != null) {
					Destroy (card.gameObject);
				}
			}
			this.cards = new List<Card> ();
		}
	}

	/// <summary>
	/// This adds card and does not display anything
	/// </summary>
	public void addCard(Card card) {
		if (card != null && this.cards != null) {
			this.cards.Add (card);
		}
	}

	public void removeCard(int index) {
		// Out-of-range indexes, including the -1 from the card overload, are ignored.
		if(this.cards != null && index < this.cards.Count && index >= 0) {
			// Deletes card game object
			Destroy (this.cards [index].gameObject);
			this.cards.RemoveAt (index);
		}
	}

	public void removeCard(Card value) {
		if(this.cards != null) {
			this.removeCard(this.cards.IndexOf(value));
		}

	}

	/// <summary>
	/// Gets the index of the card for the hand
	/// </summary>
	public int getIndexByCard(Card card) {
		return cards.IndexOf (card);
	}

	public List<Card> cards {
		get {
			// Created lazily, so reads never return null; assigning null just makes the next read
			// create an empty list.
			if(playerCards == null) {
				playerCards = new List<Card>();
			}
			return playerCards;
		}
		set {
			playerCards = value;
		}
	}

	public void resetPlayer() {
		foreach(Card c in cards){
			if(c != null){
				Destroy (c.gameObject);
			}
		}
		this.cards = new List<Card> ();
		this.placeableArmies = 0;
		this.isFirstTurn = true;
		// Reading fortress instantiates one if none exists, so this always has an object to
		// destroy.
		Destroy (this.playerColor.fortress.gameObject);
		// Clearing the cached material makes the next read rebuild it from a fresh fortress.
		playerColor.fortressMaterial = null;
	}

	/// <summary>
	/// Resets the hud and the next stage button so that a player may conduct the match
	/// </summary>
	public virtual void setUpPlayerTurn() {
		if (GameManager.instance.currentMapState != null) {
			if (GameManager.instance.currentMapState.isOnlineGame) {
			}
		}
		UIManager.instance.setHudColor (new Color());
		GameManager.instance.botTurnTime = this.botTurnTime;
		FighterManager.instance.animationEnabled = true;
		UIManager.instance.hudAttributes.nextStageButton.typeOutText ("Next Stage");
		GameManager.instance.nextStageButtonState = NextStageButtonState.nextStage;
		Time.timeScale = 1;
	}

	/// <summary>
	/// After the first turn centers on the last actioned territory and shows the cards if a set can be traded
	/// </summary>
	public virtual void executePlacementPhase() {
		this.phaseComplete = false;

		// On the first turn only the flag is cleared; later turns center the camera on and
		// highlight the last territory acted on.
		if (isFirstTurn) {
			List<Territory> associatedTerritories = TerritoryManager.instance.getTerritoriesOwnedByPlayer(this);
			if(associatedTerritories != null && associatedTerritories.Count > 0) {
				if(CampaignLevelManager.instance != null && CampaignLevelManager.instance.autoCenterOnLoad) {
				}
			}

			isFirstTurn = false;
		}else if(lastActionedTerritory != null) {
				GameManager.instance.cameraRig.centerOnTerritory (lastActionedTerritory, false, 1.0f);
				TerritoryManager.instance.setContinentHighlightedFromTerritory(lastActionedTerritory);
		}

		//IF we have 5 cards, we must have a set
		if (CardManager.instance.checkValueForCards (GameManager.instance.currentPlayersTurn.cards) > 0) {
			CardManager.instance.setCardsVisible (true);
		}

		// A hand of five or more cards forces a trade.
		if (GameManager.instance.currentPlayersTurn.cards.Count > 4) {
			GameManager.instance.setStatusMessage ("Must Trade in card set");
		}

		phaseComplete = true;
	}

	public virtual void executeAttackPhase() {
		this.phaseComplete = true;
	}

	public virtual void executeReinforcementPhase() {
		this.phaseComplete = true;
	}

	public int playerIndex {
		get { 
			// Neutral player is not in player list and should not ever be called
			int index = -1;
			// The neutral player always gets -1, and so does any player that IndexOf does not find
			// in the list.
			if (this == GameManager.instance.neutralPlayer) {
				index = -1;
			} else {
				index = (GameManager.instance.players.IndexOf (this));
			}
			return index;
		}
	}

	void OnDestroy() {
		this.playerColor.destroyFortress();
		this.playerColor.fortressMaterial = null;
	}
}
