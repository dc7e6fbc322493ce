using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Profile, ship selection and help (M5, M6), through the start's host.</summary>
public class ProfileTests
{
	/// <summary>The server's record of the user of that name.</summary>
	static string UserFile(GameRun run, string name) =>
		Directory.GetFiles(Path.Combine(run.server, "classes", "_User")).First(f => (string)JObject.Parse(File.ReadAllText(f))["username"] == name);

	/// <summary>Asserts that the text holds each of these parts.</summary>
	static void Shows(string screen, params string[] lines)
	{
		foreach (string line in lines) Assert.Contains(line, screen);
	}

	[Fact]
	public void ProfileRenamesResetsTheRecordAndChoosesColourAndShips()
	{
		using (var run = new GameRun())
		{
			// The paid rename and record reset switched on in the server's own config.
			JObject config = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Parse", "config.json")));
			config["paidUserNameResetEnabled"] = true;
			config["paidRecordResetEnabled"] = true;
			Directory.CreateDirectory(run.server);
			File.WriteAllText(Path.Combine(run.server, "config.json"), config.ToString());

			string first = run.Launch("click MainMarket", "click Nav Profile", "click ProfileNameChange", "type UserNameInput Commander", "click UserNameAccept", "screen");
			Assert.Contains("text ProfileUserName: Commander", GameRun.Screens(first)[0]);

			// A second player: a taken name and a rude one are refused, a free one is saved.
			string device = run.device;
			run.device = Path.Combine(run.root, "device2");
			string second = run.Launch("click MainMarket", "click Nav Profile", "click ProfileNameChange", "type UserNameInput commander", "screen",
				"type UserNameInput bastard", "screen", "type UserNameInput Pilot", "click UserNameAccept", "screen");
			string[] screens = GameRun.Screens(second);
			Assert.All(screens.Take(2), s => Assert.Contains("text UserNameMessage: User Name not available", s));
			Assert.Contains("text ProfileUserName: Pilot", screens[2]);

			// Back on the first device, with a record on the server: both paid changes cost their price.
			run.device = device;
			string file = UserFile(run, "COMMANDER");
			JObject user = JObject.Parse(File.ReadAllText(file));
			user["wins"] = 3;
			user["losses"] = 1;
			user["forfeits"] = 1;
			File.WriteAllText(file, user.ToString());
			string third = run.Launch("AddCredits 150", "click MainMarket", "click Nav Profile", "screen",
				"click ProfileRecordReset", "click DialogButton1", "click ProfileNameReset", "click DialogButton1", "type UserNameInput Ace", "click UserNameAccept", "screen",
				"click ProfileColour", "click PreferredColour Blue", "click LightFighterSlot", "screen", "click Ship Marlin", "click ShipSelectionAccept", "screen");
			screens = GameRun.Screens(third);
			Shows(screens[0], "text ProfileRecord: 3-1-1", "button ProfileNameReset [Untagged]: 100", "button ProfileRecordReset [Untagged]: 100");
			Shows(screens[1], "text ProfileRecord: 0-0-0", "text ProfileUserName: Ace", "button MarketCredits [Untagged]: 0");
			user = JObject.Parse(File.ReadAllText(UserFile(run, "ACE")));
			Assert.Equal(0, (int)user["wins"] + (int)user["losses"] + (int)user["forfeits"]);
			Assert.Equal(0, (int)user["credits"]);

			// The ship selection lists the owned light ships; the choice is kept for the next battle.
			Shows(screens[2], "button Ship DeepRoller [Untagged] (disabled)", "button Ship Marlin [Untagged]");
			Assert.DoesNotContain("Ship Arrow", screens[2]);
			Shows(screens[3], "button ProfileColour [Untagged]: Blue", "button LightFighterSlot [Untagged]: Marlin");
			Shows(File.ReadAllText(Path.Combine(run.device, "PlayerPrefs.json")), "\"userSmallShip\": \"marlin_a\"", "\"preferredColor\": 1");
			Assert.Empty(GameRun.Errors(first + second + third));
		}
	}

	[Fact]
	public void HelpShowsTheTutorialsAndAnAutomaticOneOnlyByItsCount()
	{
		using (var run = new GameRun())
		{
			string first = run.Launch("click MainMarket", "screen");
			Assert.DoesNotContain("Tutorial", GameRun.Screens(first)[0]);
			// From the second session the market shows the free-credits tutorial once.
			string second = run.Launch("click MainMarket", "screen", "click TutorialNext");
			Assert.Contains("text TutorialTitle: Free credits", GameRun.Screens(second)[0]);
			string third = run.Launch("click MainMarket", "screen", "click MarketHelp", "screen", "click Tutorial Basics", "screen",
				"click TutorialNext", "click TutorialNext", "screen", "click TutorialNext", "click TutorialClose", "screen");
			string[] screens = GameRun.Screens(third);
			Assert.DoesNotContain("Tutorial", screens[0]);
			Shows(screens[1], "text TutorialTitle: Information", "button Tutorial Free credits");
			Shows(screens[2], "text TutorialBody: Place your armies", "button TutorialPrevious");
			Shows(screens[3], "text TutorialBody: Reinforce: move armies", "button TutorialNext [Untagged]: Menu");
			Assert.DoesNotContain("Tutorial", screens[4]);
			Assert.Contains("\"tutorial_videoAds\": 1", File.ReadAllText(Path.Combine(run.device, "PlayerPrefs.json")));
			Assert.Empty(GameRun.Errors(first + second + third));
		}
	}
}
