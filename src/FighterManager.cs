/*
 * Runs the fighter-flight animations between territories as a scene singleton. launchFighters can
 * clear existing fighters and attach the camera to a point between the two territories, then
 * starts launchFighterPattern, which splits the count into large, medium and small ships and
 * spawns them one at a time with delays. Spawned fighters take path indexes into the shared
 * launchPaths and recievePaths objects, which setFighterPaths moves and orients around the source
 * and destination before each non-defender wave. A listener on a fighter's last waypoint moves it
 * from its exit path onto an entry path at the destination. fightersInFlight counts spawned ships,
 * and its setter returns the camera once the count drops to zero or below.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class FighterManager : MonoBehaviour {

	public MeshRenderer fortressBase;
	/// <summary>
	/// Delay in seconds after each small ship; each medium ship waits twice this and each large
	/// ship three times this before it spawns.
	/// </summary>
	public float spawnCooldown = 0.1f;
	/// <summary>
	/// Number of fighters one medium ship stands for; BreakFightersIntoGroups divides by this and
	/// largeShipSize, so neither may be zero.
	/// </summary>
	public int mediumShipSize = 5;
	public int largeShipSize = 10;

	public float fighterAltitude = 15;
	public float minimumFighterAltitude = 3;
	public float fighterDestroyDistance = 0.4f;
	public float fighterAttackFortressDistance = 0.25f;
	public float fighterArrivalDistance = 0.8f;

	public float transitionTime = 1;

	/// <summary>
	/// Distance moved along the camera's right or up axis when picking a spawn point, before it is
	/// pushed back from the destination.
	/// </summary>
	public int spawnFromCameraDistance = 15;

	public int fighterCirclingSpeed = 50;
	/// <summary>
	/// When false, launchFighters and launchFighterPattern do nothing at all.
	/// </summary>
	public bool animationEnabled = false;

	/// <summary>
	/// Backing field for fightersInFlight; write through the property so the camera reset at zero
	/// still happens.
	/// </summary>
	private int fightersCurrentlyInFlight = 0;

	public GameObject fighterExplosionPrefab;
	public GameObject fortressExplosionPrefab;
	public Laser laserPrefab;
	public ParticleSystemModifier continentDoodadPrefab; 


	public List<FighterSetSlector> fighterSelector;

	public Paths paths;
	public SWS.PathManager uTurn;

	private static FighterManager _instance;
	/// <summary>
	/// Set in Awake; a second FighterManager in the scene destroys its own GameObject and leaves
	/// the first one in place.
	/// </summary>
	public static FighterManager instance
	{
		get { 
			return _instance; 
		}

		private set{ 
			_instance = value; 
		}
	}

	//just stores launch paths with the source information in them
	public Paths launchPaths{ get; set; }
	/// <summary>
	/// Both path objects are separate copies of the paths prefab, so launch paths can sit at the
	/// source while receive paths sit at the destination.
	/// </summary>
	public Paths recievePaths{ get; set; }

	public LayerMask fighterLayerMask;
	public LayerMask fortressLayerMask;

	/// <summary>
	/// Camera anchor placed between source and destination; created in Start, so launchFighters
	/// must not run before Start.
	/// </summary>
	private GameObject halfWayObject;

	/// <summary>
	/// True while the camera is attached to the halfway point; cleared when the camera pans to the
	/// destination or returns to its original position.
	/// </summary>
	private bool zoomedIn = false;

	public ShipSelectionWindow shipSelectionWindow;

	/// <summary>
	/// One explosion instance is reused, so a new fortress explosion moves the previous one rather
	/// than adding another.
	/// </summary>
	private GameObject pooledFortressExplosion;
	private List<ParticleSystemModifier> continentDoodads;
	/// <summary>
	/// Incremented before use, so with three doodads successive calls return indexes 1, 2, 0, 1 and
	/// so on.
	/// </summary>
	private int continentDoodadIndex;

	void Awake(){
		if (_instance != null && _instance != this) {
			Destroy (gameObject);
		} else {
			_instance = this;
		}
	}

	void Start(){
		// Replaces the prefab reference with a scene instance that stays hidden until something
		// activates it.
		shipSelectionWindow = Instantiate (shipSelectionWindow);
		shipSelectionWindow.gameObject.SetActive (false);

		// The scale is set on the prefab before the pooled copy is created below, so that copy
		// carries it.
		PPFXScale scaleComp = fortressExplosionPrefab.GetComponent<PPFXScale> ();

		if (scaleComp != null) {
			scaleComp.particleScale = 3 * TerritoryManager.instance.animationScale;
		}

		launchPaths = Instantiate (paths);

		launchPaths.name = "LaunchPaths";

		launchPaths.transform.localScale = Vector3.one * TerritoryManager.instance.animationScale;

		recievePaths = Instantiate (paths);

		recievePaths.name = "RecievePaths";

		recievePaths.transform.localScale = Vector3.one * TerritoryManager.instance.animationScale;

		halfWayObject = new GameObject ("Halfway Point");

		halfWayObject.transform.parent = transform;

		// Parked far from the scene at 9999 on each axis until showFortressExplosionAtPosition
		// moves it.
		pooledFortressExplosion = Instantiate(
			fortressExplosionPrefab,
			new Vector3(9999,9999,9999),
			Quaternion.identity
		);

		pooledFortressExplosion.transform.localScale *= TerritoryManager.instance.animationScale;

		continentDoodads = new List<ParticleSystemModifier> ();

		// Pool size matches the largest territory count returned for a continent, so cycling
		// through it covers every territory of that continent.
		int doodadCount = TerritoryManager.instance.getContinetMostTerritoriesCount ();

		for (int i = 0; i < doodadCount; ++i) {
			continentDoodads.Add (Instantiate (
				continentDoodadPrefab,
				new Vector3 (9999, 9999, 9999),
				Quaternion.identity
			));
		}
	}

	/// <summary>
	/// Entry point for a wave. stopOtherFighterAnimations clears current fighters and, for attacks
	/// with a source, positions the halfway point and (unless dontRotateCamera) attaches the camera
	/// to it; the spawning coroutine starts either way.
	/// </summary>
	public void launchFighters(Territory source, Territory destination, int numberToLaunch, int numberToDestroyMidFlight = 0, bool defenders = false, bool stopOtherFighterAnimations = true, bool dontRotateCamera=false, bool useReinforcePath=false){
		if (animationEnabled) {
			if (stopOtherFighterAnimations) {
				destroyAllFighterAnimations ();

				if (source != null && !defenders) {
					halfWayObject.transform.parent = destination.cameraTarget.transform;

					// Midpoint between the two territory centers.
					Vector3 fightPosition = source.centerPoint.position + (destination.centerPoint.position - source.centerPoint.position)/2;

					// Same camera target: push the point out from the target's center to 1.2 times
					// its radius, with a floor of 110 units. Example: radius 50 gives 60, which is
					// scaled up to 110.
					if(source.cameraTarget == destination.cameraTarget)
					{
						Vector3 direction = (fightPosition - source.cameraTarget.transform.position).normalized * source.cameraTarget.radius * 1.2f;

						if(direction.magnitude < 110)
						{
							direction *= 110/direction.magnitude;
						}

						fightPosition = source.cameraTarget.transform.position + direction;
					}
					else
					{
						// Different camera targets: shift the midpoint 150 units along the
						// destination's right axis.
						fightPosition += destination.transform.right * 150;
					}

					halfWayObject.transform.position = fightPosition;

					// Faces the anchor toward the source so the attached camera looks back along
					// the incoming flight.
					halfWayObject.transform.LookAt (source.centerPoint);

					if (!dontRotateCamera) {
						ApplicationManager.instance.cameraRig.attachCameraToTransform (halfWayObject.transform);

						zoomedIn = true;
					}
				}
			}

			StartCoroutine (launchFighterPattern (source, destination, numberToLaunch, numberToDestroyMidFlight, defenders, useReinforcePath));
		}
	}

	/// <summary>
	/// Fills large ships first, then medium, then leaves the remainder as small. Example with sizes
	/// 10 and 5: 27 fighters give 2 large, 1 medium and 2 small.
	/// </summary>
	private void BreakFightersIntoGroups(int numberOfFighters, out int numberOfSmallShips, out int numberOfMediumShips, out int numberOfLargeShips){

		numberOfLargeShips = numberOfFighters/largeShipSize;
		numberOfFighters -= numberOfLargeShips * largeShipSize;

		numberOfMediumShips = numberOfFighters/mediumShipSize;
		numberOfFighters -= numberOfMediumShips * mediumShipSize;

		numberOfSmallShips = numberOfFighters; 
	}

	/// <summary>
	/// Positions recievePaths on the destination (fortress if present, else center point) and, when
	/// there is a source, launchPaths on the source, then turns both toward each other flat against
	/// each territory's surface normal.
	/// </summary>
	private void setFighterPaths(Territory source, Territory destination){

		if (destination.fortress != null) {
			recievePaths.transform.parent = destination.transform;

			recievePaths.transform.position = destination.fortress.transform.position;
			recievePaths.transform.rotation = destination.fortress.transform.rotation;
		} else {
			recievePaths.transform.parent = destination.transform;
		
			recievePaths.transform.position = destination.centerPoint.transform.position;
			recievePaths.transform.rotation = destination.centerPoint.transform.rotation;
		}

		if (source != null) {
				
			launchPaths.transform.parent = source.transform;

			if (source.fortress != null) {
				launchPaths.transform.position = source.getCenterPoint ();
				launchPaths.transform.rotation = source.fortress.transform.rotation;
			} else {
				launchPaths.transform.position = source.centerPoint.position;
				launchPaths.transform.rotation = source.centerPoint.rotation;
			}

			Vector3 destinationPos = destination.centerPoint.position;

			Vector3 destinationFortPos = destination.centerPoint.position;

			if (destination.fortress != null) {
				destinationPos = destination.fortress.transform.position;
				destinationFortPos = destination.fortress.landingPosition.position;
			}


			Vector3 sourcePos = source.centerPoint.position;

			if (source.fortress != null) {
				sourcePos = source.fortress.transform.position;
			}

			launchPaths.transform.rotation = Quaternion.LookRotation((destinationPos - sourcePos).normalized, source.surfaceNormal);

			//because of the way unity works
			//the forward part is really the up part right now 
			//so we have to redo the rotation slightly to get everything
			//to work as expected
			Vector3 forward = Vector3.Cross(launchPaths.transform.right, source.surfaceNormal);

			// Rebuilding forward from right and the normal keeps forward tangent to the surface
			// while still pointing roughly at the destination.
			launchPaths.transform.rotation = Quaternion.LookRotation(forward, source.surfaceNormal);


			if (destination.fortress != null) {

				// With a fortress, the receive paths first face back toward the source and are
				// then flattened against the destination's surface normal the same way as
				// launchPaths.
				recievePaths.transform.rotation = Quaternion.LookRotation (sourcePos - destinationPos, destinationFortPos - source.cameraTarget.transform.position);

				forward = Vector3.Cross(recievePaths.transform.right, destination.surfaceNormal);

				recievePaths.transform.rotation = Quaternion.LookRotation(forward, destination.surfaceNormal);
			
			} else {
				recievePaths.transform.rotation = Quaternion.LookRotation (destination.transform.forward,  destination.transform.up);
			}
		}
	}

	/// <summary>
	/// Spawns the ships for one wave; runs as a coroutine so the spawn delays do not block the
	/// frame.
	/// </summary>
	IEnumerator launchFighterPattern(Territory source, Territory destination, int numberToLaunch, int numberToDestroyMidFlight=0, bool defenders=false, bool useReinforcePath=false) {	

		if (animationEnabled) {

			if (!defenders) {
				// Defender waves reuse the path objects where the last setFighterPaths call left
				// them.
				setFighterPaths (source, destination);
			}

			bool markedForDestruction = false;
			// Flag stays true from here until all ships of this wave have been spawned.
			if (source != null && source.fortress != null) {
				source.fortress.launchingShips = true;
			}

			int numberOfSmallShips;
			int numberOfMediumShips;
			int numberOfLargeShips;

			//we do this to break the number of fighters into groups
			//in an optimized manner

			BreakFightersIntoGroups (numberToLaunch - numberToDestroyMidFlight , 
				out numberOfSmallShips,
				out numberOfMediumShips,
				out numberOfLargeShips);

			//we do this to break the number of fighters into groups
			//in an optimized manner

			int numberOfSmallShipsToDestroy;
			int numberOfMediumShipsToDestroy;
			int numberOfLargeShipsToDestroy;
			// Doomed and surviving fighters are split separately so a marked ship never mixes the
			// two. Example: 12 launched, 3 destroyed gives 1 medium and 4 small survivors plus 3
			// small doomed, so 7 small ships of which the first 3 are marked.
			BreakFightersIntoGroups (numberToDestroyMidFlight , 
				out numberOfSmallShipsToDestroy,
				out numberOfMediumShipsToDestroy,
				out numberOfLargeShipsToDestroy);

			numberOfSmallShips += numberOfSmallShipsToDestroy;
			numberOfMediumShips += numberOfMediumShipsToDestroy;
			numberOfLargeShips += numberOfLargeShipsToDestroy;

			// Counts ships, not fighters, and adds to any ships still flying from earlier waves.
			fightersInFlight += numberOfSmallShips + numberOfMediumShips + numberOfLargeShips;

			int randomFighterToFollow = UnityEngine.Random.Range (1, fightersInFlight);

			randomFighterToFollow = 0;

			// Only the ship whose spawn index equals randomFighterToFollow gets the camera-follow
			// flag; with it at 0 that is the first ship spawned.
			int numberOfShipsInstantiatedSoFar = 0;

			for (int i = 0 ; i < numberOfSmallShips ; i++) {

				// Marked ships are taken from the start of each size group.
				if (numberOfSmallShipsToDestroy > 0) {
					markedForDestruction = true;
					numberOfSmallShipsToDestroy--;
				}

				instantiateFighter (source, destination, FighterType.light,  markedForDestruction, randomFighterToFollow == numberOfShipsInstantiatedSoFar, defenders, useReinforcePath);
				numberOfShipsInstantiatedSoFar++;
				// Reset so the following ships in the loop are not marked unless a doomed count
				// remains.
				markedForDestruction = false;
				yield return new WaitForSeconds(spawnCooldown);
			}

			for (int i = 0 ; i < numberOfMediumShips ; i++) {

				// Medium and large ships wait before spawning, small ships after.
				yield return new WaitForSeconds(spawnCooldown * 2);

				if (numberOfMediumShipsToDestroy > 0) {
					markedForDestruction = true;
					numberOfMediumShipsToDestroy--;
				}

				instantiateFighter (source, destination, FighterType.medium, markedForDestruction, randomFighterToFollow == numberOfShipsInstantiatedSoFar, defenders,  useReinforcePath);
				numberOfShipsInstantiatedSoFar++;
				markedForDestruction = false;
			}

			for (int i = 0 ; i < numberOfLargeShips ; i++) {

				yield return new WaitForSeconds(spawnCooldown * 3);

				if (numberOfLargeShipsToDestroy > 0) {
					markedForDestruction = true;
					numberOfLargeShipsToDestroy--;
				}

				instantiateFighter (source, destination, FighterType.heavy, markedForDestruction, randomFighterToFollow == numberOfShipsInstantiatedSoFar, defenders,  useReinforcePath);
				numberOfShipsInstantiatedSoFar++;
				markedForDestruction = false;
			}

			if (source != null) {
				if (source.fortress != null) {
					source.fortress.launchingShips = false;
				}

				if (!defenders) {
					// Short pause, then if ships are still flying and the camera is still on the
					// halfway point, pan to the destination.
					yield return new WaitForSeconds (0.5f);

					//this is just to double-check, just in case something weird happens and we go out of order
					if (instance.fightersInFlight > 0 && zoomedIn) {
						StartCoroutine (ApplicationManager.instance.cameraRig.lookAtTransform (destination.centerPoint, 1));
						zoomedIn = false;
					}
				}
			}
		}
	}
 
	/// <summary>
	/// Builds one ship, assigns its owner, colour and path, and wires its path hand-off; returns
	/// early without spawning if the destination or the camera is missing.
	/// </summary>
	private void instantiateFighter(Territory source, Territory destination, FighterType fighterType, bool markedForDestruction, bool cameraFollow=false,bool defender=false, bool useReinforcePath=false){

		if (destination == null || ApplicationManager.instance == null || ApplicationManager.instance.cameraRig == null || ApplicationManager.instance.cameraRig.targetCamera == null) {
			return;
		}

		// Temporary transform used only to place the new ship; destroyed at the end of this
		// method.
		GameObject spawnPoint = new GameObject ("SpawnPoint");

		spawnPoint.transform.position = ApplicationManager.instance.cameraRig.targetCamera.transform.position;

		Player player = destination.currentOwner;

		// Integer Random.Range excludes its upper bound, so this yields 0 to 3 and the default
		// case does not occur.
		int spawnSide = UnityEngine.Random.Range(0,4);

		switch(spawnSide){
			case 0:
				spawnPoint.transform.position += ApplicationManager.instance.cameraRig.targetCamera.transform.right * spawnFromCameraDistance;
				break;
			case 1:
				spawnPoint.transform.position += ApplicationManager.instance.cameraRig.targetCamera.transform.right * -spawnFromCameraDistance;
				break;
			case 2:
				spawnPoint.transform.position += ApplicationManager.instance.cameraRig.targetCamera.transform.up * spawnFromCameraDistance;
				break;
			case 3:
				spawnPoint.transform.position += ApplicationManager.instance.cameraRig.targetCamera.transform.up * -spawnFromCameraDistance;
				break;
			default:
				spawnPoint.transform.position += ApplicationManager.instance.cameraRig.targetCamera.transform.up * spawnFromCameraDistance;
				break;	
		}

		// Pushes the spawn point 150 units further away from the destination's center.
		spawnPoint.transform.position += (destination.centerPoint.position - spawnPoint.transform.position).normalized * -150;

		spawnPoint.transform.rotation = ApplicationManager.instance.cameraRig.targetCamera.transform.rotation;

		
		// With a source, the source owner flies the ship, falling back to the destination owner
		// when the source has none.
		if (source != null) {
			player = source.currentOwner;

			if (player == null && destination.currentOwner != null) {
				player = destination.currentOwner;
			}

			float maxOffset = 0;
			Vector3 randomOffset = new Vector3 (UnityEngine.Random.Range (-maxOffset, maxOffset), UnityEngine.Random.Range (-maxOffset, maxOffset), UnityEngine.Random.Range (-maxOffset, maxOffset));
			Vector3 direction = (source.centerPoint.position + randomOffset - source.cameraTarget.transform.position).normalized;

			spawnPoint.transform.position = source.cameraTarget.transform.position + (direction*(source.cameraTarget.radius+minimumFighterAltitude));
		
			spawnPoint.transform.position = source.cameraTarget.transform.position;
		}

		Fighter fighter = null;
		//we want to get either the single fighter pass in, or the corresponding fighter set
		if (fighterType == FighterType.light) {
			
			if (player.playerColor.customFighters != null) {
				if (player.playerColor.customFighters.smallFighter != null) {
					fighter = Instantiate (
						player.playerColor.customFighters.getFighter (fighterType), 
						spawnPoint.transform.position, 
						spawnPoint.transform.rotation
					);
				} else {
					fighter = Instantiate (
						player.playerColor.fighterSet.smallFighter, 
						spawnPoint.transform.position, 
						spawnPoint.transform.rotation
					);
				}
			} else {
				fighter = Instantiate (
					player.playerColor.fighterSet.smallFighter, 
					spawnPoint.transform.position, 
					spawnPoint.transform.rotation
				);
			}
		}

		if (fighterType == FighterType.medium) {

			if (player.playerColor.customFighters != null) {
				if (player.playerColor.customFighters.smallFighter != null) {
					fighter = Instantiate (
						player.playerColor.customFighters.getFighter (fighterType), 
						spawnPoint.transform.position, 
						spawnPoint.transform.rotation
					);
				} else {
					fighter = Instantiate (
						player.playerColor.fighterSet.mediumFighter, 
						spawnPoint.transform.position, 
						spawnPoint.transform.rotation
					);
				}
			} else {
				fighter = Instantiate (
					player.playerColor.fighterSet.mediumFighter, 
					spawnPoint.transform.position, 
					spawnPoint.transform.rotation
				);
			}
		} else if (fighterType == FighterType.heavy) {

			if (player.playerColor.customFighters != null) {
				if (player.playerColor.customFighters.smallFighter != null) {
					fighter = Instantiate (
						player.playerColor.customFighters.getFighter (fighterType), 
						spawnPoint.transform.position, 
						spawnPoint.transform.rotation
					);
				} else {
					fighter = Instantiate (
						player.playerColor.fighterSet.largeFighter, 
						spawnPoint.transform.position, 
						spawnPoint.transform.rotation
					);
				}
			} else {
				fighter = Instantiate (
					player.playerColor.fighterSet.largeFighter, 
					spawnPoint.transform.position, 
					spawnPoint.transform.rotation
				);
			}
		}


		// Both path copies come from the same prefab, so this index is also used into the
		// recievePaths lists.
		fighter.pathNumber = UnityEngine.Random.Range (0, launchPaths.exitPaths.Count);

		// Ship and trail scale follow the territory animation scale, like the path copies.
		fighter.transform.localScale *= TerritoryManager.instance.animationScale;

		if (fighter.trails != null) {
			foreach (ParticleSystemModifier p in fighter.trails) {
				p.setScale (TerritoryManager.instance.animationScale);
			}
		}

		if (!defender) {	
			if (source != null && fighter.pathController != null) {

				// Attackers and reinforcers first fly the chosen exit path out of the source.
				fighter.pathController.SetPath (launchPaths.exitPaths [fighter.pathNumber], false);

				if (source.cameraTarget == destination.cameraTarget) {
					fighter.autoNormalizeToSurface = true;
					fighter.targetTerritory = destination;
				}

				fighter.pathController.StartMove();
			}

			// No source: the ship enters from above on the receive paths, which are first aligned
			// to the destination's fortress base and its surface normal.
			if (source == null) {

				recievePaths.transform.rotation = destination.fortressBase.transform.rotation;

				Vector3 forward = Vector3.Cross(recievePaths.transform.right, destination.surfaceNormal);

				recievePaths.transform.rotation = Quaternion.LookRotation(forward, destination.surfaceNormal);

				fighter.pathController.SetPath (recievePaths.enterFromAbovePaths [fighter.pathNumber], false);

				fighter.setTargetTerritory (source,destination, recievePaths.enterFromAbovePaths [fighter.pathNumber].waypoints [0].position);

				fighter.autoNormalizeToSurface = true;

			} else {

				// Each waypoint event is replaced with a new empty event, so only the end-of-path
				// listener added below reacts.
				for (int i = 0 ; i < fighter.pathController.pathContainer.waypoints.Length ; i ++) {
					fighter.pathController.events[i] = new UnityEngine.Events.UnityEvent();
				}

				// Recorded on the source territory's list of fighters in flight.
				source.fightersInFlight.Add (fighter);

				UnityEngine.Events.UnityEvent endOfPath = fighter.pathController.events [fighter.pathController.waypoints.Length - 1];

				endOfPath.RemoveAllListeners();

				// On reaching the end of the exit path: same camera target uses enter paths in
				// attack mode and reinforce paths otherwise; different targets use reinforce paths
				// if useReinforcePath is set, else enter-from-above paths. The new path's first
				// waypoint is passed as the target point.
				endOfPath.AddListener (() => {

					fighter.pathController.Stop();

					if (source.cameraTarget == destination.cameraTarget) {

						if (GameManager.instance.currentMode == GameMode.attack) {
							fighter.pathController.SetPath (recievePaths.enterPaths [fighter.pathNumber], false);

							fighter.setTargetTerritory (source, destination, recievePaths.enterPaths [fighter.pathNumber].waypoints [0].position);
						} else {
							fighter.pathController.SetPath (recievePaths.reinforcePaths [fighter.pathNumber], false);

							fighter.setTargetTerritory (source, destination, recievePaths.reinforcePaths [fighter.pathNumber].waypoints [0].position);
						}
					} else {
						if (useReinforcePath) {
							fighter.pathController.SetPath (recievePaths.reinforcePaths [fighter.pathNumber], false);

							fighter.setTargetTerritory (source, destination, recievePaths.reinforcePaths [fighter.pathNumber].waypoints [0].position);
						} else {
							fighter.pathController.SetPath (recievePaths.enterFromAbovePaths [fighter.pathNumber], false);

							fighter.setTargetTerritory (source, destination, recievePaths.enterFromAbovePaths [fighter.pathNumber].waypoints [0].position);
						}
					}
				});
			}
		} else {
			// Defenders start on the receive exit path at the destination, and at its end are sent
			// toward the first waypoint of the matching launch enter path.
			if (source != null && fighter.pathController != null) {

				fighter.pathController.SetPath (recievePaths.exitPaths [fighter.pathNumber], false);

				if (source.cameraTarget == destination.cameraTarget) {
					fighter.autoNormalizeToSurface = true;
					fighter.targetTerritory = destination;
				}

				fighter.pathController.StartMove();

				for (int i = 0 ; i < fighter.pathController.pathContainer.waypoints.Length ; i ++) {
					fighter.pathController.events[i] = new UnityEngine.Events.UnityEvent();
				}


				UnityEngine.Events.UnityEvent endOfPath = fighter.pathController.events [fighter.pathController.waypoints.Length - 1];

				endOfPath.RemoveAllListeners();

				endOfPath.AddListener (() => {

					fighter.setTargetTerritory (source,destination, launchPaths.enterPaths[fighter.pathNumber].waypoints [0].position, true);
				});
			}
		}

		// Aligns the ship's up with the direction from the source camera target to the spawn
		// point; if right is parallel to that direction the cross product is zero and the rotation
		// stays identity.
		if (source != null) {
			fighter.setColor (player.playerColor.color);

			fighter.owner = player;

			Vector3 direction = (spawnPoint.transform.position - source.cameraTarget.transform.position).normalized;

			Vector3 forward = Vector3.Cross(fighter.transform.right, direction);

			fighter.transform.rotation = Quaternion.identity;

			if (forward != Vector3.zero) {	
				fighter.transform.rotation = Quaternion.LookRotation(forward, direction);

				fighter.owner = player;
			}

		} else {
			// Ships without a source play a flyby sound and take the destination owner's colour
			// and ownership.
			AudioClip flybySound = SoundManager.LoadFromGroup ("flybys");

			fighter.currentlyPlaying = SoundManager.PlaySFX (fighter.gameObject, flybySound, false, 0, float.MaxValue, float.MaxValue, null, SoundDuckingSetting.DoNotDuck, 0, 1);

			fighter.setColor (destination.currentOwner.playerColor.color);

			fighter.owner = destination.currentOwner;
		}

		fighter.markedForDestruction = markedForDestruction;
		
		// A fortress at the destination starts a shooting coroutine for every ship spawned.
		if (destination.fortress != null) {
			
			StartCoroutine (destination.fortress.shootAtFighter (fighter));
		}	

		Destroy(spawnPoint);
	}

	/// <summary>
	/// Moves, re-parents and replays the single pooled explosion, then explodes every ship marked
	/// for destruction, so mid-flight losses appear together with this explosion.
	/// </summary>
	public void showFortressExplosionAtPosition(Vector3 position, Quaternion rotation, Transform parent) {
		pooledFortressExplosion.transform.position = position;
		pooledFortressExplosion.transform.rotation = rotation;
		pooledFortressExplosion.transform.parent = parent;

		ParticleSystem particles = pooledFortressExplosion.GetComponent<ParticleSystem>();

		if (particles != null) {
			particles.Play(true);
		}

		destroyMarkedFighters();

	}

	/// <summary>
	/// Cycles through the pooled doodads; returns null with a warning if Start has not filled the
	/// pool.
	/// </summary>
	public ParticleSystemModifier getNextContinentDoodad() {
		if (continentDoodads == null || continentDoodads.Count < 1) {
			Debug.LogWarning ("ContinentDoodad List not set");
			return null;
		}

		continentDoodadIndex++;

		if (continentDoodadIndex >= continentDoodads.Count) {
			continentDoodadIndex = 0;
		}

		return continentDoodads [continentDoodadIndex];
	}

	/// <summary>
	/// Only fighters with a target territory are handled: the territory's displayed army count is
	/// synced to its real count, coroutines stop, and the ship is destroyed or hidden by disabling
	/// meshes and trails and stopping particles.
	/// </summary>
	public void destroyAllFighterAnimations(bool destroyObject=false){
		Fighter[] fighters = FindObjectsOfType<Fighter>();
	
		if (fighters != null) {
			for (int i = 0; i < fighters.Length; i++) {
				
				if (fighters [i].targetTerritory != null) {
					fighters [i].targetTerritory.numberOfArmiesToDisplay = fighters [i].targetTerritory.getNumberOfArmies ();
			
					fighters [i].StopAllCoroutines ();

					if (destroyObject) {
						Destroy (fighters [i].gameObject);
					} else {

						MeshRenderer[] meshRenderers = fighters [i].GetComponentsInChildren<MeshRenderer> ();

						for (int j = 0; j < meshRenderers.Length; j++) {
							meshRenderers [j].enabled = false;
						}

						TrailRenderer[] trailRenderers = fighters [i].GetComponentsInChildren<TrailRenderer> ();

						for (int j = 0; j < trailRenderers.Length; j++) {
							trailRenderers [j].enabled = false;
						}

						ParticleSystem[] particles = fighters [i].GetComponentsInChildren<ParticleSystem> ();

						for (int j = 0; j < particles.Length; j++) {
							particles [j].Stop (true);
						}
					}
				}
			}
		}

		// Setting zero goes through the property setter, which also returns the camera.
		fightersInFlight = 0;
	}

	/// <summary>
	/// Searches every Fighter in the scene and explodes the ones marked for destruction.
	/// </summary>
	public void destroyMarkedFighters(){

		Fighter[] fighters = FindObjectsOfType<Fighter>();

		if (fighters != null) {
			foreach (Fighter fighter in fighters) {
				if (fighter.markedForDestruction) {
					fighter.explodeFighter ();
				}
			}
		}
	}

	/// <summary>
	/// Any value of zero or below is stored as zero and returns the camera to its original
	/// position.
	/// </summary>
	public int fightersInFlight{

		get {
			return fightersCurrentlyInFlight;
		}

		set{
			fightersCurrentlyInFlight = value;
				
			if (fightersCurrentlyInFlight <= 0) {
				ApplicationManager.instance.cameraRig.returnCameraToOriginalPosition ();
				zoomedIn = false;
				fightersCurrentlyInFlight = 0;
			}
		}
	}

}

/// <summary>
/// Pairs a name with a fighter set for the inspector list fighterSelector.
/// </summary>
[System.Serializable]
public class FighterSetSlector
{
	public string name;
	public FighterSet fighterSet;
}
