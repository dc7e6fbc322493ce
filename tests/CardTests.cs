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

	static string[] Territories(string screen) => screen.Split('\n').Where(l => l.StartsWith("territory ")).ToArray();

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
				"tap D", "screen", "click FudAmount 10", "wait 2", "click NextStageButton", "click NextStageButton", "screen" }));
			string[] s = GameRun.Screens(output);
			// Each conquering turn ends with its card shown, each on the next free card button.
			Assert.Contains("text StatusBox: Reinforcement Card", s[0]);
			Assert.Contains("button CardSlot0 [OnSelectCard] (disabled)", s[0]);
			Assert.Contains("button CardAnimationButton [Untagged]: uranium", s[0]);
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
			// The bot, holding A, B, C and F (6 armies a turn), trades its set too.
			Assert.Contains("[NextStageButton]: Skip", s[6]);
			Assert.Contains("text StatusBox: 14 fighters to place", s[6]);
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
				Turn("C", 16, "D", 9), Turn("D", 16, "E", 12), new[] { "screen", "tap D", "tap D", "click FudAmount 6", "wait 2", "screen", "click CardsButton",
				"click NextStageButton", "screen", "click TradeCardsButton", "screen" }));
			string[] s = GameRun.Screens(output);
			// Shown at the turn's start and after all the fighters are placed; the cards button does not hide it and the turn
			// cannot go on.
			Assert.Contains("text StatusBox: Must Trade in card set", s[0]);
			Assert.Contains("text StatusBox: Must Trade in card set", s[1]);
			Assert.Contains("text StatusBox: Must trade with 5 or more cards", s[2]);
			foreach (string held in s.Take(3))
			{
				Assert.Contains("button CardSlot4 [OnSelectCard]: Uranium", held);
				Assert.DoesNotContain("button NextStageButton", held);
			}
			Assert.Contains("text StatusBox: 10 fighters to place", s[3]);
			Assert.Contains("button NextStageButton", s[3]);
			Assert.DoesNotContain("CardSlot", s[3]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	/// <summary>Ends the human's turn from attack and skips the bot's.</summary>
	static readonly string[] EndTurn = { "click NextStageButton", "click NextStageButton", "wait 4", "click NextStageButton", "wait 10" };

	[Fact]
	public void PowerCardsNukeWormHoleAndUndoOneATurnThreeAtMost()
	{
		using (var run = new GameRun())
		{
			SeenTutorials(run.device);
			string output = run.Launch(Commands(new[] { "click MainMarket", "click Nav Store", "AddCredits 50", "click Buy Nuke", "click Buy Nuke",
				"click Buy Worm Hole", "click Buy Worm Hole", "click Buy Undo", "click MarketClose" }, Offline(1, "EarthAndMoon"),
				// Turn 1: a worm hole carries 2 of C's 4 fighters to D; an undo in the same turn is refused.
				new[] { "tap C", "tap C", "click FudAmount 3", "wait 2", "click CardsButton", "screen", "click ReinforceCard", "tap C",
					"click FudAmount 2", "wait 3", "tap D 1.5", "screen", "click DialogButton1", "wait 4", "click CardsButton", "click UndoCard",
					"screen", "click DialogButton3", "click CardsButton" }, EndTurn,
				// Turn 2: a long press on B targets the nuke.
				new[] { "click CardsButton", "click NukeCard", "tap B 1.5", "screen", "click DialogButton1", "wait 2", "screen",
					"tap D", "tap D", "click FudAmount 3", "wait 2" }, EndTurn,
				// Turn 3: a second worm hole (the third power card played), D to C.
				new[] { "tap D", "tap D", "click FudAmount 3", "wait 2", "click CardsButton", "click ReinforceCard", "tap D", "click FudAmount 3",
					"wait 3", "tap C 1.5", "click DialogButton1", "wait 4" }, EndTurn,
				// Turn 4: C takes A; a fourth power card is refused, and the turn is undone.
				new[] { "screen", "tap C", "tap C", "click FudAmount 3", "wait 2", "tap C", "click FudTarget A", "click FudAmount 5", "wait 5", "screen",
					"click CardsButton", "click NukeCard", "screen", "click DialogButton3", "click UndoCard", "screen", "click DialogButton1",
					"wait 2", "screen" }));
			string[] s = GameRun.Screens(output);
			Assert.Contains("button ReinforceCard [Untagged]: 2", s[0]);
			Assert.Contains("text DialogText: Confirm Destination: D", s[1]);
			Assert.Matches("territory C: .* \\(human\\), 2 armies", s[2]);
			Assert.Matches("territory D: .* \\(human\\), 3 armies", s[2]);
			Assert.Contains("text DialogText: Only one Power Card may be played per turn", s[2]);
			Assert.Contains("button UsedPowerCard0", s[2]);
			Assert.Contains("text DialogText: Confirm target: B", s[3]);
			Assert.Contains("territory B: Neutral, 1 armies", s[4]);
			Assert.Matches("territory A: .* \\(human\\), 5 armies", s[6]);
			Assert.Contains("text DialogText: All Power Card slots currently in use", s[7]);
			Assert.Contains("button UsedPowerCard2", s[7]);
			Assert.Contains("text DialogText: Undo full turn or only Attack Mode?", s[8]);
			// The whole turn undone: the map as the turn found it, and its armies to place again.
			Assert.Equal(Territories(s[5]), Territories(s[9]));
			Assert.Contains("text StatusBox: 3 fighters to place", s[9]);
			// Each card played left the inventory, on the server too.
			JObject inventory = Inventory(run);
			Assert.Equal(1, (int)inventory["nuke_card"]);
			Assert.Equal(0, (int)inventory["reinforce_card"]);
			Assert.Equal(0, (int)inventory["undo_card"]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	/// <summary>Joins a random online game on EarthAndMoon as a new user of that name, on the run's current device.</summary>
	static string Join(GameRun run, string name)
	{
		run.device = Path.Combine(run.root, name);
		SeenTutorials(run.device);
		return run.Launch("click MainNewGame", "click Map EarthAndMoon", "click OnlineRandomGame", "type UserNameInput " + name,
			"click UserNameAccept", "wait 2", "click PlayerSlot1", "click NewGameLaunch", "wait 3");
	}

	[Fact]
	public void AnOpponentsReplayShowsPowerCardsAsPlayed()
	{
		using (var run = new GameRun())
		{
			string output = Join(run, "alice") + Join(run, "bob");
			JObject map = JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(run.server, "classes", "MapState")).Single()));
			string first = ((string)map["players"][(int)map["playersTurn"]]["name"]).ToLowerInvariant();
			string second = first == "alice" ? "bob" : "alice";
			var owners = (JObject)map["territoryToOwnerMap"];
			string[] mine = owners.Properties().Where(p => (int)p.Value == (int)map["playersTurn"]).Select(p => p.Name).OrderBy(n => n).ToArray();
			string theirs = owners.Properties().First(p => (int)p.Value != (int)map["playersTurn"]).Name;
			string x = mine[0], y = mine[1], w = mine[2];

			// The first player leaves 3 fighters on x and 2 on y; the second nukes x.
			run.device = Path.Combine(run.root, first);
			output += run.Launch(Commands(new[] { "click MainMarket", "click Launch EarthAndMoon", "wait 8", "tap " + x, "tap " + x,
				"click FudAmount 2", "wait 2", "tap " + y, "tap " + y, "click FudAmount 1", "wait 2" }, EndTurn.Take(2), new[] { "wait 5" }));
			run.device = Path.Combine(run.root, second);
			output += run.Launch(Commands(new[] { "click MainMarket", "click Nav Store", "click Buy Nuke", "click MarketClose",
				"click Launch EarthAndMoon", "wait 12", "tap " + theirs, "tap " + theirs, "click FudAmount 3", "wait 2", "click CardsButton",
				"click NukeCard", "tap " + x + " 1.5", "click DialogButton1", "wait 2" }, EndTurn.Take(2), new[] { "wait 5" }));

			// The first player sees x keep its 3 fighters until the nuke is replayed, then worm-holes one of y's 2 to w.
			run.device = Path.Combine(run.root, first);
			string replayed = run.Launch(Commands(new[] { "click MainMarket", "click Nav Store", "click Buy Worm Hole", "click MarketClose",
				"click Launch EarthAndMoon", "wait 1", "screen", "wait 10", "screen", "tap " + w, "tap " + w, "click FudAmount 3", "wait 2",
				"click CardsButton", "click ReinforceCard", "tap " + y, "tap " + y, "click FudAmount 1", "wait 3", "tap " + w + " 1.5",
				"click DialogButton1", "wait 4", "screen" }, EndTurn.Take(2), new[] { "wait 5" }));
			string[] s = GameRun.Screens(replayed);
			Assert.Matches("territory " + x + ": \\w+ \\(human\\), 3 armies", s[0]);
			Assert.Contains("territory " + x + ": Neutral, 1 armies", s[1]);
			Assert.Matches("territory " + y + ": \\w+ \\(human\\), 1 armies", s[2]);

			// The second player's replay leaves y as the first player left it.
			run.device = Path.Combine(run.root, second);
			string seen = run.Launch("click MainMarket", "click Launch EarthAndMoon", "wait 12", "screen");
			Assert.Matches("territory " + y + ": \\w+, 1 armies", GameRun.Screens(seen)[0]);
			Assert.Empty(GameRun.Errors(output + replayed + seen));
		}
	}

	[Fact]
	public void UndoOfTheAttackModeKeepsThePlacements()
	{
		using (var run = new GameRun())
		{
			SeenTutorials(run.device);
			string output = run.Launch(Commands(new[] { "click MainMarket", "click Nav Store", "click Buy Undo", "click MarketClose" },
				Offline(1, "EarthAndMoon"), new[] { "tap C", "tap C", "click FudAmount 3", "wait 2", "screen", "tap C", "click FudTarget A",
				"click FudAmount 3", "wait 5", "screen", "click CardsButton", "click UndoCard", "click DialogButton2", "wait 2", "screen", "tap C",
				"screen" }));
			string[] s = GameRun.Screens(output);
			Assert.Matches("territory A: .* \\(human\\)", s[1]);
			Assert.Equal(Territories(s[0]), Territories(s[2]));
			Assert.Contains("text StatusBox: Attack Mode", s[2]);
			Assert.Contains("button FudTarget A", s[3]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	// The hand opened and closed, or the HUD hidden and shown, while the last card's animation played.
	[Theory]
	[InlineData("click CardsButton", "click CardsButton")]
	[InlineData("DisableHud", "EnableHud")]
	public void ACardIsShownAfterTheLastOneWasCutOff(string cutOff, string back)
	{
		using (var run = new GameRun())
		{
			SeenTutorials(run.device);
			string output = run.Launch(Commands(Offline(4), new[] { "AddArmies 0 10", "AddArmies 1 5", "tap D", "tap D", "click FudAmount 13",
				"wait 2", "tap D", "click FudTarget C", "click FudAmount 6", "wait 5", "click NextStageButton", "click NextStageButton",
				cutOff, back, "wait 60", "tap D", "tap D", "click FudAmount 3", "wait 3", "tap D", "click FudTarget C",
				"click FudAmount 5", "wait 5", "click NextStageButton", "click NextStageButton", "screen" }));
			string s = GameRun.Screens(output)[0];
			Assert.Contains("text StatusBox: Reinforcement Card", s);
			Assert.Contains("button CardAnimationButton [Untagged]: iron", s);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Theory]
	[InlineData(10, "iron carbon uranium")]
	[InlineData(4, "iron iron iron")]
	[InlineData(10, "iron iron iron carbon uranium")]
	[InlineData(0, "iron iron carbon carbon")]
	public void ASetTradesForItsValue(int armies, string hand)
	{
		UnityEngine.Engine.Reset();
		CardManager cards = new UnityEngine.GameObject("CardManager").AddComponent<CardManager>();
		List<Card> held = hand.Split(' ').Select(type =>
		{
			Card card = new UnityEngine.GameObject(type).AddComponent<Card>();
			card.cardType = (ReinforcementCardType)Enum.Parse(typeof(ReinforcementCardType), type);
			return card;
		}).ToList();
		Assert.Equal(armies, cards.checkValueForCards(held));
	}
}
