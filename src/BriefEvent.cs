/// <summary>
/// The game events a campaign brief can be triggered by. Posted to BriefManager.onBriefEvent under
/// BriefManager.EVENT_TYPE.
/// </summary>
public enum BriefEvent {
	onLevelLoad,
	placeOnTerritory,
	attackTerritory,
	reinforceTerritory,
	conquerTerritory,
	conquerContinent,
	conquerPlanet,
	numberOfTurns,
	onVictory,
	onDefeat
}
