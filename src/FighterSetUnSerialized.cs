/*
 * Keeps fighter and fortress object names and turns a fighter type back into a Fighter by matching
 * its name against market window preview objects.
 */
using UnityEngine;

public class FighterSetUnSerialized {

	public string smallFighter;
	public string mediumFighter;
	public string largeFighter;
	public string fortress;

	public Fighter getFighter(FighterType type){
		string fighterName = string.Empty;

		switch (type) {
		case FighterType.light:
			fighterName = smallFighter;
			break;
		case FighterType.medium:
			fighterName = mediumFighter;
			break;
		case FighterType.heavy:
			fighterName = largeFighter;
			break;
		}

		Fighter fighter = null;

		// The first matching preview name ends the search; null is returned when nothing matches
		// or the match has no Fighter.
		foreach (MarketEntry e in ApplicationManager.instance.marketWindow.fighters) {

			if (e.previewObject != null && e.previewObject.name == fighterName) {
				Fighter loadedFighter = (e.previewObject.GetComponent<Fighter> ());

				if (loadedFighter != null) {
					fighter = loadedFighter;
				}

				break;
			}
		}

		return fighter;
	} 
}
