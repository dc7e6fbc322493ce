using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Options, orientation and back button, admin console, dialogs and rating (S5-S8), through the start's host.</summary>
public class OptionsTests
{
	[Fact]
	public void CameraSpeedIsSavedAndReadBackAfterARestart()
	{
		using (var run = new GameRun())
		{
			string first = run.Launch("click MainOptions", "type RotationSpeedSlider 0.8", "screen", "click OptionsClose");
			Assert.Contains("text RotationSpeedValue: 0.80", GameRun.Screens(first)[0]);
			string second = run.Launch("click MainOptions", "screen");
			Assert.Contains("slider RotationSpeedSlider: 0.80", GameRun.Screens(second)[0]);
			Assert.Contains("text RotationSpeedValue: 0.80", GameRun.Screens(second)[0]);
			Assert.Empty(GameRun.Errors(first + second));
		}
	}

	[Fact]
	public void OrientationToggleAndBackButtonClosesTheMarket()
	{
		using (var run = new GameRun())
		{
			string output = run.Launch("click MainOrientation", "screen", "click MainMarket", "screen", "key Escape", "screen");
			string[] screens = GameRun.Screens(output);
			Assert.Contains("orientation Portrait", screens[0]);
			Assert.Contains("button MarketClose", screens[1]);
			Assert.DoesNotContain("button MarketClose", screens[2]);
			Assert.Contains("button MainNewGame", screens[2]);
			Assert.DoesNotContain("Application.Quit", output);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void AdminCommandsTypedInTheConsole()
	{
		using (var run = new GameRun())
		{
			string output = run.Launch("SetCreditBalance 120", "AddCredits 30", "AddCredits many", "AddResources Cerium 3",
				"DisableHud", "screen", "EnableHud", "DisableOutlines", "SetTimeScale 0.5", "wait 2", "screen",
				"click MainMarket", "click Nav Resources", "screen");
			string[] screens = GameRun.Screens(output);
			Assert.DoesNotContain("button MenuButton", screens[0]);
			Assert.Contains("button MenuButton", screens[1]);
			Assert.Contains("text StatusBox: Press New Game to begin\n", screens[1]);
			Assert.Contains("(Parallax, t=9.5)", screens[1]);
			Assert.Contains("button MarketCredits [Untagged]: 150", screens[2]);
			Assert.Contains("Cerium | 3/2", screens[2]);
			Assert.Equal(new[] { "Error: AddCredits: 'many' is not a valid Int32 for amount" }, GameRun.Errors(output));
			JObject user = JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(run.server, "classes", "_User")).Single()));
			Assert.Equal(150, (int)user["credits"]);
		}
	}

	[Fact]
	public void ConfirmationDialogsOneTwoButtonsAndForced()
	{
		using (var run = new GameRun())
		{
			Directory.CreateDirectory(run.server);
			JObject config = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Parse", "config.json")));
			config["minimumVersion"] = "2.0";
			File.WriteAllText(Path.Combine(run.server, "config.json"), config.ToString());
			string output = run.Launch("screen", "click DialogCancelArea", "screen", "click DialogButton3");
			string[] screens = GameRun.Screens(output);
			Assert.Contains("text DialogTitle: Update Required", screens[0]);
			Assert.Contains("button DialogButton3 [Untagged]: Update", screens[1]);
			Assert.DoesNotContain("button DialogButton1", screens[1]);
			Assert.Contains("Application.OpenURL: https://store.example/app\nApplication.Quit", output);
		}
	}
}
