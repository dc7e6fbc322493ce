/*
 * Runs a territory's fortress: it takes its material, colours and name from the territory it is
 * assigned to, shoots lasers from its turret points at enemy fighters in attack mode, fades its
 * name label, and plays door animations after a delay. Enemy laser hits taken while
 * markedForDestruction is set count down, and the third one calls destroyFortress, which hides the
 * fortress, may show an explosion and gives the territory to the laser's owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Fortress : MonoBehaviour
{
	const string OPEN_TRIGGER = "open";
	const string CLOSE_TRIGGER = "close";
	
	Territory parentTerritory;
	public Boolean markedForDestruction { get; set; }
	public List<Transform> turretPositions;
	public List<MeshRenderer> meshRenderers;
	public Animator doorAnimation;
	public Transform landingPosition;
	public TextMesh label;
	public Text territoryNameLabel;
	public Boolean launchingShips { get; set; }
	public Material fortressMaterial;
	private Boolean destroyed;
	private float fireCooldown = 0.25f;
	/// <summary>
	/// Starting at 3, the third qualifying hit brings this to 0.
	/// </summary>
	private float hitsUntilDestruction = 3;

	Coroutine textFadeCoroutine;
	void Start ()
	{
		foreach(MeshRenderer meshRenderer in meshRenderers)
		{
			meshRenderer.sortingLayerName = "Fortresses";
		}
		gameObject.layer = LayerMask.NameToLayer("Fortress");
	}
	
	/// <summary>
	/// Loops until the fighter is destroyed or retreats; outside attack mode it only waits.
	/// Fighters of the territory owner are never shot, and in a campaign a neutral owner spares its
	/// own faction.
	/// </summary>
	public IEnumerator shootAtFighter(Fighter fighter)
	{
		yield return new WaitForSeconds(fireCooldown);
		while(fighter != null && !fighter.retreating)
		{
		if(GameManager.instance.currentMode == GameMode.attack)
		{
	#region TESTS
			if( parentTerritory != null && fighter.owner != parentTerritory.currentOwner)
			{
				Boolean isFriendlyFaction = false;
				if(CampaignLevelManager.instance!= null && 
					parentTerritory.currentOwner == GameManager.instance.neutralPlayer && parentTerritory.currentOwner.playerColor.faction == fighter.owner.playerColor.faction)
				{
					isFriendlyFaction = true;
				}
				
				if(isFriendlyFaction == false)
				{
					foreach(Transform turretPosition in turretPositions)
					{
						// Unity's overloaded equality makes destroyed objects compare equal to
						// null, so firing stops if either side is destroyed mid-loop.
						if(this != null && this.gameObject != null && fighter != null)
						{
	
							Ray testFighterShot= new Ray(turretPosition.position, fighter.transform.position-turretPosition.position);
	
							
							RaycastHit hit;
							
							// A turret fires only when the first collider hit on the layer mask is
							// tagged Fighter, so anything in the way blocks the shot.
							Boolean didRayHit = Physics.Raycast(testFighterShot, out hit, 5000, FighterManager.instance.fortressLayerMask);
	
							if(didRayHit == true && hit.collider.tag == "Fighter")
							{
								Laser laser = Instantiate(FighterManager.instance.laserPrefab, turretPosition.position,  Quaternion.LookRotation(turretPosition.position - fighter.transform.position, territory.surfaceNormal) );
								laser.transform.localScale *= TerritoryManager.instance.animationScale;
								laser.setTarget(fighter.transform.position, territory.currentOwner);
								
								foreach(MeshRenderer meshRenderer in laser.meshRenderers)
								{
									meshRenderer.material.SetColor("_TintColor", parentTerritory.currentOwner.playerColor.color);
								}
								
								AudioClip laserSound = SoundManager.LoadFromGroup("lasers");
								SoundManager.PlaySFX( parentTerritory.gameObject, laserSound );
	
								// Waiting after each shot makes the turrets fire one after
								// another, 0.25 seconds apart.
								yield return new WaitForSeconds(fireCooldown);
							}
						}
					}
				}
			}
#endregion
		}
		yield return new WaitForSeconds(fireCooldown);
		}
	}

	public void setLabelText(String text)
	{
		// A running fade is stopped first so it cannot overwrite the text or colour set below.
		if(textFadeCoroutine != null && gameObject != null)
		{
			StopCoroutine(textFadeCoroutine);
			textFadeCoroutine = null;
		}
		// Empty text fades the label out over half a second, after which the fade clears the text;
		// other text shows at once, fully opaque.
		if(text == String.Empty)
		{
			textFadeCoroutine = StartCoroutine(fadeLabelTextEnumerator(0.5f, 0));
		}
		else
		{
			territoryNameLabel.color = territoryNameLabel.color.setAlpha(1);
			territoryNameLabel.text = text;
		}
	}

	public void fadeLabelText(float time, float alpha, float initialDelay = 0)
	{
		if(textFadeCoroutine != null)
		{
			StopCoroutine(textFadeCoroutine);
			textFadeCoroutine = null;
		}
		// The fade always starts from transparent. Color.Lerp clamps a ratio past 1, and the alpha
		// is set exactly after the loop; with time 2, the label is at half the target alpha after
		// 1 second.
		territoryNameLabel.color = territoryNameLabel.color.setAlpha(0);
		textFadeCoroutine = StartCoroutine(fadeLabelTextEnumerator(time, alpha, initialDelay));
	}
	private IEnumerator fadeLabelTextEnumerator(float time, float alpha, float initialDelay=0)
	{
		if(initialDelay > 0)
			yield return new WaitForSeconds(initialDelay);

		Color startingColor = territoryNameLabel.color;
		Color resultingColor = territoryNameLabel.color;
		resultingColor.a = alpha;
		
		float elapsedTime = 0;
		float ratio = 0;
		while(ratio < 1)
		{
			elapsedTime += Time.deltaTime;
			ratio = elapsedTime/time;
			territoryNameLabel.color = Color.Lerp(startingColor, resultingColor, ratio);
			yield return 0;
		}
		territoryNameLabel.color = territoryNameLabel.color.setAlpha(alpha);

		if(alpha == 0)
		{
			territoryNameLabel.text = string.Empty;
		}
	}

	public void openFortress(float delay)
	{
		StartCoroutine(openFortressCoroutine(delay));
	}
	private IEnumerator openFortressCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		if(doorAnimation != null)
		{
			doorAnimation.SetTrigger(OPEN_TRIGGER);
		}
	}
	public void closeFortress(float delay, Fortress fortressToReactivate)
	{
		StartCoroutine(closeFortressCoroutine(delay, fortressToReactivate));
	}
	private IEnumerator closeFortressCoroutine(float delay, Fortress fortressToReactivate)
	{
		yield return new WaitForSeconds(delay);
		if(doorAnimation != null)
		{
			doorAnimation.SetTrigger(CLOSE_TRIGGER);
		}
		
		if(fortressToReactivate != null)
		{
			fortressToReactivate.gameObject.SetActive(true);
		}
	}
	
	public Territory territory
	{
		get
		{
			return parentTerritory;
		}
		// value needs a current owner. Its material is shared, so setting _HighlightColor
		// recolours every renderer using it.
		set
		{
			parentTerritory = value;
			transform.parent = parentTerritory.transform;
			name = parentTerritory.name;
			foreach(MeshRenderer meshRenderer in meshRenderers)
			{
				meshRenderer.sharedMaterial = parentTerritory.currentOwner.playerColor.fortressMaterial;
				meshRenderer.sharedMaterial.SetColor("_HighlightColor", parentTerritory.currentOwner.playerColor.color);
			}

			if(territoryNameLabel != null)
			{
				territoryNameLabel.color = parentTerritory.currentOwner.playerColor.color;
				territoryNameLabel.text = parentTerritory.name;
			}
		}
	}

	void OnEnable()
	{
		if(doorAnimation != null)
		{
			doorAnimation.SetTrigger("reset");
			doorAnimation.SetBool("built", false);
		}
	}
	
	/// <summary>
	/// Runs only once. Stopping all coroutines ends turret fire and label fades, and only the first
	/// child MeshRenderer is hidden. The explosion shows only with animation enabled, but ownership
	/// always passes.
	/// </summary>
	public void destroyFortress(Player newOwner)
	{
		if(destroyed)
		{
			return;
		}
		MeshRenderer meshRenderer = GetComponentInChildren<MeshRenderer>();
		StopAllCoroutines();
		if(meshRenderer != null)
		{
			meshRenderer.enabled = false;
			label.text = String.Empty;
		}

		if(destroyed == false && FighterManager.instance.animationEnabled)
		{
			FighterManager.instance.showFortressExplosionAtPosition(transform.position, transform.rotation, territory.cameraTarget.transform);
			AudioClip clip = SoundManager.LoadFromGroup("fortressExplosions");
			SoundManager.PlaySFX( parentTerritory.gameObject, clip );
		}
		territory.currentOwner = newOwner;
		destroyed = true;
	}

	void OnTriggerEnter(Collider other)
	{
		if(other.tag == "Laser")
		{
			Laser laser = other.gameObject.GetComponent<Laser>();
			if(laser != null && laser.owner != territory.currentOwner && markedForDestruction)
			{
				hitsUntilDestruction--;
				// While launchingShips is set the count keeps falling, so the next qualifying hit
				// after launching destroys the fortress.
				if(hitsUntilDestruction < 1 && !launchingShips)
				{
					destroyFortress(laser.owner);
				}
			}
		}
	}
}
