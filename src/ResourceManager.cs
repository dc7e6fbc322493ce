/*
 * Drops collectible resources onto the board and tracks which resource types the loaded map
 * offers. Setting loadedMap looks up the map id in the market window's maps and campaign games to
 * fill resourcesAvailableOnMap. Drop rates come from config through setResourceDropRates and are
 * cached in PlayerPrefs, and loadLocalDropRates reads them back on the next start. dropLoot picks
 * one available type at random and rolls against its rate. On a hit, a coroutine grants the item,
 * animates a prefab from the territory to the camera, and may show a once-per-session toast when
 * an exchange order can be filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A trade recipe. It counts as fillable in hasResourceTradeIn only when every listed quantity is
/// held.
/// </summary>
[Serializable]
public class ExchangeOrder
{
	public string name;
	public List<ResourceQuantity> requirements;
	public int currencyReward;
}

public class ResourceManager : MonoBehaviour
{
	public static ResourceManager instance { get; private set; }
	private string currentMap;
	public GameObject ceriumPrefab, promethiumPrefab, scandiumPrefab, dysprosiumPrefab, terbiumPrefab;
	/// <summary>
	/// Indexed by the ResourceType cast to int, so the Add order in Awake must line up with the
	/// enum's integer values.
	/// </summary>
	private List<GameObject> resourcePrefabs;

	private List<ResourceType> resourcesAvailableOnMap;

	/// <summary>
	/// Keyed by the ResourceType name. A value of N gives a 1-in-N chance per drop roll.
	/// </summary>
	private Dictionary<string, int> dropRates; 

	public float tradeInSpeed;

	public List<ExchangeOrder> exchangeOrders;
	
	public Sprite ceriumSprite, promethiumSprite, scandiumSprite, dysprosiumSprite, terbiumSprite;
	public Dictionary<ResourceType, Sprite> resourceSprites;

	private void Awake()
	{
		// Keeps one instance: a later copy destroys its own GameObject.
		if (instance != null && instance != this)
			Destroy(gameObject);
		else
			instance = this;

		dropRates = new Dictionary<string, int>();
		// Rates cached in an earlier session apply until setResourceDropRates supplies new ones.
		loadLocalDropRates();

		resourcePrefabs = new List<GameObject>();

		resourcePrefabs.Add(ceriumPrefab);
		resourcePrefabs.Add(promethiumPrefab);
		resourcePrefabs.Add(scandiumPrefab);
		resourcePrefabs.Add(dysprosiumPrefab);
		resourcePrefabs.Add(terbiumPrefab);

		resourceSprites = new  Dictionary<ResourceType, Sprite>(); 
		resourceSprites.Add(ResourceType.Cerium, ceriumSprite);
		resourceSprites.Add(ResourceType.Promethium, promethiumSprite);
		resourceSprites.Add(ResourceType.Scandium, scandiumSprite);
		resourceSprites.Add(ResourceType.Dysprosium, dysprosiumSprite);
		resourceSprites.Add(ResourceType.Terbium, terbiumSprite);
	}
	
	public string loadedMap
	{
		get
		{
			return currentMap;
		}

		set
		{
			currentMap = value;
			// Rebuilt on every assignment. An id found in both lists adds both sets of entries,
			// and an unknown id leaves the list empty, so no loot drops.
			resourcesAvailableOnMap = new List<ResourceType>();

			var marketEntries = ApplicationManager.instance.marketWindow.maps;
			foreach (var each in marketEntries)
			{
				if (each.itemId == currentMap)
				{
					resourcesAvailableOnMap.AddRange(each.resourcesAvailableOnMap);
					break;
				}
			}

			marketEntries = ApplicationManager.instance.marketWindow.campaignGames;
			foreach (var each in marketEntries)
			{
				if (each.itemId == currentMap)
				{
					resourcesAvailableOnMap.AddRange(each.resourcesAvailableOnMap);
					break;
				}
			}
		}
	}

	public void setResourceDropRates(Dictionary<string, object> dropRatefromConfig)
	{
		// New rates replace the old ones rather than merging. Convert.ToInt32 accepts the numeric
		// types a JSON parser may return, such as long or double.
		dropRates.Clear();

		foreach (var item in dropRatefromConfig)
		{
			dropRates.Add(item.Key, Convert.ToInt32(item.Value));
		}

		var serialized = JsonConvert.SerializeObject(dropRates);
		PlayerPrefs.SetString("localDropRates", serialized);
	}

	public void loadLocalDropRates()
	{
		if (PlayerPrefs.HasKey("localDropRates"))
		{
			var serialized = PlayerPrefs.GetString("localDropRates");
			// Replaces the empty dictionary created in Awake.
			dropRates = JsonConvert.DeserializeObject<Dictionary<string, int>>(serialized);
		}
	}

	public void dropLoot(Territory source)
	{
		if (ResourcesEnabled())
			StartCoroutine(dropLootEnumerator(source, 6));
	}

	private IEnumerator dropLootEnumerator(Territory source, float delay)
	{
		if (resourcesAvailableOnMap != null && resourcesAvailableOnMap.Count > 0)
		{
			var randomDrop = resourcesAvailableOnMap[UnityEngine.Random.Range(0, resourcesAvailableOnMap.Count)];
			var dropRate = -1;
			// A missing key leaves dropRate at 0, TryGetValue's default, so unlisted resources
			// never drop.
			dropRates.TryGetValue(randomDrop.ToString(), out dropRate);

			if (dropRate > 0)
			{
				// A rate of 4 gives 0.25, so the drop happens when the random draw is below 0.25,
				// about one time in four.
				var rate = 1f / dropRate;
				var randomRate = UnityEngine.Random.Range(0f, 1f);

				if (rate > randomRate)
				{
					// Waits the six seconds passed from dropLoot before granting or showing
					// anything.
					yield return new WaitForSeconds(delay);

					TutorialManager.instance.showTutorial("resources", false);

					//give resource
					StoreInventory.GiveItem(randomDrop.ToString(), 1);

					//Drop visual representation
					var lookRotation = Quaternion.LookRotation(source.fortressBase.transform.right, source.surfaceNormal);
					var spawnPoint = source.fortressBase.transform.position;
					// Offsets the spawn 20 units along the surface normal and 25 units against the
					// fortress's right axis.
					spawnPoint += source.surfaceNormal * 20;
					spawnPoint += source.fortress.transform.right * -25;
					var resource = Instantiate(resourcePrefabs[(int)randomDrop], spawnPoint, lookRotation);
					SoundManager.PlaySFX(resource.gameObject, "lootDrop");
					// Parenting and scaling by animationScale make the pickup match the board's
					// size.
					resource.transform.parent = source.transform.parent;
					resource.transform.localScale *= TerritoryManager.instance.animationScale;

					yield return new WaitForSeconds(4);

					Text title = resource.GetComponentInChildren<Text>();
					if (title != null)
					{
						//Text fade out
						var timeToTransitionText = 0.5f;
						Color startingColor = title.color;
						Color resultingColor = title.color;
						resultingColor.a = 0;
						float elapsedTime = 0f;
						float ratio = 0f;
						// Fades the label's alpha to zero over half a second, one step per frame.
						// The assignment after the loop then forces it fully clear.
						while (ratio < 1f)
						{
							elapsedTime += Time.deltaTime;
							ratio = elapsedTime/timeToTransitionText;
							title.color = Color.Lerp (startingColor, resultingColor, ratio);
							yield return 0;
						}

						title.color = title.color.setAlpha(0);
						title.text = string.Empty;
					}

					//Resource float to HUD
					var start = resource.transform.position;
					var end = ApplicationManager.instance.cameraRig.targetCamera.transform.position;
					// The target is 20 units up and 40 units left of the camera, measured along
					// the camera's own axes.
					end += ApplicationManager.instance.cameraRig.targetCamera.transform.up * 20;
					end += ApplicationManager.instance.cameraRig.targetCamera.transform.right * -40;
					float time = 0.65f;
					float t = 0.0f;
					while(t < 1.0f)
					{
						// Dividing by 0.65 makes the Slerp finish in about 0.65 seconds. The
						// position is snapped to end afterwards because the last step can push t
						// past 1.
						t += Time.deltaTime / time;
						resource.transform.position = Vector3.Slerp(start, end, t);
						yield return null;
					}

					resource.transform.position = end;

					//Destroy visuals
					Destroy(resource.gameObject);

					// The session flag limits the toast to once per session, and it appears only
					// after the frigate return time has passed.
					if (hasResourceTradeIn() && !PersistantData.instance.hasRecievedResourceNotificationThisSession)
					{
						if (ApplicationManager.instance.marketWindow.frigateReturnTime < DateTime.Now)
						{
							UserNotificationManager.instance.showToast("Resources available to exchange", "Tap to exchange", 5, (BaseEventData data) =>
								{ 
									ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.exchange);
								} );

							PersistantData.instance.hasRecievedResourceNotificationThisSession = true;
						}
					}
				}
			}
		}
	}

	private bool hasResourceTradeIn()
	{
		// True if at least one order has all its requirements met. An order with an empty
		// requirements list counts as met.
		bool hasExchangeOrder = false;

		foreach (var each in exchangeOrders)
		{
			bool hasResources = true;

			for (int i = 0; i < each.requirements.Count; i++)
			{
				var itemRequirement = each.requirements[i];
				if (StoreInventory.GetItemBalance(itemRequirement.type.ToString()) < each.requirements[i].quantity)
				{
					hasResources = false;
					break;
				}
			}

			if (hasResources)
			{
				hasExchangeOrder = true;
				break;
			}
		}

		return hasExchangeOrder;
	}

	private bool ResourcesEnabled()
	{
		// Loot stays off until numberOfLifetimeSessions reaches 1.
		return ApplicationManager.instance.numberOfLifetimeSessions >= 1;
	}
}
