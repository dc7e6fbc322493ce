/*
 * Builds the game's menus, HUD, dialogs, market window and ship picker entirely in code, and hands
 * them out through UiScene, whose fields and methods all forward to the internal UiPrefabs
 * builders. Each builder that UiScene exposes checks its own static cache first and only builds
 * when the cached object is missing or has been destroyed, so repeated calls return the same
 * object. Sprites, 3-D previews and fighter models are cached by name in dictionaries the same way
 * and shared between windows. The small helpers in the first region make roots, panels, labelled
 * buttons, typewriter texts and naming components, and the larger builders compose them.
 * UIManager() pulls in factions, colours, map previews, the main menu, HUD and new-game menu, and
 * MarketWindow() pulls in fighter prefabs and the same preview cache.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The UI that the game's scenes and prefabs held, built in code: the prefabs ApplicationManager instantiates
/// (uiManager, fud, creditsWindow, userNotificationManager in Awake; marketWindow in firstLoadStart, later taken
/// from PersistantData) and FighterManager's ship selection window. Each is an asset (no messages until it is
/// instantiated), built once and kept until the engine is reset, as a project's prefabs are. Buttons carry the
/// tags UIManager.assignButtonFunctions switches on and plain names the host can click; art is blank.
/// </summary>
public static class UiScene
{
	/// <summary>Faction GameObject names. FighterManager.fighterSelector[].name must use the same names
	/// (Player.applyPlayerConfiguration and PlayerColor.fortress match them).</summary>
	public static readonly string[] FactionNames = UiPrefabs.FactionNames;

	/// <summary>Item ids of the maps in the market, each a scene name (the first three are granted at install).</summary>
	public static readonly string[] MapScenes = UiPrefabs.MapScenes;

	/// <summary>Item ids of MarketWindow.campaignGames, in campaign order; each is a scene name.</summary>
	public static readonly string[] CampaignLevels = UiPrefabs.CampaignLevels;

	/// <summary>Ship item ids of the market's fighters (light, medium, heavy).</summary>
	public static readonly string[] ShipIds = UiPrefabs.ShipIds;

	/// <summary>ApplicationManager.uiManager: the main menu (a child), the HUD and new-game menu prefabs,
	/// factions, player colours, player prefabs.</summary>
	public static UIManager UIManager() => UiPrefabs.UIManager();

	/// <summary>ApplicationManager.fud: the radial territory menu.</summary>
	public static FUD Fud() => UiPrefabs.Fud();

	/// <summary>ApplicationManager.creditsWindow.</summary>
	public static CreditsWindow CreditsWindow() => UiPrefabs.CreditsWindow();

	/// <summary>ApplicationManager.userNotificationManager: confirmation dialog, toast, rating dialog.</summary>
	public static UserNotificationManager Notifications() => UiPrefabs.Notifications();

	/// <summary>ApplicationManager.marketWindow (the prefab; firstLoadStart instantiates it once).</summary>
	public static MarketWindow MarketWindow() => UiPrefabs.MarketWindow();

	/// <summary>FighterManager.shipSelectionWindow.</summary>
	public static ShipSelectionWindow ShipSelectionWindow() => UiPrefabs.ShipSelection();

	/// <summary>The fighter prefab of a ship item id (named after it), the one the market previews; FighterSets
	/// should use these so that FighterSetUnSerialized finds them by name.</summary>
	public static Fighter FighterPrefab(string shipId) => UiPrefabs.FighterPrefab(shipId);

	/// <summary>UIManager.playerColors (the same assets, so IndexOf works for campaign configurations).</summary>
	public static List<PlayerColor> PlayerColors() => UiPrefabs.PlayerColors();

	/// <summary>UIManager.factions (the same assets).</summary>
	public static List<Faction> Factions() => UiPrefabs.Factions();
}

/// <summary>The builders behind UiScene.</summary>
static class UiPrefabs
{
	/// <summary>
	/// Passed as the last argument of Build.Text for the second text that Btn adds when ignoreText
	/// is set; the builders' comments call that second text the ignore text and put numbers or
	/// secondary names in it.
	/// </summary>
	const string IGNORE = "IgnoreSetText";

	/// <summary>
	/// Order matters: Factions() builds one Faction per name in this order, NewGameMenu makes one
	/// faction button per entry, and the faction selector's starting label is the first name.
	/// </summary>
	internal static readonly string[] FactionNames = { "Alliance", "Syndicate", "Collective" };
	/// <summary>
	/// Each name yields a BattleSpaceConfiguration in UIManager() and a market entry in Maps(),
	/// both holding the one cached Preview(name) object; Maps() reads its resource lists by the
	/// same position, so a new map needs a matching resource list there.
	/// </summary>
	internal static readonly string[] MapScenes = { "Classic", "EarthAndMoon", "Solea", "TwinSuns" };
	// E1L1 has no entry: the Parallax entry leads to it (MarketEntryCellView, MapStateCellView, BriefManager's unlock);
	// twelve entries, as the campaign tab offers Episode 2 once the index passes the last of Episode 1 (11).
	internal static readonly string[] CampaignLevels = { "Training1", "Training2", "Parallax", "E1L2", "E1L3", "E1L4", "E1L5", "E1L6", "E1L7", "E1L8", "E1L9", "E1L10" };
	/// <summary>
	/// Three ids per fighter type, in light, medium, heavy order: Fighters() reads ShipIds[t * 3 +
	/// i], so the length must stay a multiple of three in that grouping, and ShipName needs each id
	/// to contain an underscore.
	/// </summary>
	internal static readonly string[] ShipIds = { "deepRoller_a", "marlin_a", "arrow_a", "striker_b", "wasp_b", "falcon_b", "mirageBomber_c", "kingCobra_c", "warden_c" };

	/// <summary>
	/// One cache per top-level builder. Each builder returns its cached object while it compares
	/// non-null and otherwise builds a fresh one and stores it here.
	/// </summary>
	static UIManager uiManager;
	static FUD fud;
	static CreditsWindow creditsWindow;
	static UserNotificationManager notifications;
	static MarketWindow marketWindow;
	static ShipSelectionWindow shipSelection;
	/// <summary>
	/// List caches are checked entry by entry with TrueForAll, so a single destroyed colour or
	/// faction causes the whole list to be rebuilt rather than patched.
	/// </summary>
	static List<PlayerColor> playerColors;
	static List<Faction> factions;
	/// <summary>
	/// Per-name caches: fighters by ship id, previews by item id (the key NewGame holds the
	/// shuffling preview), sprites by sprite name. An entry whose object has been destroyed is
	/// overwritten on its next request.
	/// </summary>
	static readonly Dictionary<string, Fighter> fighters = new Dictionary<string, Fighter>();
	static readonly Dictionary<string, GameObject> previews = new Dictionary<string, GameObject>();
	static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
	// Every cached asset compares equal to null once the engine is reset (Engine.Reset destroys every object);
	// it is then built again.


	#region Small parts

	static GameObject Root(string name, bool canvas = true)
	{
		// Every root starts as a Build.Prefab object with a RectTransform; canvas false is passed
		// by the cell templates and the friend slot cache, which get no Canvas of their own.
		GameObject go = Build.Prefab(name);
		go.AddComponent<RectTransform>();
		if (canvas) go.AddComponent<Canvas>();
		return go;
	}

	/// <summary>
	/// The inactive panels here are the two user-name boxes, the message box, the profile and its
	/// colour window, the FUD location and the confirmation dialog; every other panel is built
	/// active.
	/// </summary>
	static GameObject Panel(string name, Transform parent, bool active = true)
	{
		GameObject go = Build.Ui(name, parent);
		go.SetActive(active);
		return go;
	}

	static Button Btn(string name, Transform parent, string label, string tag = null, bool ignoreText = false)
	{
		// The tag is passed straight to Build.Button; buttons made without one are reached only
		// through the field of the component that stores them.
		Button b = Build.Button(name, parent, tag, label ?? string.Empty);
		// The button's own image is its target graphic (an asset gets no Awake that would find it).
		b.image = b.GetComponent<Image>();
		// The ignore text is added after Build.Button has made the label, so the label stays first
		// among the button's texts and LabelOf still returns it.
		if (ignoreText) Build.Text(name + "Info", b.transform, string.Empty, IGNORE);
		return b;
	}

	/// <summary>
	/// Returns the first Text under the button, inactive ones included; for Btn buttons that is the
	/// label. A button with no Text at all makes the [0] index throw.
	/// </summary>
	static Text LabelOf(Button b) => b.GetComponentsInChildren<Text>(true)[0];

	static void NameAfter(Component target, string prefix, params Text[] parts)
	{
		// Stores the prefix, the texts whose contents make up the name and the GameObject's
		// current name as fallback on a UiName. The texts are copied into a new list, so the
		// params array is not kept.
		UiName n = target.gameObject.AddComponent<UiName>();
		n.prefix = prefix;
		n.parts = new List<Text>(parts);
		n.fallback = target.gameObject.name;
	}

	static Sprite Sprite(string name)
	{
		// Builds a sprite on first request or when the cached one was destroyed; later calls with
		// the same name return the same asset, so windows asking for one name share it.
		if (!sprites.TryGetValue(name, out Sprite s) || s == null) sprites[name] = s = Build.Sprite(name);
		return s;
	}

	static Typewriter AddTypewriter(Text text)
	{
		// Used on the labels that are retyped later: the HUD's fast-switch label and camera target
		// name, and the market's navigation and close labels. Each Typewriter gets its own
		// AlphaEntryManager instance.
		Typewriter tw = text.gameObject.AddComponent<Typewriter>();
		tw.fadeManager = new Typewriter.AlphaEntryManager();
		tw.ignoreTimeScale = true;
		return tw;
	}

	static CountDownTextBox CountDown(string name, Transform parent)
	{
		Text text = Build.Text(name, parent);
		CountDownTextBox box = text.gameObject.AddComponent<CountDownTextBox>();
		box.textBox = text;
		return box;
	}

	static List<Image> Images(string prefix, Transform parent, int count)
	{
		var list = new List<Image>();
		for (int i = 0; i < count; i++) list.Add(Build.Image(prefix + i, parent));
		return list;
	}

	/// <summary>A plain 3-D model (mesh and renderer) used as a market preview.</summary>
	static GameObject Model(string name)
	{
		// The MeshFilter is added without a mesh; the renderer's material is built under the
		// model's name plus Material.
		GameObject go = Build.Prefab(name);
		go.AddComponent<MeshFilter>();
		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = Build.Material(name + "Material");
		return go;
	}

	static GameObject Preview(string itemId)
	{
		// Cached by item id, so a map's BattleSpaceConfiguration and its market entry hold one
		// object, named Preview_ plus the id; campaign levels and resources use the same cache.
		if (!previews.TryGetValue(itemId, out GameObject go) || go == null) previews[itemId] = go = Model("Preview_" + itemId);
		return go;
	}

	static PreviewFrame Frame(string name, Transform parent, string buttonPrefix)
	{
		// The frame's button gets a null label; its name is composed from the frame's objectName
		// text, so it follows whatever item name is written there.
		GameObject go = Build.Ui(name, parent);
		PreviewFrame frame = go.AddComponent<PreviewFrame>();
		frame.objectName = Build.Text(name + "Name", go.transform);
		frame.button = Btn(name + "Button", go.transform, null);
		NameAfter(frame.button, buttonPrefix, frame.objectName);
		return frame;
	}

	static UserNameInputBox UserNameBox(string name, Transform parent)
	{
		// Built twice, once under the new-game menu and once under the profile, with the same
		// child names under each parent; both start inactive.
		GameObject go = Panel(name, parent, false);
		UserNameInputBox box = go.AddComponent<UserNameInputBox>();
		box.title = Build.Text("UserNameTitle", go.transform, "Choose a User Name");
		box.statusText = Build.Text("UserNameStatus", go.transform, "Select a User Name that other players will see, or log in with Facebook.");
		box.messageArea = Build.Text("UserNameMessage", go.transform);
		box.inputArea = Build.InputField("UserNameInput", go.transform);
		box.acceptButton = Btn("UserNameAccept", go.transform, "Accept");
		box.backButton = Btn("UserNameBack", go.transform, "Back");
		box.faceBookButton = Btn("UserNameFacebook", go.transform, "Log in with Facebook");
		return box;
	}

	#endregion

	#region Players: colours, factions

	internal static List<Faction> Factions()
	{
		// Returns the cached list only while every faction still exists; otherwise all three are
		// rebuilt into a new list, and a caller still holding the old list keeps its destroyed
		// entries.
		if (factions != null && factions.TrueForAll(f => f != null)) return factions;
		factions = new List<Faction>();
		foreach (string name in FactionNames)
		{
			Faction faction = Build.Prefab(name).AddComponent<Faction>();
			faction.factionName = name;
			// Each faction's icon is the cached sprite named after the faction plus Icon.
			faction.factionIcon = Sprite(name + "Icon");
			factions.Add(faction);
		}
		return factions;
	}

	internal static List<PlayerColor> PlayerColors()
	{
		// Same cache rule as Factions(): all eight colours are rebuilt if any one has been
		// destroyed.
		if (playerColors != null && playerColors.TrueForAll(c => c != null)) return playerColors;
		// Position fixes each colour's index: 0 Red, 1 Blue, 2 Green, 3 Yellow, 4 Purple, 5
		// Orange, 6 Cyan, 7 Pink. UIManager's closeColors refer to these indices, and the
		// eight-entry count matches the eight roster slots and palette buttons.
		var colours = new (string name, Color color)[]
		{
			("Red", new Color(0.85f, 0.2f, 0.2f, 1f)),
			("Blue", new Color(0.2f, 0.4f, 0.9f, 1f)),
			("Green", new Color(0.2f, 0.75f, 0.3f, 1f)),
			("Yellow", new Color(0.95f, 0.85f, 0.2f, 1f)),
			("Purple", new Color(0.6f, 0.3f, 0.8f, 1f)),
			("Orange", new Color(0.95f, 0.55f, 0.15f, 1f)),
			("Cyan", new Color(0.2f, 0.8f, 0.85f, 1f)),
			("Pink", new Color(0.95f, 0.45f, 0.7f, 1f)),
		};
		playerColors = new List<PlayerColor>();
		foreach (var (name, color) in colours)
		{
			PlayerColor pc = Build.Prefab(name + "Player").AddComponent<PlayerColor>();
			pc.color = color;
			pc.friendlyName = name;
			// Every colour gets the same territory alphas, 0.5 normally and 0.8 when selected.
			pc.territoryAlpha = 0.5f;
			pc.territorySelectedAlpha = 0.8f;
			playerColors.Add(pc);
		}
		return playerColors;
	}

	#endregion

	#region UIManager, main menu, HUD, new-game menu

	internal static UIManager UIManager()
	{
		// Only the UIManager object is cached; its configurations, templates and child menus are
		// built along with it, while factions and colours come from their own caches.
		if (uiManager != null) return uiManager;
		GameObject root = Build.Prefab("UIManager");
		UIManager ui = root.AddComponent<UIManager>();
		// Copies of the cached lists: new List objects holding the same Faction and PlayerColor
		// instances.
		ui.factions = new List<Faction>(Factions());
		// The closeColors pairs below use positions in this list, each pair entered in both
		// directions so the weighting applies whichever colour of the pair is taken first.
		ui.playerColors = new List<PlayerColor>(PlayerColors());
		// Close colours are weighted down when one of the pair is taken: red/orange, red/pink, blue/cyan, blue/purple.
		ui.closeColors = new List<UIManager.CloseColor>
		{
			new UIManager.CloseColor { colorIndex = 0, closeColorIndex = 5 }, new UIManager.CloseColor { colorIndex = 5, closeColorIndex = 0 },
			new UIManager.CloseColor { colorIndex = 0, closeColorIndex = 7 }, new UIManager.CloseColor { colorIndex = 7, closeColorIndex = 0 },
			new UIManager.CloseColor { colorIndex = 1, closeColorIndex = 6 }, new UIManager.CloseColor { colorIndex = 6, closeColorIndex = 1 },
			new UIManager.CloseColor { colorIndex = 1, closeColorIndex = 4 }, new UIManager.CloseColor { colorIndex = 4, closeColorIndex = 1 },
		};
		// The two player templates are bare objects carrying only their component.
		ui.playerPrefab = Build.Prefab("Player").AddComponent<Player>();
		ui.remotePlayerPrefab = Build.Prefab("RemotePlayer").AddComponent<RemotePlayer>();
		// One configuration per MapScenes entry, in that order; levelName and title are both the
		// scene name, and preview is the same cached object the market's map entry shows.
		ui.availableLevels = new List<BattleSpaceConfiguration>();
		foreach (string map in MapScenes)
		{
			BattleSpaceConfiguration config = Build.Prefab(map + "Configuration").AddComponent<BattleSpaceConfiguration>();
			config.levelName = map;
			config.title = map;
			config.description = "Battle space " + map;
			config.thumbnail = Sprite(map + "Thumbnail");
			config.preview = Preview(map);
			ui.availableLevels.Add(config);
		}
		ui.planetBacksideMaterial = Build.Material("PlanetBackside");
		ui.orientationDoodad = Model("OrientationDoodad");
		ui.marketSpinningEnabled = true;
		// UIManager reads the main menu in place (it never instantiates mainMenuPrefab), so it is a child here.
		ui.mainMenuPrefab = MainMenu(root.transform);
		// The HUD and the new-game menu are separate roots with their own canvases; neither is
		// cached by itself, so they are only built again when UIManager() is.
		ui.gameHud = Hud();
		ui.newGameMenuPrefab = NewGameMenu();
		return uiManager = ui;
	}

	static Canvas MainMenu(Transform parent)
	{
		// The main menu sits under the UIManager root and gets a Canvas of its own; that Canvas is
		// what mainMenuPrefab holds.
		GameObject go = Build.Ui("MainMenu", parent);
		Canvas canvas = go.AddComponent<Canvas>();
		MenuAttributes menu = go.AddComponent<MenuAttributes>();
		menu.infoPanelRows = new List<MenuRow>();
		menu.infoPanel = Build.Ui("MainInfoPanel", go.transform).GetComponent<RectTransform>();
		menu.levelImage = Build.Image("MainLevelImage", go.transform);
		menu.messageArea = Build.Text("MainMessageArea", go.transform);
		menu.facebookButton = Btn("MainFacebook", go.transform, "Facebook", "OnPressFacebookButton");
		// These buttons are not stored on MenuAttributes; only their tag and name identify them.
		Btn("MainMarket", go.transform, "Market", "OpenMarketButton");
		Btn("MainNewGame", go.transform, "New Game", "NewGameMenuButton");
		Btn("MainCampaign", go.transform, "Campaign", "CampaignButton");
		Btn("MainContinue", go.transform, "Continue", "ContinueGameButton");
		Btn("MainPreviewLeft", go.transform, "<", "LevelPreviewLeft");
		Btn("MainPreviewRight", go.transform, ">", "LevelPreviewRight");
		Btn("MainFeedback", go.transform, "Feedback", "FeedBackButton");
		Btn("MainOrientation", go.transform, "Rotate Screen", "ToggleScreenOrientation");
		// The options button has no tag; MenuAttributes reaches it through optionButton.
		menu.optionButton = Btn("MainOptions", go.transform, "Options");

		GameObject options = Panel("OptionsWindow", go.transform);
		menu.optionMenu = options;
		Build.Text("OptionsCaption", options.transform, "Camera Speed");
		// The indicator's starting text 0.40 matches the slider's 0.4 argument, so both must
		// change together if the starting speed does.
		menu.rotationSpeedSlider = Build.Slider("RotationSpeedSlider", options.transform, 0.1f, 1f, 0.4f);
		menu.roationSpeedIndicator = Build.Text("RotationSpeedValue", options.transform, "0.40");
		menu.optionWindowCancel = Btn("OptionsClose", options.transform, "Close");
		// The slider call is given both the slider and the menu, so a slider change can reach
		// MenuAttributes.
		RotationSpeedSliderCall call = menu.rotationSpeedSlider.gameObject.AddComponent<RotationSpeedSliderCall>();
		call.slider = menu.rotationSpeedSlider;
		call.menu = menu;
		return canvas;
	}

	static Canvas Hud()
	{
		GameObject go = Root("GameHud");
		// Root already added the Canvas, so it is fetched rather than added a second time.
		Canvas canvas = go.GetComponent<Canvas>();
		Transform t = go.transform;
		HudAttributes hud = go.AddComponent<HudAttributes>();
		hud.defaultColor = new Color(0.2f, 0.6f, 1f, 1f);
		hud.statusBox = Build.Text("StatusBox", t);
		hud.statusBox.gameObject.AddComponent<Outline>(); // readable over the globe (the admin's DisableOutlines turns it off)
		// Unlike the main menu, the HUD's tagged buttons are also stored on HudAttributes.
		hud.menuButton = Btn("MenuButton", t, "Menu", "ToggleMenuButton");
		hud.nextStageButton = Btn("NextStageButton", t, "Next Stage", "NextStageButton");
		hud.cardsButton = Btn("CardsButton", t, "Cards", "CardButton");
		hud.tradeCardsButton = Btn("TradeCardsButton", t, "Trade", "TradeCardsButton");
		hud.fastSwitchButton = Btn("FastSwitchButton", t, "Go", "FastSwitchSelect");
		// FastSwitch retypes the next planet's name through this label's Typewriter.
		AddTypewriter(LabelOf(hud.fastSwitchButton));
		hud.helpButton = Btn("HelpButton", t, "Help");
		hud.messageButton = Btn("MessageButton", t, "Message");
		hud.hideFudButtton = Btn("HideFudButton", t, "Hide");
		// Shown by showCenterMessage only.
		hud.centerDisplay = Btn("CenterDisplay", t, string.Empty);
		hud.centerDisplay.gameObject.SetActive(false);
		hud.continentName = Build.Text("ContinentName", t);
		hud.bonusText = Build.Text("ContinentBonus", t);
		hud.cameraTargetIdentifier = Build.Text("CameraTargetName", t);
		AddTypewriter(hud.cameraTargetIdentifier);

		// Cards: the hand (more slots than a hand can hold), the info card and frames, the blocker behind them.
		hud.cardBlocker = Btn("CardBlocker", t, null);
		hud.cardSlots = new List<Button>();
		// Ten slots, CardSlot0 to CardSlot9, all with the OnSelectCard tag, so the slots differ
		// only by name and position in cardSlots.
		for (int i = 0; i < 10; i++) hud.cardSlots.Add(Btn("CardSlot" + i, t, string.Empty, "OnSelectCard"));
		hud.infoCard = Build.Image("InfoCard", t);
		hud.upperCardFrame = Build.Image("UpperCardFrame", t);
		hud.lowerCardFrame = Build.Image("LowerCardFrame", t);
		hud.PowerCardTitleText = Build.Text("PowerCardTitle", t, "Power Cards");

		// Power cards (wired by HudAttributes through EventTriggers); the add images are indexed undo, reinforce, nuke.
		hud.nukeCard = Btn("NukeCard", t, string.Empty);
		// Each power card's image gets its own sprite; since Btn set b.image to this Image, it is
		// the graphic the card button shows.
		hud.nukeCard.image.sprite = Sprite("NukeCard");
		hud.undoCard = Btn("UndoCard", t, string.Empty);
		hud.undoCard.image.sprite = Sprite("UndoCard");
		hud.reinforceCard = Btn("ReinforceCard", t, string.Empty);
		hud.reinforceCard.image.sprite = Sprite("ReinforceCard");
		hud.powerCardsAddImages = new List<Image>
		{
			Build.Image("UndoCardAdd", hud.undoCard.transform),
			Build.Image("ReinforceCardAdd", hud.reinforceCard.transform),
			Build.Image("NukeCardAdd", hud.nukeCard.transform),
		};
		GameObject used = Panel("UsedPowerCards", t);
		hud.usedPowerCardPanel = used;
		hud.usedPowerCardSlots = new List<Button>();
		// Three used-card slots under the UsedPowerCards panel, the same count as the power card
		// buttons above.
		for (int i = 0; i < 3; i++) hud.usedPowerCardSlots.Add(Btn("UsedPowerCard" + i, used.transform, string.Empty));

		// The card-drop animation.
		GameObject cardAnimation = Panel("CardAnimation", t);
		// The Animator is added first so that clip.animator can be taken from the same object a
		// few steps later.
		cardAnimation.AddComponent<Animator>();
		hud.cardAnimationObject = cardAnimation;
		hud.cardAnimationButton = Btn("CardAnimationButton", cardAnimation.transform, string.Empty);
		// The animated card's text is that button's label, so writing it changes what the dropping
		// card shows.
		hud.cardAnimationText = LabelOf(hud.cardAnimationButton);
		CardAnimationClip clip = cardAnimation.AddComponent<CardAnimationClip>();
		clip.animator = cardAnimation.GetComponent<Animator>();
		clip.card = hud.cardAnimationButton.gameObject;

		// The HUD's own confirmation dialog (hideConfirmationDialog is the Continue callback of several dialogs).
		hud.confirmationDialog = Build.Image("HudDialog", t);
		// The text and all three buttons are parented under the dialog image rather than the HUD
		// root.
		hud.confirmationDialogText = Build.Text("HudDialogText", hud.confirmationDialog.transform);
		hud.confirmationDialogFirstButton = Btn("HudDialogButton1", hud.confirmationDialog.transform, string.Empty);
		hud.confirmationDialogSecondButton = Btn("HudDialogButton2", hud.confirmationDialog.transform, string.Empty);
		hud.confirmationDialogThirdButton = Btn("HudDialogButton3", hud.confirmationDialog.transform, string.Empty);

		// Fast switch: a sphere whose second material shows the next camera target.
		GameObject sphere = new GameObject("FastSwitchSphere");
		sphere.transform.SetParent(t, false);
		sphere.AddComponent<MeshFilter>();
		hud.fastSwitchSphere = sphere.AddComponent<MeshRenderer>();
		// Material slot order matters: slot 0 is FastSwitchFrame, slot 1 FastSwitchTarget.
		hud.fastSwitchSphere.sharedMaterials = new[] { Build.Material("FastSwitchFrame"), Build.Material("FastSwitchTarget") };

		// Built active, as Panel's default.
		hud.submitTurnLoader = Panel("SubmitTurnLoader", t);
		Build.Text("SubmitTurnLoaderText", hud.submitTurnLoader.transform, "Submitting turn...");
		hud.messageBox = MessageBox(t);
		return canvas;
	}

	static UserMessageBox MessageBox(Transform parent)
	{
		// The message box starts inactive under the HUD root.
		GameObject go = Panel("MessageBox", parent, false);
		Transform t = go.transform;
		UserMessageBox box = go.AddComponent<UserMessageBox>();
		box.title = Build.Text("MessageTitle", t, "Message");
		box.messageArea = Build.Text("MessageArea", t);
		box.inputArea = Build.InputField("MessageInput", t);
		box.acceptButton = Btn("MessageSend", t, "Send");
		box.backButton = Btn("MessageBack", t, "Back");
		box.closeButton = Btn("MessageClose", t, "Close");
		box.selectAllButton = Btn("MessageSelectAll", t, "All");
		// Both toggle sprites come from the cache, so every row swaps between the same two assets.
		box.toggleOnSprite = Sprite("ToggleOn");
		box.toggleOffSprite = Sprite("ToggleOff");
		box.playerRows = new List<PlayerMessageRow>();
		// One row per possible opponent (8 colours, so at most 7 others).
		for (int i = 0; i < 7; i++)
		{
			// Row children are named MessageRow plus index plus role, e.g. MessageRow3Block.
			GameObject row = Build.Ui("MessageRow" + i, t);
			PlayerMessageRow r = row.AddComponent<PlayerMessageRow>();
			r.playerName = Build.Text("MessageRow" + i + "Name", row.transform);
			r.record = Build.Text("MessageRow" + i + "Record", row.transform);
			// Toggle and player buttons get null labels, passed on as empty text.
			r.toggleButton = Btn("MessageRow" + i + "Toggle", row.transform, null);
			r.playerButton = Btn("MessageRow" + i + "Player", row.transform, null);
			r.addButton = Btn("MessageRow" + i + "Add", row.transform, "Add");
			r.blockButton = Btn("MessageRow" + i + "Block", row.transform, "Block");
			r.ignoreButton = Btn("MessageRow" + i + "Ignore", row.transform, "Ignore");
			box.playerRows.Add(r);
		}
		return box;
	}

	static NewGameMenuAttributes NewGameMenu()
	{
		GameObject go = Root("NewGameMenu");
		Transform t = go.transform;
		NewGameMenuAttributes menu = go.AddComponent<NewGameMenuAttributes>();
		menu.defaultButtonColor = new Color(0.3f, 0.3f, 0.35f, 1f);
		menu.randomSymbol = Sprite("RandomPlayer");
		menu.statusBox = Build.Text("NewGameStatus", t);

		// The roster: each slot is a button (tag switched between AddNewPlayerButton and ModifyPlayerButton at
		// runtime) with a plain text, an ignore text (the player's name) and a faction icon.
		menu.playerButtons = new List<FriendSlot>();
		// Eight slots, one per player colour.
		GameObject slots = Panel("PlayerSlots", t);
		for (int i = 0; i < 8; i++)
		{
			// Each slot starts in the add state: label + Add Player, tag AddNewPlayerButton, plus
			// an empty ignore text for the player's name.
			Button b = Btn("PlayerSlot" + i, slots.transform, "+ Add Player", "AddNewPlayerButton", true);
			FriendSlot slot = b.gameObject.AddComponent<FriendSlot>();
			slot.button = b;
			slot.image = Build.Image("PlayerSlot" + i + "Icon", b.transform);
			menu.playerButtons.Add(slot);
		}
		// Indexing [0] relies on the loop above having made at least one slot.
		menu.firstButton = menu.playerButtons[0].button;
		Btn("NewGameLaunch", t, "Launch", "NewGameLaunchButton");
		Btn("NewGameBack", t, "Back", "CancelNewGame");

		// Game selection: the owned maps, the map's resources, the game types (NewGameMenuAttributes wires these).
		GameObject selection = Panel("GameSelectionWindow", t);
		menu.gameSelectionWindow = selection;
		Transform s = selection.transform;
		menu.previewThumbnail = Build.Image("MapThumbnail", s);
		menu.previewTitle = Build.Text("MapTitle", s);
		menu.previewDescription = Build.Text("MapDescription", s);
		// Scroller and selector are bare components on fresh UI objects, with no further setup
		// here.
		menu.mapScroller = Build.Ui("MapScroller", s).AddComponent<EnhancedScroller>();
		menu.buttonSelector = Build.Ui("MapSelector", s).AddComponent<UniqueButtonSelector>();
		// Cells are named Map plus the entry's friendly name; the same builder makes the ship
		// window's cells with prefix Ship.
		menu.battleSpaceCellPrefab = BattleSpaceCell("MapCell", "Map ");
		menu.resourceAttributes = new List<Button>();
		// Five resource buttons, the same count as each cell's resource images and as the
		// ResourceType values Resources() lists.
		for (int i = 0; i < 5; i++) menu.resourceAttributes.Add(Btn("MapResource" + i, s, string.Empty));
		menu.offlineGameButton = Btn("OfflineGame", s, "Offline");
		menu.onlineVsFriendsGameButton = Btn("OnlineFriendsGame", s, "Online vs Friends");
		menu.onlineVsRandomGameButton = Btn("OnlineRandomGame", s, "Online vs Random");
		menu.campaignGameButton = Btn("CampaignGame", s, "Campaign");
		menu.closeNewGameButton = Btn("CloseNewGame", s, "Close");

		// Player selection: human/AI (friend/recent online), faction and colour pages, remove, close.
		GameObject playerSelection = Panel("PlayerSelectionWindow", t);
		menu.playerSelectionWindow = playerSelection;
		Transform p = playerSelection.transform;
		menu.localPlayeyButton = Btn("SelectHuman", p, "Human Player", "PlayerSelectionHuman");
		menu.AIButton = Btn("SelectAI", p, "AI Player", "PlayerSelectionAI");
		// The faction selector's label starts as the first faction name.
		menu.factionButton = Btn("SelectFaction", p, FactionNames[0], "FactionSelectionButton");
		menu.colorButton = Btn("SelectColour", p, "Colour", "ColorPaletteButton");
		Btn("RemovePlayer", p, "Remove", "PlayerRemoval");
		Btn("CloseSelection", p, "Close", "PlayerSelectionWindowClose");
		// Only these two captions are listed in onlineMenuItemsToHide.
		menu.onlineMenuItemsToHide = new List<Text> { Build.Text("FactionCaption", p, "Faction"), Build.Text("ColourCaption", p, "Colour") };
		// Colour palette and faction page both sit under one AdditionalConfiguration panel inside
		// the player selection window.
		GameObject additional = Panel("AdditionalConfiguration", p);
		menu.addtionalConfigurationWindow = additional.GetComponent<RectTransform>();
		GameObject palette = Panel("ColourPalette", additional.transform);
		menu.colorPallette = palette.GetComponent<RectTransform>();
		menu.colorButtons = new List<Button>();
		// Eight colour buttons, each tagged ColorButton and named Colour plus its label text,
		// which starts empty.
		for (int i = 0; i < 8; i++)
		{
			Button b = Btn("Colour" + i, palette.transform, string.Empty, "ColorButton");
			NameAfter(b, "Colour ", LabelOf(b));
			menu.colorButtons.Add(b);
		}
		GameObject factionPage = Panel("FactionSelection", additional.transform);
		menu.factionSelection = factionPage.GetComponent<RectTransform>();
		menu.factionButtons = new List<Button>();
		// One button per faction name, so adding a faction adds a button here too.
		for (int i = 0; i < FactionNames.Length; i++)
		{
			Button b = Btn("Faction" + i, factionPage.transform, string.Empty, "FactionButton");
			NameAfter(b, "Faction ", LabelOf(b));
			menu.factionButtons.Add(b);
		}

		// The no-friends text is built inside FriendWindow and handed back through the out
		// parameter, because the menu, not MFSWindow, stores it.
		menu.mfsWindow = FriendWindow(t, out Text noFriends);
		menu.noFoundFriendsText = noFriends;
		menu.inputBox = UserNameBox("NewGameUserNameBox", t);
		return menu;
	}

	/// <summary>The friend picker: rows of two friend buttons (tag MFSFriendButton, named "Friend NAME").</summary>
	static MFSWindow FriendWindow(Transform parent, out Text noFriends)
	{
		GameObject go = Panel("FriendWindow", parent);
		Transform t = go.transform;
		MFSWindow window = go.AddComponent<MFSWindow>();
		noFriends = Build.Text("NoFriendsText", t);
		// One cache slot is built per window and shared by all three rows.
		FriendSlot cache = FriendSlotPrefab();
		window.friendRows = new List<FriendRow>();
		// Three rows of two slots: six friend buttons in all.
		for (int i = 0; i < 3; i++)
		{
			GameObject rowObject = Build.Ui("FriendRow" + i, t);
			FriendRow row = rowObject.AddComponent<FriendRow>();
			row.friendSlotCache = cache;
			row.leftSlot = FriendButton("FriendRow" + i + "Left", rowObject.transform);
			row.rightSlot = FriendButton("FriendRow" + i + "Right", rowObject.transform);
			// left and leftProfile are the Button and Image of leftSlot, so both fields reach the
			// same objects; the right side is the same.
			row.left = row.leftSlot.button;
			row.leftProfile = row.leftSlot.image;
			row.right = row.rightSlot.button;
			row.rightProfile = row.rightSlot.image;
			window.friendRows.Add(row);
		}
		window.leftPaginateButton = Btn("FriendsPageLeft", t, "<", "MFSPaginateLeft");
		window.rightPaginateButton = Btn("FriendsPageRight", t, ">", "MFSPaginateRight");
		window.pageCount = Build.Text("FriendsPage", t);
		window.topButton = Btn("FriendsTop", t, string.Empty);
		window.facebookButton = Btn("FriendsFacebook", t, "Log in with Facebook");
		Btn("FriendsInvite", t, "Invite", "FacebookInviteButton");
		Btn("FriendsClose", t, "Close", "MFSWindowClose");
		return window;
	}

	static FriendSlot FriendButton(string name, Transform parent)
	{
		// The label starts empty; the button's name is composed from it once a friend's name is
		// written there.
		Button b = Btn(name, parent, string.Empty, "MFSFriendButton");
		NameAfter(b, "Friend ", LabelOf(b));
		FriendSlot slot = b.gameObject.AddComponent<FriendSlot>();
		slot.button = b;
		slot.image = Build.Image(name + "Picture", b.transform);
		return slot;
	}

	static FriendSlot FriendSlotPrefab()
	{
		// A root of its own, with no canvas, not parented under the friend window.
		GameObject go = Root("FriendSlotCache", false);
		FriendSlot slot = go.AddComponent<FriendSlot>();
		// A spare picture for the next or previous page: only its image is used.
		slot.image = Build.Image("FriendSlotPicture", go.transform);
		return slot;
	}

	/// <summary>A map (or ship) cell of the new-game menu and the ship selection window; its button's text is the
	/// entry's friendly name ("More" for the store shortcut), and the button is named prefix + that text.</summary>
	static BattleSpaceCellView BattleSpaceCell(string name, string buttonPrefix)
	{
		// Built without a canvas, as a cell template.
		GameObject go = Root(name, false);
		BattleSpaceCellView cell = go.AddComponent<BattleSpaceCellView>();
		cell.button = Btn(name + "Button", go.transform, string.Empty);
		// mapName is the button's own label, so the button's name follows the friendly name
		// written into it.
		cell.mapName = LabelOf(cell.button);
		NameAfter(cell.button, buttonPrefix, cell.mapName);
		cell.previewSlot = Build.Ui(name + "Preview", go.transform);
		cell.highlight = Build.Ui(name + "Highlight", go.transform);
		// Five resource images, Resource0 to Resource4 after the cell's name.
		cell.resourceSlots = Images(name + "Resource", go.transform, 5);
		return cell;
	}

	#endregion

	#region FUD

	internal static FUD Fud()
	{
		// Cached like the other windows; after a reset a new FUD is built with the values below.
		if (fud != null) return fud;
		GameObject go = Root("FUD");
		FUD f = go.AddComponent<FUD>();
		f.buttonScale = 1f;
		f.buttonSpacingRadius = 80f;
		f.buttonShrinkAmount = 0.08f;
		f.buttonMovementAnimationTime = 0.2f;
		f.buttonMovementCompleteBeforeMoveNext = 0.5f;

		// The location panel starts inactive and holds the Animator, ring, arrow and hint texts,
		// so while it is inactive its children are too.
		GameObject location = Panel("FudLocation", go.transform, false);
		f.FudLocaltion = location.GetComponent<RectTransform>();
		f.fudAnimator = location.AddComponent<Animator>();
		// Only the ring is listed among the images shown in the player colour.
		f.imagesToBeDisplayedInPlayercolor = new List<Image> { Build.Image("FudRing", location.transform) };
		f.fudArrow = Build.Image("FudArrow", location.transform);
		f.pressAndHold = Build.Text("FudPressAndHold", location.transform, "Press and hold");
		f.dragToPlace = Build.Text("FudDragToPlace", location.transform, "Drag to place");

		// The two prefabs FUD pools nine copies of, beside themselves: amounts (text = number, ignore text =
		// percent) and target territories (text = territory, ignore text = continent).
		f.buttonPrefab = Btn("FudAmount", location.transform, string.Empty, null, true);
		// Named FudAmount plus its number text.
		NameAfter(f.buttonPrefab, "FudAmount ", LabelOf(f.buttonPrefab));
		f.territoryButtonLabelPrefab = Btn("FudTarget", location.transform, string.Empty, null, true);
		// Target buttons are resized to 90 by 30; amount buttons keep the size Build.Button gave
		// them.
		f.territoryButtonLabelPrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, 30f);
		NameAfter(f.territoryButtonLabelPrefab, "FudTarget ", LabelOf(f.territoryButtonLabelPrefab));
		return fud = f;
	}

	#endregion

	#region Credits window

	internal static CreditsWindow CreditsWindow()
	{
		// Cached like the other windows.
		if (creditsWindow != null) return creditsWindow;
		GameObject go = Root("CreditsWindow");
		Transform t = go.transform;
		CreditsWindow w = go.AddComponent<CreditsWindow>();
		// The balance label starts at 0.
		w.creditsButton = Btn("CreditsBalance", t, "0");
		w.closeButton = Btn("CreditsClose", t, "Close");
		w.earnCreditsButton = Btn("EarnCredits", t, "Watch Ad");
		w.exchangeButton = Btn("CreditsExchange", t, "Exchange Resources");
		w.emptyWindowText = Build.Text("CreditsEmpty", t, "The store is unavailable, please try again later.");
		w.notificationAreaText = Build.Text("CreditsNotification", t, "Choose a credit pack");
		w.rewardedVideoText = CountDown("RewardedVideoText", t);
		// The store blocker is built active, as Panel's default.
		w.contactingStoreBlocker = Panel("ContactingStore", t);
		Build.Text("ContactingStoreText", w.contactingStoreBlocker.transform, "Contacting store...");
		w.creditSlots = new List<CreditsSlot>();
		// Each pack pairs an IAPService id with the number used in its title and child names, e.g.
		// 500 gives CreditsSlot500Title reading 500 Credits.
		var packs = new (string id, string amount)[]
		{
			(IAPService.HUNDRED_CREDITS_ID, "100"),
			(IAPService.FIVE_HUNDRED_CREDITS_ID, "500"),
			(IAPService.TWELVE_HUNDRED_CREDITS_ID, "1200"),
			(IAPService.TWENTY_FIVE_HUNDRED_CREDITS_ID, "2500"),
			(IAPService.SIXTY_FIVE_HUNDRED_CREDITS_ID, "6500"),
			(IAPService.FOURTEEN_THOUSAND_CREDITS_ID, "14000"),
		};
		// The billing stand-in's store sells the packs at these prices (US dollars).
		decimal[] prices = { 0.99m, 4.99m, 9.99m, 19.99m, 49.99m, 99.99m };
		// prices[i] belongs to packs[i] by index, so both arrays keep the same length and order;
		// each build writes the same six keys again.
		for (int i = 0; i < packs.Length; i++) UnityEngine.Purchasing.UnityPurchasing.prices[packs[i].id] = prices[i];
		foreach (var (id, amount) in packs)
		{
			GameObject slotObject = Build.Ui("CreditsSlot" + amount, t);
			CreditsSlot slot = slotObject.AddComponent<CreditsSlot>();
			slot.itemId = id;
			slot.title = Build.Text("CreditsSlot" + amount + "Title", slotObject.transform, amount + " Credits");
			// The price text starts empty.
			slot.price = Build.Text("CreditsSlot" + amount + "Price", slotObject.transform);
			slot.button = Btn("BuyCredits" + amount, slotObject.transform, "Buy");
			w.creditSlots.Add(slot);
		}
		return creditsWindow = w;
	}

	#endregion

	#region Notifications: confirmation dialog, toast, rating dialog

	internal static UserNotificationManager Notifications()
	{
		// Cached like the other windows.
		if (notifications != null) return notifications;
		GameObject go = Root("UserNotifications");
		Transform t = go.transform;
		UserNotificationManager n = go.AddComponent<UserNotificationManager>();
		n.defaultColor = new Color(0.2f, 0.6f, 1f, 1f);

		// Behind the dialog, a full-screen area that closes it (unless forced).
		n.cancelAreaButton = Btn("DialogCancelArea", t, null);
		// Hidden until a dialog is shown (a transition in shows it, a fade out hides it).
		GameObject dialog = Panel("ConfirmationDialog", t, false);
		// The manager holds the dialog's TransitionalObject, not its GameObject.
		n.confirmationDialog = dialog.AddComponent<TransitionalObject>();
		n.confirmationTitle = Build.Text("DialogTitle", dialog.transform);
		n.confirmationText = Build.Text("DialogText", dialog.transform);
		n.firstConfirmationButton = Btn("DialogButton1", dialog.transform, string.Empty);
		n.secondConfirmationButton = Btn("DialogButton2", dialog.transform, string.Empty);
		n.thirdConfirmationButton = Btn("DialogButton3", dialog.transform, string.Empty);

		// The toast is built active through Build.Ui, unlike the dialog panel above.
		GameObject toast = Build.Ui("Toast", t);
		n.toastWindow = toast.AddComponent<TransitionalObject>();
		// Click area and close button are both children of the toast.
		n.toastClickArea = Btn("ToastClickArea", toast.transform, null);
		n.toastText = Build.Text("ToastText", toast.transform);
		n.toastSubTitle = Build.Text("ToastSubTitle", toast.transform);
		n.toastSubText = Build.Text("ToastSubText", toast.transform);
		n.toastCloseButton = Btn("ToastClose", toast.transform, "X");

		// The rating dialog is parented under the notification root.
		n.ratingDialog = RatingDialog(t);
		return notifications = n;
	}

	static RatingDialog RatingDialog(Transform parent)
	{
		// Built active through Build.Ui and given its own TransitionalObject.
		GameObject go = Build.Ui("RatingDialog", parent);
		Transform t = go.transform;
		RatingDialog d = go.AddComponent<RatingDialog>();
		d.transitionalObject = go.AddComponent<TransitionalObject>();
		d.titleText = Build.Text("RatingTitle", t, "Rate this game");
		d.dialogText = Build.Text("RatingText", t);
		d.ratingStarButtons = new List<Button>();
		// Five buttons, RateStar1 to RateStar5; the label gets an s above one, so i = 1 gives 1
		// Star and i = 3 gives 3 Stars.
		for (int i = 1; i <= 5; i++) d.ratingStarButtons.Add(Btn("RateStar" + i, t, i + " Star" + (i > 1 ? "s" : string.Empty)));
		d.inputArea = Build.InputField("RatingComment", t);
		d.continueButton = Btn("RatingContinue", t, "Continue");
		d.cancelButton = Btn("RatingCancel", t, "Not Now");
		d.dontShowAgainButton = Btn("RatingDontShowAgain", t, "Don't Show Again");
		return d;
	}

	#endregion

	#region Market window, its cells and entries

	internal static MarketWindow MarketWindow()
	{
		// Cached like the other windows.
		if (marketWindow != null) return marketWindow;
		GameObject go = Root("MarketWindow");
		MarketWindow m = go.AddComponent<MarketWindow>();
		// The root's Canvas, added by Root.
		m.canvas = go.GetComponent<Canvas>();

		// Upper canvas: title, navigation (labels typed by MarketWindow through their Typewriters), close,
		// credits, help, the frigate and its countdown, the masks an enlarged preview puts up.
		GameObject upper = Build.Ui("UpperMarket", go.transform);
		// The upper and lower halves each get their own Canvas beneath the root canvas.
		m.upperMarketObject = upper.AddComponent<Canvas>();
		Transform u = upper.transform;
		m.titleText = Build.Text("MarketTitle", u);
		m.navigationButtons = new List<Button>();
		// Five navigation buttons, Nav0 to Nav4, each label typed by its Typewriter and the button
		// named Nav plus that label.
		for (int i = 0; i < 5; i++)
		{
			Button b = Btn("Nav" + i, u, string.Empty);
			AddTypewriter(LabelOf(b));
			NameAfter(b, "Nav ", LabelOf(b));
			m.navigationButtons.Add(b);
		}
		m.closeButton = Btn("MarketClose", u, string.Empty);
		AddTypewriter(LabelOf(m.closeButton));
		m.creditsButton = Btn("MarketCredits", u, "0");
		m.helpButton = Btn("MarketHelp", u, "Help");
		m.frigate = Btn("Frigate", u, "Frigate");
		// The frigate button gets an Animator with no controller assigned here.
		m.frigate.gameObject.AddComponent<Animator>();
		m.frigateCurrencyButton = Btn("FrigateCurrency", u, string.Empty);
		m.frigateText = CountDown("FrigateCountdown", u);
		// previewMasks gets one mask from each half: upper here, lower once the lower canvas
		// exists.
		m.previewMasks = new List<Button> { Btn("PreviewMaskUpper", u, null) };

		// Lower canvas: the list and the profile window.
		GameObject lower = Build.Ui("LowerMarket", go.transform);
		m.lowerMarketObject = lower.AddComponent<Canvas>();
		m.previewMasks.Add(Btn("PreviewMaskLower", lower.transform, null));
		m.menuScroller = Build.Ui("MarketScroller", lower.transform).AddComponent<EnhancedScroller>();
		m.profileWindow = Profile(lower.transform);

		// The cell templates are built before the entry lists.
		m.marketEntryCellPrefab = MarketEntryCell();
		m.mapStateCellPrefab = GameCell();
		m.exchangeCellPrefab = ExchangeCell();

		// Fighters() calls FighterPrefab, so building the market also builds and caches every
		// ship's fighter; Maps(), Campaign() and Resources() fill or reuse the preview cache.
		m.cards = Cards();
		m.fighters = Fighters();
		m.maps = Maps();
		m.episodes = Episodes();
		m.misc = Misc();
		m.campaignGames = Campaign();
		m.resources = Resources();
		return marketWindow = m;
	}

	static ProfileWindow Profile(Transform parent)
	{
		// The profile starts inactive under the lower canvas.
		GameObject go = Panel("Profile", parent, false);
		Transform t = go.transform;
		ProfileWindow p = go.AddComponent<ProfileWindow>();
		p.closeButton = Btn("ProfileClose", t, "Close");
		p.optionsButton = Btn("ProfileOptions", t, "Options");
		p.userNameText = Build.Text("ProfileUserName", t);
		p.userNameSetButton = Btn("ProfileNameChange", t, "Change");
		p.userNameResetButton = Btn("ProfileNameReset", t, string.Empty);
		p.recordText = Build.Text("ProfileRecord", t);
		p.recordResetButton = Btn("ProfileRecordReset", t, string.Empty);
		p.restorePurchasesButton = Btn("ProfileRestorePurchases", t, "Restore Purchases");
		// restorePurchaseText holds the text's GameObject, not the Text.
		p.restorePurchaseText = Build.Text("ProfileRestorePurchasesText", t, "Restore purchases made on this account").gameObject;
		p.faceBookName = Build.Text("ProfileFacebookName", t);
		p.facbookLogOnButton = Btn("ProfileFacebook", t, "Log In");
		p.perferredColorButton = Btn("ProfileColour", t, string.Empty);
		p.lightFighterSlot = Btn("LightFighterSlot", t, string.Empty);
		p.mediumFighterSlot = Btn("MediumFighterSlot", t, string.Empty);
		p.heavyFighterSlot = Btn("HeavyFighterSlot", t, string.Empty);
		GameObject colours = Panel("ProfileColourWindow", t, false);
		p.colorWindow = colours;
		p.colorButtons = new List<Button>();
		// Eight preferred-colour buttons, one per player colour, each named after its label.
		for (int i = 0; i < 8; i++)
		{
			Button b = Btn("PreferredColour" + i, colours.transform, string.Empty);
			NameAfter(b, "PreferredColour ", LabelOf(b));
			p.colorButtons.Add(b);
		}
		// The profile's own user-name box, separate from the new-game menu's.
		p.userNameBox = UserNameBox("ProfileUserNameBox", t);
		return p;
	}

	/// <summary>A store row: preview frame, description, buy button ("Buy NAME", quantity as ignore text),
	/// launch button ("Launch NAME" for campaign levels, quantity for inventory).</summary>
	static MarketEntryCellView MarketEntryCell()
	{
		// Built without a canvas, as a cell template.
		GameObject go = Root("MarketEntryCell", false);
		Transform t = go.transform;
		MarketEntryCellView cell = go.AddComponent<MarketEntryCellView>();
		cell.defaultBackGroundColor = new Color(0.1f, 0.1f, 0.15f, 0.8f);
		cell.pageBreakColor = new Color(0.25f, 0.25f, 0.3f, 0.9f);
		cell.launchButtonColor = new Color(0.2f, 0.7f, 0.3f, 1f);
		cell.backGroudImage = Build.Image("EntryBackground", t);
		cell.borderImage = Build.Image("EntryBorder", t);
		cell.highlight = Build.Ui("EntryHighlight", t);
		// The preview frame's name text drives three names: the frame's button (Preview NAME), the
		// buy button and the launch button.
		cell.previewFrame = Frame("EntryPreview", t, "Preview ");
		cell.description = Build.Text("EntryDescription", t);
		cell.infoText = Build.Text("EntryInfo", t);
		// Buy and launch each carry an ignore text beside their label.
		cell.buyButton = Btn("EntryBuy", t, string.Empty, null, true);
		NameAfter(cell.buyButton, "Buy ", cell.previewFrame.objectName);
		cell.launchButton = Btn("EntryLaunch", t, string.Empty, null, true);
		NameAfter(cell.launchButton, "Launch ", cell.previewFrame.objectName);
		cell.resourceSlots = Images("EntryResource", t, 5);
		return cell;
	}

	/// <summary>A games-tab row: "New Game", a saved/online game (buttons named after their label and the map,
	/// e.g. "Launch Classic", "Delete Classic", "Accept Classic") or a lobby request ("Leave Classic").</summary>
	static MapStateCellView GameCell()
	{
		// Built without a canvas, as a cell template.
		GameObject go = Root("GameCell", false);
		Transform t = go.transform;
		MapStateCellView cell = go.AddComponent<MapStateCellView>();
		cell.defaultBackGroundColor = new Color(0.1f, 0.1f, 0.15f, 0.8f);
		cell.pageBreakColor = new Color(0.25f, 0.25f, 0.3f, 0.9f);
		cell.newGameBackgroundColor = new Color(0.15f, 0.3f, 0.5f, 0.9f);
		cell.headerBackgroundColor = new Color(0.3f, 0.3f, 0.3f, 0.6f);
		cell.defaultBackgroundSprite = Sprite("GameCellBackground");
		cell.backGroudImage = Build.Image("GameBackground", t);
		cell.borderImage = Build.Image("GameBorder", t);
		cell.highlight = Build.Ui("GameHighlight", t);
		cell.previewSlot = Frame("GamePreview", t, "GamePreview ");
		cell.mapName = Build.Text("GameMapName", t);
		cell.descriptionText = Build.Text("GameDescription", t);
		cell.infoText = Build.Text("GameInfo", t);
		cell.expireText = CountDown("GameExpires", t);
		cell.launchButton = Btn("LaunchGame", t, "Launch");
		// No prefix: the name is the button's label followed by the map name, so changing the
		// label also changes the name.
		NameAfter(cell.launchButton, string.Empty, LabelOf(cell.launchButton), cell.mapName);
		cell.deleteButton = Btn("DeleteGame", t, "Delete");
		NameAfter(cell.deleteButton, string.Empty, LabelOf(cell.deleteButton), cell.mapName);
		cell.newGameButton = Btn("NewGameButton", t, "New Game");
		cell.resourceSlots = Images("GameResource", t, 5);

		// The players table: a header row and one row a player, placed from row 0-2 down (10 rows cover 8 players).
		GameObject box = Build.Ui("GameInfoBox", t);
		cell.infoBox = box.AddComponent<InfoBox>();
		cell.infoBox.rows = new List<InfoRow>();
		// Ten rows, GameInfoRow0 to GameInfoRow9, each with a background, a selected image and
		// four texts.
		for (int i = 0; i < 10; i++)
		{
			GameObject rowObject = Build.Ui("GameInfoRow" + i, box.transform);
			InfoRow row = rowObject.AddComponent<InfoRow>();
			row.backgroundImage = Build.Image("GameInfoRow" + i + "Background", rowObject.transform);
			row.selectedImage = Build.Image("GameInfoRow" + i + "Selected", rowObject.transform);
			row.playerName = Build.Text("GameInfoRow" + i + "Player", rowObject.transform);
			row.territories = Build.Text("GameInfoRow" + i + "Territories", rowObject.transform);
			row.armies = Build.Text("GameInfoRow" + i + "Armies", rowObject.transform);
			row.cards = Build.Text("GameInfoRow" + i + "Cards", rowObject.transform);
			cell.infoBox.rows.Add(row);
		}
		return cell;
	}

	/// <summary>A frigate exchange order: three requirement slots (resource, have/need as ignore text), the reward,
	/// the exchange button ("Exchange REWARD").</summary>
	static ExchangeCellView ExchangeCell()
	{
		// Built without a canvas, as a cell template.
		GameObject go = Root("ExchangeCell", false);
		Transform t = go.transform;
		ExchangeCellView cell = go.AddComponent<ExchangeCellView>();
		cell.defaultBackGroundColor = new Color(0.1f, 0.1f, 0.15f, 0.8f);
		cell.backGroudImage = Build.Image("ExchangeBackground", t);
		cell.previewSlots = new List<Button>();
		// Three requirement slots, each with an ignore text beside its label.
		for (int i = 0; i < 3; i++) cell.previewSlots.Add(Btn("ExchangeSlot" + i, t, string.Empty, null, true));
		cell.rewardText = Build.Text("ExchangeReward", t);
		cell.exchangeButton = Btn("ExchangeButton", t, "Exchange");
		NameAfter(cell.exchangeButton, "Exchange ", cell.rewardText);
		return cell;
	}

	static MarketEntry Entry(string itemId, MarketEntryType type, string friendlyName, string description, int price)
	{
		// Shared defaults for every market entry: bought with credits, preview scale 1 and an
		// empty resource list; every other field is set by the caller afterwards.
		return new MarketEntry
		{
			itemId = itemId,
			type = type,
			friendlyName = friendlyName,
			description = description,
			price = price,
			buyWithCredits = true,
			previewScale = 1f,
			resourcesAvailableOnMap = new List<ResourceType>(),
		};
	}

	static MarketEntry PageBreak(string itemId, string description)
	{
		// Price 0 and an empty friendly name; the section id goes in itemId and the section title
		// in description.
		MarketEntry e = Entry(itemId, MarketEntryType.ship, string.Empty, description, 0);
		e.pageBreak = true;
		e.purchaseable = false;
		return e;
	}

	static List<MarketEntry> Cards()
	{
		// Prices: Nuke 25, Undo 10, Worm Hole 15.
		MarketEntry nuke = Entry("nuke_card", MarketEntryType.map, "Nuke", "Wipes out the fighters on a target territory. One power card a turn.", 25);
		MarketEntry undo = Entry("undo_card", MarketEntryType.map, "Undo", "Takes back this turn, or only this mode.", 10);
		MarketEntry reinforce = Entry("reinforce_card", MarketEntryType.map, "Worm Hole", "Moves fighters from any own territory to another.", 15);
		// All three are consumable, and each preview sprite is named after its item id.
		foreach (MarketEntry e in new[] { nuke, undo, reinforce })
		{
			e.consumable = true;
			e.imagePreview = Sprite(e.itemId);
		}
		return new List<MarketEntry> { nuke, undo, reinforce };
	}

	static List<MarketEntry> Fighters()
	{
		var list = new List<MarketEntry>();
		var types = new (FighterType type, string section, string title)[]
		{
			(FighterType.light, "light_fighters", "Light Fighters"),
			(FighterType.medium, "medium_fighters", "Medium Fighters"),
			(FighterType.heavy, "heavy_fighters", "Heavy Fighters"),
		};
		for (int t = 0; t < types.Length; t++)
		{
			// Each type opens with a page break, so the list runs break then three ships, three
			// times over: twelve entries.
			list.Add(PageBreak(types[t].section, types[t].title));
			for (int i = 0; i < 3; i++)
			{
				// Index t * 3 + i walks ShipIds in order; t = 1, i = 2 gives index 5.
				string id = ShipIds[t * 3 + i];
				// The first two of each type are granted at install; the third is for sale.
				MarketEntry e = Entry(id, MarketEntryType.ship, ShipName(id), "A " + types[t].type + " fighter.", 100 + 50 * t);
				// Price 100 + 50 * t gives 100 for light, 150 for medium, 200 for heavy; the
				// description uses the enum name, e.g. A light fighter.
				e.fighterType = types[t].type;
				// The entry previews the same cached Fighter that FighterPrefab hands out for that
				// id.
				e.previewObject = FighterPrefab(id).gameObject;
				list.Add(e);
			}
		}
		return list;
	}

	static string ShipName(string id)
	{
		// Takes the text before the first underscore and upper-cases its first letter:
		// deepRoller_a gives DeepRoller. An id without an underscore makes IndexOf return -1 and
		// Substring throw.
		string name = id.Substring(0, id.IndexOf('_'));
		return char.ToUpperInvariant(name[0]) + name.Substring(1);
	}

	static List<MarketEntry> Maps()
	{
		// "NewGame" is the store shortcut ("More") of the new-game menu and the games tab; not sold itself.
		MarketEntry more = Entry("NewGame", MarketEntryType.map, "More", "More battle spaces in the store.", 0);
		// Kept out of the market list and not purchasable; its preview is the shuffling model.
		more.purchaseable = false;
		more.hiddenInMarket = true;
		more.previewObject = ShufflingPreview();
		var list = new List<MarketEntry> { more };
		// Resource lists line up with MapScenes by position: four lists for four maps.
		var resources = new[]
		{
			new List<ResourceType> { ResourceType.Cerium, ResourceType.Promethium },
			new List<ResourceType> { ResourceType.Scandium },
			new List<ResourceType> { ResourceType.Dysprosium, ResourceType.Terbium },
			new List<ResourceType> { ResourceType.Cerium, ResourceType.Scandium, ResourceType.Terbium },
		};
		for (int i = 0; i < MapScenes.Length; i++)
		{
			// friendlyName equals the item id: the new-game menu turns one into the other by the owned maps.
			MarketEntry e = Entry(MapScenes[i], MarketEntryType.map, MapScenes[i], "Battle space " + MapScenes[i] + ".", 150);
			// The same cached preview that UIManager's configuration for this map holds.
			e.previewObject = Preview(MapScenes[i]);
			e.resourcesAvailableOnMap = resources[i];
			list.Add(e);
		}
		return list;
	}

	static GameObject ShufflingPreview()
	{
		// Shares the previews dictionary under the key NewGame, and checks it first so the Shuffle
		// child is only added to a freshly built model.
		if (previews.TryGetValue("NewGame", out GameObject existing) && existing != null) return existing;
		GameObject go = Model("Preview_NewGame");
		GameObject child = new GameObject("Shuffle");
		// SetParent with false leaves the child at the model's origin.
		child.transform.SetParent(go.transform, false);
		ShufflePreview shuffle = child.AddComponent<ShufflePreview>();
		shuffle.transitionMaterial = Build.Material("ShuffleTransition");
		shuffle.transitionTime = 0.5f;
		shuffle.showTime = 2f;
		previews["NewGame"] = go;
		return go;
	}

	static List<MarketEntry> Episodes()
	{
		// Episode 2 costs 200 and uses a sprite preview rather than a model.
		MarketEntry e = Entry("episode_2", MarketEntryType.map, "Episode 2", "The second episode of the campaign.", 200);
		e.imagePreview = Sprite("episode_2");
		return new List<MarketEntry> { e };
	}

	static List<MarketEntry> Misc()
	{
		MarketEntry rename = Entry("change_user_name", MarketEntryType.map, "Change User Name", "Choose a new user name.", 100);
		rename.consumable = true;
		rename.imagePreview = Sprite("change_user_name");
		MarketEntry reset = Entry("reset_user_record", MarketEntryType.map, "Reset Record", "Sets wins, losses and forfeits to zero.", 100);
		reset.consumable = true;
		// Both entries cost 100 and are consumable; only the reset entry is hidden from the
		// market.
		reset.hiddenInMarket = true;
		reset.imagePreview = Sprite("reset_user_record");
		return new List<MarketEntry> { rename, reset };
	}

	static List<MarketEntry> Campaign()
	{
		// names lines up with CampaignLevels by index and must be the same length, twelve each.
		string[] names = { "Training 1", "Training 2", "Introduction", "Episode 1 Level 2", "Episode 1 Level 3", "Episode 1 Level 4", "Episode 1 Level 5", "Episode 1 Level 6", "Episode 1 Level 7", "Episode 1 Level 8", "Episode 1 Level 9", "Episode 1 Level 10" };
		var list = new List<MarketEntry>();
		for (int i = 0; i < CampaignLevels.Length; i++)
		{
			// Not for sale and not consumable: the row shows a Launch button that loads the level.
			MarketEntry e = Entry(CampaignLevels[i], MarketEntryType.map, names[i], "Campaign level " + names[i] + ".", 0);
			e.purchaseable = false;
			e.previewObject = Preview(CampaignLevels[i]);
			// One resource per level, cycling through values 0 to 4 by index: i = 4 gives 4, i = 5
			// wraps to 0, i = 11 gives 1.
			e.resourcesAvailableOnMap = new List<ResourceType> { (ResourceType)(i % 5) };
			list.Add(e);
		}
		return list;
	}

	static List<MarketEntry> Resources()
	{
		var list = new List<MarketEntry>();
		// All five resources in a fixed order, each consumable and not purchasable.
		foreach (ResourceType type in new[] { ResourceType.Cerium, ResourceType.Promethium, ResourceType.Scandium, ResourceType.Dysprosium, ResourceType.Terbium })
		{
			// The inventory shows these as "Quantity: n"; friendlyName and itemId are both the enum name.
			MarketEntry e = Entry(type.ToString(), MarketEntryType.map, type.ToString(), "A rare resource, dropped in battle.", 0);
			e.consumable = true;
			e.purchaseable = false;
			// Previews keyed by the enum name, cached like map previews.
			e.previewObject = Preview(type.ToString());
			list.Add(e);
		}
		return list;
	}

	#endregion

	#region Fighters, ship selection

	internal static Fighter FighterPrefab(string shipId)
	{
		// Cached per ship id; a destroyed entry is rebuilt and replaces the old one.
		if (fighters.TryGetValue(shipId, out Fighter existing) && existing != null) return existing;
		GameObject go = Model(shipId);
		GameObject mount = new GameObject("WeaponMount");
		mount.transform.SetParent(go.transform, false);
		// One weapon mount, one unit ahead along local z, parented without keeping world position.
		mount.transform.localPosition = new Vector3(0f, 0f, 1f);
		Fighter fighter = go.AddComponent<Fighter>();
		fighter.weaponMounts = new List<Transform> { mount.transform };
		// The trail list is empty rather than null.
		fighter.trails = new List<ParticleSystemModifier>();
		fighters[shipId] = fighter;
		return fighter;
	}

	internal static ShipSelectionWindow ShipSelection()
	{
		// Cached like the other windows.
		if (shipSelection != null) return shipSelection;
		GameObject go = Root("ShipSelection");
		Transform t = go.transform;
		ShipSelectionWindow w = go.AddComponent<ShipSelectionWindow>();
		w.FighterTypeText = Build.Text("FighterType", t);
		w.shipScroller = Build.Ui("ShipScroller", t).AddComponent<EnhancedScroller>();
		w.buttonSelector = Build.Ui("ShipSelector", t).AddComponent<UniqueButtonSelector>();
		// Ship cells come from the same template builder as map cells, named Ship plus the entry's
		// friendly name.
		w.battleSpaceCellPrefab = BattleSpaceCell("ShipCell", "Ship ");
		w.selectedShipSlot = Btn("SelectedShip", t, string.Empty);
		w.closeButton = Btn("ShipSelectionClose", t, "Close");
		w.acceptButton = Btn("ShipSelectionAccept", t, "Accept");
		return shipSelection = w;
	}

	#endregion
}
