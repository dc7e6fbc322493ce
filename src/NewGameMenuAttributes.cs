/*
 * Runs the new-game menu: a scroller of owned maps, the selected map's resource icons, and buttons
 * for offline, campaign and online games. Start wires the buttons and loads the map list.
 * Selecting a map records its name and scroll index, and loadData uses that index to center it
 * again. Each game button checks the player's game limits before handing off to UIManager.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.SceneManagement;
using EnhancedUI.EnhancedScroller;
using Parse;

public class NewGameMenuAttributes : MonoBehaviour, IEnhancedScrollerDelegate
{

	public List<FriendSlot> playerButtons;
	public GameObject playerSelectionWindow;
	public GameObject gameSelectionWindow;
	public Text statusBox;
	public Image previewThumbnail;
	public Text previewTitle;
	public Text previewDescription;
	public MFSWindow mfsWindow;
	public Button AIButton;
	public Button localPlayeyButton;
	public Button firstButton;
	public Button factionButton;
	public Button colorButton;
	public RectTransform addtionalConfigurationWindow;
	public RectTransform colorPallette;
	public RectTransform factionSelection;
	public List<Button> colorButtons;
	public List<Button> factionButtons;
	public List<Text> onlineMenuItemsToHide;
	public Button offlineGameButton;
	public Button campaignGameButton;
	public Button onlineVsFriendsGameButton;
	public Button onlineVsRandomGameButton;
	public Button closeNewGameButton;
	public List<Button> resourceAttributes;
	public UniqueButtonSelector buttonSelector;
	public string selectedBattleSpace {get;set;}
	private List<MarketEntry> maps;
	public EnhancedScroller mapScroller;
	public BattleSpaceCellView battleSpaceCellPrefab;
	public Sprite randomSymbol;
	private int scrollerIndex = 0;
	public UserNameInputBox inputBox;
	public Color defaultButtonColor;
	public Text noFoundFriendsText;

	/// <summary>
	/// Set at the end of Start; Unity calls OnEnable before Start, so OnEnable skips its work on
	/// first activation.
	/// </summary>
	private bool hasStarted = false;

    /// <summary>
    /// Initialization
    /// </summary>
    private void Start()
	{
        foreach (var friendSlot in playerButtons)
        {
            friendSlot.button.setPointerEvent(PointerEventType.PointerDown, () =>
            {
                addPlayerButton(friendSlot.button);
            });
        }
        // The selector starts with no buttons and is passed to each cell in GetCellView.
        buttonSelector.buttons = new List<Button>();

		buttonSelector.selectCallback = onSelect;
		buttonSelector.defaultSelected = 1;

		//sets the source of the data
		mapScroller.Delegate = this;
		loadData ();
		// Needs at least two entries after loadData; index 1 is the same value given as
		// defaultSelected.
		selectedBattleSpace = maps [1].friendlyName;

		// Unsubscribed in OnDestroy, since the event is static and would keep calling this
		// component after it is destroyed.
		StoreInventory.OnGoodBalanceChanged += updateQuantities;

		NotificationCenter.DefaultCenter.AddObserver (this, "BackButtonPressed");

		hasStarted = true;

        offlineGameButton.setPointerEvent(PointerEventType.PointerDown, () =>
        {
            onOfflineButton();
        });
        campaignGameButton.setPointerEvent(PointerEventType.PointerDown, () =>
        {
            onCampaignButton();
        });
        onlineVsFriendsGameButton.setPointerEvent(PointerEventType.PointerDown, () =>
        {
            onOnlineButton(false);
        });
        onlineVsRandomGameButton.setPointerEvent(PointerEventType.PointerDown, () =>
        {
            onOnlineButton(true);
        });
        closeNewGameButton.setPointerEvent(PointerEventType.PointerDown, () =>
        {
            onCancel();
        });
	}

	public string selectedBattleSpaceId {
		get{ return friendlyNameToItemId(selectedBattleSpace);}
	}

	private void updateQuantities(string itemId = "", int balance = 0, int amountAdded = 0){
		// Only acts while the menu is shown in the hierarchy and an item id was given.
		if(gameObject != null && gameObject.activeInHierarchy && !string.IsNullOrEmpty(itemId)){
			// centerOnBattleSpace matches friendly names, so the item's entry gives its name.
			MarketEntry marketEntry = ApplicationManager.instance.marketWindow.getMarketEntry(itemId);
			if(marketEntry != null){
				centerOnBattleSpace(marketEntry.friendlyName);
			}
		}
	}
	
	private string friendlyNameToItemId(string friendlyName){
		string itemId = string.Empty;
		
		foreach (var battleSpaceInfo in ApplicationManager.instance.marketWindow.maps) {
			// Only owned maps, those with a positive balance, count; the first with a matching
			// name wins, and none gives an empty string.
			if(StoreInventory.GetItemBalance(battleSpaceInfo.itemId) > 0 && friendlyName == battleSpaceInfo.friendlyName){
				itemId = battleSpaceInfo.itemId;
				break;
			}
		}
		return itemId;
	}

	private void centerOnBattleSpace(string battleSpaceName, bool waitUntilReload = true){
		// Counts owned maps from 1, so with owned maps A, B, C a name of B sets scrollerIndex to
		// 2. If no owned map matches, scrollerIndex and the selection keep their earlier values.
		int index = 0;
		foreach (var battleSpaceInfo in ApplicationManager.instance.marketWindow.maps) {
			if(StoreInventory.GetItemBalance(battleSpaceInfo.itemId) > 0){
				index++;
				if(battleSpaceName == battleSpaceInfo.friendlyName){
					scrollerIndex = index;
					selectedBattleSpace = battleSpaceInfo.friendlyName;
					break;
				}
			}
		}
		// With the default waitUntilReload the index is only stored, and loadData jumps to it
		// after the next reload.
		if(!waitUntilReload && scrollerIndex > 0 && mapScroller.gameObject.activeInHierarchy){
			mapScroller.JumpToDataIndex(scrollerIndex,0.5f,0.5f);
		}
	}

	public void loadData(){
		maps = new List<MarketEntry>();
		MarketEntry customMap = null;
		// Becomes false as soon as any visible map can still be bought.
		bool hasPaidMaps = true;
		
		foreach(var battleSpace in ApplicationManager.instance.marketWindow.maps){
			// Owned, purchaseable maps are listed; the NewGame entry is held back and marked as a
			// map type, which changes the shared market entry itself.
			if(StoreInventory.GetItemBalance(battleSpace.itemId) > 0 && battleSpace.purchaseable){
				maps.Add(battleSpace);
			}else if(battleSpace.itemId == "NewGame"){
				customMap = battleSpace;
				customMap.type = MarketEntryType.map;
			} else if(battleSpace.purchaseable && !battleSpace.hiddenInMarket){
				//available to purchase
				hasPaidMaps = false;
			}
		}
		
		// The custom map leads the list only while some map is still for sale, e.g. one unowned
		// visible map puts it at index 0.
		if(customMap != null && !hasPaidMaps){
			maps.Insert(0,customMap);
		}
		// Resetting the scroll before ReloadData starts the rebuilt list at the top; the jump then
		// centers the stored cell at 0.5 of the view.
		mapScroller.ScrollPosition = 0;
		mapScroller.ReloadData ();

		if (scrollerIndex > 0) {
			mapScroller.JumpToDataIndex(scrollerIndex,0.5f,0.5f);
		}
	}

	private void BackButtonPressed(NotificationCenter.Notification notification){
		UIManager.instance.cancelNewGame();	
	}
	
	/// <summary>
	/// Returns the number of cells in the list
	/// </summary>
	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		return maps.Count;
	}
	
	/// <summary>
	/// Returns the size of the cell.  
	/// Note: ALL CELLS SIZES MUST BE THE SAME!!
	/// </summary>
	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		// Fixed at 200 for every cell, as the scroller requires equal sizes.
		return 200f;
	}
	
	/// <summary>
	/// Returns the cell view for this index
	/// </summary>
	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
        // Reuses a recycled cell of the prefab type and fills it with this map.
        BattleSpaceCellView cellView = scroller.GetCellView(battleSpaceCellPrefab) as BattleSpaceCellView;

		cellView.SetData(maps[dataIndex],buttonSelector);
		return cellView;
	}
	
	
	private void onSelect(Button selectedButton) {
		// The button's text is taken as the map's friendly name; centering with the default flag
		// only records the index for the next reload.
		selectedBattleSpace = selectedButton.getText ();
		centerOnBattleSpace (selectedButton.getText ());

		MarketEntry marketEntry = ApplicationManager.instance.marketWindow.getMarketEntry (friendlyNameToItemId(selectedBattleSpace));
		// When no entry comes back, the resource buttons are left as they were.
		if (marketEntry != null) {
			// All resource buttons are hidden, then one is shown per resource on the map, in
			// order; resourceAttributes must hold at least as many buttons as the map has
			// resources.
			foreach (Button resourceButton in resourceAttributes) {
				resourceButton.gameObject.SetActive(false);
			}
			for (int i = 0; i < marketEntry.resourcesAvailableOnMap.Count; i++) {
				resourceAttributes[i].gameObject.SetActive(true);
				ResourceType resourceType = marketEntry.resourcesAvailableOnMap[i];
				resourceAttributes[i].image.sprite = ResourceManager.instance.resourceSprites[resourceType];
				resourceAttributes[i].setText(resourceType.ToString());
			}
		}
	}

	private void OnEnable(){
		if(hasStarted){
			// Re-highlights the remembered map, shows only the market block camera and rebuilds
			// the list.
			buttonSelector.setButtonSelected(selectedBattleSpace);

			PersistantData.instance.cameraRig.marketBlockCamera.GetComponent<Camera>().enabled = true;
			PersistantData.instance.cameraRig.targetCamera.GetComponent<Camera>().enabled = false;
			PersistantData.instance.cameraRig.spaceCamera.GetComponent<Camera>().enabled = false;
			loadData();
		}
	}

	public void addPlayerButton(Button button){
		UIManager.instance.addNewPlayer (button);
	}

	public void onCampaignButton(){
		// PlayerPrefs returns an empty string when no campaign level has been saved.
		string currentLevel = PlayerPrefs.GetString ("CurrentCampaignLevel");
		// Already in the campaign level's scene: closes this menu and returns to the market window
		// instead of reloading.
		if (currentLevel == SceneManager.GetActiveScene().name) {
			UIManager.instance.newGameMenuPrefab.gameObject.SetActive(false);
			ApplicationManager.instance.marketWindow.visible = true;
			UIManager.instance.toggleMenu ();
		} else if (!string.IsNullOrEmpty (currentLevel)) {
			ApplicationManager.instance.loadingScreen.gameObject.SetActive(true);
            if (BriefManager.instance != null)
            {
                BriefManager.instance.setBriefMenuVisible(false);
                BriefManager.instance.priorityBriefTriggered = false;
            }
            // Resumes the first saved offline campaign game; only without one is the level loaded
            // fresh.
            foreach (var mapState in ApplicationManager.instance.offlineGames)
            {
                if (mapState.isCampaignGame)
                {
                    GameManager.instance.loadGame(mapState);
                    return;
                }
            }
            ApplicationManager.instance.loadLevel (currentLevel);
		} else {
			// No saved campaign level means the campaign starts from the Parallax scene.
			ApplicationManager.instance.loadLevel ("Parallax");
		}
	}
	
	public void onOnlineButton(bool random){
		if(random){
            // Random matches are limited by pending map requests; with a limit of 3, three pending
            // requests block a fourth.
            if (ApplicationManager.instance.mapRequests.Count >= PersistantData.instance.maxMapRequests)
            {
                UserNotificationManager.instance.showConfirmationDialog(string.Format("Maximun number of Map Requests at one time is {0}.  Please wait for requests to be fullfilled before add a new one.", PersistantData.instance.maxMapRequests));
            }
            else
            {
                UIManager.instance.onlineGameSelection(random);
                TutorialManager.instance.showTutorial("multiplayerRandom");
            }
		}else{
		    // Friend games are limited by open online games, blocking at the limit itself.
		    if (ApplicationManager.instance.onlineGames.Count >= PersistantData.instance.maxOnlineGames)
            {
                UserNotificationManager.instance.showConfirmationDialog(string.Format("Maximun number of Online games at one time is {0}.  Please finish other games before starting a new one.", PersistantData.instance.maxOnlineGames));
            }
            else
            {
                UIManager.instance.onlineGameSelection(random);
                TutorialManager.instance.showTutorial("multiplayerFriends");
            }
		}
	}
	
	public void onOfflineButton(){
		// The dialog appears only once the count exceeds the limit: with a limit of 5, five open
		// games still allow the selection.
		if(ApplicationManager.instance.offlineGames.Count > PersistantData.instance.maxOfflineGames){
			UserNotificationManager.instance.showConfirmationDialog(string.Format("Maximun number of Offline games at one time is {0}.  Please finish other games before starting a new one.",PersistantData.instance.maxOfflineGames));
		}else{
			UIManager.instance.offlineGameSelection();
		}
	}
	
	
	public void onCancel(){
		UIManager.instance.cancelNewGame();
	}

	void OnDestroy() {
		StoreInventory.OnGoodBalanceChanged -= updateQuantities;
	}
}
