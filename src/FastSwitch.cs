/*
 * Singleton that cycles the camera through the level's camera targets and moves itself to the
 * current one. `Start` or `enableButton` loads the target list from `LevelConfigManager` and finds
 * the current index from the camera rig's orbit target. Both also put the next target's name on
 * the switch button, and `enableButton` also puts its texture on the HUD sphere. `toggleTarget`
 * advances the index, starts the delayed name display and recomputes the fast-switch territory.
 * That territory belongs to the next target and borders another target's area. `switchButton` must
 * be assigned before `Start` runs, because `Start` writes to it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class FastSwitch : MonoBehaviour
{
	public Camera switchCamera;

	/// <summary>
	/// Replaced by the `LevelConfigManager` list in `Start` and `enableButton`.
	/// </summary>
	public List<CameraTargetToTexture> cameraTargets;
    private int currentTargetIndex = 0;

    /// <summary>
    /// One slot per target, filled with null; `toggleTarget` hides the current slot's object if one
    /// is set.
    /// </summary>
    private List<GameObject> cameraTargetPreviews;

	public List<Material> materials;

	/// <summary>
	/// Handle of the running identifier coroutine, so that a new toggle can stop the pending one.
	/// </summary>
	private UnityEngine.Coroutine coroutine;

	public Canvas cameraTargetIdentifierPrefab;

    public CameraTarget cameraTarget { get; set; }

    public Button switchButton { get; set; }

	public Territory previousFastSwitchTerritory { get; set; }

	public Territory fastSwitchTerritory { get; set; }

    public static FastSwitch instance { get; private set; }

    void Awake() 
	{
		// The first instance wins; a later duplicate destroys its whole GameObject.
		if (instance != null && instance != this) {
			Destroy (gameObject);
			return;
		} else {
			instance = this;
		}
    }

	public void Start() 
	{
		if (LevelConfigManager.instance != null) {
			cameraTargets = LevelConfigManager.instance.cameraTargetsToTextures;

			cameraTargetPreviews = new List<GameObject> (cameraTargets.Count);

			for (int i = 0; i < cameraTargets.Count; ++i) {
				cameraTargetPreviews.Add (null);	
			}

			// With fewer than two targets there is nothing to switch to, so the button is hidden
			// and the card flag is cleared.
			if (cameraTargets != null && cameraTargets.Count > 1) {

				for (int i = 0; i < cameraTargets.Count; ++i) {
					if (ApplicationManager.instance.cameraRig.orbitTarget == cameraTargets [i].cameraTarget) {
						currentTargetIndex = i;
						break;
					}
				}

				// Wraps around; e.g. with 3 targets and current index 2, the next index is 0.
				int nextCameraTargetIndex = currentTargetIndex + 1;
				if (nextCameraTargetIndex >= cameraTargets.Count) {
					nextCameraTargetIndex = 0;
				}

				nextCameraTarget = cameraTargets [nextCameraTargetIndex].cameraTarget;

				cameraTarget = cameraTargets [currentTargetIndex].cameraTarget;

				switchButton.setText(cameraTargets [nextCameraTargetIndex].name);

				moveToTarget ();

			} else {
				UIManager.instance.hudAttributes.fastSwitchButton.gameObject.SetActive (false);

				CardManager.instance.fastSwitchPrior = false;
			}

			// The territory is only computed at startup when no `OrbitConnectionManager` exists.
			if (OrbitConnectionManager.instance == null) {
				fastSwitchTerritory = getNextFastSwitchTerritory ();
			}
		}
	}

	/// <summary>
	/// Repeats the `Start` setup and re-shows the button, but only if the existing list already has
	/// at least two targets.
	/// </summary>
	public void enableButton() {
		if (cameraTargets != null && cameraTargets.Count > 1) {
			UIManager.instance.hudAttributes.fastSwitchButton.gameObject.SetActive (true);

			CardManager.instance.fastSwitchPrior = true;

			cameraTargets = LevelConfigManager.instance.cameraTargetsToTextures;

			cameraTargetPreviews = new List<GameObject> (cameraTargets.Count);

			for (int i = 0; i < cameraTargets.Count; ++i) {
				cameraTargetPreviews.Add (null);	
			}

			for (int i = 0; i < cameraTargets.Count; ++i) {
				if (ApplicationManager.instance.cameraRig.orbitTarget == cameraTargets [i].cameraTarget) {
					currentTargetIndex = i;

					break;
				}
			}

			int nextCameraTargetIndex = currentTargetIndex + 1;
			if (nextCameraTargetIndex >= cameraTargets.Count) {
				nextCameraTargetIndex = 0;
			}
			UIManager.instance.hudAttributes.fastSwitchSphere.materials [1].SetTexture("_MainTex", cameraTargets[nextCameraTargetIndex].texture);
			nextCameraTarget = cameraTargets [nextCameraTargetIndex].cameraTarget;

			cameraTarget = cameraTargets [currentTargetIndex].cameraTarget;

			switchButton.setText(cameraTargets [nextCameraTargetIndex].name);

			moveToTarget ();

		} else {
			UIManager.instance.hudAttributes.fastSwitchButton.gameObject.SetActive (false);
		}
	}

    private CameraTarget nextTarget;

    /// <summary>
    /// Computed lazily when unset: it re-finds `currentTargetIndex` from the rig's orbit target as
    /// a side effect. If that target is not in the list, the previous index is kept.
    /// </summary>
    public CameraTarget nextCameraTarget {
        get {
            if (nextTarget == null) {
                for (int i = 0; i < cameraTargets.Count; ++i) {
                    if (ApplicationManager.instance.cameraRig.orbitTarget == cameraTargets [i].cameraTarget) {
                        currentTargetIndex = i;
                        break;
                    } 
                }
                int nextCameraTargetIndex = currentTargetIndex + 1;
                if (nextCameraTargetIndex >= cameraTargets.Count) {
                    nextCameraTargetIndex = 0;
                }
                nextTarget = cameraTargets [nextCameraTargetIndex].cameraTarget;
            }
            return nextTarget;
        }
        set {
            nextTarget = value;
        }
    }

	public void selectCurrentCameraTarget() 
	{
        // Rotates the rig 2 degrees about Y before centering it on the chosen territory.
        ApplicationManager.instance.cameraRig.transform.Rotate (0, 2, 0);

		ApplicationManager.instance.cameraRig.centerOnTerritory (fastSwitchTerritory, false, 1.5f);
	}

    private bool initialized = false;

    /// <summary>
    /// Moves to the next target (`right`) or the previous one, wrapping at both ends. For example,
    /// going left from index 0 of 3 gives index 2 and next index 0.
    /// </summary>
    public void toggleTarget(bool right = true, bool moveTarget = true) {
        // Hides the old preview before the index changes.
        if (cameraTargetPreviews.Count > 1 && cameraTargetPreviews[currentTargetIndex] != null) {
            cameraTargetPreviews [currentTargetIndex].gameObject.SetActive (false);
		}

		// Stops a pending name display so that it cannot overwrite the new one.
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}

		// The coroutine is already stopped even if the toggle is then skipped here.
		if (!gameObject.activeSelf) {
			return;
		}

        if (right) {
            ++currentTargetIndex; 
            if (currentTargetIndex >= cameraTargets.Count) {
                currentTargetIndex = 0;
            }
        } else {
            --currentTargetIndex; 
            if (currentTargetIndex < 0) {
                currentTargetIndex = cameraTargets.Count - 1;
            }
        }

        int nextCameraTargetIndex = currentTargetIndex + 1;
        if (nextCameraTargetIndex >= cameraTargets.Count) {
            nextCameraTargetIndex = 0;
        }

        cameraTarget = cameraTargets [currentTargetIndex].cameraTarget;
        nextCameraTarget = cameraTargets [nextCameraTargetIndex].cameraTarget;
        coroutine = StartCoroutine(setCurrentTargetIdentifier(cameraTargets [currentTargetIndex].cameraTarget, cameraTargets[currentTargetIndex].name));

        // The sphere is shown and the object moved only when the new target is set.
        if (cameraTarget != null) {
            cameraTarget = cameraTargets [currentTargetIndex].cameraTarget;

            UIManager.instance.hudAttributes.fastSwitchSphere.gameObject.SetActive (true);
            UIManager.instance.hudAttributes.fastSwitchSphere.materials [1].SetTexture ("_MainTex", cameraTargets [nextCameraTargetIndex].texture);

            if (moveTarget) {
                moveToTarget ();	
            }
        }

        // Runs after `nextCameraTarget` is updated, so the new territory matches the new next
        // target.
        getFastSwitchTerritory();
    }

    /// <summary>
    /// Shifts the current territory into `previousFastSwitchTerritory`, computes a new one and
    /// returns the old one.
    /// </summary>
    public Territory getFastSwitchTerritory() {
		previousFastSwitchTerritory = fastSwitchTerritory;

        fastSwitchTerritory = getNextFastSwitchTerritory ();

		return previousFastSwitchTerritory;
    }

    /// <summary>
    /// Scans continents in order for territories under the next camera target. Both branches return
    /// the territory being scanned. So the result is the first such territory with a neighbor under
    /// a different camera target, or null if none exists.
    /// </summary>
    public Territory getNextFastSwitchTerritory() {
        Territory fastSwitchTerritory = null;

        foreach (var continentManager in TerritoryManager.instance.continents) {

            foreach (var territoryData in continentManager.territories) {


                if (territoryData.territory.cameraTarget == FastSwitch.instance.nextCameraTarget) {

                    var neighbors = TerritoryManager.instance.getNeighbors(territoryData.territory);

                    foreach(var neighbor in neighbors) {

						if (previousFastSwitchTerritory != null && previousFastSwitchTerritory.cameraTarget != FastSwitch.instance.nextCameraTarget && neighbor.cameraTarget == previousFastSwitchTerritory.cameraTarget) {

							fastSwitchTerritory = territoryData.territory;

							return fastSwitchTerritory;
						} else if (neighbor.cameraTarget != territoryData.territory.cameraTarget) {

                            fastSwitchTerritory = territoryData.territory;

							return fastSwitchTerritory;
						}
					}
				}
			}
		}

        return fastSwitchTerritory;
    }

	/// <summary>
	/// Clears the identifier text, the button label and the continent highlight, then types the new
	/// names after 1.25 seconds.
	/// </summary>
	public IEnumerator setCurrentTargetIdentifier(CameraTarget target, string targetName) 
	{
		UIManager.instance.hudAttributes.cameraTargetIdentifier.text = string.Empty;

		switchButton.setText (string.Empty);

		TerritoryManager.instance.setContinentHighlighted (string.Empty);

		Typewriter typeWriter = UIManager.instance.hudAttributes.cameraTargetIdentifier.GetComponent<Typewriter> ();

		yield return new WaitForSeconds (1.25f);

        typeWriter.BeginDisplayMode(targetName, null);

        Typewriter typeWriterAboveSwitch = switchButton.GetComponentInChildren<Typewriter>();

        if (typeWriterAboveSwitch != null) {
            // The next index is recomputed from `currentTargetIndex` as it stands after the wait.
            int nextCameraTargetIndex = currentTargetIndex + 1;
            if (nextCameraTargetIndex >= cameraTargets.Count) {
                nextCameraTargetIndex = 0;
            }
            typeWriterAboveSwitch.BeginDisplayMode (cameraTargets [nextCameraTargetIndex].name, null);
        }

        // Because the highlight was cleared at the start, this is skipped only if something set
        // one during the wait.
        if (TerritoryManager.instance.continentCurrentlyHightlighted == null) {
            TerritoryManager.instance.setContinentHighlighted(targetName);

            ApplicationManager.instance.cameraRig.highlightContinentIfInFocus();
        }
    }

	void moveToTarget() {
		// Parenting keeps this object following the target; `cameraTarget` must be non-null.
		transform.position = cameraTarget.transform.position;
		transform.parent = cameraTarget.transform;
	}

	public void toggleEnabled(bool isEnabled) {
		// Only toggles the Button component; the GameObject stays active.
		switchButton.enabled = isEnabled;
	}
}
