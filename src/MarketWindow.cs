/*
 * Runs a persistent market and game-list window whose single EnhancedScroller list changes with
 * the selected tab. setActiveTab picks a button group and sets currentTab or one of two flags
 * (gamesTabSelected, exchangeTabSelected). filterEntries then rebuilds filteredTab from these, and
 * the scroller reads filteredTab back through GetNumberOfCells, GetCellViewSize and GetCellView,
 * so all three pieces of state must agree whenever the scroller reloads. A purchase is applied to
 * StoreInventory locally first, and a queued server transaction later confirms the credit balance
 * or refunds it. A frigate timer, saved in PlayerPrefs, blocks the resources tabs until it
 * expires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Purchasing.Security;
using EnhancedUI.EnhancedScroller;
using UnityEngine.Analytics;
using Parse;
using UnityEngine.EventSystems;

public class MarketWindow : MonoBehaviour, IEnhancedScrollerDelegate
{
	#region Fields 

	/// <summary>
	/// Catalog lists that getMarketEntry searches in the order cards, fighters, maps, episodes,
	/// misc, resources; campaignGames is not searched there.
	/// </summary>
	public List<MarketEntry> cards;
	public List<MarketEntry> fighters;
	public List<MarketEntry> maps;
	public List<MarketEntry> episodes;
	public List<MarketEntry> misc;	
	public List<MarketEntry> campaignGames;
	public List<MarketEntry> resources;
	/// <summary>
	/// Holds a reference to one of the catalog lists, or null for the games and exchange views.
	/// setActiveTab compares it by reference to decide whether the list must be rebuilt.
	/// </summary>
	private List <MarketEntry> currentTab = null;						
	private List <MapState> games = null;								
	/// <summary>
	/// Mixed list of MapState, ParseObject, ExchangeOrder and MarketEntry objects, shown in order
	/// by the scroller. It is allocated in Start, so filterEntries and the scroller callbacks
	/// depend on Start having run.
	/// </summary>
	private List <object> filteredTab = null;		
	private bool gamesTabSelected = false;
	private bool exchangeTabSelected = false;
	/// <summary>
	/// False while the frigate is away; setActiveTab then hides the scroller for the exchange and
	/// resources tabs and shows the countdown text.
	/// </summary>
	public bool resourcesEnabled {get;set;}
	public string messageOfTheDay {get;set;}
	/// <summary>
	/// A one-shot flag: the visible setter reads it when hiding the window, then resets it to
	/// false.
	/// </summary>
	public bool dontDisableMarketBlockOnClose {get;set;}
	/// <summary>
	/// Keys passed to setButtonGroup to pick which labels and tabs the navigation buttons get.
	/// </summary>
	private const string STORE = "store";
	private const string MAIN_MENU = "mainMenu";
	private const string RESOURCES = "resources";
	public Button creditsButton;
	public Button closeButton;
	public Canvas upperMarketObject;
	public Canvas lowerMarketObject; 
	public Image backGroundPrefab;
	public Button buyButtonPrefab;
	private float columnWidth;
	public List<Button> navigationButtons;	
	public Canvas canvas = null;
	public Text titleText = null;
	/// <summary>
	/// When non-empty, the market branch of filterEntries lists only the entry with this itemId.
	/// setActiveTab moves it into reloadDataSpotlight after using it, so reloadData can show the
	/// same filtered list again.
	/// </summary>
	private string itemToSpotlight = string.Empty;
	private string reloadDataSpotlight = string.Empty;
	public MarketEntryCellView marketEntryCellPrefab;
	public MapStateCellView mapStateCellPrefab;
	public ExchangeCellView exchangeCellPrefab;
	public EnhancedScroller menuScroller = null;
	[SerializeField]
	private int version = 0;
	/// <summary>
	/// The group last applied by setButtonGroup, which skips all work when asked for the same group
	/// again.
	/// </summary>
	private string currentButtonGroup = null;	
	//Resource collecting fields
	public Button frigate = null;
	public Button frigateCurrencyButton = null;
	public CountDownTextBox frigateText = null;
	public List<Button> previewMasks;
	/// <summary>
	/// Built from the server config in SetPriceOverrides; stays null when the config has no
	/// priceOverrides value.
	/// </summary>
	public Dictionary<string, int> overridePrices = null;
	public ProfileWindow profileWindow = null;
	private bool isVisible = false;
	public Button helpButton = null;
	#endregion	
	#region Properties
	
	/// <summary>
	/// The setter saves the time with ToString, and Start reads it back with DateTime.Parse, so a
	/// departure survives a restart.
	/// </summary>
	public DateTime frigateReturnTime
	{
		get { return frigateTime; }
		set
		{
			frigateTime = value;
			PlayerPrefs.SetString("frigateReturnTime", frigateTime.ToString());
		}
	}	
	private DateTime frigateTime = new DateTime();
	public bool visible
	{
		get 
		{
			return gameObject.activeSelf;
		}
		set 
		{
			// The object is activated before setActiveTab runs, so the visible check inside
			// setActiveTab already sees true and does not call back into this setter.
			gameObject.SetActive(value);
			if (value == true)
			{
				setActiveTab(MarketTab.games);
				frigate.gameObject.SetActive(resourcesEnabled);
				if (frigateCurrencyButton != null)
				{
					frigateCurrencyButton.gameObject.SetActive(false);
				}
				PersistantData.instance.cameraRig.marketBlockCamera.GetComponent<Camera>().enabled = true;
				PersistantData.instance.cameraRig.targetCamera.GetComponent<Camera>().enabled = false;
				PersistantData.instance.cameraRig.spaceCamera.GetComponent<Camera>().enabled = false;
			}
			else
			{
				// Clearing the tab and both flags makes the next setActiveTab call see a change
				// and rebuild the list.
				currentTab = null;
				gamesTabSelected = false;
				exchangeTabSelected = false;
				if (PersistantData.instance.cameraRig != null)
				{				
					if (PersistantData.instance.cameraRig.marketBlockCamera != null)
					{
						// The market-block camera stays on after closing only when the caller
						// asked for it, and only once, because the flag is reset right away.
						PersistantData.instance.cameraRig.marketBlockCamera.GetComponent<Camera>().enabled = dontDisableMarketBlockOnClose;
						dontDisableMarketBlockOnClose = false;
					}
					if (PersistantData.instance.cameraRig.targetCamera != null)
					{
						PersistantData.instance.cameraRig.targetCamera.GetComponent<Camera>().enabled = true;
					}
					if (PersistantData.instance.cameraRig.spaceCamera != null)
					{
						PersistantData.instance.cameraRig.spaceCamera.GetComponent<Camera>().enabled = true;
					}
				}
			}
			// Runs on both show and hide, so the credit labels are current either way.
			updateCreditsIndicator();
		}
	}
	#endregion

	private void Awake()
	{
		// Prices are overridden in Awake so catalog entries already have server prices before
		// Start or any purchase.
		SetPriceOverrides();
	}
	
	public void SetPriceOverrides()
	{
		Dictionary<string, object> localOverrides = null;
		// If the key is missing, localOverrides stays null and no prices change.
		ParseConfig.CurrentConfig.TryGetValue<Dictionary<string, object>>("priceOverrides", out localOverrides);
		
		if (localOverrides != null)
		{
			overridePrices = new Dictionary<string, int>();
			
			foreach (var kvp in localOverrides)
			{
				// Each call builds a fresh dictionary, so earlier overrides are replaced, not
				// merged. Convert.ToInt32 rounds fractional numbers to the nearest even integer
				// (2.5 becomes 2, 3.5 becomes 4). Keys with no catalog entry are still recorded.
				overridePrices.Add(kvp.Key, Convert.ToInt32(kvp.Value));
				
				var marketEntry = getMarketEntry(kvp.Key);
				if (marketEntry != null)
				{
					marketEntry.price = Convert.ToInt32(kvp.Value);
				}
			}
		}
	}
	
	public void Start()
	{
		// The window survives scene loads and listens for the BackButtonPressed notification,
		// which BackButtonPressed below handles.
		DontDestroyOnLoad(this.gameObject);
		NotificationCenter.DefaultCenter.AddObserver(this, "BackButtonPressed");

		creditsButton.setPointerEvent(PointerEventType.PointerDown, () => creditButtonCallback(), "accept");
		
		// Both canvases are switched on while setting up, then the whole window is hidden at the
		// end of the setup.
		upperMarketObject.gameObject.SetActive(true);
		lowerMarketObject.gameObject.SetActive(true);
		// A camera is filled in only when none was set on the canvas.
		if (upperMarketObject.worldCamera == null)
		{
			upperMarketObject.worldCamera = ApplicationManager.instance.cameraRig.uiCamera;
		}
		if (lowerMarketObject.worldCamera == null)
		{
			lowerMarketObject.worldCamera = ApplicationManager.instance.cameraRig.marketBlockCamera;
		}
		filteredTab = new List <object>();
		menuScroller.Delegate = this;
		updateCreditsIndicator();
		closeButton.setPointerEvent(PointerEventType.PointerDown, () => 
			UIManager.instance.toggleMenu(false), string.Empty);
		// The rest of Start still runs after the object is deactivated here.
		gameObject.SetActive(false);

		// Resources default to available and are turned off below only when a saved frigate return
		// time is still in the future.
		resourcesEnabled = true;
		setButtonFunction(frigate, string.Empty, MarketTab.resources);
		if (PlayerPrefs.HasKey("frigateReturnTime"))
		{
			frigateTime = DateTime.Parse(PlayerPrefs.GetString("frigateReturnTime"));
			if (frigateTime > DateTime.Now)
			{
				ApplicationManager.instance.marketWindow.resourcesEnabled = false;
				// The countdown calls animateFrigateArrival once the saved return time is reached.
				frigateText.setTargetTime(frigateTime, () =>
				{
					animateFrigateArrival();
				}, "Frigate will return in ", string.Empty);
				frigate.gameObject.SetActive(false);
			}
		}
		
		foreach (Button button in previewMasks)
		{
			button.gameObject.SetActive(false);
		}
		if (PlayerPrefs.HasKey("preferredColor"))
		{
			var preferredColor = PlayerPrefs.GetInt("preferredColor");
			// The range check stops a stale saved index from reading past the end of playerColors.
			if (preferredColor >= 0 && preferredColor < UIManager.instance.playerColors.Count)
			{
				var colorEntry = UIManager.instance.playerColors[preferredColor];
				setFighterPreferredColor(colorEntry.color);
			}
		}
		
		helpButton.setPointerEvent(PointerEventType.PointerDown, () => 
			TutorialManager.instance.showTutorialMenu(true), "accept");
			
		// After this, the credit labels refresh whenever StoreInventory reports a changed good
		// balance.
		StoreInventory.OnGoodBalanceChanged += updateCreditsIndicator;
	}
	
	/// <summary>
	/// Returns owned maps, or with nonPurchasedOnly the unowned maps that are not hidden. Owned
	/// hidden maps are still returned in the first mode. For example, a hidden map with balance 1
	/// is included by default but excluded when nonPurchasedOnly is true.
	/// </summary>
	public List<MarketEntry> getPurchasedMaps(bool nonPurchasedOnly = false)
	{
		var purchasedList = new List<MarketEntry>();
		foreach (var entry in ApplicationManager.instance.marketWindow.maps)
		{
			if (!nonPurchasedOnly && StoreInventory.GetItemBalance(entry.itemId) > 0)
			{
				purchasedList.Add(entry);
			}
			else if (nonPurchasedOnly && StoreInventory.GetItemBalance(entry.itemId) < 1 && !entry.hiddenInMarket)
			{
				purchasedList.Add(entry);
			}
		}
		return purchasedList;
	}
	
	/// <summary>
	/// Same two modes as getPurchasedMaps, limited to one fighter size class; page-break entries,
	/// which are section headers, are always skipped.
	/// </summary>
	public List<MarketEntry> getPurchasedShips(FighterType fighterType, bool nonPurchasedOnly = false)
	{
		var purchasedList = new List<MarketEntry>();
		foreach (var entry in ApplicationManager.instance.marketWindow.fighters)
		{
			if (!entry.pageBreak)
			{
				if (!nonPurchasedOnly && StoreInventory.GetItemBalance(entry.itemId) > 0 && entry.fighterType == fighterType)
				{
					purchasedList.Add(entry);
				}
				else if (nonPurchasedOnly && StoreInventory.GetItemBalance(entry.itemId) < 1 && !entry.hiddenInMarket && entry.fighterType == fighterType)
				{
					purchasedList.Add(entry);
				}
			}
		}
		return purchasedList;
	}

	public void setCloseButtonFunction(UnityAction callBack)
	{
		// Existing handlers are cleared first so only the given callback runs on pointer down.
		closeButton.removeAllPointerEvents();
		closeButton.setPointerEvent(PointerEventType.PointerDown, callBack, "back");
	}

	/// <summary>
	/// With the default empty tab, only the label text changes and the button's existing handlers
	/// are left in place. Callers rely on this when they add their own close handler right after.
	/// </summary>
	private void setButtonFunction(Button button, string textToShow, MarketTab tabToCall = MarketTab.empty)
	{
		if (tabToCall != MarketTab.empty)
		{
			button.removeAllPointerEvents();
			button.setPointerEvent(PointerEventType.PointerDown, () => 
				setActiveTab(tabToCall), "accept");
		}
		var typewriter = button.GetComponentInChildren<Typewriter>();
		if (typewriter != null)
		{
			typewriter.BeginDisplayMode(textToShow);
		}
	} 

	private void setButtonGroup(String groupType)
	{
		if (groupType == currentButtonGroup)
		{
			return;
		}
		// Assumes at least five navigation buttons. All five are shown first so each group starts
		// from the same state and then hides the ones it does not use.
		navigationButtons[0].gameObject.SetActive(true);
		navigationButtons[1].gameObject.SetActive(true);		
		navigationButtons[2].gameObject.SetActive(true);
		navigationButtons[3].gameObject.SetActive(true);
		navigationButtons[4].gameObject.SetActive(true);
		switch (groupType)
		{
			case STORE:
				setButtonFunction(navigationButtons[0], "Cards", MarketTab.cards);
				setButtonFunction(navigationButtons[1], "Fighters", MarketTab.fighters);	
				setButtonFunction(navigationButtons[2], "Maps", MarketTab.maps);
				setButtonFunction(navigationButtons[3], "Episodes", MarketTab.episodes);
				
				// With free episodes there is nothing to sell, so the Episodes button is hidden.
				if (PersistantData.instance.freeEpisodes)
				{
					navigationButtons[3].gameObject.SetActive(false);
				}
					
				setButtonFunction(navigationButtons[4], "Misc", MarketTab.misc);
				setButtonFunction(closeButton, "Back");
				closeButton.setPointerEvent(PointerEventType.PointerDown, () => 
					setActiveTab(MarketTab.games), "back");
				titleText.text = "Store";
				break;
			case MAIN_MENU:
				setButtonFunction(navigationButtons[0], "Store", MarketTab.store);
				setButtonFunction(navigationButtons[1], "Resources", MarketTab.resources);
				setButtonFunction(navigationButtons[2], "Games", MarketTab.games);
				setButtonFunction(navigationButtons[3], "Campaign", MarketTab.campaign);
				setButtonFunction(navigationButtons[4], "Profile", MarketTab.profile);
				setButtonFunction(closeButton, "Close");
				closeButton.setPointerEvent(PointerEventType.PointerDown, () => 
					UIManager.instance.toggleMenu(false), "back");
				titleText.text = "Star Engine";
				break;
			case RESOURCES:
				setButtonFunction(navigationButtons[0], "Exchange", MarketTab.exchange);
				setButtonFunction(navigationButtons[1], "Inventory", MarketTab.inventory);
				navigationButtons[2].gameObject.SetActive(false);
				navigationButtons[3].gameObject.SetActive(false);
				navigationButtons[4].gameObject.SetActive(false);
				setButtonFunction(closeButton, "Back");
				closeButton.setPointerEvent(PointerEventType.PointerDown, () => 
					setActiveTab(MarketTab.games), "back");
				titleText.text = "Resources";
				break;
		}
		// Recorded only after the switch, so an unknown group string still becomes current and
		// blocks a repeat call.
		currentButtonGroup = groupType;
	}
	
	/// <summary>
	/// Switches the view and rebuilds the list only when the content really changes. For example,
	/// pressing Maps twice reloads once, and Store and Cards share the cards list, so moving
	/// between them does not reload. Profile only shows the profile window and leaves the list as
	/// it was.
	/// </summary>
	public void setActiveTab(MarketTab tab)
	{
		// If the window was hidden, setting visible runs setActiveTab(games) first, then this call
		// continues with the requested tab.
		if (!visible)
		{
			visible = true;
		}
		menuScroller.gameObject.SetActive(true);
		frigateText.gameObject.SetActive(false);
		
		bool reloadData = false;
		
		// While the frigate is away, the countdown text replaces the list for both resource tabs.
		if ((tab == MarketTab.exchange || tab == MarketTab.resources) && !resourcesEnabled)
		{
			menuScroller.gameObject.SetActive(false);
			frigateText.gameObject.SetActive(true);
		}
		
		switch(tab)
		{
			case MarketTab.resources:
				setButtonGroup(RESOURCES);
				// Resources and Exchange show the same exchange list, so moving between them does
				// not reload.
				reloadData = !exchangeTabSelected; 
				exchangeTabSelected = true;
				currentTab = null;
				break;				
			case MarketTab.exchange:
				setButtonGroup(RESOURCES);
				reloadData = !exchangeTabSelected; 
				exchangeTabSelected = true;
				currentTab = null;
				break;
			case MarketTab.inventory:
				setButtonGroup(RESOURCES);	
				// Comparison is by reference, so it only notices a switch to a different catalog
				// list.
				reloadData = (currentTab != resources);
				currentTab = resources;				
				break;
			case MarketTab.store:
				setButtonGroup(STORE);
				reloadData = (currentTab != cards);
				currentTab = cards;	
				break;
			case MarketTab.cards:
				setButtonGroup(STORE);
				reloadData = (currentTab != cards);
				currentTab = cards;	
				break;
			case MarketTab.fighters:
				setButtonGroup(STORE);
				reloadData = (currentTab != fighters);
				currentTab = fighters;
				break;				
			case MarketTab.maps:
				setButtonGroup(STORE);
				reloadData = (currentTab != maps);
				currentTab = maps;
				break;				
			case MarketTab.episodes:
				setButtonGroup(STORE);
				reloadData = (currentTab != episodes);
				currentTab = episodes;
				break;				
			case MarketTab.misc:
				setButtonGroup(STORE);
				reloadData = (currentTab != misc);
				currentTab = misc;
				break;				
			case MarketTab.games:
				reloadData = !gamesTabSelected;
				gamesTabSelected = true;
				currentTab = null;	
				// The Games tab clears currentTab, so filterEntries takes the games branch.
				setButtonGroup(MAIN_MENU);	
				break;
			case MarketTab.campaign:
				reloadData = (currentTab != campaignGames);
				currentTab = campaignGames;	
				setButtonGroup(MAIN_MENU);
				break;
			case MarketTab.profile:
				// Profile changes no list state and leaves reloadData false.
				profileWindow.gameObject.SetActive(true);
				break;
			default:
				break;
		}
		if (tab != MarketTab.profile)
		{
			profileWindow.gameObject.SetActive(false);
		}
		// The empty tab keeps the games flag, so a call with no tab does not leave the games view.
		if (tab != MarketTab.games && tab != MarketTab.empty)
		{
			gamesTabSelected = false;
		}
		if (tab != MarketTab.exchange && tab != MarketTab.resources)
		{
			exchangeTabSelected = false;
		}
		
		if (reloadData)
		{
			// Scrolls back to the top before the new data loads. filterEntries uses the spotlight
			// here, then the value is kept for later reloadData calls and cleared for the next tab
			// change.
			menuScroller.ScrollPosition = 0;
			filterEntries();
			this.reloadDataSpotlight = this.itemToSpotlight;
			this.itemToSpotlight = string.Empty;
			menuScroller.ReloadData();	
		}
	}
	
	/// <summary>
	/// Rebuilds filteredTab for the current view. Branches are checked in this order: games,
	/// exchange, campaign, then a plain catalog list.
	/// </summary>
	private void filterEntries()
	{
		// With nothing selected, the previous contents are left as they are.
		if (currentTab == null && !gamesTabSelected && !exchangeTabSelected)
		{
			return;
		}
		var ownedItems = new List<MarketEntry>();
		filteredTab.Clear();
		// Position where the "Online Games" divider is inserted: 1, after the NewGame row, or 2
		// when a message of the day comes first. For example, with a message the order is
		// [message, NewGame, divider, games...].
		int offSetCounter = 1;
		if (gamesTabSelected)
		{
			if (messageOfTheDay != null && !String.IsNullOrEmpty(messageOfTheDay.Trim()))
			{
				var motd = new MapState();
				motd.pageBreak = true;
				motd.mapName = messageOfTheDay;
				filteredTab.Add(motd);
				offSetCounter++;
			}
			
			var newGame = new MapState();
			newGame.mapName = "NewGame";
			filteredTab.Add(newGame);
			
			
			var onlineDivider = new MapState();
			onlineDivider.pageBreak = true;
			onlineDivider.mapName = "Online Games";
			var removeList = new List<MapState>();
			var yourTurnList = new List<MapState>();
			// Expired games are only collected here and removed after the loop, once the
			// enumeration over onlineGames is done.
			foreach (var game in ApplicationManager.instance.onlineGames)
			{
				
				if (game.expireTime.fromUnixTime() > DateTime.Now)
				{
					// The in-memory state of the game being played is shown instead of its stored
					// copy.
					if (GameManager.instance.currentMapState != null && GameManager.instance.currentMapState.ObjectId == game.ObjectId)
					{
						filteredTab.Add(GameManager.instance.currentMapState);
					}
					else
					{
						bool dontAddToList = false;
						// In round 0, a game is hidden when the user's seat index is above 0 and
						// playersTurn is lower than it, unless a random match created it. For
						// example, with the user at index 2, playersTurn 1 hides it and
						// playersTurn 2 shows it. A user at index 0, or not found (-1), is never
						// hidden.
						if (game.round == 0)
						{
							//It might still be the players turn even if the player index is before playersTurn if the players index dosen't go in order ABCDEFG
							int myPlayerIndex = -1;
							int index = 0;
							foreach (var playerData in game.players)
							{
								if (playerData != null && ParseUser.CurrentUser != null && playerData.userId == ParseUser.CurrentUser.ObjectId)
								{
									myPlayerIndex = index;
								}
								index++;
							}
							if (myPlayerIndex > 0 && game.playersTurn < myPlayerIndex && !game.createdByRandom)
							{
								dontAddToList = true;
							}
						}
						if (!dontAddToList)
						{
							filteredTab.Add(game);
						}
					}
				}
				else
				{
					removeList.Add(game);
				}
			}
			// The divider goes in only if at least one online game row was added after the header
			// rows.
			if (ApplicationManager.instance.onlineGames != null && filteredTab.Count > offSetCounter)
			{
				filteredTab.Insert(offSetCounter, onlineDivider);
			}
			
			foreach (var game in removeList)
			{
				ApplicationManager.instance.removeGame(game);
			}
			removeList.Clear();
			
			var offlineDivider = new MapState();
			offlineDivider.pageBreak = true;
			offlineDivider.mapName = "Offline Games";
			// The offline divider appears only when there are offline games.
			if (ApplicationManager.instance.offlineGames != null && ApplicationManager.instance.offlineGames.Count > 0)
			{
				filteredTab.Add(offlineDivider);
			}
			var campaignList = new List<MapState>();
			foreach (var game in ApplicationManager.instance.offlineGames)
			{
				// Campaign games stay listed even after their expire time.
				if (game.expireTime.fromUnixTime() > DateTime.Now || game.isCampaignGame)
				{
					if (GameManager.instance.currentMapState != null && GameManager.instance.currentMapState.ObjectId == game.ObjectId)
					{
						if (GameManager.instance.currentMapState.isCampaignGame)
						{
							// Campaign games are put at the front and others at the end. For
							// example, offline [X, C1, C2] with C1 and C2 campaign games becomes
							// [C2, C1, X].
							campaignList.Insert(0, GameManager.instance.currentMapState);
						}
						else
						{
							campaignList.Add(GameManager.instance.currentMapState);
						}
					}
					else
					{
						if (game.isCampaignGame)
						{
							campaignList.Insert(0, game);
						}
						else
						{
							campaignList.Add(game);
						}
					}
				}
				else
				{
					removeList.Add(game);
				}
			}
			
			foreach (var game in removeList)
			{
				ApplicationManager.instance.removeGame(game);
			}
			removeList.Clear();
			filteredTab.AddRange(campaignList);
			
			var lobbyRequestList = new List<ParseObject>();
			var matchedList = new List<ParseObject>();
			var expiredList = new List<ParseObject>();
			
			bool foundMatch = false;
			// Each lobby request is sorted: a request whose id matches an online game's mapRequest
			// is removed, an expired one is left, and any other is listed under Lobby. A request
			// that is both matched and expired lands in both removal lists.
			foreach (var mapRequest in ApplicationManager.instance.mapRequests)
			{
				foundMatch = false;
				foreach (var gameState in ApplicationManager.instance.onlineGames)
				{
					if (gameState.mapRequest == mapRequest.ObjectId)
					{
						matchedList.Add(mapRequest);
						foundMatch = true;
					}
				}

				var expireDate = mapRequest.Get<long>("expireTime").fromUnixTime();

				if (expireDate > DateTime.Now)
				{
					if (!foundMatch)
					{
						lobbyRequestList.Add(mapRequest);
					}
				}
				else
				{
					expiredList.Add(mapRequest);
				}
			}
			
			foreach (var matchedRequest in matchedList)
			{
				ApplicationManager.instance.removeMapRequest(matchedRequest);
			}
			foreach (var expiredRequest in expiredList)
			{
				ApplicationManager.instance.leaveMapRequest(expiredRequest, true);
			}
			var lobbyDivider = new MapState();
			lobbyDivider.pageBreak = true;
			lobbyDivider.mapName = "Lobby";
			// Checked after the removal calls, so the count reflects whatever those calls left in
			// mapRequests.
			if (ApplicationManager.instance.mapRequests != null && ApplicationManager.instance.mapRequests.Count > 0)
			{
				filteredTab.Add(lobbyDivider);
			}
			filteredTab.AddRange(lobbyRequestList);
		}
		else if (exchangeTabSelected)
		{
			foreach (var item in ResourceManager.instance.exchangeOrders)
			{
				filteredTab.Add(item);
			}
		}
		else if (currentTab == campaignGames)
		{
			// PlayerPrefs.GetInt gives 0 when the key is missing. Without episode_2 and without
			// free episodes, progress above 10 is capped at 11, and the episode_2 purchase entry
			// plus an "Episode 2" header are put at the top.
			var availableIndex = PlayerPrefs.GetInt("AvailableCampaignIndex");
			if (StoreInventory.GetItemBalance("episode_2") <= 0 && !PersistantData.instance.freeEpisodes )
			{
				if (availableIndex > 10)
				{
					availableIndex = 11;
					//Add a purchase item for episode 2
					foreach (var item in episodes)
					{
						if (item.itemId == "episode_2")
						{
							filteredTab.Insert(0, item);
						}
					}
					var dividerEntry = new MarketEntry();
					dividerEntry.pageBreak = true;
					dividerEntry.description = "Episode 2";
					filteredTab.Insert(0, dividerEntry);
				}
			}
			var unlockedDivider = new MarketEntry();
			unlockedDivider.pageBreak = true;
			// Levels are listed from the highest unlocked down to 0, with a header each time the
			// episode name changes. For example, availableIndex 11 gives "Episode 1" and levels 11
			// to 2, then "Training" and levels 1 and 0. campaignGames needs at least
			// availableIndex + 1 entries.
			string lastLevelName = getEpisodeNameForCampaignLevelNumber(availableIndex);
			unlockedDivider.description = lastLevelName;
			filteredTab.Add(unlockedDivider);
			for (int i = availableIndex; i >= 0; i--)
			{
				var episodeName = getEpisodeNameForCampaignLevelNumber(i);
				if (episodeName != lastLevelName)
				{
					var dividerEntry = new MarketEntry();
					dividerEntry.pageBreak = true;
					dividerEntry.description = episodeName;
					lastLevelName = episodeName;
					filteredTab.Add(dividerEntry);
				}
				filteredTab.Add(this.campaignGames[i]);
			}
		}
		else
		{
			// Without a spotlight, owned non-consumable purchasable items go to a "Purchased"
			// section at the end. Two page breaks in a row are merged: the later one's text and id
			// overwrite the earlier shared catalog entry, so the change stays across reloads. With
			// a spotlight, only the matching item is listed.
			MarketEntry lastAddedItem = null;
			foreach (var item in currentTab)
			{
				if (!item.hiddenInMarket)
				{
					if (String.IsNullOrEmpty(itemToSpotlight))
					{
						if ((lastAddedItem != null) && (item.pageBreak && lastAddedItem.pageBreak))
						{
							lastAddedItem.description = item.description;
							lastAddedItem.itemId = item.itemId;
						}
						else if (!item.consumable  && item.purchaseable && StoreInventory.GetItemBalance(item.itemId) > 0)
						{
							ownedItems.Add(item);
						}
						else
						{
							filteredTab.Add(item);
							lastAddedItem = item;
						}
					}
					else if (item.itemId == itemToSpotlight)
					{
						filteredTab.Add(item);
					}
				}
			}
			if (String.IsNullOrEmpty(itemToSpotlight) && ownedItems.Count > 0)
			{
				var purchasedDivider = new MarketEntry();
				purchasedDivider.description = "Purchased";
				purchasedDivider.pageBreak = true;
				filteredTab.Add(purchasedDivider);
				foreach (var item in ownedItems)
				{
					filteredTab.Add(item);
				}
			}
		}
	}
	
	/// <summary>
	/// Scrolls to the first row matching sectionName, by mapName in the games view or by itemId
	/// otherwise. With no match, index ends equal to filteredTab.Count.
	/// </summary>
	public void centerOnSection(string sectionName)
	{
		int index = 0;
		if (this.gamesTabSelected)
		{
			foreach (var item in this.filteredTab)
			{
				if (typeof(ParseObject) == item.GetType())
				{
					if ((item as ParseObject).Get<string>("mapName") == sectionName)
					{
						break;
					}
				}
				else if ((item as MapState).mapName == sectionName)
				{
					break;
				}
				index++;
			}
		}
		else
		{
			foreach (var item in this.filteredTab)
			{
				if (sectionName == (item as MarketEntry).itemId)
				{
					break;
				}
				index++;
			}
		}
		this.menuScroller.JumpToDataIndex(index);
	}
	
	/// <summary>
	/// Rebuilds the current view with the spotlight from the last tab change, without resetting the
	/// scroll position.
	/// </summary>
	public void reloadData()
	{
		this.itemToSpotlight = this.reloadDataSpotlight;
		this.filterEntries();
		this.itemToSpotlight = string.Empty;
		this.menuScroller.ReloadData();
	}
	
	/// <summary>
	/// Levels 0 and 1 are Training, then each block of ten is one episode. For example, 2 to 11
	/// give ceil(0.1..1.0), which is Episode 1, and 12 gives ceil(1.1), which is Episode 2.
	/// </summary>
	private string getEpisodeNameForCampaignLevelNumber(int campaignIndex)
	{
		string episodeName = string.Empty;
		if (campaignIndex < 2)
		{
			episodeName = "Training";
		}
		else
		{
			episodeName = "Episode " + Mathf.Ceil((campaignIndex - 1.0f)/10.0f);
		}
		return episodeName;
	}
	
	
	private void BackButtonPressed (NotificationCenter.Notification notification)
	{
		// The back notification is ignored while the credits window or a preview is showing.
		if (upperMarketObject.gameObject.activeSelf && !ApplicationManager.instance.isCreditsWindowShowing && !PreviewFrame.showingPreview)
		{
			var pointerEvent = new PointerEventData(EventSystem.current);
			// Sending a pointer-down runs whichever close handler the current button group bound,
			// such as Back to games or closing the menu.
			ExecuteEvents.Execute(closeButton.gameObject, pointerEvent, ExecuteEvents.pointerDownHandler); //Closes the market window
		}
	}
	
	/// <summary>
	/// If the window was hidden, setting visible first opens the games tab. The spotlight is then
	/// set, and setActiveTab(tab) rebuilds the list only if the tab changes. With the default empty
	/// tab nothing reloads, so the spotlight waits for the next reload.
	/// </summary>
	public void showMarketWindow( MarketTab tab = MarketTab.empty, string itemName = "", bool setBackAsClose = false)
	{
		visible = true;
		//Since the market window is displayed over the hud
		UIManager.instance.hudAttributes.gameObject.SetActive(false);
		itemToSpotlight = itemName;
		setActiveTab(tab);
		if (setBackAsClose)
		{
			closeButton.setPointerEvent(PointerEventType.PointerDown, () => 
				UIManager.instance.toggleMenu(false), "back");
		}
	}

	public void buyItemButtonCallback(Button button, MarketEntry marketEntry)
	{
		try 
		{
			// Credits are taken locally before the server knows. If funds are insufficient, the
			// credits window opens and nothing else happens.
			StoreInventory.BuyItem(marketEntry.itemId, marketEntry.price);
		}
		catch (InsufficientFundsException)
		{
			//In case for what ever reason it looks like we have enough credits, but really we don't check the server
			ApplicationManager.instance.setCredtisWindowVisibility(true, true);
			return;
		}
		if (button != null)
		{ 
			if (marketEntry.consumable)
			{
				// Consumables keep their button and show the new count; other items are marked as
				// owned and the button is disabled.
				button.setIgnoreText("Quantity: " + StoreInventory.GetItemBalance(marketEntry.itemId));
			}
			else
			{
				button.setText("Acquired");
				button.interactable = false;
			}
		}
		var args = new Dictionary<string, object>();
		args.Add("itemName", marketEntry.itemId);
		args.Add("quantity", 1);
		args.Add("price", marketEntry.price);
		// The server transaction is queued with buyItemServerCallback, which reconciles or refunds
		// this local purchase.
		TransactionManager.instance.addTransaction("buyItem", args, buyItemServerCallback, true);	
		updateCreditsIndicator();
		SoundManager.PlaySFX(ApplicationManager.instance.cameraRig.targetCamera.gameObject, "purchase");
		// For ships, the user is offered to equip the fighter right away through setFighter.
		if (marketEntry.type == MarketEntryType.ship)
		{
			UserNotificationManager.instance.showConfirmationDialog("Would you like to set this fighter in your current set? (Set in profile window)", "Yes", "Equip Fighter", () =>
			{
				setFighter(marketEntry);
			}, "No");
		}
	}
	
	private void setFighter(MarketEntry chosenFighter)
	{
		// Saves the fighter id under a PlayerPrefs key for its size class; other types are
		// ignored.
		switch (chosenFighter.fighterType)
		{
			case FighterType.light:
				PlayerPrefs.SetString("userSmallShip", chosenFighter.itemId);
				break;
			case FighterType.medium:
				PlayerPrefs.SetString("userMediumShip", chosenFighter.itemId);
				break;
			case FighterType.heavy:
				PlayerPrefs.SetString("userHeavyShip", chosenFighter.itemId);
				break;
			default:
				break;
		}
	}
	
	private void buyItemServerCallback(int result, ParseException error, Dictionary<string, object> requestParameters)
	{
		// On a server error, one unit of the item is taken back and its current catalog price is
		// credited again. The list reloads now and again one frame later.
		if (error != null)
		{
			UserNotificationManager.instance.showConfirmationDialog("Error buying item: " +  error.Message + ". Credits refunded.", "Close", "Error");
			
			object itemNameObject = null;
			requestParameters.TryGetValue("itemName", out itemNameObject);
			if (itemNameObject != null)
			{
				var itemName = (string)itemNameObject;
				
				StoreInventory.TakeItem(itemName, 1);
				var market = getMarketEntry(itemName);
				if (market != null)
				{
					StoreInventory.AddCredits(market.price);
				}
			}
			StartCoroutine(reloadWithDelay(1));
			reloadData();
			return;
		}
		object parameterValue = null;
		var boughtItemName = "INVALID";
		requestParameters.TryGetValue("itemName", out parameterValue);
		if (parameterValue != null)
		{
			boughtItemName = (string)parameterValue;
		}
		// result is treated as the server's credit balance and replaces the local one. A missing
		// item name is recorded as "INVALID" and a missing quantity as -1.
		UserManager.instance.addItemToInventoryLocal(boughtItemName);
		
		//Set the credits to what the server value is returned.  This adjusts for transaction conflicts in multiple places.
		StoreInventory.SetCredits(result);
			
		//Sends notification to analytics
		parameterValue = null;
		var quantity = -1;
		requestParameters.TryGetValue("quantity", out parameterValue);
		if (parameterValue != null)
		{
			quantity = Convert.ToInt32(parameterValue);
		}
		
		var args = new Dictionary<string, object>{{"itemName", boughtItemName}, {"quantity", quantity}};
		Analytics.CustomEvent("Buy With Credits", args);
	}
	
	/// <summary>
	/// Waits the given number of frames, yielding null once per frame, then reloads the list.
	/// </summary>
	private IEnumerator reloadWithDelay(int numberOfFrames)
	{
		for (int i = 0; i < numberOfFrames; ++i)
		{
			yield return null;
		}
		reloadData();
		yield break;
	}
	
	public void animateFrigateDeparture()
	{
		// Does nothing without an Animator on the frigate.
		Animator animator = frigate.GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetTrigger("depart");
			var waitTime = 120;
			// A failed lookup can overwrite waitTime through the out parameter, so the default of
			// 120 is set again.
			if (!ParseConfig.CurrentConfig.TryGetValue<int>("frigateWaitTime", out waitTime)) waitTime = 120;
			// waitTime is read as minutes, plus 3 seconds. For example, 120 gives a return time 2
			// hours and 3 seconds from now, which the property setter also saves.
			TimeSpan frigateWaitTimeToAdd = new TimeSpan(0, waitTime, 3);
			frigateReturnTime = DateTime.Now + frigateWaitTimeToAdd;
			frigateText.setTargetTime(frigateReturnTime, () =>
			{
				animateFrigateArrival();
			}, "Frigate will return in ", string.Empty);
		}
	}
	
	/// <summary>
	/// Reverses the departure state: list shown, countdown hidden, frigate button back, resources
	/// enabled, list rebuilt.
	/// </summary>
	public void animateFrigateArrival()
	{
		Animator animator = frigate.GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetTrigger("goToIdle");
		}
		
		menuScroller.gameObject.SetActive(true);
		frigateText.gameObject.SetActive(false);

		frigate.gameObject.SetActive(true);
		resourcesEnabled = true;
		reloadData();
	}
	
	/// <summary>
	/// Saves the visibility of the upper canvas and the credits window, forces each on while its
	/// label is set to the soft-currency balance, then restores the saved state.
	/// </summary>
	public void updateCreditsIndicator(string productId = null, int balance = 0, int amountAdded = 0)
	{
		bool upperMarketVisible = upperMarketObject.gameObject.activeSelf;
		upperMarketObject.gameObject.SetActive(true);
		if (creditsButton != null)
		{
			creditsButton.setText(StoreInventory.GetItemBalance("currency_soft").ToString());
			upperMarketObject.gameObject.SetActive(upperMarketVisible);
		}
		upperMarketObject.gameObject.SetActive(upperMarketVisible);
		bool creditsWindowVisible = ApplicationManager.instance.isCreditsWindowShowing;
		ApplicationManager.instance.setCredtisWindowVisibility(true);
		
		if (ApplicationManager.instance.creditsWindowButton != null)
		{
			ApplicationManager.instance.creditsWindowButton.setText(StoreInventory.GetItemBalance("currency_soft").ToString());
		}
		ApplicationManager.instance.setCredtisWindowVisibility(creditsWindowVisible);
	}
	
	/// <summary>
	/// Applies the color to every fighter preview that has a Fighter component; entries without a
	/// preview are skipped.
	/// </summary>
	public void setFighterPreferredColor(Color color)
	{
		foreach (MarketEntry entry in fighters)
		{
			if (entry.previewObject != null)
			{
				Fighter fighter = entry.previewObject.GetComponent<Fighter>();
				if (fighter != null)
				{
					fighter.setHighlightColor(color, true);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the first entry whose itemId matches, searching the lists in a fixed order, or null
	/// when none matches.
	/// </summary>
	public MarketEntry getMarketEntry(string itemId)
	{
		MarketEntry foundEntry = null;
		foreach (MarketEntry entry in cards)
		{
			if (entry.itemId == itemId)
			{
				foundEntry = entry;
				break;
			}
		}
		if (foundEntry == null)
		{
			foreach (MarketEntry entry in fighters)
			{
				if (entry.itemId == itemId)
				{
					foundEntry = entry;
					break;
				}
			}
		}
		if (foundEntry == null)
		{
			foreach (MarketEntry entry in maps)
			{
				if (entry.itemId == itemId)
				{
					foundEntry = entry;
					break;
				}
			}
		}
		if (foundEntry == null)
		{
			foreach (MarketEntry entry in episodes)
			{
				if (entry.itemId == itemId)
				{
					foundEntry = entry;
					break;
				}
			}
		}
		if (foundEntry == null)
		{
			foreach (MarketEntry entry in misc)
			{
				if (entry.itemId == itemId)
				{
					foundEntry = entry;
					break;
				}
			}
		}
		if (foundEntry == null)
		{
			foreach (MarketEntry entry in resources)
			{
				if (entry.itemId == itemId)
				{
					foundEntry = entry;
					break;
				}
			}
		}
		return foundEntry;
	}
	
	public void loadMap(string levelName)
	{
		ApplicationManager.instance.loadLevel(levelName);
	}
	
	public void creditButtonCallback()
	{
		ApplicationManager.instance.setCredtisWindowVisibility(true, true);
	}

	public int GetVersion()
	{
		return version;
	}

	private void OnValidate()
	{
		try
		{
			checked
			{
				// checked makes overflow throw an OverflowException instead of wrapping, and the
				// catch logs it.
				version++;
			}
		}
		catch (OverflowException e)
		{
			Debug.Log("Market Version OverFlow, reseting to 0, " + e.ToString());
		}
	}
	
//EnhancedScroller implementation
    /// <summary>
    /// This tells the scroller the number of cells that should have room allocated. This should be the length of your data array.
    /// </summary>
    /// <param name="scroller">The scroller that is requesting the data size</param>
    /// <returns>The number of cells</returns>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        // The scroller allocates one cell per filteredTab row, so this must match what GetCellView
        // can index.
        return filteredTab.Count;
    }

    /// <summary>
    /// This tells the scroller what size a given cell will be.
    /// </summary>
    /// <param name="scroller">The scroller requesting the cell size</param>
    /// <param name="dataIndex">The index of the data that the scroller is requesting</param>
    /// <returns>The size of the cell</returns>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
		// Header rows (page-break MapState or MarketEntry) are 100 high; all other rows, including
		// lobby ParseObjects and exchange orders, are 200.
		float size = 200;
	    if (this.gamesTabSelected)
	    {
		    var mapState = this.filteredTab[dataIndex];
		    if (typeof(MapState) == mapState.GetType() && (mapState as MapState).pageBreak)
		    {
			    size = 100;
		    }
	    }
	    else if (this.exchangeTabSelected)
	    {
		    size = 200;
	    }
	    else if (this.filteredTab[dataIndex] is MarketEntry && (this.filteredTab[dataIndex] as MarketEntry).pageBreak)
	    {
		    size = 100;
	    }
		return size;
    }

    /// <summary>
    /// Gets the cell to be displayed. You can have numerous cell types, allowing variable cell sizes
    /// </summary>
    /// <param name="scroller">The scroller requesting the cell</param>
    /// <param name="dataIndex">The index of the data that the scroller is requesting</param>
    /// <param name="cellIndex">The index of the list. This will likely be different from the dataIndex if the scroller is looping</param>
    /// <returns>The cell for the scroller to use</returns>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
	    // Exact type checks are used, so only a MapState or a ParseObject of exactly that type
	    // gets data. Both use the map-state cell prefab.
	    if (this.gamesTabSelected)
	    {
		    var cellView = scroller.GetCellView(this.mapStateCellPrefab) as MapStateCellView;
		    if (typeof(MapState) == this.filteredTab[dataIndex].GetType())
		    {
			    cellView.SetData(this.filteredTab[dataIndex] as MapState);
		    }
		    else if (typeof(ParseObject) == this.filteredTab[dataIndex].GetType())
		    {
			    cellView.SetData(this.filteredTab[dataIndex] as ParseObject);
		    }
		    return cellView;
	    }
	    else if (this.exchangeTabSelected)
	    {
		    var exchangeOrder = this.filteredTab[dataIndex] as ExchangeOrder;
		    var cellView = scroller.GetCellView(this.exchangeCellPrefab) as ExchangeCellView;
		    cellView.SetData(exchangeOrder);
		    return cellView;
	    }
	    if (typeof(MapState) == this.filteredTab[dataIndex].GetType())
	    {
		    var cellView = scroller.GetCellView(this.mapStateCellPrefab) as MapStateCellView;
			cellView.SetData(this.filteredTab[dataIndex] as MapState);
			return cellView;
	    }
	    var marketEntry = this.filteredTab[dataIndex] as MarketEntry;
        var marketEntryCellView = scroller.GetCellView(this.marketEntryCellPrefab) as MarketEntryCellView;
        marketEntryCellView.SetData(marketEntry);
        return marketEntryCellView;
    }
	
	private void OnEnable()
	{
		// Each time the window is enabled outside the loading screen, after the first lifetime
		// session, an analytics event is sent and the video-ads tutorial is requested.
		if(!ApplicationManager.instance.loadingScreen.gameObject.activeSelf && ApplicationManager.instance.numberOfLifetimeSessions > 1)
	    {
		    Analytics.CustomEvent("Show Video Ads Tutorial");
		    TutorialManager.instance.showTutorial("videoAds", false);
	    }
	}
}
