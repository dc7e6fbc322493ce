/*
 * Drives a profile panel that shows the player's name, their wins-losses-forfeits record, their
 * Facebook login state, a preferred colour and three fighter slots, each with a spinning 3D
 * preview. Nearly everything goes through updateFields: it reads the Parse user, PlayerPrefs and
 * StoreInventory, assigns every button handler and rebuilds the previews. It runs from Start, from
 * each later OnEnable, and again whenever the name box, colour picker, ship picker or a failed
 * record reset reports back. The paid name and record resets check the soft-currency balance
 * before calling the market window's purchase callback. A record reset zeroes the user's fields at
 * once and keeps the old values in previousRecord, so resetRecordCallback can put them back if the
 * server transaction fails.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Facebook.Unity;
using Parse;
using System.Collections.Generic;

public class ProfileWindow : MonoBehaviour 
{
	public Button closeButton;
	public Button optionsButton;

	public Text userNameText;
	public Button userNameResetButton;
	public Button userNameSetButton;

	public Text recordText;
	public Button recordResetButton;

	public Button restorePurchasesButton;
	public GameObject restorePurchaseText;

	public Text faceBookName;
	public Button facbookLogOnButton;

	public Button perferredColorButton;

	/// <summary>
	/// These flags gate the paid reset buttons. While paidRecordResetEnabled is false the record
	/// reset button stays hidden. While paidUserNameResetEnabled is false the name row shows the
	/// "Change" button instead of the priced reset.
	/// </summary>
	public static bool paidRecordResetEnabled = false;
	public static bool paidUserNameResetEnabled = false;

	public Button lightFighterSlot;
	public Button mediumFighterSlot;
	public Button heavyFighterSlot;

	/// <summary>
	/// These are the item ids used for a slot when no ship is saved in PlayerPrefs, or when the
	/// saved ship's inventory balance is zero or less.
	/// </summary>
	public static string SMALL_SHIP_DEFAULT = "deepRoller_a";
	public static string MEDIUM_SHIP_DEFAULT = "striker_b";
	public static string HEAVY_SHIP_DEFAULT = "mirageBomber_c";
	public static string FORTRESS_DEFAULT = "fortressDefault";

	/// <summary>
	/// Each entry is matched by index to UIManager.instance.playerColors. The loop in updateFields
	/// indexes this list up to the colour count, so it needs at least that many buttons.
	/// </summary>
	public List<Button> colorButtons;
	public GameObject colorWindow;
	/// <summary>
	/// Each preview is destroyed and recreated on every updateFields call. It stays null until the
	/// first call, and also whenever the slot's market entry has no previewObject.
	/// </summary>
	private GameObject lightShipPreviewObject;
	private GameObject mediumShipPreviewObject;
	private GameObject heavyShipPreviewObject;

	public UserNameInputBox userNameBox;

	/// <summary>
	/// Unity calls OnEnable before Start on the first activation, so this flag stops OnEnable from
	/// filling the fields before Start has done so.
	/// </summary>
	bool hasStarted = false;

	void Start()
	{
		updateFields();
		hasStarted = true;
	}

	public void updateFields()
	{
		// Hiding the window triggers OnDisable, which also closes the colour picker.
		closeButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				gameObject.SetActive(false);
			});

		// The default state shows the set button and hides the reset button; the branches below
		// switch them when a paid reset applies.
		userNameSetButton.gameObject.SetActive(true);
		userNameResetButton.gameObject.SetActive(false);

		userNameSetButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				userNameBox.gameObject.SetActive(true);
				userNameBox.onCancelCallback = ()=>
				{
					updateFields();
				};

				userNameBox.onAcceptCallback = ()=>
				{
					updateFields();
				};
				
			},"accept");

		// A name of 16 or more characters is shown as "Username not set". A null or empty name
		// falls into the else branch and is shown as it is.
		if (!string.IsNullOrEmpty(UserManager.instance.loggedInUserName) && UserManager.instance.loggedInUserName.Length > 15)
		{
			userNameText.text = "Username not set";
		}
		else
		{
			userNameText.text = UserManager.instance.loggedInUserName;

			// The paid reset needs the flag to be on, a logged-in Parse user, and a Parse Username
			// shorter than 16 characters. When all three hold, the priced reset button takes the
			// place of the set button.
			if (paidUserNameResetEnabled && ParseUser.CurrentUser != null && ParseUser.CurrentUser.Username.Length < 16)
			{
				userNameResetButton.gameObject.SetActive(true);
				var resetUserNameEntry = ApplicationManager.instance.marketWindow.getMarketEntry("change_user_name");
				userNameResetButton.setText(resetUserNameEntry.price.ToString());

				userNameSetButton.gameObject.SetActive(false);

				userNameResetButton.setPointerEvent(PointerEventType.PointerDown, () =>
				{
					// On "Yes" the soft-currency balance is compared with the entry's price. With
					// enough credits the name box opens, and buyItemButtonCallback is called only
					// from its accept callback, so cancelling costs nothing. Without enough
					// credits the credits window opens instead.
					UserNotificationManager.instance.showConfirmationDialog(" Would you like to pay " + resetUserNameEntry.price + " credits to reset your User Name?",
					"Yes", 
					"Reset User Name", new UnityAction(() =>
				{
						if (StoreInventory.GetItemBalance("currency_soft") >= resetUserNameEntry.price)
						{
							userNameBox.gameObject.SetActive(true);
							userNameBox.onCancelCallback = ()=>
							{
								updateFields();
							};
							
							userNameBox.onAcceptCallback = ()=>
							{
								updateFields();
								ApplicationManager.instance.marketWindow.buyItemButtonCallback(null,resetUserNameEntry);
							};

						}
						else
						{
							ApplicationManager.instance.setCredtisWindowVisibility(true,true);
						}
					}),"No");
					
				},"accept");
			}
			else
			{
				// When no paid reset applies, the free set button stays visible with the label
				// "Change".
				userNameSetButton.setText("Change");
			}
		}

		// The button appears only when at least one game has been recorded. For example, a 0-0-0
		// record hides it, while 0-1-0 shows it.
		if (paidRecordResetEnabled && ParseUser.CurrentUser != null && 
			(ParseUser.CurrentUser.wins() + ParseUser.CurrentUser.losses() + ParseUser.CurrentUser.forfeits()) > 0)
		{
			recordResetButton.gameObject.SetActive(true);
			var resetRecordEntry = ApplicationManager.instance.marketWindow.getMarketEntry("reset_user_record");
			recordResetButton.setText(resetRecordEntry.price.ToString());
			
			recordResetButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				UserNotificationManager.instance.showConfirmationDialog(" Would you like to pay " + resetRecordEntry.price + " credits to reset your record?",
				"Yes", 
				"Reset Record", new UnityAction(() =>
				{
					if (StoreInventory.GetItemBalance("currency_soft") >= resetRecordEntry.price)
					{
						// The counts are kept as the x, y and z components of a Vector3, which
						// stores them as floats. resetRecordCallback writes them back if the
						// transaction fails.
						previousRecord = new Vector3(ParseUser.CurrentUser.wins(),ParseUser.CurrentUser.losses(),ParseUser.CurrentUser.forfeits());

						// The counts are zeroed locally before the transaction is queued, so the
						// updateFields call that follows already shows 0-0-0.
						// buyItemButtonCallback runs straight after queueing rather than after the
						// transaction succeeds; on an error, resetRecordCallback adds the price
						// back.
						ParseUser.CurrentUser["wins"] = 0; 
						ParseUser.CurrentUser["losses"] = 0; 
						ParseUser.CurrentUser["forfeits"] = 0; 

						updateFields();
						TransactionManager.instance.addTransaction("resetUserRecord",null,resetRecordCallback);
				
						ApplicationManager.instance.marketWindow.buyItemButtonCallback(null,resetRecordEntry);
						
					}
					else
					{
						ApplicationManager.instance.setCredtisWindowVisibility(true,true);
					}
					
				}),"No");
				
			},"accept");
		}
		else
		{
			recordResetButton.gameObject.SetActive(false);
		}
	
		// The Facebook button's label, its handler and the shown name follow FB.IsLoggedIn at the
		// moment of the refresh.
		if(FB.IsLoggedIn)
		{
			facbookLogOnButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				facebookLogOff();
			});
			facbookLogOnButton.setText("Log Out");

			faceBookName.text = UserManager.instance.loggedInFacebookName;
		}
		else
		{
			facbookLogOnButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				facebookLogOn();
			});
			facbookLogOnButton.setText("Log In");
			faceBookName.text = string.Empty;
		}
		// These defaults stand when there is no Parse user: the first colour, index 0, and an
		// empty record text.
		PlayerColor preferredColor = UIManager.instance.playerColors[0];
		int preferredColorIndex = 0;
		string userWinLossString = string.Empty;
		if (ParseUser.CurrentUser != null)
		{
			// The colour index is chosen in this order. A Parse "preferredColor" value comes first
			// and is also copied into PlayerPrefs. Next comes the PlayerPrefs value. Otherwise a
			// random index is picked; the int Random.Range excludes its upper bound, giving 0 to
			// Count-1, and that index is saved.
			if (ParseUser.CurrentUser.ContainsKey("preferredColor"))
			{
				preferredColorIndex =  ParseUser.CurrentUser.Get<int>("preferredColor");
				PlayerPrefs.SetInt("preferredColor",preferredColorIndex);
			}
			else if (PlayerPrefs.HasKey("preferredColor"))
			{
				preferredColorIndex =  PlayerPrefs.GetInt("preferredColor");
			}
			else
			{
				preferredColorIndex = Random.Range(0,UIManager.instance.playerColors.Count);
				PlayerPrefs.SetInt("preferredColor",preferredColorIndex);
			}

			// The text is built as "wins-losses-forfeits", with any missing key counted as 0. For
			// example, 5 wins, no losses key and 2 forfeits gives "5-0-2".
			if (ParseUser.CurrentUser.ContainsKey("wins"))
			{
				userWinLossString += ParseUser.CurrentUser.Get<int>("wins") + "-";
			}
			else
			{
				userWinLossString += "0" + "-";
			}
			if (ParseUser.CurrentUser.ContainsKey("losses"))
			{
				userWinLossString += ParseUser.CurrentUser.Get<int>("losses") + "-";
			}
			else
			{
				userWinLossString += "0"+ "-";
			}
			if (ParseUser.CurrentUser.ContainsKey("forfeits"))
			{
				userWinLossString += ParseUser.CurrentUser.Get<int>("forfeits");
			}				
			else
			{
				userWinLossString += "0";
			}
		}
		
		recordText.text = userWinLossString;
		
		// An out-of-range index leaves the button on the first colour, and the previews below skip
		// setting a highlight.
		if (preferredColorIndex >= 0 && preferredColorIndex < UIManager.instance.playerColors.Count)
		{	
			preferredColor = UIManager.instance.playerColors[preferredColorIndex];
		}
		
		perferredColorButton.setPointerEvent(PointerEventType.PointerDown, () =>
		{
			colorWindow.SetActive(true);
			setFightersEnabled(false);
		},"accept");
	
		perferredColorButton.setColor(preferredColor.color,true);
		perferredColorButton.setText(preferredColor.friendlyName);
		
		for (int i = 0; i < UIManager.instance.playerColors.Count; ++i)
		{
			// C# shares one variable i across all iterations of a for loop, so each handler
			// captures its own copy n. Without it, every button would see the final value of i.
			int n = i;
			colorButtons[i].setColor(UIManager.instance.playerColors[i].color,true);
			colorButtons[i].setText(UIManager.instance.playerColors[i].friendlyName);
			colorButtons[i].setPointerEvent(PointerEventType.PointerDown, () =>
			                                {
				// The choice is written to PlayerPrefs only. The next updateFields gives a
				// "preferredColor" key on the Parse user precedence over it.
				PlayerPrefs.SetInt("preferredColor",n);
				perferredColorButton.setColor(UIManager.instance.playerColors[n].color,true);
				perferredColorButton.setText(UIManager.instance.playerColors[n].friendlyName);

				ApplicationManager.instance.marketWindow.setFighterPreferredColor(UIManager.instance.playerColors[n].color);
				// Each preview that has a Fighter component is recoloured straight away, without
				// waiting for a refresh.
				Fighter fighter = lightShipPreviewObject.GetComponent<Fighter>();
				if(fighter != null)
				{
					fighter.setHighlightColor(UIManager.instance.playerColors[n].color);
				}
				fighter = null;
				fighter = mediumShipPreviewObject.GetComponent<Fighter>();
				if(fighter != null)
				{
					fighter.setHighlightColor(UIManager.instance.playerColors[n].color);
				}
				fighter = null;
				fighter = heavyShipPreviewObject.GetComponent<Fighter>();
				if(fighter != null)
				{
					fighter.setHighlightColor(UIManager.instance.playerColors[n].color);
				}

				// The previews were hidden when the picker opened; this brings them back and
				// closes the picker.
				setFightersEnabled(true);
				colorWindow.SetActive(false);
			},"accept");
		}
		
		//      Postion the preview light ship	
		if (lightShipPreviewObject != null)
		{
			// The previous preview is destroyed first, so repeated refreshes do not stack copies
			// under the slot.
			GameObject.Destroy(lightShipPreviewObject);
			lightShipPreviewObject = null;
		}
		// A saved ship is kept only while StoreInventory reports a balance above zero for it;
		// otherwise the slot falls back to the default.
		string lightShipName = SMALL_SHIP_DEFAULT;
		if (PlayerPrefs.HasKey("userSmallShip"))
		{
			lightShipName = PlayerPrefs.GetString("userSmallShip");
			if (StoreInventory.GetItemBalance(lightShipName) <= 0)
			{
				lightShipName = SMALL_SHIP_DEFAULT;
			}
		}
		MarketEntry lightShipEntry = getMarketEntryFromFighterName(lightShipName);

		if (lightShipEntry.previewObject != null)
		{
			lightShipPreviewObject = GameObject.Instantiate(lightShipEntry.previewObject);
			lightShipPreviewObject.transform.parent = lightFighterSlot.transform;
			float buttonScale = lightShipPreviewObject.transform.localScale.x;
			// The preview sits at the slot's origin, pushed along z by the entry's zDistance, and
			// is scaled uniformly by previewScale.
			lightShipPreviewObject.transform.localPosition = new Vector3(0,0,lightShipEntry.zDistance);
			lightShipPreviewObject.transform.localScale = Vector3.one * lightShipEntry.previewScale;
			
			Fighter fighter = lightShipPreviewObject.GetComponent<Fighter>();
			if(fighter != null)
			{
				// dontAutoSetLayer is set on the Fighter, then the preview and all of its children
				// are moved onto the "UI" layer.
				fighter.dontAutoSetLayer = true;
				lightShipPreviewObject.layer = LayerMask.NameToLayer("UI");
				lightShipPreviewObject.SetLayerRecursively(LayerMask.NameToLayer("UI"));
				if (preferredColorIndex >= 0 && preferredColorIndex < UIManager.instance.playerColors.Count)
				{	
					PlayerColor color = UIManager.instance.playerColors[preferredColorIndex];
					fighter.setHighlightColor(color.color);
				}
			}
			// Each freshly created preview gets its own spinning component, configured from the
			// entry's tilt and rotation speed.
			var spinning = lightShipPreviewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
			spinning.tiltVeiw = lightShipEntry.previewTilt;
			spinning.yRotationSpeed = lightShipEntry.previewRotationSpeed;
		}
		
		lightFighterSlot.setText(lightShipEntry.friendlyName);
		// Pressing the slot opens ship selection for this slot's fighter type and hides the menu.
		// It then enables the market camera and disables the target and space cameras. The
		// selection window's close button is reassigned here to reopen the market on the profile
		// tab.
		lightFighterSlot.setPointerEvent(PointerEventType.PointerDown, () =>
		{
			// The chosen ship comes back through selectShipCallback, which saves it and refreshes
			// this window.
			FighterManager.instance.shipSelectionWindow.showWindow(lightShipEntry.fighterType, lightShipEntry.friendlyName,new ShipSelectionWindow.SelectShipCallback(selectShipCallback));
			UIManager.instance.toggleMenu(false);
			PersistantData.instance.cameraRig.marketBlockCamera.GetComponent<Camera>().enabled = true;
			PersistantData.instance.cameraRig.targetCamera.GetComponent<Camera>().enabled = false;
			PersistantData.instance.cameraRig.spaceCamera.GetComponent<Camera>().enabled = false;
			
			FighterManager.instance.shipSelectionWindow.closeButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				FighterManager.instance.shipSelectionWindow.gameObject.SetActive(false);
				ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.profile,string.Empty,false);
			},"back");
		},"accept");
		

		//      Postion the preview medium ship	
		if (mediumShipPreviewObject != null)
		{
			// This follows the same steps as the light slot, keyed on "userMediumShip" and
			// MEDIUM_SHIP_DEFAULT.
			GameObject.Destroy(mediumShipPreviewObject);
			mediumShipPreviewObject = null;
		}
		string mediumShipName = MEDIUM_SHIP_DEFAULT;
		if (PlayerPrefs.HasKey("userMediumShip"))
		{
			mediumShipName = PlayerPrefs.GetString("userMediumShip");
			if (StoreInventory.GetItemBalance(mediumShipName) <= 0)
			{
				mediumShipName = MEDIUM_SHIP_DEFAULT;
			}
		}
		MarketEntry mediumShipEntry = getMarketEntryFromFighterName(mediumShipName);
		
		if (mediumShipEntry.previewObject != null)
		{
			mediumShipPreviewObject = GameObject.Instantiate(mediumShipEntry.previewObject);
			mediumShipPreviewObject.transform.parent = mediumFighterSlot.transform;
			float buttonScale = mediumFighterSlot.transform.localScale.x;
			mediumShipPreviewObject.transform.localPosition = new Vector3(0,0,mediumShipEntry.zDistance);
			mediumShipPreviewObject.transform.localScale = Vector3.one * mediumShipEntry.previewScale;
			
			Fighter fighter = mediumShipPreviewObject.GetComponent<Fighter>();
			if(fighter != null)
			{
				fighter.dontAutoSetLayer = true;
				mediumShipPreviewObject.layer = LayerMask.NameToLayer("UI");
				mediumShipPreviewObject.SetLayerRecursively(LayerMask.NameToLayer("UI"));
				if (preferredColorIndex >= 0 && preferredColorIndex < UIManager.instance.playerColors.Count)
				{	
					PlayerColor color = UIManager.instance.playerColors[preferredColorIndex];
					fighter.setHighlightColor(color.color);
				}
			}
			var spinning = mediumShipPreviewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
			spinning.tiltVeiw = mediumShipEntry.previewTilt;
			spinning.yRotationSpeed = mediumShipEntry.previewRotationSpeed;
		}
		
		mediumFighterSlot.setText(mediumShipEntry.friendlyName);
		mediumFighterSlot.setPointerEvent(PointerEventType.PointerDown, () =>
		{
			FighterManager.instance.shipSelectionWindow.showWindow(mediumShipEntry.fighterType, mediumShipEntry.friendlyName,new ShipSelectionWindow.SelectShipCallback(selectShipCallback));
			UIManager.instance.toggleMenu(false);
			PersistantData.instance.cameraRig.marketBlockCamera.GetComponent<Camera>().enabled = true;
			PersistantData.instance.cameraRig.targetCamera.GetComponent<Camera>().enabled = false;
			PersistantData.instance.cameraRig.spaceCamera.GetComponent<Camera>().enabled = false;
			
			FighterManager.instance.shipSelectionWindow.closeButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				FighterManager.instance.shipSelectionWindow.gameObject.SetActive(false);
				ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.profile,string.Empty,false);
			},"back");
		},"accept");

		//      Postion the preview heavy ship	
		if (heavyShipPreviewObject != null)
		{
			// This follows the same steps as the light slot, keyed on "userHeavyShip" and
			// HEAVY_SHIP_DEFAULT.
			GameObject.Destroy(heavyShipPreviewObject);
			heavyShipPreviewObject = null;
		}
		string heavyShipName = HEAVY_SHIP_DEFAULT;
		if (PlayerPrefs.HasKey("userHeavyShip"))
		{
			heavyShipName = PlayerPrefs.GetString("userHeavyShip");
			if (StoreInventory.GetItemBalance(heavyShipName) <= 0)
			{
				heavyShipName = HEAVY_SHIP_DEFAULT;
			}
		}
		MarketEntry heavyShipEntry = getMarketEntryFromFighterName(heavyShipName);
		
		if (heavyShipEntry.previewObject != null)
		{
			heavyShipPreviewObject = GameObject.Instantiate(heavyShipEntry.previewObject);
			heavyShipPreviewObject.transform.parent = heavyFighterSlot.transform;
			float buttonScale = heavyFighterSlot.transform.localScale.x;
			heavyShipPreviewObject.transform.localPosition = new Vector3(0,0,heavyShipEntry.zDistance);
			heavyShipPreviewObject.transform.localScale = Vector3.one * heavyShipEntry.previewScale;
			
			Fighter fighter = heavyShipPreviewObject.GetComponent<Fighter>();
			if(fighter != null)
			{
				fighter.dontAutoSetLayer = true;
				heavyShipPreviewObject.layer = LayerMask.NameToLayer("UI");
				heavyShipPreviewObject.SetLayerRecursively(LayerMask.NameToLayer("UI"));
				if (preferredColorIndex >= 0 && preferredColorIndex < UIManager.instance.playerColors.Count)
				{	
					PlayerColor color = UIManager.instance.playerColors[preferredColorIndex];
					fighter.setHighlightColor(color.color);
				}
			}
			var spinning = heavyShipPreviewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
			spinning.tiltVeiw = heavyShipEntry.previewTilt;
			spinning.yRotationSpeed = heavyShipEntry.previewRotationSpeed;
		}
		
		heavyFighterSlot.setText(heavyShipEntry.friendlyName);
		heavyFighterSlot.setPointerEvent(PointerEventType.PointerDown, () =>
		{
			FighterManager.instance.shipSelectionWindow.showWindow(heavyShipEntry.fighterType, heavyShipEntry.friendlyName,new ShipSelectionWindow.SelectShipCallback(selectShipCallback));
			UIManager.instance.toggleMenu(false);
			PersistantData.instance.cameraRig.marketBlockCamera.GetComponent<Camera>().enabled = true;
			PersistantData.instance.cameraRig.targetCamera.GetComponent<Camera>().enabled = false;
			PersistantData.instance.cameraRig.spaceCamera.GetComponent<Camera>().enabled = false;
			
			FighterManager.instance.shipSelectionWindow.closeButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				FighterManager.instance.shipSelectionWindow.gameObject.SetActive(false);
				ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.profile,string.Empty,false);
			},"back");
		},"accept");
	}

	/// <summary>
	/// This acts only when the transaction reports an error; on success the fields are already
	/// zeroed. On an error it shows a message, restores the counts from previousRecord, adds the
	/// entry's price back with AddCredits and refreshes the window.
	/// </summary>
	private void resetRecordCallback(ParseException error,Dictionary<string, object> requestParameters)
	{
		if (error != null)
		{
			UserNotificationManager.instance.showConfirmationDialog("Error resetting record.  Credits refunded",
				"Close",
				"Star Engine",null);

			var resetRecordEntry = ApplicationManager.instance.marketWindow.getMarketEntry("reset_user_record");

			ParseUser.CurrentUser["wins"] = previousRecord.x; 
			ParseUser.CurrentUser["losses"] = previousRecord.y; 
			ParseUser.CurrentUser["forfeits"] = previousRecord.z; 
			
			StoreInventory.AddCredits(resetRecordEntry.price);

			recordResetButton.gameObject.SetActive(true);
			updateFields();
		}
	}

	/// <summary>
	/// The previews are hidden while the colour picker is open and shown again when a colour is
	/// chosen.
	/// </summary>
	void setFightersEnabled(bool isEnabled)
	{
		lightShipPreviewObject.SetActive(isEnabled);
		mediumShipPreviewObject.SetActive(isEnabled);
		heavyShipPreviewObject.SetActive(isEnabled);
	}

	/// <summary>
	/// The fighter type selects the PlayerPrefs key that stores the chosen item id; any other type
	/// saves nothing. The market then reopens on the profile tab. updateUserShips receives true
	/// only when a current map state exists and is an online game. The final updateFields call
	/// rebuilds the slot previews from the new prefs.
	/// </summary>
	void selectShipCallback(MarketEntry chosenFighter)
	{
		switch (chosenFighter.fighterType)
		{
		case FighterType.light:
			PlayerPrefs.SetString("userSmallShip",chosenFighter.itemId);
			break;
		case FighterType.medium:
			PlayerPrefs.SetString("userMediumShip",chosenFighter.itemId);
			break;
		case FighterType.heavy:
			PlayerPrefs.SetString("userHeavyShip",chosenFighter.itemId);
			break;
		}

		ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.profile,string.Empty,false);
		
		bool isLive = false;
		if (GameManager.instance.currentMapState != null && GameManager.instance.currentMapState.isOnlineGame)
		{
			isLive = true;
		}
		
		GameManager.instance.updateUserShips(isLive);
		
		updateFields();
	}

	/// <summary>
	/// The loading screen shown here is hidden by setFacebookButtonStatus once UserManager reports
	/// the login result.
	/// </summary>
	void facebookLogOn()
	{
		ApplicationManager.instance.loadingScreen.gameObject.SetActive(true);
		UserManager.instance.facebookLogOn(setFacebookButtonStatus);
	}

	/// <summary>
	/// The button switches to "Log In" right after UserManager's log-off is called, without
	/// checking FB.IsLoggedIn.
	/// </summary>
	void facebookLogOff()
	{
		ApplicationManager.instance.loadingScreen.gameObject.SetActive(true);
		UserManager.instance.facebookLogOff();
		
		facbookLogOnButton.setPointerEvent(PointerEventType.PointerDown, () =>
		{
			facebookLogOn();
		});
		facbookLogOnButton.setText("Log In");
		faceBookName.text = string.Empty;
		UserNotificationManager.instance.showConfirmationDialog("You are now disconnected from facebook",
		                                                        "Close",
		                                                        "Star Engine",null);
	}

	/// <summary>
	/// The result argument is not read. The button state follows FB.IsLoggedIn, and the loading
	/// screen is hidden in both branches.
	/// </summary>
	void setFacebookButtonStatus(Facebook.Unity.ILoginResult result)
	{
		if(FB.IsLoggedIn)
		{
			UserNotificationManager.instance.showConfirmationDialog("You are now logged into facebook",
			                                                        "Close",
			                                                        "Star Engine",null);

			facbookLogOnButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				facebookLogOff();
			});
			facbookLogOnButton.setText("Log Out");
			
			faceBookName.text = UserManager.instance.loggedInFacebookName;
		}
		else
		{
			facbookLogOnButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				facebookLogOn();
			});
			facbookLogOnButton.setText("Log In");
			faceBookName.text = string.Empty;
		
		}	
		ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);
	}

	/// <summary>
	/// This is a linear scan of the market's fighters. It returns the first entry whose itemId
	/// equals the name, or null when none matches.
	/// </summary>
	MarketEntry getMarketEntryFromFighterName(string itemName)
	{
		MarketEntry entry = null;
		foreach (MarketEntry fighter in ApplicationManager.instance.marketWindow.fighters)
		{
			if (itemName == fighter.itemId)
			{
				entry = fighter;
				break;
			}
		}
		return entry;
	}

	/// <summary>
	/// The restore button and its caption are always shown or hidden together.
	/// </summary>
	public void setRestorePurchasesAvailable(bool available)
	{
		restorePurchasesButton.gameObject.SetActive(available);
		restorePurchaseText.SetActive(available);
	}

	/// <summary>
	/// This is shared between the record reset handler in updateFields and resetRecordCallback, and
	/// holds the counts from just before the latest reset.
	/// </summary>
	Vector3 previousRecord;

	/// <summary>
	/// Each time the window is shown again after Start, it is rebuilt from the current user and
	/// PlayerPrefs.
	/// </summary>
	void OnEnable()
	{
		if (hasStarted)
		{
			updateFields();
		}
	}

	void OnDisable()
	{
		// The colour picker is closed so that it is not already open the next time the window
		// appears.
		colorWindow.SetActive(false);
	}
}
