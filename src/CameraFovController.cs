/*
 * Each frame sets the camera's field of view from the screen orientation, 60 in landscape and 90
 * otherwise. It also posts OrientationChanged and BackButtonPressed notifications through
 * NotificationCenter. targetCamera falls back to Camera.main when left unassigned.
 */
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Sets the camera's fieldOfView.
/// </summary>
public class CameraFovController : MonoBehaviour {

	public Camera targetCamera;

	private ScreenOrientation previousOrientation;
	private bool backButonDown;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
		if (targetCamera == null) {
			targetCamera = Camera.main;
		}

		previousOrientation = Screen.orientation;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () {
		if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight) {
			targetCamera.fieldOfView = 60;

		} else {
			targetCamera.fieldOfView = 90;
		}

		// previousOrientation holds the last seen orientation, so the notification fires once per
		// change rather than every frame.
		if (Screen.orientation != previousOrientation) {
			NotificationCenter.DefaultCenter.PostNotification(new NotificationCenter.Notification (this, "OrientationChanged"));
			previousOrientation = Screen.orientation;
		}

		// backButonDown stops a second post while it is still set.
		if (Input.GetKeyDown (KeyCode.Escape) && backButonDown == false) {
			NotificationCenter.DefaultCenter.PostNotification(new NotificationCenter.Notification (this, "BackButtonPressed"));
			backButonDown = true;
		}

		if (Input.GetKeyDown (KeyCode.Escape) == false) {
			backButonDown = false;
		}
	}
}
