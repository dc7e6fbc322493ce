/*
 * Holds a card's image and its reinforcement card type.
 */
using UnityEngine;
using UnityEngine.UI;

public class Card : MonoBehaviour {

	public Image image;
	public ReinforcementCardType cardType;

}
