/*
 * Runs the reinforcement-card hand and the purchasable power cards for the player whose turn it
 * is. Awarded cards go into a player's hand and onto a shared list of UI buttons. Selecting
 * buttons builds a set that checkValueForCards prices and exchangeCardsForArmies turns into
 * placeable fighters and a queued trade action. setCardsVisible switches the whole card view,
 * saving and restoring HUD state and forcing a trade when a local hand holds five or more cards.
 * Power cards take one item from StoreInventory, queue a consume transaction and a player action,
 * and the reinforce card runs as coroutines that move armies through one reused warp object.
 */
using Parse;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class CardManager : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; the rest of the class calls its own methods through this reference
    /// as well as directly.
    /// </summary>
    public static CardManager instance { get; private set; }
    public const int MAX_NUMBER_OF_POWERCARDS = 3;

    /// <summary>
    /// Card prefabs indexed by card type number; awardCard clones the entry at the chosen index, so
    /// the order here decides which type each index produces.
    /// </summary>
    public Card[] cardInstances;

    /// <summary>
    /// Running reward for the next trade when progressive trade-in is on. Start sets it to 4, and
    /// only a call to checkValueForCards with isTrade set advances it.
    /// </summary>
    int progressiveTradeInAmount;

    /// <summary>
    /// Cards the user has picked in the open hand. It is cleared each time setCardsVisible runs,
    /// and onSelectCard adds or removes one card per click.
    /// </summary>
    List<Card> selectedCards;
    /// <summary>
    /// Whether the hand view is open. updatePowerQuantities refreshes counts only while this is
    /// true, and toggleCards flips it.
    /// </summary>
    bool cardsVisible;

    /// <summary>
    /// Power cards played so far, each holding a card type string and a player index into
    /// GameManager.players. setCardsVisible draws one used-card slot per entry.
    /// </summary>
    public List<PowerCard> playedPowerCards { get; set; }

    public Button tradeButton;
    /// <summary>
    /// Buttons that show the hand, one per card position. They must be assigned through
    /// setCardButtons before a card is awarded or a hand is shown, because those paths index this
    /// list without a null check.
    /// </summary>
    List<Button> cardButtons;

    /// <summary>
    /// Territory the reinforce card takes armies from; loadReinforce needs it set, and
    /// executeReinforceCard and cancelReinforce clear it.
    /// </summary>
    public Territory sourceTerritory { get; set; }
    public Territory targetTerritory { get; set; }
    /// <summary>
    /// Number of armies carried by the reinforce card. It is written into placeableArmies and
    /// subtracted from sourceTerritory, and reset to zero after the move finishes.
    /// </summary>
    public int numberOfArmies { get; set; }
    public bool nukeCardSelection { get; set; }
    public bool reinforceCardSelection { get; set; }
    public bool reinforceCardExecution { get; set; }

    /// <summary>
    /// Set true by every power-card execution in this class; nothing here sets it back to false.
    /// </summary>
    public bool hasUsedPowerCardThisTurn { get; set; }

    /// <summary>
    /// When true, the nuke and reinforce effects play on the board but take no inventory and queue
    /// no action or played-card record.
    /// </summary>
    public bool animationOnly { get; set; }
    public GameObject nuclearExplosion;

    public Territory blackHolePrefab;
    /// <summary>
    /// Single warp object cloned from blackHolePrefab in Start and reused for each reinforce card,
    /// shown and hidden rather than created again.
    /// </summary>
    Territory blackHoleInstance;
    /// <summary>
    /// True when the shown hand belongs to the player whose turn it is. In an online game it is
    /// false while the local user views their own hand during another player's turn, which keeps
    /// the trade button and power cards hidden.
    /// </summary>
    bool checkForTrade;
    /// <summary>
    /// Full scale of the warp, read in loadReinforceEnumerator before the warp shrinks, so
    /// executeReinforceCardEnumerator can grow it back to that size at the target.
    /// </summary>
    float wormHoleScale;
    bool messageButtonPrior;
    public bool fastSwitchPrior;
    bool continentInfoPrior;
    /// <summary>
    /// The saved HUD states below are taken when the card view opens and put back when it closes.
    /// This one starts true, so closing the view before it was ever opened leaves the next-stage
    /// button shown.
    /// </summary>
    bool nextButtonPrevious = true;
    /// <summary>
    /// Set while a local hand of five or more cards must be traded. While it holds, requests to
    /// hide the cards are refused.
    /// </summary>
    bool showingForcedCards;

    /// <summary>
    /// Becomes true after the first animated award, so the reinforce-cards tutorial is offered only
    /// from the second animated award onward.
    /// </summary>
    bool shouldShowReinforceCardTutorial;

    void Awake()
    {
        // A second CardManager destroys its own GameObject and returns, so the first instance
        // stays the singleton.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    // Use this for initialization
    public void Start()
    {
        // Starting value of the progressive sequence; equal to CONVERT_NUMBER_TRADE_CARDS_IRON,
        // which is the first case checkValueForCards matches when it advances.
        progressiveTradeInAmount = 4;

        selectedCards = new List<Card>();
        playedPowerCards = new List<PowerCard>();

        // The warp is cloned only when none exists yet, so calling Start again reuses the same
        // object.
        if (blackHoleInstance == null)
        {
            blackHoleInstance = Instantiate(blackHolePrefab);
        }

        blackHoleInstance.gameObject.SetActive(false);
				
		// Keeps the power-card counts in step with store balance changes while the hand is open.
		StoreInventory.OnGoodBalanceChanged += this.updatePowerQuantities;

        // Starts with the card view closed. With no current player this skips the button refresh,
        // so it does not need cardButtons yet.
        setCardsVisible(false);

        UIManager.instance.hudAttributes.PowerCardTitleText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handler for StoreInventory balance changes. The parameters are not read; it re-reads all
    /// three power-up balances and rewrites the labels.
    /// </summary>
    void updatePowerQuantities(string productId, int balance = 0, int amountAdded = 0)
    {
        if (UIManager.instance != null && UIManager.instance.hudAttributes != null && UIManager.instance.hudAttributes.powerCards != null && cardsVisible)
        {
            foreach (Button card in UIManager.instance.hudAttributes.powerCards)
            {
                // Counts are rewritten only outside the "Classic" level and only when the shown
                // hand belongs to the current turn. Each power-card button is made active for the
                // update and then set back to its previous active state.
                if (Application.loadedLevelName != "Classic" && checkForTrade)
                {
                    bool isActive = card.gameObject.activeSelf;
                    card.gameObject.SetActive(true);

                    // A zero balance clears the count text and shows the add image for that slot;
                    // index 0 is undo, 1 reinforce, 2 nuke, the same mapping setCardsVisible uses.
                    int undoCardInventory = StoreInventory.GetItemBalance(Constants.IN_GAME_CURRENCY_UNDO_POWERUP);
                    if (undoCardInventory == 0)
                    {
                        UIManager.instance.hudAttributes.undoCard.setText(string.Empty);
                        UIManager.instance.hudAttributes.powerCardsAddImages[0].gameObject.SetActive(true);
                    }
                    else
                    {
                        UIManager.instance.hudAttributes.undoCard.setText("" + undoCardInventory);
                        UIManager.instance.hudAttributes.powerCardsAddImages[0].gameObject.SetActive(false);
                    }

                    int reinforceCardInventory = StoreInventory.GetItemBalance(Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP);
                    if (reinforceCardInventory == 0)
                    {
                        UIManager.instance.hudAttributes.reinforceCard.setText(string.Empty);
                        UIManager.instance.hudAttributes.powerCardsAddImages[1].gameObject.SetActive(true);
                    }
                    else
                    {
                        UIManager.instance.hudAttributes.reinforceCard.setText("" + reinforceCardInventory);
                        UIManager.instance.hudAttributes.powerCardsAddImages[1].gameObject.SetActive(false);
                    }

                    int nukeCardInventory = StoreInventory.GetItemBalance(Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP);
                    if (nukeCardInventory == 0)
                    {
                        UIManager.instance.hudAttributes.nukeCard.setText(string.Empty);
                        UIManager.instance.hudAttributes.powerCardsAddImages[2].gameObject.SetActive(true);
                    }
                    else
                    {
                        UIManager.instance.hudAttributes.nukeCard.setText("" + nukeCardInventory);
                        UIManager.instance.hudAttributes.powerCardsAddImages[2].gameObject.SetActive(false);
                    }
                    card.gameObject.SetActive(isActive);
                }
            }
        }
    }

    /// <summary>
    /// Trades a set for fighters. With no list given it trades the user's selectedCards.
    /// </summary>
    public void exchangeCardsForArmies(List<Card> cardsToCheck = null)
    {
        Player currentPlayer = GameManager.instance.currentPlayersTurn;
        if (cardsToCheck == null)
        {
            cardsToCheck = selectedCards;
        }
        // Pricing with isTrade set advances the progressive amount, so this must run once per real
        // trade, before the cards leave the hand.
        int armyTotal = checkValueForCards(cardsToCheck, true);

        if (armyTotal > 0)
        {
            // Cuts the list down to the three cards that make up the priced set, choosing the same
            // set type checkValueForCards chose. For example, a selection of iron, iron, carbon
            // and uranium becomes one iron, one carbon and one uranium.
            cardsToCheck = trimCardSet(cardsToCheck);

            List<int> cardsToSend = new List<int>();

            foreach (Card card in cardsToCheck)
            {
                // Only cards still in the current player's hand are sent and removed. Each is
                // recorded by its card type number in the trade action.
                if (currentPlayer.cards.Contains(card))
                {
                    cardsToSend.Add((int)card.cardType);
                    currentPlayer.removeCard(card);
                    Destroy(card);
                }
            }

            PlayerAction tradeAction = new PlayerAction(Constants.ACTION_TRADE_CARDS, armyTotal, String.Empty, String.Empty, 0, 0);
            tradeAction.cards = cardsToSend.ToArray();
            PlayerActionManager.instance.addActionToActionQueue(tradeAction);
            // The reward is added to armies already waiting to be placed, and a trade during
            // attack moves the game back to placement so they can be placed.
            currentPlayer.placeableArmies += armyTotal;
            if (GameManager.instance.currentMode == GameMode.attack)
            {
                GameManager.instance.currentMode = GameMode.placement;
            }

            GameManager.instance.setStatusMessage(GameManager.instance.currentPlayersTurn.placeableArmies + " fighters to place");
        }
        // The view is closed and button images are compacted whether or not the trade succeeded.
        setCardsVisible(false);
        arrangeCardImages();
    }

    /// <summary>
    /// Returns up to quantity cards of the given type, in list order. It stops once enough are
    /// found, and returns fewer or none if the list has fewer of that type.
    /// </summary>
    List<Card> getCards(List<Card> cardsToPickFrom, ReinforcementCardType cardType, int quantity)
    {
        List<Card> foundCards = new List<Card>();
        foreach (Card currentCard in cardsToPickFrom)
        {
            if (currentCard.cardType == cardType)
            {
                foundCards.Add(currentCard);
            }

            if (foundCards.Count >= quantity)
            {
                break;
            }
        }

        return foundCards;
    }

    /// <summary>
    /// Returns an empty list when fewer than three cards are given or no set is present. Callers
    /// index the result only after checkValueForCards has found a set.
    /// </summary>
    List<Card> trimCardSet(List<Card> cardsToBeTrimmed)
    {
        List<Card> validTrade = new List<Card>();
        if (cardsToBeTrimmed.Count > CONVERT_NUMBER_TOO_FEW_CARDS)
        {
            int ironCount = 0;
            int carbonCount = 0;
            int uraniumCount = 0;

            foreach (Card card in cardsToBeTrimmed)
            {
                if (card.cardType == ReinforcementCardType.iron)
                {
                    ironCount++;
                }
                else if (card.cardType == ReinforcementCardType.carbon)
                {
                    carbonCount++;
                }
                else if (card.cardType == ReinforcementCardType.uranium)
                {
                    uraniumCount++;
                }
            }

            // Checks run in the same priority order as checkValueForCards: one of each type first,
            // then three iron, carbon, uranium. This keeps the trimmed cards matching the reward
            // that was priced.
            if (ironCount > 0 && carbonCount > 0 && uraniumCount > 0)
            {
                validTrade.Add(getCards(cardsToBeTrimmed, ReinforcementCardType.iron, 1)[0]);
                validTrade.Add(getCards(cardsToBeTrimmed, ReinforcementCardType.carbon, 1)[0]);
                validTrade.Add(getCards(cardsToBeTrimmed, ReinforcementCardType.uranium, 1)[0]);
            }
            else if (ironCount > 2)
            {
                validTrade = getCards(cardsToBeTrimmed, ReinforcementCardType.iron, 3);
            }
            else if (carbonCount > 2)
            {
                validTrade = getCards(cardsToBeTrimmed, ReinforcementCardType.carbon, 3);
            }
            else if (uraniumCount > 2)
            {
                validTrade = getCards(cardsToBeTrimmed, ReinforcementCardType.uranium, 3);
            }
        }
        return validTrade;
    }

    /// <summary>
    /// Prices a list of cards as a trade and returns 0 when no set is present. For example, three
    /// carbon cards give 6 without progressive trade-in, and iron, carbon and uranium give 10 even
    /// when more carbon is present. isTrade matters only for the progressive sequence.
    /// </summary>
    public int checkValueForCards(List<Card> cardsToCheck = null, bool isTrade = false)
    {
        if (cardsToCheck == null)
        {
            cardsToCheck = selectedCards;
        }
        int armyTotal = 0;

        //We need at least 3 cards.
        if (cardsToCheck.Count > CONVERT_NUMBER_TOO_FEW_CARDS)
        {
            int ironCount = 0;
            int carbonCount = 0;
            int uraniumCount = 0;

            foreach (Card card in cardsToCheck)
            {
                if (card.cardType == ReinforcementCardType.iron)
                {
                    ironCount++;
                }
                else if (card.cardType == ReinforcementCardType.carbon)
                {
                    carbonCount++;
                }
                else if (card.cardType == ReinforcementCardType.uranium)
                {
                    uraniumCount++;
                }
            }

            if (ironCount > 0 && carbonCount > 0 && uraniumCount > 0)//Any 3 types.
            {
                armyTotal = CONVERT_NUMBER_TRADE_CARDS_ONE_OF_EACH;
            }
            else if (ironCount > 2)
            {
                armyTotal = CONVERT_NUMBER_TRADE_CARDS_IRON;
            }
            else if (carbonCount > 2)
            {
                armyTotal = CONVERT_NUMBER_TRADE_CARDS_CARBON;
            }
            else if (uraniumCount > 2)
            {
                armyTotal = CONVERT_NUMBER_TRADE_CARDS_URANIUM;
            }
            if (Constants.IS_PROGRESSIVE_CARD_TRADE_IN && armyTotal > 0)
            {
                // With progressive trade-in on, the set type no longer sets the reward: the trade
                // pays the running amount and then advances it; a check without a trade (the hand
                // shown, a card selected) only reads it. Worked: 4, 6, 8, 10, 12, 15, then
                // +5 each trade (20, 25, ...). The amount is kept per CardManager, not per player,
                // so every player's trades share one rising sequence.
                armyTotal = progressiveTradeInAmount;
                if (isTrade)
                {
                    switch (progressiveTradeInAmount)
                    {
                        case CONVERT_NUMBER_TRADE_CARDS_IRON: progressiveTradeInAmount = CONVERT_NUMBER_TRADE_CARDS_CARBON; break;
                        case CONVERT_NUMBER_TRADE_CARDS_CARBON: progressiveTradeInAmount = CONVERT_NUMBER_TRADE_CARDS_URANIUM; break;
                        case CONVERT_NUMBER_TRADE_CARDS_URANIUM: progressiveTradeInAmount = CONVERT_NUMBER_TRADE_CARDS_ONE_OF_EACH; break;
                        case CONVERT_NUMBER_TRADE_CARDS_ONE_OF_EACH: progressiveTradeInAmount = CONVERT_NUMBER_PROGRESSIVE_TRADE_CARDS; break;
                        case CONVERT_NUMBER_PROGRESSIVE_TRADE_CARDS: progressiveTradeInAmount = CONVERT_NUMBER_MAX_TRADE_IN_CARDS; break;
                        default: progressiveTradeInAmount += CONVERT_NUMBER_ADD_TRADE_IN; break;
                    }
                }
            }
        }
        return armyTotal;
    }

    /// <summary>
    /// Opens or closes the hand view for a player, the current player by default. Besides the card
    /// buttons it toggles the used-power-card panel, power-card stock, HUD elements, the tutorial
    /// and the card frames.
    /// </summary>
    public void setCardsVisible(bool _isVisible, Player player = null)
    {
        if (player == null)
        {
            player = GameManager.instance.currentPlayersTurn;
        }

        // A forced trade from an earlier call is cleared once the hand is down to four cards or
        // fewer, or the player is remote. Until then, a request to hide returns before anything
        // else changes.
        if (showingForcedCards)
        {
            if (player != null && player.GetType() != typeof(RemotePlayer) && player.cards != null && player.cards.Count > 4)
            {
                GameManager.instance.setStatusMessage("Must trade with 5 or more cards");
                if (!_isVisible)
                {
                    return;
                }
            }
            else
            {
                showingForcedCards = false;
            }
        }

        // A local hand of five or more cards sets the forced-trade state. Hiding is refused, while
        // showing carries on so the player can trade.
        if (player != null && player.GetType() != typeof(RemotePlayer) && player.cards != null && player.cards.Count > 4)
        {
            GameManager.instance.setStatusMessage("Must trade with 5 or more cards");
            showingForcedCards = true;
            if (!_isVisible)
            {
                return;
            }
        }

        if (selectedCards != null)
        {
            selectedCards.Clear();
        }

        // Assumes the shown hand is the current player's until the online check below finds
        // otherwise.
        checkForTrade = true;

        // In an online game where the turn belongs to someone else, the view switches to the local
        // user's Player found by matching objectId, and trading is turned off for that view.
        if (GameManager.instance.currentMapState != null && GameManager.instance.currentMapState.isOnlineGame && GameManager.instance.currentPlayersTurn != null && GameManager.instance.currentPlayersTurn.objectId != ParseUser.CurrentUser.ObjectId)
        {
            foreach (Player currentPlayer in GameManager.instance.players)
            {
                if (ParseUser.CurrentUser != null && currentPlayer != null && currentPlayer.objectId == ParseUser.CurrentUser.ObjectId)
                {
                    player = currentPlayer;
                    checkForTrade = false;
                }
            }
        }

        // Hands of non-human players are never displayed. A request to show them is turned into a
        // hide.
        if (player != null && !player.isHuman && _isVisible)
        {
            _isVisible = false;
        }

        // Slots are filled in play order, as far as there are slots. Each slot gets the user's
        // friendlyName and colour, provided the stored player index is inside GameManager.players.
        if (playedPowerCards.Count > 0 && UIManager.instance != null)
        {
            UIManager.instance.hudAttributes.usedPowerCardPanel.SetActive(_isVisible);
            for (int i = 0; i < playedPowerCards.Count; i++)
            {
                if (UIManager.instance.hudAttributes.usedPowerCardSlots.isValidIndex(i))
                {
                    UIManager.instance.hudAttributes.usedPowerCardSlots[i].gameObject.SetActive(_isVisible);
                    if (UIManager.instance != null && GameManager.instance.players != null && i < playedPowerCards.Count && playedPowerCards[i].player < GameManager.instance.players.Count)
                    {
                        Player playerUsingCard = GameManager.instance.players[playedPowerCards[i].player];
                        if (playerUsingCard != null)
                        {
                            UIManager.instance.hudAttributes.usedPowerCardSlots[i].setText(playerUsingCard.friendlyName);
                            UIManager.instance.hudAttributes.usedPowerCardSlots[i].setColor(playerUsingCard.playerColor.color);
                        }
                    }

                    if (_isVisible)
                    {
                        // Only nuke and reinforce have slot sprites; other card types, such as
                        // undo, leave the slot's sprite unchanged.
                        switch (playedPowerCards[i].cardType)
                        {
                            case Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP:
                                UIManager.instance.hudAttributes.usedPowerCardSlots[i].image.sprite = UIManager.instance.hudAttributes.nukeCard.image.sprite;
                                break;
                            case Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP:
                                UIManager.instance.hudAttributes.usedPowerCardSlots[i].image.sprite = UIManager.instance.hudAttributes.reinforceCard.image.sprite;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
        else
        {
            UIManager.instance.hudAttributes.usedPowerCardPanel.SetActive(false);
        }

        // Opening saves whether the fast-switch, continent bonus and next-stage elements were
        // active before hiding them. Closing restores them from these saved flags, so open and
        // close must alternate for the restored states to be right.
        if (_isVisible)
        {
            ApplicationManager.instance.cameraRig.fud.hideFUD(false);
            UIManager.instance.hudAttributes.stopCardAnimation();
            fastSwitchPrior = UIManager.instance.hudAttributes.fastSwitchButton.gameObject.activeSelf;
            UIManager.instance.hudAttributes.fastSwitchSphere.gameObject.SetActive(false);
            UIManager.instance.hudAttributes.fastSwitchButton.gameObject.SetActive(false);
            continentInfoPrior = UIManager.instance.hudAttributes.bonusText.gameObject.activeSelf;
            UIManager.instance.hudAttributes.bonusText.gameObject.SetActive(false);

            UIManager.instance.hudAttributes.cameraTargetIdentifier.gameObject.SetActive(false);
            UIManager.instance.hudAttributes.continentName.gameObject.SetActive(false);

            nextButtonPrevious = UIManager.instance.hudAttributes.nextStageButton.gameObject.activeSelf;
            UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive(false);
        }
        else
        {
            tradeButton.gameObject.SetActive(false);
            UIManager.instance.hudAttributes.PowerCardTitleText.gameObject.SetActive(false);

            // The status line is rewritten to the current mode's text only when it differs,
            // ignoring surrounding spaces.
            if (UIManager.instance.hudAttributes.statusBox.text.Trim() != GameManager.instance.gameModeFriendlyString(GameManager.instance.currentMode).Trim())
            {
                GameManager.instance.setStatusMessage(GameManager.instance.gameModeFriendlyString(GameManager.instance.currentMode));
            }
            UIManager.instance.hudAttributes.fastSwitchSphere.gameObject.SetActive(fastSwitchPrior);
            UIManager.instance.hudAttributes.fastSwitchButton.gameObject.SetActive(fastSwitchPrior);

            UIManager.instance.hudAttributes.bonusText.gameObject.SetActive(continentInfoPrior);
            // The camera target marker and continent name are restored from the bonus text's saved
            // state; their own states are not saved.
            UIManager.instance.hudAttributes.cameraTargetIdentifier.gameObject.SetActive(continentInfoPrior);
            UIManager.instance.hudAttributes.continentName.gameObject.SetActive(continentInfoPrior);

            UIManager.instance.hudAttributes.nextStageButton.gameObject.SetActive(nextButtonPrevious);
        }

        List<Card> cardsInHand = new List<Card>();

        // Buttons are refreshed only when the hand fits in the button list, with one spare slot
        // needed for awardCard. Each card starts half transparent to show it is unselected.
        if (player != null && player.cards != null && player.cards.Count > 0 && player.cards.Count < cardButtons.Count)
        {
            for (int i = 0; i < player.cards.Count; i++)
            {
                cardButtons[i].image.sprite = player.cards[i].image.sprite;
                cardButtons[i].interactable = _isVisible;
                string cardType = player.cards[i].cardType.ToString();
                // Button label is the card type name with its first letter raised, for example a
                // type named iron shows as Iron, and is empty when hiding.
                string cardText = _isVisible ? cardType[0].ToString().ToUpper() + cardType.Substring(1) : string.Empty;
                cardButtons[i].setText(cardText);
                cardButtons[i].gameObject.SetActive(_isVisible);
                cardButtons[i].setColor(player.playerColor.color);
                // getIndexOfButton returns i here, so this fades button i.
                Color tempColor = cardButtons[getIndexOfButton(cardButtons[i])].image.color;
                tempColor.a = CONVERT_NUMBER_SEMI_TRANSPARENT_COLOR;
                cardButtons[getIndexOfButton(cardButtons[i])].image.color = tempColor;
                cardsInHand.Add(player.cards[i]);
            }
        }
        cardsVisible = _isVisible;

        if (player != null)
        {
            UIManager.instance.hudAttributes.infoCard.color = player.playerColor.color;
        }

        UIManager.instance.hudAttributes.lowerCardFrame.gameObject.SetActive(false);
        UIManager.instance.hudAttributes.infoCard.gameObject.SetActive(_isVisible);

        bool statusSet = false;

        // When the hand already holds a set, those three cards are selected automatically. This
        // also sets statusSet, which keeps the power-up panel hidden so the trade view takes
        // priority. checkValueForCards is called here and again on each onSelectCard; only a
        // trade advances the progressive amount.
        if (cardsVisible)
        {
            // Pricing here leaves isTrade false, so showing a hand that holds a set does not
            // advance the progressive amount.
            if (checkValueForCards(cardsInHand) > 0)
            {
                statusSet = true;

                cardsInHand = trimCardSet(cardsInHand);

                foreach (Card card in cardsInHand)
                {
                    if (player.cards.Contains(card))
                    {
                        Button cardButton = null;
                        // The matching button is found through the card's position in the hand,
                        // and clicking it through onSelectCard also updates the trade button and
                        // status text.
                        if (cardButtons.isValidIndex(player.getIndexByCard(card)))
                        {
                            cardButton = cardButtons[player.getIndexByCard(card)];
                        }
                        if (cardButton != null)
                        {
                            onSelectCard(cardButton);
                        }
                    }
                }
            }

            UIManager.instance.hudAttributes.stopCardAnimation();
        }

        // Opening the view outside the "Classic" level logs an analytics event and asks
        // TutorialManager for the power-cards tutorial each time.
        if (_isVisible && Application.loadedLevelName != "Classic")
        {
            Analytics.CustomEvent("Showed Power Cards Tutorial");
            TutorialManager.instance.showTutorial(TutorialManager.TUTORIAL_POWER_CARDS);
        }

        foreach (Button card in UIManager.instance.hudAttributes.powerCards)
        {
            // Power cards appear only with fewer than six cards in hand, outside "Classic", on the
            // current turn's own hand and when no set was auto-selected; otherwise the continue is
            // skipped and each is hidden.
            if (player == null || player.cards.Count < 6)
            {
                if (Application.loadedLevelName != "Classic" && checkForTrade && !statusSet)
                {

                    card.gameObject.SetActive(_isVisible);
                    if (_isVisible)
                    {
                        int undoCardInventory = StoreInventory.GetItemBalance(Constants.IN_GAME_CURRENCY_UNDO_POWERUP);
                        if (undoCardInventory == 0)
                        {
                            UIManager.instance.hudAttributes.undoCard.setText(string.Empty);
                            UIManager.instance.hudAttributes.powerCardsAddImages[0].gameObject.SetActive(true);
                        }
                        else
                        {
                            UIManager.instance.hudAttributes.undoCard.setText("" + undoCardInventory);
                            UIManager.instance.hudAttributes.powerCardsAddImages[0].gameObject.SetActive(false);
                        }

                        int reinforceCardInventory = StoreInventory.GetItemBalance(Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP);
                        if (reinforceCardInventory == 0)
                        {
                            UIManager.instance.hudAttributes.reinforceCard.setText(string.Empty);
                            UIManager.instance.hudAttributes.powerCardsAddImages[1].gameObject.SetActive(true);
                        }
                        else
                        {
                            UIManager.instance.hudAttributes.reinforceCard.setText("" + reinforceCardInventory);
                            UIManager.instance.hudAttributes.powerCardsAddImages[1].gameObject.SetActive(false);

                        }


                        int nukeCardInventory = StoreInventory.GetItemBalance(Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP);
                        if (nukeCardInventory == 0)
                        {
                            UIManager.instance.hudAttributes.nukeCard.setText(string.Empty);
                            UIManager.instance.hudAttributes.powerCardsAddImages[2].gameObject.SetActive(true);
                        }
                        else
                        {
                            UIManager.instance.hudAttributes.nukeCard.setText("" + nukeCardInventory);
                            UIManager.instance.hudAttributes.powerCardsAddImages[2].gameObject.SetActive(false);
                        }

                        UIManager.instance.hudAttributes.PowerCardTitleText.gameObject.SetActive(true);
                        UIManager.instance.hudAttributes.lowerCardFrame.gameObject.SetActive(false);
                    }
                    continue;
                }
            }
            card.gameObject.SetActive(false);
            UIManager.instance.hudAttributes.PowerCardTitleText.gameObject.SetActive(false);
            // With six or more cards the lower frame is shown, even while the view is closing.
            if (player != null && player.cards != null && player.cards.Count > 5)
            {
                UIManager.instance.hudAttributes.lowerCardFrame.gameObject.SetActive(true);
            }
        }

        UIManager.instance.hudAttributes.cardBlocker.gameObject.SetActive(_isVisible);
        UIManager.instance.hudAttributes.upperCardFrame.gameObject.SetActive(_isVisible);
    }

    /// <summary>
    /// Gives a player a new card, the current player by default. cardToAward picks the card type
    /// index, and any negative value draws one from GameManager.nextRandom(0, 3).
    /// </summary>
    public void awardCard(Player player = null, int cardToAward = -1, bool showAnimation = false)
    {
        if (player == null)
        {
            player = GameManager.instance.currentPlayersTurn;
        }

        int cardTypeIndex;
        Card newCard = null;

        if (cardToAward >= 0)
        {
            cardTypeIndex = cardToAward;
        }
        else
        {
            cardTypeIndex = GameManager.instance.nextRandom(0, 3);
        }

        // An index outside cardInstances or pointing at an empty entry leaves newCard null.
        if (cardInstances.Length > cardTypeIndex && cardInstances[cardTypeIndex] != null)
        {
            newCard = Instantiate(cardInstances[cardTypeIndex]);
        }

        if (showAnimation)
        {
            UIManager.instance.hudAttributes.showCardAnimation(newCard);
            // The tutorial check runs before the flag is set, so the first animated award for any
            // player never shows it.
            if (player.isHuman && !player.isRemote && shouldShowReinforceCardTutorial)
            {
                TutorialManager.instance.showTutorial(TutorialManager.TUTORIAL_REINFORCE_CARDS);
            }
            shouldShowReinforceCardTutorial = true;
        }

        // The button is picked before addCard: the new card goes on the first free button. newCard
        // is used without a null check, so cardToAward must index a non-null entry in cardInstances.
        int index = player.cards.Count;
        cardButtons[index].gameObject.SetActive(true);
        cardButtons[index].setText(string.Empty);
        cardButtons[index].interactable = false;
        cardButtons[index].image.sprite = newCard.image.sprite;

        player.addCard(newCard);
    }

    /// <summary>
    /// Position of the button in cardButtons by reference, or -1 when it is not in the list.
    /// </summary>
    int getIndexOfButton(Button button)
    {
        int returnIndex = -1;

        for (int i = 0; i < cardButtons.Count; i++)
        {
            if (cardButtons[i] == button)
            {
                returnIndex = i;
                break;
            }
        }

        return returnIndex;
    }

    //called by buttons
    public void onSelectCard(Button button)
    {
        // Selection always works on the current player's hand, with button position matching hand
        // position.
        Player player = GameManager.instance.currentPlayersTurn;
        int index = getIndexOfButton(button);

        if (index < player.cards.Count)
        {
            Card card = player.cards[index];
            if (card != null)
            {
                Color tempColor = cardButtons[index].image.color;
                // A second click on a card deselects it. Alpha 1 marks a selected card and 0.5 an
                // unselected one.
                if (selectedCards.Contains(card))
                {
                    int currentIndex = selectedCards.IndexOf(card);

                    if (currentIndex >= 0)
                    {
                        selectedCards.Remove(card);
                        tempColor.a = CONVERT_NUMBER_SEMI_TRANSPARENT_COLOR;
                    }
                }
                else
                {
                    selectedCards.Add(card);
                    tempColor.a = CONVERT_NUMBER_OPAQUE_COLOR;
                }
                cardButtons[getIndexOfButton(button)].image.color = tempColor;

                // Prices the selection without isTrade, so the "Trade for N fighters" preview
                // shows the amount the next trade will pay without changing it.
                int armiesEarned = CardManager.instance.checkValueForCards(selectedCards);
                if (armiesEarned > 0)
                {
                    // The trade button appears only when the view is for the current turn's own
                    // hand.
                    if (checkForTrade)
                    {
                        tradeButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        tradeButton.gameObject.SetActive(false);
                    }
                    GameManager.instance.setStatusMessage("Trade for " + armiesEarned + " fighters");
                }
                else
                {
                    tradeButton.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Flips the hand view. Opening saves the message button's state and hides it; closing shrinks
    /// the info card and restores the button.
    /// </summary>
    public void toggleCards()
    {
        if (!cardsVisible)
        {
            messageButtonPrior = UIManager.instance.hudAttributes.messageButton.gameObject.activeSelf;
            UIManager.instance.hudAttributes.messageButton.gameObject.SetActive(false);
        }
        else
        {
            UIManager.instance.hudAttributes.infoCardBig = false;
            UIManager.instance.hudAttributes.messageButton.gameObject.SetActive(messageButtonPrior);
        }

        cardsVisible = !cardsVisible;

        // setCardsVisible also writes cardsVisible, and under a forced trade it may refuse to
        // close the view.
        setCardsVisible(cardsVisible);
    }

    public void tradeCards()
    {
        // Trading is refused while the game is in reinforce mode; any other mode trades the
        // current selection.
        if (GameManager.instance.currentMode == GameMode.reinforce)
        {
            GameManager.instance.setStatusMessage("Cannot trade cards while in reinforecment mode");
        }
        else
        {
            exchangeCardsForArmies(null);
        }
    }

    /// <summary>
    /// After cards leave the hand, each remaining card's sprite is moved onto the button matching
    /// its position. The buttons beyond the hand are hidden, so the hand must not hold more cards
    /// than there are buttons.
    /// </summary>
    void arrangeCardImages()
    {
        int buttonIndex = 0;

        foreach (Card currentCard in GameManager.instance.currentPlayersTurn.cards)
        {
            cardButtons[buttonIndex].image.sprite = currentCard.image.sprite;
            buttonIndex++;
        }

        for (; buttonIndex < cardButtons.Count; buttonIndex++)
        {
            cardButtons[buttonIndex].gameObject.SetActive(false);
        }
    }

    /**
     * This allows a reference to be obtained that can disable the trade button when no valid options are present. 
     */
    public void setTradeCardsButton(Button tradeCardsButton)
    {
        this.tradeButton = tradeCardsButton;

        tradeButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stores the list itself, so the caller and this class share one list of buttons.
    /// </summary>
    public void setCardButtons(List<Button> buttons)
    {
        cardButtons = buttons;
    }

    /// <summary>
    /// Uses one undo item if any is held. currentModeOnly is passed inverted as the second argument
    /// of resetActionQueue.
    /// </summary>
    public void executeUndoCard(bool currentModeOnly = false)
    {
        UIManager.instance.hudAttributes.hideConfirmationDialog();
        if (StoreInventory.GetItemBalance(Constants.IN_GAME_CURRENCY_UNDO_POWERUP) > 0)
        {
            // The queue is reset first and the undo action is added afterwards.
            PlayerActionManager.instance.resetActionQueue(true, !currentModeOnly);
            // The item is taken locally at once. The server consume is queued with the item name
            // and a quantity of 1, and consumeCardCallback does nothing with the result.
            StoreInventory.TakeItem(Constants.IN_GAME_CURRENCY_UNDO_POWERUP, 1);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("itemName", Constants.IN_GAME_CURRENCY_UNDO_POWERUP);
            parameters.Add("quantity", 1);
            TransactionManager.instance.addTransaction(Constants.RELAY_CLOUD_CODE_COMMAND_CONSUME_ITEM, parameters, consumeCardCallback);

            hasUsedPowerCardThisTurn = true;
            PlayerAction actionObject = new PlayerAction();
            actionObject.actionType = Constants.IN_GAME_CURRENCY_UNDO_POWERUP;
            PlayerActionManager.instance.addActionToActionQueue(actionObject);
            Analytics.CustomEvent("User Used An Undo Card");
        }
    }

    /// <summary>
    /// Needs targetTerritory with both fortress parts and a FighterManager; otherwise nothing
    /// happens.
    /// </summary>
    public void executeNuclearCardAttack()
    {
        if (targetTerritory != null && targetTerritory.fortressBase != null && targetTerritory.fortress != null && FighterManager.instance != null)
        {
            // The explosion faces along the fortress base's up axis, with the base's forward as
            // its up.
            Quaternion nuclearOrientation = Quaternion.LookRotation(targetTerritory.fortressBase.transform.up, targetTerritory.fortressBase.transform.forward);
            Instantiate(nuclearExplosion, targetTerritory.fortress.transform.position, nuclearOrientation);
            if (!animationOnly && StoreInventory.GetItemBalance(Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP) > 0)
            {
                StoreInventory.TakeItem(Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP, 1);
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("itemName", Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP);
                parameters.Add("quantity", 1);
                TransactionManager.instance.addTransaction(Constants.RELAY_CLOUD_CODE_COMMAND_CONSUME_ITEM, parameters, consumeCardCallback);
                // The action records the army count before the territory is reset below, so it
                // holds what the nuke destroyed.
                PlayerActionManager.instance.addActionToActionQueue(new PlayerAction(Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP, 0, string.Empty, targetTerritory.name, 0, targetTerritory.getNumberOfArmies()));
                addPlayedPowerCard(Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP, GameManager.instance.getPlayerIndex(GameManager.instance.currentPlayersTurn));
                Analytics.CustomEvent("User Used A Nuke Card");
            }
            hasUsedPowerCardThisTurn = true;
            // The hit territory drops to MINIMUM_ARMIES and passes to the neutral player. Fighter
            // animation is switched off only around the change of owner.
            targetTerritory.setNumberOfArmies(Constants.MINIMUM_ARMIES);
            FighterManager.instance.animationEnabled = false;
            targetTerritory.currentOwner = GameManager.instance.neutralPlayer;
            FighterManager.instance.animationEnabled = true;
        }
    }

    /// <summary>
    /// Starts the first half of the reinforce card. sourceTerritory and numberOfArmies must be set
    /// before this is called.
    /// </summary>
    public void loadReinforce()
    {
        StartCoroutine(loadReinforceEnumerator());
    }

    IEnumerator loadReinforceEnumerator()
    {
        reinforceCardSelection = false;

        // The warp is reparented under the prefab's parent and given its scale, so each use starts
        // from the prefab's size.
        blackHoleInstance.transform.parent = blackHolePrefab.transform.parent;
        blackHoleInstance.transform.localScale = blackHolePrefab.transform.localScale;

        blackHoleInstance.gameObject.SetActive(true);

        // Spawn point sits 35 units out along the source's surface normal and 30 units along the
        // camera's right axis.
        Vector3 blackHoleSpawnPoint = sourceTerritory.centerPoint.position + sourceTerritory.surfaceNormal * CONVERT_APPROX_DISTANCE_SPACE_WARP_TO_SURFACE;
        blackHoleSpawnPoint += ApplicationManager.instance.cameraRig.targetCamera.transform.right * CONVERT_NUMBER_SPACE_WARP_OFFSET;

        blackHoleInstance.transform.position = blackHoleSpawnPoint;

        ApplicationManager.instance.cameraRig.centerOnTerritory(sourceTerritory, true, CONVERT_NUMBER_CENTER_TIME);
        SoundManager.PlaySFX(blackHoleInstance.gameObject, "spaceWarp");
        blackHoleInstance.transform.parent = sourceTerritory.transform;
        blackHoleInstance.transform.LookAt(sourceTerritory.centerPoint);
        // Saves the full size for the second half, then starts from MINIMUM_SCALE and grows over
        // 0.75 seconds.
        float targetScale = wormHoleScale = blackHoleInstance.transform.localScale.x;
        blackHoleInstance.transform.localScale = Vector3.one * Constants.MINIMUM_SCALE;
        StartCoroutine(setScale(blackHoleInstance.transform, targetScale, SCALE_TIME_DEFAULT));

        // This exact equality ends because setScale assigns the target scale exactly on its last
        // step.
        while (blackHoleInstance.transform.localScale.x != targetScale)
        {
            yield return null;
        }

        // Sets rather than adds, so placeableArmies holds exactly the armies in transit.
        GameManager.instance.currentPlayersTurn.placeableArmies = numberOfArmies;
        sourceTerritory.addArmiesToTerritory(-numberOfArmies);

        // Waits until FighterManager reports no fighters in flight before asking for a target.
        FighterManager.instance.launchFighters(sourceTerritory, blackHoleInstance, numberOfArmies, 0, false, true, true, true);

        while (FighterManager.instance.fightersInFlight > 0)
        {
            yield return null;
        }

        UIManager.instance.hudAttributes.showCenterMessage("Select Target", 2f);

        UIManager.instance.hudAttributes.statusBox.typeOutText("Select Target");

        // Marks the warp as loaded and waiting for a target; executeReinforceCardEnumerator and
        // cancelReinforce clear it.
        reinforceCardExecution = true;
    }

    /// <summary>
    /// Starts the second half of the reinforce card; targetTerritory must be set and loadReinforce
    /// must have finished.
    /// </summary>
    public void executeReinforceCard()
    {
        StartCoroutine(executeReinforceCardEnumerator());
    }

    /// <summary>
    /// Interpolates a transform's scale to a uniform size over time seconds. t gains deltaTime
    /// divided by time each frame, so with time 0.75 at 60 frames per second it ends after about 45
    /// frames. The last line snaps to the exact end value.
    /// </summary>
    IEnumerator setScale(Transform transform, float scale, float time)
    {
        Vector3 start = transform.localScale;
        Vector3 end = Vector3.one * scale;

        float t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.deltaTime / time;
            transform.localScale = Vector3.Slerp(start, end, t);
            yield return null;
        }
        transform.localScale = end;
    }

    IEnumerator executeReinforceCardEnumerator()
    {
        // Restores placeableArmies to the carried amount, which placeArmies receives below.
        GameManager.instance.currentPlayersTurn.placeableArmies = numberOfArmies;

        float targetScale = Constants.MINIMUM_SCALE;

        // Removes the fighter animations left over from loading before the warp shrinks and moves.
        FighterManager.instance.destroyAllFighterAnimations(false);

        StartCoroutine(setScale(blackHoleInstance.transform, targetScale, SCALE_TIME_FAST));

        while (blackHoleInstance.transform.localScale.x != targetScale)
        {
            yield return null;
        }

        Vector3 blackHoleSpawnPoint = targetTerritory.centerPoint.position + targetTerritory.surfaceNormal * CONVERT_APPROX_DISTANCE_SPACE_WARP_TO_SURFACE;
        blackHoleSpawnPoint += ApplicationManager.instance.cameraRig.targetCamera.transform.right * CONVERT_NUMBER_SPACE_WARP_OFFSET;

        blackHoleInstance.transform.position = blackHoleSpawnPoint;
        blackHoleInstance.transform.parent = targetTerritory.transform;
        blackHoleInstance.transform.LookAt(targetTerritory.centerPoint);
        // Grows back to the size saved by loadReinforceEnumerator rather than the prefab's size.
        targetScale = wormHoleScale;
        StartCoroutine(setScale(blackHoleInstance.transform, targetScale, SCALE_TIME_DEFAULT));

        SoundManager.PlaySFX(blackHoleInstance.gameObject, "spaceWarp");

        while (blackHoleInstance.transform.localScale.x != targetScale)
        {
            yield return null;
        }

        // Placement runs as its own coroutine while fighters fly from the warp to the target, and
        // this coroutine waits only for the fighters.
        StartCoroutine(GameManager.instance.placeArmies(targetTerritory, GameManager.instance.currentPlayersTurn.placeableArmies));

        FighterManager.instance.launchFighters(blackHoleInstance, targetTerritory, numberOfArmies, 0, false, true, true, false);

        while (FighterManager.instance.fightersInFlight > 0)
        {
            yield return null;
        }

        targetScale = Constants.MINIMUM_SCALE;
        StartCoroutine(setScale(blackHoleInstance.transform, targetScale, SCALE_TIME_FAST));

        while (blackHoleInstance.transform.localScale.x != targetScale)
        {
            yield return null;
        }
        blackHoleInstance.gameObject.SetActive(false);

        if (!animationOnly)
        {
            // The recorded counts add the moved armies back to the source and take them off the
            // target. For example, a source left with 3 after moving 5 is recorded as 8.
            PlayerActionManager.instance.addActionToActionQueue(new PlayerAction(Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP, numberOfArmies, sourceTerritory.name, targetTerritory.name, sourceTerritory.getNumberOfArmies() + numberOfArmies, targetTerritory.getNumberOfArmies() - numberOfArmies));

            StoreInventory.TakeItem(Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP, 1);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("itemName", Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP);
            parameters.Add("quantity", 1);
            TransactionManager.instance.addTransaction(Constants.RELAY_CLOUD_CODE_COMMAND_CONSUME_ITEM, parameters, consumeCardCallback);
            addPlayedPowerCard(Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP, GameManager.instance.getPlayerIndex(GameManager.instance.currentPlayersTurn));
        }
        // Analytics and the power-card-used flag are set even when animationOnly is true.
        // targetTerritory is left as it is.
        Analytics.CustomEvent("User Used A Reinforce Card");
        hasUsedPowerCardThisTurn = true;
        UIManager.instance.showingMenu = false;
        reinforceCardExecution = false;
        numberOfArmies = 0;
        sourceTerritory = null;
    }

    /// <summary>
    /// Backs out of the reinforce card. If armies were taken from a source, they are placed back
    /// there, the warp is hidden and the camera returns; the flags and fighter animations are reset
    /// in every case.
    /// </summary>
    public void cancelReinforce()
    {

        if (sourceTerritory != null)
        {
            UIManager.instance.hudAttributes.hideConfirmationDialog();

            StartCoroutine(GameManager.instance.placeArmies(sourceTerritory, numberOfArmies));
            sourceTerritory.numberOfArmiesToDisplay = sourceTerritory.getNumberOfArmies();

            blackHoleInstance.gameObject.SetActive(false);
            UIManager.instance.showingMenu = false;

            ApplicationManager.instance.cameraRig.returnCameraToOriginalPosition();
        }
        reinforceCardSelection = false;
        reinforceCardExecution = false;

        FighterManager.instance.destroyAllFighterAnimations(false);
        sourceTerritory = null;
    }

    /// <summary>
    /// Clones the nuke or reinforce HUD card and flies it over 2 seconds to the slot at index
    /// playedPowerCards.Count. That is the next free slot only if this runs before the card is
    /// added to that list.
    /// </summary>
    IEnumerator setCardInUseAnimation(string cardType)
    {
        Button cardToAnimate = null;
        switch (cardType)
        {
            case Constants.IN_GAME_CURRENCY_NUCLEAR_POWERUP:
                cardToAnimate = Instantiate(UIManager.instance.hudAttributes.nukeCard);
                break;
            case Constants.IN_GAME_CURRENCY_REINFORCE_POWERUP:
                cardToAnimate = Instantiate(UIManager.instance.hudAttributes.reinforceCard);
                break;
            default:
                break;
        }

        if (cardToAnimate != null)
        {
            cardToAnimate.transform.SetParent(UIManager.instance.hudAttributes.reinforceCard.transform.parent);
            cardToAnimate.gameObject.SetActive(true);
            cardToAnimate.setColor(GameManager.instance.currentPlayersTurn.playerColor.color, true);

            // Position and scale are captured once and then slerped toward the slot's values by
            // the fraction of elapsed time.
            Vector3 originalPosition = (cardToAnimate.transform as RectTransform).anchoredPosition;
            Vector3 originalScale = cardToAnimate.transform.localScale;

            Button target = UIManager.instance.hudAttributes.usedPowerCardSlots[playedPowerCards.Count];

            float elapsedTime = 0.0f;
            float targetTime = 2.0f;
            while (elapsedTime < targetTime)
            {
                elapsedTime += Time.deltaTime;
                (cardToAnimate.transform as RectTransform).anchoredPosition = Vector3.Slerp(originalPosition, (target.transform as RectTransform).anchoredPosition, (elapsedTime / targetTime));
                cardToAnimate.transform.localScale = Vector3.Slerp(originalScale, target.transform.localScale, (elapsedTime / targetTime));
                yield return null;
            }

            elapsedTime = 0.0f;
            Color newColor = new Color(GameManager.instance.currentPlayersTurn.playerColor.color.r, GameManager.instance.currentPlayersTurn.playerColor.color.g, GameManager.instance.currentPlayersTurn.playerColor.color.b, GameManager.instance.currentPlayersTurn.playerColor.color.a);
            while (elapsedTime < targetTime)
            {
                elapsedTime += Time.deltaTime;
                cardToAnimate.setColor(new Color(newColor.r, newColor.g, newColor.b, 1.0f - (elapsedTime / targetTime)), true);
            }

            Destroy(cardToAnimate);
        }
    }

    /// <summary>
    /// player is an index into GameManager.players, which setCardsVisible uses to label the slot.
    /// </summary>
    void addPlayedPowerCard(string cardType, int player)
    {
        playedPowerCards.Add(new PowerCard(cardType, player));
    }

    void consumeCardCallback(ParseException error, Dictionary<string, object> requestParameters)
    {
    }

	#region Constant Conversion Numbers
	/// <summary>
	/// Card lists are priced only when their count is above this, so three cards is the minimum.
	/// </summary>
	const int CONVERT_NUMBER_TOO_FEW_CARDS = 2;
	/// <summary>
	/// Set rewards without progressive trade-in; with it on, the same values, then 12 and 15, are
	/// the steps of the running sequence.
	/// </summary>
	const int CONVERT_NUMBER_TRADE_CARDS_ONE_OF_EACH = 10;
	const int CONVERT_NUMBER_TRADE_CARDS_IRON = 4;
	const int CONVERT_NUMBER_TRADE_CARDS_CARBON = 6;
	const int CONVERT_NUMBER_TRADE_CARDS_URANIUM = 8;
	const int CONVERT_NUMBER_PROGRESSIVE_TRADE_CARDS = 12;
	const int CONVERT_NUMBER_MAX_TRADE_IN_CARDS = 15;
	const int CONVERT_NUMBER_ADD_TRADE_IN = 5;
	/// <summary>
	/// Alpha values for selected and unselected card buttons.
	/// </summary>
	const int CONVERT_NUMBER_OPAQUE_COLOR = 1;
	const float CONVERT_NUMBER_SEMI_TRANSPARENT_COLOR = 0.5f;
	/// <summary>
	/// Warp placement offsets: distance out along the territory's surface normal, then along the
	/// camera's right axis.
	/// </summary>
	const float CONVERT_APPROX_DISTANCE_SPACE_WARP_TO_SURFACE = 35f;
	const int CONVERT_NUMBER_SPACE_WARP_OFFSET = 30;
	const int CONVERT_NUMBER_CENTER_TIME = 1;
	/// <summary>
	/// Seconds for the warp to grow, and to shrink, in setScale.
	/// </summary>
	const float SCALE_TIME_DEFAULT = 0.75f;
	const float SCALE_TIME_FAST = 0.25f;

	#endregion
}
