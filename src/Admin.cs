/*
 * Exposes debug console commands that change credits, resources, campaign progress, saved local
 * settings, HUD and outline visibility, time scale, and in-game armies and territory ownership.
 * Start registers this instance's attributed methods with the command handler system and OnDestroy
 * unregisters them, so the commands exist only while this component is alive. Both credit commands
 * send an "addCredits" transaction through TransactionManager, and a shared callback writes the
 * server's reply into StoreInventory. The static autocomplete methods only supply suggested
 * argument strings to the console.
 */
using UnityEngine;
using System.Collections;
using Parse;
using Opencoding.CommandHandlerSystem;
using System.Collections.Generic;
using UnityEngine.UI;

public class Admin : MonoBehaviour
{
	void Start()
	{
		CommandHandlers.RegisterCommandHandlers(this);
	}

	void OnDestroy()
	{
		CommandHandlers.UnregisterCommandHandlers(this);
	}

	[CommandHandler(Name = "SetCreditBalance", Description = "Sets the current credit balance")]
	void setCreditBalance([Autocomplete(typeof(Admin), "numberAutoComplete")] int desiredBalance)
	{
		// A target balance is sent as a difference from the current soft-currency balance. With
		// 300 held, a target of 1000 sends 700 and a target of 100 sends -200.
		int currentBalance = StoreInventory.GetItemBalance(StoreInventory.SOFT_CURRENCY_ID);
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("amount", desiredBalance - currentBalance);

		TransactionManager.instance.addTransaction("addCredits", parameters, onAddCreditsCallback);
	}
	
	[CommandHandler(Name = "AddCredits", Description = "adds to the current credit balance")]
	void addCredits([Autocomplete(typeof(Admin), "numberAutoComplete")] int amount)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("amount", amount);

		TransactionManager.instance.addTransaction("addCredits", parameters, onAddCreditsCallback);
	}

	/// <summary>
	/// Shared by both credit commands. On success the server result replaces the local credit count
	/// rather than being added to it. On error the local balance is left as it was and the message
	/// is shown in a dialog.
	/// </summary>
	void onAddCreditsCallback(int result, ParseException error)
	{
		if (error == null)
		{
			StoreInventory.SetCredits(result);
		}
		else
		{
			UserNotificationManager.instance.showConfirmationDialog("Error adding credits: " + error.Message, "Close", "Star Engine");
		}
	}

	public static IEnumerable<string> numberAutoComplete()
	{
		return new[] { "0", "1", "5", "10", "25", "100", "500", "1000", "5000", "100000"};
	}

	public static IEnumerable<string> playerNumberAutoComplete()
	{
		return new[] { "0", "1", "2", "3", "4", "5" };
	}

	[CommandHandler(Name = "AddResources", Description = "adds the specified resources")]
	void addResources(
		[Autocomplete(typeof(Admin), "resourcesNameAutoComplete")]string type, 
		[Autocomplete(typeof(Admin), "numberAutoComplete")] int amount
		)
	{
        StoreInventory.GiveItem(type, amount);

	}

	public static IEnumerable<string> resourcesNameAutoComplete()
	{
        return new[] { "Cerium", "Promethium", "Scandium", "Dysprosium", "Terbium"};
	}


	[CommandHandler(Name = "SetCurrentCampaignLevel", Description = "Sets Level To Be Loaded when pressing campign Button")]
	void setCurrentCampaignLevel([Autocomplete(typeof(Admin), "campaignLevelAutoComplete")] int levelNumber)
	{
        // The level is stored zero-based, so entering level 1 stores 0 and entering level 0 stores
        // -1.
        PlayerPrefs.SetInt("AvailableCampaignIndex", levelNumber - 1);
		// Selecting the games tab first means the campaign tab is activated again after the stored
		// index has changed.
		ApplicationManager.instance.marketWindow.setActiveTab(MarketTab.games);
		ApplicationManager.instance.marketWindow.setActiveTab(MarketTab.campaign); 
	}

	public static IEnumerable<string> campaignLevelAutoComplete()
	{
        return new[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" ,"10" , "11"}; 
	}



	[CommandHandler(Name = "ResetAllLocalSettings", Description = "Deletes all local data from playerprefs, including games and money")]
	void resetPlayerPrefs()
	{
        // Removes every PlayerPrefs key. This includes the ad counters and the nextAdAvailable
        // value that AdvertisementManager restores in Awake.
        PlayerPrefs.DeleteAll();
	}

	[CommandHandler(Name = "DisableHud", Description = "Disables hud")]
	void disableHud()
	{
		UIManager.instance.hudAttributes.gameObject.SetActive(false);
	}

	[CommandHandler(Name = "EnableHud", Description = "Enables hud")]
	void enableHud()
	{
		UIManager.instance.hudAttributes.gameObject.SetActive(true);
	}

	[CommandHandler(Name = "DisableOutlines", Description = "Disables outlines")]
	void disableOutlines()
	{
		// Only the active Outline components found at call time are disabled. Outlines created
		// afterwards are not affected.
		List<Outline> outlines = new List<Outline>(FindObjectsOfType<Outline>());
		
		foreach (Outline o in outlines)
		{
			o.enabled = false;
		}
	}

	[CommandHandler(Name = "SetTimeScale", Description = "Sets Time Scale")]
	void setTimeScale([Autocomplete(typeof(Admin), "timeScaleAutoComplete")] float newTimeScale)
	{
		// 0 pauses scaled time and values above 1 speed it up. This also stretches or shortens the
		// WaitForSeconds delay used by AdvertisementManager.showAd.
		Time.timeScale = newTimeScale;
	}
	
	public static IEnumerable<string> timeScaleAutoComplete()
	{
		return new []{"1", ".1", ".25", ".5", "2", "4", "10", "20"};
	}

	[CommandHandler(Name = "AddArmies", Description = "Adds to placeable Armies for the player")]
	void addArmies([Autocomplete(typeof(Admin), "playerNumberAutoComplete")] int playerNumber,
		[Autocomplete(typeof(Admin), "numberAutoComplete")] int numberToAdd)
	{
		// Does nothing when no game is running. A player number at or above the player count is
		// ignored without any message. A negative numberToAdd removes armies.
		if (GameManager.instance != null)
		{
			if (playerNumber < GameManager.instance.players.Count)
			{
				GameManager.instance.players[playerNumber].placeableArmies += numberToAdd;
			}
		}
	}

	[CommandHandler(Name = "SetVictoryConditionsForPlayer", Description = "Will set all territories owner to designated player, except 1")]
	void setVictoryConditionsForPlayer([Autocomplete(typeof(Admin), "playerNumberAutoComplete")] int playerNumber)
	{
		// Holds one flag per player, showing whether that player has already kept one territory.
		List<bool> playerList = new List<bool>();
		for (int i = 0; i < GameManager.instance.players.Count;i++)
		{ 
			playerList.Add(false);
		}

		foreach (TerritoryManager.ContinentData continent in TerritoryManager.instance.continents)
		{
			foreach (TerritoryManager.TerritoryData territory in continent.territories)
			{
				if (playerNumber < GameManager.instance.players.Count)
				{
					// Skips territories owned by the target player and territories whose owner
					// index is negative. For each other player, the first territory met in
					// continent order is kept and every later one goes to the target player. If
					// player 2 owns A, B and C in that order, A stays with player 2 while B and C
					// are reassigned, so each opponent ends with one territory.
					if (territory.territory.currentOwner.playerIndex != playerNumber && territory.territory.currentOwner.playerIndex >= 0)
					{
						if (!playerList[territory.territory.currentOwner.playerIndex])
						{
							playerList[territory.territory.currentOwner.playerIndex] = true;
						}
						else
						{
							territory.territory.currentOwner = GameManager.instance.players[playerNumber];
						}
					}
				}
				else
				{
					// When the player number is out of range, this is logged once for every
					// territory and no ownership changes.
					Debug.LogError("Invalid player");
				}
			}
		}
	}
}
