using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Account and remote config at launch (S3, S4), through the start's host.</summary>
public class AccountTests
{
	static int Users(GameRun run) => Directory.GetFiles(Path.Combine(run.server, "classes", "_User"), "*.json").Length;

	static string FirstPlayer(string screen) => Regex.Match(screen, @"button PlayerSlot0 \[\w+\]: (\S+)").Groups[1].Value;

	/// <summary>The server's config with some values changed (a copy in SERVER_DATA takes precedence); null drops the key.</summary>
	static void SetConfig(GameRun run, params (string key, object value)[] values)
	{
		string shipped = Path.Combine(System.AppContext.BaseDirectory, "Parse", "config.json");
		JObject config = JObject.Parse(File.ReadAllText(shipped));
		foreach (var (key, value) in values)
		{
			if (value == null) config.Remove(key);
			else config[key] = JToken.FromObject(value);
		}
		Directory.CreateDirectory(run.server);
		File.WriteAllText(Path.Combine(run.server, "config.json"), config.ToString());
	}

	[Fact]
	public void NewDeviceMakesItsUserAndTheNextLaunchLogsInWithIt()
	{
		using (var run = new GameRun())
		{
			string first = run.Launch("click MainNewGame", "screen", "click OnlineRandomGame", "click TutorialNext",
				"type UserNameInput Alice", "click UserNameAccept", "click PlayerSlot1", "click NewGameLaunch");
			Assert.Equal(20, FirstPlayer(first).Length);
			Assert.Equal(1, Users(run));

			// Without the session the SDK kept, the launch logs in with the credentials kept on the device.
			File.Delete(Path.Combine(run.device, "Parse", "currentUser.json"));
			string second = run.Launch("click MainMarket", "click Nav Games", "screen", "click Nav Profile", "screen");
			string[] screens = GameRun.Screens(second);
			Assert.Contains("button Leave Classic", screens[0]);
			Assert.Contains("GameInfoRow3Player: ALICE", screens[0]);
			Assert.Contains("text ProfileUserName: ALICE", screens[1]);
			Assert.Equal(1, Users(run));

			run.device = Path.Combine(run.root, "device2");
			string other = run.Launch("click MainNewGame", "screen");
			Assert.Equal(20, FirstPlayer(other).Length);
			Assert.NotEqual(FirstPlayer(first), FirstPlayer(other));
			Assert.Equal(2, Users(run));
			Assert.Empty(GameRun.Errors(first + second + other));
		}
	}

	[Fact]
	public void ADeviceWhoseSettingsWereClearedFindsItsUserAgain()
	{
		using (var run = new GameRun())
		{
			string first = run.Launch("click MainNewGame", "screen", "ResetAllLocalSettings");
			string again = run.Launch("click MainNewGame", "screen");
			Assert.Equal(FirstPlayer(first), FirstPlayer(again));
			Assert.Equal(1, Users(run));
		}
	}

	[Fact]
	public void ConfigValuesReachTheGameAndVersionsAskForUpdates()
	{
		using (var run = new GameRun())
		{
			SetConfig(run, ("messageOfTheDay", "Test news"), ("priceOverrides", new { nuke_card = 7 }), ("maxOnlineGames", 0), ("updateVersion", "1.1"));
			string output = run.Launch("screen", "click DialogButton3", "click MainMarket", "screen", "click Nav Store", "screen",
				"click MarketClose", "click MarketClose", "click MainNewGame", "click OnlineFriendsGame", "screen");
			string[] screens = GameRun.Screens(output);
			Assert.Contains("text DialogTitle: New Version Available!", screens[0]);
			Assert.Contains("Application.OpenURL: https://store.example/app", output);
			Assert.DoesNotContain("Application.Quit", output);
			Assert.Contains("text GameInfo: Test news", screens[1]);
			Assert.Contains("button Buy Nuke [Untagged]: 7 |", screens[2]);
			Assert.Contains("Online games at one time is 0.", screens[3]);

			// A config without the game limits keeps the game's default of five.
			SetConfig(run, ("maxMapRequests", null));
			output = run.Launch("click MainNewGame", "click OnlineRandomGame", "screen");
			Assert.DoesNotContain("Map Requests at one time", output);
			Assert.Contains("button UserNameAccept", output);

			// Both versions above the app's: only the forced dialog shows, and its Update quits.
			SetConfig(run, ("minimumVersion", "1.2"), ("updateVersion", "1.1"));
			output = run.Launch("screen", "click DialogCancelArea", "screen", "click DialogButton3");
			screens = GameRun.Screens(output);
			Assert.Contains("text DialogTitle: Update Required", screens[0]);
			Assert.Contains("text DialogTitle: Update Required", screens[1]);
			Assert.Contains("Application.Quit", output);
			// The next launch is sent to the update page before any config arrives.
			Assert.Contains("Application.Quit", run.Launch());
		}
	}
}
