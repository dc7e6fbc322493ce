using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Names a UI element after what it shows: prefix + its texts (for example "Map Classic", "Buy Nuke",
/// "FudAmount 3"). The scroller cells and the FUD's pooled buttons are clones with one name each, so without
/// this the host could not click one of them by name. Until a text is set the element keeps its plain name.
/// Part of the start's scene content, not of the game.
/// </summary>
public class UiName : MonoBehaviour
{
	public string prefix = string.Empty;
	public List<Text> parts = new List<Text>();
	public string fallback;

	void OnEnable()
	{
		Rename();
	}

	void LateUpdate()
	{
		Rename();
	}

	public void Rename()
	{
		var words = new List<string>();
		foreach (Text part in parts)
		{
			if (part != null && !string.IsNullOrEmpty(part.text) && part.text.Trim().Length > 0)
			{
				words.Add(part.text.Trim());
			}
		}
		string newName = words.Count > 0 ? prefix + string.Join(" ", words) : fallback;
		if (!string.IsNullOrEmpty(newName) && gameObject.name != newName)
		{
			gameObject.name = newName;
		}
	}
}

/// <summary>
/// The main menu's inspector call that a scene held: the camera-speed slider's On Value Changed goes to
/// MenuAttributes.updatRotationAdjustmentSpeed (nothing in the code wires it). Made when the menu is
/// instantiated, so it targets the copy.
/// </summary>
public class RotationSpeedSliderCall : MonoBehaviour
{
	public Slider slider;
	public MenuAttributes menu;

	void Awake()
	{
		slider.onValueChanged.AddListener(menu.updatRotationAdjustmentSpeed);
	}
}
