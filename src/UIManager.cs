/*
 * Builds the in-game HUD and the new-game setup menu when the scene starts, binds each button to a
 * handler chosen by the button's tag, and then runs the match setup flow. A player chooses online
 * or offline, fills slot buttons with human, AI, friend or random players, picks colors and
 * factions, and then launches a local match or asks the server to match players. The handlers
 * share the players list, the selected slot, the filled-slot counter, the next colorIndex and
 * factionIndex, the pool of free colors, and the isOnlineGame, vsRandom and isModifyingPlayer
 * flags. These must stay in step with the slot buttons: players[i] belongs to playerButtons[i].
 * resetNewGameSettings puts this state back to its starting values. The same singleton also drives
 * the confirmation dialog, the menu/market toggle, the brief buttons and the HUD tint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Parse;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    //Unity Properties
    //A list of levels to choose from
    public List<BattleSpaceConfiguration> availableLevels;

    /// <summary>
    /// Indexed by factionIndex. In Awake, faction buttons beyond this list's length are hidden, and
    /// faction buttons pass their label text back to be matched against factionName.
    /// </summary>
    public List<Faction> factions;
    /// <summary>
    /// Position in ApplicationManager.instance.onlineGames for the saved-game preview and for
    /// continue/remove. It wraps in paginateLevelSelect and falls back to 0 in
    /// updateLevelSelectPreviewFrame when the list has shrunk.
    /// </summary>
    private int levelIndex = 0;
    /// <summary>
    /// Players of the match being set up, kept in slot order so that players[i] is the player shown
    /// by playerButtons[i]. Insert and RemoveAt with slot indices depend on this. It is created in
    /// Start and recreated by newGameSelection and resetNewGameSettings.
    /// </summary>
    private List<Player> players;
    public Player playerPrefab;
    public RemotePlayer remotePlayerPrefab;
    /// <summary>
    /// Used in place, not instantiated: Awake reads its MenuAttributes and binds its buttons
    /// directly.
    /// </summary>
    public Canvas mainMenuPrefab;
    /// <summary>
    /// Awake replaces this reference with the clone it instantiates, so every later SetActive call
    /// acts on the scene copy.
    /// </summary>
    public NewGameMenuAttributes newGameMenuPrefab;
    /// <summary>
    /// Also replaced by its own instantiated clone in Awake.
    /// </summary>
    public Canvas gameHud;
    /// <summary>
    /// Defines the index space shared by colorIndex, colorsAvailable, lessDesirableColors,
    /// closeColors and the color buttons, whose positions match these entries one for one.
    /// </summary>
    public List<PlayerColor> playerColors;
    public static UIManager instance { get; private set; }
    /// <summary>
    /// Number of filled player slots. Each add increments it only while it is below
    /// colorButtons.Count - 1, each removal decrements it with a floor of 0, and launch requires it
    /// to be at least 2.
    /// </summary>
    private int currentPlayerIndex = 0;
    private List<MenuRow> infoRows;
    private MenuAttributes mainMenuAttributes;

    public HudAttributes hudAttributes;
    private NewGameMenuAttributes newGameMenuAttributes;
    /// <summary>
    /// After toggleMenu it mirrors whether the market window is visible; gameManagerNextStage also
    /// sets it directly before showing the new-game menu.
    /// </summary>
    public bool showingMenu { get; set; }
    private Vector3 infoPanelOrigin;

    public Button firstPlayerButton { get; private set; }
    /// <summary>
    /// The slot button that the next human, AI, friend or removal action applies to. It is set from
    /// the clicked button, or forced to slot 0, 1 or 2 while newGameSelection fills the default
    /// players.
    /// </summary>
    private FriendSlot currentPlayerSelected;

    /// <summary>
    /// Set only by newGameSelection, and only after the reachability check passes for online play.
    /// It switches labels, menu items and the player-adding paths.
    /// </summary>
    private bool isOnlineGame = false;

    /// <summary>
    /// While true, closing the menu through toggleMenu shows the brief menu again. briefMenu sets
    /// it; briefStart and a local launch clear it.
    /// </summary>
    private bool ShouldShowBriefOnMenuClose;
    public bool marketSpinningEnabled = true;
    /// <summary>
    /// Friend records for the friend slots in the current setup. A record is removed when its slot
    /// is removed (matched by objectId) or replaced (matched by id).
    /// </summary>
    public List<FriendData> selectedFriends { get; set; }
    /// <summary>
    /// Index into playerColors for the next player to be added. generateNextRandomIndices, a color
    /// button or modifyPlayer (from the slot tint) sets it.
    /// </summary>
    private int colorIndex = 0;
    private int factionIndex = 0;


    /// <summary>
    /// Pairs two palette indices. When generateNextRandomIndices picks colorIndex and
    /// closeColorIndex is still free, closeColorIndex is marked less desirable so later random
    /// picks avoid it while other colors remain.
    /// </summary>
    [System.Serializable]
    public class CloseColor
    {
        public int colorIndex;
        public int closeColorIndex;
    }

    /// <summary>
    /// Palette indices not yet used by a player in this setup. addPlayer removes the index whose
    /// color matches the new player; playerRemoval and colorButtonCallback put indices back, each
    /// only if missing.
    /// </summary>
    private List<int> colorsAvailable;
    /// <summary>
    /// Indices the random color pick avoids while a free color outside this list exists. It only
    /// grows until Awake or resetNewGameSettings rebuilds it.
    /// </summary>
    private List<int> lessDesirableColors;

    /// <summary>
    /// When true, the next human or AI choice replaces the player at the selected slot's index
    /// instead of appending a new player and a new slot.
    /// </summary>
    private bool isModifyingPlayer = false;
    public List<CloseColor> closeColors;
    public Image confirmationDialog;
    public Text confirmationDialogText;
    public Button confirmationDialogFirstButton;
    public Button confirmationDialogSecondButton;
    public Button confirmationDialogThirdButton;
    public Material planetBacksideMaterial;

    /// <summary>
    /// Counts slots filled with "Random" placeholders. Any value above zero makes launch send a
    /// joinGame request instead of starting a local match.
    /// </summary>
    private int randomPlayers = 0;

    // whether online is pressed
    private bool onlineGameSelected = false;

    // selection type
    private bool onlineSelectionType = false;

    // if vs. Random. Cannot invite friends
    private bool vsRandom = false;

    // if player is currently adding friend or not inviting
    private bool addingFriends = false;

    //Information Window assets
    public GameObject orientationDoodad;

    /// <summary>
    /// Sets up everything other components touch first, in order. The singleton check comes before
    /// any state is written, then the color pool, then the cloned HUD and new-game menu, then the
    /// button bindings and the faction and color button labels.
    /// </summary>
    private void Awake()
    {
        // Ensure no duplicate managers
        if (instance != null && instance != this)
        {
            // A second manager removes its whole GameObject and returns before it can overwrite
            // instance or clone another HUD and menu.
            Destroy(this.gameObject);
            return;
        }

        instance = this;
        selectedFriends = new List<FriendData>();

        // fill color choices at first
        colorsAvailable = new List<int>();
        lessDesirableColors = new List<int>();
        // Every palette entry starts free; with 8 colors, colorsAvailable becomes 0 through 7.
        for (var i = 0; i < playerColors.Count; i++)
        {
            colorsAvailable.Add(i);
        }

        mainMenuAttributes = mainMenuPrefab.GetComponent<MenuAttributes>();
        infoRows = mainMenuAttributes.infoPanelRows;



        //Instantiate the game HUD canvas;
        gameHud = Instantiate(gameHud);
        // Read from the clone so later HUD changes affect the visible copy.
        hudAttributes = gameHud.GetComponent<HudAttributes>();
        //	Instantiate the new game details menu
        newGameMenuPrefab = Instantiate(newGameMenuPrefab);
        //  assign its default values and button functions
        newGameMenuAttributes = newGameMenuPrefab.GetComponent<NewGameMenuAttributes>();

        newGameMenuAttributes.statusBox.text = "Add players to begin";
        firstPlayerButton = newGameMenuAttributes.firstButton;
        List<Button> buttons = new List<Button>();
        // Passing true includes inactive children, so buttons inside hidden windows and unused
        // slots are bound too.
        buttons.AddRange(gameHud.GetComponentsInChildren<Button>(true));
        buttons.AddRange(mainMenuPrefab.GetComponentsInChildren<Button>(true));
        buttons.AddRange(newGameMenuPrefab.GetComponentsInChildren<Button>(true));

        // Each button is bound once here by its current tag; slot buttons are bound again whenever
        // their tag changes.
        foreach (var button in buttons) {
            assignButtonFunctions(button);
        }


        //Factions
        for (int i = 0; i < newGameMenuAttributes.factionButtons.Count; i++)
        {
            // Extra faction buttons are hidden. With 6 buttons and 4 factions, buttons 4 and 5 go
            // inactive.
            if(i < factions.Count)
            {
                newGameMenuAttributes.factionButtons[i].setText(factions[i].factionName);
                newGameMenuAttributes.factionButtons[i].image.sprite = factions[i].factionIcon;
            }
            else
            {
                newGameMenuAttributes.factionButtons[i].gameObject.SetActive(false);
            }
        }


        // color
        for (int i = 0; i < newGameMenuAttributes.colorButtons.Count; i++)
        {
            // Color buttons beyond the palette length are left as they are, not hidden.
            if (i < playerColors.Count)
            {
                newGameMenuAttributes.colorButtons[i].setColor(playerColors[i].color, true);
                newGameMenuAttributes.colorButtons[i].setText(playerColors[i].friendlyName);
            }
        }

        newGameMenuAttributes.addtionalConfigurationWindow.gameObject.SetActive(false);

        //Hide the new game menu
        newGameMenuPrefab.gameObject.SetActive(false);

        //Set card slot buttons initially inactive;
        foreach (var cardSlot in hudAttributes.cardSlots)
        {
            cardSlot.interactable = false;
            cardSlot.gameObject.SetActive(false);
        }
        hudAttributes.cardsButton.gameObject.SetActive(false);
        hudAttributes.helpButton.gameObject.SetActive(false);
        // Hands the HUD buttons to GameManager and CardManager, so both singletons must already be
        // set when this Awake runs.
        GameManager.instance.setNextStageButton(hudAttributes.nextStageButton);
        CardManager.instance.setCardButtons(hudAttributes.cardSlots);
        CardManager.instance.setTradeCardsButton(hudAttributes.tradeCardsButton);
        // In a campaign scene the HUD starts hidden; Start repeats this once every Awake has run.
        if (CampaignLevelManager.instance != null) {
            gameHud.gameObject.SetActive(false);
        }
    }

    void Start()
    {
        // The players list is first created here rather than in Awake, so it is null until Start
        // has run.
        players = new List<Player>();
        // Closing the player-selection window while no player is being modified also calls
        // generateNextRandomIndices, which gives the first color and faction picks.
        setPlayerSelectionWindowEnabled(false);
        setMFSWindowEnabled(false);
        setGameSelectionWindowEnabled(false);
        FastSwitch.instance.switchButton = hudAttributes.fastSwitchButton;
        //hide game HUD
        if (CampaignLevelManager.instance != null) {
            gameHud.gameObject.SetActive(false);
        }
    }


    /*
    ___    __  ___   ___  ____  _  _   __  ____  
   / __)  /__\(  ,) / __)( ___)( \( ) /__\(  _ \ 
  ( ___) /(__)\ )  \( (__  )__)  )  ( /(__)\ )   /
   \___)(__)(__)(___/\___)(____)(_)\_)(__)(__) (_)
                                                  
      __  __  ____  _  _  ___  ___  ____  
     (  \/  )( ___)( \( )/ __)(___)/ ___) 
      )    (  )__)  )  (( (_-. (___)\___ \ 
     (_/\/\_)(____)(_)\_)\___/     (____/ 

 Assign the proper functions and events these buttons will  
 perform when the player interacts with them.               
                                                
 Edit Buttons in the scene inspector and assign appropriate tags
    */

    public void assignButtonFunctions(Button button)
    {
        // Runs on every call because slot buttons are bound again each time playerRemoval or
        // addNewPlayerSlot changes their tag.
        button.removeAllPointerEvents();
        //Set the correct callback to our buttons
        switch (button.gameObject.tag)
        {
            //HUD elements
            case "ToggleMenuButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => toggleMenu());
                    break;
                }
            
            case "NextStageButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => gameManagerNextStage(), buttonSound : "accept");
                    break;
                }
            case "CardButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => cardManagerToggleCards(), buttonSound : "accept");
                    break;
                }
            case "TradeCardsButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => tradeCards(), buttonSound : "accept");
                    break;
                }
            //Miscilanious Buttons
            case "ToggleScreenOrientation":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => toggleScreenOrientation());
                    break;
                }
            //Menu Buttons
            //Main Menu
            case "NewGameMenuButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => showNewGameMenu(), buttonSound: "accept");
                    break;
                }
            case "AddNewPlayerButton":
                {
                    // The lambda captures the clicked button so the handler can find which slot
                    // was pressed.
                    button.setPointerEvent(PointerEventType.PointerDown, () => addNewPlayer(button), buttonSound: "accept");
                    break;
                }

            case "CancelNewGame":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => cancelNewGame(), buttonSound: "back");
                    break;
                }
            case "ModifyPlayerButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => modifyPlayer(button), buttonSound: "back");
                    break;
                }
            case "PlayerSelectionHuman":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => playerSelectionHuman(), buttonSound: "accept");
                    break;
                }
            case "PlayerSelectionAI":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => playerSelectionAI(), buttonSound: "accept");
                    break;
                }
            case "PlayerRemoval":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => playerRemoval(), buttonSound: "back");
                    break;
                }
            case "PlayerSelectionWindowClose":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => setPlayerSelectionWindowEnabled(false), buttonSound: "back");
                    break;
                }

            case "NewGameLaunchButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => newGameLaunch(), buttonSound: "accept");
                    break;
                }
            case "OnSelectCard":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => onSelectCard(button));
                    break;
                }
            case "FeedBackButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => onFeedBackButtonPressed());
                    break;

                }
            case "LevelPreviewRight":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => paginateLevelSelect(true));
                    break;
                }
            case "LevelPreviewLeft":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => paginateLevelSelect(false));
                    break;
                }
            case "OnPressFacebookButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => onPressFacebookButton());
                    break;
                }
            case "OnlineGameSelection":
                {
                    // The online button always passes false, so vsRandom comes from
                    // offlineGameSelection when onlineSelectionType is set.
                    button.setPointerEvent(PointerEventType.PointerDown, () => onlineGameSelection(false), buttonSound : "accept");
                    break;
                }
            case "OfflineGameSelection":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => offlineGameSelection(), buttonSound : "accept");
                    break;
                }
            case "GameSelectionWindowClose":
                {
                    // Closing the game-selection window also cancels the whole setup, which
                    // destroys any players already added.
                    button.setPointerEvent(PointerEventType.PointerDown, () => {setGameSelectionWindowEnabled(false); cancelNewGame();}, buttonSound : "back");
                    break;
                }
            case "MFSWindowClose":
                {
                    // Closing the friend list goes back to the player-selection window instead of
                    // to the slot list.
                    button.setPointerEvent(PointerEventType.PointerDown, () => { setMFSWindowEnabled(false); setPlayerSelectionWindowEnabled(true);}, buttonSound: "back");
                    break;
                }
            case "MFSFriendButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => mfsFriendButton(button), buttonSound : "accept");
                    break;
                }
            case "MFSPaginateLeft":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => mfsPaginate(false));
                    break;
                }
            case "MFSPaginateRight":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => mfsPaginate(true));
                    break;
                }
            case "FacebookInviteButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => facebookInvite());
                    break;
                }
            case "ContinueGameButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => continueGame());
                    break;
                }
            case "RemoveGameSave":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => removeGameSave());
                    break;
                }
            //FastSwitch Buttons
            case "FastSwitchLeft":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => fastSwitch(false));
                    break;
                }
            case "FastSwitchRight":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => fastSwitch(true));
                    break;
                }
            case "FastSwitchSelect":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => fastSwitchSelect());
                    break;
                }
            case "BriefStartButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => briefStart());
                    break;
                }
            case "BriefMenuButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => briefMenu(), buttonSound : "accept");
                    break;
                }
            case "CampaignButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => campaignButton());
                    break;
                }
            case "ColorPaletteButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => colorPalatteCallback(), buttonSound : "accept");
                    break;
                }
            case "FactionSelectionButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => factionSelectionCallback(), buttonSound : "accept");
                    break;
                }
            case "ColorButton":
                {
                    button.setPointerEvent(PointerEventType.PointerDown, () => colorButtonCallback(button), buttonSound : "accept");
                    break;
                }
            case "FactionButton":
                {
                    // Passes the label text; factionButtonCallback finds the faction by comparing
                    // it to factionName.
                    button.setPointerEvent(PointerEventType.PointerDown, () => factionButtonCallback(button.getText()), buttonSound : "accept");
                    break;
                }
            case "OpenMarketButton" :
                {
                    // Toggles the menu first, then shows the market window on an empty tab.
                    button.setPointerEvent(PointerEventType.PointerDown, () =>
                    {
                        toggleMenu();
                        ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.empty, string.Empty);
                    }, buttonSound : "accept");
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Gives back the previously chosen color before adopting the clicked one. With colorIndex 3
    /// and button 5 clicked, 3 returns to colorsAvailable and colorIndex becomes 5. Index 5 is
    /// taken out of the pool only when addPlayer uses it.
    /// </summary>
    private void colorButtonCallback(Button button)
    {
        getFriendSlotFromButton(button);
        newGameMenuAttributes.colorButton.setColor(button.image.color, true);
        newGameMenuAttributes.colorButton.setText(button.getText());
        if (!colorsAvailable.Contains(colorIndex))
        {
            colorsAvailable.Add(colorIndex);
        }

        // Color buttons sit in palette order, as set up in Awake, so the button's position is its
        // palette index.
        colorIndex = newGameMenuAttributes.colorButtons.IndexOf(button);
        // Redraws the palette so the color given back is shown again.
        colorPalatteCallback();
    }

    /// <summary>
    /// Scans every faction without stopping, so with duplicate names the last match wins. An
    /// unknown name leaves factionIndex and the faction button unchanged.
    /// </summary>
    private void factionButtonCallback(string factionName)
    {
        int count = 0;
        foreach(var faction in factions)
        {
            if(faction.factionName == factionName)
            {
                newGameMenuAttributes.factionButton.image.sprite = faction.factionIcon;
                newGameMenuAttributes.factionButton.setText(faction.factionName);
                factionIndex = count;
            }
            count ++;
        }
    }
        

    private void factionSelectionCallback()
    {
        // The color palette and the faction list share one configuration window, and only one of
        // them is shown at a time.
        newGameMenuAttributes.addtionalConfigurationWindow.gameObject.SetActive(true);
        newGameMenuAttributes.colorPallette.gameObject.SetActive(false);
        newGameMenuAttributes.factionSelection.gameObject.SetActive(true);
    }
    private void colorPalatteCallback()
    {
        //only show the color button only in current player's slot
        for (int i = 0; i < newGameMenuAttributes.colorButtons.Count; i++)
        {
            // Hides colors already taken by players; the current player's own color was given back
            // to the pool before this runs from a color button.
            if (!colorsAvailable.Contains(i))
            {

                newGameMenuAttributes.colorButtons[i].gameObject.SetActive(false);
            }
            else
            {
                newGameMenuAttributes.colorButtons[i].gameObject.SetActive(true);
            }
        }

        newGameMenuAttributes.addtionalConfigurationWindow.gameObject.SetActive(true);
        newGameMenuAttributes.colorPallette.gameObject.SetActive(true);
        newGameMenuAttributes.factionSelection.gameObject.SetActive(false);

    }

    private void campaignButton()
    {
        StartCoroutine(campaignButtonEnumerator());
    }

    /// <summary>
    /// Clears every fortress material and the existing players, then marks the next scene as a new
    /// offline game. The campaign level stored under the CurrentCampaignLevel PlayerPrefs key is
    /// loaded when present. Otherwise the menu is toggled and the Parallax level is loaded through
    /// ApplicationManager.
    /// </summary>
    private IEnumerator campaignButtonEnumerator()
    {
        // reset fortress material
        foreach(var playerColor in playerColors)
        {
            playerColor.fortressMaterial = null;
        }

        GameManager.instance.deletePlayers();

        ApplicationManager.instance.persistantData.isNewGame = true;
        ApplicationManager.instance.persistantData.isOnlineGame = false;

        string levelToLoad = PlayerPrefs.GetString("CurrentCampaignLevel");
        if (!string.IsNullOrEmpty(levelToLoad))
        {
            //Load the game
            ApplicationManager.instance.loadingScreen.gameObject.SetActive(true);

            // Hides the brief menu and clears its priority flag before the scene change.
            if (BriefManager.instance != null)
            {
                BriefManager.instance.setBriefMenuVisible(false);
                //this causes the brief to hide longer if we've previously played a game after mastering the brief theater
                BriefManager.instance.priorityBriefTriggered = false;
            }
            gameHud.gameObject.SetActive(false);

            // Keeps the loading screen on for one second before Application.LoadLevel replaces the
            // scene.
            yield return new WaitForSeconds(1f);
            Application.LoadLevel(levelToLoad);

        }
        else
        {
            toggleMenu();
            ApplicationManager.instance.loadLevel("Parallax");

        }

    }

    /// <summary>
    /// Hides the brief, shows the HUD and opens the menu. It sets ShouldShowBriefOnMenuClose so
    /// that closing the menu later brings the brief back, and restores the system sleep timeout.
    /// </summary>
    private void briefMenu()
    {
        BriefManager.instance.setBriefMenuVisible(false);
        gameHud.gameObject.SetActive(true);
        toggleMenu();
        ShouldShowBriefOnMenuClose = true;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
        
    private void briefStart()
    {
        // The brief is closed and the HUD shown only when there is no current brief or the brief
        // does not continue on click. In every case the start press is then forwarded to
        // BriefManager.
        if(BriefManager.instance.currentBrief == null || !BriefManager.instance.continueBriefOnClick)
        {
            BriefManager.instance.setBriefMenuVisible(false);
            gameHud.gameObject.SetActive(true);
            ShouldShowBriefOnMenuClose = false;
            ApplicationManager.instance.fastSwitch.gameObject.SetActive(true);
        }
        BriefManager.instance.startButtonCallback();
    }
    private void fastSwitchSelect()
    {
        ApplicationManager.instance.fastSwitch.selectCurrentCameraTarget();
    }
        
    private void fastSwitch(bool right)
    {
    }
        
    private void updateGames()
    {
    }
    private void removeGameSave()
    {
        // Removes nothing when levelIndex is past the end of the list, but still refreshes the
        // menu.
        if (levelIndex < ApplicationManager.instance.onlineGames.Count)
        {
            ApplicationManager.instance.removeGame(ApplicationManager.instance.onlineGames[levelIndex]);
        }
        updateGameMenu();
    }

    /// <summary>
    /// Loads the selected saved game only if it is not the map already loaded. Existing players are
    /// deleted first whenever another game is loaded; the loaded game keeps its players.
    /// </summary>
    private void continueGame()
    {
        // Does nothing when there are no saved games or levelIndex is out of range.
        if (ApplicationManager.instance.onlineGames != null && ApplicationManager.instance.onlineGames.Count > 0 && levelIndex < ApplicationManager.instance.onlineGames.Count)
        {

            if (GameManager.instance.currentMapState != null)
            {
                // Compares ObjectIds, so tapping continue on the game already loaded does not
                // reload it.
                if (GameManager.instance.currentMapState.ObjectId != ApplicationManager.instance.onlineGames[levelIndex].ObjectId)
                {
                    GameManager.instance.deletePlayers();
                    GameManager.instance.loadGame(ApplicationManager.instance.onlineGames[levelIndex], false);
                }

            }
            else
            {
                GameManager.instance.deletePlayers();
                GameManager.instance.loadGame(ApplicationManager.instance.onlineGames[levelIndex], false);
            }

        }
    }

    private void facebookInvite()
    {
        UserManager.instance.inviteFriends();
    }

    private void mfsPaginate(bool right) {
        newGameMenuAttributes.mfsWindow.paginate(right);
    }

    public void setMFSFriends(List<FriendData> friends) {
        newGameMenuAttributes.mfsWindow.populate(friends);
    }

    //enter the new game menu
    public void offlineGameSelection() 
    {
        // When onlineSelectionType is set, the offline button starts an online game against random
        // players.
        if (onlineSelectionType)
        {
            vsRandom = true;
            newGameSelection(true);
        }
        else
            newGameSelection(false);
    }

    public void onlineGameSelection(bool _vsRandom)
	{
        // A logged-in user whose username is longer than 15 characters gets the user input box;
        // without a logged-in user the box is left as it was.
        if(ParseUser.CurrentUser != null)
        {
            if(ParseUser.CurrentUser.Username.Length > 15)
            {
                setUserInputBoxVisible(true);
            }
            else
            {
                setUserInputBoxVisible(false);
            }
        }
        vsRandom = _vsRandom;
        newGameSelection(true);
    }

    /// <summary>
    /// Resets the setup and fills the first slots. Online, only slot 0 is filled with the local
    /// user. Offline, slot 0 gets a human and slots 1 and 2 get AI players, giving a ready
    /// three-player match with currentPlayerIndex 3 and slot 3 showing "+ Add Player".
    /// </summary>
    private void newGameSelection(bool online)
    {
        // bool whether online is pressed
        onlineGameSelected = online;
        if (online)
        {
            // Returns before any setup state is reset, so isOnlineGame keeps its earlier value,
            // while onlineGameSelected has already been set true.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                UserNotificationManager.instance.showConfirmationDialog("Unable to connect to Internet", "Close", "Star Engine");
                return;
            }
            isOnlineGame = true;
        }
		else 
        {
            isOnlineGame = false;
        }

        // reset fortress material
        foreach(var playerColor in playerColors)
        {
            playerColor.fortressMaterial = null;
        }
        
        // Starts over with an empty player list, counter 0 and slot 0 selected, then picks the
        // first player's random color and faction.
        players = new List<Player>();
        currentPlayerIndex = 0;
        currentPlayerSelected = newGameMenuAttributes.playerButtons[0];
        generateNextRandomIndices();


        // manually assign first player
        PlayerColor firstPlayerColor = playerColors[colorIndex];
        string friendlyName = playerColors[colorIndex].friendlyName;

        if (online) {
            friendlyName = ParseUser.CurrentUser.Username;

        }
        // With no user logged in, the first player has no objectId.
        PlayerConfiguration playerConfig = new PlayerConfiguration(firstPlayerColor, factions [factionIndex], true, false, friendlyName, ParseUser.CurrentUser != null ? ParseUser.CurrentUser.ObjectId : null, UserManager.instance.facebookId, null);
        // isFirstPlayer makes the online path add the player and return without opening windows;
        // offline it takes the normal "Human Player" path.
        playerSelectionHuman(configuration: playerConfig, isFirstPlayer:true);


        // if online, first player is player, no need to pass through initial selection
        if (isOnlineGame)
        {
            // Shows the profile picture on slot 0 and copies the Facebook id and Parse objectId
            // onto the player just added.
            currentPlayerSelected.loadFacebookProfilePicture(UserManager.instance.facebookId);
            if (players != null && players.Count > 0)
            {
                players[0].faceBookId = UserManager.instance.facebookId;
                if (ParseUser.CurrentUser != null)
                {
                    players[0].objectId = ParseUser.CurrentUser.ObjectId;
                }
            }
        }
        else
        {
            // Each playerSelectionAI call adds a player, opens the next slot and picks the next
            // free color, so the two AI players get different colors.
            currentPlayerSelected = newGameMenuAttributes.playerButtons[1];
            playerSelectionAI();
            currentPlayerSelected = newGameMenuAttributes.playerButtons[2];
            playerSelectionAI();
        }


        setGameSelectionWindowEnabled(false);

    }

    public void onFacebookComplete()
    {
        // Updates slot 0's picture only while that slot is shown, but always copies the ids onto
        // the first player when there is one.
        if (newGameMenuAttributes.playerButtons[0].gameObject.activeSelf)
        {
            newGameMenuAttributes.playerButtons[0].loadFacebookProfilePicture(UserManager.instance.facebookId);
        }
        if (players != null && players.Count > 0)
        {
            players[0].faceBookId = UserManager.instance.facebookId;
            if (ParseUser.CurrentUser != null)
            {
                players[0].objectId = ParseUser.CurrentUser.ObjectId;
            }
        }
    }

    private void onPressFacebookButton()
    {
        // Acts as a toggle: logs out when logged in, otherwise starts the login through
        // UserManager.
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }
        else
        {
            UserManager.instance.facebookLogOn();
        }
    }

    private BattleSpaceConfiguration getConfigurationByName(string level)
    {
        // Returns the first configuration whose levelName matches, or null when none does.
        BattleSpaceConfiguration configuration = null;
        foreach (var config in availableLevels)
        {
            if (config.levelName == level)
            {
                configuration = config;
                break;
            }
        }
        return configuration;
    }

    public void updateLevelSelectPreviewFrame() 
    {
        if (mainMenuAttributes != null && mainMenuAttributes.levelImage != null && ApplicationManager.instance.onlineGames != null && ApplicationManager.instance.onlineGames.Count > 0)
        {
            // Brings levelIndex back to 0 when the saved-game list has shrunk below it.
            if (levelIndex >= ApplicationManager.instance.onlineGames.Count)
            {
                levelIndex = 0;
            }
            BattleSpaceConfiguration configuration = getConfigurationByName(ApplicationManager.instance.onlineGames[levelIndex].mapName);
            // An unknown map name leaves the previous thumbnail in place.
            if(configuration != null)
            {
                mainMenuAttributes.levelImage.sprite = configuration.thumbnail;
            }

            updateGameMenu();
        }
    }

    /// <summary>
    /// Wraps around at both ends. Example: with 3 games, going right from index 2 gives 0, and
    /// going left from 0 gives 2. With no games, the index stays 0.
    /// </summary>
    private void paginateLevelSelect(bool right)
    {
        if (right)
        {
            levelIndex++;
            if (levelIndex >= ApplicationManager.instance.onlineGames.Count)
            {
                levelIndex = 0;
            }
        }
        else
        {
            levelIndex--;
            if (levelIndex < 0)
            {
                levelIndex = Mathf.Max(0, ApplicationManager.instance.onlineGames.Count - 1);
            }
        }
        updateLevelSelectPreviewFrame();
    }
    private void onFeedBackButtonPressed()
    {

        GameManager.instance.showFeedBackMenu();
    }

    private void onSelectCard(Button button)
    {
        CardManager.instance.onSelectCard(button);
    }

    public void showDialog(string message, string firstButtonText, UnityAction firstButtonCallback, string secondButtonText = "", UnityAction secondButtonCallback = null, string thirdButtonText = "", UnityAction thirdButtonCallback = null)
    {
        // All three buttons are hidden first, and then only those with both text and a callback
        // are shown. An empty message keeps whatever text the dialog already had.
        confirmationDialog.gameObject.SetActive(true);
        confirmationDialogFirstButton.gameObject.SetActive(false);
        confirmationDialogSecondButton.gameObject.SetActive(false);
        confirmationDialogThirdButton.gameObject.SetActive(false);
        if (confirmationDialogText != null && !string.IsNullOrEmpty(message))
        {
            confirmationDialogText.text = message;
        }
        //check for how many arguments are used
        if(string.IsNullOrEmpty(secondButtonText) && secondButtonCallback == null)
        {
            //1 button not set
            if (!string.IsNullOrEmpty(firstButtonText) && firstButtonCallback != null && confirmationDialogThirdButton != null)
            {
                confirmationDialogThirdButton.gameObject.SetActive(true);
                confirmationDialogThirdButton.setText(firstButtonText);
                // Each button runs its callback and then closes the dialog.
                confirmationDialogThirdButton.setPointerEvent(PointerEventType.PointerDown, () =>
                {
                    firstButtonCallback();
                    hideDialog();
                });
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(firstButtonText) && firstButtonCallback != null && confirmationDialogFirstButton != null)
            {
                confirmationDialogFirstButton.gameObject.SetActive(true);
                confirmationDialogFirstButton.setText(firstButtonText);
                confirmationDialogFirstButton.setPointerEvent(PointerEventType.PointerDown, () =>
                {
                    firstButtonCallback();
                    hideDialog();
                });
            }
            if (!string.IsNullOrEmpty(secondButtonText) && secondButtonCallback != null && confirmationDialogSecondButton != null)
            {
                confirmationDialogSecondButton.gameObject.SetActive(true);
                confirmationDialogSecondButton.setText(secondButtonText);
                confirmationDialogSecondButton.setPointerEvent(PointerEventType.PointerDown, () =>
                {
                    secondButtonCallback();
                    hideDialog();
                });
            }
            if (!string.IsNullOrEmpty(thirdButtonText) && thirdButtonCallback != null && confirmationDialogThirdButton != null)
            {
                confirmationDialogThirdButton.gameObject.SetActive(true);
                confirmationDialogThirdButton.setText(thirdButtonText);
                confirmationDialogThirdButton.setPointerEvent(PointerEventType.PointerDown, () =>
                {
                    thirdButtonCallback();
                    hideDialog();
                });
            }
        }
        
    }

    public void hideDialog()
    {
        // Clears the text and removes the onClick listeners of the first two buttons before hiding
        // the dialog.
        confirmationDialogText.text = string.Empty;
        confirmationDialogFirstButton.onClick.RemoveAllListeners();
        confirmationDialogSecondButton.onClick.RemoveAllListeners();
        confirmationDialog.gameObject.SetActive(false);
    }
    private void newGameLaunch()
    {
        // trigger enable notification. Then start game
        if(isOnlineGame)
            UserManager.instance.tryEnableNotifications(()=>StartCoroutine(newGameLaunchEnumerator()));
        else
            StartCoroutine(newGameLaunchEnumerator());
    }
    /// <summary>
    /// Checks the setup and then either sends a matchmaking request or starts a local match. An
    /// empty argument means the map chosen in the new-game menu. GameManager's players are deleted
    /// at the start, before any check, so this happens even when validation fails.
    /// </summary>
    private IEnumerator newGameLaunchEnumerator(string levelToLoad = "")
    {
        if(levelToLoad == string.Empty)
        {
            levelToLoad = newGameMenuAttributes.selectedBattleSpaceId;

        }

        GameManager.instance.deletePlayers();
        // check for atleast 1 human
        bool hasOneHuman = false;
        foreach (var player in players)
        {
            if (player.isHuman)
            {
                hasOneHuman = true;
                break;
            }
        }
        // Checks run in order: player count first, then at least one human, then random slots. The
        // count comes from currentPlayerIndex, not from players.Count.
        if (currentPlayerIndex < 2)
        {
            UserNotificationManager.instance.showConfirmationDialog("At least 2 players required to begin game!", "Close", "Star Engine");
        }
        else if (!hasOneHuman)
        {
            UserNotificationManager.instance.showConfirmationDialog("At least 1 Human player required to begin game", "Close", "Star Engine");
        }
        else if (randomPlayers > 0)
        {
            //Query Data store for a map state that has empty slots greater than or equal to the players that joined
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The request carries the map name, the number of players including the random
            // placeholders, and fixed challenge settings.
            parameters.Add("mapName", levelToLoad);
            parameters.Add("numberOfPlayers", players.Count);
            parameters.Add("challengeMode", false);
            parameters.Add("challengeLevel", 1);

            TransactionManager.instance.addTransaction("joinGame", parameters, joinGameCallBack);

            // The loading screen stays up until joinGameCallBack hides it.
            ApplicationManager.instance.loadingScreen.gameObject.SetActive(true);

        }
        else
        {
            setPlayerSelectionWindowEnabled(false);
            ShouldShowBriefOnMenuClose = false;
            newGameMenuPrefab.gameObject.SetActive(false);
            // Switches from the menu camera back to the game cameras, which reverses
            // showNewGameMenu.
            PersistantData.instance.cameraRig.marketBlockCamera.GetComponent<Camera>().enabled = false;
            PersistantData.instance.cameraRig.targetCamera.GetComponent<Camera>().enabled = true;
            PersistantData.instance.cameraRig.spaceCamera.GetComponent<Camera>().enabled = true;
            hudAttributes.cardsButton.gameObject.SetActive(true);

            ApplicationManager.instance.loadingScreen.gameObject.SetActive(true);
            // Waits half a second with the loading screen on before GameManager starts the brief
            // with these players.
            yield return new WaitForSeconds(0.5f);
            GameManager.instance.startBrief(players, levelToLoad, isOnlineGame);

            // Passes false so the players now handed to GameManager are not destroyed; only the
            // list reference is replaced.
            resetNewGameSettings(false);
            selectedFriends = new List<FriendData>();
        }
        yield return null;
    }

    private void joinGameCallBack(ParseObject result, ParseException error)
    {
        if (error == null)
        {
            // A MapState result is a game already formed. Any other object is a pending request,
            // added to mapRequests only if not already there.
            if (result.GetType() == typeof(MapState))
            {

                ApplicationManager.instance.addNewGame((MapState)result);
                UserNotificationManager.instance.showConfirmationDialog("Game found, You will be notified on your turn", "Close", "Star Engine");
            }
            else
            {
                if (!ApplicationManager.instance.mapRequests.Contains(result))
                {
                    ApplicationManager.instance.addMapRequest(result);
                }
                UserNotificationManager.instance.showConfirmationDialog("You will be notified when all players are ready! Check back Later", "Close", "Star Engine");
            }

            // On success the setup is cancelled, destroying the placeholder players, and the
            // market centres on the new entry. On error only the loading screen is hidden.
            cancelNewGame();
            ApplicationManager.instance.marketWindow.centerOnSection(result.ObjectId);
            ApplicationManager.instance.marketWindow.reloadData();

        }
        ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);

    }


    private void tradeCards()
    {
        CardManager.instance.tradeCards();
    }
    //player slot Removal Button
    private void playerRemoval()
    {
        // Closing the window first can replace the selected player if a modification was pending
        // offline, because setPlayerSelectionWindowEnabled(false) re-applies the choice before the
        // removal below.
        setPlayerSelectionWindowEnabled(false);
        //	hide the players name box and changst the image to show slot empty
        var buttonIndex = newGameMenuAttributes.playerButtons.IndexOf(currentPlayerSelected);

        //	show the current player slot
        var currentPlayerSlot = newGameMenuAttributes.playerButtons[buttonIndex];

        //	remove player from active players list
        if (players != null && buttonIndex < players.Count)
        {
            // Drops the friend record whose objectId matches the removed player; if several match,
            // the last one is removed.
            var currentPlayer = players[buttonIndex];
            int friendToRemove = -1;
            for(int i = 0; i < selectedFriends.Count; i++)
            {
                if(selectedFriends[i].objectId == currentPlayer.objectId)
                {
                    friendToRemove = i;
                }
            }
            if(friendToRemove >= 0)
            {
                selectedFriends.RemoveAt(friendToRemove);
            }
        }

        //	replace the color used
        for (int c = 0; c < playerColors.Count; c++)
        {
            // The slot's color is found by comparing the button tint with the palette; the first
            // match is returned to the pool.
            if (playerColors[c].color == currentPlayerSelected.button.image.color)
            {
                if (!colorsAvailable.Contains(c))
                {

                    colorsAvailable.Add(c);
                }
                break;
            }
        }

        // Only an occupied slot (its image shown) is removed. Each following active slot is copied
        // one place back, and copying stops after an empty "+ Add Player" slot has been moved.
        // Example: slots 0 to 2 hold players and slot 3 is the add slot; removing slot 1 copies 2
        // onto 1 and 3 onto 2, ends with i at 3, removes players[1], drops the count from 3 to 2
        // and hides slot 3 onward.
        if (currentPlayerSelected.image.gameObject.activeSelf)
        {
            int i = buttonIndex;
            for (; i + 1 < newGameMenuAttributes.playerButtons.Count && newGameMenuAttributes.playerButtons[i + 1].gameObject.activeSelf; i++)
            {
                var currentPlayer = newGameMenuAttributes.playerButtons[i];
                var nextPlayer = newGameMenuAttributes.playerButtons[i + 1];

                // Labels shown through setIgnoreText read back empty from getText, so they are
                // copied with the same setter, keeping the next slot's kind of label.
                if (string.IsNullOrEmpty(nextPlayer.button.getText()))
                {
                    currentPlayer.button.setIgnoreText(nextPlayer.button.getText(true), true);
                }
                else
                {
                    currentPlayer.button.setText(nextPlayer.button.getText() , true);
                }
                currentPlayer.button.tag = nextPlayer.button.tag;


				currentPlayer.image.sprite = nextPlayer.image.sprite;

				currentPlayer.button.setColor(nextPlayer.button.image.color, true);
                currentPlayer.image.gameObject.SetActive(nextPlayer.image.gameObject.activeSelf);
                // The tag was copied, so the slot is bound again to the copied slot's handler.
                assignButtonFunctions(currentPlayer.button);
                if (!nextPlayer.image.gameObject.activeSelf)
                {
                    i++;
                    break;
                }
                else if (i + 1 >= newGameMenuAttributes.playerButtons.Count)
                {
                    break;
                }
            }


            //	if the selected player was at index player count (the first available slot) add a new button after this one to restore functionality of add player, 
            //	edit existing player slot with one of the removed ones.
            if (i == newGameMenuAttributes.playerButtons.Count - 1 && players.Count - 1 == i)
            {
                var currentPlayer = newGameMenuAttributes.playerButtons[i];

                currentPlayer.button.setText("+ Add Player", true);
                currentPlayer.button.setColor(newGameMenuAttributes.defaultButtonColor, true);
                currentPlayer.image.sprite = null;
                currentPlayer.image.gameObject.SetActive(false);
                currentPlayer.button.tag = "AddNewPlayerButton";
                assignButtonFunctions(currentPlayer.button);
                i++;
            }

            //	after determining the amount of buttons actually being used, hide the remaining gameobjects
            players.RemoveAt(buttonIndex);
            currentPlayerIndex -= 1;
            for (; i < newGameMenuAttributes.playerButtons.Count; i++)
            {
                newGameMenuAttributes.playerButtons[i].gameObject.SetActive(false);
            }
        }

        if (currentPlayerIndex < 0)
        {
            currentPlayerIndex = 0;
        }
        isModifyingPlayer = false;

    }

    private void addPlayer(PlayerConfiguration configuration, int index = -1)
    {

        Player player;

        // A remote player always gets the remote prefab, human or not. A local human gets the
        // player prefab, and a local AI comes from PlayerActionManager using the configuration's
        // aiType.
        if (configuration.isHuman)
        {
            if (configuration.isRemotePlayer)
            {
                player = Instantiate(remotePlayerPrefab);
            }
            else
            {
                player = Instantiate(playerPrefab);
            }
        }
        else
        {
            if (configuration.isRemotePlayer)
            {
                player = Instantiate(remotePlayerPrefab);
            }
            else
            {
                player = PlayerActionManager.instance.instantiateAIPlayer(configuration.aiType);
            }
        }
        for (int i = 0; i < playerColors.Count; i++)
        {

            // The used color is taken out of the pool by comparing color values, not by
            // colorIndex; only the first match is removed.
            if (playerColors[i].color == configuration.playerColor.color)
            {

                colorsAvailable.Remove(i);
                break;
            }
        }

        player.applyPlayerConfiguration(configuration);
        // A non-negative index inserts at that slot's position so that modified players keep their
        // place in the list.
        if (index >= 0)
        {
            players.Insert(index, player);
        }
        else
        {
            players.Add(player);
        }


    }

    private void mfsFriendButton(Button button)
    {
        // Looks up the slot index before anything else changes.
        int buttonIndex = newGameMenuAttributes.playerButtons.IndexOf(currentPlayerSelected);

        // get friend data
        FriendData friendData = newGameMenuAttributes.mfsWindow.getFriendFromName(button.getText());

        //if player is on add Friends mode
        if (addingFriends)
        {
            // In add-friends mode a tap only offers to save the friend as a contact; no player is
            // added and the window stays open.
            if (UserManager.instance.isFriendAlready(friendData.objectId))
            {
                UserNotificationManager.instance.showConfirmationDialog("User already saved as friend", "Close", "Star Engine");

            }
            else
            {
                UserNotificationManager.instance.showConfirmationDialog("Save " + friendData.name + " as friend?", "Save", "Save Friend", delegate
                {
                    UserManager.instance.addFriend(friendData.objectId);
                }, "Cancel");
            }
            return;
        }

        // get player color
        PlayerColor playerColor = playerColors[colorIndex];
        // configure player
        PlayerConfiguration playerConfig = new PlayerConfiguration(playerColor, factions[factionIndex], false, true, friendData.name, friendData.objectId, friendData.id, null);

        //if player is adding, add new player, otherwise, modify existing player
        if (!isModifyingPlayer)
        {
            // A new friend is appended, the next slot is opened, and the count goes up to its cap.
            addPlayer(playerConfig);

            addNewPlayerSlot();
            if (currentPlayerIndex < newGameMenuAttributes.colorButtons.Count - 1)
            {
                currentPlayerIndex++;
            }
        }
        else
        {
            // delete old player
            Destroy(players[buttonIndex].gameObject);
            players.RemoveAt(buttonIndex);

            // add new player

            addPlayer(playerConfig, buttonIndex);


            // The old friend record is found by the Facebook id behind the slot's current label.
            // It must be looked up before that label is overwritten below.
            int playerToRemove = -1;
            //remove playerFrom list
            for(int i = 0; i < selectedFriends.Count; i ++)
            {
                // try to compare by id, by this time id value should be assigned to the player from previous assignment
                if(selectedFriends[i].id == UserManager.instance.getFacebookIdFromName(currentPlayerSelected.button.getText(true)))
                {
                    playerToRemove = i;
                }
            }
            if(playerToRemove >= 0)
            {
                selectedFriends.RemoveAt(playerToRemove);
            }
            isModifyingPlayer = false;
        }

        // The slot label is replaced only now, after the old friend's record has been looked up by
        // it.
        currentPlayerSelected.button.setIgnoreText(button.getText(), true);

        selectedFriends.Add(friendData);
        currentPlayerSelected.image.gameObject.SetActive(true);

        currentPlayerSelected.loadFacebookProfilePicture(UserManager.instance.getFacebookIdFromName(button.getText()));

        setMFSWindowEnabled(false);
    }
    private void playerSelectionAI()
    {

        //if we are playing online, the only choice is human
        if (isOnlineGame)
        {
            if (FB.IsLoggedIn)
            {
                newGameMenuAttributes.mfsWindow.topButton.gameObject.SetActive(true);
                newGameMenuAttributes.mfsWindow.facebookButton.gameObject.SetActive(false);
                newGameMenuAttributes.mfsWindow.topButton.setText("Invite Friends");
                newGameMenuAttributes.mfsWindow.topButton.setPointerEvent(PointerEventType.PointerDown, () => UserManager.instance.inviteFriends());
                if (UserManager.instance.combinedFriends.Count < 1)
                {
                    newGameMenuAttributes.noFoundFriendsText.text = "No friends found, invite them to play!";
                }
                else
                {
                    newGameMenuAttributes.noFoundFriendsText.text = string.Empty;
                }
            } 
            else
            {
                newGameMenuAttributes.mfsWindow.facebookButton.gameObject.SetActive(true);
                newGameMenuAttributes.mfsWindow.topButton.gameObject.SetActive(false);
                if (UserManager.instance.combinedFriends.Count < 1)
                {
                    newGameMenuAttributes.noFoundFriendsText.text = "Log in to facebook to play your friends, or play against random players and save them as friends! ";
                }
                else
                {
                    newGameMenuAttributes.noFoundFriendsText.text = string.Empty;
                }
            }

            instance.setMFSFriends(UserManager.instance.combinedFriends);
            setMFSWindowEnabled(true);
			setPlayerSelectionWindowEnabled(false);

        }
        else
        {
            if (currentPlayerSelected != null)
            {

                var selectionID = newGameMenuAttributes.playerButtons.IndexOf(currentPlayerSelected);

                currentPlayerSelected.image.gameObject.SetActive(true);
				// Uses palette entry 0 when colorIndex is out of range, and in that case leaves
				// its faction untouched.
				PlayerColor playerColor = playerColors [0];
				if (playerColors.isValidIndex (colorIndex)) {
					playerColor = playerColors[colorIndex];
                    // also configure our faction
                    if(factions.isValidIndex(factionIndex))
                    {
                        // The faction is stored on the shared PlayerColor entry itself, so it
                        // stays on that palette entry after this player.
                        playerColor.faction = factions[factionIndex];
                    } else
                    {
                        playerColor.faction = factions[0];
                    }

				}


                // The AI is named after its color's friendly name, with empty ids.
                PlayerConfiguration playerConfig = new PlayerConfiguration(playerColor, playerColor.faction, false, false, playerColor.friendlyName, string.Empty, string.Empty, null);


                currentPlayerSelected.button.setText("AI Player");
                currentPlayerSelected.image.sprite = playerColor.faction.factionIcon;
                currentPlayerSelected.image.color = Color.clear;
                currentPlayerSelected.button.setColor(playerColor.color, true);


                // When adding, the player is appended and a new "+ Add Player" slot opened; when
                // modifying, the player at this slot's index is replaced and modify mode ends.
                if (!isModifyingPlayer)
                {
                    addPlayer(playerConfig);
                    addNewPlayerSlot();
                    if (currentPlayerIndex < newGameMenuAttributes.colorButtons.Count - 1)
                    {
                        currentPlayerIndex++;
                    }
                }
                else
                {
                    Destroy(players[selectionID].gameObject);
                    players.RemoveAt(selectionID);
                    addPlayer(playerConfig, selectionID);
                    isModifyingPlayer = false;
                }
                // The next color and faction are chosen only while the counter is below its cap.
                if (currentPlayerIndex < newGameMenuAttributes.colorButtons.Count - 1)
                {
                    generateNextRandomIndices();
                }
            }

            setPlayerSelectionWindowEnabled(false);
        }
    }

    /// <summary>
    /// Handles the "Human Player"/"Recent" choice in four modes: the online first player, offline
    /// humans, placeholders in online games against random players, and online friend slots, which
    /// open the recent-players list. Without a configuration, one is built from the current
    /// colorIndex and factionIndex.
    /// </summary>
    private void playerSelectionHuman(PlayerConfiguration configuration = null, bool isFirstPlayer = false)
    {
        
        if (currentPlayerSelected != null)
        {
            if (configuration == null)
            {
                PlayerColor playerColor = playerColors[colorIndex];
                configuration = new PlayerConfiguration(playerColor, factions[factionIndex], true, false, playerColors[colorIndex].friendlyName, string.Empty, string.Empty, null);
            }
            var selectionIndex = newGameMenuAttributes.playerButtons.IndexOf(currentPlayerSelected);

            //pregenerate a player for online game
            if (isOnlineGame && isFirstPlayer && !isModifyingPlayer)
            {
                // Online first player: shown and added with no label change and no new random
                // pick; it returns without closing any window.
                currentPlayerSelected.image.gameObject.SetActive(true);
                
                if (currentPlayerIndex < newGameMenuAttributes.colorButtons.Count - 1)
                {
                    currentPlayerIndex++;
                }
                addPlayer(configuration);
                addNewPlayerSlot();
                return;
            }
            else if (!isOnlineGame)
            {
                //	show the current player name text box
                currentPlayerSelected.image.gameObject.SetActive(true);
                currentPlayerSelected.button.setText("Human Player", true);
                currentPlayerSelected.image.sprite = factions[factionIndex].factionIcon;
                currentPlayerSelected.image.color = Color.clear;
                currentPlayerSelected.button.setColor(playerColors[colorIndex].color, true);


                // Here the new slot is opened before addPlayer; playerSelectionAI does these two
                // steps the other way round.
                if (!isModifyingPlayer)
                {
                    addNewPlayerSlot();
                    if (currentPlayerIndex < newGameMenuAttributes.colorButtons.Count - 1)
                    {
                        currentPlayerIndex++;
                    }
                    addPlayer(configuration);
                }
                else
                {
                    // A modification replaces the player only when the slot index is inside the
                    // players list.
                    if (selectionIndex < players.Count)
                    {
                        Destroy(players[selectionIndex].gameObject);
                        players.RemoveAt(selectionIndex);
                        addPlayer(configuration, selectionIndex);
                        isModifyingPlayer = false;
                    }
                }

                if (currentPlayerIndex < newGameMenuAttributes.colorButtons.Count - 1)
                {
                    generateNextRandomIndices();
                }

                setPlayerSelectionWindowEnabled(false);
            }
            else if (vsRandom)
            {
                if (!isFirstPlayer)
                {
                    // Each non-first slot becomes a "Random" placeholder shown with the random
                    // symbol in yellow. It counts toward randomPlayers, which makes launch send a
                    // matchmaking request.
                    currentPlayerSelected.button.setIgnoreText("Random", true);
                    currentPlayerSelected.image.gameObject.SetActive(true);
                    currentPlayerSelected.image.sprite = newGameMenuAttributes.randomSymbol;
                    currentPlayerSelected.image.color = Color.yellow;
                    randomPlayers += 1;
                    addNewPlayerSlot();
                    if (currentPlayerIndex < newGameMenuAttributes.colorButtons.Count - 1)
                    {
                        currentPlayerIndex++;
                    }
                    
                    addPlayer(configuration);
                }
                else // first player
                {
                    // The first player keeps the name from its configuration.
                    currentPlayerSelected.button.setIgnoreText(configuration.friendlyName, true);
                    currentPlayerSelected.image.color = Color.clear;
                    if (currentPlayerIndex < newGameMenuAttributes.colorButtons.Count - 1)
                    {
                        currentPlayerIndex++;
                    }
                    
                    addPlayer(configuration);

                }
            }
                else if(!isFirstPlayer)
            {
				// Online games not against random players list recent players. The top button
				// switches add-as-friend mode when there are recent players and is hidden
				// otherwise.
				newGameMenuAttributes.mfsWindow.populate(UserManager.instance.recentFriends);
				setMFSWindowEnabled(true);
			setPlayerSelectionWindowEnabled(false);
                if(UserManager.instance.recentFriends != null && UserManager.instance.recentFriends.Count > 0)
                {
                    newGameMenuAttributes.mfsWindow.topButton.gameObject.SetActive(true);
                    newGameMenuAttributes.mfsWindow.topButton.setText("Add as Friend");
                    newGameMenuAttributes.mfsWindow.topButton.setPointerEvent(PointerEventType.PointerDown, ()=>addFriendsCallback(), buttonSound: "accept");

                    newGameMenuAttributes.noFoundFriendsText.text = string.Empty;
				} else
				{
	                newGameMenuAttributes.mfsWindow.topButton.gameObject.SetActive(false);
					newGameMenuAttributes.noFoundFriendsText.text = "No recent players, play a random game or against friends and they will appear here!";
				}
	            newGameMenuAttributes.mfsWindow.facebookButton.gameObject.SetActive(false);
            }

        }
    }

    private void addFriendsCallback()
    {
        // Toggles between picking a player and saving friends. setMFSWindowEnabled sets it back to
        // false each time the list is opened or closed.
        addingFriends = !addingFriends;
        if (addingFriends)
        {
            newGameMenuAttributes.mfsWindow.topButton.setText("Done");
        }
        else
        {
            newGameMenuAttributes.mfsWindow.topButton.setText("Add as Friend");
        }
    }

    //Player slot modify Button
    private void modifyPlayer(Button button)
    {

        //	show the playerselection dialog
        currentPlayerSelected = getFriendSlotFromButton(button);
        // Finds the slot for the tapped button and its index before deciding what a modification
        // means.
        var selectionIndex = newGameMenuAttributes.playerButtons.IndexOf(currentPlayerSelected);


        // if online and current player, don't allow modification
        if (isOnlineGame && selectionIndex < 1)
        {
            return;
        }

        //modification always obiterates previous input
        if (onlineGameSelected && vsRandom)
        {
            if (selectionIndex > 0)
            {
                //if online, only modify a player if they are above the first one, because that is where random players will always go
                playerRemoval();
            }
        }
        else
        {
            if (selectionIndex < currentPlayerIndex)
                isModifyingPlayer = true;
        }


        //Show the playerselection window if playing vs players, or the only thing that can be customized is the playercolor

        for (int i = 0; i < playerColors.Count; i++)
        {
            if (playerColors[i].color == currentPlayerSelected.button.image.color)
            {
                colorIndex = i;
            }
        }

        // Against random players there is nothing to choose but the color, so the selection window
        // stays closed.
        setPlayerSelectionWindowEnabled(!vsRandom);

        newGameMenuAttributes.colorButton.setColor(currentPlayerSelected.button.image.color, true);
        if (selectionIndex < players.Count)
        {
            newGameMenuAttributes.colorButton.setText(players[selectionIndex].playerColor.friendlyName);
        }
    }

    //New Game Cancel button
    public void cancelNewGame()
    {

        // Resets the setup, destroying every player created so far, then hides the menu and shows
        // the market again.
        resetNewGameSettings();
        newGameMenuPrefab.gameObject.SetActive(false);
        ApplicationManager.instance.marketWindow.visible = true;

        SoundManager.PlaySFX(ApplicationManager.instance.cameraRig.targetCamera.gameObject, "back");

    }
    //Adds a new player when there is less than 8 or so
    private void addNewPlayerSlot()
    {
        // Re-tags each active slot as a modify button, which turns the slot just filled into an
        // editable one. The first inactive slot becomes the new "+ Add Player" button; when all
        // slots are active, no slot is added.
        foreach (var playerButton in newGameMenuAttributes.playerButtons)
        {

            if (playerButton.button.gameObject.activeSelf)
            {
                if (playerButton.button.gameObject.tag != "ModifyPlayerButton")
                {

                    playerButton.button.gameObject.tag = "ModifyPlayerButton";
                    assignButtonFunctions(playerButton.button);
                }
            }
            else
            {

                playerButton.gameObject.SetActive(true);
                playerButton.button.setColor(newGameMenuAttributes.defaultButtonColor, true);
                playerButton.button.setText("+ Add Player", true);
                playerButton.image.gameObject.SetActive(false);
                playerButton.button.gameObject.tag = "AddNewPlayerButton";
                assignButtonFunctions(playerButton.button);
                break;
            }
        }
    }

    public void addNewPlayer(Button button)
    {
        // The next color and faction are picked before the slot is filled, so the new player takes
        // them.
        generateNextRandomIndices();
        if (vsRandom)
        {
            // Against random players a placeholder is added at once, without the selection window.
            currentPlayerSelected = getFriendSlotFromButton(button);
            playerSelectionHuman();
        }
        else
        {
            //Show the player customization menu
            setPlayerSelectionWindowEnabled(true);
            if (isOnlineGame)
            {
                // Online, the two choice buttons mean "Friend" and "Recent" instead of AI and
                // human, and the color and faction controls are hidden.
                newGameMenuAttributes.AIButton.setText("Friend");
                newGameMenuAttributes.localPlayeyButton.setText("Recent");
            }
            else
            {
                newGameMenuAttributes.AIButton.setText("AI Player");
                newGameMenuAttributes.localPlayeyButton.setText("Human Player");
            }
            //toggle color/faction on or off if playing online
            newGameMenuAttributes.factionButton.gameObject.SetActive(!isOnlineGame);
            newGameMenuAttributes.colorButton.gameObject.SetActive(!isOnlineGame);
            foreach (var text in newGameMenuAttributes.onlineMenuItemsToHide)
            {
                text.gameObject.SetActive(!isOnlineGame);
            }

            // assign next faction and color
            newGameMenuAttributes.factionButton.image.sprite = factions[factionIndex].factionIcon;
            newGameMenuAttributes.colorButton.setColor(playerColors[colorIndex].color, true);
            newGameMenuAttributes.colorButton.setText(playerColors[colorIndex].friendlyName);
            //assign the friend slot clicked
        }
        // The clicked slot becomes the target of the following selection.
        currentPlayerSelected = getFriendSlotFromButton(button);
    }

    private FriendSlot getFriendSlotFromButton(Button button)
    {
        // Returns the last slot whose button matches, or null when the button is not a slot
        // button.
        FriendSlot slot = null;
        foreach (var friendSlot in newGameMenuAttributes.playerButtons)
        {
            if (friendSlot.button == button)
            {
                slot = friendSlot;
            }
        }
        return slot;
    }

    //Show the Menu for creating a new game,
    private void showNewGameDetails()
    {

        // Hides every slot except slot 0, which is reset to "+ Add Player" with the default color.
        newGameMenuPrefab.gameObject.SetActive(true);
        foreach (var playerButton in newGameMenuAttributes.playerButtons)
        {

            playerButton.gameObject.SetActive(false);
        }

        newGameMenuAttributes.playerButtons[0].gameObject.SetActive(true);


        newGameMenuAttributes.playerButtons[0].button.setText("+ Add Player", true);
        newGameMenuAttributes.playerButtons[0].button.setColor(newGameMenuAttributes.defaultButtonColor, true);

    }


    public void showNewGameMenu()
    {
        // Opens the online/offline choice over the new-game menu and hides the HUD and the market.
        setGameSelectionWindowEnabled(true);
        gameHud.gameObject.SetActive(false);
        ApplicationManager.instance.marketWindow.visible = false;

        newGameMenuPrefab.gameObject.SetActive(true);
        foreach (var playerButton in newGameMenuAttributes.playerButtons)
        {

            playerButton.gameObject.SetActive(false);
        }

        newGameMenuAttributes.playerButtons[0].gameObject.SetActive(true);

        // Slot 0 shows the logged-in user name before the game type is chosen.
        newGameMenuAttributes.playerButtons[0].button.setIgnoreText(UserManager.instance.loggedInUserName, true);
        newGameMenuAttributes.playerButtons[0].button.setColor(newGameMenuAttributes.defaultButtonColor, true);


        // Switches to the menu camera; a local launch in newGameLaunchEnumerator switches back.
        PersistantData.instance.cameraRig.marketBlockCamera.GetComponent<Camera>().enabled = true;
        PersistantData.instance.cameraRig.targetCamera.GetComponent<Camera>().enabled = false;
        PersistantData.instance.cameraRig.spaceCamera.GetComponent<Camera>().enabled = false;
    }

    private void setPlayerSelectionWindowEnabled(bool isEnabled)
    {
        //Reset windows when closing them.  If the window is being disabled, a player is not being modified, or a new one being added.
        if (!isEnabled)
        {
            if (isModifyingPlayer)
            {
                // auto assign player on close, for online games, remove, because TOO CONFUSING
                if (!isOnlineGame)
                {
                    var selectedIndex = newGameMenuAttributes.playerButtons.IndexOf(currentPlayerSelected);
                    if (selectedIndex < players.Count && players[selectedIndex].isHuman)
                    {
                        playerSelectionHuman();
                    }
                    else
                    {
                        playerSelectionAI();
                    }
                }
                //a player is being modified edit the prior selection
            }
            else
            {
                //a new player is being added, so ensure there are still colors to select                
                generateNextRandomIndices();
                isModifyingPlayer = false;
            }
        }
        // The color/faction configuration window is closed on every open and close.
        newGameMenuAttributes.addtionalConfigurationWindow.gameObject.SetActive(false);
        newGameMenuAttributes.playerSelectionWindow.SetActive(isEnabled);
    }

    private void setMFSWindowEnabled(bool isEnabled)
    {
        newGameMenuAttributes.mfsWindow.gameObject.SetActive(isEnabled);

        //make sure you're never adding friends when loading the window.
        addingFriends = false;
    }

    private void setGameSelectionWindowEnabled(bool isEnabled)
    {
        newGameMenuAttributes.gameSelectionWindow.SetActive(isEnabled);
    }

    private void toggleScreenOrientation()
    {

        // Switches only between Portrait and LandscapeLeft; any other orientation is left
        // unchanged.
        if (Screen.orientation == ScreenOrientation.Portrait)
        {
            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }
        else if (Screen.orientation == ScreenOrientation.LandscapeLeft)
        {
            Screen.orientation = ScreenOrientation.Portrait;
        }

    }

    private void gameManagerNextStage()
    {

        // In the skip state, a first tap closes a toast if one is showing. A tap with no toast
        // turns off fighter animations, destroys running ones and sets the bot turn time to zero.
        if (GameManager.instance.nextStageButtonState == NextStageButtonState.skip)
        {
            if (UserNotificationManager.instance.toastShowing)
            {
                UserNotificationManager.instance.hideToastWindow(false);
            }
            else
            {
                FighterManager.instance.animationEnabled = false;
                FighterManager.instance.destroyAllFighterAnimations(true);
                GameManager.instance.botTurnTime = 0f;

            }
        }
        else if (GameManager.instance.nextStageButtonState == NextStageButtonState.restart)
        {
            campaignButton();
        }
        else if (GameManager.instance.nextStageButtonState == NextStageButtonState.newgame)
        {
            showingMenu = true;
            showNewGameMenu();
        }
        else
        {
            GameManager.instance.goToNextStage();
        }
    }



    private void cardManagerToggleCards()
    {
        CardManager.instance.toggleCards();
    }

    /// <summary>
    /// Optionally reloads the server games and sets the Facebook button label from the login state,
    /// but only while the main menu and that button are active.
    /// </summary>
    public void updateGameMenu(bool refreshServerGames = false, MapState mapState = null)
    {
        if (refreshServerGames)
        {
            ApplicationManager.instance.loadGames();
        }
        if (mapState == null && ApplicationManager.instance.onlineGames != null && ApplicationManager.instance.onlineGames.Count > 0 && levelIndex < ApplicationManager.instance.onlineGames.Count)
        {
            mapState = ApplicationManager.instance.onlineGames[levelIndex];
        }

        if (mainMenuAttributes != null && mainMenuAttributes.gameObject.activeSelf && mainMenuAttributes.facebookButton != null && mainMenuAttributes.facebookButton.gameObject.activeSelf)
        {
            if (FB.IsLoggedIn)
            {
                mainMenuAttributes.facebookButton.setText("Logged in");
            }
            else
            {
                mainMenuAttributes.facebookButton.setText("Not Logged In");
            }
        }
    }

    public void toggleMenu(bool hideGameHud = false)
    {
        // Hides the FUD first when the camera rig has one.
        if (ApplicationManager.instance != null && ApplicationManager.instance.cameraRig != null && ApplicationManager.instance.cameraRig.fud != null) {

            ApplicationManager.instance.cameraRig.fud.hideFUD(false);
        }
	    // Only when the menu is about to open (market hidden): play the sound and save the current
	    // map state.
	    if (!ApplicationManager.instance.marketWindow.visible) {
            SoundManager.PlaySFX(ApplicationManager.instance.cameraRig.targetCamera.gameObject, "accept");
			ApplicationManager.instance.saveCurrentMapState ();
		}
        ApplicationManager.instance.marketWindow.visible = !ApplicationManager.instance.marketWindow.visible;
        updateGameMenu();
        // The HUD is shown exactly when the market is hidden, unless hideGameHud forces it off.
        if(gameHud != null)
            gameHud.gameObject.SetActive(!ApplicationManager.instance.marketWindow.visible);
        if(hideGameHud)
        {
            gameHud.gameObject.SetActive(false);
        }

        showingMenu = ApplicationManager.instance.marketWindow.visible;

        updateLevelSelectPreviewFrame();
        // Closing the menu after briefMenu brings the brief back.
        if(!ApplicationManager.instance.marketWindow.visible && ShouldShowBriefOnMenuClose)
        {
            BriefManager.instance.setBriefMenuVisible(true);
        }

    }

    public void setStatusMessage(string message)
    {
        if (hudAttributes != null && hudAttributes.statusBox != null)
        {
            hudAttributes.statusBox.typeOutText(message);
        }

    }

    public void setUserInputBoxVisible(bool visible)
    {
        // Cancelling the input box cancels the whole new-game setup.
        newGameMenuAttributes.inputBox.onCancelCallback = delegate{ cancelNewGame(); };
        newGameMenuAttributes.inputBox.gameObject.SetActive(visible);
    }

    public void setHudColor(Color color = default(Color))
    {
        // default(Color) is transparent black, so passing nothing, or Color.clear, uses the color
        // of the player whose turn it is.
        if(color == default(Color))
        {
            color = GameManager.instance.currentPlayersTurn.playerColor.color;
        }
        // The HUD and the trade button are made active for the tinting and then set back to the
        // visibility they had before.
        bool gameHudActive = gameHud.gameObject.activeSelf;
        gameHud.gameObject.SetActive(true);
        hudAttributes.cardsButton.setColor(color, true);
        hudAttributes.nextStageButton.setColor(color, true);
        hudAttributes.centerDisplay.setColor(color, true);
        bool tradeActive = hudAttributes.tradeCardsButton.gameObject.activeSelf;
        hudAttributes.tradeCardsButton.gameObject.SetActive(true);
        hudAttributes.tradeCardsButton.setColor(color, true);
        hudAttributes.tradeCardsButton.gameObject.SetActive(tradeActive);


        hudAttributes.menuButton.setColor(color, true);
        hudAttributes.messageButton.setColor(color);
        hudAttributes.helpButton.setColor(color, true);
        hudAttributes.cardAnimationText.color = color;
        hudAttributes.upperCardFrame.color = color;
        hudAttributes.lowerCardFrame.color = color;
        hudAttributes.fastSwitchButton.setColor(color, true);
        gameHud.gameObject.SetActive(gameHudActive);
    }

    //Handles Player Count and prevents repeating the same colors and faction frames
    private void generateNextRandomIndices()
    {

        // With no free colors, colorIndex and factionIndex keep their last values.
        if (colorsAvailable.Count > 0)
        {

            //generate random faction from list
            factionIndex = UnityEngine.Random.Range(0, factions.Count);

            //pick a random available color
            int index = UnityEngine.Random.Range(0, colorsAvailable.Count);

            // weighting here
            if (lessDesirableColors.Contains(colorsAvailable[index]) && lessDesirableColors.Count < colorsAvailable.Count)
            {
                // If the random pick is less desirable and the list of less desirable colors is
                // shorter than the pool, the first free color not on that list is used instead.
                // Example: free [0, 2, 5], less desirable [2], random pick 2: index moves to color
                // 0.
                foreach (var colorChoice in colorsAvailable)
                {
                    if (!lessDesirableColors.Contains(colorChoice))
                    {
                        index = colorsAvailable.IndexOf(colorChoice);
                        break;
                    }
                }
            }

            // for closely related colors
            foreach (var colorChoice in closeColors)
            {
                // Once a color is chosen, its free close partner is marked less desirable.
                // Example: with the pair (0, 1), picking 0 while 1 is free adds 1.
                if (colorsAvailable[index] == colorChoice.colorIndex)
                {
                    if (colorsAvailable.Contains(colorChoice.closeColorIndex))
                    {
                        if (lessDesirableColors.IndexOf(colorChoice.closeColorIndex) < 0)
                        {
                            lessDesirableColors.Add(colorChoice.closeColorIndex);
                        }
                    }
                }

            }

            // The color stays in colorsAvailable until addPlayer uses it, so calling this again
            // may pick the same color.
            colorIndex = colorsAvailable[index];


        }

    }

    /// <summary>
    /// Puts the setup state back to its starting values. Pass false when the players have been
    /// handed to GameManager so their objects survive. isOnlineGame, onlineGameSelected and
    /// isModifyingPlayer are not touched here.
    /// </summary>
    public void resetNewGameSettings(bool destroyPlayers = true)
    {

        //Reset number of random players
        randomPlayers = 0;

        // make colors Availablae
        colorsAvailable = new List<int>();
        lessDesirableColors = new List<int>();
        for (var i = 0; i < playerColors.Count; i++)
        {
            colorsAvailable.Add(i);
        }


        //zero the player count
        currentPlayerIndex = 0;

        //Destroy player objects
        if (players != null && destroyPlayers)
        {
            for (var i = 0; i < players.Count; i++)
            {
                if (players[i] != null)
                {
                    Destroy(players[i].gameObject);
                }
                // Clears each entry even after destroying it; the list itself is replaced just
                // below.
                players[i] = null;

            }
        }

        //Zero players List
        players = new List<Player>();

        // enable colors
        if (newGameMenuAttributes != null)
        {
            for (var i = 0; i < newGameMenuAttributes.colorButtons.Count; i++)
            {
                newGameMenuAttributes.colorButtons[i].gameObject.SetActive(true);

            }

            //clear the image in the playerSelectionButtons
            for (var i = 0; i < newGameMenuAttributes.playerButtons.Count; i++)
            {

                // Resets slot image tints that were set to clear or yellow while players were
                // added.
                newGameMenuAttributes.playerButtons[i].image.color = Color.white;
            }
        }
        // selected list
        selectedFriends = new List<FriendData>();

        //Reset new game play type
        onlineSelectionType = false;
        vsRandom = false;
        // Slot 0 becomes the selected slot for the next setup.
        currentPlayerSelected = newGameMenuAttributes.playerButtons[0];
    }
}
