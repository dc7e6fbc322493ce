using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Cards and power cards in play (G6, G7), through the start's host.</summary>
public class CardTests
{
	static readonly string[] Tutorials = { "basics", "attack", "reinforce", "continentControl", "connections", "powerCards", "reinforceCards", "resources", "videoAds", "multiplayerRandom", "multiplayerFriends" };

	/// <summary>A device whose player has seen the automatic tutorials (they pause the game).</summary>
	static void SeenTutorials(string device)
	{
		Directory.CreateDirectory(device);
		File.WriteAllText(Path.Combine(device, "PlayerPrefs.json"), new JObject(Tutorials.Select(t => new JProperty("tutorial_" + t, 99))).ToString());
	}

	/// <summary>A new offline game of the human against one bot, on the first map unless told.</summary>
	static string[] Offline(int seed, string map = null) => new[] { "seed " + seed, "click MainNewGame" }
		.Concat(map == null ? new string[0] : new[] { "click Map " + map })
		.Concat(new[] { "click OfflineGame", "click PlayerSlot2", "click RemovePlayer", "click NewGameLaunch", "wait 3" }).ToArray();

	/// <summary>A human turn on Classic: armies granted to both players, all placed on the territory, one attack from it,
	/// then the turn ends (the card, if any, is awarded) and the bot's turn is skipped.</summary>
	static string[] Turn(string from, int place, string target, int attack, params string[] atTurnEnd) =>
		new[] { "AddArmies 0 10", "AddArmies 1 5", "tap " + from, "tap " + from, "click FudAmount " + place, "wait 2", "tap " + from,
			"click FudTarget " + target, "click FudAmount " + attack, "wait 5", "click NextStageButton", "click NextStageButton" }
		.Concat(atTurnEnd).Concat(new[] { "wait 4", "click NextStageButton", "wait 10" }).ToArray();

	static string[] Commands(params IEnumerable<string>[] parts) => parts.SelectMany(p => p).ToArray();

	static JObject Inventory(GameRun run) => new JObject(((JArray)JObject.Parse(File.ReadAllText(
		Directory.GetFiles(Path.Combine(run.server, "classes", "_User")).Single()))["inventory"])
		.Select(i => new JProperty((string)i["itemName"], i["quantity"])));

	[Fact]
	public void ConquestsEarnCardsThatTradeForArmies()
	{
		using (var run = new GameRun())
		{
			SeenTutorials(run.device);
			string output = run.Launch(Commands(Offline(4), Turn("D", 13, "C", 6, "screen"), Turn("D", 13, "C", 7, "screen"),
				Turn("D", 13, "C", 8), new[] { "screen", "click CardSlot0", "screen", "click CardSlot0", "click CardsButton",
				"AddArmies 0 10", "tap D", "tap D", "click FudAmount 13", "wait 2", "click CardsButton", "click TradeCardsButton", "screen",
				"tap D", "screen" }));
			string[] s = GameRun.Screens(output);
			// Each conquering turn ends with its card shown, each on the next free card button.
			Assert.Contains("text StatusBox: Reinforcement Card", s[0]);
			Assert.Contains("button CardSlot0 [OnSelectCard] (disabled)", s[0]);
			Assert.Contains("button CardSlot1 [OnSelectCard] (disabled)", s[1]);
			Assert.DoesNotContain("CardSlot0", s[1]);
			// A hand holding a set is shown at the turn's start with the set selected.
			Assert.Contains("button CardSlot2 [OnSelectCard]: Iron", s[2]);
			Assert.Contains("button TradeCardsButton [TradeCardsButton]: Trade", s[2]);
			Assert.Contains("text StatusBox: Trade for 10 fighters", s[2]);
			Assert.DoesNotContain("TradeCardsButton", s[3]);
			// Traded in attack: ten more armies and back to placing them.
			Assert.Contains("text StatusBox: 10 fighters to place", s[4]);
			Assert.DoesNotContain("CardSlot", s[4]);
			Assert.Contains("button FudAmount 10 [Untagged]: 10 | 100%", s[5]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void FiveCardsMustBeTradedBeforeTheGameGoesOn()
	{
		using (var run = new GameRun())
		{
			SeenTutorials(run.device);
			string output = run.Launch(Commands(Offline(2), Turn("B", 13, "A", 6), Turn("B", 13, "A", 10), Turn("A", 13, "C", 11),
				Turn("C", 16, "D", 9), Turn("D", 16, "E", 12), new[] { "screen", "click CardsButton", "click NextStageButton", "screen",
				"click TradeCardsButton", "screen" }));
			string[] s = GameRun.Screens(output);
			// Shown at the turn's start; the cards button does not hide it and the turn cannot go on.
			Assert.Contains("text StatusBox: Must Trade in card set", s[0]);
			Assert.Contains("text StatusBox: Must trade with 5 or more cards", s[1]);
			foreach (string held in s.Take(2))
			{
				Assert.Contains("button CardSlot4 [OnSelectCard]: Uranium", held);
				Assert.DoesNotContain("button NextStageButton", held);
			}
			Assert.Contains("text StatusBox: 16 fighters to place", s[2]);
			Assert.Contains("button NextStageButton", s[2]);
			Assert.DoesNotContain("CardSlot", s[2]);
			Assert.Empty(GameRun.Errors(output));
		}
	}
}
