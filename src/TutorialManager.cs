/*
 * Shows tutorials as paged pop-ups of image-and-message steps and lists them in a menu built in
 * Awake. A showTutorial call from gameplay is gated by the repeat limit and probability and raises
 * the seen count kept in PlayerPrefs. A call from the menu always shows. Either way the game
 * pauses by saving and zeroing Time.timeScale. showTutorialStep rebinds Next and Previous for each
 * page, and hideTutorial restores the time scale and applies any don't-show-again choice.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class TutorialManager : MonoBehaviour {

	[Serializable]
	public class TutorialStep{
		public Sprite sprite;
		public string message;
	};

	[Serializable]
	public class Tutorial {
		public string id;
		/// <summary>
		/// Stored in PlayerPrefs under "tutorial_" plus id, reading 0 when the key is missing; each
		/// increment reads and then writes the saved value.
		/// </summary>
		public int seenCount
		{
			get
			{
				int count = 0;
				if (PlayerPrefs.HasKey("tutorial_" + id))
				{
					count = PlayerPrefs.GetInt("tutorial_" + id);
				}
				return count;
			}
			set
			{
				PlayerPrefs.SetInt("tutorial_" + id, value);
			}
		}
		/// <summary>
		/// Gameplay shows a tutorial while seenCount is at most this value, so 0 allows one
		/// automatic showing and 2 allows three.
		/// </summary>
		public int numberOfRepeats;
		public string title;
		[Range(0f, 100f)]
		public float probabilityToShow = 100f;
		public List<TutorialStep> tutorialSteps;
	};

	public static TutorialManager instance{ get; private set;} // singleton
	public const string TUTORIAL_POWER_CARDS = "powerCards";
	public const string TUTORIAL_REINFORCE_CARDS = "reinforceCards";

	public TransitionalObject confirmationDialog;
	public Text titleText;
	public Text bodyText;
	public Button nextButton;
	public Button previousButton;
	public Button singleCloseButton;
	public Button cancelAreaButton;
	public Button dontShowAgainButton;

	public Sprite buttonUnselectedSprite;
	public Sprite buttonSelectedSprite;

	public Image tutorialImage;

	public GameObject menuPanel;
	public GameObject scroller;
	public TutorialItem tutorialItemPrefab;

	public Button closeButton;

	public List<Tutorial> tutorials;


	/// <summary>
	/// Pending don't-show-again choice and its tutorial id, applied only when the pop-up closes.
	/// </summary>
	bool dontShowAgain;
	string dontShowAgainTutorial;
	/// <summary>
	/// -1 means no time scale is saved; any non-negative value is restored on close or when
	/// returning to the menu.
	/// </summary>
	float previousTimeScale = -1f;

	void Awake()
	{
		if (instance != null && instance != this) {
			Destroy (gameObject);	
		}else {
			instance = this;
		}

		cancelAreaButton.setPointerEvent(PointerEventType.PointerDown, () => {
			hideTutorial();
		}, "back");

		cancelAreaButton.gameObject.SetActive(false);

		menuPanel.gameObject.SetActive(true);
		createTutorialItemViews();
		menuPanel.gameObject.SetActive(false);

		closeButton.setPointerEvent(PointerEventType.PointerDown, () => {
			hideTutorial(true);
		}, string.Empty);
	}

	public void showTutorialMenu(bool showTransition = true)
    {
		if (showTransition)
        confirmationDialog.TriggerTransition();
		else{
			// reset the time scale since we didn't transition
			if (previousTimeScale >= 0){
				Time.timeScale = previousTimeScale;
				previousTimeScale = -1f;
			}
		}

		menuPanel.gameObject.SetActive(true);

		cancelAreaButton.gameObject.SetActive(true);

		previousButton.gameObject.SetActive(false);
		nextButton.gameObject.SetActive(false);
		titleText.text = "Information";
		UIManager.instance.showingMenu = true;
	}

	void createTutorialItemViews(){
		foreach (Tutorial tutorial in tutorials) {
			TutorialItem item = Instantiate(tutorialItemPrefab);
			item.transform.SetParent(scroller.transform, false);
			item.setTutorial(tutorial);
		}
	}

	public void showTutorial(string tutorialId, bool fromMenu = false)
	{
		Tutorial tutorial = tutorials.Find(t => t.id == tutorialId);
		if (tutorial != null)
		{
			if (!fromMenu)
			{
				// Check how many times the popup has shown
				if (tutorial.seenCount > tutorial.numberOfRepeats){
					return;
				}

				// only show the popup a random percentage of the time
				float probSeed = UnityEngine.Random.Range(0f, 100f);
				if (tutorial.probabilityToShow < probSeed && tutorial.probabilityToShow != 100f){
					return;
				}

				confirmationDialog.TriggerTransition();

				// Counted only for automatic showings, and before the don't-show-again check below
				// reads it.
				tutorial.seenCount++; // increment played count
			}

			menuPanel.gameObject.SetActive(false);

			cancelAreaButton.gameObject.SetActive(true);

			// Offered only from the second automatic showing of a repeating tutorial: with
			// numberOfRepeats 2, the first showing brings seenCount to 1 with no button, and the
			// second brings it to 2 with the button.
			if (tutorial.numberOfRepeats > 0 && tutorial.seenCount > 1 && !fromMenu){
				dontShowAgainButton.gameObject.SetActive(true);
				dontShowAgainButton.image.sprite = buttonUnselectedSprite;
				dontShowAgainButton.setPointerEvent(PointerEventType.PointerDown, () => 
				{
					toggleDontShowAgain(tutorialId);
				}, string.Empty);
			}else{
				dontShowAgainButton.gameObject.SetActive(false);
			}

			titleText.text = tutorial.title;

			showTutorialStep(tutorial.tutorialSteps, 0, fromMenu);

			// pause the game
			UIManager.instance.showingMenu = true;
			// The current scale is saved so hideTutorial or the menu can put it back.
			previousTimeScale = Time.timeScale;
			Time.timeScale = 0f;
		}
		else
		{
			Debug.Log(String.Format("TutorialStep {0} not found", tutorialId));
		}

	}

	void toggleDontShowAgain(string tutorialId)
	{
		dontShowAgain = !dontShowAgain;
		if (dontShowAgain)
		{
			dontShowAgainButton.image.sprite = buttonSelectedSprite;
			dontShowAgainTutorial = tutorialId;
		}
		else
		{
			dontShowAgainButton.image.sprite = buttonUnselectedSprite;
			dontShowAgainTutorial = string.Empty;
		}
	}

	/// <summary>
	/// Each call rebinds Next and Previous with closures capturing indexToShow, so paging is just
	/// another call with a neighbouring index.
	/// </summary>
	void showTutorialStep(List<TutorialStep> tutorialSteps, int indexToShow, bool fromMenu)
	{
		bodyText.text = tutorialSteps[indexToShow].message;
		tutorialImage.sprite = tutorialSteps[indexToShow].sprite;

		// show the next button and update its text; at the end it closes or returns to the menu
		nextButton.gameObject.SetActive(true);
		// With three steps, index 2 is the last page, where Next becomes Menu or Close.
		if (indexToShow >= tutorialSteps.Count - 1)
		{
			if (fromMenu){
				nextButton.setText("Menu");
				nextButton.setPointerEvent(PointerEventType.PointerDown, () =>
				{
					showTutorialMenu(false);
				}, "back");

			}
			else
			{
				nextButton.setText("Close");
				nextButton.setPointerEvent(PointerEventType.PointerDown, () =>
				{
					hideTutorial();
				}, "back");
			}
		}
		else
		{
			nextButton.setText("Next");
			nextButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				showTutorialStep(tutorialSteps, indexToShow + 1, fromMenu);
			}, "accept");
		}

		// show the back button if we're not on the first screen
		if (indexToShow <= 0){
			// From the menu, the first page's Previous returns to the menu instead of being
			// hidden.
			if (fromMenu){
				previousButton.gameObject.SetActive(true);
				previousButton.setPointerEvent(PointerEventType.PointerDown, () =>
				{
					showTutorialMenu(false);
				}, "back");

			}else
				previousButton.gameObject.SetActive(false);
		}
		else
		{
			previousButton.gameObject.SetActive(true);
			previousButton.setPointerEvent(PointerEventType.PointerDown, () =>
			{
				showTutorialStep(tutorialSteps, indexToShow - 1, fromMenu);
			}, "accept");
		}
	}
    
	void hideTutorial(bool playSound = true)
	{
		confirmationDialog.TriggerFadeOut();

		cancelAreaButton.gameObject.SetActive(false);

		if (playSound)
			SoundManager.PlaySFX(ApplicationManager.instance.cameraRig.targetCamera.gameObject, "back");

        UIManager.instance.showingMenu = false;

		// resume game
		if (previousTimeScale >= 0)
        {
            Time.timeScale = previousTimeScale;
			previousTimeScale = -1f;
        }

		if (dontShowAgain)
		{
			// A chosen don't-show-again raises seenCount past numberOfRepeats (3 becomes 4), so
			// the gameplay check always returns early afterwards.
			Tutorial tutorial = tutorials.Find(t => t.id == dontShowAgainTutorial);
			if (tutorial != null)
			{
				tutorial.seenCount = tutorial.numberOfRepeats + 1;
			}
		}

		// The flag is cleared on every close, so the choice never carries into the next showing.
		dontShowAgain = false;
	}
}
