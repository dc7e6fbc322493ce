using UnityEngine;
using UnityEngine.EventSystems;

/*
 * Class that represents a card holding an army to reinforce
 * 
 */

public class PowerCard
{

	/** Card type **/
	public string cardType;

	/** player owning this card **/
	public int player;

	/** constructor **/
	public PowerCard(string _cardType, int _player)
	{
		cardType = _cardType;
		player = _player;
	}

}
