/*
 * Runs a radial touch menu for a turn-based territory game: the player taps an owned territory,
 * picks a neighbouring territory, then picks an army amount. setSelectedTerritory is the entry
 * point; by game mode it opens either the target-selection ring (showSelectionMenu) or the amount
 * ring (showMovementMenu). A chosen target leads to the amount ring, and a chosen amount is sent
 * on to placement, battle or reinforcement before hideFUD closes everything. Buttons are pooled at
 * Start, laid out at their final spots, then flown out from the centre one after another by
 * coroutines that share a ready flag and a stagger mutex. Retraction runs the same scheme in
 * reverse, and numberOfButtonsShowing decides when the container is finally deactivated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// Both button pools are created once and reused; opening a menu only repositions, relabels and
/// toggles them.
/// </summary>
public class FUD : MonoBehaviour {
	/// <summary>
	/// Pair of label buttons that overlapping found intersecting, used to push the two apart.
	/// </summary>
	private class ButtonSet
	{
		public Button a;
		public Button b;

		public ButtonSet(Button _a, Button _b)
		{
			a = _a;
			b = _b;
		}
	}
	/// <summary>
	/// Tag on child Text objects that hold secondary text, such as the percentage on ring buttons,
	/// which is coloured separately from the main label.
	/// </summary>
	private const string TEXT_IGNORE		=	"IgnoreSetText";
	/// <summary>
	/// Minimum distance kept between the menu centre and each screen edge, so a ring of this radius
	/// stays on screen.
	/// </summary>
	private const float FUD_WIDTH			=	220.0f;

	/// <summary>
	/// True from the moment a menu opens until retractFud or the last retracting button clears it.
	/// </summary>
	public bool showingMenu
	{
		get;
		set;
	}

	//SET BY GameManager
	private Territory originTerritory;
	private Territory targetTerritory;
	private int clickFTUECount		=		0;
	/// <summary>
	/// Each of these images is tinted with the current player's colour whenever a menu opens.
	/// </summary>
	public List<Image> imagesToBeDisplayedInPlayercolor;
	public RectTransform FudLocaltion;
	public Button buttonPrefab;
	public Button territoryButtonLabelPrefab;
	public Animator fudAnimator;
	/// <summary>
	/// Amount buttons; showMovementMenu only uses indices 2 to 6, so this list needs at least seven
	/// entries.
	/// </summary>
	private List<Button> outerRingButtons;
	/// <summary>
	/// Target buttons, one per neighbour by index; a territory with more neighbours than entries
	/// here would run past the list.
	/// </summary>
	private List<Button> outerTerritoryLabelButtons;
	public float buttonScale;
	/// <summary>
	/// Distance in local units from the menu centre to each button's final position.
	/// </summary>
	public float buttonSpacingRadius				=	80.0f;
	/// <summary>
	/// Scale subtracted per ring slot, so with 0.08 the five amount buttons get scales 1.0, 0.92,
	/// 0.84, 0.76 and 0.68 times buttonScale.
	/// </summary>
	public float buttonShrinkAmount			=		0.08f;
	public Image fudArrow;
	public Text pressAndHold;
	public Text dragToPlace;

	/// <summary>
	/// Set false while moveButtons records destinations; every fly-out coroutine waits until it is
	/// true before moving.
	/// </summary>
	private bool allButtonsPrepared;
	/// <summary>
	/// Same gate as allButtonsPrepared, for the retraction coroutines.
	/// </summary>
	private bool allRingButtonsPrepared;
	/// <summary>
	/// Held by one retracting button at a time, so the buttons shrink in sequence instead of all
	/// together.
	/// </summary>
	private bool buttonRingMovementMutex;
	/// <summary>
	/// Held by one flying-out button at a time; released once its progress passes
	/// buttonMovementCompleteBeforeMoveNext so the next can start.
	/// </summary>
	private bool buttonMovementMutex;
	public float buttonMovementAnimationTime;
	/// <summary>
	/// Fraction of buttonMovementAnimationTime, between 0 and 1, after which the next button may
	/// begin; 0.5 starts each button halfway through the previous one's animation.
	/// </summary>
	public float buttonMovementCompleteBeforeMoveNext;
	private bool allButtonsRetracted;
	public bool didUtilizeReinforce;
	/// <summary>
	/// Counts buttons switched on by the current menu; each retractButton decrements it, and
	/// reaching zero closes the container.
	/// </summary>
	private int numberOfButtonsShowing;
	/// <summary>
	/// Set when showSelectionMenu changes territory label visibility, so hideFUD knows to restore
	/// the continent labels.
	/// </summary>
	private bool modifiedLabelVisiblity;
    /// <summary>
    /// When set, retractFud skips starting a new retraction; retractButton clears it once the last
    /// button has closed.
    /// </summary>
    private bool retractingFud;

	// Awake
	void Awake () {
		// Lists are created in Awake so they exist before Start fills them.
		outerRingButtons		=		new List<Button>();
		outerTerritoryLabelButtons = new List<Button>();
	}

	// Start
	void Start () {
		// Nine of each kind are pooled; the amount ring uses five of them and the target ring one
		// per neighbour.
		for (int i = 0; i < 9; i++)
		{
			addButton(true);
			addButton(false);
		}

		// The prefabs only serve as templates and as the centre reference, so they are parked at
		// the centre and hidden.
		territoryButtonLabelPrefab.transform.localPosition = Vector3.zero;
		buttonPrefab.transform.localPosition = Vector3.zero;
		buttonPrefab.gameObject.SetActive(false);
		territoryButtonLabelPrefab.gameObject.SetActive(false);
		fudArrow.gameObject.SetActive(false);
		pressAndHold.gameObject.SetActive(false);
		dragToPlace.gameObject.SetActive(false);
		// Closes the menu through the normal hide path at startup, without the cancel sound.
		hideFUD(false);
	}

	private void addButton(bool territoryLabel)
	{
		// Clones a prefab into the pool of the matching kind; the clone sits at the menu centre,
		// where every fly-out starts.
		Button newButton;
		if (territoryLabel)
		{
			newButton = Instantiate(territoryButtonLabelPrefab);
		}
		else
		{
			newButton = Instantiate(buttonPrefab);
		}
		// Sharing the prefab's parent puts every clone in the same local space, so localPosition
		// offsets are measured from the menu centre.
		newButton.transform.SetParent(buttonPrefab.transform.parent);
		newButton.transform.position = buttonPrefab.transform.position;
		newButton.transform.localPosition = buttonPrefab.transform.localPosition;
		// Only clones whose GetEventTrigger returns a trigger join a pool; any other clone stays
		// in the scene but is never used.
		EventTrigger trigger = newButton.gameObject.GetEventTrigger();
		if (trigger != null)
		{
			if (territoryLabel)
			{
				outerTerritoryLabelButtons.Add(newButton);
			}
			else
			{
				outerRingButtons.Add(newButton);
			}
		}
		newButton.transform.localPosition = Vector3.zero;
	}

	public void showFTUE(Vector2 position)
	{
		
	}

	// This method sets up our movement menu and populates it with the possible destinations
	private void showMovementMenu(string centerLabel)
	{
		// No menu opens while a remote move is awaited or on a non-human turn.
		if (GameManager.instance.currentMode == GameMode.awaitingRemote || GameManager.instance.currentPlayersTurn.isHuman == false)
		{
			return;
		}
		showingMenu = true;
		numberOfButtonsShowing	=	0;
		fudAnimator.enabled		=	true;
		foreach(Image image in imagesToBeDisplayedInPlayercolor)
		{
			image.color			=	GameManager.instance.currentPlayersTurn.playerColor.color;
		}
		// Hides both pools first, so buttons from an earlier menu never stay visible beside the
		// new ring.
		resetOuterRingButtons();
		// The amount ring only opens when the origin belongs to the player whose turn it is.
		if (originTerritory != null && originTerritory.currentOwner != null && GameManager.instance.currentPlayersTurn == originTerritory.currentOwner)
		{
			Vector3 position		=		Vector3.zero;
			Touch touch				=		Input.GetTouch(0);
			position				=		new Vector3(touch.position.x, touch.position.y, 0);
			FudLocaltion.gameObject.SetActive(true);
			// Clamps the centre to at least FUD_WIDTH from every edge; a touch at x = 100 moves to
			// x = 220. The left and bottom checks run last, so they win on a screen narrower than
			// twice FUD_WIDTH.
			if (position.x + FUD_WIDTH > Screen.width) position = new Vector2(Screen.width - FUD_WIDTH, position.y);
			if (position.x - FUD_WIDTH < 0) position = new Vector2(FUD_WIDTH, position.y);
			if (position.y + FUD_WIDTH > Screen.height) position = new Vector2(position.x, Screen.height - FUD_WIDTH);
			if (position.y - FUD_WIDTH < 0) position = new Vector2(position.x, FUD_WIDTH);
			FudLocaltion.position	=		position;
			fudAnimator.SetTrigger("Enable");
			SoundManager.PlaySFX(
				originTerritory.gameObject, "appear", false, 0.0f);
			Territory[] neighbors				=		TerritoryManager.instance.getNeighbors(originTerritory);
			int buttonstoPlace					=		0;
			// In placement the amounts come from the player's unplaced armies; otherwise one army
			// always stays behind, so 5 armies on the origin give 4 movable.
			if (GameManager.instance.currentMode == GameMode.placement)
			{
				buttonstoPlace					=		GameManager.instance.currentPlayersTurn.placeableArmies;
			}
			else
			{
				buttonstoPlace					=		originTerritory.getNumberOfArmies() - 1;
			}
			float slotScale						=		1.0f;
			int numberOfArmiesForTerritory		=		1;
			if (neighbors != null)
			{
				int percentMultiplier		=	4;
				for (int i = 2; i < 7; i++)
				{
					Button movementButton	=	outerRingButtons[i];
					movementButton.gameObject.SetActive(true);
					numberOfButtonsShowing++;
					// 360 * i / 5 is integer division, giving 144, 216, 288, 360 and 432 degrees
					// for i = 2 to 6, which are then turned into radians: five slots 72 degrees
					// apart, starting at 144 degrees.
					float angleRadians		=	360 * i/5*2*Mathf.PI/360;
					int xPosition			=	(int)Mathf.Round(buttonSpacingRadius * Mathf.Cos(angleRadians));
					int yPosition			=	(int)Mathf.Round(buttonSpacingRadius * Mathf.Sin(angleRadians));
					int numberOfArmies		=	0;
					if (GameManager.instance.currentMode == GameMode.placement)
					{
						// The multiplier runs 4, 3, 2, 1, 0, giving shares of 100%, 75%, 50%, 25%
						// and 0%. With 10 armies the truncated results are 10, 7, 5, 2 and 0.
						numberOfArmies	=	(int)(buttonstoPlace * (percentMultiplier * 0.25f));
					}
					else
					{
						numberOfArmies	=	(int)(buttonstoPlace * (percentMultiplier * 0.25f));
					}
					// A share that truncates to 0 is shown as 1, and the last slot is always 1, so
					// every button offers at least one army.
					numberOfArmiesForTerritory = (numberOfArmies > 0) ? numberOfArmies : 1;
					if (i == 6) numberOfArmiesForTerritory = 1;
					RectTransform rectTrans	=	(RectTransform)movementButton.transform;
					rectTrans.localPosition	=	new Vector3(xPosition, yPosition, 0);
					movementButton.transform.localScale = Vector3.one;
					// Final scale is buttonScale times the slot scale, so later slots are smaller.
					movementButton.transform.localScale = movementButton.transform.localScale * buttonScale;
					movementButton.transform.localScale = movementButton.transform.localScale * slotScale;
					movementButton.setText(numberOfArmiesForTerritory.ToString());
					foreach(Transform child in movementButton.transform)
					{
						if (child.gameObject.tag == TEXT_IGNORE)
						{
							Text percentText	=	child.GetComponent<Text>();
							if (percentText != null)
							{
								if (i == 6)
								{
									percentText.text = "1%";
								}
								else
								{
									percentText.text = ((int)(100 * (percentMultiplier * 0.25f))).ToString() + "%";
								}
								// The percentage stays transparent until moveButtonToDestination
								// turns it white after the button lands.
								percentText.color = Color.clear;
							}
						}
					}
					slotScale				-=		buttonShrinkAmount;
					EventTrigger trigger	=		movementButton.gameObject.GetEventTrigger();
					if (trigger != null)
					{
						// Listeners are removed so a button cannot be clicked mid-flight;
						// moveButtonToDestination attaches the real click handler at the end.
						trigger.RemoveAllEventListeners();
					}
					percentMultiplier--;
				}
				// Stops every coroutine on this component, including the previous menu's fly-outs
				// and retractions, before the new fly-out starts.
				StopAllCoroutines();
				// A fly-in stopped here may hold the mutex; the new fly-ins must not wait on it.
				buttonMovementMutex = false;
				StartCoroutine(moveButtons(outerRingButtons, false));
			}
		}
	}

	//Presents the FUD Menu for movement options when a user clicks an onwned territory
	private void showSelectionMenu()
	{
		// Same human-turn guard as the amount ring, plus a limit of one reinforce per round and no
		// menu once placement armies run out.
		if (GameManager.instance.currentMode == GameMode.awaitingRemote || GameManager.instance.currentPlayersTurn.isHuman == false)
		{
			return;
		}
		if (GameManager.instance.currentMode == GameMode.reinforce && didUtilizeReinforce)
		{
			UserNotificationManager.instance.showConfirmationDialog("Only one reinforce movement allowed per round.", "Close", "Star Engine");
			return;
		}

		if (GameManager.instance.currentMode == GameMode.placement && GameManager.instance.currentPlayersTurn.placeableArmies <= 0)
		{
			return;
		}
		showingMenu = true;
		numberOfButtonsShowing	=	0;
		fudAnimator.enabled		=	true;
		foreach(Image image in imagesToBeDisplayedInPlayercolor)
		{
			image.color			=	GameManager.instance.currentPlayersTurn.playerColor.color;
		}
		// The origin must hold more than MINIMUM_ARMIES and belong to the current player.
		if (originTerritory.getNumberOfArmies() > Constants.MINIMUM_ARMIES && originTerritory != null && originTerritory.currentOwner != null && GameManager.instance.currentPlayersTurn == originTerritory.currentOwner)
		{
			Vector3 position		=		Vector3.zero;
			Touch touch				=		Input.GetTouch(0);
			position				=		new Vector3(touch.position.x, touch.position.y, 0);
			if (position.x + FUD_WIDTH > Screen.width) position = new Vector2(Screen.width - FUD_WIDTH, position.y);
			if (position.x - FUD_WIDTH < 0) position = new Vector2(FUD_WIDTH, position.y);
			if (position.y + FUD_WIDTH > Screen.height) position = new Vector2(position.x, Screen.height - FUD_WIDTH);
			if (position.y - FUD_WIDTH < 0) position = new Vector2(position.x, FUD_WIDTH);
			FudLocaltion.gameObject.SetActive(true);
			FudLocaltion.position	=		position;
			fudAnimator.SetTrigger("Enable");
			SoundManager.PlaySFX(
				originTerritory.gameObject, "appear", false, 0.0f);
			Territory[] neighbors				=		TerritoryManager.instance.getNeighbors(originTerritory);
			foreach (Territory neighbor in neighbors)
			{
				// After the first round, a neighbour with a different cameraTarget triggers the
				// connections tutorial.
				if (TutorialManager.instance != null && neighbor.cameraTarget != originTerritory.cameraTarget && GameManager.instance.currentMapState.round > 1)
				{
					TutorialManager.instance.showTutorial("connections", false);
				}
			}

			TerritoryManager.ContinentData currentContinent = TerritoryManager.instance.getContinentFromTerritory(originTerritory);
			if (neighbors != null)
			{
				resetOuterRingButtons();
				// Every territory label is switched off except the origin's;
				// modifiedLabelVisiblity later makes hideFUD restore the continent labels.
				TerritoryManager.instance.disableTerritoryLabels();
				originTerritory.fortress.setLabelText(originTerritory.name);
				int i = 0;
				for (i = 0; i < neighbors.Length; i++)
				{
					Territory neighbor		=		neighbors[i];
					Button button			=		outerTerritoryLabelButtons[i];
					// resetOuterRingButtons set this scale to one just before, so the result is
					// exactly buttonScale.
					button.transform.localScale = button.transform.localScale * buttonScale;
					// Each label points from the menu centre toward its neighbour on screen. A
					// neighbour 300 right and 400 up gives direction (0.6, 0.8), which a radius of
					// 80 places at (48, 64).
					Vector3 localPosition	=		UnityEngine.Camera.main.WorldToScreenPoint(neighbor.getCenterPoint()) - position;
					localPosition.z			=		0;
					localPosition			=		localPosition.normalized;
					localPosition			*=		buttonSpacingRadius;
					EventTrigger trigger	=		button.gameObject.GetEventTrigger();
					if (trigger != null)
					{
						trigger.RemoveAllEventListeners();
					}
					button.transform.localPosition			=		localPosition;
					button.setText(neighbor.name);
					button.setIgnoreText(TerritoryManager.instance.getContinentNameFromTerritory(neighbor));
					button.image.color		=		neighbor.currentOwner.playerColor.color;
					// Attack shows only neighbours held by another player; reinforce shows only
					// the player's own. Other neighbours keep their buttons hidden.
					if (GameManager.instance.currentMode == GameMode.attack)
					{
						if (neighbor.currentOwner != GameManager.instance.currentPlayersTurn)
						{
							button.gameObject.SetActive(true);
							numberOfButtonsShowing++;
							neighbor.fortress.setLabelText(neighbor.name);
							// Neighbours in a different continent from the origin get their label
							// faded.
							if (TerritoryManager.instance.getContinentFromTerritory(neighbor) != currentContinent)
							{
								neighbor.fortress.fadeLabelText(1.0f, 1.0f);
							}
							modifiedLabelVisiblity = true;
						}
					}
					else if (GameManager.instance.currentMode == GameMode.reinforce)
					{
						if (neighbor.currentOwner != null && neighbor.currentOwner == GameManager.instance.currentPlayersTurn)
						{
							button.gameObject.SetActive(true);
							numberOfButtonsShowing++;
							neighbor.fortress.setLabelText(neighbor.name);
							if (TerritoryManager.instance.getContinentFromTerritory(neighbor) != currentContinent)
							{
								neighbor.fortress.fadeLabelText(1.0f, 1.0f);
							}
							modifiedLabelVisiblity = true;
						}
					}
				}
				// Continues from the neighbour count and hides every pooled label button that got
				// no neighbour.
				for (; i < outerTerritoryLabelButtons.Count; i++)
				{
					outerTerritoryLabelButtons[i].gameObject.SetActive(false);
				}

				// Pushes each overlapping pair apart by one unit per pass until none overlap, for
				// at most 5000 passes. Buttons at exactly the same position are never reported, so
				// they are not moved.
				int failsafe = 5000;
				List<ButtonSet> overlapping = overlappingButtons();
				while (overlapping != null && overlapping.Count > 0 && failsafe > 0)
				{

					foreach (ButtonSet set in overlapping)
					{
						set.a.transform.localPosition = set.a.transform.localPosition + 
							((set.a.transform.localPosition - set.b.transform.localPosition).normalized * 1.0f);
                        set.b.transform.localPosition = set.b.transform.localPosition +
                            ((set.b.transform.localPosition - set.a.transform.localPosition).normalized * 1.0f);
					}
					overlapping = overlappingButtons();
					failsafe--;
				}

				// The ready flag and stagger mutex are shared with the amount ring, so both are
				// reset before the new fly-out.
				StopAllCoroutines();
				buttonMovementMutex = false;
				StartCoroutine(moveButtons(outerTerritoryLabelButtons, true));
			}
		}
	}

	private IEnumerator moveButtons(List<Button> buttonsToMove, bool territoryLabels = true)
	{
		// Each active button's laid-out position becomes its destination and the button is sent
		// back to the centre. The child coroutines run up to their wait on allButtonsPrepared, so
		// none moves until every destination has been recorded.
		allButtonsPrepared		=		false;
		foreach (Button ringButton in buttonsToMove)
		{
			if (ringButton.gameObject.activeSelf)
			{
				Vector2 buttonDestination = ringButton.transform.localPosition;	
				ringButton.transform.localPosition = Vector3.zero;
				StartCoroutine(moveButtonToDestination(ringButton, buttonDestination, territoryLabels));
			}
		}
		allButtonsPrepared		=		true;
		yield return null;
	}

	private IEnumerator retractButtons()
	{
		// Clears the retraction mutex and gates every retracting button until all have been
		// started and counted.
		buttonRingMovementMutex	=		false;
		allRingButtonsPrepared			=		false;
		int numberButtonsRetracting		=		0;
		foreach(Button ringButton in outerRingButtons)
		{
			if (ringButton.gameObject.activeSelf)
			{
				// Listeners come off first so a button cannot be clicked while it shrinks away.
				EventTrigger trigger		=		ringButton.gameObject.GetEventTrigger();
				if (trigger != null)
				{
					trigger.RemoveAllEventListeners();
				}
				StartCoroutine(retractButton(ringButton));
				numberButtonsRetracting++;
			}
		}
		foreach(Button ringButton in outerTerritoryLabelButtons)
		{
			if (ringButton.gameObject.activeSelf)
			{
				EventTrigger trigger		=		ringButton.gameObject.GetEventTrigger();
				if (trigger != null)
				{
					trigger.RemoveAllEventListeners();
				}
				StartCoroutine(retractButton(ringButton));
				numberButtonsRetracting++;
			}
		}
		// The count tells retractFudImages whether the buttons, rather than it, will deactivate
		// the container.
		StartCoroutine(retractFudImages((numberButtonsRetracting > 0)));
		allRingButtonsPrepared = true;
		yield return null;
	}

	//Move a button from 0,0 to its final destination
	private IEnumerator moveButtonToDestination(Button button, Vector2 destinationPosition, bool territoryLabel = true)
	{
		// The start position is the centre, set by moveButtons, and the destination scale is
		// whatever scale the layout gave the button.
		Vector2 intialLocalPosition		=		button.transform.localPosition;
		Vector3 destinationScale        =       button.transform.localScale;

		//Hide everything in button until its done
		button.setColor(new Color(button.image.color.r, button.image.color.g, button.image.color.b, 0.0f), true);
		button.setTextColor(Color.clear);

		// Waits for moveButtons to finish recording destinations, then for the previous button to
		// release the stagger mutex.
		while(allButtonsPrepared == false)
		{
			yield return null;
		}

		while(buttonMovementMutex)
		{
			yield return null;
		}
		buttonMovementMutex		=		true;
		//Show everything in button now that were about to animate
		button.setColor(new Color(button.image.color.r, button.image.color.g, button.image.color.b, 1.0f), true);
		button.setTextColor(Color.white);

		float elapsedTime		=		0.0f;
		while (elapsedTime < buttonMovementAnimationTime)
		{
			button.transform.localPosition	=	Vector3.Slerp(intialLocalPosition, destinationPosition, (elapsedTime / buttonMovementAnimationTime));
			button.transform.localScale =   Vector3.Slerp(Vector3.zero, destinationScale, (elapsedTime / buttonMovementAnimationTime));
			// Releases the mutex once this button is past the given fraction, so the next button
			// overlaps its animation.
			if ((elapsedTime / buttonMovementAnimationTime) > buttonMovementCompleteBeforeMoveNext && (elapsedTime / buttonMovementAnimationTime) < 1.0f)
			{
				buttonMovementMutex = false;
			}
			elapsedTime		+=		Time.deltaTime;
			yield return null;
		}
		foreach(Transform child in button.transform)
		{
			if (child.gameObject.tag == TEXT_IGNORE)
			{
				Text percentText	=	child.GetComponent<Text>();
				if (percentText != null)
				{
					percentText.color = Color.white;
				}
			}
		}
		// Snaps to the exact end values, since the loop stops on the last frame before the full
		// time.
		button.transform.localPosition = destinationPosition;
		button.transform.localScale = destinationScale;
		EventTrigger trigger = button.gameObject.GetEventTrigger();
		if (trigger != null)
		{
			trigger.RemoveAllEventListeners();
			if (territoryLabel)
			{
				// A target button passes its own text, the neighbour's name, on to the selection
				// path.
				trigger.AddEventListener(EventTriggerType.PointerClick, (a) => 
				{
					onPointerClickCallBack(true, button, button.getText());
				});
			}
			else
			{
				// An amount button's click is resolved from its text, the army count written by
				// showMovementMenu.
				trigger.AddEventListener(EventTriggerType.PointerClick, (a) => 
				{
					onPointerClickCallBack(false, button);
				});
			}
		}
		buttonMovementMutex		=		false;
	}

	//Move the button back to 0,0 and disable it
	private IEnumerator retractButton(Button button)
	{
		// Shrinks the button from its current position and scale to the centre, one button at a
		// time through buttonRingMovementMutex.
		Vector2 intialLocalPosition		=		button.transform.localPosition;
		Vector3 initialScale			=		button.transform.localScale;
		while(allRingButtonsPrepared == false)
		{
			yield return null;
		}

		while(buttonRingMovementMutex)
		{
			yield return null;
		}
		buttonRingMovementMutex		=		true;
		float elapsedTime		=		0.0f;
		while (elapsedTime < buttonMovementAnimationTime)
		{
			elapsedTime +=		Time.deltaTime;
			button.transform.localPosition	=	Vector3.Slerp(intialLocalPosition, Vector3.zero, elapsedTime / buttonMovementAnimationTime);
			button.transform.localScale	=	Vector3.Slerp(initialScale, Vector3.zero, (elapsedTime / buttonMovementAnimationTime));
			if ((elapsedTime / buttonMovementAnimationTime) > buttonMovementCompleteBeforeMoveNext)
			{
				buttonRingMovementMutex = false;
			}
			yield return null;
		}
		// The last button to finish closes the menu, tells the camera rig the menu is gone and
		// deactivates the container.
		numberOfButtonsShowing--;
		if (numberOfButtonsShowing < 1 && GameManager.instance != null)
		{
			GameManager.instance.cameraRig.showMenu = false;
			showingMenu = false;
			FudLocaltion.gameObject.SetActive(false);
			numberOfButtonsShowing = 0;
			retractingFud = false;
		}
		button.gameObject.SetActive(false);
		button.transform.localPosition	=	Vector3.zero;
		// The button is hidden at the centre at buttonScale, ready for reuse.
		button.transform.localScale		=	Vector3.one * buttonScale;
		buttonRingMovementMutex		=		false;
	}

	// Handles the FUD animation when its time to close it down
	private IEnumerator retractFudImages(bool waitForButtons = false)
	{
		// The animator stays off while the script scales the images and is switched back on once
		// their scale is restored.
		fudAnimator.enabled		=	false;
		// Collects active child images that are not buttons, such as the arrow and background. All
		// of them shrink from the first image's scale.
		List<Image> images		=		new List<Image>(GetComponentsInChildren<Image>());
		if (images != null && images.Count > 0)
		{
			List<Image> filteredImages			=		new List<Image>();
			foreach(Image image in images)
			{
				if (image.gameObject.activeSelf && image.gameObject.GetComponent<Button>() == null)
				{
					filteredImages.Add(image);
				}
			}
			if (filteredImages.Count > 0)
			{
				Vector3 initialScale					=		filteredImages[0].transform.localScale;
				float elapsedTime						=		0.0f;
				while (elapsedTime < buttonMovementAnimationTime)
				{
					foreach(Image image in filteredImages)
					{
						image.transform.localScale			=		Vector3.Slerp(initialScale, Vector3.zero, (elapsedTime / buttonMovementAnimationTime));
					}
					elapsedTime							+=		Time.deltaTime;
					yield return null;
				}
				foreach(Image image in filteredImages)
				{
					image.transform.localScale			=		Vector3.zero;
				}
				// With no buttons retracting, nothing else will deactivate the container, so it is
				// done here.
				if (!waitForButtons)
				{
					FudLocaltion.gameObject.SetActive(false);
				}
				// Otherwise waits until the last retractButton deactivates the container, then
				// restores the image scales so the next opening starts full size.
				while(FudLocaltion.gameObject.activeSelf)
				{
					yield return null;
				}
				foreach(Image image in filteredImages)
				{
					image.transform.localScale			=		initialScale;
				}
				fudAnimator.enabled		=		true;
			}
		}
		// Covers the case of no buttons, where no retractButton ever reaches zero and closes the
		// menu.
		if (numberOfButtonsShowing < 1 && GameManager.instance != null)
		{
			GameManager.instance.cameraRig.showMenu = false;
			showingMenu = false;
			FudLocaltion.gameObject.SetActive(false);
			numberOfButtonsShowing = 0;
		}
	}

	//Find out if any of the territory buttons overlap
	private List<ButtonSet> overlappingButtons()
	{
		// Compares every active label button with every other, so each overlapping pair is listed
		// twice, once in each order. Comparing a button with itself is skipped by the
		// equal-position check.
		List<ButtonSet> overlappedButtons = new List<ButtonSet>();
		for (int i = 0; i < outerTerritoryLabelButtons.Count; i++)
		{
			Button buttonInQuestion = outerTerritoryLabelButtons[i];
			if (buttonInQuestion.gameObject.activeSelf)
			{

				for (int j = 0; j < outerTerritoryLabelButtons.Count; j++)
				{
					Button button = outerTerritoryLabelButtons[j];
					if (button.gameObject.activeSelf && ((buttonInQuestion.transform.localPosition != button.transform.localPosition) &&
						buttonInQuestion.intersects(button)))
					{
						overlappedButtons.Add(new ButtonSet(buttonInQuestion, button));
					}
				}
			}
		}
		return overlappedButtons;
	}

	//Find out if any of the territory buttons overlap
	private Button doesButtonOverlap(Button buttonToCheck)
	{
		// Returns the first active label button, at a different position, that intersects
		// buttonToCheck, or null when there is none.
		Button territoryButton = null;
		foreach(Button button in outerTerritoryLabelButtons)
		{
			if (button.gameObject.activeSelf && ((buttonToCheck.transform.localPosition != button.transform.localPosition) &&
				(buttonToCheck.intersects(button))))
			{
				territoryButton = button;
				break;
			}
		}
		return territoryButton;
	}

	//Called by the territory and movement buttons to initate actions
	private void onPointerClickCallBack(bool fromSelectionButton, Button button, string territoryName = "")
	{
		// The flag selects the path: target buttons carry a territory name, and amount buttons are
		// parsed as an integer army count.
		SoundManager.PlaySFX(button.gameObject, "buttonConfirmDry");
		if (fromSelectionButton)
		{
			onSelectionButtonClicked(territoryName);
		}
		else
		{
			int armiesToPlace = int.Parse(button.getText());
			onMovementButtonClicked(armiesToPlace);
		}
	}

	//Clicked when the user choose a territory "away" from the originTerritory
	public void onSelectionButtonClicked(string territoryName)
	{
		// The amount ring is laid out around originTerritory, so it does not depend on the target
		// resolved on the next line.
		showMovementMenu(territoryName);
		targetTerritory		=		TerritoryManager.instance.getTerritoryByName(territoryName);
		if (targetTerritory != null)
		{
			targetTerritory.setSelected(true);
		}
		else
		{
			Debug.Log("Error finding territory + " + territoryName);
		}
	}

	//Callback when a user selects an amount to attack with
	public void onMovementButtonClicked(int armiesToPlace)
	{
		// In placement the armies are sent only when enough remain unplaced; the status shows the
		// count left after this placement.
		if (GameManager.instance.currentMode == GameMode.placement)
		{
			if (GameManager.instance.currentPlayersTurn.placeableArmies >= armiesToPlace)
			{
				FighterManager.instance.launchFighters(null, originTerritory, armiesToPlace);
				PlayerActionManager.instance.addActionToActionQueue(new PlayerAction(GameManager.instance.currentMode.ToString(),
					armiesToPlace, string.Empty, originTerritory.name, 0, originTerritory.getNumberOfArmies()));
				GameManager.instance.setStatusMessage(GameManager.instance.currentPlayersTurn.placeableArmies - armiesToPlace + " fighters to place");
				GameManager.instance.currentPlayersTurn.lastActionedTerritory = originTerritory;
			}
			// placeArmies is started whether or not the check above passed.
			StartCoroutine(GameManager.instance.placeArmies(originTerritory, armiesToPlace));
			if (GameManager.instance.currentPlayersTurn.placeableArmies <= 0)
			{
				GameManager.instance.setStatusMessage(string.Empty);
			}
		}
		else if (GameManager.instance.currentMode == GameMode.attack)
		{
			// With a reinforce card selected, the amount and source go to CardManager instead of a
			// battle.
			if (CardManager.instance.reinforceCardSelection)
			{
				if (originTerritory.getNumberOfArmies() > Constants.MINIMUM_ARMIES)
				{
					CardManager.instance.sourceTerritory = originTerritory;
					CardManager.instance.numberOfArmies = armiesToPlace;
					hideFUD(false);
					CardManager.instance.loadReinforce();
				}
			}
			else if (originTerritory != null && targetTerritory != null)
			{
				Territory battleWinner = GameManager.instance.territoryBattle(originTerritory, targetTerritory, 
					armiesToPlace, true);
				// The territory the player ends up holding becomes lastActionedTerritory: the
				// target after a win, the origin otherwise.
				if (battleWinner == originTerritory)
				{
					GameManager.instance.currentPlayersTurn.lastActionedTerritory = targetTerritory;
				}
				else
				{
					GameManager.instance.currentPlayersTurn.lastActionedTerritory = originTerritory;
				}
			}
		}
		else if (GameManager.instance.currentMode == GameMode.reinforce)
		{
			if (CardManager.instance.reinforceCardSelection)
			{
				if (originTerritory.getNumberOfArmies() > Constants.MINIMUM_ARMIES)
				{
					CardManager.instance.sourceTerritory = originTerritory;
					CardManager.instance.numberOfArmies = armiesToPlace;
					hideFUD(false);
					CardManager.instance.loadReinforce();
				}
			}
			else
			{
				// Records the move, takes the armies off the origin, flies them out, places them
				// on the target, and marks the round's one reinforce as used.
				PlayerActionManager.instance.addActionToActionQueue(new PlayerAction(GameManager.instance.currentMode.ToString(),
					armiesToPlace, originTerritory.name, targetTerritory.name, originTerritory.getNumberOfArmies(), targetTerritory.getNumberOfArmies()));
				GameManager.instance.currentPlayersTurn.placeableArmies = armiesToPlace;
				originTerritory.addArmiesToTerritory(-armiesToPlace);
				FighterManager.instance.launchFighters(originTerritory, targetTerritory, armiesToPlace);
				StartCoroutine(GameManager.instance.placeArmies(targetTerritory, GameManager.instance.currentPlayersTurn.placeableArmies));
				didUtilizeReinforce = true;
				UIManager.instance.hudAttributes.statusBox.text = string.Empty;
				UIManager.instance.hudAttributes.nextStageButton.typeOutText("Finish Turn");
				GameManager.instance.currentPlayersTurn.lastActionedTerritory = targetTerritory;
			}
		}
		// Every path closes the menu afterwards.
		hideFUD(false);
	}

	//Reset the territory buttons so they're hidden
	private void resetOuterRingButtons()
	{
		// Scale goes back to one so each layout can multiply in buttonScale from a known base.
		foreach(Button button in outerRingButtons)
		{
			button.transform.localScale = Vector3.one;
			button.gameObject.SetActive(false);
		}

		foreach(Button button in outerTerritoryLabelButtons)
		{
			button.transform.localScale = Vector3.one;
			button.gameObject.SetActive(false);
		}
	}

	//Used by the GameManager when it wants to close down the FUD
	public void hideFUD(bool playSound)
	{
		// Each UI reference is null-checked, so this is safe to call while the scene is starting
		// up or shutting down.
		if (UIManager.instance != null && UIManager.instance.hudAttributes != null && UIManager.instance.hudAttributes.hideFudButtton != null)
		{
			UIManager.instance.hudAttributes.hideFudButtton.gameObject.SetActive(false);
		}
		if (fudAnimator != null)
		{
			fudAnimator.enabled		=		true;
		}
		if (this.gameObject != null)
		{
			// Starts the staged retraction, plays the disappear sound, and restores the continent
			// labels if the target ring changed them.
			StartCoroutine(retractFud());
			if (ApplicationManager.instance.cameraRig.targetCamera != null)
			{
				SoundManager.PlaySFX(
					ApplicationManager.instance.cameraRig.targetCamera.gameObject, "disappear", false, 0.0f);
			}
			if (modifiedLabelVisiblity)
			{
				TerritoryManager.instance.setContinentLabelsOn(TerritoryManager.instance.continentCurrentlyHightlighted);
				modifiedLabelVisiblity = false;
			}
			if (playSound)
			{
				SoundManager.PlaySFX(
					this.gameObject, "cancel", false, 0.0f);
			}
		}
	}

    //Calls the animation to close the FUD
    private IEnumerator retractFud()
	{
        // The retraction is skipped while retractingFud is set; showingMenu is cleared one frame
        // later either way.
        if (!retractingFud)
        {
            StartCoroutine(retractButtons());
        }
		yield return null;

        showingMenu = false;
    }

	//Used by the GameManager to present the FUD in response to a territory click
	public void setSelectedTerritory(Territory selectedTerritory)
	{
		// Taps are ignored while fighters are still in flight or when no territory is given.
		if (selectedTerritory != null && FighterManager.instance.fightersInFlight <= 0)
		{
			originTerritory			=		selectedTerritory;
			originTerritory.setSelected(true);
			UIManager.instance.hudAttributes.hideFudButtton.gameObject.SetActive(true);
			// Placement goes straight to amounts; reinforce and attack need more than
			// MINIMUM_ARMIES and go to amounts only with a reinforce card selected, otherwise to
			// target selection.
			if (GameManager.instance.currentMode == GameMode.placement)
			{
				showMovementMenu(originTerritory.name);
			}
			else if (GameManager.instance.currentMode == GameMode.reinforce)
			{
				if (selectedTerritory.getNumberOfArmies() > Constants.MINIMUM_ARMIES)
				{
					if (CardManager.instance.reinforceCardSelection)
					{
						showMovementMenu(originTerritory.name);
					}
					else
					{
						showSelectionMenu();
					}
				}
				else
				{
					// A territory at the minimum cannot give up armies, so the player is told
					// instead of seeing a menu.
					UserNotificationManager.instance.showConfirmationDialog(string.Format("Invalid move, At least {0} Fighter must remain on each territory for defense", Constants.MINIMUM_ARMIES), "Close", "Star Engine");
				}
			}
			else if (GameManager.instance.currentMode == GameMode.attack)
			{
				if (CardManager.instance.reinforceCardSelection)
				{
					if (originTerritory.getNumberOfArmies() > Constants.MINIMUM_ARMIES)
					{
						showMovementMenu(originTerritory.name);
					}
					else
					{
						UserNotificationManager.instance.showConfirmationDialog(string.Format("Invalid move, {0} Fighter must remain for defense", Constants.MINIMUM_ARMIES), "Close", "Star Engine");
					}
				}
				else if (originTerritory.getNumberOfArmies() > Constants.MINIMUM_ARMIES)
				{
					showSelectionMenu();
				}
				else
				{
					UserNotificationManager.instance.showConfirmationDialog(string.Format("Unable to attack from this territory, {0} Fighter must remain for defense", Constants.MINIMUM_ARMIES), "Close", "Star Engine");
				}
			}
		}
	}

	public Territory getOriginTerritory()
	{
		// Returns the territory the current menu was opened from.
		return originTerritory;
	}
}
