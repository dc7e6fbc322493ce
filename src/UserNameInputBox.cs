using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Crosstales.BWF.Manager;
using Parse;
using System.Collections.Generic;

public class UserNameInputBox : MonoBehaviour
{
	public Button acceptButton;
	public Button backButton;
	
	public Text title;
	public Text messageArea;
	public InputField inputArea;
	
	private bool saveOnSuccess;
	
	public Button faceBookButton;
	public Text statusText;
	
	public delegate void DisableCallback ();
	public DisableCallback onCancelCallback;
	public DisableCallback onAcceptCallback;
	
	private bool closeAfterSave;
	
	void Start ()
	{
		inputArea.onEndEdit.AddListener (delegate {
			endEdit (false);
		});
		
		inputArea.onValueChanged.AddListener (delegate {
			acceptButton.interactable = false;
			messageArea.text = string.Empty;
			closeAfterSave = false;
			saveOnSuccess = false;
		});
		
		backButton.setPointerEvent (PointerEventType.PointerDown, delegate {
			                            if (onCancelCallback != null) {
				                            onCancelCallback ();
				                            onCancelCallback = null;
			                            }
			
			                            gameObject.SetActive (false);
		                            }, "back");
		
		acceptButton.setPointerEvent (PointerEventType.PointerDown, delegate {
			                              endEdit (true);
			                              if (onAcceptCallback != null) {
				                              onAcceptCallback ();
				                              onAcceptCallback = null;
			                              }
		                              }, "accept");
		
		faceBookButton.setPointerEvent (PointerEventType.PointerDown, delegate {
			                                facebookButtonCallback ();
		                                });
		
		if (Facebook.Unity.FB.IsLoggedIn) {
			facebookLoggedInButNoUser ();
		}
	}
	
	void endEdit (bool save)
	{
		saveOnSuccess = save;
		inputArea.text = inputArea.text.Trim ();
		if (string.IsNullOrEmpty (inputArea.text.Trim ())) {
			return;
		}
		
		
		messageArea.text = "Checking name...";
		bool containsBadWord = BadWordManager.Contains (inputArea.text);
		if (containsBadWord) {
			StartCoroutine (badWordFakeTaken ());
			
		} else {
			if (save) {
				ParseUser.CurrentUser.Username = inputArea.text;
				UserManager.instance.loggedInUserName = inputArea.text;
				if (UIManager.instance.firstPlayerButton != null) {
					UIManager.instance.firstPlayerButton.setIgnoreText (inputArea.text);
				}
			}
			
			closeAfterSave = save;
			
			Dictionary<string, object> parameters = new Dictionary<string, object> ();
			parameters.Add ("potentialName", inputArea.text.ToUpper ().Trim ());
			parameters.Add ("saveIfAvailable", save);
			
			TransactionManager.instance.addTransaction ("checkUserNameAvailable", parameters, userNameCallBack);
			if (closeAfterSave) {
				gameObject.SetActive (false);
			}
		}
	}
	
	private void userNameCallBack (string result, ParseException error)
	{
		if (error != null) {
			messageArea.text = "User Name not available";
			acceptButton.interactable = false;
			closeAfterSave = false;
		} else if (string.IsNullOrEmpty (result)) { 
			messageArea.text = "User Name not available";
			acceptButton.interactable = false;
			closeAfterSave = false;
		} else {
			if (saveOnSuccess) {
				KeyValueStorage.SetValue ("username", result);
				ParseUser.CurrentUser.Username = result;
				UserManager.instance.loggedInUserName = result;
				if (UIManager.instance.firstPlayerButton != null) {
					UIManager.instance.firstPlayerButton.setIgnoreText (result);
				}
				ParseInstallation.CurrentInstallation ["userId"] = ParseUser.CurrentUser.ObjectId;
				ParseInstallation.CurrentInstallation.SaveAsync ();
				saveOnSuccess = false;
			}
			
			
			messageArea.text = "User Name available";
			acceptButton.interactable = true;
		}
	}
	
	IEnumerator badWordFakeTaken ()
	{
		yield return new WaitForSeconds (0.35f);
		
		messageArea.text = "User Name not available";
		acceptButton.interactable = false;
		closeAfterSave = false;
	}
	
	private void facebookButtonCallback ()
	{
		ApplicationManager.instance.loadingScreen.gameObject.SetActive (true);
		UserManager.instance.facebookLogOn (null);
	}
	
	public void facebookLoggedInButNoUser ()
	{
		statusText.text = "Select User Name that other players will see when they play you.";
		faceBookButton.gameObject.SetActive (false);
	}
	
	void OnDisable ()
	{
		ApplicationManager.instance.loadingScreen.gameObject.SetActive (false);
	}
}
