/*
 * Holds small, medium and large fighter prefabs plus an optional fortress; toUnserializedSet
 * copies their object names, leaving fortress unset when none is assigned.
 */
using UnityEngine;

public class FighterSet : MonoBehaviour {

	public Fighter smallFighter;
	public Fighter mediumFighter;
	public Fighter largeFighter;
	public Fortress fortress;

	public FighterSetUnSerialized toUnserializedSet(){
		FighterSetUnSerialized serializedSet = new FighterSetUnSerialized();
		serializedSet.smallFighter = smallFighter.name;
		serializedSet.mediumFighter = mediumFighter.name;
		serializedSet.largeFighter = largeFighter.name;

		if (fortress != null) {
			serializedSet.fortress = fortress.name;
		}

		return serializedSet;
	}
}
