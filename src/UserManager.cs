/*
 * Keeps the signed-in player's identity and social data in one long-lived Unity component. It logs
 * into Parse with a username and password or with a Facebook token, and it can link Facebook to
 * the current Parse account. After a successful login it copies the server's inventory, credits
 * and campaign progress into local store state. Facebook friends from the Graph API are matched to
 * Parse object ids through the user's stored "friendData", synced through TransactionManager when
 * they differ, and merged with non-Facebook friends for the UI. Parse task results are queued onto
 * the main thread through SceneLoom.Loom before they touch Unity objects.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using Parse;

using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

using UnityEngine.Events;


#pragma warning disable 0067
/// <summary>
/// A singleton component: Awake keeps the first copy in the static instance and destroys any later
/// copy, so every caller shares the same login state.
/// </summary>
public class UserManager : MonoBehaviour {

	public Sprite defaultProfilePicture;
	public string loggedInUserName { get; set; }
	public string loggedInFacebookName { get; private set; }
	public string fbEmail { get; private set; }
	public string facebookId { get; private set; }
	public string tokenString { get; private set; }
	public List <FriendData> facebookFriends {get; private set;}
	/// <summary>
	/// Holds the caller's callback from CallFBLogin until finishedLogin runs; finishedLogin invokes
	/// it once and then clears it.
	/// </summary>
	private Action <ILoginResult> fbCallBack;
	/// <summary>
	/// Set by callers and compared with the current page in getFacebookProfilePicture to tell
	/// whether the user paged backwards or forwards.
	/// </summary>
	public int previousPage { get; set; }
	/// <summary>
	/// Stays null until Start loads it from PlayerPrefs or addRecentFriend creates it; the newest
	/// entry comes first, and addRecentFriend trims the list to ten entries.
	/// </summary>
	public List<FriendData> recentFriends {get; private set;}

	public static UserManager instance { get; private set; }

	private void Awake () {
		// A second copy points ApplicationManager at the surviving instance and then removes its
		// own GameObject, so later references still reach the live manager.
		if(instance != null && instance != this) {
			ApplicationManager.instance.userManager = instance;
			Destroy(gameObject);
		} else {
			instance = this;

			// The coroutine starts before FB.Init is called below, but its one-second wait means
			// its login check runs after this setup. If the SDK is already initialized, the app
			// activation is only reported.
			StartCoroutine(initFacebook());

			if (!FB.IsInitialized)
			{
				FB.Init(OnInitComplete, null);
			}
			else
			{
				FB.ActivateApp();
			}
		}
	}

	private IEnumerator initFacebook()
	{ 
		// FB.IsLoggedIn is read only once, after this delay, so a Facebook session that appears
		// later is not picked up here.
		yield return new WaitForSeconds(1);
		if(FB.IsLoggedIn) {
			// The id comes from the stored Parse user record, not from the Facebook token. It is
			// left empty when there is no user or the user has no "facebookId" field.
			if (ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey("facebookId")) {
				facebookId = ParseUser.CurrentUser.Get<string>("facebookId");
			} else {
				facebookId = string.Empty;
			}
			getFacebookFriends();
		}
	}

	void Start() {

		if (PlayerPrefs.HasKey("recentFriends")) {
			// The stored string is parsed twice: once to confirm the top-level JSON is an array,
			// and once to convert it into FriendData objects. Any other shape leaves recentFriends
			// null. For example, "[]" gives an empty list.
			if (Newtonsoft.Json.JsonConvert.DeserializeObject(PlayerPrefs.GetString("recentFriends")).GetType() == typeof(Newtonsoft.Json.Linq.JArray)) {
				Newtonsoft.Json.Linq.JArray storedRecentFriends = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(PlayerPrefs.GetString("recentFriends"));
				recentFriends = storedRecentFriends.ToObject<List<FriendData>>();
			}
		}
		// With no Parse session, the displayed name falls back to the locally stored "username"
		// value. With a session, the user is added to the UI's selected friends, built from the
		// username and the object id.
		if (ParseUser.CurrentUser == null) {
			loggedInUserName = KeyValueStorage.GetValue("username");
		} else {
			loggedInUserName = ParseUser.CurrentUser.Username;
			FriendData newSelectedFriend = new FriendData(loggedInUserName, ParseUser.CurrentUser.ObjectId, string.Empty, string.Empty);
			UIManager.instance.selectedFriends.Add(newSelectedFriend);
		}
	}

	/// <summary>
	/// Moves the player to the front of the recent list, removes any earlier entry with the same
	/// object id, and keeps at most ten. Example: [A,B,C] plus B gives [B,A,C]; a full list of ten
	/// plus a new player drops the tenth. A Parse user must be logged in, because
	/// CurrentUser.ObjectId is read.
	/// </summary>
	public void addRecentFriend(Player player) {
		if (recentFriends == null) {
			recentFriends = new List<FriendData>();
		}
		// The logged-in player is never recorded as their own recent opponent.
		if (player.objectId == ParseUser.CurrentUser.ObjectId) {
			return;
		}
		// A linear search that records only the first entry with a matching object id; the loop
		// breaks there, so RemoveAt runs after the enumeration has ended.
		int index = 0;
		int removeIndex = -1;
		foreach (FriendData item in recentFriends) {
			if (item.objectId == player.objectId) {
				removeIndex = index;
				break;
			}
			index++;
		}
		if (removeIndex >= 0) {
			recentFriends.RemoveAt(removeIndex);
		}
		FriendData newItem = new FriendData(player.friendlyName, player.faceBookId, player.objectId, string.Empty);
		recentFriends.Insert(0, newItem);
		if (recentFriends.Count > 10) {
			recentFriends.RemoveRange(10, recentFriends.Count - 10);
		}
		// The whole list is written back on every call, in the same JSON array form that Start
		// reads back.
		string newString = Newtonsoft.Json.JsonConvert.SerializeObject(recentFriends);
		PlayerPrefs.SetString("recentFriends", newString);
	}

	void OnInitComplete() {
	}

	/// <summary>
	/// Changes only the in-memory "inventory" field of the current Parse user; nothing is saved
	/// here. When no entry's itemName equals newItemName, a new entry with quantity 1 is appended.
	/// </summary>
	public void addItemToInventoryLocal(string newItemName) {
		if (ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey("inventory")) {
			List<object> inventory = (List<object>)ParseUser.CurrentUser["inventory"];
			if (inventory != null) {
				bool hasItem = false;
				// Every inventory entry must be a Dictionary<string, object>, or the cast in this
				// foreach throws.
				foreach (Dictionary<string, object> entry in inventory) {
					string itemName = string.Empty;
					int quantity = -1;
					// Each entry is read as one "itemName" key plus one other key, whose value is
					// treated as the count.
					foreach (KeyValuePair<string, object> item in entry) {
						if (item.Key == "itemName") {
							itemName = (string)item.Value;
						} else {
							quantity = Convert.ToInt32(item.Value);
							quantity++;
						}
					}
					if (itemName == newItemName) {
						entry[itemName] = quantity;
						hasItem = true;
					}
				}
				if (!hasItem) {
					Dictionary<string, object> newItem = new Dictionary<string, object>();
					newItem.Add("itemName", newItemName);
					newItem.Add("quantity", 1);
					inventory.Add(newItem);
				}
			}
		}
	}

	/// <summary>
	/// Copies server state into local state. It runs only when the user has an "inventory" field;
	/// without one, the campaign index, items and credits are all left unchanged.
	/// </summary>
	public void updateInventory() {
		if (ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey("inventory")) {
			int storedCampaignIndex = PlayerPrefs.GetInt("AvailableCampaignIndex");
			if (ParseUser.CurrentUser.ContainsKey("campaignIndex")) {
				// Campaign progress never goes down: the larger of the server and local values is
				// kept. Example: server 3 and local 5 leave 5.
				PlayerPrefs.SetInt("AvailableCampaignIndex", System.Math.Max(ParseUser.CurrentUser.Get<int>("campaignIndex"), storedCampaignIndex));
			}
			List<object> inventory = (List<object>)ParseUser.CurrentUser["inventory"];
			if (inventory != null) {
				foreach (Dictionary<string, object> entry in inventory) {
					string itemName = string.Empty;
					// If an entry has no count key, quantity stays -1 and is passed to GiveItem as
					// it is.
					int quantity = -1;
					foreach (KeyValuePair<string, object> item in entry) {
						if (item.Key == "itemName") {
							itemName = (string)item.Value;
						} else {
							quantity = Convert.ToInt32(item.Value);
						}
					}
					// Taking the full current balance first zeroes the local count, so GiveItem
					// then sets it to exactly the server quantity instead of adding to it.
					// Example: local 4 and server 2 give take 4, then give 2, for a balance of 2.
					StoreInventory.TakeItem(itemName, StoreInventory.GetItemBalance(itemName));
					StoreInventory.GiveItem(itemName, quantity);
				}
			}
			ApplicationManager.instance.AddPushIdToUser(ApplicationManager.instance.pushId);
			StoreInventory.SetCredits(ParseUser.CurrentUser.Get<int>("credits"));
		}
	}

	/// <summary>
	/// Logs out first, which also detaches this device's push id, then logs in. On success it
	/// clears the Facebook friend and name state, reads facebookId from the user record, runs the
	/// caller's callback, syncs inventory and loads games. The loading screen is hidden on both
	/// outcomes.
	/// </summary>
	public void parseLogIn(string userName, string password, UnityEngine.Events.UnityAction logInCallBack = null) {
		// ContinueWith runs whether or not the logout task faulted, so the login is attempted
		// either way.
		parseLogOut().ContinueWith (logOut => {
			ParseUser.LogInAsync(userName, password).ContinueWith(task => 
				{
					// A Parse continuation is not guaranteed to run on Unity's main thread, so all
					// work that touches Unity objects is queued there.
					SceneLoom.Loom.QueueOnMainThread( () => {
						// A null result from handleErrors is treated as success.
						ParseException e = task.handleErrors("logIn", false);
						if (e == null) {
							UnityEngine.Analytics.Analytics.SetUserId(ParseUser.CurrentUser.ObjectId);
							loggedInUserName = ParseUser.CurrentUser.Username;
							facebookFriends = null;
							loggedInFacebookName = string.Empty;
							if (task.Result.ContainsKey("facebookId")) {
								facebookId = task.Result.Get<string>("facebookId");
							} else {
								facebookId = string.Empty;
							}
							if (logInCallBack != null) {
								logInCallBack();
							}
							updateInventory();
							ApplicationManager.instance.loadGames(null);
							ApplicationManager.instance.marketWindow.profileWindow.updateFields();
							ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
						} else {
							ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
						}
					});
				});
		});
	}

	/// <summary>
	/// Always returns a task that callers can chain on. With no user, it is a one-tick delay that
	/// completes almost at once.
	/// </summary>
	Task parseLogOut() {
		Task logoutTask = Task.Delay(new TimeSpan(1));
		if (ParseUser.CurrentUser == null) {
			return logoutTask;
		}
		// When the user's pushIds list contains this device's push id, the id is removed and saved
		// before logging out, so the account no longer lists this device. In every other case the
		// code logs out directly.
		if (ParseUser.CurrentUser.ContainsKey("pushIds") && !string.IsNullOrEmpty(ApplicationManager.instance.pushId)) {
			if (ParseUser.CurrentUser.Get<System.Collections.IList>("pushIds").Contains(ApplicationManager.instance.pushId)) {
				ParseUser.CurrentUser.Get<System.Collections.IList>("pushIds").Remove(ApplicationManager.instance.pushId);
				// The returned task completes once the save and the log-out have finished.
				logoutTask = ParseUser.CurrentUser.SaveAsync().ContinueWith (task =>
					{
						return ParseUser.LogOutAsync();
					}).Unwrap();
			} else {
				logoutTask = ParseUser.LogOutAsync();
			}
		} else {
			logoutTask = ParseUser.LogOutAsync();
		}
		return logoutTask;
	}

	/// <summary>
	/// Three cases. With no Parse user, it logs in with Facebook straight away. With a user whose
	/// stored Facebook token differs from tokenString, it logs out first and then logs in. When a
	/// user exists and the token matches, nothing happens: no callback runs and the loading screen
	/// is not hidden.
	/// </summary>
	public void parseLoginWithFB(string userId, string tokenString, UnityEngine.Events.UnityAction logInCallBack = null) {
		if (ParseUser.CurrentUser == null) {
			ParseFacebookUtils.LogInAsync(userId, tokenString, DateTime.Now).ContinueWith(task => 
				{
					SceneLoom.Loom.QueueOnMainThread( () => {
						ParseException e = task.handleErrors("facebook login", false);
						if (e == null)
						{
							// The success path updates the menu, fetches friends, stores the user
							// id on the installation, runs the callback and syncs inventory, in
							// that order.
							UIManager.instance.updateGameMenu(true, null);
							getFacebookFriends();
							updateInstallationUserId();
							if(logInCallBack != null) {
								logInCallBack();
							}
							updateInventory();
							ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
						} else {
							ApplicationManager.instance.marketWindow.profileWindow.updateFields();
							ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
						}
					});
				});
		} else {
			if (ParseFacebookUtils.AccessToken != tokenString) {
				parseLogOut().ContinueWith (logOut => {
					// The new Facebook login starts from the main thread after logout finishes;
					// its own result is queued back onto the main thread again.
					SceneLoom.Loom.QueueOnMainThread( () => {
						ParseFacebookUtils.LogInAsync(userId, tokenString, DateTime.Now).ContinueWith(task => 
							{
								SceneLoom.Loom.QueueOnMainThread( () => {
									ParseException e = task.handleErrors("facebook login", false);
									if (e == null)
									{
										UIManager.instance.updateGameMenu(true, null);
										getFacebookFriends();
										updateInstallationUserId();
										if(logInCallBack != null) {
											logInCallBack();
										}
										updateInventory();
										ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
									} else {
										ApplicationManager.instance.marketWindow.profileWindow.updateFields();
										ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
									}
								});
							});
					});
				});
			}
		}
	}

	/// <summary>
	/// Links the facebookId and tokenString that finishedLogin stored to the current Parse user, so
	/// finishedLogin must have run first.
	/// </summary>
	public void parseLinkUser() {
		ParseFacebookUtils.LinkAsync(ParseUser.CurrentUser, facebookId, tokenString, DateTime.Now).ContinueWith(task => 
			{
				SceneLoom.Loom.QueueOnMainThread( () => {
					ParseException e = task.handleErrors("linkFbToUser", false);
					if(e == null) {
						getFacebookFriends();
						UIManager.instance.updateGameMenu(true, null);
						UIManager.instance.onFacebookComplete();
						UIManager.instance.newGameMenuPrefab.inputBox.facebookLoggedInButNoUser();
					} else {
						ApplicationManager.instance.marketWindow.profileWindow.updateFields();
						ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
					}
					// These two steps run after both success and failure.
					updateInstallationUserId();
					ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
				});
			});
	}

	public void facebookLogOn(Action<ILoginResult> callback = null) {
		CallFBLogin(callback);
	}

	/// <summary>
	/// If the Parse user is linked to Facebook, it logs back in with the locally stored username
	/// and password, which replaces the Facebook session. It then logs out of the Facebook SDK. The
	/// loading screen is hidden at once here, and parseLogIn hides it again when its login
	/// finishes.
	/// </summary>
	public void facebookLogOff () {

		if (ParseUser.CurrentUser != null) {
			if (ParseFacebookUtils.IsLinked(ParseUser.CurrentUser)) {
				parseLogIn(KeyValueStorage.GetValue("username"), KeyValueStorage.GetValue("password"));
			} else {
				ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
			}
		} else {
			ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
		}

		if (FB.IsLoggedIn) {

			FB.LogOut();
		}
		ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
	}

	public void inviteFriends() {
		UnityEngine.Analytics.Analytics.CustomEvent("Invite FB Friends");
		// The arguments map to message, recipients, filters, excluded ids, a cap of 25 recipients,
		// data, title and callback. Callback only logs the result.
		FB.AppRequest(
			"Star Engine", 
			null, 
			null, 
			null, 
			25,
			string.Empty, 
			"Invite your friends to play",
			Callback
		);
	}

	public void getFacebookFriends() {
		// These are two independent Graph requests, so parseFriendsList and nameCallBack can
		// complete in either order.
		FB.API("/me/friends?fields=name", HttpMethod.GET, parseFriendsList);
		FB.API("me?fields=name,email", HttpMethod.GET, nameCallBack);
	}

	void nameCallBack(IGraphResult result) {
		// The raw /me response is read into a FriendData, using only its name and email fields.
		FriendData fd = Newtonsoft.Json.JsonConvert.DeserializeObject<FriendData>(result.RawResult);
		fbEmail = fd.email;
		loggedInFacebookName = fd.name;
		if (UIManager.instance.firstPlayerButton != null) {
			// The first player button is given the game username, not the Facebook name.
			UIManager.instance.firstPlayerButton.setIgnoreText(loggedInUserName, true);
		}
		ApplicationManager.instance.marketWindow.profileWindow.updateFields();
		ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
		Dictionary<string, object> transactionAttributes = new Dictionary<string, object>();
		transactionAttributes.Add("email", fbEmail);
		transactionAttributes.Add("facebookName", loggedInFacebookName);
		// Queues a server transaction so the user record gets the Facebook email and name.
		TransactionManager.instance.addTransaction("updateUserFbInfo", transactionAttributes);
	}

	/// <summary>
	/// Each side of a friend row has three picture holders: previous, current and next. Paging back
	/// (previousPage greater than currentPage, e.g. from 3 to 2) shifts a preloaded previous
	/// picture into the current one, or loads it directly if none was preloaded. It then preloads
	/// the next page's picture into the previous holder. Paging forward mirrors this. An empty
	/// nextPageFacebookId means there is nothing to preload.
	/// </summary>
	public void getFacebookProfilePicture(string facebookId, FriendRow friendRow, bool rightSide, string nextPageFacebookId, int currentPage) {
		// The holders are created on first use.
		if (!friendRow.isCacheInstantiated) {
			friendRow.instantiateCache();
		}
		if (rightSide) {
			if (previousPage > currentPage) {
				if (friendRow.rightPrevious.image.sprite != null) {
					friendRow.rightNext.image.sprite = friendRow.rightSlot.image.sprite;
					friendRow.rightSlot.image.sprite = friendRow.rightPrevious.image.sprite;
					friendRow.rightPrevious.image.sprite = null;
				} else {
					friendRow.rightSlot.loadFacebookProfilePicture(facebookId);
				}
				if (nextPageFacebookId != string.Empty) {
					friendRow.rightPrevious.loadFacebookProfilePicture(nextPageFacebookId);
				}
			} else {
				if (friendRow.rightNext.image.sprite != null) {
					friendRow.rightPrevious.image.sprite = friendRow.rightSlot.image.sprite;
					friendRow.rightSlot.image.sprite = friendRow.rightNext.image.sprite;
					friendRow.rightNext.image.sprite = null;
				} else {
					friendRow.rightSlot.loadFacebookProfilePicture(facebookId);
				}
				if (nextPageFacebookId != string.Empty) {
					friendRow.rightNext.loadFacebookProfilePicture(nextPageFacebookId);
				}
			}
		} else {
			// On the left side, the visible sprite is leftProfile.
			if (previousPage > currentPage) {
				if (friendRow.leftPrevious.image.sprite != null) {
					friendRow.leftNext.image.sprite = friendRow.leftProfile.sprite;
					friendRow.leftProfile.sprite = friendRow.leftPrevious.image.sprite;
					friendRow.leftPrevious.image.sprite = null;
				} else {
					friendRow.leftSlot.loadFacebookProfilePicture(facebookId);
				}
				if (nextPageFacebookId != string.Empty) {
					friendRow.leftPrevious.loadFacebookProfilePicture(nextPageFacebookId);
				}
			} else {
				if (friendRow.leftNext.image.sprite != null) {
					friendRow.leftPrevious.image.sprite = friendRow.leftProfile.sprite;
					friendRow.leftProfile.sprite = friendRow.leftNext.image.sprite;
					friendRow.leftNext.image.sprite = null;
				} else {
					friendRow.leftSlot.loadFacebookProfilePicture(facebookId);
				}
				if (nextPageFacebookId != string.Empty) {
					friendRow.leftNext.loadFacebookProfilePicture(nextPageFacebookId);
				}
			}
		}
	}

	/// <summary>
	/// The check uses this user's own facebookId, not targetFaceBookId. Without one, the default
	/// picture is shown and no request is made. Otherwise the image is hidden with a clear color
	/// until the request returns.
	/// </summary>
	public void loadFacebookPhotoIntoImage(string targetFaceBookId, Image image) {
		if (string.IsNullOrEmpty(facebookId)) {
			if (image != null) {
				image.sprite = defaultProfilePicture;
				image.color = Color.white;
			}
			return;
		}
		image.color = Color.clear;
		string queryFormat = "{0}/picture?type=normal";
		string query = string.Format(queryFormat, targetFaceBookId);
		FB.API(query, HttpMethod.GET, (IGraphResult result) =>
			{
				SceneLoom.Loom.QueueOnMainThread(() => 
					{
						if (result.Error != null)
						{
							image.sprite = defaultProfilePicture;
						} else {
							// The pivot (0,0) is the sprite's bottom-left corner; the sprite
							// covers the whole downloaded texture.
							image.sprite = Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width, result.Texture.height), new Vector2(0, 0));
						}
						image.color = Color.white;
					}
				);
			}
		);
	}

	/// <summary>
	/// Stores the Graph friend list and fills each friend's objectId from the stored "friendData".
	/// A server sync is requested if any Facebook friend is missing from the stored data, or if
	/// there is no stored data at all. Otherwise the merged list goes straight to the UI. Example:
	/// Facebook [a,b] with stored [a] triggers a sync; stored [a,b,c] does not, because extra
	/// stored entries are ignored.
	/// </summary>
	private void parseFriendsList(IGraphResult result) {
		if (result != null && result.RawResult != null) {
			// The response must contain a "data" array. When it is missing, the previous
			// facebookFriends list stays in place.
			FriendResult fb = Newtonsoft.Json.JsonConvert.DeserializeObject<FriendResult>(result.RawResult);
			if (fb.data != null) {
				facebookFriends = new List<FriendData>(fb.data);
			}
		}
		// get Parse Ids:
		if (facebookFriends != null) {
			foreach (FriendData item in facebookFriends) {
				item.objectId = getObjectIdFromFacebookId(item.id);
			}
		}
		//  compare local array with the result data,
		//if any id's do not line up, make a transaction call to update the local player object
		List<FriendData> playerFriendData = ParseUser.CurrentUser.getUserFriends();
		// found is reset for each Facebook friend, so any single miss sets requiresUpdate.
		bool found = false;
		bool requiresUpdate = false;
		if (playerFriendData != null) {
			if (facebookFriends != null) {
				foreach (FriendData item in facebookFriends) {
					found = false;
					// see if item is contained within the player's list
					foreach (FriendData entry in playerFriendData) {
						if (item.id == entry.id) {
							found = true;
						}
					}
					// if not found, the player's friend local data needs updating
					if (!found) {
						requiresUpdate = true;
					}
				}
			}

			if (requiresUpdate) {
				List<string> callInfo = new List<string>();
				// Sends every Facebook friend id, not only the missing ones; the server result
				// replaces "friendData" in updateFriendsCallback.
				foreach (FriendData item in facebookFriends) {
					callInfo.Add(item.id);
				}
				Dictionary<string, object> transactionAttributes = new Dictionary<string, object>();
				transactionAttributes.Add("facebookIds", callInfo);
				TransactionManager.instance.addTransaction("updateFriendData", transactionAttributes, updateFriendsCallback);
			} else {
				// friend data is up to date, so no need to sync with server data
				foreach (FriendData item in facebookFriends) {
					item.objectId = getObjectIdFromFacebookId(item.id);
				}
				UIManager.instance.setMFSFriends(combinedFriends);
			}
		} else {
			List<string> callInfo = new List<string>();
			if (facebookFriends != null) {
				foreach (FriendData item in facebookFriends) {
					callInfo.Add(item.id);
				}
			}
			Dictionary<string, object> transactionAttributes = new Dictionary<string, object>();
			transactionAttributes.Add("facebookIds", callInfo);
			TransactionManager.instance.addTransaction("updateFriendData", transactionAttributes, updateFriendsCallback);
		}

	}

	/// <summary>
	/// The stored friend data is replaced before object ids are looked up again, because
	/// getObjectIdFromFacebookId reads that field. Errors are only logged.
	/// </summary>
	private void updateFriendsCallback(List<object> result, ParseException error) {
		if (error != null) {
			Debug.Log("error " + error.Message);
		} else {
			ParseUser.CurrentUser["friendData"] = result;
			foreach (FriendData item in facebookFriends) {
				item.objectId = getObjectIdFromFacebookId(item.id);
			}
			UIManager.instance.setMFSFriends(combinedFriends);
		}
	}

	/// <summary>
	/// combinedFriends is rebuilt on each access, so each call rebuilds the merged list before
	/// scanning it.
	/// </summary>
	public bool isFriendAlready(string objectId) {
		bool retVal = false;
		foreach (FriendData item in combinedFriends) {
			if (item.objectId == objectId) {
				retVal = true;
				break;
			}
		}
		return retVal;
	}

	public void addFriend(string playerObjectId) {
		Dictionary<string, object> transactionAttributes = new Dictionary<string, object>();
		transactionAttributes.Add("objectId", playerObjectId);
		TransactionManager.instance.addTransaction("addFriend", transactionAttributes, addFriendCallback);
	}

	/// <summary>
	/// The result is cast to ParseUser. Its Facebook id is looked up in the stored list before the
	/// new entry is added, so it is found only if an entry with this object id already existed. The
	/// entry is appended without a duplicate check and written back with setUserFriends.
	/// </summary>
	private void addFriendCallback(ParseObject result, ParseException error) {
		if (error != null) {
			UserNotificationManager.instance.showConfirmationDialog(error.Message, "Close", "Error", null, string.Empty, null, false);
		} else {
			ParseUser parseFriend = (ParseUser)result;
			FriendData newFriendData = new FriendData(parseFriend.Username, getFacebookIdFromObjectId(parseFriend.ObjectId), parseFriend.ObjectId, string.Empty);
			List<FriendData> newUserFriends = ParseUser.CurrentUser.getUserFriends();

			if (newUserFriends == null) {
				newUserFriends = new List<FriendData>();
			}
			newUserFriends.Add(newFriendData);
			ParseUser.CurrentUser.setUserFriends(newUserFriends);
		}
	}

	public void blockPlayer(string objectId) {

	}

	/// <summary>
	/// Shows a confirmation first. On Yes, the queued player actions are scanned up to the first
	/// ignore or unignore action. An opposite action is removed and the local change is applied
	/// without queueing anything. A matching action leaves everything as it is. With neither, the
	/// action is queued and the local change is applied. The button is then rewired to toggle back.
	/// </summary>
	public void ignorePlayer(Player player, Button sourceButton, bool unIgnore = false) {
		if (unIgnore) {
			UserNotificationManager.instance.showConfirmationDialog("Would you like to unblock messsages from " + player.coloredFriendlyName + "?", "Yes", "Unblock Player",
				delegate	{
					// 1) check to see if anything in the queue is trying to add the player to ignored, and remove it
					int count = 0;
					bool noActionQueued = true;
					foreach (PlayerAction pa in PlayerActionManager.instance.playerActions) {
						if (pa.actionType == "ignorePlayer") {
							noActionQueued = false;
							// remove the local alteration
							PlayerActionManager.instance.removeActionFromActionQueue(count);
							List<string> ignoreList = null;
							if (GameManager.instance.currentMapState.ignoredPlayers != null) {
								GameManager.instance.currentMapState.ignoredPlayers.TryGetValue(ParseUser.CurrentUser.ObjectId, out ignoreList);
							} else {
								GameManager.instance.currentMapState.ignoredPlayers = new Dictionary<string, List<string>>();
								ignoreList = new List<string>();
								ignoreList.Add(player.objectId);
								GameManager.instance.currentMapState.ignoredPlayers.Add(ParseUser.CurrentUser.ObjectId, ignoreList);
							}
							if (ignoreList != null) {
								ignoreList.Remove(player.objectId);
								GameManager.instance.currentMapState.ignoredPlayers[ParseUser.CurrentUser.ObjectId] = ignoreList;
								sourceButton.setText("Ignore", false);
								sourceButton.setPointerEvent(PointerEventType.PointerDown, delegate () {
									ignorePlayer(player, sourceButton);
								});
							}
							// The loop breaks right after removing the action, so it does not keep
							// enumerating the changed queue.
							break;
						}
						if (pa.actionType == "unIgnorePlayer") {
							noActionQueued = false;
							break;
						}
						count++;
					}

					if (noActionQueued) {
						// 3) add the action to remove the player from Ignored in case the player did not initiate another turn
						PlayerActionManager.instance.addActionToActionQueue(new PlayerAction("unIgnorePlayer", 0, player.objectId, string.Empty, 0, 0));

						// 4) redo the local action
						List<string> ignoreList = null;
						if (GameManager.instance.currentMapState.ignoredPlayers != null) {
							GameManager.instance.currentMapState.ignoredPlayers.TryGetValue(ParseUser.CurrentUser.ObjectId, out ignoreList);
						} else {
							GameManager.instance.currentMapState.ignoredPlayers = new Dictionary<string, List<string>>();
							ignoreList = new List<string>();
							ignoreList.Add(player.objectId);
							GameManager.instance.currentMapState.ignoredPlayers.Add(ParseUser.CurrentUser.ObjectId, ignoreList);
						}
						if (ignoreList != null) {
							ignoreList.Remove(player.objectId);
							GameManager.instance.currentMapState.ignoredPlayers[ParseUser.CurrentUser.ObjectId] = ignoreList;
							sourceButton.setText("Ignore", false);
							sourceButton.setPointerEvent(PointerEventType.PointerDown, delegate () {
								ignorePlayer(player, sourceButton, false);
							});
						}
					}
				}, 
				"No", null, false);
		} else {
			UserNotificationManager.instance.showConfirmationDialog("Block all messsages from " + player.coloredFriendlyName + " for the rest of the game?", "Yes", "Ignore Player",
				delegate	{
					int count = 0;
					bool noActionQueued = true;
					foreach (PlayerAction pa in PlayerActionManager.instance.playerActions) {
						if (pa.actionType == "unIgnorePlayer") {
							noActionQueued = false;
							PlayerActionManager.instance.removeActionFromActionQueue(count);
							List<string> ignoreList = null;
							if (GameManager.instance.currentMapState.ignoredPlayers != null) {
								// When this user has no list yet, the new list is stored by the
								// indexer assignment below, which adds a missing key.
								if (!GameManager.instance.currentMapState.ignoredPlayers.TryGetValue(ParseUser.CurrentUser.ObjectId, out ignoreList)) {
									ignoreList = new List<string>();
								}
							} else {
								GameManager.instance.currentMapState.ignoredPlayers = new Dictionary<string, List<string>>();
								ignoreList = new List<string>();
								GameManager.instance.currentMapState.ignoredPlayers.Add(ParseUser.CurrentUser.ObjectId, ignoreList);
							}
							if (ignoreList != null) {
								ignoreList.Add(player.objectId);
								GameManager.instance.currentMapState.ignoredPlayers[ParseUser.CurrentUser.ObjectId] = ignoreList;
								sourceButton.setText("Ignored", false);
								sourceButton.setPointerEvent(PointerEventType.PointerDown, delegate () {
									ignorePlayer(player, sourceButton, true);
								});
							}

							break;
						}
						if (pa.actionType == "ignorePlayer") {
							noActionQueued = false;
							break;
						}
						count++;
					}

					if (noActionQueued)
					{
						// 3) add the action to add the player to Ignored in case the player did not initiate another turn
						PlayerActionManager.instance.addActionToActionQueue(new PlayerAction("ignorePlayer", 0, player.objectId, string.Empty, 0, 0));

						// 4) redo the local action
						List<string> ignoreList = null;
						if (GameManager.instance.currentMapState.ignoredPlayers != null) {
							if (!GameManager.instance.currentMapState.ignoredPlayers.TryGetValue(ParseUser.CurrentUser.ObjectId, out ignoreList)) {
								ignoreList = new List<string>();
							}
						} else {
							GameManager.instance.currentMapState.ignoredPlayers = new Dictionary<string, List<string>>();
							ignoreList = new List<string>();
							GameManager.instance.currentMapState.ignoredPlayers.Add(ParseUser.CurrentUser.ObjectId, ignoreList);
						}
						if (ignoreList != null) {
							ignoreList.Add(player.objectId);
							GameManager.instance.currentMapState.ignoredPlayers[ParseUser.CurrentUser.ObjectId] = ignoreList;
							sourceButton.setText("Ignored", false);
							sourceButton.setPointerEvent(PointerEventType.PointerDown, delegate () {
								ignorePlayer(player, sourceButton, true);
							});
						}
					}
				}, 
				"No", null, false);
		}
	}

	/// <summary>
	/// Searches Facebook friends first and then the UI's selected friends. The second loop always
	/// runs, so a match there overrides one from Facebook. Returns an empty string when neither has
	/// the name.
	/// </summary>
	public string getFacebookIdFromName(string friendName) {
		string retVal = string.Empty;
		// find name in loaded facebook friends list (not unreal friends b/c username/playername do not match in the fb friend list
		if (facebookFriends != null) {
			foreach (FriendData item in facebookFriends) {
				if (item.name == friendName) {
					retVal = item.id;
					break;
				}
			}
		}
		foreach (FriendData item in UIManager.instance.selectedFriends) {
			if (item.name == friendName) {
				retVal = item.id;
				break;
			}
		}
		return retVal;
	}

	/// <summary>
	/// Rebuilt on each get and empty when no Parse user is logged in. Stored friends whose objectId
	/// matches no Facebook friend count as non-Facebook friends. The list then interleaves the two
	/// groups row by row. Example: Facebook [f0,f1,f2] and non-Facebook [n0] give f0, n0, f1, f2.
	/// </summary>
	public List<FriendData> combinedFriends {
		get {
			List<FriendData> combinedList = new List<FriendData>();

			List<FriendData> nonFbUsers = new List<FriendData>();

			bool found = false;
			if (ParseUser.CurrentUser != null) {
				List<FriendData> tempFriendData = ParseUser.CurrentUser.getUserFriends();
				if (tempFriendData != null) {
					if (facebookFriends != null) {
						foreach (FriendData storedFriend in tempFriendData) {
							foreach (FriendData facebookFriend in facebookFriends) {
								if (storedFriend.objectId == facebookFriend.objectId) {
									found = true;
								}
							}
							if (!found) {
								nonFbUsers.Add(storedFriend);
							}
							// Reset for the next stored friend, since found is declared outside
							// this loop.
							found = false;
						}
					} else {
						nonFbUsers.AddRange(tempFriendData);
					}
				}

				int rowCount = nonFbUsers.Count;
				if (facebookFriends != null) {
					// Enough rows to cover the longer of the two lists.
					rowCount = Mathf.Max(facebookFriends.Count, nonFbUsers.Count);
				}

				for (int x = 0; x < rowCount;x++) {
					if (facebookFriends != null && x < facebookFriends.Count) {
						bool nameFits = true;
						// hack until a better way to fix acient friends with names longer than playerBotton name limit
						if (tempFriendData != null) {
							foreach (FriendData storedFriend in tempFriendData) {
								if (storedFriend.objectId == facebookFriends[x].objectId && storedFriend.name.Length > 15) {
									nameFits = false;
								}
							}
						}
						// Facebook friends without a Parse object id are left out, as are those
						// whose stored name is longer than 15 characters.
						if (!string.IsNullOrEmpty(facebookFriends[x].objectId) && nameFits) {
							combinedList.Add(facebookFriends[x]);
						}
					}
					// Non-Facebook friends are kept only when their name is at most 15 characters
					// long, the same limit as above.
					if (x < nonFbUsers.Count && nonFbUsers[x].name.Length < 16) {
						combinedList.Add(nonFbUsers[x]);
					}
				}
			}

			return combinedList;
		}
	}

	void Callback(IAppRequestResult result)
	{
		string status = null;
		if (result.Error != null)
		{
			status = "Error Response:\n" + result.Error;
		}
		else {
			status = "Success Response:\n";

		}
		Debug.Log(status + result.RawResult);
	}

	/// <summary>
	/// Logs out of Facebook first, so every login starts without an existing session. It sets the
	/// paused-by-login flag before the login request asks for three read permissions, and
	/// finishedLogin receives the result.
	/// </summary>
	private void CallFBLogin(Action <ILoginResult> callback) {
		this.fbCallBack = callback;
		FB.LogOut();

		PersistantData.instance.pausedByFacebookLogin = true;
		FB.LogInWithReadPermissions(new List<string>() { 
			"public_profile" , 
			"email", 
			"user_friends"} , finishedLogin);
	}

	private void finishedLogin (ILoginResult fbResult) {

		// The caller's callback runs before any Parse handling and only once, because it is
		// cleared right after.
		if (fbCallBack != null) {
			fbCallBack (fbResult);
			fbCallBack = null;
		}

		if(FB.IsLoggedIn){
			UnityEngine.Analytics.Analytics.CustomEvent("FB login");
			string lastLocalFacebookId = string.Empty;
			// The old stored id is read before facebookId is overwritten below, because the
			// comparison needs it.
			if (ParseUser.CurrentUser != null) {
				lastLocalFacebookId = ParseUser.CurrentUser.ContainsKey("facebookId") ? ParseUser.CurrentUser.Get<string>("facebookId") : string.Empty;
			}
			facebookId = fbResult.AccessToken.UserId; 
			tokenString = fbResult.AccessToken.TokenString;
			// A missing or different stored id means the server is asked whether any user already
			// has this Facebook id. A matching id logs into Parse with Facebook directly.
			if (string.IsNullOrEmpty(lastLocalFacebookId) || lastLocalFacebookId != facebookId) {
				Dictionary<string, object> callInfo = new Dictionary<string, object>();
				callInfo.Add("facebookId", fbResult.AccessToken.UserId);
				TransactionManager.instance.addTransaction("userExistsWithFbId", callInfo, userCheckFbIdCallBack);
			} else {
				parseLoginWithFB(facebookId, tokenString, delegate {
					loggedInUserName = ParseUser.CurrentUser.Username;
					UIManager.instance.setUserInputBoxVisible(false);
					UIManager.instance.updateGameMenu(true, null);
					UIManager.instance.onFacebookComplete();	} );
			}
		} else {
			ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// If a user with this Facebook id exists, it logs in as that user; parseLoginWithFB logs out
	/// the current user first when the tokens differ. Otherwise Facebook is linked to the current
	/// Parse user. On an error, only the loading screen is hidden.
	/// </summary>
	void userCheckFbIdCallBack(bool result, ParseException error) {
		if (error != null) {
			ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
		} else {
			if (result) {
				parseLoginWithFB(facebookId, tokenString, delegate {
					loggedInUserName = ParseUser.CurrentUser.Username;
					UIManager.instance.setUserInputBoxVisible(false);
					UIManager.instance.updateGameMenu(true, null);
					UIManager.instance.onFacebookComplete();
					updateInstallationUserId();
				});
			} else {
				parseLinkUser();
			}
		}
	}

	/// <summary>
	/// Keeps the installation's "userId" equal to the current user's object id and saves only when
	/// the installation changed. A Parse user must be logged in.
	/// </summary>
	private void updateInstallationUserId() {
		if (ParseInstallation.CurrentInstallation == null) {
			return;
		}
		// The first check adds the field when it is absent, so the Get in the next check always
		// finds a value.
		if (!ParseInstallation.CurrentInstallation.ContainsKey("userId")) {
			ParseInstallation.CurrentInstallation["userId"] = ParseUser.CurrentUser.ObjectId;
		}
		if (ParseInstallation.CurrentInstallation.Get<string>("userId") != ParseUser.CurrentUser.ObjectId) {
			ParseInstallation.CurrentInstallation["userId"] = ParseUser.CurrentUser.ObjectId;
		}
		if (ParseInstallation.CurrentInstallation.IsDirty) {
			ParseInstallation.CurrentInstallation.SaveAsync().ContinueWith(task =>
				{
					SceneLoom.Loom.QueueOnMainThread( () => {
						ParseException e = task.handleErrors("linkFbToUser", false);
						if (e != null) {
							Debug.Log ("error saving installation " + e.Message);
						}
					});
				});
		}
	}

	void linkAccountCallback(bool result, ParseException error) {
	}

	/// <summary>
	/// Scans the stored friend data and returns the Facebook id of the first entry with this object
	/// id, or an empty string.
	/// </summary>
	public string getFacebookIdFromObjectId(string objectId) {
		string retVal = string.Empty;
		if (ParseUser.CurrentUser != null) {
			List<FriendData> tempFriendData = null;
			tempFriendData = ParseUser.CurrentUser.getUserFriends();
			if (tempFriendData != null) {
				foreach (FriendData fd in tempFriendData) {
					if (fd.objectId == objectId) {
						retVal = fd.id;
						break;
					}
				}
			}
		}
		return retVal;
	}

	/// <summary>
	/// The reverse lookup: returns the stored object id for the first entry with this Facebook id,
	/// or an empty string.
	/// </summary>
	public string getObjectIdFromFacebookId(string facebookId) {
		string retVal = string.Empty;
		if (ParseUser.CurrentUser != null) {
			List<FriendData> tempFriendData = ParseUser.CurrentUser.getUserFriends();
			if (tempFriendData != null) {
				foreach (FriendData fd in tempFriendData) {
					if (fd.id == facebookId) {
						retVal = fd.objectId;
						break;
					}
				}
			}
		}
		return retVal;
	}

	public string getUserNameFromObjectId(string objectId) {
		string retVal = string.Empty;
		if (ParseUser.CurrentUser != null) {
			List<FriendData> tempFriendData = ParseUser.CurrentUser.getUserFriends();
			if (tempFriendData != null) {
				foreach (FriendData fd in tempFriendData) {
					if (fd.objectId == objectId) {
						retVal = fd.name;
						break;
					}
				}
			}
		}
		return retVal;
	}

	/// <summary>
	/// Searches the Graph friend list, not the stored data. An empty objectId never matches, so
	/// friends without a Parse account are not returned.
	/// </summary>
	public string getFacebookNameFromObjectId(string objectId) {
		string retVal = string.Empty;
		if (ParseUser.CurrentUser != null) {
			if (facebookFriends != null) {
				foreach (FriendData fd in facebookFriends) {
					if (fd.objectId == objectId && !string.IsNullOrEmpty(objectId)) {
						retVal = fd.name;
						break;
					}
				}
			}
		}
		return retVal;
	}

	/// <summary>
	/// Only invokes the callback when one is given; nothing else happens.
	/// </summary>
	public void tryEnableNotifications(UnityEngine.Events.UnityAction finishCallBack = null) {

		if (finishCallBack != null) {
			finishCallBack();
		}
	}
}
