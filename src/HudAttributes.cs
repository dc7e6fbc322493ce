/*
 * Drives the in-game HUD: it sets up the power-card buttons and the chat, help and card-blocker
 * controls, and hides most panels at load. Each power-card click checks the owned item balance,
 * then the per-turn and slot limits read from CardManager. It either arms a targeting flag with a
 * centre prompt, opens a confirmation dialog, or opens the market. Centre messages, the
 * confirmation dialog, card-drop animations and the info card toggle share this component's active
 * state and coroutines. OnDisable clears any centre message so it is not left showing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class HudAttributes : MonoBehaviour {

	public Text statusBox;
	public Button tradeCardsButton;
	public List<Button> cardSlots;		

	public Button nukeCard;
	public Button undoCard;
	public Button reinforceCard;

	public Button nextStageButton;
	public Button cardsButton;
	public Button menuButton;
	public Button fastSwitchButton;

	public Image infoCard;
	public Button centerDisplay;
	public Image confirmationDialog;
	public Text confirmationDialogText;
	public Button confirmationDialogFirstButton;
	public Button confirmationDialogSecondButton;
	public Button confirmationDialogThirdButton;
	public MeshRenderer fastSwitchSphere;
	public Text cameraTargetIdentifier;
    public Button hideFudButtton;
    public Text continentName;
    public Text bonusText;

    public List<Button> usedPowerCardSlots;
    public GameObject usedPowerCardPanel;

    public GameObject cardAnimationObject;
    public Button cardAnimationButton;
    public Text cardAnimationText;

    public bool infoCardBig = false;

    public Color defaultColor;

    public List<Button> powerCards {get;set;}

    public Button messageButton;
    public UserMessageBox messageBox;

    public Button cardBlocker;

    public Text PowerCardTitleText;

	/// <summary>
	/// Set while a card-drop animation plays, so later calls to showCardAnimation wait their turn
	/// instead of overwriting the shared animation button mid-play.
	/// </summary>
	private bool cardAnimationMutex = false;

    public Image upperCardFrame;
    public Image lowerCardFrame;

    public List<Image> powerCardsAddImages;

    public Button helpButton;


    public GameObject submitTurnLoader;
	
	/// <summary>
	/// Builds powerCards in the order nuke, undo, reinforce and wires their click listeners. It
	/// then hides the cards, the used-card slots, the dialog and other transient panels. Each
	/// EventTrigger is null-checked, so a card without one is still listed and hidden but does
	/// nothing when clicked.
	/// </summary>
	void Awake() {
        powerCards = new List<Button>();

        // Build Power Card
        EventTrigger trigger = nukeCard.gameObject.GetEventTrigger();
        if(trigger != null) {
            trigger.AddEventListener(EventTriggerType.PointerClick, (a)=> {onNukeCardSelected();});
        }
        powerCards.Add(nukeCard);

        // Build Power Card
        trigger = undoCard.gameObject.GetEventTrigger();
        if(trigger != null) {
            trigger.AddEventListener(EventTriggerType.PointerClick, (a)=> {onUndoCardSelected();});
        }
        powerCards.Add(undoCard);

        // Build Power Card
        trigger = reinforceCard.gameObject.GetEventTrigger();
        if(trigger != null) {
            trigger.AddEventListener(EventTriggerType.PointerClick, (a)=> {onReinforceCardSelected();});
        }


        trigger = hideFudButtton.gameObject.GetEventTrigger();
        if(trigger != null) {
            // Passes true to hideFUD in every mode except preGame.
            trigger.AddEventListener(EventTriggerType.PointerClick, (a)=> {ApplicationManager.instance.fud.hideFUD(GameManager.instance.currentMode != GameMode.preGame);});
        }
        powerCards.Add(reinforceCard);

        // Hide all
        foreach(Button button in powerCards) {
            button.gameObject.SetActive(false);
        }

        usedPowerCardPanel.gameObject.SetActive(false);
        foreach(Button button in usedPowerCardSlots) {
            button.gameObject.SetActive(false);
        }

        confirmationDialog.gameObject.SetActive(false);
        continentName.gameObject.SetActive(false);
        bonusText.gameObject.SetActive(false);
        fastSwitchButton.gameObject.SetActive(false);

        cardBlocker.gameObject.SetActive(false);

        submitTurnLoader.gameObject.SetActive(false);
	}

    /// <summary>
    /// Runs after every Awake, so the singletons used by these listeners can be reached when they
    /// fire.
    /// </summary>
    void Start() {
        // Opens the chat box and focuses its input field on press, so the player can type at once.
        messageButton.setPointerEvent(PointerEventType.PointerDown, ()=>{
            messageBox.gameObject.SetActive(true);
            messageBox.GetComponentInChildren<InputField>().ActivateInputField();
        });
        messageButton.gameObject.SetActive(false);
        messageBox.gameObject.SetActive(false);

        cardAnimationButton.gameObject.SetActive(false);

        cardBlocker.setPointerEvent(PointerEventType.PointerDown,()=>{CardManager.instance.toggleCards();});

        helpButton.setPointerEvent(PointerEventType.PointerDown, ()=>{TutorialManager.instance.showTutorialMenu(true);}, "accept");
    }
	

	public void rotationSpeed(float newSpeed) {
		GameManager.instance.cameraRig.rotationSpeed = newSpeed;
	}
	
	/// <summary>
	/// float.Parse throws FormatException when the text is not a number.
	/// </summary>
	public void rotationSpeed(string newSpeed) {
		GameManager.instance.cameraRig.rotationSpeed = float.Parse(newSpeed);
	}
	
	public void speedConstant(float newSpeed) {
		GameManager.instance.cameraRig.rotationSpeedCorrection = newSpeed;
	}
	
	public void showCenterMessage(string message, float timeToShow = 2.0f) {
		showCenterMessageEnumerator(message, timeToShow);
	}

	/// <summary>
	/// The HUD is switched on briefly so the text can be set even while hidden, then its earlier
	/// active state is restored. The display is only re-shown when the HUD is active.
	/// </summary>
	void showCenterMessageEnumerator(string message, float timeToShow) {
		
		bool previousActive = gameObject.activeSelf;
		gameObject.SetActive(true);
		centerDisplay.setText(message);
		gameObject.SetActive(previousActive);
		
		if(gameObject.activeSelf) {
			// Turning the display off and on again makes Unity run its enable callbacks again for
			// an already visible message.
			centerDisplay.gameObject.SetActive(false);
			centerDisplay.gameObject.SetActive(true);

			// turnOffTime is only set when a SignController is attached. Otherwise timeToShow has
			// no effect here.
			var signController = centerDisplay.gameObject.GetComponent<SignController>();
			if(signController != null) {
				signController.turnOffTime = timeToShow;
			}
		}
	}
	
	public void hideCenterMessage() {
		StopCoroutine("showCenterMessageEnumerator");
		centerDisplay.setText(string.Empty);
		centerDisplay.gameObject.SetActive(false);
	}	
	
	/// <summary>
	/// A zero balance sends the player to the market's cards tab on nuke_card. Otherwise the
	/// one-per-turn rule is checked before the three-slot cap. With two cards already played and
	/// none this turn, the checks pass and nukeCardSelection is armed.
	/// </summary>
	private void onNukeCardSelected() { 
        UnityEngine.Analytics.Analytics.CustomEvent("User Attempted To Use A Nuke Card");

        if(StoreInventory.GetItemBalance("nuke_card")>0) {
            if(CardManager.instance.hasUsedPowerCardThisTurn) {
                UserNotificationManager.instance.showConfirmationDialog("Only one Power Card may be played per turn", "Continue", "Star Engine", UIManager.instance.hudAttributes.hideConfirmationDialog);
                return;
            }

            if(CardManager.instance.playedPowerCards.Count>=3) {
                UserNotificationManager.instance.showConfirmationDialog("All Power Card slots currently in use. Slots are freed when player defeated. Maximum of 3", "Continue", "Star Engine", UIManager.instance.hudAttributes.hideConfirmationDialog);
                return;
            }

            CardManager.instance.setCardsVisible(false);
            CardManager.instance.nukeCardSelection = true;
            showCenterMessage("Select Target");
        }
        else {
            ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.cards, "nuke_card", true);
        }
    }

    /// <summary>
    /// Undo checks only the per-turn limit, not the three-slot cap. The cards are hidden before the
    /// action list is checked.
    /// </summary>
    private void onUndoCardSelected() { 
        UnityEngine.Analytics.Analytics.CustomEvent("User Attempted To Use An Undo Card");

        if(StoreInventory.GetItemBalance("undo_card")>0) {
            if(CardManager.instance.hasUsedPowerCardThisTurn) {
                UserNotificationManager.instance.showConfirmationDialog("Only one Power Card may be played per turn", "Continue", "Star Engine", UIManager.instance.hudAttributes.hideConfirmationDialog);
                return;
            }

            CardManager.instance.setCardsVisible(false);

            if(PlayerActionManager.instance.playerActions != null && PlayerActionManager.instance.playerActions.Count > 0) {

                // Capitalises the mode name for the dialog. For example, attack becomes "A" +
                // "ttack" + " Mode", giving "Attack Mode".
                var mode = GameManager.instance.currentMode.ToString()[0].ToString();
                var modeText = mode.ToUpper() + GameManager.instance.currentMode.ToString().Substring(1) + " Mode";
                // The first choice calls executeUndoCard(false) for the full turn. The third,
                // labelled with the mode text, calls executeUndoCard(true).
                UserNotificationManager.instance.showConfirmationDialog("Undo full turn or only " + modeText + "?", "Full Turn", "Undo", ()=> {CardManager.instance.executeUndoCard(false);}, modeText, ()=> {CardManager.instance.executeUndoCard(true);});
            }
            else {
                UserNotificationManager.instance.showConfirmationDialog("No Actions To Undo", "Continue", "Star Engine", UIManager.instance.hudAttributes.hideConfirmationDialog);
            }
        }
        else {
            ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.cards, "undo_card", true);
        }
    }

    private void onReinforceCardSelected() { 

        UnityEngine.Analytics.Analytics.CustomEvent("User Attempted To Use A Reinforce Card");

        if(StoreInventory.GetItemBalance("reinforce_card")>0) {
            if(CardManager.instance.hasUsedPowerCardThisTurn) {
                UserNotificationManager.instance.showConfirmationDialog("Only one Power Card may be played per turn", "Continue", "Star Engine", UIManager.instance.hudAttributes.hideConfirmationDialog);
                return;
            }

            if(CardManager.instance.playedPowerCards.Count>=3) {
                UserNotificationManager.instance.showConfirmationDialog("All Power Card slots currently in use. Slots are freed when player defeated. Maximum of 3", "Continue", "Star Engine", UIManager.instance.hudAttributes.hideConfirmationDialog);
                return;
            }

            // The source territory can only be picked in reinforce or attack mode. Other modes get
            // an explanatory dialog and no flag is set.
            if(GameManager.instance.currentMode == GameMode.reinforce || GameManager.instance.currentMode == GameMode.attack) {

                CardManager.instance.setCardsVisible(false);
                
                CardManager.instance.reinforceCardSelection = true;
                showCenterMessage("Select Source Territory");

                // The prompt goes to both the centre display and the status box.
                statusBox.typeOutText("Select Source Territory");

            }
            else {
                UserNotificationManager.instance.showConfirmationDialog("Worm Hole only available in Reinforcement and Attack Mode", "Continue", "Star Engine", UIManager.instance.hudAttributes.hideConfirmationDialog);
            }
        }
        else {
            ApplicationManager.instance.marketWindow.showMarketWindow(MarketTab.cards, "reinforce_card", true);
        }
    }

    public void showCardAnimation(Card card) {
        StartCoroutine(cardAnimationEnumerator(card));
    }

    /// <summary>
    /// Waits a frame at a time until no other animation holds the flag. It then copies the card's
    /// sprite, type name and the current player's colour onto the animation button. The flag is
    /// held for 2.8 seconds only when an Animator exists; without one it is released in the same
    /// frame.
    /// </summary>
    private IEnumerator cardAnimationEnumerator(Card card) {

        while(cardAnimationMutex) {
            yield return null;
        }

        cardAnimationMutex = true;
        
        Animator animator = cardAnimationObject.GetComponent<Animator>();
        cardAnimationButton.image.sprite = card.image.sprite;

        cardAnimationButton.setText(card.cardType.ToString());
        cardAnimationButton.setColor(GameManager.instance.currentPlayersTurn.playerColor.color);
        
        if(animator != null) {
            animator.SetTrigger("animate");

            SoundManager.PlaySFX("lootDrop");

            yield return new WaitForSeconds(2.8f);
        }

        cardAnimationMutex = false;
        
    }

    /// <summary>
    /// StopAllCoroutines stops every coroutine on this component, including queued card animations,
    /// so none of them holds the animation flag any more.
    /// </summary>
    public void stopCardAnimation() {

        StopCoroutine("cardAnimationEnumerator");
        StopAllCoroutines();
        cardAnimationMutex = false;
    }

    public void clearMessageBox() {
        messageBox.inputArea.text = string.Empty;
    }

    /// <summary>
    /// Clearing the listeners on the first and second buttons stops callbacks from an earlier
    /// dialog firing when it is shown again.
    /// </summary>
    public void hideConfirmationDialog() {
        confirmationDialogText.text = string.Empty;
        confirmationDialogFirstButton.onClick.RemoveAllListeners();
        confirmationDialogSecondButton.onClick.RemoveAllListeners();
        confirmationDialog.gameObject.SetActive(false);
    }
    /// <summary>
    /// infoCardBig only flips when an Animator is present, which keeps the flag matching the
    /// animator's IsBig state.
    /// </summary>
    public void onPressInfoCard() {
        var animator = infoCard.GetComponent<Animator>();
        if(animator != null) {
            animator.SetBool("IsBig",!infoCardBig);
            infoCardBig=!infoCardBig;
        }
    }

	/// <summary>
	/// Clears and hides the centre message, so it does not reappear when the HUD is enabled again.
	/// </summary>
	void OnDisable() {
		StopAllCoroutines();
		cardAnimationMutex = false;
		StopCoroutine("showCenterMessageEnumerator");
		centerDisplay.setText(string.Empty);
		centerDisplay.gameObject.SetActive(false);
	}
}
