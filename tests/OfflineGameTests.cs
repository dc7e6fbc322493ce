using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The offline game against bots (G1, G2-G4, G5, G8, G10), through the start's host. "seed" before the launch makes
/// the deal repeatable: the human holds B (North) and E (South), with A and C next to B.
/// </summary>
public class OfflineGameTests
{
	static readonly string[] Launch = { "click MainNewGame", "click OfflineGame", "seed 1", "click NewGameLaunch", "wait 3", "click TutorialCancelArea" };

	static string[] Play(params string[] commands)
	{
		using (var run = new GameRun())
		{
			string output = run.Launch(Launch.Concat(commands).ToArray());
			Assert.Empty(GameRun.Errors(output));
			return GameRun.Screens(output);
		}
	}

	static string Line(string screen, string start) => screen.Split('\n').FirstOrDefault(l => l.StartsWith(start)) ?? string.Empty;

	static string Territories(string screen) => string.Join("\n", screen.Split('\n').Where(l => l.StartsWith("territory ")).OrderBy(l => l));

	static float Time(string screen) => float.Parse(Regex.Match(screen, "t=([0-9.]+)\\)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

	[Fact]
	public void NewGameMenuSetsUpPlayersAndRefusesBadRosters()
	{
		using (var run = new GameRun())
		{
			string output = run.Launch("click MainNewGame", "click Map EarthAndMoon", "click OfflineGame",
				// Remove on the empty "+ Add Player" slot removes nobody.
				"click PlayerSlot3", "click RemovePlayer", "click PlayerSlot2", "click RemovePlayer", "click PlayerSlot1", "click RemovePlayer",
				"click NewGameLaunch", "screen", "click DialogButton3",
				"click PlayerSlot1", "click SelectAI", "click PlayerSlot1", "click SelectColour", "screen", "click Colour Pink", "click Colour Cyan",
				"click SelectFaction", "click Faction Collective", "screen", "click CloseSelection",
				"click PlayerSlot0", "click SelectAI", "click NewGameLaunch", "screen", "click DialogButton3",
				"click PlayerSlot0", "click SelectHuman", "click NewGameLaunch", "wait 3", "screen");
			string[] screens = GameRun.Screens(output);
			Assert.Contains("At least 2 players required", screens[0]);
			Assert.Contains("[ColorButton]", screens[1]);
			Assert.Contains("button SelectFaction [FactionSelectionButton]: Collective", screens[2]);
			string colour = Line(screens[2], "button SelectColour").Split(": ").Last().Trim();
			Assert.Contains("At least 1 Human player required", screens[3]);
			Assert.Contains("(EarthAndMoon,", screens[4]);
			Assert.Contains(": " + colour + ", 1 armies", screens[4]);
			Assert.Contains("(human), 1 armies", screens[4]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void AnOfflineGameStartsWithNoUserLoggedIn()
	{
		using (var run = new GameRun())
		{
			// The first launch signs a user up; then the server loses it and the device its session, so the log-in fails.
			run.Launch("wait 2");
			Directory.Delete(run.server, true);
			File.Delete(Path.Combine(run.device, "Parse", "currentUser.json"));
			string output = run.Launch(Launch.Append("screen").ToArray());
			Assert.Matches("territory B: \\w+ \\(human\\), 1 armies", GameRun.Screens(output)[0]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void HumanPlacesAttacksAndReinforces()
	{
		string[] screens = Play("screen", "tap B", "click FudAmount 3", "wait 3", "click TutorialCancelArea", "screen",
			"tap B", "click FudTarget A", "click FudAmount 3", "wait 5", "screen",
			"click NextStageButton", "click TutorialCancelArea", "screen", "tap A", "click FudTarget B", "click FudAmount 1", "wait 3", "screen",
			"click NextStageButton", "wait 3", "screen");
		Assert.Contains("text StatusBox: 3 fighters to place", screens[0]);
		Assert.Contains("territory B: ", screens[0]);
		// The last army placed moves the game to attack.
		Assert.Matches("territory B: \\w+ \\(human\\), 4 armies", screens[1]);
		Assert.Contains("text StatusBox: Attack Mode", screens[1]);
		// A won territory changes owner and takes the attackers that survived; one army stays behind.
		Assert.Matches("territory A: \\w+ \\(human\\), 2 armies", screens[2]);
		Assert.Matches("territory B: \\w+ \\(human\\), 1 armies", screens[2]);
		Assert.Contains("text StatusBox: Reinforcement Mode", screens[3]);
		Assert.Matches("territory A: \\w+ \\(human\\), 1 armies", screens[4]);
		Assert.Matches("territory B: \\w+ \\(human\\), 2 armies", screens[4]);
		Assert.Contains("[NextStageButton]: Finish Turn", screens[4]);
		// The conquest earned a card; then the bots' turn.
		Assert.Contains("[NextStageButton]: Skip", screens[5]);
	}

	[Fact]
	public void BotsPlayTheirTurnsAndSkipSpeedsThem()
	{
		string[] screens = Play("tap B", "click FudAmount 3", "wait 3", "click NextStageButton", "click NextStageButton", "screen",
			"click NextStageButton", "wait 2", "screen");
		Assert.Contains("[NextStageButton]: Skip", screens[0]);
		// Skipped, the bots finish placing, attacking and reinforcing within seconds: the human places again.
		Assert.Contains("[NextStageButton]: Next Stage", screens[1]);
		Assert.Contains("fighters to place", Line(screens[1], "text StatusBox"));
		Assert.NotEqual(Territories(screens[0]), Territories(screens[1]));
		Assert.True(Time(screens[1]) - Time(screens[0]) < 5f, screens[1]);
	}

	[Fact]
	public void LastPlayerStandingWins()
	{
		// The console gives the human all but one territory of each bot (A and C) and 20 more armies.
		string[] screens = Play("SetVictoryConditionsForPlayer 0", "AddArmies 0 20", "click TutorialCancelArea",
			"tap B", "click FudAmount 23", "wait 3", "click TutorialCancelArea", "tap B", "click FudTarget A", "click FudAmount 11", "wait 5", "screen",
			"tap B", "click FudTarget C", "click FudAmount 12", "wait 5", "screen");
		Assert.Contains(" eliminated!", Line(screens[0], "text StatusBox"));
		Assert.Equal(6, Regex.Matches(screens[1], "territory .: \\w+ \\(human\\)").Count);
		Assert.Contains("is the winner!", Line(screens[1], "text StatusBox"));
		Assert.Contains("button CenterDisplay [Untagged]: Victory!", screens[1]);
		Assert.Contains("[NextStageButton]: New Game", screens[1]);
	}

	[Fact]
	public void CameraSwitchesPlanetsHighlightsContinentsAndTurns()
	{
		string[] screens = Play("screen", "click FastSwitchButton", "wait 2", "screen", "drag 1500 0", "screen",
			"tap E", "click FudAmount 3", "wait 3", "click TutorialCancelArea", "tap E", "screen");
		Assert.Contains("text ContinentName: North", screens[0]);
		Assert.Contains("text ContinentBonus: Bonus: 3", screens[0]);
		Assert.Contains("[FastSwitchSelect]: South", screens[0]);
		Assert.Contains("text ContinentName: South", screens[1]);
		Assert.Contains("text ContinentBonus: Bonus: 2", screens[1]);
		Assert.Contains("[FastSwitchSelect]: North", screens[1]);
		Assert.Matches("view: facing [DEF]", screens[1]);
		Assert.NotEqual(Line(screens[1], "view: "), Line(screens[2], "view: "));
		// On the second planet a territory is still selected: its attack targets show.
		Assert.Matches("territory E: \\w+ \\(human\\), 4 armies", screens[3]);
		Assert.Contains("button FudTarget ", screens[3]);
	}

	[Fact]
	public void NextTurnTurnsToTheTerritoryLastPlacedOn()
	{
		// The human places on E (South), looks back at North and ends the turn; the next turn turns to E's planet.
		string[] screens = Play("click FastSwitchButton", "wait 2", "tap E", "click FudAmount 3", "wait 3", "click TutorialCancelArea",
			"click FastSwitchButton", "wait 2", "click NextStageButton", "click NextStageButton", "click NextStageButton", "wait 3", "screen");
		Assert.Contains("fighters to place", Line(screens[0], "text StatusBox"));
		Assert.Matches("view: facing [DEF]", screens[0]);
	}
}
