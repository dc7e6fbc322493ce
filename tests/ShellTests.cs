/*
 * Scripted launches through GameRun each return output that GameRun.Screens splits into one text
 * per "screen" command, and the tests check the main menu, the market and the first-install grant
 * of 50 credits, which must not return on later launches of the same run.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Start and shell jobs (S1, S2), through the start's host.</summary>
public class ShellTests
{
	[Fact]
	public void LaunchShowsTheMainMenuAndOpensTheMarket()
	{
		using (var run = new GameRun())
		{
			// Two "screen" commands give screens[0] before the market opens and screens[1] after.
			string output = run.Launch("screen", "click MainMarket", "screen");
			string[] screens = GameRun.Screens(output);
			Assert.Contains("(MainMenu,", screens[0]);
			Assert.Contains("[NewGameMenuButton]", screens[0]);
			Assert.Contains("button MarketClose", screens[1]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void FirstInstallGrantsOnceOnly()
	{
		using (var run = new GameRun())
		{
			string first = run.Launch("click MainMarket", "screen");
			Assert.Contains("button MarketCredits [Untagged]: 50", GameRun.Screens(first)[0]);
			Assert.Contains("\"AvailableCampaignIndex\": 2", File.ReadAllText(Path.Combine(run.device, "PlayerPrefs.json")));

			string second = run.Launch("SetCreditBalance 20", "click MainMarket", "screen");
			Assert.Contains("button MarketCredits [Untagged]: 20", GameRun.Screens(second)[0]);
			// A third launch still showing 20 shows the grant was not applied again.
			string third = run.Launch("click MainMarket", "screen");
			Assert.Contains("button MarketCredits [Untagged]: 20", GameRun.Screens(third)[0]);
			Assert.Empty(GameRun.Errors(first + second + third));
		}
	}
}
