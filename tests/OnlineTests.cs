using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Online games between two devices sharing one server (O1-O5), through the start's host.</summary>
public class OnlineTests
{
	// Opens the new-game menu online against a random opponent, chooses the user name, adds the random seat, launches.
	static string[] JoinRandom(string name) => new[] { "wait 2", "click MainNewGame", "click OnlineRandomGame",
		"type UserNameInput " + name, "click UserNameAccept", "wait 1", "click TutorialNext", "click PlayerSlot1", "click NewGameLaunch", "wait 2" };

	// A relaunch: the launch settles, and the free-credits tutorial the market may show (pausing the game) is closed.
	static readonly string[] Relaunch = { "wait 3", "click TutorialCancelArea" };

	static string[] With(string[] first, params string[] then) => first.Concat(then).ToArray();

	// Commands that tap a territory the local human owns on that screen, on the planet in view (North A-C, South D-F)
	// or, when none is there, on the other planet after the fast switch; and that territory's name.
	static string[] TapOwned(string screen, out string territory)
	{
		string[] owned = Regex.Matches(screen, @"territory (\w+): \w+ \(human\)").Select(m => m.Groups[1].Value).OrderBy(t => t).ToArray();
		bool north = "ABC".Contains(Regex.Match(screen, @"view: facing (\w+)").Groups[1].Value);
		territory = owned.FirstOrDefault(t => "ABC".Contains(t) == north);
		if (territory != null) return new[] { "tap " + territory };
		territory = owned[0];
		return new[] { "click FastSwitchButton", "wait 3", "tap " + territory };
	}

	// Alice asks for a random game, Bob joins it: one game, Alice's turn.
	static void RandomGame(GameRun run, string alice, string bob)
	{
		run.device = alice;
		run.Launch(JoinRandom("alice"));
		run.device = bob;
		run.Launch(JoinRandom("bob"));
	}

	[Fact]
	public void RandomOpponentLobbyLeaveAndMatch()
	{
		using (var run = new GameRun())
		{
			string alice = run.device, bob = Path.Combine(run.root, "bob");
			string first = run.Launch(With(JoinRandom("alice"), "click DialogButton3", "click MainMarket", "screen",
				"click Leave Classic", "click DialogButton3", "wait 1"));
			string lobby = GameRun.Screens(first)[0];
			Assert.Contains("button Leave Classic", lobby);
			Assert.Contains("text GameInfoRow4Player: Waiting", lobby);

			string again = run.Launch(With(Relaunch, "click MainMarket", "screen", "click MarketClose", "click MainNewGame", "click OnlineRandomGame",
				"click PlayerSlot1", "click NewGameLaunch", "wait 2", "screen"));
			Assert.DoesNotContain("Leave Classic", GameRun.Screens(again)[0]);
			Assert.Contains("You will be notified when all players are ready!", GameRun.Screens(again)[1]);

			run.device = bob;
			string joined = GameRun.Screens(run.Launch(With(JoinRandom("bob"), "screen")))[0];
			Assert.Contains("Game found", joined);
			Assert.Contains("button Launch Classic", joined);
			Assert.Contains("text GameInfoRow3Player: Alice", joined);

			run.device = alice;
			string[] s = GameRun.Screens(run.Launch(With(Relaunch, "screen", "click ToastClickArea", "wait 10", "screen")));
			Assert.Contains("Your turn against Bob on Classic.", s[0]);
			Assert.Contains("3 fighters to place", s[1]);
			Assert.Matches(@"territory \w+: Bob, 1 armies", s[1]);
		}
	}

	[Fact]
	public void OnlineTurnIsSentAndReplayedOnTheOtherDevice()
	{
		using (var run = new GameRun())
		{
			string alice = run.device, bob = Path.Combine(run.root, "bob");
			RandomGame(run, alice, bob);
			run.device = alice;
			string loaded = GameRun.Screens(run.Launch(With(Relaunch, "click ToastClickArea", "wait 10", "screen")))[0];
			string[] tap = TapOwned(loaded, out string mine);
			string played = run.Launch(With(With(With(Relaunch, "click ToastClickArea", "wait 10"), tap), "click FudAmount 3", "wait 2", "click TutorialNext",
				"click NextStageButton", "wait 2", "click TutorialNext", "click NextStageButton", "wait 5", "screen"));
			Assert.Contains("text StatusBox: Bob's turn", GameRun.Screens(played)[0]);
			Assert.Contains("territory " + mine + ": Alice (human), 4 armies", GameRun.Screens(played)[0]);

			run.device = bob;
			string[] s = GameRun.Screens(run.Launch(With(Relaunch, "screen", "click ToastClickArea", "wait 20", "screen")));
			Assert.Contains("Your turn against Alice on Classic.", s[0]);
			Assert.Contains("territory " + mine + ": Alice, 4 armies", s[1]);
			Assert.Contains("3 fighters to place", s[1]);
		}
	}
}
