/*
 * Keeps one instance alive across scene loads to carry game setup, session counters and ad, rating
 * and market settings between scenes. On each load of a scene other than "FirstScene", it runs
 * first-load setup and, outside campaign-manager scenes, stores campaign progress. It then waits
 * for Initializer and posts the level-load brief event. Finally it either starts a new game from
 * players or restores the saved mapState.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Parse;
using System;
using UnityEngine.Analytics;

public class PersistantData : MonoBehaviour
{
	public ParseInitializeBehaviour parseManager;
	public IAPService iapService;

	public static PersistantData instance {get; private set;}

	public List<Player> players {get; set;}
	public bool isNewGame {get; set;}
	public bool isOnlineGame {get; set;}
	public MapState mapState {get; set;}
	public MarketWindow marketWindow {get; set;}
	public RotateAroundObject cameraRig {get; set;}
	public SoundManager soundManager {get; set;}
	public Camera uiCamera {get; set;}
	public Camera marketBlockCamera {get; set;}
	public List<MapState> currentGames {get; set;}
	public int numberOfLevelLoads {get; set;}
	public int numberOfGamesPlayedThisSession {get; set;}
	public bool registerForPushNotifications {get; set;}
	public string levelToLoad {get; set;}
	public float loadingRoation {get; set;}
	public List<Product> marketItems {get; set;}
	public bool overrideTouchToClick {get; set;}
	public bool hiddenMessagesEnabled {get; set;}
	public int maxOfflineGames {get; set;}
	public int maxOnlineGames {get; set;}
	public int maxMapRequests {get; set;}
	public bool hasRecievedResourceNotificationThisSession {get; set;}
	public bool adsEnabled {get; set;}
	public int rewardedAdDailyLimit {get; set;}
	public int rewardedVideoCreditAmount {get; set;}
	public int rewardedAdCooldownTime {get; set;}
	public int adCooldownTime {get; set;}
	public int numberOfGamesUntilFirstAd {get; set;}
	public int numberOfSessionsUntilFirstAd {get; set;}
	public int adGameFrequency {get; set;}
	public int maxAdsPerDay {get; set;}
	public DateTime nextAdAvailable {get; set;}
	public DateTime lastAdShown {get; set;}
	public bool pausedByFacebookLogin {get; set;}
	public string ratingUrl {get; set;}
	public int minimumRatingForStore {get; set;}
	public int ratingReward {get; set;}
	public int numberOfSesssionBetweenRating {get; set;}
	public int gameRefreshTime {get; set;}
	public bool freeEpisodes {get; set;}

	/// <summary>
	/// Only the first instance survives; later copies destroy their own GameObject at once. The
	/// survivor registers itself with ApplicationManager when that exists.
	/// </summary>
	void Awake ()
	{
		// If an instance already exists, and it is not this, then destroy this.
		if (instance != null && instance != this) 
		{
			DestroyImmediate (gameObject);
		} 
		else
		{
			instance = this;
			// Persist across scenes.
			DontDestroyOnLoad(gameObject);
			players = new List<Player>();
			if (ApplicationManager.instance != null)
			{
				ApplicationManager.instance.persistantData = this;
			}
			if (UIManager.instance != null)
			{
				UIManager.instance.toggleMenu(false);
			}
		}
	}

	void Start ()
	{
	}

	System.Collections.IEnumerator OnLevelWasLoaded(int level)
	{

		if (Application.loadedLevelName != "FirstScene")
		{
			// Runs on the first counted load only. In a scene with a CampaignLevelManager,
			// isNewGame is cleared here, so the game is loaded from mapState instead of starting a
			// brief.
			if (numberOfLevelLoads < 1 && ApplicationManager.instance != null)
			{
				ApplicationManager.instance.firstLoadStart();
				if (CampaignLevelManager.instance != null)
				{
					isNewGame = false;
				}
			}

			if (CampaignLevelManager.instance == null)
			{
				// campaignIndex stays -1 when the scene is not listed in campaignGames, so no
				// progress is stored. Progress is only ever raised: loading index 2 with 1 stored
				// saves 2, sends the transaction and logs the analytics event.
				int campaignIndex = -1;
				for (int i = 0; i < ApplicationManager.instance.marketWindow.campaignGames.Count; i++)
				{
					if (ApplicationManager.instance.marketWindow.campaignGames[i].itemId == Application.loadedLevelName)
					{
						campaignIndex = i;
						break;
					}
				}

				if (campaignIndex > PlayerPrefs.GetInt("AvailableCampaignIndex"))
				{
					PlayerPrefs.SetInt("AvailableCampaignIndex",campaignIndex);
					Dictionary<string,object> parameters = new Dictionary<string, object>();
					parameters.Add("campaignIndex",campaignIndex);
					TransactionManager.instance.addTransaction("setUserCampaignIndex",parameters);

					Dictionary<string,object> maxCampaignLevelDimensions = new Dictionary <string, object> { 
						{ "Level Number", campaignIndex }
					};
					Analytics.CustomEvent("Max Campaign Level", maxCampaignLevelDimensions);
				}
				PlayerPrefsElite.SetString("lastLevel",Application.loadedLevelName);
			}

			if (ApplicationManager.instance != null)
			{
				ApplicationManager.instance.persistantData = this;
			}

            if (currentGames != null)
            {
                ApplicationManager.instance.onlineGames = currentGames;
            }

			// Waits until Initializer reports completion before anything reads the game managers.
			while (Initializer.instance != null && !Initializer.instance.initializationComplete)
			{
				yield return 0;
			}

			Dictionary<string,object> loadLevelParameters = new Dictionary<string, object>();
			if (mapState != null)
			{
				// activateBrief is included only when a saved map state exists, and is true when
				// its brief was not finished.
				loadLevelParameters.Add("activateBrief", !mapState.finishedBrief);
			}
			loadLevelParameters.Add(BriefManager.EVENT_TYPE, BriefEvent.onLevelLoad);
			NotificationCenter.DefaultCenter.PostNotification (this, BriefManager.BRIEF_EVENT, loadLevelParameters);

			if (isNewGame){

				GameManager.instance.startBrief(ApplicationManager.instance.persistantData.players, Application.loadedLevelName, ApplicationManager.instance.persistantData.isOnlineGame);
			} 
			else if (mapState != null)
			{

                GameManager.instance.loadGame(mapState, false);
            }

			// Cleared after use, so a later scene load restores mapState instead of starting
			// another brief.
			isNewGame = false;
			numberOfLevelLoads ++;
		}
	}
}
