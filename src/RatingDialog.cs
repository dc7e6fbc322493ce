/*
 * Runs the in-game rating prompt. showRatingDialog pauses the game by zeroing Time.timeScale and
 * shows the stars, and each star calls rate with its 1-based position. rate always logs the rating
 * to Unity Analytics. While a rating URL is set and the "RatedApp" key is not yet "true", it
 * either opens the store page or turns the dialog into a comment form whose buttons call
 * submitRating, and it grants any credit reward. The dialog is closed through closeRateDialog,
 * which restores the time scale saved in previousTimeScale and fades the dialog out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Parse;

public class RatingDialog : MonoBehaviour
{
	public List<Button> ratingStarButtons;
	public Text dialogText;
	public InputField inputArea;
	public Text titleText;
	public Button continueButton;
	public Button cancelButton;
	public Button dontShowAgainButton;
	public TransitionalObject transitionalObject;

	/// <summary>
	/// -1 means no saved scale. showRatingDialog stores the scale it replaced here.
	/// </summary>
	private float previousTimeScale = -1;

	private void Awake()
	{
		for (int i = 0; i < ratingStarButtons.Count; i++)
		{
			Button ratingStar = ratingStarButtons[i];
			// Copied into a loop-local so each lambda captures its own value: the first star rates
			// 1, the fifth rates 5.
			int ratedNumber = i + 1;

			ratingStar.setPointerEvent(PointerEventType.PointerDown, () => { rate(ratedNumber); });
		}

		dontShowAgainButton.setPointerEvent(PointerEventType.PointerDown, dontShowAgain);
	}

	private void rate(int rating)
	{
		//Record star rating
		var eventParams = new Dictionary<string, object>();
		eventParams.Add("Rating", rating);
		Analytics.CustomEvent("User Rating", eventParams);

		//Submit rating
		if (!string.IsNullOrEmpty(PersistantData.instance.ratingUrl))
		{
			// The key is set before acting, so a second tap cannot submit or reward twice, and
			// showRatingDialog will not open again.
			if (KeyValueStorage.GetValue("RatedApp") != "true")
			{
				KeyValueStorage.SetValue("RatedApp", "true");

				// With a minimum of 4, ratings 4 and 5 open the store page, while 1 to 3 get the
				// comment form.
				if (rating >= PersistantData.instance.minimumRatingForStore)
				{
					Application.OpenURL(PersistantData.instance.ratingUrl);
					closeRateDialog();
				}
				else
				{
					dialogText.text = "Would You like to add a comment?";

					foreach (var ratingStarButton in ratingStarButtons)
						ratingStarButton.gameObject.SetActive(false);

					inputArea.gameObject.SetActive(true);
					continueButton.gameObject.SetActive(true);
					dontShowAgainButton.gameObject.SetActive(false);
					cancelButton.setText("No Thanks");

					// Both buttons submit, so "No Thanks" still sends the stars along with
					// whatever is in the field, which is empty unless typed.
					continueButton.setPointerEvent(PointerEventType.PointerDown, () => { submitRating(rating); });
					cancelButton.setPointerEvent(PointerEventType.PointerDown, () => { submitRating(rating); });
				}

				//Give rating Reward
				if (PersistantData.instance.ratingReward > 0)
				{
					var transactionInput = new Dictionary<string, object>();
					transactionInput.Add("amount", PersistantData.instance.ratingReward);
					transactionInput.Add("rating", true);

					// The local credit count rises at once. The transaction's result later sets
					// the store balance through onAddCreditsCallback.
					ParseUser.CurrentUser["credits"] = ParseUser.CurrentUser.Get<int>("credits") + PersistantData.instance.ratingReward;
					TransactionManager.instance.addTransaction("addCredits", transactionInput, onAddCreditsCallback);
				}
			}
		}
	}

	private void onAddCreditsCallback(int result, ParseException error)
	{
		// On an error the store balance is left as it was.
		if (error == null)
			StoreInventory.SetCredits(result);
	}

	private void dontShowAgain()
	{
		Analytics.CustomEvent("Rating Dialog, Dont Show Again");
		KeyValueStorage.SetValue("RatedApp", "true");
		closeRateDialog();
	}

	private void submitRating(int rating)
	{
		var transactionInput = new Dictionary<string, object>();
		transactionInput.Add("rating", rating);
		transactionInput.Add("review", inputArea.text);
		TransactionManager.instance.addTransaction("submitRating", transactionInput);

		closeRateDialog();

		UserNotificationManager.instance.showConfirmationDialog("Thank you for your feedback!", "Close", "Star Engine");
	}

	public void showRatingDialog()
	{
		// Nothing is shown once the user has rated or chosen not to be asked again.
		if (KeyValueStorage.GetValue("RatedApp") == "true")
			return;

		previousTimeScale = Time.timeScale;
		Time.timeScale = 0;

		transitionalObject.TriggerTransition();

		dialogText.text = PersistantData.instance.ratingReward > 0 ? string.Format("Rate us and recieve {0} credits!", PersistantData.instance.ratingReward) : "Would you like to rate Star Engine?";

		foreach (var ratingStarButton in ratingStarButtons)
			ratingStarButton.gameObject.SetActive(true);

		// Resets the comment form that an earlier rating may have left visible.
		inputArea.text = string.Empty;
		inputArea.gameObject.SetActive(false);
		dontShowAgainButton.gameObject.SetActive(true);

		continueButton.gameObject.SetActive(false);
		cancelButton.setText("Not Now");

		cancelButton.setPointerEvent(PointerEventType.PointerDown, () => { closeRateDialog(true); });

		Analytics.CustomEvent("Show Rating Dialog");
	}

	private void closeRateDialog(bool clickedNotNow = false)
	{
		// A saved scale of 1.5 comes back as 1.5 and the sentinel returns to -1. A saved 0 resumes
		// at normal speed 1.
		if (previousTimeScale > 0)
		{
			Time.timeScale = previousTimeScale;
			previousTimeScale = -1;
		}
		else if (previousTimeScale == 0)
		{
			Time.timeScale = 1;
		}

		if (clickedNotNow)
			Analytics.CustomEvent("Rating Dialog, Not Now");

		transitionalObject.TriggerFadeOut();
	}
}
