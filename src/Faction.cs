/*
 * Unity component storing a faction's name and icon, set in the Inspector.
 */
using UnityEngine;

public class Faction : MonoBehaviour {

	public string factionName;
	public Sprite factionIcon;
}
