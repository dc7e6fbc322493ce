/// <summary>
/// What the next-stage button does when pressed (UIManager.gameManagerNextStage).
/// </summary>
public enum NextStageButtonState {
	nextStage,
	newgame,
	restart,
	skip
}
