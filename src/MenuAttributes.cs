/*
 * Drives the in-game menu's option window and the camera rotation speed setting. Start wires the
 * option and cancel buttons to one shared toggle. Opening the window loads the saved speed into
 * the slider and label. A speed change is pushed to the camera rig and the user settings, and
 * closing the window writes the settings to disk.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using Parse;
using UnityEngine.SceneManagement;
using System.Net.Sockets;
using Newtonsoft.Json;
using Facebook.Unity;
using UnityEngine.EventSystems;

public class MenuAttributes : MonoBehaviour
{
	public List<MenuRow> infoPanelRows;
	public RectTransform infoPanel;
	public Image levelImage;
	public Text messageArea;
	public Button facebookButton;
	public GameObject optionMenu;
	public Slider rotationSpeedSlider;
	public Text roationSpeedIndicator;
	public Button optionButton;
	public Button optionWindowCancel;

	public void Start(){
		// Existing listeners are cleared before the toggle is added, so a press runs only this
		// handler.
		optionButton.gameObject.GetEventTrigger ().RemoveAllEventListeners ();
		optionButton.gameObject.GetEventTrigger().AddEventListener(EventTriggerType.PointerDown, (arg0) => { toggleOptionWindowVisible();});
		optionWindowCancel.gameObject.GetEventTrigger ().RemoveAllEventListeners ();
		optionWindowCancel.gameObject.GetEventTrigger().AddEventListener(EventTriggerType.PointerDown, (arg0) => { toggleOptionWindowVisible();});
		optionMenu.SetActive (false);
	}

	/// <summary>
	/// The new speed takes effect on the camera at once but reaches disk only when the option
	/// window is closed.
	/// </summary>
	public void updatRotationAdjustmentSpeed(float newSpeed){
		roationSpeedIndicator.text = newSpeed.ToString ("0.00");
		GameManager.instance.cameraRig.rotationSpeedCorrection = newSpeed;
		if (ApplicationManager.instance.userSettings != null) {
			ApplicationManager.instance.userSettings.rotationSpeed = newSpeed;
		}
	}

	private void toggleOptionWindowVisible(){
		optionMenu.SetActive (!optionMenu.activeSelf);
		if (!optionMenu.activeSelf) {
			ApplicationManager.instance.saveUserSettingsToDisk ();
		} else {
			if (ApplicationManager.instance.userSettings != null) {
				roationSpeedIndicator.text = ApplicationManager.instance.userSettings.rotationSpeed.ToString ("0.00");
				rotationSpeedSlider.value = ApplicationManager.instance.userSettings.rotationSpeed;
			}
		}
	}

}
