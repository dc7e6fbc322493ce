using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Parse;

public class UserNotificationManager : MonoBehaviour
{
	
	public bool toastShowing {get; private set;}
	
	public TransitionalObject confirmationDialog;
	public Text confirmationTitle;
	public Text confirmationText;
	public Button firstConfirmationButton;
	public Button secondConfirmationButton;
	public Button thirdConfirmationButton;
	public Button cancelAreaButton;
	
	public TransitionalObject toastWindow;
	public Button toastClickArea;
	public Text toastText;
	public Text toastSubTitle;
	public Button toastCloseButton;
	
	private bool toastMutex;
	private Coroutine toastCoroutine;
	
	public Color defaultColor;
	
	public static UserNotificationManager instance {
		get;
		private set;
	}
	
	public Text toastSubText;
	
	public RatingDialog ratingDialog;
	
	private void Awake ()
	{
		if (instance != null && instance != this) {
			Destroy (gameObject);
		} else {
			instance = this;
		}
		
		toastCloseButton.setPointerEvent (PointerEventType.PointerDown, delegate {
			StartCoroutine (hideToast (true));
		});
		
		cancelAreaButton.setPointerEvent (PointerEventType.PointerDown, delegate {
			hideConfirmationDialog ();
		});
		
		toastWindow.gameObject.SetActive (false);
		cancelAreaButton.gameObject.SetActive (false);
		ratingDialog.gameObject.SetActive (false);
	}
	
	public void showToast (string message, string subTitleText = "Tap to Continue", float timeToShow = 5, 
	                       UnityAction<BaseEventData> toastButtonAction = null, bool hideToastOnClick = true, Color color = default(Color), string subText = "")
	{
		if (color == default(Color)) {
			color = defaultColor;
		}
		StartCoroutine (addToastToQueue (message, subTitleText, timeToShow, toastButtonAction, hideToastOnClick, color, subText));
	}
	
	
	IEnumerator addToastToQueue (string message, string subTitleText, float timeToShow, UnityAction<BaseEventData> toastButtonAction, bool hideToastOnClick, Color color, string subText)
	{
		while (toastMutex) {
			yield return null;
		}
		toastMutex = true;
		toastCoroutine = StartCoroutine (showToastEnumerator (message, subTitleText, timeToShow, toastButtonAction, hideToastOnClick, color, subText));
	}
	
	
	IEnumerator showToastEnumerator (string message, string subTitleText, float timeToShow, UnityAction<BaseEventData> toastButtonAction, bool hideToastOnClick, Color color, string subText)
	{
		ApplicationManager.instance.marketWindow.reloadData ();
		toastWindow.gameObject.SetActive (true);
		toastWindow.TriggerTransition ();
		toastShowing = true;
		RectTransform toastRectTransform = toastWindow.transform as RectTransform;
		toastRectTransform.anchoredPosition = new Vector2 (0, 100);
		
		toastClickArea.setColor (color);
		toastSubText.text = subText;
		
		toastCloseButton.setPointerEvent (PointerEventType.PointerDown, delegate {
			toastClickArea.removeAllPointerEvents ();
			StartCoroutine (hideToast (true));
		});
		
		if (toastButtonAction == null) {
			
			toastClickArea.setPointerEvent (PointerEventType.PointerDown, delegate {
				
				toastClickArea.removeAllPointerEvents ();
				StartCoroutine (hideToast ());
			});
		} else {
			toastClickArea.setPointerEvent (PointerEventType.PointerDown, delegate {
				toastButtonAction (null);
				if (hideToastOnClick) {
					toastClickArea.removeAllPointerEvents ();
					StartCoroutine (hideToast ());
				}
			});
		}
		
		toastText.text = message;
		
		toastSubTitle.text = "( " + subTitleText + " )";
		
		SoundManager.PlaySFX (gameObject, "toast");
		
		Vector2 startPosition = toastRectTransform.anchoredPosition;
		Vector2 endPosition = new Vector2 (0, -80);
		float overTime = 0.6f;
		float startTime = Time.time;
		float percentComplete = (Time.time - startTime) / overTime;
		
		while (percentComplete < 1.0f) {
			percentComplete = (Time.time - startTime) / overTime;
			toastRectTransform.anchoredPosition = Vector2.Lerp (startPosition, endPosition, percentComplete);
			yield return null;
		}
		
		toastRectTransform.anchoredPosition = endPosition;
		
		yield return new WaitForSeconds (timeToShow);
		yield return StartCoroutine (hideToast ());
	}
	
	public void hideToastWindow (bool playSound = false)
	{
		if (toastShowing) {
			StartCoroutine (hideToast (playSound));
		}
	}
	
	IEnumerator hideToast (bool playSound = false)
	{
		
		StopCoroutine (toastCoroutine);
		
		if (playSound) {
			SoundManager.PlaySFX (gameObject, "back");
		}
		
		toastCloseButton.removeAllPointerEvents ();
		
		RectTransform toastRectTransform = toastWindow.transform as RectTransform;
		
		Vector2 startPosition = toastRectTransform.anchoredPosition;
		Vector2 endPosition = new Vector2 (0, 100);
		float overTime = 0.6f;
		float startTime = Time.time;
		float percentComplete = (Time.time - startTime) / overTime;
		
		while (percentComplete < 1.0f) {
			percentComplete = (Time.time - startTime) / overTime;
			toastRectTransform.anchoredPosition = Vector2.Lerp (startPosition, endPosition, percentComplete);
			yield return null;
		}
		
		toastRectTransform.anchoredPosition = endPosition;
		yield return null;
		toastWindow.gameObject.SetActive (false);
		toastShowing = false;
		toastMutex = false;
	}
	
	
	
	public void showConfirmationDialog (string message, string firstButtonText = "Close", string title = "Star Engine",
	                                    UnityAction firstButtonCallback = null,
	                                    string secondButtonText = "", UnityAction secondButtonCallback = null,
	                                    bool forced = false)
	{
		
		confirmationDialog.TriggerTransition ();
		cancelAreaButton.gameObject.SetActive (true);
		
		confirmationTitle.text = title;
		firstConfirmationButton.gameObject.SetActive (false);
		secondConfirmationButton.gameObject.SetActive (false);
		thirdConfirmationButton.gameObject.SetActive (false);
		
		if (forced) {
			cancelAreaButton.removeAllPointerEvents ();
		}
		
		
		if (confirmationText != null && !string.IsNullOrEmpty (message)) {
			confirmationText.text = message;
		}
		
		if (firstButtonCallback == null) {
			firstButtonCallback = delegate {
				hideConfirmationDialog ();
			};
		}
		
		if (secondButtonCallback == null) {
			secondButtonCallback = delegate {
				hideConfirmationDialog ();
			};
		}
		
		if (string.IsNullOrEmpty (secondButtonText)) {
			
			if (!string.IsNullOrEmpty (firstButtonText) && firstButtonCallback != null && thirdConfirmationButton != null) {
				thirdConfirmationButton.gameObject.SetActive (true);
				thirdConfirmationButton.setText (firstButtonText);
				thirdConfirmationButton.removeAllPointerEvents ();
				thirdConfirmationButton.setPointerEvent (PointerEventType.PointerDown, delegate {
					SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "accept");
					
					firstButtonCallback ();
					hideConfirmationDialog (false);
				});
			}
		} else {
			
			if (!string.IsNullOrEmpty (firstButtonText) && firstButtonCallback != null && firstConfirmationButton != null) {
				firstConfirmationButton.gameObject.SetActive (true);
				firstConfirmationButton.setText (firstButtonText);
				firstConfirmationButton.removeAllPointerEvents ();
				firstConfirmationButton.setPointerEvent (PointerEventType.PointerDown, delegate {
					SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "accept");
					firstButtonCallback ();
					hideConfirmationDialog (false);
				});
			}
			
			
			if (!string.IsNullOrEmpty (secondButtonText) && secondButtonCallback != null && secondConfirmationButton != null) {
				secondConfirmationButton.gameObject.SetActive (true);
				secondConfirmationButton.setText (secondButtonText);
				secondConfirmationButton.removeAllPointerEvents ();
				secondConfirmationButton.setPointerEvent (PointerEventType.PointerDown, delegate {
					SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "accept");
					secondButtonCallback ();
					hideConfirmationDialog (false);
				});
			}
		}
		

	}
	
	void hideConfirmationDialog (bool playSound = true)
	{
		confirmationDialog.TriggerFadeOut ();
		cancelAreaButton.gameObject.SetActive (false);
		if (playSound) {
			SoundManager.PlaySFX (ApplicationManager.instance.cameraRig.targetCamera.gameObject, "back");
		}
	}
	
	
	public void showRatingDialog ()
	{
		
		if (shouldShowRatingDialog ()) {
			ratingDialog.gameObject.SetActive (true);
			ratingDialog.showRatingDialog ();
		}
	}
	
	private bool shouldShowRatingDialog ()
	{
		return ApplicationManager.instance.numberOfLifetimeSessions > 0 &&
		PersistantData.instance.numberOfSesssionBetweenRating > 0 &&
		ApplicationManager.instance.numberOfLifetimeSessions % PersistantData.instance.numberOfSesssionBetweenRating == 0 &&
		(!ParseUser.CurrentUser.ContainsKey ("recievedRatingReward") || !ParseUser.CurrentUser.Get<bool> ("recievedRatingReward")) &&
		KeyValueStorage.GetValue ("RatedApp") != "true";
	}
}
