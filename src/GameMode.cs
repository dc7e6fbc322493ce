/// <summary>
/// The stage the game is in. preGame, placement, attack and reinforce are consecutive in that order:
/// goToNextStage walks them one after another, and BriefManager's setGameMode action steps back one
/// value before calling it. The names are saved (MapState.currentGameMode, PlayerAction.actionType)
/// and compared as strings ("placement", "attack", "reinforce").
/// </summary>
public enum GameMode {
	preGame,
	placement,
	attack,
	reinforce,
	postGame,
	awaitingRemote,
	loadingScreen,
	waiting
}
