using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using System;
using UnityEngine.Analytics;

public class ExchangeCellView : EnhancedScrollerCellView
{
	/** The max number of things you can exchange **/
	private const int MAX_EXCHANGE_ITEMS = 3;
	
	/** The preview slots **/
	public List<Button> previewSlots;
	
	/** Where the currency gets shown after a trade **/
	public Text rewardText;
	
	/** The exchange button for the cell **/
	public Button exchangeButton;

	/** Background image of the cell **/
	public Image backGroudImage;

	/** The default color of the cell background **/
	public Color defaultBackGroundColor;

	/** The model object **/
	private ExchangeOrder m_order;

	/** Prefab or null to use for each preview slot. **/
	private List<GameObject> previewObjects;

	/** Whether or not we're already moving resources around **/
	private bool movingResource;

	/** Whether backend exchanges are in progress **/
	private static bool animatingExchange = false;
    
	/**
     * Methodd that configures this instance with the given data.
     * 
     * parameters:
     * -----------
     * ExchangeOrder order: the order to base this reuse cell on
     * 
     **/
    public void SetData(ExchangeOrder order)
    {	
		// Remember to update quantities on balance change
		StoreInventory.OnGoodBalanceChanged -= updateQuantities;
		StoreInventory.OnGoodBalanceChanged += updateQuantities;

		m_order = order;
		exchangeButton.removeAllPointerEvents(); // Remove other pointer events

		/*
		 * Visualize the cost
		 */
		if(order.requirements != null)
		{
			for(int i = 0; i < MAX_EXCHANGE_ITEMS; i++)
			{
				if(i < order.requirements.Count)
				{
					// Set the slot to show the appropriate image and item number
					previewSlots[i].gameObject.SetActive(true);

					previewSlots[i].setText(order.requirements[i].type.ToString());

					int currentQuantity = StoreInventory.GetItemBalance(order.requirements[i].type.ToString());

					if(currentQuantity < 1)
					{
						previewSlots[i].setTextColor(Color.red);
					}
					else if(currentQuantity < order.requirements[i].quantity)
					{
						previewSlots[i].setTextColor(Color.yellow);
					}
					else
					{
						previewSlots[i].setTextColor(Color.green);
					}

					previewSlots[i].setIgnoreText(currentQuantity + "/" + order.requirements[i].quantity.ToString());

					// Get correct preview object.
					MarketEntry marketEntry = getResourceMarketEntry(order.requirements[i].type.ToString());

					// Make sure we have a list of null gameobjects
					if(previewObjects == null)
					{
						previewObjects = new List<GameObject>();

						for(int j = 0; j < MAX_EXCHANGE_ITEMS; j++)
						{
							previewObjects.Add(new GameObject("Dummy Object"));
						}
					}

					// Only if we don't already have the right object, rebuild
					if(previewObjects[i] != marketEntry.previewObject)
					{
						if(previewObjects[i] != null)
						{
							Destroy(previewObjects[i]);
							previewObjects[i] = null;
						}
						
						if(marketEntry.previewObject != null)
						{
							previewObjects[i] = Instantiate(marketEntry.previewObject);
							previewObjects[i].transform.parent = previewSlots[i].transform;
							previewObjects[i].transform.localPosition = new Vector3(0f, 0f, marketEntry.zDistance);
							previewObjects[i].transform.localScale = Vector3.one * marketEntry.previewScale;
							MarketShowcaseSpinning spinner = previewObjects[i].gameObject.AddComponent<MarketShowcaseSpinning>();
							spinner.tiltVeiw = marketEntry.previewTilt;
							spinner.yRotationSpeed = marketEntry.previewRotationSpeed;
						}
					}
				}
				else
				{
					// Empty out the slot
					previewSlots[i].gameObject.SetActive(false);
				}
			}

			exchangeButton.setPointerEvent(PointerEventType.PointerDown, () => 
			{
				exchangeCallBack(order);
			});
		}

		// Set the value of what the payout will be
		rewardText.text = order.currencyReward.ToString();
    }

	/** Method that gets the market entry for a given resource type **/
	private MarketEntry getResourceMarketEntry(string resourceName)
	{
		MarketEntry outputEntry = null;
	
		foreach(MarketEntry entry in ApplicationManager.instance.marketWindow.resources)
		{
			if(entry.friendlyName == resourceName)
			{
				outputEntry = entry;
			}
		}

		return outputEntry;
	}

	/** Method that handles retrieving a transaction when a resource is traded in. **/
	private void updateQuantities(string productId = null, int balance = 0, int amountAdded = 0)
	{
		if(ApplicationManager.instance.marketWindow.visible)
		{
			SceneLoom.Loom.QueueOnMainThread(() => 
			{
				// Update the quantities
				if(this.m_order != null && this.m_order.requirements != null)
				{
					for(int i = 0; i < MAX_EXCHANGE_ITEMS; i++)
					{
						if(i < this.m_order.requirements.Count)
						{
							// Set the slot to show the appropriate image and item number
							this.previewSlots[i].gameObject.SetActive(true);

							this.previewSlots[i].setText(this.m_order.requirements[i].type.ToString());

							int currentQuantity = StoreInventory.GetItemBalance(this.m_order.requirements[i].type.ToString());

							if(currentQuantity < 1)
							{
								this.previewSlots[i].setTextColor(Color.red);
							}
							else if(currentQuantity < this.m_order.requirements[i].quantity)
							{
								this.previewSlots[i].setTextColor(Color.yellow);
							}
							else
							{
								this.previewSlots[i].setTextColor(Color.green);
							}

							this.previewSlots[i].setIgnoreText(currentQuantity + "/" + this.m_order.requirements[i].quantity.ToString());
						}
						else
						{
							// Empty out the slot
							this.previewSlots[i].gameObject.SetActive(false);
						}
					}
				}
			});
		}
	}

	/** when an exchange cell view is pressed **/
	private void exchangeCallBack(ExchangeOrder order)
	{
        // Check that there are enough resources
        bool hasEnoughResources = true;

        for(int i = 0; i < order.requirements.Count; i++)
        {
			int quantlity = StoreInventory.GetItemBalance(order.requirements[i].type.ToString());
            if(quantlity < order.requirements[i].quantity)
            {
                hasEnoughResources = false;
                break;
            }
        }

        // Do the exchange
        if(hasEnoughResources)
        {
			if(!animatingExchange)
			{
				animatingExchange = true;
				SoundManager.PlaySFX(ApplicationManager.instance.cameraRig.targetCamera.gameObject, "exchange");	

				bool serverSideValidationEnabled = true;

				if(!Parse.ParseConfig.CurrentConfig.TryGetValue<bool>("frigateServerSideValidation", out serverSideValidationEnabled)) serverSideValidationEnabled = true;

				if(serverSideValidationEnabled)
				{
					TransactionManager.instance.addTransaction("exchangeResources", null, (Parse.ParseObject result, Parse.ParseException error) => setUserEchangeCallback(result, error, order));	
				}
				else
				{
					// Drop off items
					var parameters = new Dictionary<string, object>();
					parameters.Add("amount", m_order.currencyReward);
					TransactionManager.instance.addTransaction("addCredits", parameters, (int result, Parse.ParseException error) => addCreditsCallback(result, error, order));	

					ApplicationManager.instance.StartCoroutine(animateResourceTradeIn(order));
				}
			}
        }
        else
        {
            // Show message
            SoundManager.PlaySFX(ApplicationManager.instance.cameraRig.targetCamera.gameObject, "cancel");
            UserNotificationManager.instance.showConfirmationDialog("Insufficient Resources", "Close", "Star Engine");
        }
	}

	/** Method that handles setting the user resources in the database **/
	private void setUserEchangeCallback(Parse.ParseObject result, Parse.ParseException error, ExchangeOrder order)
	{
		if(error != null)
		{
			animatingExchange = false;
			UserNotificationManager.instance.showConfirmationDialog(error.Message, "Close", "Star Engine");
		}
		else
		{
			// Drop off items
            ApplicationManager.instance.StartCoroutine(animateResourceTradeIn(order));

			var parameters = new Dictionary<string, object>();
			parameters.Add("amount", order.currencyReward);
			TransactionManager.instance.addTransaction("addCredits", parameters, (int credits, Parse.ParseException creditsError) => addCreditsCallback(credits, creditsError, order));
		}
	}
    
    /** 
	 * Method that handles a store inventory update from the back end. On an error the items the trade-in takes are given back.
	 * 
	 **/
	private void addCreditsCallback(int result, Parse.ParseException error, ExchangeOrder order)
	{
		if(error == null)
		{	
			StoreInventory.SetCredits(result);
		}
		else
		{
			UserNotificationManager.instance.showConfirmationDialog(error.Message, "Close", "Star Engine");
			for(int i = 0; i < order.requirements.Count; i++)
			{
				StoreInventory.GiveItem(order.requirements[i].type.ToString(), order.requirements[i].quantity);
			}
		}
	}

	/** Method that handles animating the resource traid in. **/
	private IEnumerator animateResourceTradeIn(ExchangeOrder order)
	{
		animatingExchange = true;
		ApplicationManager.instance.marketWindow.animateFrigateDeparture();
		yield return new WaitForSeconds(1);

		for(int i = 0; i < order.requirements.Count; i++)
		{
			if(previewObjects[i] != null)
			{
				ApplicationManager.instance.StartCoroutine(moveResourceToDestination(previewObjects[i], ApplicationManager.instance.marketWindow.frigate.transform.position));	
				while(movingResource){yield return null;}

				// Play Drop off sound
				SoundManager.PlaySFX(ApplicationManager.instance.cameraRig.targetCamera.gameObject, "lootDrop");	
			}

			StoreInventory.TakeItem(order.requirements[i].type.ToString(), order.requirements[i].quantity);
		}

		yield return new WaitForSeconds(1);

		// Play Pickup Credits sound
		SoundManager.PlaySFX(ApplicationManager.instance.cameraRig.targetCamera.gameObject, "FLYBY Sci-Fi 05 (mono)");	
		ApplicationManager.instance.marketWindow.frigateCurrencyButton.gameObject.SetActive(true);
		ApplicationManager.instance.marketWindow.frigateCurrencyButton.setText("+ " + order.currencyReward.ToString());
		ApplicationManager.instance.StartCoroutine(moveResourceToDestination(ApplicationManager.instance.marketWindow.frigateCurrencyButton.gameObject, ApplicationManager.instance.marketWindow.creditsButton.transform.position, false, 2f, false));
		
		while(movingResource){yield return null;}

		// Play Exchange sound
		SoundManager.PlaySFX("credits");
		ApplicationManager.instance.marketWindow.frigateCurrencyButton.gameObject.SetActive(false);
		ApplicationManager.instance.marketWindow.frigateCurrencyButton.transform.localPosition = Vector3.zero;
		animatingExchange = false;
		ApplicationManager.instance.marketWindow.menuScroller.gameObject.SetActive(false);
		ApplicationManager.instance.marketWindow.menuScroller.gameObject.SetActive(false);
		ApplicationManager.instance.marketWindow.frigateText.gameObject.SetActive(true);
		ApplicationManager.instance.marketWindow.resourcesEnabled = false;
	}   

	/** Method that moves the resource to the given destination **/
	IEnumerator moveResourceToDestination(GameObject resource, Vector3 target, bool scaleObject = true, float overTime = 0, bool destroyAtEnd = true)
	{
		movingResource = true;
		resource.layer = LayerMask.NameToLayer("MarketBlock"); // Ignore shadows from the planet

		if(overTime == 0)
		{
			overTime = ResourceManager.instance.tradeInSpeed;
		}

		float startTime = Time.time;
		Vector3 startPosition = resource.transform.position;
		Vector3 startScale = resource.transform.localScale;
		Vector3 targetScale = resource.transform.localScale * 0.25f;
		float percentComplete = (Time.time - startTime) / overTime;

		while(Time.time < startTime + overTime)
		{
			percentComplete = (Time.time - startTime) / overTime;

			resource.transform.position = Vector3.Slerp(startPosition, target, percentComplete);

			if(scaleObject)
			{
				resource.transform.localScale = Vector3.Slerp(startScale, targetScale, percentComplete);	
			}

			yield return null;
		}

		if(destroyAtEnd)
		{
			Destroy(resource);
		} 

		movingResource = false;
	}
}
