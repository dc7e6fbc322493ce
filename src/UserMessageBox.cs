/*
 * A Unity panel for writing a short text message to chosen players in
 * GameManager.instance.outsidePlayers and queuing it as a "message" PlayerAction. OnEnable fills
 * playerRows by index from outsidePlayers and the map state and hides the spare rows. Start then
 * wires the buttons, caps the input, restores a pending message draft and runs selectAll.
 * Selection lives in each row's selected flag, and sendMessage relies on rows and players sharing
 * indexes. Enabling and disabling the panel sets and clears UIManager.instance.showingMenu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Crosstales.BWF.Manager;
using Parse;

public class UserMessageBox : MonoBehaviour {
    /// <summary>
    /// Applied as inputArea.characterLimit in Start, so typed text stops at 80 characters.
    /// </summary>
    private const int MAX_MESSAGE_SIZE = 80;

    public Button acceptButton;
    public Button backButton;
    public Button closeButton;
    public Text title;
    public Text messageArea;
    public InputField inputArea;
    /// <summary>
    /// Must hold at least as many rows as outsidePlayers, because OnEnable and sendMessage both
    /// index rows by player index.
    /// </summary>
    public List<PlayerMessageRow> playerRows;
    public Button selectAllButton;
    public Sprite toggleOnSprite;
    public Sprite toggleOffSprite;

    // Use this for initialization
    void Start() {
        // onEndEdit fires once editing finishes, so the bad-word filter rewrites the whole text
        // then rather than on each keystroke.
        inputArea.onEndEdit.AddListener((string text) => {
                this.onEdit ();
			} );

        // Back clears the draft before hiding, while close below hides and keeps the text for the
        // next opening.
        backButton.setPointerEvent (PointerEventType.PointerDown, () => {
                this.inputArea.text = string.Empty;
                base.gameObject.SetActive (false);
        } , "back");

        closeButton.setPointerEvent (PointerEventType.PointerDown, () => {
                base.gameObject.SetActive (false);
        } , "back");

        acceptButton.setPointerEvent (PointerEventType.PointerDown, () => {
                this.sendMessage ();
        } , "accept");
        inputArea.characterLimit = MAX_MESSAGE_SIZE;

        // Reloads the text of the first queued "message" action from its originTerritory field, so
        // reopening shows the message still waiting to send.
        if (PlayerActionManager.instance.playerActions != null) {
            for (int i = 0; i < PlayerActionManager.instance.playerActions.Count; i++) {
                if (PlayerActionManager.instance.playerActions[i].actionType == "message") {
                    inputArea.text = PlayerActionManager.instance.playerActions[i].originTerritory;
                    break;
                }
            }
        }

        selectAllButton.setPointerEvent (PointerEventType.PointerDown, () => {
                this.selectAll ();
        }, "accept");
        // Unity runs Start after the first OnEnable, so the rows are already filled; this selects
        // every row unless all are already selected, in which case it clears them.
        selectAll();
    }

    private void onEdit() {
        inputArea.text = BadWordManager.ReplaceAll(inputArea.text);
    }

    /// <summary>
    /// Only rows below the player count are read, so a selected hidden row adds no recipient.
    /// </summary>
    private void sendMessage() {
        List<string> players = new List<string>();
        for (int i = 0; i < GameManager.instance.outsidePlayers.Count; i++) {
            Player player = GameManager.instance.outsidePlayers[i];
            if (playerRows[i].selected) {
                players.Add(player.objectId);
            }
        }

        // With no recipients the user is told and the panel stays open.
        if (players.Count < 1) {
			UserNotificationManager.instance.showConfirmationDialog ("Must choose at least one player to send message", "Close", "Star Engine", null, string.Empty, null, false);
            return;
        }

        // Trimming makes whitespace-only text count as empty, and then nothing is queued and the
        // panel stays open without any notice.
        string message = inputArea.text.Trim();
        if (!string.IsNullOrEmpty(message)) {
            // Only the first queued "message" action is removed before the new one is added, so
            // sending again replaces one pending message instead of stacking another.
            int removerIndex = -1;
            if (PlayerActionManager.instance.playerActions != null) {
                for (int i = 0; i < PlayerActionManager.instance.playerActions.Count; i++) {
                    if (PlayerActionManager.instance.playerActions[i].actionType == "message") {
                        removerIndex = i;
                        break;
                    }
                }

                if (removerIndex >= 0) {
                    PlayerActionManager.instance.playerActions.RemoveAt(removerIndex);
                }
            }

            // Recipients travel as a JSON array of objectId strings, for example ["a","b"].
            PlayerActionManager.instance.addActionToActionQueue(new PlayerAction("message", 0, message, Newtonsoft.Json.JsonConvert.SerializeObject(players), 0, 0));
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Out-of-range indexes are ignored.
    /// </summary>
    private void togglePlayerSelected(int index) {
        if (index >= 0 && index < playerRows.Count) {
            setPlayerSelected(index, !playerRows[index].selected);
        }
    }

    private void setPlayerSelected(int index, bool selected) {
        if (index >= 0 && index < playerRows.Count) {
            playerRows[index].selected = selected;
            // Clearing any row also turns the select-all sprite off, but selecting one never turns
            // it on; only selectAll does that.
            if (selected) {
                playerRows[index].toggleButton.image.sprite = toggleOnSprite;
            } else {
                playerRows[index].toggleButton.image.sprite = toggleOffSprite;
                selectAllButton.image.sprite = toggleOffSprite;
            }
        }
    }

    /// <summary>
    /// If any row is unselected, every row is selected; otherwise all are cleared. For example,
    /// [true,false,true] becomes all true. An empty list clears, and hidden rows count too.
    /// </summary>
    private void selectAll() {
        bool selectAll = false;
        for (int i = 0; i < playerRows.Count; i++) {
            if (!playerRows[i].selected) {
                selectAll = true;
                break;
            }
        }

        if (selectAll) {
            for (int i = 0; i < playerRows.Count; i++) {
                setPlayerSelected(i, true);
            }
            selectAllButton.image.sprite = toggleOnSprite;
        } else {
            for (int i = 0; i < playerRows.Count; i++) {
                setPlayerSelected(i, false);
            }
            selectAllButton.image.sprite = toggleOffSprite;
        }
    }

    private void OnEnable() {
        // Without a map state the rows keep their old contents, but showingMenu is still set.
        if (GameManager.instance.currentMapState != null) {
            List<string> ignoredPlayers = null;

            if (GameManager.instance.currentMapState.ignoredPlayers != null) {
                // The map keys ignore lists by the current user's objectId; a missing entry leaves
                // ignoredPlayers null, which the ignore-button branch below handles.
                GameManager.instance.currentMapState.ignoredPlayers.TryGetValue(ParseUser.CurrentUser.ObjectId, out ignoredPlayers);
            }

            int i = 0;
            // playerRecord is reset for each player, so a player with no map entry shows an empty
            // record.
            string playerRecord = string.Empty;
            for (; i < GameManager.instance.outsidePlayers.Count; i++) {
                // The handlers capture j, a fresh copy for each player, because i is shared across
                // iterations and equals the count once the loop ends.
                int j = i;
                Player player = GameManager.instance.outsidePlayers[i];
                playerRecord = string.Empty;
                // There is no break, so the last matching entry wins; the record reads
                // wins-losses-forfeits, for example 3-1-0, and friendlyName is overwritten on the
                // shared Player.
                foreach (PlayerData playerData in GameManager.instance.currentMapState.players) {
                    if (player.objectId == playerData.userId) {
                        player.friendlyName = playerData.playerName;
                        playerRecord = playerData.wins + "-";
                        playerRecord += playerData.losses + "-";
                        playerRecord += playerData.forfeits;
                    }
                }
                playerRows[i].record.text = playerRecord;
                playerRows[i].gameObject.SetActive(true);
                playerRows[i].playerName.text = player.friendlyName;

                // Handlers are registered again on each opening; once confirmed, the friend is
                // added and only this row's button, found through j, is hidden.
                if (UserManager.instance.isFriendAlready(player.objectId)) {
                    playerRows[i].addButton.gameObject.SetActive(false);
                } else {
                    playerRows[i].addButton.interactable = true;
                    playerRows[i].addButton.setText("Add");
                    playerRows[i].addButton.gameObject.SetActive(true);
                    playerRows[i].addButton.setPointerEvent(PointerEventType.PointerDown, () => {
                        UserNotificationManager.instance.showConfirmationDialog("Would you like to add " + player.coloredFriendlyName + " as a friend?", "Add", "Add Friend", () => {
                            UserManager.instance.addFriend(player.objectId);
                            playerRows[j].addButton.gameObject.SetActive(false);
                        }, "Cancel");
                    }, "accept");
                }

                playerRows[i].blockButton.gameObject.SetActive(false);
                playerRows[i].ignoreButton.setText("Ignore");

                // A player already in the list is labelled "Ignored" and ignorePlayer gets true;
                // everyone else gets "Ignore" and false.
                if (ignoredPlayers != null) {
                    if (ignoredPlayers.Contains(player.objectId)) {
                        playerRows[i].ignoreButton.setPointerEvent(PointerEventType.PointerDown, () => {
                            UserManager.instance.ignorePlayer(player, playerRows[j].ignoreButton, true);
                        }, "accept");

                        playerRows[i].ignoreButton.setText("Ignored");
                    } else {
                        playerRows[i].ignoreButton.setPointerEvent(PointerEventType.PointerDown, () => {
                            UserManager.instance.ignorePlayer(player, playerRows[j].ignoreButton, false);
                        }, "accept");
                    }
                } else {
                    playerRows[i].ignoreButton.setPointerEvent(PointerEventType.PointerDown, () => {
                        UserManager.instance.ignorePlayer(player, playerRows[j].ignoreButton, false);
                    }, "accept");
                }

                // Each row is tinted with its player's color at 0.3 alpha.
                playerRows[i].playerButton.setColor(player.playerColor.color.setAlpha(0.3f));
                playerRows[i].toggleButton.setPointerEvent(PointerEventType.PointerDown, () => {
                    togglePlayerSelected(j);
                }, "accept");
                playerRows[i].playerButton.setPointerEvent(PointerEventType.PointerDown, () => {
                    togglePlayerSelected(j);
                }, "accept");
                // Reapplies the row's existing flag so its sprite matches, keeping selections
                // across openings.
                setPlayerSelected(i, playerRows[i].selected);
            }

            // Continues from where the first loop stopped and hides every row past the player
            // count.
            for (; i < playerRows.Count; i++) {
                playerRows[i].gameObject.SetActive(false);
            }
        }

        UIManager.instance.showingMenu = true;
    }

    private void OnDisable() {
        UIManager.instance.showingMenu = false;
    }
}
