using System.Collections.Generic;
using Parse;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine's scenes, built in code: "FirstScene" (build index 0, the boot scene) and "MainMenu" (build index 1,
/// the main menu's scene; "Parallax" is the campaign's Introduction, CampaignScenes), with what they and the prefabs
/// of ApplicationManager held. Content is the smallest the start needs; art is blank.
/// </summary>
public static class Scenes
{
	/// <summary>Registers the scenes with their build indexes, as the build settings do.</summary>
	public static void Register()
	{
		Engine.RegisterScene("FirstScene", 0, FirstScene);
		Engine.RegisterScene("MainMenu", 1, MainMenu);
		MapScenes.Register();
		CampaignScenes.Register();
	}

	/// <summary>
	/// The boot scene: LoadFirstLevel (waits for the bad-word filter, whose stand-in loads its list by itself, then
	/// loads the last level or build index 1) and the PersistantData it reads (it keeps itself across loads). No
	/// ApplicationManager here: its Start (loadGames once the device has an account) and UserManager's Start need
	/// the UIManager, and CardManager's and FighterManager's a TerritoryManager, so it would be a whole level; the
	/// main menu's scene creates the subsystems instead, and firstLoadStart runs there as it would anyway.
	/// </summary>
	static void FirstScene()
	{
		GameObject persistant = Inactive("Persistant Data");
		persistant.AddComponent<PersistantData>();
		GameObject loader = Inactive("LoadFirstLevel");
		loader.AddComponent<LoadFirstLevel>().fontsToPreCache = new List<Font>();
		Activate(persistant, loader);
	}

	/// <summary>
	/// The main menu's scene: an empty map (a TerritoryManager with no continents: CardManager and FighterManager
	/// read it in Start), the ApplicationManager and the Admin console commands. No AppControl: it is a demo's
	/// input script, not the game's (its Update puts Time.timeScale back to 1 every frame unless a mouse button is
	/// held, which undoes the game's pauses and SetTimeScale, and its Escape quits where the game's back button
	/// closes the open window: CameraFovController, on the camera rig).
	/// </summary>
	static void MainMenu()
	{
		TerritoryManager territories = EmptyMap("TerritoryManager");
		ApplicationManager manager = AppManager();
		GameObject admin = Inactive("Admin");
		admin.AddComponent<Admin>();
		Activate(territories.gameObject, manager.gameObject, admin);
	}

	/// <summary>
	/// A scene's ApplicationManager with every prefab field set, on an inactive object: set up the rest of the
	/// scene, then activate it (its Awake creates the subsystems from the prefabs).
	/// </summary>
	public static ApplicationManager AppManager()
	{
		GameObject go = Inactive("ApplicationManager");
		ApplicationManager am = go.AddComponent<ApplicationManager>();
		am.initializer = ShellPrefabs.Initializer();
		am.loadingScreen = ShellPrefabs.LoadingScreen();
		am.cameraRig = ShellPrefabs.CameraRig();
		am.cardManager = ShellPrefabs.CardManager();
		am.gameManager = ShellPrefabs.GameManager();
		am.soundManager = ShellPrefabs.SoundManager();
		am.backGroundMusic = ShellPrefabs.Music();
		am.uiManager = UiScene.UIManager();
		am.fud = UiScene.Fud();
		am.creditsWindow = UiScene.CreditsWindow();
		am.userManager = ShellPrefabs.UserManager();
		am.sceneLoom = ShellPrefabs.Loom();
		am.transactionManager = ShellPrefabs.TransactionManager();
		am.playerActionManager = ShellPrefabs.PlayerActionManager();
		am.parseManager = ShellPrefabs.ParseManager();
		am.iapService = ShellPrefabs.IAPService();
		am.resourceManager = ShellPrefabs.ResourceManager();
		am.fastSwitch = ShellPrefabs.FastSwitch();
		am.fighterManager = ShellPrefabs.FighterManager();
		am.userNotificationManager = UiScene.Notifications();
		am.tutorialManager = ShellPrefabs.TutorialManager();
		am.advertisementManager = ShellPrefabs.AdvertisementManager();
		// firstLoadStart instantiates it once and keeps the copy in PersistantData; later scenes take that copy.
		am.marketWindow = UiScene.MarketWindow();
		return am;
	}

	/// <summary>A TerritoryManager with no continents, on an inactive object (a map scene fills continents).</summary>
	public static TerritoryManager EmptyMap(string name)
	{
		GameObject go = Inactive(name);
		TerritoryManager tm = go.AddComponent<TerritoryManager>();
		tm.territoryTransitionMaterial = Build.Material("TerritoryTransition");
		tm.OutlineTransitionMaterial = Build.Material("OutlineTransition");
		DissolveOnTransition d = go.AddComponent<DissolveOnTransition>();
		d.dissolvePattern = new Texture2D(4, 4) { name = "DissolvePattern" };
		d.dissolveShader = Shader.Find("Dissolve");
		d.unlitDissolveShader = Shader.Find("UnlitDissolve");
		d.dissolveSpeed = 1f;
		d.enabled = false;
		tm.dissolveOnTransition = d;
		tm.continentList = new List<Continent>();
		tm.continents = new TerritoryManager.ContinentData[0];
		return tm;
	}

	/// <summary>A scene object that gets its messages only once activated (so its fields can be set first).</summary>
	public static GameObject Inactive(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>Activates the scene's objects in this order, as the engine wakes a loaded scene.</summary>
	public static void Activate(params GameObject[] objects)
	{
		foreach (GameObject go in objects) go.SetActive(true);
	}
}

/// <summary>
/// The prefabs ApplicationManager instantiates, apart from the UI (UiScene). Each is an asset (no messages until it
/// is instantiated), built once and kept until the engine is reset.
/// </summary>
static class ShellPrefabs
{
	static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

	/// <summary>The cached asset of that key, or a new one (an asset dies with Engine.Reset).</summary>
	static T Cached<T>(string key, System.Func<T> make) where T : Object
	{
		if (cache.TryGetValue(key, out Object o) && o) return (T)o;
		T made = make();
		cache[key] = made;
		return made;
	}

	static T Component<T>(string name) where T : Component => Build.Component<T>(name, null, asPrefab: true);

	static GameObject Child(string name, GameObject parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	internal static Initializer Initializer() => Cached("Initializer", () =>
	{
		Initializer i = Component<Initializer>("Initializer");
		i.gameObjectsToIntialize = new List<GameObject>();
		return i;
	});

	/// <summary>A canvas over everything: a spinner and a "Loading" label.</summary>
	internal static LoadingScreen LoadingScreen() => Cached("LoadingScreen", () =>
	{
		GameObject root = Build.Prefab("LoadingScreen");
		root.AddComponent<RectTransform>();
		root.AddComponent<Canvas>();
		Build.Image("Background", root.transform).color = Color.black;
		Build.Text("LoadingText", root.transform, "Loading");
		Image spinnerImage = Build.Image("Spinner", root.transform);
		spinnerImage.sprite = Build.Sprite("Spinner");
		SpriteRotator spinner = root.AddComponent<SpriteRotator>();
		spinner.spriteToRotate = spinnerImage.transform;
		spinner.rotationSpeed = -180f;
		spinner.setPersitantData = true;
		LoadingScreen screen = root.AddComponent<LoadingScreen>();
		screen.detailText = Build.Text("DetailText", root.transform);
		screen.spinner = spinner;
		return screen;
	});

	/// <summary>
	/// The camera rig: the globe's camera (tagged MainCamera, with a Skybox), the space background camera, the UI
	/// camera and the market-block camera (off until a menu shows the market's 3D previews; tagged MainCamera too,
	/// so Camera.main is the market's camera while it replaces the globe's).
	/// </summary>
	internal static RotateAroundObject CameraRig() => Cached("CameraRig", () =>
	{
		GameObject root = Build.Prefab("CameraRig");
		root.AddComponent<Rigidbody>();
		GameObject target = Child("TargetCamera", root);
		target.tag = "MainCamera";
		Camera targetCamera = target.AddComponent<Camera>();
		target.AddComponent<Skybox>();
		// Field of view by orientation; the back button (Escape) posts "BackButtonPressed".
		target.AddComponent<CameraFovController>().targetCamera = targetCamera;
		GameObject space = Child("SpaceCamera", root);
		space.AddComponent<Camera>().clearFlags = CameraClearFlags.Skybox;
		space.AddComponent<SU_SpaceSceneCamera>();
		GameObject ui = Child("UICamera", root);
		Camera uiCamera = ui.AddComponent<Camera>();
		uiCamera.clearFlags = CameraClearFlags.Depth;
		GameObject block = Child("MarketBlockCamera", root);
		block.tag = "MainCamera";
		Camera blockCamera = block.AddComponent<Camera>();
		blockCamera.clearFlags = CameraClearFlags.Depth;
		blockCamera.enabled = false;

		RotateAroundObject rig = root.AddComponent<RotateAroundObject>();
		rig.targetCamera = targetCamera;
		rig.uiCamera = uiCamera;
		rig.marketBlockCamera = blockCamera;
		rig.spaceCamera = space.GetComponent<SU_SpaceSceneCamera>();
		rig.rotationSpeed = 0.3f;
		rig.centerOnSpeed = 2f;
		rig.orbitTargetChangeSpeed = 3f;
		rig.zoomSensitivity = 1f;
		rig.inertiaStrength = 1f;
		rig.maxDistance = 900f;
		rig.minDistance = 150f;
		rig.fudActivationSensitivity = 10f;
		rig.victoryCameraRotationSpeed = 10f;
		rig.victoryCameraZoomSpeed = 20f;
		rig.cameraTargetLayerMask = LayerMask.GetMask("CameraTarget");
		rig.territoryLayerMask = LayerMask.GetMask("Territory", "CameraTarget");
		return rig;
	});

	/// <summary>
	/// Three reinforcement cards (cardType = index), the nuke's explosion and the worm hole (a territory on its own
	/// small camera target).
	/// </summary>
	internal static CardManager CardManager() => Cached("CardManager", () =>
	{
		CardManager cm = Component<CardManager>("CardManager");
		string[] names = { "IronCard", "CarbonCard", "UraniumCard" };
		cm.cardInstances = new Card[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			GameObject go = Build.Prefab(names[i]);
			go.AddComponent<RectTransform>();
			Card card = go.AddComponent<Card>();
			card.image = go.AddComponent<Image>();
			card.image.sprite = Build.Sprite(names[i]);
			card.cardType = (ReinforcementCardType)i;
			cm.cardInstances[i] = card;
		}
		GameObject explosion = Build.Prefab("NuclearExplosion");
		explosion.AddComponent<DestroyAfterDelay>().delay = 3f;
		cm.nuclearExplosion = explosion;

		GameObject hole = Build.Prefab("BlackHole");
		CameraTarget holeTarget = hole.AddComponent<CameraTarget>();
		holeTarget.radius = 10;
		holeTarget.minDistance = 50;
		holeTarget.defaultDistance = 150;
		holeTarget.maxDistance = 300;
		holeTarget.applyBacksideMaterial = false;
		Child("CenterPoint", hole).transform.localPosition = new Vector3(0f, 0f, 10f);
		Territory territory = hole.AddComponent<Territory>();
		territory.cameraTarget = holeTarget;
		territory.centerPoint = hole.transform.Find("CenterPoint");
		cm.blackHolePrefab = territory;
		return cm;
	});

	/// <summary>The human player's prefab, the bots' timing and the neutral player's configuration.</summary>
	internal static GameManager GameManager() => Cached("GameManager", () =>
	{
		GameManager gm = Component<GameManager>("GameManager");
		gm.playerPrefab = Component<Player>("Player");
		gm.awardCard = false;
		gm.botActionTimeScale = 1f;
		gm.botTurnTime = 0.3f;
		gm.skipDelay = 0.1f;
		PlayerColor neutral = Component<PlayerColor>("NeutralPlayer");
		neutral.color = new Color(0.6f, 0.6f, 0.6f, 1f);
		neutral.friendlyName = "Neutral";
		neutral.territoryAlpha = 0.3f;
		neutral.territorySelectedAlpha = 0.6f;
		gm.neutralPlayerConfiguration = new PlayerConfiguration(neutral, UiScene.Factions()[0], false, false, "Neutral", AIType.medium, string.Empty, string.Empty);
		return gm;
	});

	internal static SoundManager SoundManager() => Cached("SoundManager", () => Component<SoundManager>("SoundManager"));

	static List<AudioClip> music;

	/// <summary>Two blank background tracks (a random one loops).</summary>
	internal static List<AudioClip> Music()
	{
		if (music == null || !music.TrueForAll(c => c))
			music = new List<AudioClip>
			{
				AudioClip.Create("BackgroundMusic1", 44100 * 120, 2, 44100, false),
				AudioClip.Create("BackgroundMusic2", 44100 * 120, 2, 44100, false),
			};
		return music;
	}

	internal static UserManager UserManager() => Cached("UserManager", () =>
	{
		UserManager um = Component<UserManager>("UserManager");
		um.defaultProfilePicture = Build.Sprite("DefaultProfilePicture");
		return um;
	});

	internal static SceneLoom.Loom Loom() => Cached("SceneLoom", () => Component<SceneLoom.Loom>("SceneLoom"));

	internal static TransactionManager TransactionManager() => Cached("TransactionManager", () => Component<TransactionManager>("TransactionManager"));

	internal static PlayerActionManager PlayerActionManager() => Cached("PlayerActionManager", () =>
	{
		PlayerActionManager pam = Component<PlayerActionManager>("PlayerActionManager");
		pam.mediumAIPrefab = Component<AIMedium>("AIMedium");
		pam.turtleAIPrefab = Component<AITurtle>("AITurtle");
		return pam;
	});

	/// <summary>
	/// Parse's set-up object. It also carries ExtraParseInitialization: it is created with the first scene's
	/// ApplicationManager and kept, so MapState is registered before any scene's first MapState.
	/// </summary>
	internal static ParseInitializeBehaviour ParseManager() => Cached("ParseManager", () =>
	{
		ParseInitializeBehaviour parse = Component<ParseInitializeBehaviour>("ParseInitializeBehaviour");
		parse.gameObject.AddComponent<ExtraParseInitialization>();
		return parse;
	});

	internal static IAPService IAPService() => Cached("IAPService", () => Component<IAPService>("IAPService"));

	internal static AdvertisementManager AdvertisementManager() => Cached("AdvertisementManager", () => Component<AdvertisementManager>("AdvertisementManager"));

	/// <summary>A dropped resource: a model with its name above it.</summary>
	static GameObject Resource(string name)
	{
		GameObject go = Build.Prefab(name);
		go.AddComponent<MeshRenderer>();
		GameObject label = Child("Label", go);
		label.AddComponent<Canvas>();
		Build.Text("Title", label.transform, name);
		return go;
	}

	/// <summary>The five resources (prefabs and sprites, in ResourceType order) and the frigate's exchange orders.</summary>
	internal static ResourceManager ResourceManager() => Cached("ResourceManager", () =>
	{
		ResourceManager rm = Component<ResourceManager>("ResourceManager");
		rm.ceriumPrefab = Resource("Cerium");
		rm.promethiumPrefab = Resource("Promethium");
		rm.scandiumPrefab = Resource("Scandium");
		rm.dysprosiumPrefab = Resource("Dysprosium");
		rm.terbiumPrefab = Resource("Terbium");
		rm.ceriumSprite = Build.Sprite("Cerium");
		rm.promethiumSprite = Build.Sprite("Promethium");
		rm.scandiumSprite = Build.Sprite("Scandium");
		rm.dysprosiumSprite = Build.Sprite("Dysprosium");
		rm.terbiumSprite = Build.Sprite("Terbium");
		rm.tradeInSpeed = 2f;
		rm.exchangeOrders = new List<ExchangeOrder>
		{
			Order("Small exchange", 5, (ResourceType.Cerium, 2), (ResourceType.Promethium, 2)),
			Order("Medium exchange", 15, (ResourceType.Scandium, 3), (ResourceType.Dysprosium, 3)),
			Order("Large exchange", 30, (ResourceType.Terbium, 3), (ResourceType.Cerium, 3), (ResourceType.Scandium, 3)),
		};
		return rm;
	});

	static ExchangeOrder Order(string name, int reward, params (ResourceType type, int quantity)[] needs)
	{
		var order = new ExchangeOrder { name = name, currencyReward = reward, requirements = new List<ResourceQuantity>() };
		foreach (var (type, quantity) in needs) order.requirements.Add(new ResourceQuantity { type = type, quantity = quantity });
		return order;
	}

	/// <summary>The planet switcher: its preview camera, the targets' identifier label and two sphere materials.</summary>
	internal static FastSwitch FastSwitch() => Cached("FastSwitch", () =>
	{
		FastSwitch fs = Component<FastSwitch>("FastSwitch");
		GameObject cam = Child("SwitchCamera", fs.gameObject);
		fs.switchCamera = cam.AddComponent<Camera>();
		fs.switchCamera.enabled = false;
		fs.cameraTargets = new List<CameraTargetToTexture>();
		fs.materials = new List<Material> { Build.Material("FastSwitchA"), Build.Material("FastSwitchB") };
		GameObject identifier = Build.Prefab("CameraTargetIdentifier");
		identifier.AddComponent<RectTransform>();
		Canvas canvas = identifier.AddComponent<Canvas>();
		Build.Text("Name", identifier.transform);
		fs.cameraTargetIdentifierPrefab = canvas;
		return fs;
	});

	/// <summary>
	/// The fighters' manager: one fighter set a faction (named after it, ships from the market's fighters), the
	/// ship selection window, and the animation prefabs (explosions, laser, doodad, flight paths). Animation is off,
	/// as the field's default.
	/// </summary>
	internal static FighterManager FighterManager() => Cached("FighterManager", () =>
	{
		FighterManager fm = Component<FighterManager>("FighterManager");
		fm.shipSelectionWindow = UiScene.ShipSelectionWindow();
		fm.fighterSelector = new List<FighterSetSlector>();
		string[] factions = UiScene.FactionNames;
		string[] ships = UiScene.ShipIds;
		for (int i = 0; i < factions.Length; i++)
		{
			FighterSet set = Component<FighterSet>(factions[i] + "Fighters");
			set.smallFighter = UiScene.FighterPrefab(ships[i]);
			set.mediumFighter = UiScene.FighterPrefab(ships[3 + i]);
			set.largeFighter = UiScene.FighterPrefab(ships[6 + i]);
			set.fortress = MapScenes.FortressPrefab();
			fm.fighterSelector.Add(new FighterSetSlector { name = factions[i], fighterSet = set });
		}

		GameObject fortressExplosion = Build.Prefab("FortressExplosion");
		fortressExplosion.AddComponent<PPFXScale>();
		fortressExplosion.AddComponent<ParticleSystem>();
		fm.fortressExplosionPrefab = fortressExplosion;
		GameObject fighterExplosion = Build.Prefab("FighterExplosion");
		fighterExplosion.AddComponent<ParticleSystem>();
		fighterExplosion.AddComponent<DestroyAfterDelay>().delay = 2f;
		fm.fighterExplosionPrefab = fighterExplosion;

		Laser laser = Component<Laser>("Laser");
		laser.gameObject.AddComponent<MeshRenderer>();
		laser.speed = 400f;
		laser.maxLifeTime = 2f;
		laser.destroyDistance = 2f;
		laser.meshRenderers = new List<MeshRenderer>(laser.GetComponents<MeshRenderer>());
		fm.laserPrefab = laser;

		ParticleSystemModifier doodad = Component<ParticleSystemModifier>("ContinentDoodad");
		doodad.parentSystem = doodad.gameObject.AddComponent<ParticleSystem>();
		doodad.particleSystemsToModify = new List<ParticleSystem> { doodad.parentSystem };
		fm.continentDoodadPrefab = doodad;

		Paths paths = Component<Paths>("Paths");
		paths.enterPaths = new List<SWS.PathManager> { Path("EnterPath", paths.gameObject) };
		paths.exitPaths = new List<SWS.PathManager> { Path("ExitPath", paths.gameObject) };
		paths.reinforcePaths = new List<SWS.PathManager> { Path("ReinforcePath", paths.gameObject) };
		paths.enterFromAbovePaths = new List<SWS.PathManager> { Path("EnterFromAbovePath", paths.gameObject) };
		fm.paths = paths;
		fm.uTurn = Path("UTurn", Build.Prefab("UTurn"));
		fm.fortressBase = MapScenes.FortressBasePrefab();
		fm.fighterLayerMask = LayerMask.GetMask("Default");
		fm.fortressLayerMask = LayerMask.GetMask("Fortress");
		return fm;
	});

	/// <summary>A flight path of three waypoints (children), from the fortress up and away.</summary>
	static SWS.PathManager Path(string name, GameObject parent)
	{
		GameObject go = Child(name, parent);
		var waypoints = new List<Transform>();
		for (int i = 0; i < 3; i++)
		{
			GameObject point = Child("Waypoint " + i, go);
			point.transform.localPosition = new Vector3(0f, 10f * i, 20f * i);
			waypoints.Add(point.transform);
		}
		SWS.PathManager path = go.AddComponent<SWS.PathManager>();
		path.waypoints = waypoints.ToArray();
		return path;
	}

	/// <summary>
	/// The help pop-up (title, body, image, paging buttons, don't-show-again), its menu of tutorials and one
	/// tutorial (one step) for each id the game shows.
	/// </summary>
	internal static TutorialManager TutorialManager() => Cached("TutorialManager", () =>
	{
		GameObject root = Build.Prefab("TutorialManager");
		root.AddComponent<RectTransform>();
		root.AddComponent<Canvas>();
		TutorialManager tm = root.AddComponent<TutorialManager>();

		tm.cancelAreaButton = Build.Button("TutorialCancelArea", root.transform);
		GameObject dialog = Build.Ui("TutorialDialog", root.transform);
		tm.confirmationDialog = dialog.AddComponent<TransitionalObject>();
		dialog.SetActive(false); // shown by its transition in
		Build.Image("TutorialBackground", dialog.transform);
		tm.titleText = Build.Text("TutorialTitle", dialog.transform);
		tm.bodyText = Build.Text("TutorialBody", dialog.transform);
		tm.tutorialImage = Build.Image("TutorialImage", dialog.transform);
		tm.nextButton = Build.Button("TutorialNext", dialog.transform, label: "Next");
		tm.previousButton = Build.Button("TutorialPrevious", dialog.transform, label: "Previous");
		tm.singleCloseButton = Build.Button("TutorialSingleClose", dialog.transform, label: "Close");
		tm.singleCloseButton.gameObject.SetActive(false);
		tm.dontShowAgainButton = Build.Button("TutorialDontShowAgain", dialog.transform, label: "Don't show again");
		tm.dontShowAgainButton.gameObject.SetActive(false);
		tm.buttonUnselectedSprite = Build.Sprite("CheckboxOff");
		tm.buttonSelectedSprite = Build.Sprite("CheckboxOn");
		tm.menuPanel = Build.Ui("TutorialMenu", dialog.transform);
		tm.scroller = Build.Ui("TutorialList", tm.menuPanel.transform);
		tm.closeButton = Build.Button("TutorialClose", tm.menuPanel.transform, label: "Close");
		tm.tutorialItemPrefab = TutorialItem();

		tm.tutorials = new List<TutorialManager.Tutorial>
		{
			Tutorial(global::TutorialManager.TUTORIAL_POWER_CARDS, "Power cards", "Play one power card a turn: Nuke, Worm hole or Undo. Get more in the store."),
			Tutorial(global::TutorialManager.TUTORIAL_REINFORCE_CARDS, "Reinforcement cards", "Conquer a territory to earn a card at the end of the turn. Trade a set of three for armies."),
			Tutorial("continentControl", "Continents", "Hold every territory of a continent to earn its bonus armies each turn."),
			Tutorial("connections", "Connections", "A line joins territories that can attack each other, also from planet to planet."),
			Tutorial("resources", "Resources", "Battles may drop resources. Exchange them at the frigate for credits."),
			Tutorial("videoAds", "Free credits", "Watch a video in the credits window to earn free credits."),
			Tutorial("multiplayerRandom", "Random opponent", "Join a game with a random opponent. It starts once enough players have joined."),
			Tutorial("multiplayerFriends", "Play with friends", "Choose friends to invite. Each player plays a turn, then the next one is told."),
			Tutorial("basics", "Basics", 0, "Place your armies: tap one of your territories and choose an amount.", "Attack: tap one of your territories, then an enemy neighbour.", "Reinforce: move armies between two of your territories once a turn, then finish the turn."),
			Tutorial("attack", "Attack", 1, "Tap one of your territories, then an enemy neighbour, and choose how many armies attack."),
			Tutorial("reinforce", "Reinforce", 1, "Move armies from one of your territories to a connected one, then finish your turn."),
		};
		return tm;
	});

	static TutorialManager.Tutorial Tutorial(string id, string title, string message) => new TutorialManager.Tutorial
	{
		id = id,
		title = title,
		numberOfRepeats = 0,
		probabilityToShow = 100f,
		tutorialSteps = new List<TutorialManager.TutorialStep> { new TutorialManager.TutorialStep { sprite = Build.Sprite(id), message = message } },
	};

	/// <summary>A tutorial of several steps (blank images), shown automatically up to repeats + 1 times.</summary>
	static TutorialManager.Tutorial Tutorial(string id, string title, int repeats, params string[] messages)
	{
		TutorialManager.Tutorial tutorial = Tutorial(id, title, messages[0]);
		tutorial.numberOfRepeats = repeats;
		for (int i = 1; i < messages.Length; i++)
			tutorial.tutorialSteps.Add(new TutorialManager.TutorialStep { sprite = Build.Sprite(id + i), message = messages[i] });
		return tutorial;
	}

	/// <summary>A row of the tutorial menu: a button with a title and a preview image (the button is named
	/// "Tutorial TITLE").</summary>
	static TutorialItem TutorialItem()
	{
		GameObject root = Build.Prefab("TutorialItem");
		root.AddComponent<RectTransform>();
		TutorialItem item = root.AddComponent<TutorialItem>();
		item.button = Build.Button("TutorialItemButton", root.transform);
		item.title = Build.Text("TutorialItemTitle", item.button.transform);
		item.preivewImage = Build.Image("TutorialItemPreview", item.button.transform);
		UiName name = item.button.gameObject.AddComponent<UiName>();
		name.prefix = "Tutorial ";
		name.parts = new List<Text> { item.title };
		name.fallback = item.button.name;
		return item;
	}
}
