/*
 * These tests drive the game through GameRun.Launch with a list of commands, split the output into
 * screens with GameRun.Screens, and check the screen text, the logged errors and the JSON files
 * the run's server and device leave on disk. Each test uses its own GameRun, and state such as
 * PlayerPrefs and server records carries over from one Launch to the next within it. ServerConfig
 * must be called before the Launch that is meant to read the changed value. WinAGame and WinAgain
 * are scripted offline wins reused by the toast and rating tests.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Options, orientation and back button, admin console, dialogs and rating (S5-S8), through the start's host.</summary>
public class OptionsTests
{
	/// <summary>The shipped server config with one value changed, for the run's server.</summary>
	static void ServerConfig(GameRun run, string key, JToken value)
	{
		// Each call starts again from the shipped file, so a second call on the same run replaces
		// the earlier change instead of adding to it.
		JObject config = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Parse", "config.json")));
		config[key] = value;
		// The server directory may not exist before the first launch, so it is created here before
		// the config is written into it.
		Directory.CreateDirectory(run.server);
		File.WriteAllText(Path.Combine(run.server, "config.json"), config.ToString());
	}

	/// <summary>
	/// Single throws unless the server holds exactly one user record, so this only fits runs that
	/// use one device.
	/// </summary>
	static int ServerCredits(GameRun run) =>
		(int)JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(run.server, "classes", "_User")).Single()))["credits"];

	/// <summary>An offline game on Classic won at once with the admin's commands (the deal follows seed 3); a tap
	/// outside closes each automatic tutorial (basics, continent, attack), which pauses the game.</summary>
	static readonly string[] WinAGame =
	{
		"seed 3", "click MainNewGame", "click OfflineGame", "click NewGameLaunch", "wait 3", "click TutorialCancelArea",
		"AddArmies 0 20", "SetVictoryConditionsForPlayer 0", "click TutorialCancelArea", "tap A", "screen", "click FudAmount 23",
		"wait 2", "click TutorialCancelArea", "tap A", "click FudTarget B", "click FudAmount 23",
		"wait 5", "tap B", "click FudTarget C", "click FudAmount 21", "wait 8",
	};

	/// <summary>A second game in the same session, won the same way (the deal follows seed 3 from the game's end).</summary>
	static readonly string[] WinAgain =
	{
		"seed 3", "click NextStageButton", "click OfflineGame", "click NewGameLaunch", "wait 3",
		"AddArmies 0 20", "SetVictoryConditionsForPlayer 0", "tap C", "click FudAmount 23", "wait 2", "click TutorialCancelArea",
		"tap C", "click FudTarget A", "click FudAmount 23", "wait 5", "tap A", "click FudTarget B", "click FudAmount 22",
		"wait 8", "click TutorialCancelArea", "wait 5",
	};

	[Fact]
	public void CameraSpeedIsSavedAndReadBackAfterARestart()
	{
		using (var run = new GameRun())
		{
			// The typed value is shown with two decimals; the second launch is a restart, so
			// reading 0.80 there shows the value was saved.
			string first = run.Launch("click MainOptions", "type RotationSpeedSlider 0.8", "screen", "click OptionsClose");
			Assert.Contains("text RotationSpeedValue: 0.80", GameRun.Screens(first)[0]);
			string second = run.Launch("click MainOptions", "screen");
			Assert.Contains("slider RotationSpeedSlider: 0.80", GameRun.Screens(second)[0]);
			Assert.Contains("text RotationSpeedValue: 0.80", GameRun.Screens(second)[0]);
			Assert.Empty(GameRun.Errors(first + second));
		}
	}

	[Fact]
	public void OrientationToggleBackButtonAndLoadingScreen()
	{
		using (var run = new GameRun())
		{
			// Screens in order: after the orientation toggle, with the market open, after Escape,
			// right after launching, and once the launch has settled.
			string output = run.Launch("click MainOrientation", "screen", "click MainMarket", "screen", "key Escape", "screen",
				"click MainNewGame", "click OfflineGame", "click NewGameLaunch", "screen", "wait 3", "screen");
			string[] screens = GameRun.Screens(output);
			Assert.Contains("orientation Portrait", screens[0]);
			Assert.Contains("button MarketClose", screens[1]);
			Assert.DoesNotContain("button MarketClose", screens[2]);
			Assert.Contains("button MainNewGame", screens[2]);
			Assert.Contains("text LoadingText: Loading", screens[3]);
			Assert.Contains("(Classic,", screens[4]);
			Assert.DoesNotContain("LoadingText", screens[4]);
			// Escape on the market goes back to the main menu and must not quit the application.
			Assert.DoesNotContain("Application.Quit", output);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void AdminCommandsTypedInTheConsole()
	{
		using (var run = new GameRun())
		{
			// The balance is set to 120 and raised by 30 to 150; "many" fails to parse, which
			// leaves 150 and logs the only error the run expects.
			string output = run.Launch("SetCreditBalance 120", "AddCredits 30", "AddCredits many", "AddResources Cerium 3",
				"DisableHud", "screen", "EnableHud", "DisableOutlines", "SetTimeScale 0.5", "wait 2", "screen",
				"click MainMarket", "click Nav Resources", "screen");
			string[] screens = GameRun.Screens(output);
			Assert.DoesNotContain("button MenuButton", screens[0]);
			Assert.Contains("button MenuButton", screens[1]);
			Assert.Contains("text StatusBox: Press New Game to begin\n", screens[1]);
			Assert.Contains("(MainMenu, t=9.5)", screens[1]);
			Assert.Contains("button MarketCredits [Untagged]: 150", screens[2]);
			Assert.Contains("Cerium | 3/2", screens[2]);
			Assert.Equal(new[] { "Error: AddCredits: 'many' is not a valid Int32 for amount" }, GameRun.Errors(output));
			// The server's stored balance must agree with the 150 the market shows.
			Assert.Equal(150, ServerCredits(run));
		}
	}

	[Fact]
	public void ConfirmationDialogsWithOneAndTwoButtonsAndForced()
	{
		using (var run = new GameRun())
		{
			// With 500 credits, buying Arrow asks a Yes/No question and Yes equips it; taking away
			// 1000 then fails with a one-button error dialog, which a tap outside closes.
			string first = run.Launch("SetCreditBalance 500", "click MainMarket", "click Nav Store", "click Nav Fighters", "click Buy Arrow", "screen",
				"click DialogButton1", "AddCredits -1000", "screen", "click DialogCancelArea", "screen");
			string[] s = GameRun.Screens(first);
			Assert.Contains("text DialogTitle: Equip Fighter", s[0]);
			Assert.Contains("button DialogButton1 [Untagged]: Yes\nbutton DialogButton2 [Untagged]: No", s[0]);
			Assert.Contains("\"userSmallShip\": \"arrow_a\"", File.ReadAllText(Path.Combine(run.device, "PlayerPrefs.json")));
			Assert.Contains("text DialogText: Error adding credits: Insufficient credits", s[1]);
			Assert.Contains("button DialogButton3 [Untagged]: Close", s[1]);
			Assert.DoesNotContain("button DialogButton1", s[1]);
			Assert.DoesNotContain("DialogText", s[2]);

			// A minimum version of 2.0 forces the Update dialog on the next launch; s[1] shows
			// that a tap outside leaves it open, and its button opens the store and quits.
			ServerConfig(run, "minimumVersion", "2.0");
			string second = run.Launch("screen", "click DialogCancelArea", "screen", "click DialogButton3");
			s = GameRun.Screens(second);
			Assert.Contains("text DialogTitle: Update Required", s[0]);
			Assert.Contains("button DialogButton3 [Untagged]: Update", s[1]);
			Assert.Contains("Application.OpenURL: https://store.example/app\nApplication.Quit", second);
		}
	}

	[Fact]
	public void ToastShowsAndATapRunsItsActionAndHidesIt()
	{
		using (var run = new GameRun())
		{
			// Drop rates of 1 for both resources, together with 2 of each already held, lead the
			// finished game to offer an exchange.
			ServerConfig(run, "resourceDropRates", new JObject { ["Cerium"] = 1, ["Promethium"] = 1 });
			// Take(17) keeps WinAGame up to the attack on B and drops the later attack steps; this
			// test's own waits and tutorial close follow instead.
			string output = run.Launch(new[] { "AddResources Cerium 2", "AddResources Promethium 2" }.Concat(WinAGame.Take(17))
				.Concat(new[] { "wait 7", "click TutorialCancelArea", "wait 8", "screen", "click ToastClickArea", "screen" }).ToArray());
			// s[0] comes from the "screen" inside WinAGame, so the toast is checked from s[1] on.
			string[] s = GameRun.Screens(output);
			Assert.Contains("text ToastText: Resources available to exchange", s[1]);
			Assert.DoesNotContain("ToastText", s[2]);
			Assert.Contains("button Nav Exchange", s[2]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void TwoToastsQueuedTheSecondShowsOnceTheFirstHides()
	{
		using (var run = new GameRun())
		{
			// Bob joins Alice's random game: her relaunch toasts her turn, and the server's "Game found" push toasts it too.
			foreach (string name in new[] { "alice", "bob" })
			{
				run.device = Path.Combine(run.root, name);
				// Each device picks its name and asks for a random game, so Bob's request joins
				// the one Alice has just opened.
				run.Launch("wait 2", "click MainNewGame", "click OnlineRandomGame", "type UserNameInput " + name, "click UserNameAccept",
					"wait 1", "click TutorialNext", "click PlayerSlot1", "click NewGameLaunch", "wait 2");
			}
			run.device = Path.Combine(run.root, "alice");
			// The screens fall at t=1 and t=2, and the last one after a further wait of 7.
			string output = run.Launch("wait 1", "screen", "click ToastClose", "screen", "wait 7", "screen");
			string[] s = GameRun.Screens(output);
			Assert.Contains("OneSignal: notification 'Game found on Classic.'", output);
			Assert.Contains("text ToastText: Your turn against Bob on Classic.", s[0]);
			// Closed at t=2, the first gives way to the second, which hides by itself before t=10 (left open, the first would
			// hide by itself after t=6, and the second after t=12).
			Assert.Contains("text ToastText: Your turn against Bob on Classic.", s[1]);
			Assert.DoesNotContain("ToastText", s[2]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Theory]
	[InlineData(5, "")]
	[InlineData(1, "click RateStar5")]
	[InlineData(1, "click RateStar2")]
	[InlineData(1, "click RatingDontShowAgain")]
	public void RatingDialogAfterAGame(int sessionsBetweenRatings, string choice)
	{
		using (var run = new GameRun())
		{
			// The key name is used exactly as the server config spells it; 5 sessions keeps the
			// dialog away after the first game, 1 shows it.
			ServerConfig(run, "numberOfSesssionBetweenRating", sessionsBetweenRatings);
			// Only the two-star answer also types a comment and presses Continue; every other
			// choice is a single click.
			string[] answer = choice == "click RateStar2" ? new[] { choice, "type RatingComment Too hard", "click RatingContinue" } : new[] { choice };
			// Screens: s[0] inside WinAGame, s[1] at the end of the game, s[2] two seconds later,
			// s[3] after the answer, s[4] after the second win.
			string output = run.Launch(WinAGame.Concat(new[] { "screen", "wait 2", "screen" }).Concat(answer)
				.Concat(new[] { "screen" }).Concat(WinAgain).Concat(new[] { "screen" }).ToArray());
			string[] s = GameRun.Screens(output);
			Assert.Contains("button FudAmount 23 [Untagged]: 23 | 100%", s[0]);
			Assert.Contains("button NextStageButton [NextStageButton]: New Game", s[1]);
			Assert.Contains("button NextStageButton [NextStageButton]: New Game", s[4]);
			// The dialog comes back after neither the second game nor any of the answers.
			Assert.DoesNotContain("RatingText", s[4]);
			Assert.Empty(GameRun.Errors(output));
			if (sessionsBetweenRatings > 1)
			{
				Assert.DoesNotContain("RatingText", s[1]);
				return;
			}
			// Shown by the session rule, the game paused under it.
			Assert.Contains("text RatingText: Rate us and recieve 25 credits!", s[1]);
			// The first line is the same before and after the wait of 2, which shows the game
			// stays paused while the dialog is open.
			Assert.Equal(s[1].Split('\n')[0], s[2].Split('\n')[0]);
			Assert.DoesNotContain("RatingText", s[3]);
			bool rated = choice != "click RatingDontShowAgain";
			// Rating pays the 25 credits the dialog promises (50 becomes 75); "don't show again"
			// pays nothing and leaves 50.
			Assert.Equal(rated ? 75 : 50, ServerCredits(run));
			// Only the five-star answer opens the store's rating page.
			Assert.Equal(choice == "click RateStar5", output.Contains("Application.OpenURL: https://store.example/app/rate"));
			if (choice == "click RateStar2")
			{
				Assert.Contains("text DialogText: Thank you for your feedback!", s[3]);
				// Single requires exactly one stored Rating record, holding the stars and the
				// typed review.
				JObject rating = JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(run.server, "classes", "Rating")).Single()));
				Assert.Equal(2, (int)rating["rating"]);
				Assert.Equal("Too hard", (string)rating["review"]);
			}
		}
	}
}
