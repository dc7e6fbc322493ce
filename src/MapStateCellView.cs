/*
 * Fills one reusable list cell from either a saved game state or an online matchmaking request,
 * resetting every widget first because a scroller cell view shows different rows over time. Both
 * SetData overloads look up the map's market entry through getMarketEntryOfMap to build a spinning
 * 3D preview and a friendly title. They then lay out the shared infoBox rows bottom-aligned under
 * a header row. Finally they bind the launch, delete and preview buttons to callbacks on the
 * application, game, user and notification singletons, which act only when the player presses a
 * button or a countdown runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using Parse;

public class MapStateCellView : EnhancedScrollerCellView
{
    public PreviewFrame previewSlot;
    /// <summary>
    /// Clone of the current market entry's preview prefab, parented under previewSlot; it is owned
    /// by this cell and destroyed before being replaced or when a page break is shown.
    /// </summary>
    private GameObject previewObject;
    public Button launchButton, deleteButton, newGameButton;
    public Image backGroudImage, borderImage;
    public Text mapName, descriptionText;
    public CountDownTextBox expireText;
    public Text infoText;
    public InfoBox infoBox;
    public Color defaultBackGroundColor, pageBreakColor, newGameBackgroundColor, headerBackgroundColor;
    public GameObject highlight;
    public Sprite defaultBackgroundSprite;
    public List<Image> resourceSlots;
    /// <summary>
    /// Shows a saved game in one of four layouts: a page-break header, the "NewGame" pseudo-entry,
    /// an online invitation from another user, or a regular game with a per-player stats table.
    /// </summary>
    public void SetData(MapState mapState)
    {
        // Clear text, countdown, handlers and visibility left over from whatever game this cell
        // showed before, so a stale timer or button callback cannot act on the wrong game.
        infoText.text = string.Empty;
        descriptionText.text = string.Empty;
        expireText.textBox.text = string.Empty;
        mapName.text = string.Empty;
        expireText.clearTargetTime();
        launchButton.gameObject.SetActive(true);
        deleteButton.gameObject.SetActive(true);
        newGameButton.gameObject.SetActive(false);
        launchButton.setText("Launch");
        launchButton.removeAllPointerEvents();
        deleteButton.removeAllPointerEvents();
        newGameButton.removeAllPointerEvents();
        backGroudImage.color = defaultBackGroundColor;
        backGroudImage.sprite = defaultBackgroundSprite;
        borderImage.gameObject.SetActive(true);
        highlight.SetActive(true);
        previewSlot.gameObject.SetActive(true);
        previewSlot.button.image.sprite = null;
        previewSlot.button.setColor(Color.clear);
        previewSlot.objectName.text = string.Empty;
        previewSlot.button.removeAllPointerEvents();
        // Resource icons are always hidden here; neither overload turns any back on.
        foreach (var item in resourceSlots)
        {
            item.gameObject.SetActive(false);
        }
        // Re-show every info row and make its turn marker and tint fully transparent; the branches
        // below hide or recolour rows as needed.
        for (var i = 0; i < infoBox.rows.Count; i++)
        {
            infoBox.rows[i].gameObject.SetActive(true);
            infoBox.rows[i].selectedImage.color = infoBox.rows[i].selectedImage.color.setAlpha(0f);
            infoBox.rows[i].backgroundImage.color = infoBox.rows[i].backgroundImage.color.setAlpha(0f);
        }

        // A page break uses mapName as its heading text instead of a map id, so it skips the
        // market lookup and hides the buttons, border and info box.
        if (mapState.pageBreak)
        {
            backGroudImage.color = pageBreakColor;
            highlight.SetActive(false);
            mapName.text = string.Empty;
            launchButton.gameObject.SetActive(false);
            deleteButton.gameObject.SetActive(false);
            borderImage.gameObject.SetActive(false);
            expireText.textBox.text = string.Empty;
            previewSlot.button.image.sprite = null;
            previewSlot.button.image.color = Color.clear;
            if (previewObject != null)
            {
                Destroy(previewObject);
                previewObject = null;
            }
            infoText.text = mapState.mapName;
            infoBox.gameObject.SetActive(false);
        }
        else
        {
            // Returns null when no market or campaign entry matches the id, in which case the
            // preview and title are left as they are.
            MarketEntry previewObjectMarketEntry = getMarketEntryOfMap(mapState.mapName);
            if (previewObjectMarketEntry != null && previewObject != previewObjectMarketEntry.previewObject)
            {
                // Destroy the old clone before making a new one, so only one preview object lives
                // under the slot at a time.
                if (previewObject != null)
                {
                    Destroy(previewObject); 
                    previewObject = null;
                }

                if (previewObjectMarketEntry.previewObject != null)
                {
                    // The clone sits at the slot's origin pushed along z by zDistance (default
                    // -100), is scaled uniformly by previewScale, and spins with the entry's tilt
                    // and rotation speed.
                    previewObject = Instantiate(previewObjectMarketEntry.previewObject); previewObject.transform.parent = previewSlot.transform;
                    previewObject.transform.localPosition = new Vector3(0f, 0f, previewObjectMarketEntry.zDistance);
                    previewObject.transform.localScale = Vector3.one * previewObjectMarketEntry.previewScale;
                    MarketShowcaseSpinning showcaseSpinning = previewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
                    showcaseSpinning.tiltVeiw = previewObjectMarketEntry.previewTilt;
                    showcaseSpinning.yRotationSpeed = previewObjectMarketEntry.previewRotationSpeed;
                }
            }
                
            // "NewGame" is a pseudo-state that turns the cell into a button opening the new-game
            // menu instead of a saved game.
            if (mapState.mapName == "NewGame")
            {
                backGroudImage.color = pageBreakColor;
                backGroudImage.sprite = null;
                borderImage.gameObject.SetActive(false);
                mapName.text = "New Game";
                
                previewSlot.button.image.sprite = null;
                previewSlot.button.image.color = Color.clear;
                infoText.text = "New Game";
                descriptionText.text = "Start a new local or online game.";
                infoBox.gameObject.SetActive(false);
                deleteButton.gameObject.SetActive(false);
                launchButton.gameObject.SetActive(false);
                newGameButton.gameObject.SetActive(true);
                infoText.text = string.Empty;
                expireText.textBox.text = string.Empty;
                backGroudImage.color = newGameBackgroundColor;
                highlight.SetActive(false);
                newGameButton.setPointerEvent(PointerEventType.PointerDown, () =>
               {
                   UIManager.instance.showNewGameMenu();
               }, "accept");
                // The new-game preview cycles through the maps the player has bought, which it
                // reads from ShufflePreview's list.
                ShufflePreview shufflePreview = previewObject.GetComponentInChildren<ShufflePreview>();
                if (shufflePreview != null)
                {
                    shufflePreview.previewsToCycleThrough = ApplicationManager.instance.marketWindow.getPurchasedMaps();
                }

            }
            else if (mapState.round == 0 && !mapState.createdByRandom && mapState.isOnlineGame && mapState.players[0].userId != ParseUser.CurrentUser.ObjectId)
            {
                launchButton.setText("Accept");
                deleteButton.setText("Decline");

                // Tapping the preview expands it under the market's lower object with a fixed
                // rotation and stops the menu scroller, so the list does not keep drifting behind
                // the expanded view.
                previewSlot.button.setPointerEvent(PointerEventType.PointerDown, () =>
                {
                    Vector3 newRotation = new Vector3(0, -172, -300);
                    previewSlot.expandPreview(newRotation, ApplicationManager.instance.marketWindow.lowerMarketObject.transform, ApplicationManager.instance.marketWindow.previewMasks);
                    ApplicationManager.instance.marketWindow.menuScroller.Velocity = Vector2.zero;

                }, "accept");
                descriptionText.text = mapState.notificationDescription;
                infoBox.gameObject.SetActive(false);
                // If the invitation expires before being answered the game is removed locally
                // rather than forfeited.
                expireText.setTargetTime(mapState.expireTime.fromUnixTime(), () =>
                {
                    ApplicationManager.instance.removeGame(mapState);
                }, string.Empty, string.Empty);
                deleteButton.setPointerEvent(PointerEventType.PointerDown, () =>
                {
                    // Declining goes through a confirmation dialog; the game is then forfeited and
                    // the market list reloaded so this cell is rebuilt.
                    UserNotificationManager.instance.showConfirmationDialog("Are you sure you want to decline this invitation?", "Decline", "Decline Invitation", () =>
                    {
                        ApplicationManager.instance.forfeitGame(mapState); ApplicationManager.instance.marketWindow.reloadData();
                    });
                }, "accept");

                launchButton.setPointerEvent(PointerEventType.PointerDown, () =>
                {
                    // Accepting asks for notification permission first and loads the game only in
                    // that request's callback.
                    UserManager.instance.tryEnableNotifications(delegate
                   {
                       GameManager.instance.loadGame(mapState);
                   });

                }, "accept");
                if (previewObjectMarketEntry != null)
                {
                    mapName.text = previewObjectMarketEntry.friendlyName;
                }
            }
            else
            {
                // Online games forfeit when their countdown ends and offer Forfeit on the delete
                // button; offline games are deleted instead.
                if (mapState.isOnlineGame)
                {
                    expireText.setTargetTime(mapState.expireTime.fromUnixTime(), () =>
                        {
                            ApplicationManager.instance.forfeitGame(mapState);
                        }, string.Empty, string.Empty);
                    deleteButton.setText("Forfeit");
                    deleteButton.setPointerEvent(PointerEventType.PointerDown, () =>
                    {
                        UserNotificationManager.instance.showConfirmationDialog("Are you sure you want to forfeit this game? This is a permanant action", "Forfeit", "Forfeit Game", () =>
                            {
                                ApplicationManager.instance.forfeitGame(mapState); ApplicationManager.instance.marketWindow.reloadData();
                            });
                    }, "accept");

                }
                else
                {
                    // Campaign saves get no countdown; they show the "Campaign Auto Save" label
                    // set further down.
                    if (!mapState.isCampaignGame)
                    {
                        expireText.setTargetTime(mapState.expireTime.fromUnixTime(), () =>
                        {
                            ApplicationManager.instance.removeGame(mapState);
                        }, string.Empty, string.Empty);
                    }
                    deleteButton.setText("Delete");
                    deleteButton.setPointerEvent(PointerEventType.PointerDown, () =>
                                                 {
                        UserNotificationManager.instance.showConfirmationDialog("Are you sure you want to delete this game? This is a permanant action", "Delete", "Delete Game", () =>
                            {
                                ApplicationManager.instance.removeGame(mapState); ApplicationManager.instance.marketWindow.reloadData();
                            });
                                                 }, "accept");

                }
                previewSlot.button.setPointerEvent(PointerEventType.PointerDown, () =>
                {
                    Vector3 newRotation = new Vector3(0, -172, -300);
                    previewSlot.expandPreview(newRotation, ApplicationManager.instance.marketWindow.lowerMarketObject.transform, ApplicationManager.instance.marketWindow.previewMasks);
                    ApplicationManager.instance.marketWindow.menuScroller.Velocity = Vector2.zero;

                }, "accept");
                // A state with no map id stops here, leaving the info rows as reset above and
                // binding no launch handler.
                if (string.IsNullOrEmpty(mapState.mapName))
                {
                    return;
                }
                if (previewObjectMarketEntry != null)
                {
                    mapName.text = previewObjectMarketEntry.friendlyName;
                }
                if (mapState.isCampaignGame)
                {
                    expireText.textBox.text = "Campaign Auto Save";
                }
                infoBox.gameObject.SetActive(true);
                // The header row index depends on player count so the table bottom-aligns: 3
                // players gives header 2 and players 3–5, 4 gives header 1 and players 2–5, 5 or
                // more gives header 0, so for 3 to 5 players the last player row is index 5.
                int row = 0;
                if (mapState.players.Count < 4)
                {
                    row = 2;
                }
                else if (mapState.players.Count == 4)
                {
                    row = 1;
                }
                for (int i = 0; i < row; i++)
                {
                    infoBox.rows[i].gameObject.SetActive(false);
                }
                // The header reuses the territories, armies and cards columns for the Owned,
                // Fighters and Cards labels.
                infoBox.rows[row].backgroundImage.color = headerBackgroundColor;
                infoBox.rows[row].playerName.text = "Player";
                infoBox.rows[row].territories.text = "Owned";
                infoBox.rows[row].armies.text = "Fighters";
                infoBox.rows[row].cards.text = "Cards";
                // From here row is the first player row, so player i is shown at row + i.
                row++;
                // A negative playersTurn marks the row of the last entry in playerTypes in white;
                // otherwise the current player's row gets that player's colour. Example: 4
                // players, header 1, row 2, playersTurn 1 marks row 3.
                if (mapState.playersTurn < 0)
                {
                    infoBox.rows[mapState.playerTypes.Count - 1 + row].selectedImage.color = Color.white;
                }
                else
                {
                    PlayerData playersTurn = mapState.players[mapState.playersTurn];

                    PlayerColor playerColor = UIManager.instance.playerColors[playersTurn.color];
                    infoBox.rows[mapState.playersTurn + row].selectedImage.color = playerColor.color;
                }
                // Walks the immutable player list; index i also selects playerTypes and the owner
                // passed to the ownership counts, so these lists are read in step with it.
                for (int i = 0; i < mapState.immutablePlayers.Count; i++)
                {
                    PlayerData pd = mapState.immutablePlayers[i];
                    Color backGroundColor = Color.white;
                    // A negative colour index leaves the row white; otherwise the row is tinted
                    // with that player colour at 30% alpha.
                    if (pd.color >= 0)
                    {
                        PlayerColor playerColor = UIManager.instance.playerColors[pd.color];
                        backGroundColor = playerColor.color;
                    }
                    // opener and closer are empty wrappers around every cell's text.
                    string opener = string.Empty;
                    string closer = string.Empty;

                    // Players beyond the available rows are not drawn, but row still advances so
                    // later indices stay aligned.
                    if (row < infoBox.rows.Count)
                    {
                        infoBox.rows[row].gameObject.SetActive(true);
                        infoBox.rows[row].backgroundImage.color = backGroundColor;
                        infoBox.rows[row].backgroundImage.color = infoBox.rows[row].backgroundImage.color.setAlpha(0.3f);

                        infoBox.rows[row].playerName.text = opener + pd.playerName + closer;
                        // In offline games Neutral players' counts are taken for owner -1 rather
                        // than their list index.
                        if (!mapState.isOnlineGame && mapState.playerTypes[i] == "Neutral")
                        {
                            infoBox.rows[row].armies.text = opener + TerritoryManager.instance.getNumberOfArmiesOwnedByPlayer(-1, mapState) + closer;
                            infoBox.rows[row].territories.text = opener + TerritoryManager.instance.getNumberOfTerritoriesOwnedByPlayer(-1, mapState) + closer;

                        }
                        else
                        {
                            infoBox.rows[row].armies.text = opener + TerritoryManager.instance.getNumberOfArmiesOwnedByPlayer(i, mapState) + closer;
                            infoBox.rows[row].territories.text = opener + TerritoryManager.instance.getNumberOfTerritoriesOwnedByPlayer(i, mapState) + closer;

                        }
                        // Cards default to 0 and are replaced by the size of the player's list in
                        // reinforcementCards, keyed by userId; offline Neutral players always show
                        // 0.
                        infoBox.rows[row].cards.text = opener + "0" + closer;
                        List<int> cardList = null;
                        if (mapState.reinforcementCards != null)
                        {
                            mapState.reinforcementCards.TryGetValue(pd.userId, out cardList);
                            if (cardList != null)
                            {
                                if (!mapState.isOnlineGame && mapState.playerTypes[i] == "Neutral")
                                {
                                    infoBox.rows[row].cards.text = opener + "0" + closer;
                                }
                                else
                                {
                                    infoBox.rows[row].cards.text = opener + cardList.Count + closer;
                                }
                            }
                            else
                            {
                                infoBox.rows[row].cards.text = opener + "0" + closer;
                            }
                        }
                    }
                    row++;
                }

                // Hide every row below the last player so rows shown for a previous game don't
                // remain.
                for (; row < infoBox.rows.Count; row++)
                {
                    infoBox.rows[row].gameObject.SetActive(false);
                }
                // Online games request notification permission before loading, as with an accepted
                // invitation; offline games load at once.
                launchButton.setPointerEvent(PointerEventType.PointerDown, () =>
                                             {
                    if (mapState.isOnlineGame)
                    {
                        UserManager.instance.tryEnableNotifications(delegate
                        {
					        GameManager.instance.loadGame(mapState);
                        });
                    }
                    else
                    {
                        GameManager.instance.loadGame(mapState);
                    }
						

					}, "accept");
            }
        }
    }
    /// <summary>
    /// Shows a pending online match request: no launch button, a Leave button, and a table of
    /// joined users and open seats.
    /// </summary>
    public void SetData(ParseObject mapRequest)
    {
        
        infoText.text = string.Empty;
        descriptionText.text = string.Empty;
        expireText.textBox.text = string.Empty;
        newGameButton.removeAllPointerEvents();
        deleteButton.gameObject.SetActive(true);
        newGameButton.gameObject.SetActive(false);
        launchButton.gameObject.SetActive(false);
        launchButton.removeAllPointerEvents();
        deleteButton.removeAllPointerEvents();
        backGroudImage.color = defaultBackGroundColor;
        backGroudImage.sprite = defaultBackgroundSprite;
        borderImage.gameObject.SetActive(true);
        expireText.clearTargetTime();
        foreach (var item in resourceSlots)
        {
            item.gameObject.SetActive(false);
        }
        // expireTime is optional; when it runs out the request is left with the flag set to true,
        // the timer cleared and the list reloaded.
        if (mapRequest.ContainsKey("expireTime"))
        {
            expireText.setTargetTime(mapRequest.Get<long>("expireTime").fromUnixTime(), () =>
                {
                    ApplicationManager.instance.leaveMapRequest(mapRequest, true);
                    expireText.clearTargetTime();
                    ApplicationManager.instance.marketWindow.reloadData();
                }, string.Empty, string.Empty);
        }
        deleteButton.setText("Leave");
        deleteButton.setPointerEvent(PointerEventType.PointerDown, () =>
                                     {
            UserNotificationManager.instance.showConfirmationDialog("Are you sure you want to leave this Battle Space Request? This is a permanant action", "Leave", "Leave Request", () =>
                {
                    ApplicationManager.instance.leaveMapRequest(mapRequest); ApplicationManager.instance.marketWindow.reloadData();
                });
                
					
                                     }, "accept");

        // The request's mapName field drives the same preview rebuild and title lookup as the
        // saved-game overload.
        MarketEntry mapNameMarketEntry = getMarketEntryOfMap(mapRequest.Get<string>("mapName"));
        if (mapNameMarketEntry != null && previewObject != mapNameMarketEntry.previewObject)
        {
            if (previewObject != null)
            {
                Destroy(previewObject);
                previewObject = null;
            }

            if (mapNameMarketEntry.previewObject != null)
            {
                previewObject = Instantiate(mapNameMarketEntry.previewObject); previewObject.transform.parent = previewSlot.transform;
                previewObject.transform.localPosition = new Vector3(0f, 0f, mapNameMarketEntry.zDistance);
                previewObject.transform.localScale = Vector3.one * mapNameMarketEntry.previewScale;
                MarketShowcaseSpinning showcaseSpinning = previewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
                showcaseSpinning.tiltVeiw = mapNameMarketEntry.previewTilt;
                showcaseSpinning.yRotationSpeed = mapNameMarketEntry.previewRotationSpeed;
            }
        }

        if (mapNameMarketEntry != null)
        {
            mapName.text = mapNameMarketEntry.friendlyName;
        }
        // users, userNames, wins, losses and forfeits are parallel lists indexed by joined player;
        // numberOfPlayers is the total seat count.
        int numberOfPlayers = mapRequest.Get<int>("numberOfPlayers");
        IList<string> usersId = mapRequest.Get<IList<string>>("users");
        int numberOfJoinedPlayers = usersId.Count;
        IList<string> usersName = mapRequest.Get<IList<string>>("userNames");
        IList<int> usersWins = mapRequest.Get<IList<int>>("wins");
        IList<int> usersLoses = mapRequest.Get<IList<int>>("losses");
        IList<int> usersForfeits = mapRequest.Get<IList<int>>("forfeits");
        infoBox.gameObject.SetActive(true);
        // Same bottom-aligned layout as saved games. Example: 4 seats with 2 joined gives header
        // 1, joined rows 2–3 and waiting rows 4–5.
        int row = 0;
        if (numberOfPlayers < 4)
        {
            row = 2;
        }
        else if (numberOfPlayers == 4)
        {
            row = 1;
        }
        for (int i = 0; i < row; i++)
        {
            infoBox.rows[i].gameObject.SetActive(false);
        }
        infoBox.rows[row].gameObject.SetActive(true);
        infoBox.rows[row].backgroundImage.color = headerBackgroundColor;
        infoBox.rows[row].playerName.text = "Player";
        // For requests the three stat columns are relabelled Wins, Losses and Forfeits, and the
        // territories, armies and cards labels hold those values.
        infoBox.rows[row].territories.text = "Wins";
        infoBox.rows[row].armies.text = "Losses";
        infoBox.rows[row].cards.text = "Forfeits";
        infoBox.rows[row].selectedImage.color = Color.clear;
        row++;
        int playerIndex = 0;
        for (; playerIndex < numberOfJoinedPlayers; playerIndex++)
        {
            infoBox.rows[row].gameObject.SetActive(true);
            infoBox.rows[row].backgroundImage.color = Color.yellow.setAlpha(0.4f);
            // Prefer the Facebook name found for the user id and fall back to the name stored in
            // the request.
            string name = UserManager.instance.getFacebookNameFromObjectId(usersId[playerIndex]);
            if (!string.IsNullOrEmpty(name))
            {
                infoBox.rows[row].playerName.text = name;
            }
            else
            {
                infoBox.rows[row].playerName.text = usersName[playerIndex];
            }
            infoBox.rows[row].territories.text = usersWins[playerIndex].ToString();
            infoBox.rows[row].armies.text = usersLoses[playerIndex].ToString();
            infoBox.rows[row].cards.text = usersForfeits[playerIndex].ToString();
            infoBox.rows[row].selectedImage.color = Color.clear;
            row++;
        }

        // Each unfilled seat gets a grey "Waiting" row with dashes, continuing playerIndex from
        // the joined count.
        for (; playerIndex < numberOfPlayers; playerIndex++)
        {
            infoBox.rows[row].gameObject.SetActive(true);
            infoBox.rows[row].backgroundImage.color = Color.gray.setAlpha(0.4f);
            infoBox.rows[row].playerName.text = "Waiting";
            infoBox.rows[row].armies.text = "-";
            infoBox.rows[row].territories.text = "-";
            infoBox.rows[row].cards.text = "-";
            infoBox.rows[row].selectedImage.color = Color.clear;
            row++;
        }

        for (; row < infoBox.rows.Count; row++)
        {
            infoBox.rows[row].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Looks up a map id first among market maps, then among campaign games. The campaign id "E1L1"
    /// resolves to the "Parallax" entry, and the first match wins. Returns null when nothing
    /// matches, which both callers check.
    /// </summary>
    MarketEntry getMarketEntryOfMap(string mapName)
    {
        MarketEntry entryToReturn = null;
        foreach (MarketEntry item in ApplicationManager.instance.marketWindow.maps)
        {
            if (mapName == item.itemId)
            {
                entryToReturn = item;
                break;
            }
        }
        if (entryToReturn == null)
        {
            foreach (MarketEntry item in ApplicationManager.instance.marketWindow.campaignGames)
            {
                if (mapName == "E1L1" && item.itemId == "Parallax")
                {
                    entryToReturn = item;
                    break;
                }
                if (mapName == item.itemId)
                {
                    entryToReturn = item;
                    break;
                }
            }
        }
        return entryToReturn;
    }
}
