using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Save and resume an offline game across restarts (G9), through the start's host. A tap outside closes each
/// automatic tutorial, which pauses the game.</summary>
public class SaveTests
{
	/// <summary>A new offline game on Classic with the default players (the deal follows the seed).</summary>
	static string[] NewGame(int seed) => new[]
	{
		"seed " + seed, "click NewGameMenuButton", "click OfflineGame", "click PlayerSlot0", "click CloseSelection",
		"click NewGameLaunch", "wait 5", "click TutorialCancelArea",
	};

	static string[] Lines(string screen, string start) => screen.Split('\n').Where(l => l.StartsWith(start)).ToArray();

	static JObject SavedGame(GameRun run)
	{
		string id = File.ReadAllText(Path.Combine(run.device, "currentGames.data")).Trim();
		return JObject.Parse(File.ReadAllText(Path.Combine(run.device, id + ".data")));
	}

	[Fact]
	public void QuitSavesTheGameThatTheGamesListShowsLaunchRestoresAndDeleteRemoves()
	{
		using (var run = new GameRun())
		{
			// A conquest (a card at the turn's end), the bots' turns, then armies placed: the quit comes in attack mode.
			string first = run.Launch(NewGame(1).Concat(new[]
			{
				"tap C", "click FudAmount 3", "wait 3", "click TutorialCancelArea", "tap C", "click FudTarget B", "click FudAmount 3",
				"wait 5", "click TutorialCancelArea", "click NextStageButton", "click TutorialCancelArea", "click NextStageButton",
				"wait 5", "click TutorialCancelArea", "wait 60", "click TutorialCancelArea", "tap C", "click FudAmount 3", "wait 3",
				"click TutorialCancelArea", "screen", "click CardButton", "screen",
			}).ToArray());
			string[] before = GameRun.Screens(first);
			string[] territories = Lines(before[0], "territory ");
			string[] human = territories.Where(l => l.Contains("(human)")).ToArray();
			Assert.Contains("text StatusBox: Attack Mode", before[0]);
			Assert.Single(Lines(before[1], "button CardSlot"));
			Assert.Equal("attack", (string)SavedGame(run)["currentGameMode"]);

			string second = run.Launch("click MainMarket", "screen", "click Launch Classic", "click TutorialCancelArea", "screen",
				"click CardButton", "screen");
			string[] after = GameRun.Screens(second);
			string name = human[0].Split(": ")[1].Split(" (human)")[0];
			Assert.Contains("text GameInfoRow3Player: " + name, after[0]);
			Assert.Contains("text GameInfoRow3Territories: " + human.Length, after[0]);
			Assert.Contains("text GameInfoRow3Armies: " + human.Sum(l => int.Parse(l.Split(", ")[1].Split(' ')[0])), after[0]);
			Assert.Contains("text GameInfoRow3Cards: 1", after[0]);
			Assert.Equal(territories, Lines(after[1], "territory "));
			Assert.Contains("text StatusBox: Attack Mode", after[1]);
			Assert.Equal(Lines(before[1], "button CardSlot"), Lines(after[2], "button CardSlot"));

			string third = run.Launch("click MainMarket", "click Delete Classic", "screen", "click DialogButton3", "screen");
			string[] deleted = GameRun.Screens(third);
			Assert.Contains("text DialogTitle: Delete Game", deleted[0]);
			Assert.DoesNotContain("Launch Classic", deleted[1]);
			Assert.Equal(string.Empty, File.ReadAllText(Path.Combine(run.device, "currentGames.data")).Trim());
			Assert.Empty(Directory.GetFiles(run.device, "*.data").Where(f => !f.EndsWith("currentGames.data")));
			Assert.Empty(GameRun.Errors(first + second + third));
		}
	}

	[Fact]
	public void ABotWhoseTurnWasSavedAfterAnEliminationPlaysOn()
	{
		using (var run = new GameRun())
		{
			// Seed 8 deals A, C to the human and D, F to the second player, who is eliminated; the quit comes in the
			// third player's turn, saved as its index among all players.
			string first = run.Launch(NewGame(8).Concat(new[]
			{
				"AddArmies 0 10", "tap A", "click FudAmount 6", "wait 3", "tap C", "click FudAmount 7", "wait 3",
				"click TutorialCancelArea", "tap C", "click FudTarget D", "click FudAmount 7", "wait 5", "click TutorialCancelArea",
				"click TutorialCancelArea", "tap D", "click FudTarget F", "click FudAmount 5", "wait 5", "click TutorialCancelArea",
				"click NextStageButton", "click TutorialCancelArea", "click NextStageButton", "wait 4", "screen",
			}).ToArray());
			JObject saved = SavedGame(run);
			Assert.DoesNotContain(1, ((JObject)saved["territoryToOwnerMap"]).Properties().Select(p => (int)p.Value));
			Assert.Equal(2, (int)saved["playersTurn"]);
			Assert.Contains("button NextStageButton [NextStageButton]: Skip", GameRun.Screens(first)[0]);

			string second = run.Launch("click MainMarket", "click Launch Classic", "click TutorialCancelArea", "wait 10",
				"click TutorialCancelArea", "screen");
			string screen = GameRun.Screens(second)[0];
			Assert.Contains("button NextStageButton [NextStageButton]: Next Stage", screen);
			Assert.Contains("fighters to place", screen);
			Assert.Equal(1, (int)SavedGame(run)["round"]);
			Assert.Empty(GameRun.Errors(first + second));
		}
	}

	[Fact]
	public void AGameLaunchedWhileATurnEndsGoesOnToAttack()
	{
		using (var run = new GameRun())
		{
			// Two games; in the second the human takes B, and the first is launched while the turn's card shows (the stage
			// change still waits): placing its armies moves it to attack.
			string output = run.Launch(NewGame(1).Concat(NewGame(1).Skip(1)).Concat(new[]
			{
				"AddArmies 0 20", "tap A", "tap A", "click FudAmount 23", "wait 3", "click TutorialCancelArea", "tap A", "click FudTarget B",
				"click FudAmount 17", "wait 5", "click TutorialCancelArea", "click NextStageButton", "click TutorialCancelArea",
				"click NextStageButton", "click MainMarket", "click Launch Classic", "tap C", "tap C", "click FudAmount 3", "wait 3", "screen",
			}).ToArray());
			string screen = GameRun.Screens(output)[0];
			Assert.Matches("territory C: \\w+ \\(human\\), 4 armies", screen);
			Assert.Contains("text StatusBox: Attack Mode", screen);
			Assert.Empty(GameRun.Errors(output));
		}
	}
}
