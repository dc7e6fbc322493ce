/*
 * Works as the app's central singleton. It builds the game's manager objects from the prefabs
 * assigned in the Inspector, keeps the lists of online games, offline games and map requests, and
 * runs account setup for the device with the Parse backend. Awake instantiates the prefabs, reuses
 * objects kept on PersistantData from earlier scenes, and quits when a stored minimum version is
 * higher than the app version. firstLoadStart fetches remote config and registers for push. On a
 * new device it chains checkDeviceIdInUse, checkUserNameAvailable, sign-up and setDeviceId before
 * games load. Offline games come from local .data files; online games and map requests come from
 * Parse queries whose callbacks are queued back onto the main thread through
 * SceneLoom.Loom.QueueOnMainThread.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Parse;
using Newtonsoft.Json;
using System.Threading.Tasks;
using UnityEngine.Advertisements;
using System.IO;
using System.Linq;
using System.Globalization;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;



/// <summary>
/// Meant to exist once: Awake keeps the first instance in the static instance property and destroys
/// the GameObject of any later one. Other code reaches the managers and game lists through that
/// property.
/// </summary>
public class ApplicationManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to run Awake. A later instance destroys itself and leaves
    /// this pointing at the first one.
    /// </summary>
    public static ApplicationManager instance { get; private set; }
    /// <summary>
    /// Assigned in Awake to a new GameObject that carries an EventSystem and a
    /// StandaloneInputModule, parented under this object.
    /// </summary>
    public GameObject eventSystem { get; set; }
    /// <summary>
    /// Assigned in Awake and Start only on the branch that creates the PersistantData object.
    /// onConfigLoad and checkForOnlineUpdates read persistantData rather than
    /// PersistantData.instance.
    /// </summary>
    public PersistantData persistantData { get; set; }

    /// <summary>
    /// Starting here, the fields hold prefab references set in the Inspector. Awake replaces most
    /// of them with the instantiated copies, so after Awake they point at live objects, not at the
    /// prefabs.
    /// </summary>
    public Initializer initializer;
    public RotateAroundObject cameraRig;
    public CardManager cardManager;
    public GameManager gameManager;
    public SoundManager soundManager;
    public UIManager uiManager;
    public FUD fud;
    public UserManager userManager;
    public SceneLoom.Loom sceneLoom;
    public TransactionManager transactionManager;
    public PlayerActionManager playerActionManager;
    public ParseInitializeBehaviour parseManager;
    public IAPService iapService;

    /// <summary>
    /// Filled from Parse queries in loadGames and updateOnlineGames. Each successful query clears
    /// the list and rebuilds it through addNewGame.
    /// </summary>
    public List<MapState> onlineGames { get; set; }
    /// <summary>
    /// Rebuilt from the local .data files on each loadGames call. addNewGame adds to it and
    /// removeGame removes from it.
    /// </summary>
    public List<MapState> offlineGames { get; set; }
    /// <summary>
    /// MapRequest objects whose ids are stored on the current user. A successful query replaces the
    /// whole list, and addMapRequest keeps one entry per ObjectId.
    /// </summary>
    public List<ParseObject> mapRequests { get; set; }

    /// <summary>
    /// Ids of the offline games, written one per line to currentGames.data by saveCurrentGamesList.
    /// loadGames uses this list as the default set of files to read, and addNewGame checks it
    /// before appending a game.
    /// </summary>
    List<string> currentGamesIds;

    public FastSwitch fastSwitch;


    /// <summary>
    /// Created in Awake from en-US with user overrides off, so its casing rules do not depend on
    /// the device locale.
    /// </summary>
    public TextInfo textInfo { get; private set; }

    public FighterManager fighterManager;

    public AdvertisementManager advertisementManager;
    public HUDFPS hudfps;

    public UserSettings userSettings;
    public LoadingScreen loadingScreen;

    public MarketWindow marketWindow;

    public ResourceManager resourceManager;

    public CreditsWindow creditsWindow;

    public UserNotificationManager userNotificationManager;

    public TutorialManager tutorialManager;

    /// <summary>
    /// A plain flag, not a thread lock. It is held while loadGames reads map files and while
    /// waitForWriteLock writes a file, and waitForWriteLock yields frame by frame until it is
    /// false. This works because every reader and writer here runs on the main thread.
    /// </summary>
    private bool writeMapStateMutex = false;

    /// <summary>
    /// Awake picks a random clip from this list, so the list needs at least one clip. Random.Range
    /// with int bounds excludes the upper bound, so the index runs from 0 to Count-1.
    /// </summary>
    public List<AudioClip> backGroundMusic;

    /// <summary>
    /// OneSignal user id, set when OneSignal reports its ids in IdsAvailable.
    /// </summary>
    public string pushId { get; private set; }
    /// <summary>
    /// Handlers registered by other code. When remote config enables overrideTouchToClick,
    /// onConfigLoad calls that method on each of them. The list is created in Awake before the
    /// singleton check, so duplicates create one too.
    /// </summary>
    public List<PointerEventHandler> pointerEventHandlers { get; set; }

    /// <summary>
    /// Set to true at the end of firstLoadStart. The first games query that completes in loadGames
    /// then offers a your-turn toast, and the no-argument path of localNotificationForPlayersTurn
    /// resets the flag.
    /// </summary>
    bool isFirstLevelLoad = false;

    /// <summary>
    /// Set only for a device without an account. It is sent to checkDeviceIdInUse and later to
    /// setDeviceId once sign-up succeeds.
    /// </summary>
    string deviceId;

    /// <summary>
    /// Becomes true when loadGames finishes its games query or finds nothing to query.
    /// updateOnlineGames returns early until then.
    /// </summary>
    bool gamesLoaded = false;

    /// <summary>
    /// The setter writes to PlayerPrefs on every assignment, so each change is saved at once. Awake
    /// reads the saved value straight into the backing field, which skips that write.
    /// </summary>
    public int numberOfGamesPlayedLifetime
    {
        get
        {
            return _numberOfGamesPlayedLifeTime;
        }

        set
        {
            _numberOfGamesPlayedLifeTime = value;
            PlayerPrefs.SetInt("numberOfGamesPlayedLifeTime", _numberOfGamesPlayedLifeTime);
        }
    }

    int _numberOfGamesPlayedLifeTime = 0;

    /// <summary>
    /// Read from PlayerPrefs in Awake; firstLoadStart re-reads it, adds one and writes it back on
    /// each call.
    /// </summary>
    public int numberOfLifetimeSessions { get; set; }

    /// <summary>
    /// Set by loadLevel. checkForLoadingComplete reads it so it does not hide the loading screen
    /// once a scene change has started.
    /// </summary>
    bool beganLoadingNewLevel = false;

    #region Initialization
    void Awake()
    {
        // Starts at 30 fps. setConfigDefaults sets 30 again, and onConfigLoad may replace it with
        // the remote targetFrameRate.
        Application.targetFrameRate = 30;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        pointerEventHandlers = new List<PointerEventHandler>();
        // Any instance other than the first destroys its whole GameObject. Unity defers Destroy to
        // the end of the frame, so the code after this if/else still runs for the duplicate.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;
            if (initializer != null)
            {
                // Each prefab is instantiated and the field is replaced by the copy. A missing
                // prefab is only logged, and setup goes on with the next manager.
                initializer = Instantiate(initializer);
                initializer.transform.parent = transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate initializer");
            }
            if (loadingScreen != null)
            {
                loadingScreen = Instantiate(loadingScreen);
            }
            else
            {
                Debug.Log("Error, Could not instantiate loadingScreen");
            }
            // persistantData is assigned only here, when a new PersistantData object is built. An
            // existing one from an earlier scene is reached through PersistantData.instance
            // instead.
            if(PersistantData.instance == null)
            {
                GameObject persistOBj = new GameObject("Persistant Data");
                persistOBj.AddComponent<PersistantData>();
                persistantData = persistOBj.GetComponent<PersistantData>();
            }
            onlineGames = new List<MapState>();
            offlineGames = new List<MapState>();
            mapRequests = new List<ParseObject>();
            currentGamesIds = new List<string>();
            // The camera rig is kept on PersistantData. A rig from an earlier scene is reused, and
            // a new one is instantiated and stored only when none is kept.
            if (PersistantData.instance != null && PersistantData.instance.cameraRig != null)
            {
                cameraRig = PersistantData.instance.cameraRig;
            }
            else if (cameraRig != null)
            {
                cameraRig = Instantiate(cameraRig);
                PersistantData.instance.cameraRig = cameraRig;
            }
            else
            {
                Debug.Log("Error, Could not instantiate rotateAroundObject");
            }

            if (cardManager != null)
            {
                cardManager = Instantiate(cardManager);
                cardManager.transform.parent = transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate cardManager");
            }

            if (gameManager != null)
            {
                gameManager = Instantiate(gameManager);
                // GameManager receives the rig chosen above, so this step has to come after the
                // camera rig step.
                gameManager.cameraRig = cameraRig;
                gameManager.transform.parent = transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate gameManager");
            }

            // SoundManager is created once and parented under PersistantData so it outlives scene
            // loads. On later loads only a new random track is started through the existing one.
            if (PersistantData.instance.soundManager == null)
            {
                if (soundManager != null)
                {
                    soundManager = Instantiate(soundManager);
                    soundManager.transform.parent = PersistantData.instance.transform;
                    PersistantData.instance.soundManager = soundManager;

                    SoundManager.Play(backGroundMusic[UnityEngine.Random.Range(0, backGroundMusic.Count)], true);
                }
                else
                {
                    Debug.Log("Error, Could not instantiate soundManager");
                }
            }
            else
            {
                int numSong = UnityEngine.Random.Range(0, backGroundMusic.Count);
                SoundManager.Play(backGroundMusic[numSong], true);
            }

            if (uiManager != null)
            {
                uiManager = Instantiate(uiManager);
                uiManager.transform.parent = transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate uiManager");
            }

            if (fud != null)
            {
                fud = Instantiate(fud);
                // Depends on the camera rig resolved earlier, because the new fud is handed to
                // cameraRig.fud.
                cameraRig.fud = fud;
                fud.transform.parent = transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate fud");
            }

            if (creditsWindow != null)
            {
                creditsWindow = Instantiate(creditsWindow);
                // Market items kept on PersistantData are passed to the new credits window. The
                // window starts hidden and is shown through setCredtisWindowVisibility.
                if (PersistantData.instance.marketItems != null)
                {
                    creditsWindow.marketItems = PersistantData.instance.marketItems;
                }
                creditsWindow.gameObject.SetActive(false);
            }
            else
            {
                Debug.Log("Error, Could not instantiate creditsWindow");
            }

            if (userManager != null)
            {
                userManager = Instantiate(userManager);
                // Parented under PersistantData rather than under this object, unlike most
                // managers here.
                userManager.transform.parent = PersistantData.instance.transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate userManager");
            }

            if (sceneLoom != null)
            {
                sceneLoom = Instantiate(sceneLoom);
                sceneLoom.transform.parent = transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate sceneLoom");
            }

            if (transactionManager != null)
            {
                transactionManager = Instantiate(transactionManager);
                transactionManager.transform.parent = transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate transactionManager");
            }

            if (playerActionManager != null)
            {
                playerActionManager = Instantiate(playerActionManager);
                playerActionManager.transform.parent = transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate playerActionManager");
            }

            GameObject eventObj = new GameObject("EventSystem");
            eventObj.AddComponent<EventSystem>();
            eventObj.AddComponent<StandaloneInputModule>();
            eventSystem = eventObj;
            eventSystem.transform.parent = transform;
            if (eventSystem == null)
            {
                Debug.Log("Error, Could not instantiate eventSystem");
            }

            // The Parse settings are written onto the prefab before Instantiate, so the copy
            // carries them. Debug builds and release builds get different server URLs. This runs
            // only when no Parse manager is kept on PersistantData yet.
            if (parseManager != null)
            {
                if (PersistantData.instance.parseManager == null)
                {
                    parseManager.applicationID = "YOUR_PARSE_APPLICATION_ID";
                    parseManager.dotnetKey = "YOUR_PARSE_DOTNET_KEY";
                    if (Debug.isDebugBuild)
                    {
                        parseManager.serverUrl = "https://game-stage.example/parse/1";
                    }
                    else
                    {
                        parseManager.serverUrl = "https://game.example/parse/1";
                    }
                    parseManager.useLocalServer = false;
                    parseManager = Instantiate(parseManager);
                    PersistantData.instance.parseManager = parseManager;
                    parseManager.transform.parent = PersistantData.instance.transform;
                }
            }
            else
            {
                Debug.Log("Error, Could not instantiate parseManager");
            }

            // Created only when none is kept, then parented under PersistantData so later scenes
            // reuse it.
            if (PersistantData.instance.iapService == null)
            {
                iapService = Instantiate(iapService);
                PersistantData.instance.iapService = iapService;
                iapService.transform.parent = PersistantData.instance.transform;
            }

            if (resourceManager != null)
            {
                resourceManager = Instantiate(resourceManager);
                resourceManager.transform.parent = transform;
                // Renamed to a fixed name, without the "(Clone)" suffix that Instantiate adds.
                resourceManager.name = "ResourceManager";
            }
            else
            {
                Debug.Log("Error, Could not instantiate resourceManager");
            }

            if (fastSwitch != null)
            {
                fastSwitch = Instantiate(fastSwitch);
            }
            else
            {
                Debug.Log("Error, Could not instantiate fastSwitch");
            }

            if (fighterManager != null)
            {
                fighterManager = Instantiate(fighterManager);
                fighterManager.transform.parent = transform;
            }
            else
            {
                Debug.Log("Error, Could not instantiate fighterManager");
            }

            if (userNotificationManager != null)
            {
                userNotificationManager = Instantiate(userNotificationManager);
            }
            else
            {
                Debug.Log("Error, Could not instantiate userNotificationManager");
            }

            if (tutorialManager != null)
            {
                tutorialManager = Instantiate(tutorialManager);
            }
            else
            {
                Debug.Log("Error, Could not instantiate tutorialManager");
            }
            // A market window kept from an earlier scene is reused. If it was left visible,
            // UIManager.toggleMenu(false) is called.
            if(PersistantData.instance != null && PersistantData.instance.marketWindow != null)
            {
                marketWindow = PersistantData.instance.marketWindow;
                if (marketWindow.visible == true)
                {
                    UIManager.instance.toggleMenu(false);
                }
            }
        }

        // From here on the code runs for every instance, including a duplicate that has just
        // queued its own destruction.
        textInfo = new CultureInfo("en-US", false).TextInfo;
        InitLandscapeSupport();
        if (PlayerPrefs.HasKey("numberOfGamesPlayedLifeTime"))
        {
            _numberOfGamesPlayedLifeTime = PlayerPrefs.GetInt("numberOfGamesPlayedLifeTime");
        }

        if (PlayerPrefs.HasKey("lifetimeSessions"))
        {
            numberOfLifetimeSessions = PlayerPrefs.GetInt("lifetimeSessions");
        }

        // Uses the minimumVersion and updateURL that an earlier onConfigLoad stored. An outdated
        // build opens the update URL and quits at start-up, before new config arrives. All three
        // keys must exist. System.Version needs at least a major.minor numeric string, or its
        // constructor throws.
        if (PlayerPrefs.HasKey("minimumVersion") && isVersionLowerThanMinimumVersion(Application.version, PlayerPrefs.GetString("minimumVersion")) && PlayerPrefs.HasKey("updateURL"))
        {
            Application.OpenURL(PlayerPrefs.GetString("updateURL"));
            Application.Quit();
        }
    }

    void Start()
    {
        // The same fallback as in Awake, repeated here so a PersistantData object exists before
        // the rest of Start.
        if(PersistantData.instance == null)
        {
            GameObject persistOBj = new GameObject("Persistant Data");
            persistOBj.AddComponent<PersistantData>();
            persistantData = persistOBj.GetComponent<PersistantData>();
        }
        if (LevelConfigManager.instance != null)
        {
            // Takes the skybox from the level config, when there is one, and puts it on the rig's
            // target camera, which must carry a Skybox component.
            cameraRig.targetCamera.GetComponent<Skybox>().material = LevelConfigManager.instance.skyBox;
        }

        if (LevelConfigManager.instance != null)
        {
            List<CameraTargetToTexture> camerasToTextures = LevelConfigManager.instance.cameraTargetsToTextures;
            if (camerasToTextures != null && camerasToTextures.Count > 0)
            {
                // The first target is the fallback, and every entry flagged defaultTarget
                // overwrites it, so the last flagged one wins. Example: with targets A, B
                // (default) and C (default), the rig ends on C.
                cameraRig.orbitTarget = camerasToTextures[0].cameraTarget;
                foreach (CameraTargetToTexture curTarget in camerasToTextures)
                {
                    if (curTarget.defaultTarget)
                    {
                        cameraRig.orbitTarget = curTarget.cameraTarget;
                    }
                }
            }
        }

        // Games load here only for a device that already has an account. A new device loads them
        // after account creation, in deviceIdCallback or addDeviceInfoCallback.
        if (!string.IsNullOrEmpty(KeyValueStorage.GetValue("userCreatedOnDevice")))
        {
            currentGamesIds = loadCurrentGamesList();
            loadGames();
            loadUserSettingsFromDisk();
        }

        // A fallback that hides the loading screen after 8 seconds, unless loadLevel has started a
        // scene change in the meantime.
        StartCoroutine(checkForLoadingComplete());

    }

    /// <summary>
    /// Push callback passed to OneSignal.Init. When the payload has a map key, its value is taken
    /// as a MapState id. That game is fetched and, on success, passed to loadOrDisplayToast on the
    /// main thread. Payloads without the key are ignored, and message and isActive are not used.
    /// </summary>
    private void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
        if(additionalData.ContainsKey("map") == true)
        {
            ParseQuery<MapState> mapStateQuery = new ParseQuery<MapState>();

            // Parse continuations run off the main thread, so Unity work is queued through
            // SceneLoom.Loom.QueueOnMainThread. Every Parse callback in this class follows this
            // pattern.
            mapStateQuery.GetAsync((string)additionalData["map"]).ContinueWith(t =>
            {
                SceneLoom.Loom.QueueOnMainThread(() =>
                {
                    ParseException mapStateLoadException = ParseObjectExtensions.handleErrors(t, "loadFromPush", true);
                    if (mapStateLoadException == null)
                    {
                        MapState loadedMapState = t.Result;
                        loadOrDisplayToast(loadedMapState);
                    }
                });
            });
        }
    }

    /// <summary>
    /// Each call counts one session and instantiates the market window. It sets config defaults,
    /// starts the config fetch and registers for push. On a device with no account it also starts
    /// account creation. setConfigDefaults uses marketWindow.profileWindow, so the market window
    /// step has to come before it.
    /// </summary>
    public void firstLoadStart()
    {
        // The flag is set after the starter grant, so firstLoadLifetime runs once per install, as
        // long as KeyValueStorage keeps its values.
        if (string.IsNullOrEmpty(KeyValueStorage.GetValue("firstLoadLifeTime")))
        {
            firstLoadLifetime();
            KeyValueStorage.SetValue("firstLoadLifeTime", "false");
        }

        // increment session counter after install
        numberOfLifetimeSessions = 0;
        // Example: a stored count of 4 becomes 5 and is written back. With no key the count starts
        // from 0 and becomes 1.
        if (PlayerPrefs.HasKey("lifetimeSessions"))
        {
            numberOfLifetimeSessions = PlayerPrefs.GetInt("lifetimeSessions");
        }

        numberOfLifetimeSessions++;

        PlayerPrefs.SetInt("lifetimeSessions", numberOfLifetimeSessions);

        if (marketWindow != null)
        {
            try
            {
                // The prefab reference is swapped for the instance, which is also kept on
                // PersistantData. If Instantiate throws, the error is logged and marketWindow
                // keeps its previous reference.
                marketWindow = Instantiate(marketWindow);
                PersistantData.instance.marketWindow = marketWindow;
            }
            catch (Exception e)
            {

                Debug.Log("Error, Could not instantiate marketWindow. " + e.ToString());
            }
        }

        clearBadgeNotifications();
        ParseAnalytics.TrackAppOpenedAsync();
        ResourceManager.instance.loadLocalDropRates();

        // Local defaults are applied first, so they hold until the config fetch returns and
        // onConfigLoad overwrites them.
        setConfigDefaults();

        // A failed fetch applies ParseConfig.CurrentConfig instead, which is the config the SDK
        // last cached, so settings still come from the most recent successful fetch. The loading
        // screen is hidden on both paths.
        ParseConfig.GetAsync().ContinueWith(task =>
        {
            SceneLoom.Loom.QueueOnMainThread(() =>
            {
                ParseException configException = ParseObjectExtensions.handleErrors(task, "getConfig", false);
                if (configException == null)
                {
                    onConfigLoad(task.Result);
                }
                else
                {
                    onConfigLoad(ParseConfig.CurrentConfig);
                }
                loadingScreen.gameObject.SetActive(false);
            });
        });

        if (Debug.isDebugBuild)
        {
            Analytics.CustomEvent("TestUser");
        }
        // A device with no account gets a device id and a 30-character password, both stored
        // first. Then checkDeviceIdInUse is queued, and deviceIdCallback continues the chain.
        if (string.IsNullOrEmpty(KeyValueStorage.GetValue("userCreatedOnDevice")))
        {
            deviceId = SystemInfo.deviceUniqueIdentifier;
            // An empty identifier, or one equal to this fixed value, is replaced by a random
            // 30-character id.
            if (string.IsNullOrEmpty(deviceId) || deviceId == "9774d56d682e549c")
            {
                deviceId = randomString(30);
            }

            String generatedPassword = randomString(30);
            // Stored before the account exists, because userNameCallBack reads the password back
            // for SignUpAsync.
            KeyValueStorage.SetValue("password", generatedPassword);

            Dictionary<string, object> deviceAvailableParams = new Dictionary<string, object>();

            deviceAvailableParams.Add("deviceId", deviceId);

            transactionManager.addTransaction("checkDeviceIdInUse", deviceAvailableParams, deviceIdCallback);
        }

        bool pushNotificationsEnabled = false;
        pushNotificationsEnabled = true;
        // HandleNotification becomes the push handler. IdsAvailable is called with the OneSignal
        // ids once they are known.
        OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification, pushNotificationsEnabled);

        OneSignal.GetIdsAvailable(IdsAvailable);

        // Marks the coming games load as the first in this session; see
        // localNotificationForPlayersTurn.
        isFirstLevelLoad = true;
    }

    /// <summary>
    /// Compares with System.Version, so each part is a number. For example, 1.10 is higher than
    /// 1.9, and 1.2 is lower than 1.2.1 because a missing part counts as lower. Equal versions
    /// return false.
    /// </summary>
    private bool isVersionLowerThanMinimumVersion(String versionString, string minimumVersionString)
    {
        Version newVersion = new Version(versionString);
        Version minimumVersion = new Version(minimumVersionString);

        return newVersion < minimumVersion;
    }

    /// <summary>
    /// Stores the push user id. While this object is active, it starts a coroutine that adds the id
    /// to the user once one is logged in. The polling coroutine starts only when pushToken is
    /// empty, so polling runs only for devices that received no push token.
    /// </summary>
    private void IdsAvailable(string userID, string pushToken)
    {
        pushId = userID;
        if (gameObject.activeSelf)
        {
            StartCoroutine(waitToAddId(userID));
            if (string.IsNullOrEmpty(pushToken))
            {
                StartCoroutine(checkForOnlineUpdates());
            }
        }
    }

    /// <summary>
    /// Checks once per frame until a Parse user and the kept Parse manager both exist, since the
    /// push id can arrive before login or sign-up completes.
    /// </summary>
    private IEnumerator waitToAddId(string id)
    {
        while (ParseUser.CurrentUser == null || (PersistantData.instance == null || PersistantData.instance.parseManager == null))
        {
            yield return null;
        }

        AddPushIdToUser(id);
    }

    /// <summary>
    /// Adds the id to the user's pushIds list locally with AddUniqueToList and sends it to the
    /// addPushId cloud function. An id already in the list causes no call. The cloud call's errors
    /// only go to handleErrors.
    /// </summary>
    public void AddPushIdToUser(string pushID)
    {
        if (ParseUser.CurrentUser != null && PersistantData.instance != null && PersistantData.instance.parseManager != null)
        {
            IList<string> pushIDs = null;
            // When the key is missing, an empty list is stored first, so the Contains check below
            // always has a list to search.
            if (ParseUser.CurrentUser.ContainsKey("pushIds"))
            {
                pushIDs = ParseUser.CurrentUser.Get<IList<string>>("pushIds");
            }
            else
            {
                pushIDs = new List<string>();
                ParseUser.CurrentUser["pushIds"] = pushIDs;
            }
            // Covers a pushIds entry that exists but holds null.
            if (pushIDs == null)
            {
                pushIDs = new List<string>();
                ParseUser.CurrentUser["pushIds"] = pushIDs;
            }
            if (pushIDs != null && !pushIDs.Contains(pushID))
            {
                ParseUser.CurrentUser.AddUniqueToList("pushIds", pushID);

                Dictionary<string, object> dictionary = new Dictionary<string, object>();

                // add the push Id to the user via cloud        
                dictionary.Add("pushId", pushID);

                var task = ParseCloud.CallFunctionAsync<ParseObject>("addPushId", dictionary);
                task.ContinueWith(t =>
                {
                    SceneLoom.Loom.QueueOnMainThread(() =>
                    {
                        ParseException error = ParseObjectExtensions.handleErrors(t, "addPushId", true);
                    });
                });
            }
        }
    }

    /// <summary>
    /// Handles the answer to checkDeviceIdInUse. A non-empty result is the username already linked
    /// to this device id: the device is marked as having an account, and games and settings load at
    /// once. An empty result starts the username search with a random 20-character name. On error
    /// nothing happens, and firstLoadStart tries again on the next launch because
    /// userCreatedOnDevice stays empty.
    /// </summary>
    void deviceIdCallback(string result, ParseException error)
    {
        if (error == null)
        {
            if (!string.IsNullOrEmpty(result))
            {
                // username already exists on this device
                KeyValueStorage.SetValue("username", result);
                KeyValueStorage.SetValue("userCreatedOnDevice", "true");

                currentGamesIds = loadCurrentGamesList();
                loadGames();

                loadUserSettingsFromDisk();
            }
            else
            {
                // no username for this device, generate one using randomString and then check if it is already assigned to a user
                string randomUsername = randomString(20);
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("potentialName", randomUsername);
                dictionary.Add("saveIfAvailable", false);
                transactionManager.addTransaction("checkUserNameAvailable", dictionary, userNameCallBack);
            }
        }
    }

    /// <summary>
    /// Retries with a new random name each time the server's error message is exactly "User name
    /// taken"; any other error ends the chain. On success the returned name is stored and an
    /// account is signed up with the stored password. setDeviceId then links deviceId to the
    /// account, and addDeviceInfoCallback handles the answer.
    /// </summary>
    void userNameCallBack(string result, ParseException error)
    {
        if (error != null)
        {
            if (error.Message == "User name taken")
            {
                // randomly generated name was already chosen
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("potentialName", randomString(20));
                dictionary.Add("saveIfAvailable", false);
                transactionManager.addTransaction("checkUserNameAvailable", dictionary, userNameCallBack);
            }
        }
        else
        {
            KeyValueStorage.SetValue("username", result);

            // user sign in
            ParseUser user = new ParseUser()
            {
                Username = result,
                Password = KeyValueStorage.GetValue("password"),
            };

            user.SignUpAsync().ContinueWith(task =>
            {
                SceneLoom.Loom.QueueOnMainThread(() =>
                {
                    // handleErrors returns null when the task succeeded, so setDeviceId is queued
                    // only after a successful sign-up.
                    ParseException alreadyExists = ParseObjectExtensions.handleErrors(task, "createUser", false);
                    if (alreadyExists == null)
                    {
                        //  assign their device id to their account
                        Dictionary<string, object> setDeviceIdParams = new Dictionary<string, object>();

                        setDeviceIdParams.Add("deviceId", deviceId);

                        transactionManager.addTransaction("setDeviceId", setDeviceIdParams, addDeviceInfoCallback, false);
                        ParseUser.CurrentUser.Username = result;
                    }
                });
            });
        }
    }

    /// <summary>
    /// Last step of account creation. userCreatedOnDevice is set only here, after setDeviceId
    /// succeeds, so a failure at any earlier step leaves the device treated as new on the next
    /// launch.
    /// </summary>
    void addDeviceInfoCallback(ParseException error, Dictionary<string, object> requestParameters)
    {
        if (error == null)
        {
            KeyValueStorage.SetValue("userCreatedOnDevice", "true");

            currentGamesIds = loadCurrentGamesList();
            loadGames();
            loadUserSettingsFromDisk();
        }
    }

    void clearBadgeNotifications()
    {

    }

    /// <summary>
    /// Starter grant, called once per install from firstLoadStart. It gives 50 credits, one of each
    /// listed item, campaign index 2 and the default ship choices, and sends an Install analytics
    /// event.
    /// </summary>
    void firstLoadLifetime()
    {
        StoreInventory.SetCredits(50);
        StoreInventory.GiveItem("Classic", 1);
        StoreInventory.GiveItem("EarthAndMoon", 1);
        StoreInventory.GiveItem("Solea", 1);
        StoreInventory.GiveItem("deepRoller_a", 1);
        StoreInventory.GiveItem("marlin_a", 1);
        StoreInventory.GiveItem("striker_b", 1);
        StoreInventory.GiveItem("wasp_b", 1);
        StoreInventory.GiveItem("mirageBomber_c", 1);
        StoreInventory.GiveItem("kingCobra_c", 1);

        PlayerPrefs.SetInt("AvailableCampaignIndex", 2);
        PlayerPrefs.SetString("userSmallShip", ProfileWindow.SMALL_SHIP_DEFAULT);
        PlayerPrefs.SetString("userMediumShip", ProfileWindow.MEDIUM_SHIP_DEFAULT);
        PlayerPrefs.SetString("userHeavyShip", ProfileWindow.HEAVY_SHIP_DEFAULT);
        PlayerPrefs.SetString("userFortress", ProfileWindow.FORTRESS_DEFAULT);
        Analytics.CustomEvent("Install");
    }

    /// <summary>
    /// Values used until remote config arrives. The limits here (5 games, 5 requests, 30 fps,
    /// features off) match the fallbacks onConfigLoad uses when a key is missing. marketWindow must
    /// already be instantiated with a profileWindow.
    /// </summary>
    void setConfigDefaults()
    {
        ProfileWindow.paidRecordResetEnabled = false;
        ProfileWindow.paidUserNameResetEnabled = false;
        Application.targetFrameRate = 30;
        PersistantData.instance.hiddenMessagesEnabled = false;
        PersistantData.instance.maxOfflineGames = 5;
        PersistantData.instance.maxOnlineGames = 5;
        PersistantData.instance.maxMapRequests = 5;

        marketWindow.profileWindow.setRestorePurchasesAvailable(false);

    }

    /// <summary>
    /// Applies remote config. TryGetValue gives the type's default for a missing key, so a local
    /// default other than that is assigned when the key is missing.
    /// </summary>
    void onConfigLoad(ParseConfig result)
    {
        string marketWindowmotd = string.Empty;
        result.TryGetValue<string>("messageOfTheDay", out marketWindowmotd);

        string minimumVersion = string.Empty;
        result.TryGetValue<string>("minimumVersion", out minimumVersion);

        string updateVersion = string.Empty;
        result.TryGetValue<string>("updateVersion", out updateVersion);

        string updateUrl = string.Empty;
        string ratingUrl = string.Empty;
        int reward = 0;
        // The rating url and rating reward go straight to persistantData, so missing keys store
        // null and 0. updateUrl is used later by both update dialogs.
        result.TryGetValue<string>("androidUpdateUrl", out updateUrl);
        result.TryGetValue<string>("androidRatingUrl", out ratingUrl);
        result.TryGetValue<int>("ratingRewardAndroid", out reward);

        persistantData.ratingUrl = ratingUrl;
        persistantData.ratingReward = reward;
        marketWindow.SetPriceOverrides();
        
        // Example: when minimumRatingForStore is absent, TryGetValue sets 0 and returns false, and
        // the branch puts back 4.
        int minimumRating = 4;
        if (!result.TryGetValue<int>("minimumRatingForStore", out minimumRating))
        {
            minimumRating = 4;
        }
        persistantData.minimumRatingForStore = minimumRating;  
             
        int numberOfSessionsBetweenRating = 5;
        if (!result.TryGetValue<int>("numberOfSesssionBetweenRating", out numberOfSessionsBetweenRating))
        {
            numberOfSessionsBetweenRating = 5;
        }
        persistantData.numberOfSesssionBetweenRating = numberOfSessionsBetweenRating;

        // A missing key stores 0. checkForOnlineUpdates reads this value after its first wait, and
        // 0 means it never polls.
        int gameRefreshTime = 0;
        result.TryGetValue<int>("gameRefreshTime", out gameRefreshTime);
        persistantData.gameRefreshTime = gameRefreshTime;

        bool freeEpisodes = false;
        result.TryGetValue<bool>("freeCampaignEpisodes", out freeEpisodes);
        persistantData.freeEpisodes = freeEpisodes;

        bool updateRequired = false;
        // minimumVersion and updateURL are saved so that Awake enforces the same limit on later
        // launches before config loads. Example: app 1.3 with minimum 1.4 shows a forced dialog
        // whose only button opens the url and quits.
        if (!string.IsNullOrEmpty(minimumVersion))
        {
            PlayerPrefs.SetString("minimumVersion", minimumVersion);
            PlayerPrefs.SetString("updateURL", updateUrl);
            if (isVersionLowerThanMinimumVersion(Application.version, minimumVersion))
            {
                updateRequired = true;
                UserNotificationManager.instance.showConfirmationDialog("Update required to continue playing", "Update", "Update Required", () =>
                {
                    Application.OpenURL(updateUrl);
                    Application.Quit();
                }, secondButtonText: string.Empty, forced: true);
            }
        }

        if (!string.IsNullOrEmpty(updateVersion))
        {
            string updateVersionMessage = string.Empty;
            result.TryGetValue<string>("updateMessage", out updateVersionMessage);

            // Stored as well, but Awake reads only minimumVersion, so this value never blocks
            // start-up.
            PlayerPrefs.SetString("updateVersion", updateVersion);
            PlayerPrefs.SetString("updateURL", updateUrl);
            // The optional update shows a dialog that does not block and does not quit, unless the
            // forced one is shown.
            if (!updateRequired && isVersionLowerThanMinimumVersion(Application.version, updateVersion))
            {
                // A fallback text for when the config gives an update version but no message.
                if (string.IsNullOrEmpty(updateVersionMessage))
                {
                    updateVersionMessage = "New update available!";
                }

                UserNotificationManager.instance.showConfirmationDialog(updateVersionMessage, "Update", "New Version Available!", () =>
                {                    
                    Application.OpenURL(updateUrl);
                }, secondButtonText: string.Empty, forced: false);
            }
        }


        // Replaced only when non-empty, so an absent message leaves the current one in place.
        if (!string.IsNullOrEmpty(marketWindowmotd))
        {
            marketWindow.messageOfTheDay = marketWindowmotd;
        }

        // The drop rates are replaced only when the key holds a dictionary. Otherwise the local
        // rates loaded in firstLoadStart stay in effect.
        Dictionary<string, object> resourceRates = null;
        result.TryGetValue<Dictionary<string, object>>("resourceDropRates", out resourceRates);
        if (resourceRates != null)
        {
            ResourceManager.instance.setResourceDropRates(resourceRates);
        }

        bool adsEnabled = false;
        result.TryGetValue<bool>("adsEnabled", out adsEnabled);
        // The ad manager is created and the ad limits are read only when ads are enabled. Each ad
        // number stores 0 when its key is absent. adsEnabled itself is stored on both paths, so a
        // false value turns ads off.
        if (adsEnabled)
        {
            if (advertisementManager != null)
            {
                advertisementManager = Instantiate(advertisementManager);
                advertisementManager.transform.parent = persistantData.transform;

                int creditAmount;
                result.TryGetValue<int>("rewardedVideoReward", out creditAmount);
                persistantData.rewardedVideoCreditAmount = creditAmount;

                int adLimit;
                result.TryGetValue<int>("dailyRewardedAdLimit", out adLimit);
                persistantData.rewardedAdDailyLimit = adLimit;

                int rewardedCooldown;
                result.TryGetValue<int>("rewardedVideoCoolDown", out rewardedCooldown);
                persistantData.rewardedAdCooldownTime = rewardedCooldown;

                int normalCooldown;
                result.TryGetValue<int>("adVideoCoolDown", out normalCooldown);
                persistantData.adCooldownTime = normalCooldown;

                int numberOfGamesUntilFirstAd;
                result.TryGetValue<int>("numberOfGamesUntilFirstAd", out numberOfGamesUntilFirstAd);
                persistantData.numberOfGamesUntilFirstAd = numberOfGamesUntilFirstAd;

                int numberOfSessionsUntilFirstAd;
                result.TryGetValue<int>("numberOfSessionsUntilFirstAd", out numberOfSessionsUntilFirstAd);
                persistantData.numberOfSessionsUntilFirstAd = numberOfSessionsUntilFirstAd;

                int gameFrequency;
                result.TryGetValue<int>("adGameFrequency", out gameFrequency);
                persistantData.adGameFrequency = gameFrequency;

                int maxAdsPerDay;
                result.TryGetValue<int>("maxAdsPerDay", out maxAdsPerDay);
                persistantData.maxAdsPerDay = maxAdsPerDay;
            }
            else
            {
                Debug.Log("Error, Could not instantiate advertisementManager");
            }
        }
        persistantData.adsEnabled = adsEnabled;

        bool paidRecordResetEnabled = false;
        result.TryGetValue<bool>("paidRecordResetEnabled", out paidRecordResetEnabled);
        // Both paid-reset switches are static fields on ProfileWindow, so they apply to every
        // profile window and store false when their key is absent.
        ProfileWindow.paidRecordResetEnabled = paidRecordResetEnabled;

        bool paidUserNameResetEnabled = false;
        result.TryGetValue<bool>("paidUserNameResetEnabled", out paidUserNameResetEnabled);
        ProfileWindow.paidUserNameResetEnabled = paidUserNameResetEnabled;

        int framerate = 30;
        if (!result.TryGetValue<int>("targetFrameRate", out framerate))
        {
            framerate = 30;
        }
        // Example: a targetFrameRate key of 60 gives 60 fps. An absent key keeps 30 through the
        // fallback branch.
        Application.targetFrameRate = framerate;

        bool showHidden = false;
        result.TryGetValue<bool>("hiddenMessagesEnabled", out showHidden);
        persistantData.hiddenMessagesEnabled = showHidden;

        int gameListSize = 5;
        if (!result.TryGetValue<int>("maxOfflineGames", out gameListSize))
        {
            gameListSize = 5;
        }
        // Offline games, online games and map requests each have their own limit, each falling
        // back to 5, the same as setConfigDefaults.
        persistantData.maxOfflineGames = gameListSize;

        int onlineGameListSize = 5;
        if (!result.TryGetValue<int>("maxOnlineGames", out onlineGameListSize))
        {
            onlineGameListSize = 5;
        }
        persistantData.maxOnlineGames = onlineGameListSize;

        int maxMapRequests = 5;
        if (!result.TryGetValue<int>("maxMapRequests", out maxMapRequests))
        {
            maxMapRequests = 5;
        }
        persistantData.maxMapRequests = maxMapRequests;

        bool overrideTouchToClick = false;
        result.TryGetValue<bool>("overrideTouchToClick", out overrideTouchToClick);
        persistantData.overrideTouchToClick = overrideTouchToClick;
        // Only a true value touches the handlers, by calling overrideTouchToClick on each
        // registered one. False only stores the flag and leaves the handlers as they are.
        if (overrideTouchToClick)
        {
            foreach (PointerEventHandler pointerEvent in pointerEventHandlers)
            {
                pointerEvent.overrideTouchToClick();
            }
        }

        bool showRestorePurchaseButton = false;
        result.TryGetValue<bool>("showRestorePurchases", out showRestorePurchaseButton);
        // The restore-purchases button follows the config and is hidden when the key is absent.
        marketWindow.profileWindow.setRestorePurchasesAvailable(showRestorePurchaseButton);
    }
    #endregion


    /// <summary>
    /// Rebuilds offlineGames from .data files for the given ids, defaulting to currentGamesIds,
    /// then brings the Parse user up to date and queries its map requests and current games. With
    /// no user, it logs in with the stored username and password; otherwise the user is reverted
    /// and fetched. On both paths the query results replace mapRequests and onlineGames.
    /// gamesLoaded is set when the games query completes or when there is nothing to query.
    /// </summary>
    public void loadGames(List<string> gameIds = null)
    {
        // Held while the files are read, so a pending waitForWriteLock cannot write in the middle
        // of this loop.
        writeMapStateMutex = true;
        if (gameIds == null)
        {
            gameIds = currentGamesIds;
        }
        offlineGames.Clear();
        foreach (string gameId in gameIds) //this is supposed to be the id of the map state played against the AI
        {
            // Files are named ObjectId plus .data in persistentDataPath, the same path
            // waitForWriteLock writes to. A listed id with no file is skipped.
            string filePath = Application.persistentDataPath + "/" + gameId + ".data";
            if (File.Exists(filePath))
            {
                StreamReader inputStream = new StreamReader(filePath);
                // Only the first line is read, so each saved state must be encoded on a single
                // line.
                string encodedString = inputStream.ReadLine();

                MapState localGame = new MapState();

                if (localGame != null && !string.IsNullOrEmpty(encodedString))
                {
                    localGame.deserialize(encodedString);

                    // Games marked online are not added from disk; online games come only from the
                    // server query.
                    if (!localGame.isOnlineGame)
                    {
                        foreach (MapState mapState in offlineGames)
                        {
                            if(mapState.ObjectId == localGame.ObjectId)
                            {
                                break;
                            }
                        }
                        offlineGames.Add(localGame);
                    }
                }
                inputStream.Close();
            }
        }
        writeMapStateMutex = false;

        if (ParseUser.CurrentUser == null)
        {   // wait for parse manager then login using custom username and pasword
            userManager.parseLogIn(KeyValueStorage.GetValue("username"), KeyValueStorage.GetValue("password"),
               () =>
               {
                   SceneLoom.Loom.QueueOnMainThread(() =>
                   {
                       UserManager.instance.updateInventory();
                       UserManager.instance.loggedInUserName = ParseUser.CurrentUser.Username;
                       FriendData userData = new FriendData(ParseUser.CurrentUser.Username, ParseUser.CurrentUser.ObjectId, string.Empty, string.Empty);
                       UIManager.instance.selectedFriends.Add(userData);

                       List<string> gameIDs = new List<string>();

                       if (ParseUser.CurrentUser.ContainsKey("mapRequests"))
                       {
                           IList<string> mapRequestIDs = ParseUser.CurrentUser.Get<IList<string>>("mapRequests");
                           if (mapRequestIDs != null)
                           {
                               // query for updated map states
                               ParseQuery<ParseObject> mapRequestQuery = ParseObject.GetQuery("MapRequest").WhereContainedIn("objectId", mapRequestIDs);

                               mapRequestQuery.FindAsync().ContinueWith(task =>
                               {
                                   SceneLoom.Loom.QueueOnMainThread(() =>
                                   {
                                       ParseException mapStateQueryError = ParseObjectExtensions.handleErrors(task, "loadMapRequests", false);
                                       if (mapStateQueryError == null)
                                       {
                                           // The list is cleared only after a successful query, so
                                           // a failed query keeps the previous requests.
                                           mapRequests.Clear();

                                           List<ParseObject> retrievedRequest = new List<ParseObject>(task.Result);
                                           foreach (ParseObject curMapRequest in retrievedRequest)
                                           {
                                               mapRequests.Add(curMapRequest);
                                           }
                                           sortGames();
                                       }
                                   });
                               });
                           }
                       }

                       if (ParseUser.CurrentUser.ContainsKey("currentGames"))
                       {
                           IList<string> mapStateIDs = ParseUser.CurrentUser.Get<IList<string>>("currentGames");
                           // Null or empty currentGames marks loading as done right away, since no
                           // query result is needed to set it.
                           if (mapStateIDs == null || mapStateIDs.Count < 1)
                           { // new user with no saves
                               gamesLoaded = true;
                           }
                           if (mapStateIDs != null)
                           {
                               // query for updated map states
                               ParseQuery<MapState> mapStateQuery = new ParseQuery<MapState>().WhereContainedIn("objectId", mapStateIDs);

                               mapStateQuery.FindAsync().ContinueWith(task =>
                               {
                                   SceneLoom.Loom.QueueOnMainThread(() =>
                                   {
                                       ParseException mapStateQueryError = task.handleErrors("loadGames", false);
                                       if (mapStateQueryError == null)
                                       {
                                           // clear the local list and insert the new mapStates from the query
                                           onlineGames.Clear();

                                           List<MapState> retrievedStates = new List<MapState>(task.Result);
                                           foreach (MapState curMapState in retrievedStates)
                                           {
                                               addNewGame(curMapState);
                                           }
                                           // Only for the first load after firstLoadStart: offers
                                           // a toast for the most recently updated game where the
                                           // user is to move.
                                           if (isFirstLevelLoad)
                                           {
                                               localNotificationForPlayersTurn();
                                           }
                                           sortGames();
                                           gamesLoaded = true;
                                       }
                                   });
                               });
                           }
                       }
                       else
                       {
                           gamesLoaded = true;
                       }

                       if (!string.IsNullOrEmpty(UserManager.instance.loggedInUserName))
                       {
                           // fbName gets the username when the key is missing, and the user is
                           // saved only if this or any other change made it dirty.
                           if (!ParseUser.CurrentUser.ContainsKey("fbName"))
                           {
                               ParseUser.CurrentUser.Add("fbName", UserManager.instance.loggedInUserName);
                           }
                       }

                       if (ParseUser.CurrentUser.IsDirty)
                       {
                           ParseUser.CurrentUser.SaveAsync();
                       }
                   });
               });
        }
        else
        {
            // Revert drops unsaved local changes to the user before FetchAsync, so the fetched
            // server values are not mixed with them.
            ParseUser.CurrentUser.Revert();
            ParseUser.CurrentUser.FetchAsync().ContinueWith(t =>
            {
                SceneLoom.Loom.QueueOnMainThread(() =>
                {
                    // A failed or cancelled fetch returns without touching the lists or
                    // gamesLoaded, so updateOnlineGames stays off until a later load succeeds.
                    if (t.IsCanceled || t.IsFaulted)
                    {
                        return;
                    }
                    UserManager.instance.updateInventory();
                    UserManager.instance.loggedInUserName = ParseUser.CurrentUser.Username;
                    FriendData userData = new FriendData(ParseUser.CurrentUser.Username, ParseUser.CurrentUser.ObjectId, string.Empty, string.Empty);
                    UIManager.instance.selectedFriends.Add(userData);
                    List<string> gameIDs = new List<string>();

                    if (ParseUser.CurrentUser.ContainsKey("mapRequests"))
                    {
                        IList<string> mapRequestIDs = ParseUser.CurrentUser.Get<IList<string>>("mapRequests");
                        if (mapRequestIDs != null)
                        {
                            // query for updated map states
                            ParseQuery<ParseObject> mapRequestQuery = ParseObject.GetQuery("MapRequest").WhereContainedIn("objectId", mapRequestIDs);

                            mapRequestQuery.FindAsync().ContinueWith(task =>
                            {
                                SceneLoom.Loom.QueueOnMainThread(() =>
                                {
                                    ParseException mapStateQueryError = ParseObjectExtensions.handleErrors(task, "loadMapRequests", false);
                                    if (mapStateQueryError == null)
                                    {
                                        mapRequests.Clear();

                                        List<ParseObject> retrievedRequest = new List<ParseObject>(task.Result);
                                        foreach (ParseObject curMapRequest in retrievedRequest)
                                        {
                                            mapRequests.Add(curMapRequest);
                                        }
                                        sortGames();
                                    }
                                });
                            });
                        }
                    }

                    if (ParseUser.CurrentUser.ContainsKey("currentGames"))
                    {
                        IList<string> mapStateIDs = ParseUser.CurrentUser.Get<IList<string>>("currentGames");
                        if (mapStateIDs == null || mapStateIDs.Count < 1)
                        { // new user with no saves
                            gamesLoaded = true;
                        }
                        if (mapStateIDs != null)
                        {
                            // query for updated map states
                            ParseQuery<MapState> mapStateQuery = new ParseQuery<MapState>().WhereContainedIn("objectId", mapStateIDs);

                            if (mapStateQuery != null)
                            {
                                mapStateQuery.FindAsync().ContinueWith(task =>
                                {
                                    SceneLoom.Loom.QueueOnMainThread(() =>
                                    {
                                        ParseException mapStateQueryError = task.handleErrors("loadGames", false);
                                        if (mapStateQueryError == null)
                                        {
                                            // clear the local list and insert the new mapStates from the query
                                            onlineGames.Clear();

                                            List<MapState> retrievedStates = new List<MapState>(task.Result);
                                            foreach (MapState curMapState in retrievedStates)
                                            {
                                                addNewGame(curMapState);
                                            }
                                            if (isFirstLevelLoad)
                                            {
                                                localNotificationForPlayersTurn();
                                            }
                                            sortGames();
                                            gamesLoaded = true;
                                        }
                                    });
                                });
                            }
                        }
                    }
                    else
                    {
                        gamesLoaded = true;
                    }
                });
            });
        }
    }

    /// <summary>
    /// Fetches the user again, queries its map requests and current games again, and passes each
    /// game that is new, or whose UpdatedAt changed since the last list, to
    /// localNotificationForPlayersTurn. It is called from the polling coroutine and on resume. It
    /// does nothing before the first load has finished, and it skips one call after the
    /// pausedByFacebookLogin flag was set, clearing that flag.
    /// </summary>
    private void updateOnlineGames()
    {
        if (!gamesLoaded)
            return;
        if (PersistantData.instance.pausedByFacebookLogin == true)
        {
            PersistantData.instance.pausedByFacebookLogin = false;
            return;
        }

        if (ParseUser.CurrentUser != null)
        {
            ParseUser.CurrentUser.FetchAsync().ContinueWith(t =>
            {
                SceneLoom.Loom.QueueOnMainThread(() =>
                {
                    if (UserManager.instance != null)
                    {
                        UserManager.instance.updateInventory();
                        UserManager.instance.loggedInUserName = ParseUser.CurrentUser.Username;
                    }

                    FriendData userData = new FriendData(ParseUser.CurrentUser.Username, ParseUser.CurrentUser.ObjectId, string.Empty, string.Empty);
                    UIManager.instance.selectedFriends.Add(userData);
                    List<string> gameIDs = new List<string>();

                    if (ParseUser.CurrentUser.ContainsKey("mapRequests"))
                    {
                        IList<string> mapRequestIDs = ParseUser.CurrentUser.Get<IList<string>>("mapRequests");
                        if (mapRequestIDs != null)
                        {
                            // query for updated map states
                            ParseQuery<ParseObject> mapRequestQuery = ParseObject.GetQuery("MapRequest").WhereContainedIn("objectId", mapRequestIDs);

                            mapRequestQuery.FindAsync().ContinueWith(task =>
                            {
                                SceneLoom.Loom.QueueOnMainThread(() =>
                                {
                                    ParseException mapStateQueryError = ParseObjectExtensions.handleErrors(task, "loadMapRequests", false);
                                    if (mapStateQueryError == null)
                                    {
                                        mapRequests.Clear();

                                        List<ParseObject> retrievedRequest = new List<ParseObject>(task.Result);
                                        foreach (ParseObject curMapRequest in retrievedRequest)
                                        {
                                            mapRequests.Add(curMapRequest);
                                        }
                                        sortGames();
                                    }
                                });
                            });
                        }
                    }

                    if (ParseUser.CurrentUser.ContainsKey("currentGames"))
                    {
                        IList<string> mapStateIDs = ParseUser.CurrentUser.Get<IList<string>>("currentGames");
                        if (mapStateIDs != null)
                        {
                            // query for updated map states
                            ParseQuery<MapState> mapStateQuery = new ParseQuery<MapState>().WhereContainedIn("objectId", mapStateIDs);

                            mapStateQuery.FindAsync().ContinueWith(task =>
                           {
                               SceneLoom.Loom.QueueOnMainThread(() =>
                               {
                                   ParseException mapStateQueryError = task.handleErrors("loadGames", false);
                                   if (mapStateQueryError == null)
                                   {
                                       List<MapState> retrievedStates = new List<MapState>(task.Result);
                                       // A copy of the old list is kept so each retrieved game can
                                       // be compared with its earlier entry after onlineGames is
                                       // cleared. Example: the old list holds X updated at t1, and
                                       // the query returns X updated at t2 plus a new game Y, so
                                       // both X and Y are checked. An X with an unchanged
                                       // UpdatedAt would not be checked.
                                       List<MapState> oldOnlineGames = new List<MapState>(onlineGames);
                                       onlineGames.Clear();
                                       foreach (MapState curMapState in retrievedStates)
                                       {
                                           addNewGame(curMapState);
                                           bool gameIsNew = true;
                                           foreach (MapState oldMapState in oldOnlineGames)
                                            {
                                                if (curMapState.ObjectId == oldMapState.ObjectId)
                                                {
                                                    gameIsNew = false;
                                                    if (curMapState.UpdatedAt != oldMapState.UpdatedAt)
                                                    {
                                                        localNotificationForPlayersTurn(curMapState);
                                                    }
                                                }
                                            }
                                            if (gameIsNew)
                                            {
                                                localNotificationForPlayersTurn(curMapState);
                                            }
                                        }

                                       sortGames();
                                   }
                               });
                           });
                        }
                    }
                });
            });
        }
    }

    /// <summary>
    /// With a game passed in, that game goes to loadOrDisplayToast when the current user is the one
    /// to move. Without one, onlineGames is sorted by UpdatedAt, newest first. A toast is offered
    /// for the first non-expired game where the user is to move, and isFirstLevelLoad is cleared.
    /// Both paths skip a game the user did not create that is still at round 0 with player 0 to
    /// move.
    /// </summary>
    void localNotificationForPlayersTurn(MapState mapStateToCheck = null)
    {
        if (mapStateToCheck != null)
        {
            // On this path playersTurn must be a valid index into players, and a logged-in user
            // must exist.
            if (mapStateToCheck.players[mapStateToCheck.playersTurn].userId == ParseUser.CurrentUser.ObjectId) 
            {
                if (mapStateToCheck.Get<string>("createdBy") != ParseUser.CurrentUser.ObjectId && mapStateToCheck.round == 0 && mapStateToCheck.playersTurn == 0)
                {
                    return;
                }
                loadOrDisplayToast(mapStateToCheck);
            }
        }
        else
        {
            if (onlineGames != null)
            {
                // The comparer swaps p1 and p2 to get newest first, and every online game needs an
                // UpdatedAt here. sortGames later reorders the list by expiry.
                onlineGames.Sort((p1, p2) => p2.UpdatedAt.Value.CompareTo(p1.UpdatedAt.Value));
                foreach (MapState mapState in onlineGames)
                {
                    if (mapState.players != null && mapState.playersTurn >= 0 && mapState.playersTurn < mapState.players.Count && mapState.players[mapState.playersTurn].userId == ParseUser.CurrentUser.ObjectId)
                    {
                        if (mapState.Get<string>("createdBy") != ParseUser.CurrentUser.ObjectId && mapState.round == 0 && mapState.playersTurn == 0)
                        {// skip this game
                            continue;
                        }

                        if (mapState.isExpired)
                        {
                            continue;
                        }

                    // LOAD THE GAME
                        UserNotificationManager.instance.showToast(
                            mapState.notificationDescription,
                            "Tap to load game",
                            5.0f,
                            a =>
                            {
                                GameManager.instance.loadGame(mapState, true);
                            });
                        // Stops after the first match, so each call offers at most one toast.
                        break;
                    }
                }
            }
            isFirstLevelLoad = false;
        }
    }

    /// <summary>
    /// Orders both lists by timeToExpire, soonest first. The lists are sorted in place.
    /// </summary>
    void sortGames()
    {
        // sort games
        if (onlineGames != null)
        {
            // Example: games that expire in 30, 5 and 12 units come out in the order 5, 12, 30.
            onlineGames.Sort((p1, p2) => p1.timeToExpire.CompareTo(p2.timeToExpire));
        }

        if (offlineGames != null)
        {
            offlineGames.Sort((p1, p2) => p1.timeToExpire.CompareTo(p2.timeToExpire));
        }
    }

    /// <summary>
    /// Expired games are ignored. The game is merged in with addNewGame. If it is the game now
    /// open, by id or because its sourceMapState names the open game, and its UpdatedAt differs, it
    /// is loaded straight away with a toast sound. Otherwise the open game is saved first, and a
    /// five-second toast offers to load this one.
    /// </summary>
    void loadOrDisplayToast(MapState mapState)
    {
        if (mapState.isExpired)
        {
            return;
        }

        instance.addNewGame(mapState);

        if (GameManager.instance != null && GameManager.instance.currentMapState != null)
        {
            if (GameManager.instance.currentMapState.ObjectId == mapState.ObjectId || (mapState.ContainsKey("sourceMapState") && GameManager.instance.currentMapState.ObjectId == mapState.Get<string>("sourceMapState")))
            {
                DateTime? oldDate = GameManager.instance.currentMapState.UpdatedAt;
                DateTime? newDate = mapState.UpdatedAt;

                // Null dates are handled: two nulls count as equal, and a null against a value
                // counts as a change, even when that value is DateTime.MinValue.
                if (oldDate.GetValueOrDefault() != newDate.GetValueOrDefault() || (oldDate.HasValue != newDate.HasValue))
                {
                    GameManager.instance.loadGame(mapState, true);
                    SoundManager.PlaySFX("toast");
                    return;
                }
            }
        }

        if (instance != null)
        {
            instance.saveCurrentMapState();
        }

        UserNotificationManager.instance.showToast(
            mapState.notificationDescription,
            "Tap to load game",
            5.0f,
            a =>
            {
                GameManager.instance.loadGame(mapState, true);
            });

    }

    /// <summary>
    /// Merges one game into the lists by ObjectId. An online entry whose id equals the new game's
    /// sourceMapState is dropped as outdated. An id already in either list is overwritten in place,
    /// and an unknown game is appended. Only offline games have their id added to currentGamesIds,
    /// which is then written to disk.
    /// </summary>
    public void addNewGame(MapState newGame)
    {
        bool gameAlreadyExists = false;
        MapState outDatedMapState = null;
        foreach (MapState mapState in onlineGames)
        {
            if (mapState.ObjectId == newGame.ObjectId)
            {
                gameAlreadyExists = true;
            }
            if (newGame.ContainsKey("sourceMapState") && !string.IsNullOrEmpty(newGame.Get<string>("sourceMapState")) && mapState.ObjectId == newGame.Get<string>("sourceMapState"))
            {
                outDatedMapState = mapState;
            }
        }

        // Removed after the loop, because removing from a list inside a foreach over it would
        // throw.
        if (outDatedMapState != null)
        {
            onlineGames.Remove(outDatedMapState);
        }

        foreach (MapState mapState in offlineGames)
        {
            if (mapState.ObjectId == newGame.ObjectId)
            {
                gameAlreadyExists = true;
            }
        }

        // Three cases. A new id found nowhere is appended, and the id list is saved. An id already
        // in a list has its entries replaced in the list that matches isOnlineGame. An id that is
        // in currentGamesIds but in neither list, such as one whose file was missing during
        // loadGames, is appended without saving.
        if (!currentGamesIds.Contains(newGame.ObjectId) && !gameAlreadyExists)
        {
            if (newGame.isOnlineGame)
            {
                onlineGames.Add(newGame);
            }
            else
            {
                currentGamesIds.Add(newGame.ObjectId);
                offlineGames.Add(newGame);
            }
            saveCurrentGamesList();
        }
        else if (gameAlreadyExists)
        {
            if (newGame.isOnlineGame)
            {
                for (int i = 0; i < onlineGames.Count; i++)
                {
                    if (newGame.ObjectId == onlineGames[i].ObjectId)
                    {
                        onlineGames[i] = newGame;
                    }
                }
            }
            else
            {
                for (int i = 0; i < offlineGames.Count; i++)
                {
                    if (newGame.ObjectId == offlineGames[i].ObjectId)
                    {
                        offlineGames[i] = newGame;
                    }
                }
            }
        }
        else if (newGame.isOnlineGame)
        {
            onlineGames.Add(newGame);
        }
        else
        {
            offlineGames.Add(newGame);
        }
    }

    /// <summary>
    /// Removes every local trace of a game: the player actions stored under its id in PlayerPrefs,
    /// its id in currentGamesIds, its file on disk, and its entries in both lists.
    /// currentGames.data is then rewritten. If it is the open game and not in postGame mode, the
    /// game is torn down.
    /// </summary>
    public void removeGame(MapState mapState)
    {
        if (PlayerPrefs.HasKey(mapState.ObjectId))
        {
            PlayerPrefs.DeleteKey(mapState.ObjectId);
        }
        currentGamesIds.Remove(mapState.ObjectId);
        mapState.removeFileFromDisk();
        int foundIndex = -1;
        // Keeps the last matching index and calls RemoveAt once, so one entry per list is removed
        // per call.
        for (int i = 0; i < onlineGames.Count; i++)
        {
            if (mapState.ObjectId == onlineGames[i].ObjectId)
            {
                foundIndex = i;
            }
        }
        if (foundIndex >= 0)
        {
            onlineGames.RemoveAt(foundIndex);
        }

        foundIndex = -1;
        for (int i = 0; i < offlineGames.Count; i++)
        {
            if (mapState.ObjectId == offlineGames[i].ObjectId)
            {
                foundIndex = i;
            }
        }
        if (foundIndex >= 0)
        {
            offlineGames.RemoveAt(foundIndex);
        }
        saveCurrentGamesList();

        if (GameManager.instance.currentMapState != null && GameManager.instance.currentMapState.ObjectId == mapState.ObjectId && GameManager.instance.currentMode != GameMode.postGame)
        {
            GameManager.instance.tearDownGame();
        }
    }

    /// <summary>
    /// Appends only when no request with the same ObjectId is already in the list.
    /// </summary>
    public void addMapRequest(ParseObject mapRequest)
    {
        bool alreadyExists = false;
        foreach (ParseObject request in mapRequests)
        {
            if (request.ObjectId == mapRequest.ObjectId)
            {
                alreadyExists = true;
            }
        }
        if (!alreadyExists)
        {
            mapRequests.Add(mapRequest);
        }
    }

    public void removeMapRequest(ParseObject mapRequest)
    {
        mapRequests.Remove(mapRequest);
    }

    /// <summary>
    /// Queues playerForfeit and removes the game locally at once, without waiting for the server
    /// answer. forfeits is incremented only after round 0, and the increment stays local until the
    /// user is next saved.
    /// </summary>
    public void forfeitGame(MapState mapState)
    {
        Dictionary<string, object> forfeitParams = new Dictionary<string, object>();
        forfeitParams.Add("mapStateId", mapState.ObjectId);

        TransactionManager.instance.addTransaction("playerForfeit", forfeitParams, forfeitCallback);
        removeGame(mapState);
        if (mapState.round > 0)
        {
            ParseUser.CurrentUser.Increment("forfeits");            
        }
    }

    void forfeitCallback(ParseObject result, ParseException error)
    {
        if (error != null)
        {
        }
    }

    /// <summary>
    /// Queues leaveMapRequest, adding removeRequest only when asked, and drops the request from the
    /// local list right away.
    /// </summary>
    public void leaveMapRequest(ParseObject mapRequest, bool deleteMapRequestFromServer = false)
    {
        // call server and remove 
        Dictionary<string, object> dictionary = new Dictionary<string, object>();

        dictionary.Add("mapRequestId", mapRequest.ObjectId);
        if (deleteMapRequestFromServer == true)
        {
            dictionary.Add("removeRequest", true);
        }

        TransactionManager.instance.addTransaction("leaveMapRequest", dictionary, leaveMapRequestCallback);
        removeMapRequest(mapRequest);
    }

    void leaveMapRequestCallback(ParseObject result, ParseException error)
    {
        if (error != null)
        {
        }
    }

    /// <summary>
    /// Rewrites currentGames.data from scratch with one id per line. Duplicates are removed first,
    /// and the field is replaced by the deduplicated list.
    /// </summary>
    void saveCurrentGamesList()
    {
        string filePath = Application.persistentDataPath + "/currentGames.data";

        StreamWriter outputStream = File.CreateText(filePath);

        currentGamesIds = currentGamesIds.Distinct().ToList();
        foreach (string mapStateID in currentGamesIds)
        {
            outputStream.WriteLine(mapStateID);
        }
        outputStream.Close();
    }

    /// <summary>
    /// Reads the ids back in file order. A missing file gives an empty list, and each line is taken
    /// exactly as written.
    /// </summary>
    List<string> loadCurrentGamesList()
    {
        List<string> gameIds = new List<string>();
        string filePath = Application.persistentDataPath + "/currentGames.data";

        if (File.Exists(filePath))
        {
            StreamReader inputStream = new StreamReader(filePath);
            string gameId = inputStream.ReadLine();

            while (gameId != null)
            {
                gameIds.Add(gameId);
                gameId = inputStream.ReadLine();
            }

            inputStream.Close();
        }
        return gameIds;
    }

    /// <summary>
    /// Clears the open game and stops GameManager's coroutines. It then forces a garbage
    /// collection, shows the loading screen, and changes scene through loadLevelEnumerator.
    /// Application.LoadLevel is called directly only when instance is null.
    /// </summary>
    public void loadLevel(string levelName)
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.currentMapState = null;
            GameManager.instance.StopAllCoroutines();
        }
        System.GC.Collect();
        if (loadingScreen != null)
        {
            loadingScreen.gameObject.SetActive(true);
        }

        beganLoadingNewLevel = true;
        if (instance != null)
        {
            StartCoroutine(loadLevelEnumerator(levelName));
        }
        else
        {
            Application.LoadLevel(levelName);
        }
    }

    /// <summary>
    /// Closes a visible market menu and deletes the players, waits one frame, then stops the music.
    /// It waits another 1.25 seconds before loading, so these steps finish before the scene
    /// changes.
    /// </summary>
    private IEnumerator loadLevelEnumerator(string levelName)
    {
        if (UIManager.instance != null && marketWindow != null && marketWindow.visible)
        {
            UIManager.instance.toggleMenu(false);
        }

        if (GameManager.instance != null)
        {
            GameManager.instance.deletePlayers();
        }

        yield return null;

        if (SoundManager.Instance != null)
        {
            SoundManager.StopMusic();
        }
        
        yield return new WaitForSeconds(1.25f);
        Application.LoadLevel(levelName);
    }

    /// <summary>
    /// For an online game, only the queued player actions are kept, as JSON in PlayerPrefs under
    /// the game id, and only while no actions are executing; removeGame deletes that key. For an
    /// offline game, reinforcement is cancelled, the map state is refreshed from TerritoryManager,
    /// and the state is written to its file.
    /// </summary>
    public void saveCurrentMapState()
    {
        if (GameManager.instance != null && TerritoryManager.instance != null && GameManager.instance.currentMapState != null)
        {
            if (GameManager.instance.currentMapState.isOnlineGame)
            {
                if (!GameManager.instance.executingPlayerActions && playerActionManager.playerActions != null && playerActionManager.playerActions.Count > 0)
                {
                    PlayerPrefs.SetString(GameManager.instance.currentMapState.ObjectId, JsonConvert.SerializeObject(playerActionManager.playerActions));
                }
            }
            else
            {
                CardManager.instance.cancelReinforce();

                TerritoryManager.instance.updateMapState(GameManager.instance.currentMapState);
                
                // When the open game is a campaign game, removeGame is called for the other
                // campaign games in offlineGames before the save.
                if(GameManager.instance.currentMapState.isCampaignGame)
                {
                    for (int i = 0; i < offlineGames.Count; i++)
                    {
                        if (offlineGames[i].isCampaignGame && offlineGames[i].ObjectId != GameManager.instance.currentMapState.ObjectId)
                        {
                            removeGame(offlineGames[i]);
                        }
                    }
                }
                GameManager.instance.currentMapState.saveToFile();
            }
        }
    }

    /// <summary>
    /// True as soon as any offline game is a campaign game.
    /// </summary>
    public bool campaignSaveExists()
    {
        bool exists = false;

        for(int i = 0; i < offlineGames.Count; i++)
        {
            if(offlineGames[i].isCampaignGame)
            {
                exists = true;
                break;
            }
        }
        return exists;
    }

    /// <summary>
    /// Stored as JSON in PlayerPrefs under userSettings, the key loadUserSettingsFromDisk reads.
    /// </summary>
    public void saveUserSettingsToDisk()
    {
        string settings = JsonConvert.SerializeObject(userSettings);
        PlayerPrefs.SetString("userSettings", settings);
    }

    /// <summary>
    /// A missing key gives an empty string, and a null result falls back to a new UserSettings. The
    /// rotation speed is applied to the camera rig at once, so cameraRig must exist.
    /// </summary>
    public void loadUserSettingsFromDisk()
    {
        string settings = PlayerPrefs.GetString("userSettings");

        userSettings = JsonConvert.DeserializeObject<UserSettings>(settings);
        if (userSettings == null)
        {
            userSettings = new UserSettings();
        }

        cameraRig.rotationSpeedCorrection = userSettings.rotationSpeed;
    }

    /// <summary>
    /// Writing in a coroutine lets the call return at once while the write waits for
    /// writeMapStateMutex.
    /// </summary>
    public void saveParseObjectToFile(ParseObject parseObject)
    {
        StartCoroutine(waitForWriteLock(parseObject));
    }

    /// <summary>
    /// Waits until loadGames or an earlier write has cleared writeMapStateMutex, then serializes
    /// the object and writes it to a file named after its ObjectId. An object without an ObjectId
    /// gets a random 10-character id that no listed game uses, and the loop draws again on a clash.
    /// </summary>
    private IEnumerator waitForWriteLock(ParseObject parseObject)
    {
        while (writeMapStateMutex == true)
        {
            yield return null;
        }

        writeMapStateMutex = true;

        string encodedString = serialize(parseObject);

        // find a unique id for the parseObject
        if (string.IsNullOrEmpty(parseObject.ObjectId))
        {
            string possibleId = string.Empty;
            bool idAlreadyExists = true;
            while (idAlreadyExists == true)
            {
                idAlreadyExists = false; //just to go through once
                possibleId = randomString(10);
                foreach (MapState game in instance.onlineGames)
                {
                    if (game.ObjectId == possibleId)
                    {
                        idAlreadyExists = true;
                    }
                }
                foreach (MapState game in instance.offlineGames)
                {
                    if (game.ObjectId == possibleId)
                    {
                        idAlreadyExists = true;
                    }
                }
            }
            parseObject.ObjectId = possibleId;
        }
        string filePath = Application.persistentDataPath + "/" + parseObject.ObjectId + ".data";
        StreamWriter fileWriter = File.CreateText(filePath);
        fileWriter.WriteLine(encodedString);
        fileWriter.Close();

        File.WriteAllText(filePath, encodedString);

        writeMapStateMutex = false;
    }

    /// <summary>
    /// Builds a flat dictionary holding ObjectID, CreatedAt, UpdatedAt and every key of the object,
    /// then encodes it as JSON. A null object gives an empty string. The dates are written with
    /// DateTime.ToString, so their text follows the current culture.
    /// </summary>
    private string serialize(ParseObject parseObject)
    {
        string encodedString = string.Empty;
        Dictionary<string, object> dict = new Dictionary<string, object>();
        if (parseObject != null)
        {

            if (parseObject.ObjectId != null)
            {
                dict.Add("ObjectID", parseObject.ObjectId);
            }

            if (parseObject.CreatedAt != null)
            {
                dict.Add("CreatedAt", parseObject.CreatedAt.Value.ToString());
            }

            if (parseObject.UpdatedAt != null)
            {
                dict.Add("UpdatedAt", parseObject.UpdatedAt.Value.ToString());
            }

            foreach (string key in parseObject.Keys)
            {
                // A key also named ObjectID is skipped so that Add does not throw on a duplicate
                // key.
                if (key != "ObjectID")
                {
                    dict.Add(key, parseObject[key]);
                }
            }

            encodedString = JsonConvert.SerializeObject(dict);
        }
        return encodedString;
    }

    // rotation functions
    #region rotation Functions
    public void setScreenRoationAbility(bool enabled)
    {
        // Sets all four autorotation flags to the same value, unlike InitLandscapeSupport, which
        // always keeps portrait on.
        Screen.autorotateToLandscapeLeft = enabled;
        Screen.autorotateToLandscapeRight = enabled;
        Screen.autorotateToPortrait = enabled;
        Screen.autorotateToPortraitUpsideDown = enabled;
    }
    #endregion

    /// <summary>
    /// Draws one random byte per character from RNGCryptoServiceProvider and maps it into the
    /// 62-character alphabet by modulo. Example: byte 65 gives 65 % 62 = 3, which is the letter D.
    /// The result always has exactly length characters.
    /// </summary>
    public string randomString(int length)
    {
        string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        char[] stringChars = new char[length];
        byte[] randomBytes = new byte[length];
        using (var random = new System.Security.Cryptography.RNGCryptoServiceProvider())
        {
            random.GetBytes(randomBytes);
        }

        for (int i = 0; i < stringChars.Length; i++)
        {
            stringChars[i] = alphabet[randomBytes[i] % alphabet.Length];
        }

        string finalString = new String(stringChars);
        return finalString.Substring(0, length);
    }

    /// <summary>
    /// Encodes only the territoryToOwnerMap value as indented JSON, so that key must exist on the
    /// object.
    /// </summary>
    static string encodeDictionary(ParseObject parseObject)
    {
        string encodedString = string.Empty;

        encodedString = JsonConvert.SerializeObject(parseObject["territoryToOwnerMap"], Formatting.Indented); // Formatting.Indented Shows in pretty format

        return encodedString;
    }

    #region Parallel Encoding
    /// <summary>
    /// Started in Start. After 8 seconds it hides the loading screen, unless loadLevel has set
    /// beganLoadingNewLevel by then.
    /// </summary>
    IEnumerator checkForLoadingComplete()
    {
        yield return new WaitForSeconds(8.0f);
        if (beganLoadingNewLevel == false)
        {
            loadingScreen.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Waits 30 seconds, then calls updateOnlineGames every gameRefreshTime seconds while that
    /// value is positive. The value is read again on each pass, so new config can change the
    /// interval, and 0 ends the loop.
    /// </summary>
    IEnumerator checkForOnlineUpdates()
    {
        yield return new WaitForSeconds(30.0f);
        while (persistantData != null && persistantData.gameRefreshTime > 0)
        {
            updateOnlineGames();
            yield return new WaitForSeconds(persistantData.gameRefreshTime);
        }
    }
    #endregion

    /// <summary>
    /// True only when a user is logged in and its payer field exists and is true.
    /// </summary>
    public bool isUserPayer()
    {
        bool payer = false;

        if (ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey("payer") && ParseUser.CurrentUser.Get<bool>("payer") == true)
        {
            payer = true;
        }
        return payer;
    }


    #region Landscape Mode Support
    /// <summary>
    /// On resume, the online games are refreshed and the rotation settings are read again. On
    /// pause, the open game is saved, so its progress is on disk if the app is closed in the
    /// background.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == false)
        {
            updateOnlineGames();
            InitLandscapeSupport();
        }
        else
        {
            saveCurrentMapState();
        }
    }

    //Android 4.2.2 and higher can rotate
    private void InitLandscapeSupport()
    {
        bool enableLandscapes = false;
        // Portrait stays allowed; the other three orientations follow
        // AndroidRotationLockUtil.AllowAutorotation.
        enableLandscapes = AndroidRotationLockUtil.AllowAutorotation();

        // Allow orientations for iOS build
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = enableLandscapes;
        Screen.autorotateToLandscapeLeft = enableLandscapes;
        Screen.autorotateToLandscapeRight = enableLandscapes;
    }
    #endregion


    private void removeCloneFromeName(MonoBehaviour gameObjectToRename)
    {
        // Strips the "(Clone)" suffix that Instantiate adds to object names.
        gameObjectToRename.name = gameObjectToRename.name.Replace("(Clone)", string.Empty);
    }

    /// <summary>
    /// False when there is no credits window; otherwise the window's active state.
    /// </summary>
    public bool isCreditsWindowShowing
    {
        get
        {
            if (creditsWindow == null)
            {
                return false;
            }
            return creditsWindow.gameObject.activeSelf;
        }
    }
    public Button creditsWindowButton
    {
        get
        {
            // creditsWindow must exist before this is read.
            return creditsWindow.creditsButton;
        }
    }

    /// <summary>
    /// The analytics event is sent only when opening the window with recordOpeningStat true; hiding
    /// it never sends the event.
    /// </summary>
    public void setCredtisWindowVisibility(bool isVisible, bool recordOpeningStat = true)
    {
        if (creditsWindow != null)
        {
            if (recordOpeningStat && isVisible)
                Analytics.CustomEvent("Credits Screen Shown");
            creditsWindow.gameObject.SetActive(isVisible);
        }
    }
}
