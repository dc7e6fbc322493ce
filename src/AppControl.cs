/*
 * Handles input each frame: the left mouse button slows time to 0.4, the right eases the main
 * camera's field of view from 60 toward 30, and Escape quits.
 */
using UnityEngine;

public class AppControl : MonoBehaviour {

    float targetZoom = 60f;

	void Start () {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 240;
	}

	void Update () {

        if(Input.GetMouseButton(0)) {
            Time.timeScale = 0.4f;
        } else {
            Time.timeScale = 1f;
        }

        if (Input.GetMouseButton(1)) {
            targetZoom = 30f;
        } else {
            targetZoom = 60f;
        }

        // Time.deltaTime is scaled by timeScale, so the zoom eases more slowly while time is
        // slowed.
        Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, targetZoom, Time.deltaTime*8f);

        if(Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
	}
}
