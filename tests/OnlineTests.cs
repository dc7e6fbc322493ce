using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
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

	// Commands that tap a territory the local human owns on that screen, on the planet shown (North A-C, South D-F; the
	// fast switch names the other) or, when none is there, on the other after the fast switch; and that territory's name.
	static string[] TapOwned(string screen, out string territory)
	{
		string[] owned = Regex.Matches(screen, @"territory (\w+): \w+ \(human\)").Select(m => m.Groups[1].Value).OrderBy(t => t).ToArray();
		bool north = screen.Contains("[FastSwitchSelect]: South");
		territory = owned.FirstOrDefault(t => "ABC".Contains(t) == north);
		if (territory != null) return new[] { "tap " + territory };
		territory = owned[0];
		return new[] { "click FastSwitchButton", "wait 3", "tap " + territory };
	}

	// Places all the fighters on a territory the local human owns, then attack and reinforce pass: the turn ends.
	static string[] PlayTurn(string screen) => With(TapOwned(screen, out _), "click FudAmount " + Regex.Match(screen, @"(\d+) fighters to place").Groups[1].Value,
		"wait 2", "click TutorialNext", "click NextStageButton", "wait 2", "click TutorialNext", "click NextStageButton", "wait 5", "screen");

	// Classic's borders (src/Start/MapScenes.cs), leaving out F's orbit link, which moves each round.
	static bool Linked(string a, string b) => new[] { "AB", "AC", "BC", "CD", "DE", "DF", "EF" }.Contains(string.Concat(new[] { a, b }.OrderBy(t => t)));

	// Commands that take all the opponent's territories in one turn. 200 fighters are placed on the human's territories
	// bordering them (half of those left on each but the last), and each of these attacks with half its fighters; a territory
	// none of them borders is attacked from the one taken before it with all its fighters (the first amount offered, counting
	// down). Each tap follows a fast switch to its planet and is repeated, as the first may select nothing; tutorials are closed.
	static string[] ConquerAll(string screen)
	{
		var armies = Regex.Matches(screen, @"territory (\w+): \w+( \(human\))?, (\d+) armies")
			.ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Success ? int.Parse(m.Groups[3].Value) : 0);
		string From(string t) => armies.Keys.OrderBy(s => s).FirstOrDefault(s => armies[s] > 0 && Linked(s, t));
		string[] theirs = armies.Keys.Where(t => armies[t] == 0).OrderBy(t => From(t) == null).ThenBy(t => t).ToArray();
		string[] sources = theirs.Select(From).Where(s => s != null).Distinct().ToArray();
		bool north = !screen.Contains("[FastSwitchSelect]: North");
		var c = new List<string> { "AddArmies 0 " + (200 - int.Parse(Regex.Match(screen, @"(\d+) fighters to place").Groups[1].Value)) };
		void Tap(string t, params string[] then)
		{
			do { c.AddRange(new[] { "click FastSwitchButton", "wait 3" }); north = !north; } while ("ABC".Contains(t) != north);
			c.AddRange(new[] { "click TutorialCancelArea", "tap " + t, "tap " + t }.Concat(then));
		}
		int left = 200;
		foreach (string s in sources)
		{
			int placed = s == sources.Last() ? left : left / 2;
			Tap(s, "click FudAmount " + placed, "wait 2");
			armies[s] += placed;
			left -= placed;
		}
		for (int i = 0; i < theirs.Length; i++)
		{
			string from = From(theirs[i]) ?? theirs[i - 1];
			int half = (armies[from] - 1) / 2;
			Tap(from, "click FudTarget " + theirs[i]);
			c.AddRange(armies[from] > 0 ? new[] { "click FudAmount " + half } : Enumerable.Range(1, 200).Reverse().Select(n => "click FudAmount " + n));
			c.AddRange(new[] { "wait 5", "click TutorialCancelArea", "wait 5", "click TutorialCancelArea", "wait 5" });
			armies[from] -= half;
		}
		return c.ToArray();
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
			Assert.Matches(@"\d+ fighters to place", s[1]);
			Assert.Matches(@"territory \w+: Bob, 1 armies", s[1]);
		}
	}

	[Fact]
	public void ContinueLoadsTheListedGameAndLeavesTheLoadedOneAsItIs()
	{
		using (var run = new GameRun())
		{
			run.Launch(JoinRandom("alice"));
			run.device = Path.Combine(run.root, "bob");
			// "<" while Bob's games list is empty; his join then makes the game, the only one listed.
			string output = run.Launch(With(With(new[] { "click MainPreviewLeft" }, JoinRandom("bob")),
				"click MainContinue", "wait 10", "screen", "click MainContinue", "wait 2", "screen"));
			string[] s = GameRun.Screens(output);
			Assert.Contains("text StatusBox: Alice's turn", s[0]);
			Assert.Equal(3, Regex.Matches(s[0], @"territory \w+: Bob \(human\), 1 armies").Count);
			Assert.Equal(Regex.Matches(s[0], "territory .*").Select(m => m.Value), Regex.Matches(s[1], "territory .*").Select(m => m.Value));
			Assert.Empty(GameRun.Errors(output));
		}
	}

	// A random game's first round: Alice loads it and plays her turn, Bob loads it (her moves replayed) and plays his.
	// The screens: Alice's dealt map, her turn ended, Bob's toast and his map after the replay, his turn ended.
	static string[] FirstRound(GameRun run, string alice, string bob)
	{
		RandomGame(run, alice, bob);
		run.device = alice;
		string loaded = GameRun.Screens(run.Launch(With(Relaunch, "click ToastClickArea", "wait 10", "screen")))[0];
		string played = GameRun.Screens(run.Launch(With(With(Relaunch, "click ToastClickArea", "wait 10"), PlayTurn(loaded))))[0];
		run.device = bob;
		string[] seen = GameRun.Screens(run.Launch(With(Relaunch, "screen", "click ToastClickArea", "wait 20", "screen")));
		string back = GameRun.Screens(run.Launch(With(With(Relaunch, "click ToastClickArea", "wait 20"), PlayTurn(seen[1]))))[0];
		return new[] { loaded, played, seen[0], seen[1], back };
	}

	[Fact]
	public void OnlineTurnIsSentAndReplayedOnTheOtherDevice()
	{
		using (var run = new GameRun())
		{
			string[] s = FirstRound(run, run.device, Path.Combine(run.root, "bob"));
			TapOwned(s[0], out string mine);
			string armies = (1 + int.Parse(Regex.Match(s[0], @"(\d+) fighters to place").Groups[1].Value)) + " armies";
			Assert.Contains("text StatusBox: Bob's turn", s[1]);
			Assert.Contains("territory " + mine + ": Alice (human), " + armies, s[1]);
			Assert.Contains("Your turn against Alice on Classic.", s[2]);
			Assert.Contains("territory " + mine + ": Alice, " + armies, s[3]);
			Assert.Matches(@"\d+ fighters to place", s[3]);
			Assert.Contains("text StatusBox: Alice's turn", s[4]);
		}
	}

	[Fact]
	public void ForfeitFromTheGameRowCountsOnTheServerAndEndsTheGameForTheWinner()
	{
		using (var run = new GameRun())
		{
			string alice = run.device;
			FirstRound(run, alice, Path.Combine(run.root, "bob"));
			run.device = alice;
			// Her profile, seen first with no game on record, offers the paid record reset after the forfeit.
			string[] s = GameRun.Screens(run.Launch(With(Relaunch, "click ToastClose", "click MainMarket", "click TutorialCancelArea",
				"click Nav Profile", "click Nav Games", "click Forfeit Classic", "screen", "click DialogButton3", "wait 3", "screen",
				"click Nav Profile", "screen")));
			Assert.Contains("text DialogTitle: Forfeit Game", s[0]);
			Assert.DoesNotContain("Forfeit Classic", s[1]);
			Assert.Contains("text ProfileRecord: 0-0-1", s[2]);
			Assert.Contains("button ProfileRecordReset", s[2]);
			string[] users = Directory.GetFiles(Path.Combine(run.server, "classes", "_User")).Select(File.ReadAllText).ToArray();
			Assert.Contains(users, u => u.Contains("\"BOB\"") && Regex.IsMatch(u, "\"wins\": 1\\b"));
			Assert.Contains(users, u => u.Contains("\"ALICE\"") && Regex.IsMatch(u, "\"forfeits\": 1\\b"));
			// Bob, the winner, is told by the push; the game is over, so it gives no "your turn" toast and is not listed.
			run.device = Path.Combine(run.root, "bob");
			string won = run.Launch(With(Relaunch, "screen", "click MainMarket", "click TutorialCancelArea", "click Nav Games", "screen"));
			Assert.Contains("OneSignal: notification 'ALICE left the game on Classic.'", won);
			Assert.DoesNotContain("Your turn against", won);
			Assert.DoesNotMatch(@"button \w+ Classic", GameRun.Screens(won)[1]);
		}
	}

	[Fact]
	public void GamePastItsExpiryIsForfeitedFromItsRow()
	{
		using (var run = new GameRun())
		{
			string alice = run.device;
			FirstRound(run, alice, Path.Combine(run.root, "bob"));
			// Alice's turn runs out 20 s from now: her row, shown before, counts down to it while the clock runs, and
			// the game is forfeited (gone from the list when it is next shown).
			string file = Directory.GetFiles(Path.Combine(run.server, "classes", "MapState"))[0];
			long expire = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 20;
			File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "\"expireTime\": \\d+", "\"expireTime\": " + expire));
			run.device = alice;
			string[] s = GameRun.Screens(run.Launch(With(Relaunch, "click ToastClose", "click MainMarket", "click TutorialCancelArea",
				"screen", "sleep 25", "wait 3", "click MarketClose", "click MainMarket", "screen")));
			Assert.Contains("button Forfeit Classic", s[0]);
			Assert.DoesNotContain("Forfeit Classic", s[1]);
			string[] users = Directory.GetFiles(Path.Combine(run.server, "classes", "_User")).Select(File.ReadAllText).ToArray();
			Assert.Contains(users, u => u.Contains("\"ALICE\"") && Regex.IsMatch(u, "\"forfeits\": 1\\b"));
		}
	}

	[Fact]
	public void AnExpiredGameDoesNotHideAnotherGamesTurnToast()
	{
		using (var run = new GameRun())
		{
			string alice = run.device, bob = Path.Combine(run.root, "bob");
			RandomGame(run, alice, bob);
			RandomGame(run, alice, bob);
			// The newer game (scanned first) expired before Alice comes back; the older one still waits for her.
			string newer = Directory.GetFiles(Path.Combine(run.server, "classes", "MapState"))
				.OrderBy(f => Regex.Match(File.ReadAllText(f), "\"createdAt\": \"([^\"]+)").Groups[1].Value).Last();
			File.WriteAllText(newer, Regex.Replace(File.ReadAllText(newer), "\"expireTime\": \\d+", "\"expireTime\": 1"));
			run.device = alice;
			Assert.Contains("text ToastText: Your turn against Bob on Classic.", GameRun.Screens(run.Launch(With(Relaunch, "screen")))[0]);
		}
	}

	[Fact]
	public void FriendGameInvitationAccepted()
	{
		using (var run = new GameRun())
		{
			string alice = run.device, bob = Path.Combine(run.root, "bob");
			RandomGame(run, alice, bob);
			run.device = alice;
			// Loading the random game makes Bob a recent opponent; a new game on Solea invites him.
			string[] s = GameRun.Screens(run.Launch(With(Relaunch, "click ToastClickArea", "wait 10", "click MainNewGame", "click Map Solea",
				"click OnlineFriendsGame", "wait 1", "click TutorialNext", "click PlayerSlot1", "click SelectHuman", "screen", "click Friend Bob",
				"click NewGameLaunch", "wait 10", "click TutorialCancelArea", "screen")));
			Assert.Contains("button Friend Bob [MFSFriendButton]", s[0]);
			Assert.Contains("== screen (Solea,", s[1]);
			Assert.Matches(@"territory \w+: Bob, 1 armies", s[1]);

			// Bob sees the invitation once Alice has played her first turn.
			string dealt = GameRun.Screens(run.Launch(With(Relaunch, "click MainMarket", "click TutorialCancelArea", "click Launch Solea", "wait 10", "screen")))[0];
			string played = GameRun.Screens(run.Launch(With(With(Relaunch, "click MainMarket", "click TutorialCancelArea", "click Launch Solea", "wait 10"), PlayTurn(dealt))))[0];
			Assert.Contains("text StatusBox: Bob's turn", played);

			run.device = bob;
			s = GameRun.Screens(run.Launch(With(Relaunch, "click ToastClose", "click MainMarket", "click TutorialCancelArea", "screen", "click Accept Solea", "wait 15", "screen")));
			Assert.Contains("text GameDescription: Alice has invited you to a game.", s[0]);
			Assert.Contains("button Decline Solea", s[0]);
			Assert.Contains("== screen (Solea,", s[1]);
			Assert.Matches(@"\d+ fighters to place", s[1]);
		}
	}

	[Fact]
	public void MessageAndIgnoreGoWithTheTurn()
	{
		using (var run = new GameRun())
		{
			string alice = run.device, bob = Path.Combine(run.root, "bob");
			RandomGame(run, alice, bob);
			run.device = alice;
			string loaded = GameRun.Screens(run.Launch(With(Relaunch, "click ToastClickArea", "wait 10", "screen")))[0];
			run.Launch(With(With(Relaunch, "click ToastClickArea", "wait 10", "click MessageButton", "type MessageInput hello there", "click MessageSend"),
				PlayTurn(loaded)));

			run.device = bob;
			string[] s = GameRun.Screens(run.Launch(With(Relaunch, "click ToastClickArea", "wait 3", "screen", "wait 20", "screen")));
			Assert.Contains("text ToastText: Alice: hello there", s[0]);
			// A game without an ignore map yet: Bob ignores Alice, unblocks her (the box reopened reads Ignore) and ignores her again.
			string file = Directory.GetFiles(Path.Combine(run.server, "classes", "MapState"))[0];
			JObject stored = JObject.Parse(File.ReadAllText(file));
			stored.Remove("ignoredPlayers");
			File.WriteAllText(file, stored.ToString());
			string[] ignore = { "click MessageButton", "click MessageRow0Ignore", "screen", "click DialogButton1", "screen", "click MessageClose",
				"click MessageButton", "click MessageRow0Ignore", "click DialogButton1", "click MessageClose", "click MessageButton", "screen",
				"click MessageRow0Ignore", "click DialogButton1", "click MessageClose" };
			s = GameRun.Screens(run.Launch(With(With(With(Relaunch, "click ToastClickArea", "wait 25"), ignore), PlayTurn(s[1]))));
			Assert.Contains("text DialogTitle: Ignore Player", s[0]);
			Assert.Matches(@"button MessageRow0Ignore .*: Ignored\n", s[1]);
			Assert.Matches(@"button MessageRow0Ignore .*: Ignore\n", s[2]);
			Assert.Contains("text StatusBox: Alice's turn", s[3]);
			string game = File.ReadAllText(Directory.GetFiles(Path.Combine(run.server, "classes", "MapState"))[0]);
			Assert.Matches("\"ignoredPlayers\": \\{[^}]*\"\\w+\": \\[\\s*\"\\w+\"", game);
		}
	}

	// After the first round Alice, with 200 more fighters (the admin console), takes all of Bob's territories in her turn:
	// Victory on her screen, and the server counts her win and his loss.
	[Fact]
	public void OnlineConquestWinCountsWinAndLossOnTheServer()
	{
		using (var run = new GameRun())
		{
			string alice = run.device;
			FirstRound(run, alice, Path.Combine(run.root, "bob"));
			run.device = alice;
			string loaded = GameRun.Screens(run.Launch(With(Relaunch, "click ToastClickArea", "wait 10", "screen")))[0];
			string won = GameRun.Screens(run.Launch(With(With(With(Relaunch, "click ToastClickArea", "wait 10"), ConquerAll(loaded)), "screen")))[0];
			Assert.Contains("button CenterDisplay [Untagged]: Victory!", won);
			Assert.DoesNotMatch(@"territory \w+: Bob", won);
			string[] users = Directory.GetFiles(Path.Combine(run.server, "classes", "_User")).Select(File.ReadAllText).ToArray();
			Assert.Contains(users, u => u.Contains("\"ALICE\"") && Regex.IsMatch(u, "\"wins\": 1\\b"));
			Assert.Contains(users, u => u.Contains("\"BOB\"") && Regex.IsMatch(u, "\"losses\": 1\\b"));
		}
	}
}
