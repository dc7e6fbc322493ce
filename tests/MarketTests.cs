/*
 * These tests drive the market through GameRun and check both the printed screens and the
 * account's server record. Config copies the repository's stub config.json into run.server with
 * edits applied, so it must run before the first Launch for the game to read it. ServerUser
 * assumes the run has exactly one _User record, since Single throws otherwise. Screens are indexed
 * in the order the "screen" commands appear.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Market, purchases with credits, credit packs and ads, resources (M1-M4), through the start's host.</summary>
public class MarketTests
{
	/// <summary>Gives the run's server the shipped config, changed.</summary>
	static void Config(GameRun run, Action<JObject> change)
	{
		// The test binary sits in tests/bin/<configuration>/<framework>/, so four ".." steps reach
		// the repository root.
		string repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
		JObject config = JObject.Parse(File.ReadAllText(Path.Combine(repo, "stubs", "Parse", "config.json")));
		// The callback edits the parsed object in place before it is written out.
		change(config);
		// The server folder does not exist before the first launch, so it is created here.
		Directory.CreateDirectory(run.server);
		File.WriteAllText(Path.Combine(run.server, "config.json"), config.ToString());
	}

	/// <summary>The account's record on the server.</summary>
	static JObject ServerUser(GameRun run) =>
		JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(run.server, "classes", "_User")).Single()));

	[Fact]
	public void MarketTabsListTheirEntriesWithPrices()
	{
		using (var run = new GameRun())
		{
			Config(run, c => c["priceOverrides"] = new JObject { ["nuke_card"] = 20 });
			// Six screens are printed: market home, Store, Fighters, Inventory (reached through
			// Resources), Campaign, and the view after the last close.
			string output = run.Launch("click MainMarket", "screen", "click Nav Store", "screen", "click Nav Fighters", "screen",
				"click MarketClose", "click Nav Resources", "click Nav Inventory", "screen", "click MarketClose", "click Nav Campaign", "screen",
				"click MarketClose", "screen");
			string[] s = GameRun.Screens(output);
			Assert.Contains("button NewGameButton", s[0]);
			// The Nuke price of 20 comes from the priceOverrides entry set above.
			Assert.Contains("button Buy Nuke [Untagged]: 20 | Quantity: 0", s[1]);
			Assert.Contains("button Buy Undo [Untagged]: 10", s[1]);
			Assert.Contains("button Buy Arrow [Untagged]: 100", s[2]);
			Assert.Contains("text EntryInfo: Purchased", s[2]);
			Assert.Contains("button Buy DeepRoller [Untagged] (disabled): Acquired", s[2]);
			Assert.Contains("button Launch Cerium [Untagged]: Quantity: 0", s[3]);
			Assert.Contains("button Launch Training 1", s[4]);
			// After the final MarketClose, the market's close button is no longer on screen.
			Assert.DoesNotContain("MarketClose", s[5]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void BuyingWithCreditsIsRefusedThenBoughtAndEquipped()
	{
		using (var run = new GameRun())
		{
			// With 50 credits the first 100-credit purchase opens the credits pane instead.
			// AddCredits 100 raises the balance to 150, and buying then leaves 150 − 100 = 50.
			string output = run.Launch("click MainMarket", "click Nav Store", "click Nav Fighters", "click Buy Arrow", "screen",
				"click CreditsClose", "AddCredits 100", "click Buy Arrow", "screen", "click DialogButton1",
				"click MarketClose", "click Nav Profile", "screen");
			string[] s = GameRun.Screens(output);
			Assert.Contains("button BuyCredits500", s[0]);
			Assert.Contains("button MarketCredits [Untagged]: 50", s[0]);
			Assert.Contains("text DialogTitle: Equip Fighter", s[1]);
			Assert.Contains("button Buy Arrow [Untagged] (disabled): Acquired", s[1]);
			Assert.Contains("button LightFighterSlot [Untagged]: Arrow", s[2]);
			Assert.Contains("button MarketCredits [Untagged]: 50", s[2]);
			JObject user = ServerUser(run);
			Assert.Equal(50, (int)user["credits"]);
			// The purchase shows up on the server as one arrow_a in the inventory.
			Assert.Equal(1, (int)user["inventory"].Single(i => (string)i["itemName"] == "arrow_a")["quantity"]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void CreditPacksAnswerUnpaidAndAnAdRewardsThenCoolsDown()
	{
		using (var run = new GameRun())
		{
			// The 500-credit pack fails with a store error and leaves the balance at 50.
			// DialogButton3 dismisses that dialog, and one ad then adds 10 credits.
			string output = run.Launch("click MainMarket", "click MarketCredits", "screen", "click BuyCredits500", "screen",
				"click DialogButton3", "click EarnCredits", "screen");
			string[] s = GameRun.Screens(output);
			Assert.Contains("text CreditsSlot500Price: $4.99", s[0]);
			Assert.Contains("text CreditsSlot6500Price: $49.99", s[0]);
			Assert.Contains("text DialogText: Unable to contact store", s[1]);
			Assert.Contains("button CreditsBalance [Untagged]: 50", s[1]);
			Assert.Contains("button CreditsBalance [Untagged]: 60", s[2]);
			Assert.DoesNotContain("EarnCredits", s[2]);
			// The rewarded cooldown is the config's rewardedVideoCoolDown (300 s), not adVideoCoolDown (120 s).
			Assert.Matches("New Ad available in:\\s+(5 minutes|4 minutes)", s[2]);
			// The server balance agrees with the 60 shown on screen.
			Assert.Equal(60, (int)ServerUser(run)["credits"]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void RewardedAdsStopAtTheDailyLimit()
	{
		using (var run = new GameRun())
		{
			// With a zero cooldown, two ads can be watched back to back: 50 + 2 × 10 = 70. The
			// limit of 2 then hides the button.
			Config(run, c => { c["rewardedVideoCoolDown"] = 0; c["dailyRewardedAdLimit"] = 2; });
			string output = run.Launch("click MainMarket", "click MarketCredits", "click EarnCredits", "click EarnCredits", "screen");
			string s = GameRun.Screens(output)[0];
			Assert.Contains("button CreditsBalance [Untagged]: 70", s);
			Assert.DoesNotContain("EarnCredits", s);
			Assert.Contains("Ads currently unavailable", s);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void ResourcesAreExchangedAtTheFrigateWhichThenLeaves()
	{
		using (var run = new GameRun())
		{
			string output = run.Launch("AddResources Cerium 2", "AddResources Promethium 2", "click MainMarket", "click Nav Resources",
				"screen", "click Exchange 5", "wait 10", "screen", "click Nav Inventory", "screen");
			string[] s = GameRun.Screens(output);
			Assert.Contains("button ExchangeSlot0 [Untagged]: Cerium | 2/2", s[0]);
			// The regex accepts either wording because a minute may pass before the screen is
			// printed.
			Assert.Matches("Frigate will return in (1 hour|59 minutes)", s[1]);
			Assert.Contains("button MarketCredits [Untagged]: 55", s[1]);
			Assert.Contains("button Launch Cerium [Untagged]: Quantity: 0", s[2]);
			Assert.Equal(55, (int)ServerUser(run)["credits"]);

			// The second launch is a new process, so the frigate still being away shows that its
			// return was persisted between runs.
			string again = run.Launch("AddResources Cerium 2", "AddResources Promethium 2", "click MainMarket", "click Nav Resources", "screen");
			Assert.Matches("Frigate will return in (1 hour|59 minutes)", GameRun.Screens(again)[0]);
			Assert.DoesNotContain("Exchange 5", GameRun.Screens(again)[0]);
			Assert.Empty(GameRun.Errors(output + again));
		}
	}

	[Fact]
	public void AConfigWithoutTheFrigateKeysKeepsTheirDefaults()
	{
		using (var run = new GameRun())
		{
			Config(run, c => { c.Remove("frigateWaitTime"); c.Remove("frigateServerSideValidation"); });
			string output = run.Launch("AddResources Cerium 2", "AddResources Promethium 2", "click MainMarket", "click Nav Resources",
				"click Exchange 5", "wait 10", "screen");
			// The frigate is away the default 120 minutes, and the exchange went through the server (exchangeResources).
			Assert.Matches("Frigate will return in (2 hours|1 hour, 59 minutes)", GameRun.Screens(output)[0]);
			// lastExchange on the server record shows the exchange went through the server.
			Assert.NotNull(ServerUser(run)["lastExchange"]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void FrigateRulesHoldWhenClosedEarlyOrWhenTheDeviceForgetsItsReturn()
	{
		using (var run = new GameRun())
		{
			// Closing the market during the exchange still takes the resources.
			string output = run.Launch("AddResources Cerium 2", "AddResources Promethium 2", "click MainMarket", "click Nav Resources",
				"click Exchange 5", "click MarketClose", "click MarketClose", "wait 10", "click MainMarket", "click Nav Resources", "screen",
				"click Nav Inventory", "screen");
			string[] s = GameRun.Screens(output);
			Assert.Matches("Frigate will return in (1 hour|59 minutes)", s[0]);
			Assert.Contains("button Launch Promethium [Untagged]: Quantity: 0", s[1]);

			// A device that forgets the frigate's return is still refused by the server (frigateServerSideValidation).
			string prefs = Path.Combine(run.device, "PlayerPrefs.json");
			JObject stored = JObject.Parse(File.ReadAllText(prefs));
			// Only the device-side return time is removed; the server's record of the last
			// exchange stays.
			stored.Remove("frigateReturnTime");
			File.WriteAllText(prefs, stored.ToString());
			string again = run.Launch("AddResources Cerium 2", "AddResources Promethium 2", "click MainMarket", "click Nav Resources",
				"click Exchange 5", "wait 10", "screen");
			string refused = GameRun.Screens(again)[0];
			Assert.Contains("text DialogText: The frigate has not returned yet", refused);
			// The refused exchange leaves the balance at 55, the amount from the first exchange.
			Assert.Contains("button MarketCredits [Untagged]: 55", refused);
			Assert.Empty(GameRun.Errors(output + again));
		}
	}
}
