/*
 * Holds references to one row's name and record texts, its buttons and a selected flag, with no
 * behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerMessageRow : MonoBehaviour {

	public Text playerName;
	public Button toggleButton;
	public Button addButton;
	public Button blockButton;
	public Button ignoreButton;
	public Button playerButton;
	public Text record;
	public bool selected;
}
