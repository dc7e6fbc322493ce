using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using System;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;

public class CreditsWindow : MonoBehaviour 
{
	/** The button that shows the window **/
	public Button creditsButton;
	
	/** The button that closes the window **/
	public Button closeButton;
	
	/** The button that earns credits for watching ads **/
	public Button earnCreditsButton;

	/** The button that shows the exchange menu **/
	public Button exchangeButton;

	/** The text that is shown in the window when nothing is available **/
	public Text emptyWindowText;

	/** The default text to show in the notification area **/
	public Text notificationAreaText;
	
	/** The text that shows rewarded video info **/
	public CountDownTextBox rewardedVideoText;

	/** The blocker that shows when we're waiting to communicate with the app store **/
    public GameObject contactingStoreBlocker;

    /** List of slot UI Elements to draw content in **/
    public List<CreditsSlot> creditSlots;

    /** The default text in the notification area **/
    private string defaultNotificationAreaText;

    /** Whether this instance of the window has been initialized or not **/
    private bool initialized = false;

    /**
	 * Function that initializes elements at start of game
	 * 
	 */
	private void Start () 
	{
		closeButton.setPointerEvent(PointerEventType.PointerDown, () => 
		{
			hideCreditsWindow();
		});

		exchangeButton.setPointerEvent(PointerEventType.PointerDown, () => 
		{
			ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.exchange);
			hideCreditsWindow(false);
		}, "accept");

		NotificationCenter.DefaultCenter.AddObserver(this, "BackButtonPressed");
	
		earnCreditsButton.setPointerEvent(PointerEventType.PointerDown, () => 
		{
			rewardedVideoPressed();
		});

		earnCreditsButton.gameObject.SetActive(shouldShowRewardedButton());

		IAPService.instance.onMarketPurchase += onMarketPurchase;
		IAPService.instance.onStoreError += onStoreError;
		IAPService.instance.onMarketPurchaseStarted += onMarketPurchaseStarted;
		
		StoreInventory.OnGoodBalanceChanged += refreshView;

		contactingStoreBlocker.SetActive(false);	
		initialized = true;
	}

	/**
	 * Back button clicked notification
	 * 
	 */
	private void BackButtonPressed(NotificationCenter.Notification notification)
	{
		if(gameObject.activeSelf)
		{
			hideCreditsWindow();
		}
	}
	
	/**
     * Method that hides the window.
     * 
     * parameters:
     * -----------
     * bool playSound: whether to play closing Sounds or not
     * 
     **/
    public void hideCreditsWindow(bool playSound = true)
    {
		gameObject.SetActive(false);
    	notificationAreaText.text = defaultNotificationAreaText; // Reset the notification area text

		if(playSound)
		{
			// Play sound effects
            SoundManager.PlaySFX("back");			
		}
    }

	/** The items available for this window to show **/
    private List<Product> m_marketItems;
    
    public List<Product> marketItems
    {
        get
        {
            return m_marketItems;
        }
        set
        {
            // Remove all item slots visibilty
            foreach(CreditsSlot slot in creditSlots)
            {
                slot.gameObject.SetActive(false);
            }

			// Hide the notification area
			notificationAreaText.gameObject.SetActive(false);

			// Store the default notification area text
			if(notificationAreaText != null)
			{
				defaultNotificationAreaText = notificationAreaText.text;
			}

			/*
			 * The window must be visible to read current text values!!!
			 */
			bool isCurrentlyVisible = gameObject.activeSelf;

			gameObject.SetActive(true);

            m_marketItems = value;

            if(m_marketItems != null)
            {
                foreach (Product productItem in m_marketItems)
                {
                    // Find item slot, if any, and update display
                    CreditsSlot creditSlot = findSlotForId(productItem.definition.id);
                    if (creditSlot != null)
                    {
                        creditSlot.price.text = productItem.metadata.localizedPriceString;

                        // Setup buy button
                        EventTrigger trigger = creditSlot.button.gameObject.GetEventTrigger();
                        trigger.RemoveAllEventListeners();

                        string productId = productItem.definition.id;
                        trigger.AddEventListener(EventTriggerType.PointerClick, (data) => {
                            buyItem(productId); 
                        });
                    }
                }
            }

			/*
			 * We should hide the window if that was its original visible state
			 */
			gameObject.SetActive(isCurrentlyVisible);
        }
    }

    /**
     * Method that strips the game name from the available title (Assuming its at the end).
     * 
     * parameters:
     * -----------
     * string stringToRemove: the string to strip at the end
     * 
     **/
    private string stripGameName(string stringToRemove)
    {
        string outString = string.Empty;
        int indexOfSpace = stringToRemove.IndexOf(' ');
        outString = stringToRemove.Substring(0, stringToRemove.Length - indexOfSpace);
        return outString;
    }

    /**
     * Method that strips the word Credits from a string if it is there.
     * 
     * parameters:
     * -----------
     * string stringToRemove: the string to strip Credits from
     * 
     **/
    private string stripCredits(string stringToRemove)
    {
        return stringToRemove.Replace(" Credits", string.Empty);     
    }

    private CreditsSlot findSlotForId(string itemId)
    {
        CreditsSlot creditSlot = null;

        foreach (CreditsSlot slot in creditSlots)
        {
            if (slot.itemId == itemId)
            {
                slot.gameObject.SetActive(true);

                creditSlot = slot;
                emptyWindowText.gameObject.SetActive(false);
				notificationAreaText.gameObject.SetActive(true);
                break;
            }
        }
        return creditSlot;
    }
 
    /**
     * Method that buys provided item from IAP
     * 
     * parameters:
     * -----------
     * string productId: the IAP productId of the item to buy.
     **/
    private void buyItem(string productId)
    {
		if(Application.internetReachability != NetworkReachability.NotReachable)
		{
			Analytics.CustomEvent("Purchase Attempted", new Dictionary<string, object>() {
                {"itemName", productId}
            });

			IAPService.instance.BuyConsumable(productId);
		}
		else
		{
			Analytics.CustomEvent("Purchase Attempted No Internet", new Dictionary<string, object>() {
                {"itemName", productId}
            });

			UserNotificationManager.instance.showConfirmationDialog("Internet Unreachable", "Continue", "Star Engine");
		}
    }

	/**
	 * Method that plays a rewarded video
	 * 
	 **/
    private void rewardedVideoPressed()
    {
		if(ApplicationManager.instance.advertisementManager != null)
		{
			ApplicationManager.instance.advertisementManager.showRewardedAd();
		}
    }

	/**
	 * Method that determines whether the rewarded ad button should show or not
	 * 
	 **/
    private bool shouldShowRewardedButton()
    {
        string logMessage = string.Empty;

		if(AdvertisementManager.instance != null && Initializer.instance != null && Initializer.instance.initializationComplete && !Application.isEditor)
		{
            if(!PersistantData.instance.adsEnabled)
            {
                logMessage += "ads not enabled, ";
            }
            if (!AdvertisementManager.instance.isRewardedAdReady())
            {
                logMessage += "rewarded ad not ready, ";
            }
            if (AdvertisementManager.instance.numberOfRewardedAdsPlayedToday >= PersistantData.instance.rewardedAdDailyLimit)
            {
                logMessage += "reward limit reached, ";
            }
            if (PersistantData.instance.nextAdAvailable >= DateTime.Now)
            {
                logMessage += "Still in cooldown period";
            }
        }

        return AdvertisementManager.instance != null && PersistantData.instance.adsEnabled && AdvertisementManager.instance.isRewardedAdReady() && AdvertisementManager.instance.numberOfRewardedAdsPlayedToday < PersistantData.instance.rewardedAdDailyLimit && PersistantData.instance.nextAdAvailable < DateTime.Now;
    }

    private void onMarketPurchase(string product)
    {
        Analytics.CustomEvent("Market Purchase Complete", new Dictionary<string, object>() {
                {"itemName", product}
            });

        contactingStoreBlocker.SetActive(false); // Hide the store blocker
    }
    
    private void onMarketPurchaseStarted(Product product)
    {
        if(product != null)
        {
            Analytics.CustomEvent("Market Purchase Started", new Dictionary<string, object>() {
                {"itemName", product.definition.id}
            });   
        }
        
        contactingStoreBlocker.SetActive(true); // Show the store blocker
    }
    
    /**
     * Method that gets called when an error is encountered in the app store
     * 
     * parameters:
     * -----------
     * Product product: the product being acted upon
     * PurchaseFailureReason failureResson: the reason for failure
     **/
    private void onStoreError(Product product, PurchaseFailureReason failureResson)
    {
        Analytics.CustomEvent("Store Error", new Dictionary<string, object>() {
                {"errorCode", failureResson.ToString()}
            });
         
        Debug.Log("Store error: " + failureResson);
        UserNotificationManager.instance.showConfirmationDialog("Unable to contact store", "Close", "Star Engine");
        contactingStoreBlocker.SetActive(false); // Hide the store blocker
    }

	/**
	 * Method that updates the text in the rewarded video count down text box
	 * 
	 **/
	private void updateRewardedVideoText()
	{
		rewardedVideoText.clearTargetTime();

		if(AdvertisementManager.instance != null && PersistantData.instance.nextAdAvailable > DateTime.Now)
	    {
	        rewardedVideoText.setTargetTime(PersistantData.instance.nextAdAvailable, () => 
	        {
	            refreshView();
	        }, "New Ad available in:\n ");
		}
		else
		{
			rewardedVideoText.textBox.text = shouldShowRewardedButton() ? string.Format("Watch a short Video Ad to earn {0} Credits!", PersistantData.instance.rewardedVideoCreditAmount) : "Ads currently unavailable, please try again later."; 
		}
    }
    
    /**
	 * Method that handles updating the UI
	 * 
	 **/
	public void refreshView(string productId = null, int balance = 0, int amountAdded = 0)
	{
		// Update the credit balance
		if(creditsButton != null)
		{
			creditsButton.setText(StoreInventory.GetItemBalance("currency_soft").ToString());        	
		}

		// Show the earn credits button or not
		if(this.earnCreditsButton != null && this.earnCreditsButton.gameObject != null)
		{
			earnCreditsButton.gameObject.SetActive(shouldShowRewardedButton());
		}

		updateRewardedVideoText();
	}

	private void OnEnable()
	{
		// Refresh the view when enabled after initialization
		if(initialized)
		{
			refreshView();
		}
	}

	private void OnDestroy()
	{
		// Release the handlers Start added to the shared store and balance events
		if(IAPService.instance != null)
		{
			IAPService.instance.onMarketPurchase -= onMarketPurchase;
			IAPService.instance.onStoreError -= onStoreError;
			IAPService.instance.onMarketPurchaseStarted -= onMarketPurchaseStarted;
		}
		StoreInventory.OnGoodBalanceChanged -= refreshView;
	}
}
