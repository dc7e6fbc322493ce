/*
 * Shows a window that lists the owned fighters of one fighter type in a scroller and previews the
 * chosen one as a spinning copy under the selected-ship slot. showWindow activates the window,
 * starts the preview for the given name, fills the list through loadData and hides the FastSwitch
 * button. A click on a cell goes through buttonSelector to onSelect, which rebuilds the preview a
 * frame later. The accept button hands the selected entry to the stored callback and deactivates
 * the window, and OnDisable then destroys the preview unless dontDestroyFighterOnClose is set, and
 * restores the switch button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

public class ShipSelectionWindow : MonoBehaviour, IEnhancedScrollerDelegate 
{
	public EnhancedScroller shipScroller;
	public UniqueButtonSelector buttonSelector;
	private List<MarketEntry> fighters;
	public BattleSpaceCellView battleSpaceCellPrefab;
	private int scrollerIndex;
	public Button selectedShipSlot;
	public Button closeButton;
	public Button acceptButton;
	public Text FighterTypeText;
	/// <summary>
	/// Receives the whole chosen market entry when the player accepts.
	/// </summary>
	public delegate void SelectShipCallback(MarketEntry selectedShip);

	private SelectShipCallback onSelectShip;
	public FighterType fighterTypeToShow { get; set;}
	public bool dontDestroyFighterOnClose { get; set;}

	private MarketEntry selectedShip;
	private GameObject selectedShipPreviewObject;
	/// <summary>
	/// Visibility of the FastSwitch button, saved in showWindow so OnDisable can put it back.
	/// </summary>
	private bool previousActive;

	void Start()
	{
		buttonSelector.buttons = new List<Button>();
		// Every selection made through the shared button selector ends up in onSelect.
		buttonSelector.selectCallback = onSelect;
		buttonSelector.defaultSelected = 1;
		shipScroller.Delegate = this;
		// Accept fires on pointer down, not on click release.
		acceptButton.setPointerEvent(PointerEventType.PointerDown, () => { acceptButtonCallback(); });
	}

	/// <summary>
	/// Rebuilds the list from owned fighters of the requested type, and puts the "NewGame" map
	/// entry first when at least one purchasable, visible fighter of that type is still unowned.
	/// </summary>
	public void loadData(FighterType fighterType)
	{
		fighters = new List<MarketEntry> ();
		MarketEntry defaultFighterEntry =  null;
		bool addDefaultFighter = true;
		// The "NewGame" entry is changed in place on the shared maps list, retyped as a ship of
		// the requested fighter type.
		foreach (MarketEntry map in ApplicationManager.instance.marketWindow.maps) {
			if (map.itemId == "NewGame")
			{
				map.type = MarketEntryType.ship;
				map.fighterType = fighterType;
				defaultFighterEntry = map;
				break;
			}

		}

		// The market list is walked backwards, so owned fighters appear in reverse market order.
		for(int i = ApplicationManager.instance.marketWindow.fighters.Count-1; i >= 0 ; i--)
		{
			MarketEntry fighter = ApplicationManager.instance.marketWindow.fighters[i];
			if (!fighter.pageBreak && fighter != null)
			{
				//use a store id and get the inventory balance to determine if the fighter is in our inventory
				if (StoreInventory.GetItemBalance(fighter.itemId) > 0 && fighter.fighterType == fighterType)
				{
					fighters.Add(fighter);
				}
				else if (fighter.purchaseable && !fighter.hiddenInMarket && fighter.fighterType == fighterType)
				{
					// Setting addDefaultFighter to false is the condition that makes the default
					// entry get inserted below.
					addDefaultFighter = false;
				}
			}
		}

		// Example: with market order A, B, C, where A and B are owned and C is purchasable but
		// unowned, the list becomes NewGame, B, A.
		if (defaultFighterEntry != null && !addDefaultFighter)
		{
			fighters.Insert(0, defaultFighterEntry);
		}

		// The position is reset before ReloadData so the list opens at its first cell.
		shipScroller.ScrollPosition = 0f;
		shipScroller.ReloadData();

		// A saved index above zero is centred at once, without a tween.
		if (scrollerIndex > 0) {
			shipScroller.JumpToDataIndex (scrollerIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate, 0f, null);
		}
	}

	/// <summary>
	/// Returns the first owned fighter whose friendlyName matches exactly, or null for an unknown
	/// or unowned name, which leaves the current selection and preview as they were.
	/// </summary>
	private MarketEntry friendlyNameToMarketEntry(string friendlyName)
	{
		MarketEntry matchedEntry = null;
		foreach(MarketEntry fighter in ApplicationManager.instance.marketWindow.fighters)
		{
			if (!fighter.pageBreak && fighter != null)
			{
				//use a store id and get the inventory balance to determine if the fighter is in our inventory
				if (StoreInventory.GetItemBalance(fighter.itemId) > 0)
				{
					if (friendlyName == fighter.friendlyName)
					{
						matchedEntry = fighter;
						break;
					}
				}
			}
		}

		return matchedEntry;
	}

	void onSelect(Button selectedButton)
	{
		setShipSelected (selectedButton.getText ());

	}

	void setShipSelected(string friendlyName)
	{
		StartCoroutine (setShipEnumerator (friendlyName));

	}

	IEnumerator setShipEnumerator(string friendlyName)
	{
		// Because of this first wait, the name is resolved a frame later, after showWindow has
		// finished loading the list. The wait after Destroy gives the deferred removal of the old
		// preview a frame before the new one is made.
		yield return null;
		MarketEntry entry = friendlyNameToMarketEntry (friendlyName);

		if (entry != null) {
			selectedShip = entry;

			if (selectedShipPreviewObject != null) 
			{
				Destroy (selectedShipPreviewObject);
				yield return null;
			}
			//before we instantiate an object, store our orignal scale factor
			float previousScale = entry.previewObject.transform.localScale.x;
			selectedShipPreviewObject = Instantiate (entry.previewObject);
			//after instantiation, store our parent scale factor then parent it
			//get the difference in the parent scale factor and the child scale factor
			float scaleFactor = selectedShipPreviewObject.transform.localScale.x / previousScale;
			// With worldPositionStays true, the instance keeps its world transform, and its local
			// scale is adjusted by the slot's scale.
			selectedShipPreviewObject.transform.SetParent (selectedShipSlot.transform, true);
			//multiply the scale factor by the difference between our parent scale and the child scale factor;
			scaleFactor = scaleFactor * (selectedShipPreviewObject.transform.localScale.x / previousScale);
			previousScale = selectedShipPreviewObject.transform.localScale.x;
			


			//set the position
			selectedShipPreviewObject.transform.localPosition = new Vector3(0f, 0f, entry.zDistance * 3f);
			selectedShipPreviewObject.transform.localScale = Vector3.one * 2f * entry.previewScale;
			scaleFactor = selectedShipPreviewObject.transform.localScale.x / previousScale;
			Fighter fighter = selectedShipPreviewObject.GetComponent<Fighter>();
			if (fighter != null) {
				fighter.dontAutoSetLayer = true;
				// Fighters go onto the UI layer, children included, and are tinted with the saved
				// preferred colour. A missing preference means colour 0, and an index outside
				// playerColors leaves the tint as it is.
				selectedShipPreviewObject.layer = LayerMask.NameToLayer ("UI");
				selectedShipPreviewObject.SetLayerRecursively (LayerMask.NameToLayer ("UI"));
				int colorIndex = 0;
				if (PlayerPrefs.HasKey ("preferredColor"))
				{
					colorIndex = PlayerPrefs.GetInt ("preferredColor");
				}
				if (colorIndex >= 0 && colorIndex < UIManager.instance.playerColors.Count)
				{
					PlayerColor shipColor = UIManager.instance.playerColors [colorIndex];
					fighter.setHighlightColor (shipColor.color);
				}
			}
			// The spinner takes its tilt and rotation speed from the entry.
			MarketShowcaseSpinning spinning = selectedShipPreviewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
			spinning.tiltVeiw = entry.previewTilt;
			spinning.yRotationSpeed = entry.previewRotationSpeed;


			selectedShipSlot.setText (entry.friendlyName);
		}
	}

	public void showWindow(FighterType fighterType, string selectedShipFriendlyName, SelectShipCallback selectionCallback)
	{
		gameObject.SetActive (true);

		onSelectShip = selectionCallback;
		// The preview coroutine starts before loadData, but its name lookup doesn't depend on the
		// list.
		setShipSelected (selectedShipFriendlyName);
		loadData (fighterType);
		FighterTypeText.text = fighterType.ToString () + " Fighters:";
		fighterTypeToShow = fighterType;

		buttonSelector.setButtonSelected (selectedShipFriendlyName);
		previousActive = FastSwitch.instance.switchButton.gameObject.activeSelf;
		FastSwitch.instance.switchButton.gameObject.SetActive (false);

	}

	void acceptButtonCallback()
	{
		// Without a callback or a resolved selection, the window just closes.
		if (onSelectShip != null && selectedShip != null) {
			onSelectShip (selectedShip);
		}
		gameObject.SetActive (false);
	}

	#region Implementation of IEnhancedScrollerDelegate

	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		// fighters is only created in loadData, so the count depends on showWindow having run.
		return fighters.Count;
	}

	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		return 200f;
	}

	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		// Cells come from the scroller's pool for the prefab and are bound to the entry and the
		// shared selector each time they are reused.
		BattleSpaceCellView cellView = scroller.GetCellView (battleSpaceCellPrefab) as BattleSpaceCellView;
		cellView.SetData (fighters [dataIndex], buttonSelector);
		return cellView;
	}

	#endregion

	void OnDisable()
	{
		// dontDestroyFighterOnClose keeps the preview alive for one close only, because it is
		// cleared right after.
		if (selectedShipPreviewObject != null && dontDestroyFighterOnClose == false) {
			Destroy (selectedShipPreviewObject);
		}
		dontDestroyFighterOnClose = false;
		FastSwitch.instance.switchButton.gameObject.SetActive (previousActive);
	}
}
