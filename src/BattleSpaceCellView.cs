/*
 * A reusable scroller cell that shows one market entry: its name, a spinning 3D preview under
 * previewSlot, and icons for the resources on a map. SetData refills the cell each time it is
 * handed an entry, adds its button to the shared UniqueButtonSelector and wires the button's
 * pointer-down handler. An entry with itemId "NewGame" becomes a "More" tile that opens the market
 * window on the maps or fighters tab. It also sets the market's close button to bring back the
 * menu it came from. Any other entry just selects this cell's button in the selector.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine.Events;


public class BattleSpaceCellView : EnhancedScrollerCellView {
    public Text mapName;
    public GameObject previewSlot;
    /// <summary>
    /// The preview instance this cell owns; the old one is destroyed before a new one is made.
    /// </summary>
    GameObject previewObject;
    public Button button;
    /// <summary>
    /// Entry from the latest SetData call; the resource icon loop reads it.
    /// </summary>
    MarketEntry marketEntry;
    UniqueButtonSelector buttonSelector;
    public GameObject highlight;
    /// <summary>
    /// Filled in order from the entry's resource list, so there must be at least as many slots as
    /// resources on a map, or the indexing throws.
    /// </summary>
    public List<Image> resourceSlots;
    public void SetData (MarketEntry entry, UniqueButtonSelector _buttonSelector) {
        mapName.text = entry.friendlyName;
        buttonSelector = _buttonSelector;
        marketEntry = entry;
        // Handlers from earlier SetData calls are cleared before the one for this entry is set.
        button.removeAllPointerEvents();
        button.interactable = true;

        highlight.SetActive(true);

        // Every resource icon starts hidden; only the regular-entry branch turns some back on, so
        // a More tile shows none.
        foreach (Image img in resourceSlots) {
            img.gameObject.SetActive(false);
        }

        
        

        // The More tile always rebuilds its preview and hides the highlight that regular entries
        // show.
        if (entry.itemId == "NewGame") {
            mapName.text = "More";
            

            if (previewObject != null) {
                Destroy(previewObject);
                previewObject = null;
            }
            highlight.SetActive(false);
            previewObject = Instantiate(entry.previewObject);
            previewObject.transform.parent = previewSlot.transform;
            previewObject.transform.localPosition = new Vector3(0, 0, entry.zDistance);
            previewObject.transform.localScale = Vector3.one * entry.previewScale;
            var spinning = previewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
            spinning.tiltVeiw = entry.previewTilt;
            spinning.yRotationSpeed = entry.previewRotationSpeed;

            // The button is added only when missing, so a reused cell is not listed twice in the
            // selector.
            if(_buttonSelector.buttons.IndexOf(button) < 0) {
                _buttonSelector.buttons.Add(button);
            }

            // A ShufflePreview inside the preview gets the purchased maps, or the purchased ships
            // of the entry's fighter type, to cycle through; other entry types leave it as it was.
            var shuffler = previewObject.GetComponentInChildren<ShufflePreview>();
            if (shuffler != null) {
                if (entry.type == MarketEntryType.map) {
                    shuffler.previewsToCycleThrough = ApplicationManager.instance.marketWindow.getPurchasedMaps(true);
                }
                else if (entry.type == MarketEntryType.ship) {
                    shuffler.previewsToCycleThrough = ApplicationManager.instance.marketWindow.getPurchasedShips(entry.fighterType, true);
                }
            }
            
            // The entry whose name matches the selector's current selection gets a
            // non-interactable button, so the selected entry can't be pressed again.
            if (_buttonSelector.currentSelectedButtonText() == entry.friendlyName) {
                button.interactable = false;
            }
            else {
                button.interactable = true;
            }

            // On press the market is shown with dontDisableMarketBlockOnClose set and the HUD
            // attributes hidden; the entry type then decides which menu is hidden and which tab
            // opens.
            button.setPointerEvent(PointerEventType.PointerDown, () => {
                ApplicationManager.instance.marketWindow.visible = true;
                ApplicationManager.instance.marketWindow.dontDisableMarketBlockOnClose = true;
                UIManager.instance.hudAttributes.gameObject.SetActive(false);

                if (entry.type == MarketEntryType.map) {
                    UIManager.instance.newGameMenuPrefab.gameObject.SetActive(false);
                    ApplicationManager.instance.marketWindow.setActiveTab(MarketTab.maps);

                    // Closing the market hides it, shows the new-game menu again and reloads its
                    // data.
                    ApplicationManager.instance.marketWindow.setCloseButtonFunction(() => {
                        ApplicationManager.instance.marketWindow.visible = false;
                        UIManager.instance.newGameMenuPrefab.gameObject.SetActive(true);
                        UIManager.instance.newGameMenuPrefab.loadData();
                    });
                }
                else if (entry.type == MarketEntryType.ship) {
                    // The flag is set before the ship window is deactivated, and the market then
                    // centers on the section named after the window's fighter type followed by
                    // "_fighters".
                    FighterManager.instance.shipSelectionWindow.dontDestroyFighterOnClose = true;
                    FighterManager.instance.shipSelectionWindow.gameObject.SetActive(false);
                    ApplicationManager.instance.marketWindow.setActiveTab(MarketTab.fighters);
                    ApplicationManager.instance.marketWindow.centerOnSection(FighterManager.instance.shipSelectionWindow.fighterTypeToShow.ToString() + "_fighters");


                    // Closing the market shows the ship window again and reloads it for this
                    // entry's fighter type.
                    ApplicationManager.instance.marketWindow.setCloseButtonFunction(() => {
                        ApplicationManager.instance.marketWindow.visible = false;
                        FighterManager.instance.shipSelectionWindow.gameObject.SetActive(true);
                        FighterManager.instance.shipSelectionWindow.loadData(entry.fighterType);
                    });

                }
            }, "accept");
        }
        else {

            // A fresh instance is made whenever the held preview differs from the entry's prefab
            // reference.
            if (previewObject != entry.previewObject) {
                if (previewObject != null) {
                    Destroy(previewObject);
                    previewObject = null;
                }
                previewObject = Instantiate(entry.previewObject);

                var fighter = previewObject.GetComponent<Fighter>();

                // Fighter previews have automatic layering turned off and are moved, with all
                // their children, to the UI layer.
                if (fighter != null) {
                    fighter.dontAutoSetLayer = true;
                    previewObject.layer = LayerMask.NameToLayer("UI");
                    previewObject.SetLayerRecursively(LayerMask.NameToLayer("UI"));


                    // The color index falls back to 0 when no preference is saved; an index
                    // outside playerColors leaves the fighter's highlight unchanged.
                    int colorIndex = 0;
                    if (PlayerPrefs.HasKey("preferredColor"))
                    {
                        colorIndex = PlayerPrefs.GetInt("preferredColor");
                    }

                    if (colorIndex >= 0 && colorIndex < UIManager.instance.playerColors.Count)
                    {
                        var color = UIManager.instance.playerColors[colorIndex];
                        fighter.setHighlightColor(color.color, false);
                    }
                }

                // For example, a map with two resources shows slots 0 and 1 with those resources'
                // sprites, and the rest stay hidden.
                for (int i = 0; i < marketEntry.resourcesAvailableOnMap.Count; i++) {
                    var resource = marketEntry.resourcesAvailableOnMap[i];
                    resourceSlots[i].gameObject.SetActive(true);
                    resourceSlots[i].sprite = ResourceManager.instance.resourceSprites[resource];
                }

                previewObject.transform.parent = previewSlot.transform;
                previewObject.transform.localPosition = new Vector3(0, 0, entry.zDistance);
                previewObject.transform.localScale = Vector3.one * entry.previewScale;
                var spinning = previewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
                spinning.tiltVeiw = entry.previewTilt;
                spinning.yRotationSpeed = entry.previewRotationSpeed;

                if(_buttonSelector.buttons.IndexOf(button) < 0) {
                    _buttonSelector.buttons.Add(button);
                }
                if (_buttonSelector.currentSelectedButtonText() == entry.friendlyName) {
                    button.interactable = false;
                }
                else {
                    button.interactable = true;
                }
            }

            // A regular entry only selects this cell's button when pressed.
            button.setPointerEvent(PointerEventType.PointerDown, () => {
                setMapSelected(this);
            }, string.Empty);
        }
    }

    /// <summary>
    /// Selects this cell's own button through the selector stored by SetData, so SetData must have
    /// run first.
    /// </summary>
    public void setMapSelected(BattleSpaceCellView cell) {
        buttonSelector.setButtonSelected(button, true);
    }


}
