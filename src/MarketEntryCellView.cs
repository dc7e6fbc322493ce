/*
 * A scroll-list cell that fills its widgets from a MarketEntry. SetData first resets every widget
 * to a default look. It then either draws the entry as a plain divider or wires the preview, buy
 * and launch handlers, depending on whether the entry is purchaseable and consumable. The cell
 * keeps the last entry and the preview clone it spawned between calls, and RefreshCellView replays
 * SetData with the stored entry. The reset at the top matters because the same cell can later be
 * given a different entry.
 */
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MarketEntryCellView : EnhancedScrollerCellView
{
	public PreviewFrame previewFrame;
	
	public Button buyButton;
	
	public Button launchButton;
	
	public Text description;
	
	public Text infoText;
	
	public Image backGroudImage;
	
	public Image borderImage;
	
	public Color defaultBackGroundColor;
	
	public Color pageBreakColor;
	
	/// <summary>
	/// Clone of the entry's preview prefab, owned by this cell; it is destroyed when a page break
	/// or an image preview takes its place.
	/// </summary>
	private GameObject previewObject;
	
	public Color launchButtonColor;
	
	public GameObject highlight;
	
	public List<Image> resourceSlots;
	
	/// <summary>
	/// Last entry passed to SetData; it stays null until the first non-null call, so
	/// RefreshCellView does nothing before then.
	/// </summary>
	private MarketEntry marketEntry;
	
	public void SetData(MarketEntry entry)
	{
		// A null entry leaves the widgets and the stored entry as they were.
		if (entry == null)
		{
			return;
		}
		marketEntry = entry;
		// Restore every widget to its non-divider default first, since an earlier call may have
		// hidden buttons, changed text or colors, or attached handlers.
		previewFrame.gameObject.SetActive(true);
		previewFrame.objectName.text = entry.friendlyName;
		previewFrame.button.removeAllPointerEvents();
		description.text = entry.description;
		buyButton.gameObject.SetActive(true);
		buyButton.removeAllPointerEvents();
		launchButton.removeAllPointerEvents();
		launchButton.gameObject.SetActive(false);
		buyButton.setText(entry.price.ToString());
		buyButton.interactable = true;
		buyButton.setIgnoreText(string.Empty);
		infoText.text = string.Empty;
		backGroudImage.color = defaultBackGroundColor;
		launchButton.setColor(defaultBackGroundColor);
		launchButton.setColor(launchButtonColor);
		previewFrame.button.removeAllPointerEvents();
		borderImage.gameObject.SetActive(true);
		highlight.SetActive(true);
		// Resource icons all start hidden; only the image-less branch shows them again, one per
		// listed resource.
		foreach (Image resourceSlot in resourceSlots)
		{
			resourceSlot.gameObject.SetActive(false);
		}
		// A page break is drawn as a colored divider: every button, the border and the highlight
		// are hidden, any spawned preview is destroyed, and the entry's description moves into
		// infoText while the description field is cleared.
		if (entry.pageBreak)
		{
			backGroudImage.color = pageBreakColor;
			previewFrame.objectName.text = string.Empty;
			description.text = string.Empty;
			launchButton.gameObject.SetActive(false);
			buyButton.gameObject.SetActive(false);
			borderImage.gameObject.SetActive(false);
			highlight.SetActive(false);
			previewFrame.button.image.sprite = null;
			previewFrame.button.setColor(Color.clear);
			if (previewObject != null)
			{
				Object.Destroy(previewObject);
				previewObject = null;
			}
			previewFrame.gameObject.SetActive(false);
			infoText.text = entry.description;
		}
		else
		{
			// Pressing the preview expands it under the lower market object and zeroes the
			// scroller's velocity so the list stops moving while the preview opens.
			previewFrame.button.setPointerEvent(PointerEventType.PointerDown, delegate
			{
				// The position computed here is replaced by the fixed value on the next line, so
				// only the fixed offset reaches expandPreview.
				Vector3 localPosition = ApplicationManager.instance.cameraRig.marketBlockCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.27f, 200f));
				localPosition = new Vector3(0, -172, -300);
				previewFrame.expandPreview(localPosition, ApplicationManager.instance.marketWindow.lowerMarketObject.transform, ApplicationManager.instance.marketWindow.previewMasks);
				ApplicationManager.instance.marketWindow.menuScroller.Velocity = Vector2.zero;
			}, "accept");
			// Consumables show the held quantity and stay buyable; a non-consumable with a
			// positive balance becomes a disabled Acquired button, and one with zero balance can
			// be bought.
			if (entry.purchaseable)
			{
				if (entry.consumable)
				{
					buyButton.setIgnoreText("Quantity: " + StoreInventory.GetItemBalance(entry.itemId));
					buyButton.setPointerEvent(PointerEventType.PointerDown, delegate
					{
						ApplicationManager.instance.marketWindow.buyItemButtonCallback(buyButton, entry);
					});
				}
				else if (StoreInventory.GetItemBalance(entry.itemId) > 0)
				{
					buyButton.setText("Acquired");
					buyButton.interactable = false;
					buyButton.removeAllPointerEvents();
				}
				else
				{
					buyButton.setPointerEvent(PointerEventType.PointerDown, delegate
					{
						ApplicationManager.instance.marketWindow.buyItemButtonCallback(buyButton, entry);
					});
				}
			}
			else
			{
				// Entries that cannot be bought show the launch button instead; a consumable only
				// shows its quantity on a clear button and gets no press handler.
				buyButton.gameObject.SetActive(false);
				launchButton.gameObject.SetActive(true);
				if (entry.consumable)
				{
					launchButton.setText(string.Empty);
					launchButton.setColor(Color.clear);
					launchButton.setIgnoreText("Quantity: " + StoreInventory.GetItemBalance(entry.itemId));
				}
				else
				{
					launchButton.setText("Launch");
					launchButton.setIgnoreText(string.Empty);
					launchButton.setPointerEvent(PointerEventType.PointerDown, delegate
					{
						// A missing key reads as 0, so the briefing choice needs a stored index of
						// 3 or more and the item id Parallax; otherwise an existing campaign save
						// brings up an overwrite warning, and with neither the entry's map loads
						// at once.
						int availableCampaignIndex = PlayerPrefs.GetInt("AvailableCampaignIndex");
						if (entry.itemId == "Parallax" && availableCampaignIndex > 2)
						{
							UserNotificationManager.instance.showConfirmationDialog("Would you like to see introduction briefing?", "Yes", "Star Engine", delegate
							{
								ApplicationManager.instance.marketWindow.loadMap("Parallax");
							}, "No", delegate
							{
								ApplicationManager.instance.marketWindow.loadMap("E1L1");
							});
						}
						else if (ApplicationManager.instance.campaignSaveExists())
						{
							UserNotificationManager.instance.showConfirmationDialog("This will overwrite previous Auto Save, continue? (Previous Save in Games Menu)", "Continue", "Warning", delegate
							{
								ApplicationManager.instance.marketWindow.loadMap(entry.itemId);
							}, "Cancel", null);
						}
						else
						{
							ApplicationManager.instance.marketWindow.loadMap(entry.itemId);
						}
					}, "accept");
				}
			}
			// An image preview replaces the 3D one: the button shows the sprite at full white and
			// any spawned clone is destroyed.
			if (entry.imagePreview != null)
			{
				previewFrame.button.setColor(Color.white);
				previewFrame.button.image.sprite = entry.imagePreview;
				if (previewObject != null)
				{
					Object.Destroy(previewObject);
				}
			}
			else
			{
				// With no image, the button is made transparent, and one resource icon is filled
				// for each map resource, in list order.
				previewFrame.button.image.sprite = null;
				previewFrame.button.setColor(Color.clear);
				for (int i = 0; i < entry.resourcesAvailableOnMap.Count; i++)
				{
					ResourceType key = entry.resourcesAvailableOnMap[i];
					resourceSlots[i].gameObject.SetActive(true);
					resourceSlots[i].sprite = ResourceManager.instance.resourceSprites[key];
				}
				if (previewObject != entry.previewObject)
				{
					if (previewObject != null)
					{
						Object.Destroy(previewObject);
						previewObject = null;
					}
					if (entry.previewObject != null)
					{
						previewObject = Object.Instantiate(entry.previewObject);
						foreach (TrailRenderer trailRenderer in previewObject.GetComponentsInChildren<TrailRenderer>())
						{
							trailRenderer.enabled = false;
						}
						// Fighter clones move to the UI layer with automatic layer setting turned
						// off and take the saved preferred color; an absent key means index 0, and
						// an out-of-range index leaves the tint unchanged.
						Fighter fighter = previewObject.GetComponent<Fighter>();
						if (fighter != null)
						{
							fighter.dontAutoSetLayer = true;
							previewObject.layer = LayerMask.NameToLayer("UI");
							previewObject.SetLayerRecursively(LayerMask.NameToLayer("UI"));
							int colorIndex = 0;
							if (PlayerPrefs.HasKey("preferredColor"))
							{
								colorIndex = PlayerPrefs.GetInt("preferredColor");
							}
							if (colorIndex >= 0 && colorIndex < UIManager.instance.playerColors.Count)
							{
								PlayerColor playerColor = UIManager.instance.playerColors[colorIndex];
								fighter.setHighlightColor(playerColor.color);
							}
						}
						// The clone sits at the entry's depth under the preview frame, scaled
						// evenly by previewScale. The spinner fields are set right after
						// AddComponent, before its Start runs.
						previewObject.transform.parent = previewFrame.transform;
						previewObject.transform.localPosition = new Vector3(0f, 0f, entry.zDistance);
						previewObject.transform.localScale = Vector3.one * entry.previewScale;
						MarketShowcaseSpinning marketShowcaseSpinning = previewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
						marketShowcaseSpinning.tiltVeiw = entry.previewTilt;
						marketShowcaseSpinning.yRotationSpeed = entry.previewRotationSpeed;
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the cell from the stored entry.
	/// </summary>
	public override void RefreshCellView()
	{
		if (marketEntry != null)
		{
			SetData(marketEntry);
		}
	}
}
