/*
 * Keeps one instance alive, because later copies destroy their own GameObject. It initializes
 * Unity Ads, plays interstitial ads when a set of pacing rules allow, and plays rewarded videos
 * that grant credits through an "addCredits" transaction. Daily counters for both ad kinds are
 * stored in PlayerPrefs and are cleared in Awake once the saved reset time has passed, and the
 * reset time then moves one day ahead. A rewarded ad sets a cooldown in
 * PersistantData.nextAdAvailable, saved as ticks, while interstitials record lastAdShown for their
 * own cooldown. Sound is paused when an ad starts and resumed in the result callbacks.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Advertisements;
using System;
using Parse;
using System.Collections.Generic;

public class AdvertisementManager : MonoBehaviour {

    private const string GAME_ID_ANDROID = "YOUR_ANDROID_GAME_ID";
    private const string GAME_ID_IOS = "YOUR_IOS_GAME_ID";

    /// <summary>
    /// Set in Awake. Any later AdvertisementManager destroys its own GameObject, so this keeps
    /// pointing at the first instance.
    /// </summary>
    public static AdvertisementManager instance { get; private set; }
    public bool isShowingAd { get; set; }

    /// <summary>
    /// Awake writes the backing fields directly so that loading saved counts does not write them
    /// back. The property setters save every change immediately.
    /// </summary>
    private int _numberOfRewardedAdsPlayedToday = 0;
    public int numberOfRewardedAdsPlayedToday
    {
        get
        {
            return this._numberOfRewardedAdsPlayedToday;
        }
        private set
        {
            this._numberOfRewardedAdsPlayedToday = value;
            PlayerPrefs.SetInt("numberOfRewardedAdsPlayedToday", this._numberOfRewardedAdsPlayedToday);
        }
    }

    private int _numberOfAdsPlayedToday = 0;
    public int numberOfAdsPlayedToday
    {
        get
        {
            return this._numberOfAdsPlayedToday;
        }
        private set
        {
            this._numberOfAdsPlayedToday = value;
            PlayerPrefs.SetInt("numberOfAdsPlayedToday", this._numberOfAdsPlayedToday);
        }
    }

    private DateTime _adResetTime;
    /// <summary>
    /// Write-only. The time is saved as DateTime.ToString text and read back with DateTime.Parse in
    /// Awake, so both sides use the current culture's format.
    /// </summary>
    private DateTime adResetTime
    {
        set
        {
            this._adResetTime = value;
            PlayerPrefsElite.SetString("adResetTime", this._adResetTime.ToString());
        }
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;

        if (PlayerPrefs.HasKey("numberOfRewardedAdsPlayedToday"))
        {
            this._numberOfRewardedAdsPlayedToday = PlayerPrefs.GetInt("numberOfRewardedAdsPlayedToday");
        }
        if (PlayerPrefs.HasKey("numberOfAdsPlayedToday"))
        {
            this._numberOfAdsPlayedToday = PlayerPrefs.GetInt("numberOfAdsPlayedToday");
        }

        // A missing key gives MinValue, which is always earlier than now, so the first launch
        // resets the counters and sets a reset time.
        if (PlayerPrefsElite.HasKey("adResetTime"))
        {
            this._adResetTime = DateTime.Parse(PlayerPrefsElite.GetString("adResetTime"));
        }
        else
        {
            this._adResetTime = DateTime.MinValue;
        }

        //if it's a new day reset the count for ads played and reset time
        if(this._adResetTime < DateTime.Now)
        {
            this.numberOfRewardedAdsPlayedToday = 0;
            this.numberOfAdsPlayedToday = 0;
            this.adResetTime = DateTime.Now.AddDays(1);
        }

        if (PlayerPrefs.HasKey("nextAdAvailable"))
        {
            // adCallbackhandler saves this value as a Ticks string, so it is rebuilt with
            // long.Parse and the DateTime constructor. PersistantData.instance must already be set
            // when this runs.
            PersistantData.instance.nextAdAvailable = new DateTime(long.Parse(PlayerPrefs.GetString("nextAdAvailable")));
        }

		if (Advertisement.isSupported) { 
			if (!Advertisement.isInitialized)
			{
	        	// Uses the iOS id on iPhone players and the Android id on every other supported
	        	// platform.
	        	Advertisement.Initialize (Application.platform == RuntimePlatform.IPhonePlayer ? GAME_ID_IOS : GAME_ID_ANDROID);
			}
		} else {
			Debug.Log("Platform not supported for Unity Ads");
		}
    }

    #region playingAdvertisements
    /// <summary>
    /// The delay is in seconds, and because it uses WaitForSeconds it scales with Time.timeScale.
    /// </summary>
    public void showAd(float delay = 0)
    {
        StartCoroutine(this.showAddwithDelay(delay));
    }

    private IEnumerator showAddwithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        this.showAdInstant();
    }

    private void showAdInstant()
    {
        // The pacing rules are checked after the delay, so they reflect the state when the ad
        // would actually play.
        if(shouldShowAd())
        {
            SoundManager.Pause();
            this.isShowingAd = true;
            UnityEngine.Analytics.Analytics.CustomEvent("Ad Show");
            ShowOptions options = new ShowOptions
            {
                resultCallback = (ShowResult result) =>
                {
                    this.numberOfAdsPlayedToday++;
                    SoundManager.UnPause();
                    PersistantData.instance.lastAdShown = DateTime.Now;
                }
            };
            // A null placement plays the default placement.
            Advertisement.Show(null, options);
        }
        this.isShowingAd = false;
    }
    #endregion

    #region playingRewardedAdvertisement
    public void showRewardedAd()
    {
        // Only ad readiness is checked here. No daily limit or cooldown applies in this method.
        if (Advertisement.IsReady("rewardedVideo"))
        {
            SoundManager.Pause();
            this.isShowingAd = true;
            UnityEngine.Analytics.Analytics.CustomEvent("Rewarded Ad Show");
            ShowOptions options = new ShowOptions
            {
                resultCallback = adCallbackhandler
            };
            Advertisement.Show("rewardedVideo", options);
        }
        else
        { 
            UserNotificationManager.instance.showConfirmationDialog("Could not load any ads at this time, please try again later", "Close", "Star Engine");
        }
        this.isShowingAd = false;
    }

    void adCallbackhandler(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("Ad Finished. Rewarding player...");
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("amount", PersistantData.instance.rewardedVideoCreditAmount);
                // Raises the user's local credits field by the reward straight away, before the
                // server answers. onAddCreditsCallback then sets StoreInventory from the server's
                // result.
                ParseUser.CurrentUser["credits"] = ParseUser.CurrentUser.Get<int>("credits") + PersistantData.instance.rewardedVideoCreditAmount;
                TransactionManager.instance.addTransaction("addCredits", parameters, onAddCreditsCallback);
                break;
            case ShowResult.Skipped:
                Debug.Log("Ad Skipped");
                break;
            case ShowResult.Failed:
                Debug.Log("Ad failed");
                break;
        }

        // The cooldown is set after every result, including skips and failures. It is saved as
        // ticks so that Awake can restore it.
        PersistantData.instance.nextAdAvailable = DateTime.Now.AddSeconds(PersistantData.instance.rewardedAdCooldownTime);
        PlayerPrefs.SetString("nextAdAvailable", PersistantData.instance.nextAdAvailable.Ticks.ToString());
        ApplicationManager.instance.creditsWindow.refreshView();

        SoundManager.UnPause();
    }

    public bool isRewardedAdReady()
    {
        return Advertisement.IsReady("rewardedVideo");
    }

    /// <summary>
    /// The rewarded counter rises only after the server confirms the credits, so a failed
    /// transaction does not count toward the day.
    /// </summary>
    private void onAddCreditsCallback(int result, ParseException error)
    {
        if (error != null)
        {
            UserNotificationManager.instance.showConfirmationDialog("Ad Error: Server busy, try again later", "Close", "Star Engine");
        }
        else
        {
            this.numberOfRewardedAdsPlayedToday++;
            StoreInventory.SetCredits(result);
        }
    }
    #endregion

    #region Utility Functions
    private bool shouldShowAd()
    {
        // Every condition must hold. The user must not be a payer, an ad must be ready, and fewer
        // than maxAdsPerDay ads may have played today. More than numberOfGamesUntilFirstAd games
        // must have been played this session, and more than numberOfSessionsUntilFirstAd sessions
        // overall. The lifetime game count must be a multiple of adGameFrequency, and
        // adCooldownTime seconds must have passed since lastAdShown. With a frequency of 3, ads
        // can appear after lifetime games 3, 6 and 9 if the other checks pass.
        return !ApplicationManager.instance.isUserPayer() && Advertisement.IsReady() &&
                this.numberOfAdsPlayedToday < PersistantData.instance.maxAdsPerDay &&
                PersistantData.instance.numberOfGamesPlayedThisSession > PersistantData.instance.numberOfGamesUntilFirstAd &&
                (ApplicationManager.instance.numberOfGamesPlayedLifetime % PersistantData.instance.adGameFrequency == 0) &&
                ApplicationManager.instance.numberOfLifetimeSessions > PersistantData.instance.numberOfSessionsUntilFirstAd &&
                PersistantData.instance.lastAdShown.AddSeconds(PersistantData.instance.adCooldownTime) < DateTime.Now;
    }
    #endregion
}
