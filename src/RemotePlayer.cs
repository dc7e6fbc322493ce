/*
 * A Player whose phases do no local work: each execute method only marks its phase complete, so
 * turns move on without any input here.
 */
using UnityEngine;

public class RemotePlayer : Player
{
	public override void setUpPlayerTurn()
	{
	}

	public override void executePlacementPhase()
	{
		UIManager.instance.setStatusMessage(string.Empty);
		phaseComplete = true;
	}

	public override void executeAttackPhase()
	{
		phaseComplete = true;
	}

	public override void executeReinforcementPhase()
	{
		phaseComplete = true;
	}
}
