/*
 * Points this object's Canvas at a render camera when it starts and again after each level load.
 * PersistantData's cameras are preferred over those on ApplicationManager's camera rig, and the
 * marketBlockCamera flag picks the market block camera pair instead of the UI camera pair.
 */
using UnityEngine;

public class AssignCameraToCanvas : MonoBehaviour {
    public bool marketBlockCamera;
	void Start () {
        bool isActive = gameObject.activeSelf;
        // The object is switched on for the assignment, and its earlier activeSelf state is put
        // back at the end.
        gameObject.SetActive(true);

        // Without a Canvas or a camera rig nothing is assigned, and the canvas keeps whatever
        // camera it had.
        if (gameObject.GetComponent<Canvas>() != null && ApplicationManager.instance && ApplicationManager.instance.cameraRig != null) {
            if (marketBlockCamera) {
                if (PersistantData.instance.marketBlockCamera != null) {
                    gameObject.GetComponent<Canvas>().worldCamera = PersistantData.instance.marketBlockCamera;
                }
                else {
                    gameObject.GetComponent<Canvas>().worldCamera = ApplicationManager.instance.cameraRig.marketBlockCamera;
                }
            }
            else if (PersistantData.instance.uiCamera != null) {
                gameObject.GetComponent<Canvas>().worldCamera = PersistantData.instance.uiCamera;
            }
            else {
                gameObject.GetComponent<Canvas>().worldCamera = ApplicationManager.instance.cameraRig.uiCamera;
            }
            
        }

        gameObject.SetActive(isActive);
	}

    void OnLevelWasLoaded(int level)
    {
        // Runs the whole assignment again after every scene load, so the canvas takes up the
        // cameras present in the new scene.
        Start();
    }
}
