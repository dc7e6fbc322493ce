using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map scenes, built in code: one scene for each map of the market (UiScene.MapScenes), each the smallest map that
/// plays. Two planets, each one continent (named after its planet, as FastSwitch and the camera rig highlight a
/// continent by its planet's name): North {A, B, C} and South {D, E, F}. C–D is the bridge between them, and South
/// orbits North: its territory F links to A or to B, one more step each full round (OrbitConnectionManager).
/// stubs/Parse/maps.json lists the same territories for online games. Art is blank.
/// </summary>
public static class MapScenes
{
	public const string North = "North";
	public const string South = "South";

	/// <summary>Registers every map of the market as a scene (build indexes after the start's).</summary>
	public static void Register()
	{
		int index = 2;
		foreach (string map in UiScene.MapScenes)
		{
			Engine.RegisterScene(map, index++, () => Activate(Make()));
		}
	}

	/// <summary>What a map scene holds, inactive, so that a scene builder (campaign, …) can add to it before
	/// activating it.</summary>
	public class Map
	{
		public TerritoryManager territories;
		public LevelConfigManager levelConfig;
		public ApplicationManager manager;
		public GameObject admin;
		public CameraTarget north;
		public CameraTarget south;
		public GameObject southOrbit;
		public OrbitConnectionManager orbits;
		public Dictionary<string, Territory> byName = new Dictionary<string, Territory>();
	}

	/// <summary>Activates the map's objects in the order the game needs: the territory manager, the level config and
	/// the application manager (its Awake makes the FighterManager that Territory.Awake reads) before the planets.</summary>
	public static void Activate(Map map, params GameObject[] more)
	{
		var objects = new List<GameObject> { map.territories.gameObject, map.levelConfig.gameObject, map.manager.gameObject, map.admin, map.north.gameObject, map.southOrbit, map.orbits.gameObject };
		objects.AddRange(more);
		Scenes.Activate(objects.ToArray());
	}

	/// <summary>The map, all inactive.</summary>
	public static Map Make()
	{
		var map = new Map();
		map.territories = Scenes.EmptyMap("TerritoryManager");
		map.territories.fortressHeight = 3f;
		map.territories.animationScale = 1f;
		map.territories.connectorLineTexture = new Texture2D(4, 4) { name = "ConnectorLine" };
		map.manager = Scenes.AppManager();
		map.admin = Scenes.Inactive("Admin");
		map.admin.AddComponent<Admin>();

		// North sits at the origin; South hangs on a pivot at the origin that the orbit turns.
		map.north = NewPlanet(North, null, Vector3.zero);
		map.southOrbit = Scenes.Inactive("SouthOrbit");
		map.south = NewPlanet(South, map.southOrbit.transform, new Vector3(0f, 0f, 600f));

		Vector3[] northSpots = { new Vector3(-0.5f, 0.3f, 1f), new Vector3(0.5f, 0.3f, 1f), new Vector3(0f, -0.4f, 1f) };
		Vector3[] southSpots = { new Vector3(0f, 0f, -1f), new Vector3(-0.6f, 0.2f, -0.8f), new Vector3(0.6f, 0.2f, -0.8f) };
		string[] northNames = { "A", "B", "C" };
		string[] southNames = { "D", "E", "F" };
		for (int i = 0; i < 3; i++)
		{
			map.byName[northNames[i]] = NewTerritory(northNames[i], map.north, northSpots[i]);
			map.byName[southNames[i]] = NewTerritory(southNames[i], map.south, southSpots[i]);
		}
		Territory A = map.byName["A"], B = map.byName["B"], C = map.byName["C"], D = map.byName["D"], E = map.byName["E"], F = map.byName["F"];

		map.territories.continents = new[]
		{
			NewContinent(North, 3, new[] { Link(A, B, C, F), Link(B, A, C), Link(C, A, B, D) }, new[] { Connector(A, B), Connector(C, D) }),
			NewContinent(South, 2, new[] { Link(D, C, E, F), Link(E, D, F), Link(F, D, E, A) }, new[] { Connector(D, E) }),
		};

		// The level's planets: North is where the camera starts.
		GameObject config = Scenes.Inactive("LevelConfig");
		map.levelConfig = config.AddComponent<LevelConfigManager>();
		map.levelConfig.skyBox = Build.Material("Skybox");
		map.levelConfig.cameraTargetsToTextures = new List<CameraTargetToTexture>
		{
			new CameraTargetToTexture { name = North, defaultTarget = true, cameraTarget = map.north, texture = new Texture2D(4, 4) { name = North } },
			new CameraTargetToTexture { name = South, cameraTarget = map.south, texture = new Texture2D(4, 4) { name = South } },
		};

		// South's F is linked to A, then to B, then to A again, one step each full round; the pivot turns South
		// toward the territory it is linked to.
		GameObject orbitObject = Scenes.Inactive("OrbitConnections");
		map.orbits = orbitObject.AddComponent<OrbitConnectionManager>();
		map.orbits.lineRenderer = RibbonPrefab();
		map.orbits.movementSpeed = 1f;
		map.orbits.orbitConnections = new List<OrbitConnection>
		{
			new OrbitConnection
			{
				name = "SouthOrbit",
				orbiter = map.southOrbit.transform,
				orbitAroundTarget = map.north,
				orbiters = new List<Orbiter> { new Orbiter { name = "F", territory = F, neighbors = new List<Territory> { A, B } } },
			},
		};
		map.territories.orbitConnectionManager = map.orbits;
		return map;
	}

	/// <summary>A planet: a camera target with its collider (named after it, as the camera rig's raycast expects).</summary>
	static CameraTarget NewPlanet(string name, Transform parent, Vector3 position)
	{
		GameObject go = Scenes.Inactive(name);
		if (parent != null)
		{
			go.SetActive(true);
			go.transform.SetParent(parent, false);
		}
		go.transform.localPosition = position;
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>().sharedMaterial = Build.Material(name + "Surface");
		go.AddComponent<MeshCollider>();
		CameraTarget target = go.AddComponent<CameraTarget>();
		target.radius = 100;
		target.minDistance = 150;
		target.defaultDistance = 300;
		target.maxDistance = 600;
		target.switchDistance = 450;
		return target;
	}

	/// <summary>A territory: a patch of the planet's surface (its transform at the planet's centre, a mesh, a collider
	/// named after it), its centre point on the surface in the given direction, and its border.</summary>
	static Territory NewTerritory(string name, CameraTarget planet, Vector3 direction)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(planet.transform, false);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		GameObject center = new GameObject("CenterPoint");
		center.transform.SetParent(go.transform, false);
		center.transform.localPosition = direction.normalized * planet.radius;
		center.transform.localRotation = Quaternion.LookRotation(direction.normalized);
		GameObject border = new GameObject("Border");
		border.transform.SetParent(go.transform, false);
		border.AddComponent<MeshFilter>();
		Territory territory = go.AddComponent<Territory>();
		territory.centerPoint = center.transform;
		territory.cameraTarget = planet;
		territory.border = border.AddComponent<MeshRenderer>();
		territory.labelSize = 1f;
		return territory;
	}

	static TerritoryManager.TerritoryData Link(Territory territory, params Territory[] neighbors) =>
		new TerritoryManager.TerritoryData { name = territory.name, territory = territory, neighbors = neighbors };

	static TerritoryManager.NeighborConnector Connector(Territory one, Territory two) =>
		new TerritoryManager.NeighborConnector { territory1 = one, territory2 = two };

	static TerritoryManager.ContinentData NewContinent(string name, int bonus, TerritoryManager.TerritoryData[] territories, TerritoryManager.NeighborConnector[] connectors) =>
		new TerritoryManager.ContinentData { name = name, bonusAmount = bonus, territories = territories, territoryConnectorsToDraw = connectors };

	static LineRenderer ribbonPrefab;

	/// <summary>OrbitConnectionManager.lineRenderer: the ribbon it copies for each orbiter.</summary>
	static LineRenderer RibbonPrefab()
	{
		if (ribbonPrefab == null) ribbonPrefab = Build.Prefab("OrbitRibbon").AddComponent<LineRenderer>();
		return ribbonPrefab;
	}

	static Fortress fortressPrefab;
	static MeshRenderer fortressBasePrefab;

	/// <summary>
	/// FighterSet.fortress: the fortress a territory's owner builds on it (one prefab for every faction). Its label
	/// shows the armies, its name label the territory; a conquering fighter destroys it (Fortress.destroyFortress),
	/// which hands the territory to the fighter's owner.
	/// </summary>
	public static Fortress FortressPrefab()
	{
		if (fortressPrefab != null) return fortressPrefab;
		GameObject go = Build.Prefab("Fortress");
		go.AddComponent<MeshFilter>();
		MeshRenderer body = go.AddComponent<MeshRenderer>();
		Fortress fortress = go.AddComponent<Fortress>();
		fortress.meshRenderers = new List<MeshRenderer> { body };
		fortress.fortressMaterial = Build.Material("FortressMaterial");
		fortress.fortressMaterial.SetTexture("_MainTexture", new Texture2D(4, 4) { name = "FortressTexture" });
		fortress.fortressMaterial.SetTexture("_HighlightTexture", new Texture2D(4, 4) { name = "FortressHighlight" });
		fortress.fortressMaterial.SetFloat("_SelfLighting", 0.5f);
		fortress.doorAnimation = go.AddComponent<Animator>();
		GameObject turret = new GameObject("Turret");
		turret.transform.SetParent(go.transform, false);
		turret.transform.localPosition = new Vector3(0f, 2f, 0f);
		fortress.turretPositions = new List<Transform> { turret.transform };
		GameObject landing = new GameObject("LandingPosition");
		landing.transform.SetParent(go.transform, false);
		landing.transform.localPosition = new Vector3(0f, 0f, 1f);
		fortress.landingPosition = landing.transform;
		GameObject label = new GameObject("ArmiesLabel");
		label.transform.SetParent(go.transform, false);
		fortress.label = label.AddComponent<TextMesh>();
		GameObject canvas = Build.Ui("NameCanvas", go.transform);
		canvas.AddComponent<Canvas>();
		fortress.territoryNameLabel = Build.Text("NameLabel", canvas.transform);
		return fortressPrefab = fortress;
	}

	/// <summary>FighterManager.fortressBase: the plate under a territory's fortress, coloured by its owner.</summary>
	public static MeshRenderer FortressBasePrefab()
	{
		if (fortressBasePrefab != null) return fortressBasePrefab;
		GameObject go = Build.Prefab("FortressBase");
		go.AddComponent<MeshFilter>();
		return fortressBasePrefab = go.AddComponent<MeshRenderer>();
	}
}
