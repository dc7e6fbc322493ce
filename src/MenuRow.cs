/*
 * Holds the text fields of one player's row in the info panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuRow : MonoBehaviour
{
	public Text playerIdentifier;
	public Text numberOfTerritories;
	public Text numberOfArmies;
	public Text numberOfCards;
}
