/*
 * Flies one fighter from a source territory to a target territory, fires lasers while it flies,
 * and then either joins a spline path (attacker) or turns back and exits (defender).
 * setTargetTerritory is the entry point: it stores the territories, starts the firing loop and
 * builds a list of FighterMovingAction steps keyed by travel fraction, which
 * executeMovementActions starts in order as time passes. Arc flights move the fighter by parenting
 * it to a temporary pivot object at the target's camera target, and a later step moves it onto the
 * fortress base or centre point. The markedForDestruction flag decides whether scheduled
 * explosions and laser hits actually destroy it, and FighterManager.instance.fightersInFlight is
 * decremented when the fighter explodes or joins a path. Assigning owner tints the highlight and
 * trail materials.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using SWS;

/// <summary>
/// One scheduled step: the travel fraction at which the coroutine is started, the coroutine itself,
/// and whether the scheduler waits for it to finish before checking the next step.
/// </summary>
public struct FighterMovingAction {
	public FighterMovingAction( float percentage, IEnumerator movementAction, bool functionYields = true ) {
		travelPercentageEvent = percentage;
		action = movementAction;
		yields = functionYields;
	}
	/// <summary>
	/// Compared against elapsed time divided by 1/fighterSpeed, so with fighterSpeed 1 a value of
	/// 0.42 becomes due after 0.42 s.
	/// </summary>
	public float travelPercentageEvent;
	/// <summary>
	/// The iterator body does not run until it is started, so values such as transform.position are
	/// read when the step is due, not when the list is built.
	/// </summary>
	public System.Collections.IEnumerator action;
	public bool yields;
}

public class Fighter : MonoBehaviour {

	/// <summary>
	/// Durations are divided by this, so 2 makes every flight phase take half as long.
	/// </summary>
	public float fighterSpeed = 1;
	/// <summary>
	/// Added to the target territory's displayed army count when the fighter is placed in the
	/// circle.
	/// </summary>
	public int armySize;
	/// <summary>
	/// Seconds waited after each pass of the firing loop.
	/// </summary>
	public float fireCoolDown = 0.5f;
	/// <summary>
	/// Backing field for owner; assign through the property so the colours are applied.
	/// </summary>
	private Player fighterOwner;
	/// <summary>
	/// Attackers aim at the fortress landing position; defenders overwrite this with each enemy
	/// fighter they shoot at. The firing loop ends once this is null, which includes a destroyed
	/// target under Unity's null check.
	/// </summary>
	public Transform fireTarget { get; set; }
	public List<Transform> weaponMounts;

	/// <summary>
	/// Temporary object created for arc flights and parented to the target's camera target; it is
	/// destroyed with the fighter in every destroy path and in OnDestroy.
	/// </summary>
	GameObject pivotObject;

	public Territory targetTerritory { get; set; }
	public Territory sourceTerritory { get; set; }
	/// <summary>
	/// When true, the camera is returned to its original position on arrival or on destruction.
	/// </summary>
	public bool cameraFollowingFighter = false;
	public bool autoNormalizeToSurface = false;
	public AudioSource currentlyPlaying { get; set; }

	/// <summary>
	/// Index into the receive paths' enterPaths used for the retreat route; defenders also skip
	/// enemy fighters that have this same number.
	/// </summary>
	public int pathNumber { get; set; }
	public bool retreating { get; private set; }

	/// <summary>
	/// Only fighters with this flag set are exploded by the scheduled destruction step or by enemy
	/// lasers; unmarked fighters survive both.
	/// </summary>
	public bool markedForDestruction { get; set; }

	SWS.splineMove privatePathController;

	/// <summary>
	/// When true, Start leaves the layer alone after the Default-to-IgnoreRaycast swap.
	/// </summary>
	public bool dontAutoSetLayer { get; set; }

	/// <summary>
	/// Handle kept so stopFiringWeapons can end the firing loop.
	/// </summary>
	Coroutine firingCoroutine;
	/// <summary>
	/// Selects the defender or attacker schedule and targeting in fireWeapons.
	/// </summary>
	bool defender;
	public List<ParticleSystemModifier> trails;

	/// <summary>
	/// A Default layer is first moved to Ignore Raycast, but unless dontAutoSetLayer is set it is
	/// then overwritten with FighterAnimations, so the first swap only persists when that flag is
	/// true.
	/// </summary>
	void Start () {
		if( gameObject.layer == LayerMask.NameToLayer( Constants.DEFAULT_LAYER ) ) {
			gameObject.layer = LayerMask.NameToLayer( Constants.IGNORE_RAYCAST_LAYER );
		}

		MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if( meshRenderer != null ) {
			meshRenderer.sortingLayerName = "Fighters";
		}
		if( dontAutoSetLayer == false ) {
			gameObject.layer = LayerMask.NameToLayer( "FighterAnimations" );
		}

		// Applied once per Start, so a prefab at scale 1 flies at 0.3; later scale changes
		// multiply from this value.
		transform.localScale *= 0.3f;
	}

	void Update() {
		// Normalize to surface
		if( targetTerritory != null && autoNormalizeToSurface ) {
			// Keeps the forward direction but points up away from the target's camera target,
			// keeping the fighter level with the surface around that centre.
			transform.rotation = Quaternion.LookRotation(transform.forward, transform.position - targetTerritory.cameraTarget.transform.position);
		}
	}

	/// <summary>
	/// Gets or adds the splineMove component on first access and sets its speed only then, e.g.
	/// animationScale 0.5 gives speed 15.
	/// </summary>
	public SWS.splineMove pathController {
		get {
			if( privatePathController == null ) {
				privatePathController = GetComponent<SWS.splineMove>();
				if( privatePathController == null ) {
					privatePathController = gameObject.AddComponent<SWS.splineMove>();
				}
				privatePathController.speed = 30f * TerritoryManager.instance.animationScale;
			}
			return privatePathController;
		}
		private set {
			privatePathController = value;
		}
	}

	/// <summary>
	/// Scheduler for a step list. Each frame it finds the step with the lowest fraction below 1 and
	/// starts it if the elapsed fraction has reached it, so at most one step starts per frame.
	/// While a yielding step runs, time keeps advancing, so several steps may be due at once
	/// afterwards and they then start one per frame in fraction order.
	/// </summary>
	IEnumerator executeMovementActions( List<FighterMovingAction> actions ) {

		bool yieldedThisFrame = false;
		float overTime = 1f / fighterSpeed;
		float startTime = Time.time;
		float percentComplete = (Time.time - startTime) / overTime;

		while( actions.Count > 0 ) {
			percentComplete = (Time.time - startTime) / overTime;

			// If the attacker has no fighters left launch a retreat
			// Set retreating var (in case retreat fails, fighters will keep attacking till they fail)
			if( targetTerritory != null && defender == true && targetTerritory.fightersInFlight != null && targetTerritory.fightersInFlight.Count <= 0 ) {
				retreating = true;
			}

			// If there are enough fighters to attack, then normal gameplay happens
			// Finish current yielded coroutine
			while( yieldedThisFrame == true ) {
				yield return 0;
			}
			if( actions != null && actions.Count > 0 ) {
				// Find the action with the lowest travel percentage
				float soonestActionPercentage = 1f;
				FighterMovingAction soonestAction = actions[0];
				int indexToRemove = 0;
				for( int i = actions.Count-1; i >= 0; i-- ) {
					if( actions[i].travelPercentageEvent < soonestActionPercentage ) {
						soonestActionPercentage = actions[i].travelPercentageEvent;
						soonestAction = actions[i];
						indexToRemove = i;
					}
				}
				if( soonestAction.travelPercentageEvent <= percentComplete ) {
					if( soonestAction.yields == true ) {
						yieldedThisFrame = true;
						yield return StartCoroutine( soonestAction.action );
						yieldedThisFrame = false;
					}
					else {
						StartCoroutine( soonestAction.action );
					}
					// The list is local to setTargetTerritory and only this loop removes from it,
					// so the index found before the awaited yield is still valid.
					actions.RemoveAt( indexToRemove );
				}
			}
			yield return 0;
		}
		percentComplete = 1f;

		if( actions != null && actions.Count > 0 ) {
			for( int i = actions.Count-1; i >= 0; i-- ) {
				if( actions[i].travelPercentageEvent <= percentComplete ) {
					yieldedThisFrame = true;
					yield return StartCoroutine( actions[i].action );
					yieldedThisFrame = false;
					actions.RemoveAt( i );
				}
			}
		}
	}

	/// <summary>
	/// Moves the fighter either in a straight line toward targetPoint or along an arc around the
	/// target's camera target. In arc mode, the fighter rides on the pivot, whose rotation is
	/// lerped from facing the fighter to facing targetPoint, keeping the starting radius. The
	/// movement stops once the fraction passes endPercentage, e.g. 0.85 leaves the fighter at about
	/// 85% of the way.
	/// </summary>
	IEnumerator moveTowardsPoint( Vector3 targetPoint, float speed, float endPercentage, bool straightLine = false, Vector3 upVector = new Vector3() ) {

		Vector3 startPoint = transform.position;
		Vector3 endPoint = targetPoint;
		Quaternion endRotation = transform.rotation;
		Quaternion startRotation = transform.rotation;

		if( straightLine == false ) {
			pivotObject = new GameObject("Pivot Object");
			pivotObject.transform.position = targetTerritory.cameraTarget.transform.position;
			pivotObject.transform.rotation = Quaternion.identity;
			pivotObject.transform.SetParent( targetTerritory.cameraTarget.transform );
			Vector3 origin = pivotObject.transform.position;

			Vector3 toTerritory1 = transform.position - origin;
			Vector3 toTerritory2 = targetPoint - origin;
			// The cross product is normal to the plane of both offsets, so the pivot turns within
			// that plane.
			upVector = Vector3.Cross(toTerritory1, toTerritory2);

			Quaternion pivotStartRotation = Quaternion.LookRotation(toTerritory1, upVector);
			pivotObject.transform.rotation = pivotStartRotation;
			transform.parent = pivotObject.transform;

			// This evaluates to targetPoint; it is measured from the pivot for the end rotation.
			endPoint = pivotObject.transform.position + (targetPoint - pivotObject.transform.position);
			// Collinear offsets give a zero cross product, so world up is used for the end
			// rotation.
			if( upVector == new Vector3() ) {
				upVector = Vector3.up;
			}
			endRotation = Quaternion.LookRotation(endPoint - pivotObject.transform.position, upVector);
			startRotation = pivotObject.transform.rotation;
		}

		// speed is a duration in seconds before scaling, e.g. 1 with fighterSpeed 2 gives 0.5 s.
		float overTime = speed * (1f/fighterSpeed);
		float startTime = Time.time;
		float percentComplete = (Time.time - startTime) / overTime;

		if( straightLine == false ) {
			// Faces the end point with up pointing away from the centre before the arc starts.
			transform.rotation = Quaternion.LookRotation( endPoint - transform.position, transform.position - targetTerritory.cameraTarget.transform.position );
		}
		else {
			transform.LookAt( targetPoint );
		}
		while( percentComplete < endPercentage ) {
			percentComplete = (Time.time - startTime) / overTime;
			if( straightLine == true ) {
				transform.position = Vector3.Lerp( startPoint, endPoint, percentComplete );
			}
			else {
				pivotObject.transform.rotation = Quaternion.Lerp( startRotation, endRotation, percentComplete );
			}
			yield return 0;
		}
	}

	/// <summary>
	/// Firing loop. It does not fire in a campaign when the target is the neutral player of the
	/// owner's own faction. Otherwise it fires until the target changes to the owner, the owner is
	/// gone or fireTarget is null, waiting fireCoolDown after each pass.
	/// </summary>
	IEnumerator fireWeapons() {
		int weaponIndex = 0;

		bool isFriendlyTarget = false;
		if( CampaignLevelManager.instance != null && targetTerritory != null && owner != null && targetTerritory.currentOwner == GameManager.instance.neutralPlayer && targetTerritory.currentOwner.playerColor.faction == owner.playerColor.faction ) {
			isFriendlyTarget = true;
		}

		if( isFriendlyTarget == false  ) {

			while( fireTarget != null && targetTerritory.currentOwner != owner && owner != null ) {
				if( weaponIndex < weaponMounts.Count ) {
					if( defender ) {
						if( targetTerritory.fightersInFlight != null && targetTerritory.fightersInFlight.Count > 0 ) {
							// Each pass, a defender fires one laser at every enemy fighter in
							// flight, skipping fighters on its own path number.
							foreach( Fighter fighter in targetTerritory.fightersInFlight ) {
								if( fighter != null && fighter.pathNumber != pathNumber ) {
									fireTarget = fighter.transform;
									Laser defenderLaser = Instantiate( FighterManager.instance.laserPrefab, weaponMounts[weaponIndex].position, transform.rotation );
									defenderLaser.transform.localScale *= TerritoryManager.instance.animationScale;
									defenderLaser.setTarget( fireTarget.position, owner );

									// sounds
									AudioClip laserSound = SoundManager.LoadFromGroup("lasers");
									SoundManager.PlaySFX( targetTerritory.gameObject, laserSound, false, 0f, float.MaxValue, float.MaxValue,null,SoundDuckingSetting.DoNotDuck,0f,1f);

									// set color
									if( owner != null ) {
										foreach( MeshRenderer renderer in defenderLaser.meshRenderers ) {
											// renderer.material gives each laser its own material
											// instance, so tinting one laser does not recolour the
											// prefab.
											renderer.material.SetColor( "_TintColor", owner.playerColor.color );
										}
									}
								}
							}
						}
					}
					else {

						// Test if the ray towards the fortress hits anything on the way
						Ray testFighterShot = new Ray( weaponMounts[weaponIndex].position, fireTarget.position - weaponMounts[weaponIndex].position );
						RaycastHit raycastHit;
						// Attackers cast up to 5000 units against the fighter layer mask and fire
						// only if the first hit is tagged Fortress, so other fighters block the
						// shot.
						bool didRayHit = Physics.Raycast( testFighterShot, out raycastHit, 5000, FighterManager.instance.fighterLayerMask );

						// If the ray hit a fortress, fire as normal
						if( didRayHit == true && raycastHit.collider.gameObject.tag == "Fortress" ) {
							Laser attackingLaser = Instantiate( FighterManager.instance.laserPrefab, weaponMounts[weaponIndex].position, transform.rotation );
							attackingLaser.transform.localScale *= TerritoryManager.instance.animationScale;
							attackingLaser.setTarget( fireTarget.position, owner );

							// sounds
							AudioClip laserSound = SoundManager.LoadFromGroup("lasers");
							SoundManager.PlaySFX( targetTerritory.gameObject, laserSound, false, 0f, float.MaxValue, float.MaxValue,null,SoundDuckingSetting.DoNotDuck,0f,1f);

							// set color
							if( owner != null ) {
								foreach( MeshRenderer renderer in attackingLaser.meshRenderers ) {
									renderer.material.SetColor( "_TintColor", owner.playerColor.color );
								}
							}
						}
					}
					yield return new WaitForSeconds(fireCoolDown);
				}
				else {
					// With no mount at weaponIndex, for example an empty list, the loop fires
					// nothing and only waits out the cooldown.
					weaponIndex = 0;
					yield return new WaitForSeconds(fireCoolDown);
				}
			}
		}
	}

	/// <summary>
	/// Stops the firing loop and then waits one frame.
	/// </summary>
	IEnumerator stopFiringWeapons() {
		if( firingCoroutine != null ) {
			StopCoroutine( firingCoroutine );
		}
		yield return null;
	}

	/// <summary>
	/// Only a surviving fighter destroys the fortress, and only if that fortress is already marked;
	/// the owner is credited.
	/// </summary>
	IEnumerator fighterAttackFortress() {
		if( markedForDestruction == false && targetTerritory.fortress != null && targetTerritory.fortress.markedForDestruction ) {
			targetTerritory.fortress.destroyFortress( owner );
			yield return 0;
		}
	}

	/// <summary>
	/// Returns the camera if it was following, fades out the sound, then shrinks the fighter via
	/// onArriveAtFortress.
	/// </summary>
	IEnumerator arriveAtFortress() {
		if( cameraFollowingFighter == true ) {
			ApplicationManager.instance.cameraRig.returnCameraToOriginalPosition();
			cameraFollowingFighter = false;
		}
		fadeOutCurrentlyPlayingSound();
		yield return StartCoroutine( onArriveAtFortress() );
	}

	/// <summary>
	/// Public trigger; the fighter only explodes if it is marked for destruction.
	/// </summary>
	public void explodeFighter() {
		StartCoroutine( destroyMarkedFighter() );
	}

	/// <summary>
	/// Spawns a scaled explosion and sound, removes the pivot, decrements the in-flight counter,
	/// then destroys the fighter.
	/// </summary>
	IEnumerator destroyMarkedFighter() {
		if( markedForDestruction == true ) {
			GameObject explosion = Instantiate( FighterManager.instance.fighterExplosionPrefab, transform.position, transform.rotation );
			explosion.transform.localScale *= TerritoryManager.instance.animationScale;

			SoundManager.PlaySFX( targetTerritory.gameObject, "distantExplosion", false, 0f, float.MaxValue, float.MaxValue,null,SoundDuckingSetting.DoNotDuck,0f,1f);

			if( pivotObject != null ) {
				Destroy( pivotObject );
			}
			if( FighterManager.instance != null ) {
				FighterManager.instance.fightersInFlight--;
			}
			Destroy( gameObject );
			yield return 0;
		}
	}

	/// <summary>
	/// Used as a path-end callback; it does not touch the in-flight counter because attachToPath
	/// already decremented it.
	/// </summary>
	IEnumerator destroyFighter() {
		if( pivotObject != null ) {
			Destroy( pivotObject );
		}
		Destroy( gameObject );
		yield return 0;
	}

	/// <summary>
	/// Shrinks the fighter to 10% of its current scale over 0.2 s.
	/// </summary>
	IEnumerator onArriveAtFortress() {
		return setScaleEnumerator( 0.1f, 0.2f );
	}

	/// <summary>
	/// Counts the fighter as arrived: its armies are added to the displayed total and it is removed
	/// from the in-flight count.
	/// </summary>
	IEnumerator setFighterInCircle() {
		targetTerritory.numberOfArmiesToDisplay += armySize;
		FighterManager.instance.fightersInFlight--;
		yield return null;
	}

	/// <summary>
	/// Turns the fighter so its old up becomes forward and its up points away from the centre;
	/// Slerp clamps the final overshoot past 1.
	/// </summary>
	IEnumerator normalizeToSurface( float overTime ) {

		Vector3 upVector = transform.position - targetTerritory.cameraTarget.transform.position;
		Vector3 forwardVector = transform.up;
		Quaternion startRotation = transform.rotation;
		Quaternion endRotation = Quaternion.LookRotation( forwardVector, upVector );

		float startTime = Time.time;
		float percentComplete = (Time.time - startTime) / overTime;
		while( percentComplete <= 1f ) {
			percentComplete = (Time.time - startTime) / overTime;
			transform.rotation = Quaternion.Slerp( startRotation, endRotation, percentComplete );
			yield return null;
		}
	}

	/// <summary>
	/// Setting parent keeps the world position, so this lifts the fighter off the pivot without a
	/// jump.
	/// </summary>
	IEnumerator attachToTransform( Transform newParent ) {
		gameObject.transform.parent = newParent;
		yield return null;
	}

	IEnumerator wait( float seconds ) {
		yield return new WaitForSeconds( seconds );
	}

	IEnumerator changeTargetPoint( Vector3 newTarget ) {
		yield return null;
	}

	/// <summary>
	/// Starts the fighter moving along the given path, or along the current container if path is
	/// null. With a callback, it replaces every waypoint event with a fresh UnityEvent and puts the
	/// callback on the last one; the events array needs an entry for each waypoint.
	/// </summary>
	IEnumerator attachToPath( PathManager path = null, UnityAction callbackAtEnd = null, bool setInCircle = true ) {
		if( path != null ) {
			pathController.pathContainer = path;
		}
		pathController.moveToPath = true;
		pathController.StartMove();

		if( callbackAtEnd != null ) {

			for( int i = 0; i < pathController.pathContainer.waypoints.Length; i++ ) {
				pathController.events[i] = new UnityEvent();
			}

			UnityEvent endOfPath = pathController.events[pathController.waypoints.Length-1];
			endOfPath.RemoveAllListeners();
			endOfPath.AddListener(() => { 
				callbackAtEnd();
			}); 
		}

		// Either way the fighter leaves the in-flight count once here; only the circle route also
		// adds its armies.
		if( setInCircle == true ) {
			StartCoroutine( setFighterInCircle() );
		}
		else {
			FighterManager.instance.fightersInFlight--;
		}
		yield return null;
	}

	/// <summary>
	/// Defender exit: flags the retreat, explodes if marked, stops firing, and flips 180 degrees in
	/// 0.15 s. It then tries the fortress and flies out along enterPaths[pathNumber], destroying
	/// itself at the end without adding armies.
	/// </summary>
	IEnumerator performUTurn() {

		// Responsible for setting the retreating
		// flag, which will detect out of fighter
		// events
		retreating = true;
		if( markedForDestruction == true ) {
			StartCoroutine( destroyMarkedFighter() );
		}
		yield return StartCoroutine( stopFiringWeapons() );

		// Rotate around own axis
		Quaternion startRotation = transform.rotation;
		Quaternion endRotation = Quaternion.LookRotation( -transform.forward, transform.up );

		float overTime = 0.15f;
		float startTime = Time.time;
		float percentComplete = (Time.time - startTime) / overTime;
		while( percentComplete <= 1f ) {
			percentComplete = (Time.time - startTime) / overTime;
			transform.rotation = Quaternion.Slerp( startRotation, endRotation, percentComplete );
			yield return null;
		}

		// Try to attack the fortress if its marked for destruction along the way
		StartCoroutine( fighterAttackFortress() );

		StartCoroutine( attachToPath( FighterManager.instance.recievePaths.enterPaths[ pathNumber ], () => {
			StartCoroutine( destroyFighter() );
		}, false ) );

		yield return null;
	}

	/// <summary>
	/// Entry point that sets the targets, starts firing and schedules the flight. A zero
	/// pathTargetPosition means use the first waypoint of the current path container. The flight is
	/// straight when there is no source or the two territories have different camera targets, and
	/// an arc around the shared centre otherwise.
	/// </summary>
	public void setTargetTerritory( Territory source, Territory target, Vector3 pathTargetPosition = new Vector3(), bool isDefender = false ) {

		// Set the target
		targetTerritory = target;
		sourceTerritory = source;
		defender = isDefender;

		// Set the target fire position
		if( target.fortress != null ) {
			fireTarget = target.fortress.landingPosition;
		}
		if( pathTargetPosition == Vector3.zero &&
			pathController != null &&
			pathController.pathContainer != null) {
			pathTargetPosition = pathController.pathContainer.waypoints[0].position;
		}

		// Start firing
		firingCoroutine = StartCoroutine( fireWeapons() );

		// Launch
		List<FighterMovingAction> fighterMovement = new List<FighterMovingAction>();

		// Determine how fast if the fighters trajectory is
		// obvious or straight
		bool straightObviousTrajectory =
			source == null ||
			source.cameraTarget != target.cameraTarget;

		// Set defense movements
		if( defender ) {
			// Defender steps: the awaited movement takes 42% of the way (0.42 s at fighterSpeed
			// 1), and then, one per frame, the possible explosion, the attachment to the fortress
			// base and the U-turn.
			fighterMovement.Add( new FighterMovingAction( 0f, moveTowardsPoint( pathTargetPosition, 1, 0.42f, straightObviousTrajectory ), true ) );
			fighterMovement.Add( new FighterMovingAction( Random.Range(0.3f, 0.4f), destroyMarkedFighter(), false )  );
			fighterMovement.Add( new FighterMovingAction( 0.41f, attachToTransform( target.fortressBase.transform ), false )  );
			fighterMovement.Add( new FighterMovingAction( 0.42f, performUTurn(), true )  );
		}

		// Set attack movements
		else {
			// Attacker movement is not awaited, so the later steps run during the flight: the
			// possible explosion at a random point from 0.5 to 0.82, the fortress attack at 0.83,
			// reparenting at 0.84 and joining the path at 0.85, where the movement stops.
			fighterMovement.Add( new FighterMovingAction( 0f, moveTowardsPoint( pathTargetPosition, 1, 0.85f, straightObviousTrajectory ), false ) );
			fighterMovement.Add( new FighterMovingAction( Random.Range(0.5f, 0.82f), destroyMarkedFighter(), false )  );
			fighterMovement.Add( new FighterMovingAction( 0.83f, fighterAttackFortress(), true )  );

			// attach to fortress if necessary
			if( target.fortress != null ) {
				fighterMovement.Add( new FighterMovingAction( 0.84f, attachToTransform( target.fortressBase.transform ), false )  );
			}
			// Else attach to the territory's center point, which is
			// needed to generate the pathway
			else {
				fighterMovement.Add( new FighterMovingAction( 0.84f, attachToTransform( target.centerPoint ), false )  );
			}
			fighterMovement.Add( new FighterMovingAction( 0.85f, attachToPath( null, () => {
				StartCoroutine( destroyFighter() );
			}, true ), true ) );
		}

		// Execute the movement object
		StartCoroutine( executeMovementActions( fighterMovement ) );
	}

	/// <summary>
	/// Sets the main colour on material instances of every renderer, including inactive children.
	/// </summary>
	public void setColor( Color color ) {
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		if( renderers != null ) {
			foreach( Renderer renderer in renderers ) {
				foreach( Material material in renderer.materials ) {
					material.color = color;
				}
			}
		}
	}

	/// <summary>
	/// With shared materials, every object using those materials changes too; otherwise each
	/// renderer gets its own instance. Particle trails get the same colour over lifetime.
	/// </summary>
	public void setHighlightColor( Color color, bool useSharedMaterial = false ) {
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		if( renderers != null ) {
			foreach( Renderer renderer in renderers ) {
				if( useSharedMaterial == true ) {
					foreach( Material material in renderer.sharedMaterials ) {
						material.SetColor("_HighlightColor", color);
					}
				}
				else {
					foreach( Material material in renderer.materials ) {
						material.SetColor("_HighlightColor", color);
					}
				}
			}
		}
		if( trails != null ) {
			foreach( ParticleSystemModifier trail in trails ) {
				trail.setColorOverLifetime( color );
			}
		}
	}
	
	/// <summary>
	/// targetScale is relative, e.g. 0.1 shrinks the current scale to 10%.
	/// </summary>
	public void setScale( float targetScale, float timeToScale ) {
		StartCoroutine( setScaleEnumerator( targetScale, timeToScale ) );
	}
	
	// Handle setting scale
	IEnumerator setScaleEnumerator( float targetScale, float timeToScale ) {
		
		float startTime = Time.time;
		float percentComplete = (Time.time - startTime) / timeToScale;
		Vector3 beginingScale = transform.localScale;
		Vector3 targetScaleVector = transform.localScale * targetScale;
		while( Time.time < startTime + timeToScale ) {
			percentComplete = (Time.time - startTime) / timeToScale;
			transform.localScale = Vector3.Lerp( beginingScale, targetScaleVector, percentComplete );
			yield return 0;
		}

		// Fades the sound once the scaling time has passed.
		fadeOutCurrentlyPlayingSound();
	}

	public Player owner {
		get{
			return fighterOwner;
		}
		// Expects a non-null player, since its colour is read at once to tint the highlight and
		// the trail materials.
		set{
			fighterOwner = value;

			// Set the main highlight color
			setHighlightColor( owner.playerColor.color, false );

			// Get all tail renderers and set the material color
			TrailRenderer[] trailRenderers = GetComponentsInChildren<TrailRenderer>();
			if( trailRenderers != null ) {
				foreach( TrailRenderer trail in trailRenderers ) {
					trail.material.SetColor("_TintColor", owner.playerColor.color );
				}
			}
		}
	}

	/// <summary>
	/// Only enemy lasers count, and only a fighter already marked for destruction explodes.
	/// </summary>
	void OnTriggerEnter( Collider other ) {
		if( other.tag == "Laser") {
			Laser laser = other.gameObject.GetComponent<Laser>();
			if( laser != null && laser.owner != owner && markedForDestruction == true ) {
				StartCoroutine( destroyMarkedFighter() );
			}
		}
	}

	/// <summary>
	/// Cleanup for any destruction route: camera, the source territory's in-flight list that
	/// defenders read, the pivot, and a white highlight reset.
	/// </summary>
	void OnDestroy() {
		if( cameraFollowingFighter == true ) {
			ApplicationManager.instance.cameraRig.returnCameraToOriginalPosition();
		}
		if( sourceTerritory != null ) {
			sourceTerritory.fightersInFlight.Remove( this );
		}
		if( pivotObject != null ) {
			Destroy( pivotObject );
		}

		// Reset the fighters color, if required
		setHighlightColor( Color.white, false );
	}

	// Get trail renderers
	void OnEnable() {
		// Rebuilt each time the component is enabled so setHighlightColor and setScaleFighter
		// reach the current particle trails.
		trails = new List<ParticleSystemModifier>(GetComponentsInChildren<ParticleSystemModifier>());
	}

	/// <summary>
	/// Adds a new fader component on each call, fading currentlyPlaying over 0.25 s.
	/// </summary>
	public void fadeOutCurrentlyPlayingSound(){
		FadeOutSoundEffect fighterFader = gameObject.AddComponent<FadeOutSoundEffect>();
		fighterFader.fadeOutTime = 0.25f;
		fighterFader.effect = currentlyPlaying;
	}

	/// <summary>
	/// Sets an absolute uniform scale and scales the trails by the ratio of new to old x, e.g. 0.3
	/// to 0.6 passes 2.
	/// </summary>
	public void setScaleFighter(float scaleFactor){
		float fighterScale = this.transform.localScale.x;

		this.transform.localScale = Vector3.one * scaleFactor;		

		foreach(ParticleSystemModifier trailEffect in trails){
			trailEffect.setScale(this.transform.localScale.x / fighterScale);
		}
	}
}
