using System.IO;
using System.Linq;
using Xunit;

/// <summary>Campaign list and launch, a level with its briefs, unlock, the next episode's sale, defeat and auto-save (C1-C3), through the start's host.</summary>
public class CampaignTests
{
	// From the Introduction's Continue: place the five armies on A, close the tutorials, take C with five.
	static readonly string[] TakeC = { "click BriefContinue", "wait 2", "click TutorialCancelArea", "wait 1", "tap A", "click FudAmount 5", "wait 6",
		"click TutorialCancelArea", "tap A", "wait 1", "click FudTarget C", "click FudAmount 5" };

	static string[] Play(params string[][] parts) => parts.SelectMany(p => p).ToArray();

	[Fact]
	public void CampaignTabListsUnlockedLevelsLaunchesOneAndOffersTheNextEpisode()
	{
		using (var run = new GameRun())
		{
			string first = run.Launch("click MainMarket", "click Nav Campaign", "screen", "click Launch Introduction", "wait 12", "screen");
			string[] s = GameRun.Screens(first);
			Assert.Contains("button Launch Introduction", s[0]);
			Assert.Contains("button Launch Training 1", s[0]);
			Assert.DoesNotContain("Episode 1 Level 2", s[0]);
			Assert.Contains("(Parallax,", s[1]);
			Assert.Contains("text NpcName: Admiral Vance", s[1]);

			string second = run.Launch("SetCurrentCampaignLevel 12", "click MainMarket", "click Nav Campaign", "screen");
			string tab = GameRun.Screens(second)[0];
			Assert.Contains("button Buy Episode 2 [Untagged]: 200", tab);
			Assert.Contains("button Launch Episode 1 Level 10", tab);
			Assert.Empty(GameRun.Errors(first + second));
		}
	}

	[Fact]
	public void EveryLevelOfTheCampaignListLoads()
	{
		// All twelve entries unlocked by the admin command, each launched from the brief's Menu; DialogButton1 answers
		// the Introduction's "see the briefing?" (Yes) and a later launch's "overwrite the Auto Save?" (Continue).
		string[] scenes = { "Training1", "Training2", "Parallax", "E1L2", "E1L3", "E1L4", "E1L5", "E1L6", "E1L7", "E1L8", "E1L9", "E1L10" };
		string[] labels = scenes.Select(n => n == "Parallax" ? "Introduction" : n.StartsWith("Training") ? "Training " + n.Substring(8) : "Episode 1 Level " + n.Substring(3)).ToArray();
		using (var run = new GameRun())
		{
			string output = run.Launch(Play(new[] { "SetCurrentCampaignLevel 12", "click MainMarket" },
				labels.SelectMany(l => new[] { "click Nav Campaign", "click Launch " + l, "click DialogButton1", "wait 14", "screen", "click BriefMenu" }).ToArray()));
			string[] s = GameRun.Screens(output);
			for (int i = 0; i < scenes.Length; i++)
			{
				Assert.Contains("(" + scenes[i] + ",", s[i]);
				Assert.Contains("text NpcName: Admiral Vance", s[i]);
				Assert.Contains("territory B: Raider", s[i]);
			}
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void IntroductionBriefsOnLoadAndOnAConquestAndItsAutoSaveResumesAfterARestart()
	{
		using (var run = new GameRun())
		{
			string output = run.Launch(Play(new[] { "seed 1", "click MainMarket", "click Nav Campaign", "click Launch Introduction", "wait 12", "screen",
				"click BriefMenu", "wait 1", "screen", "click MarketClose", "wait 1", "screen" }, TakeC, new[] { "wait 20", "screen" }));
			// After a restart the campaign's auto-save is in the Games tab and resumes its level (the market's Free credits
			// tutorial pauses the game until it is closed, as a player does before Launch).
			output += run.Launch("click MainMarket", "click TutorialCancelArea", "click Nav Games", "screen", "click Launch Introduction", "wait 14", "screen");
			string[] s = GameRun.Screens(output);
			Assert.Contains("territory A: Commander (human), 6 armies", s[0]);
			Assert.Contains("territory B: Raider, 1 armies", s[0]);
			Assert.Contains("territory C: Settlers, 1 armies", s[0]);
			Assert.Contains("text BriefMessage: Commander, the Raiders hold B. Your fleet waits at A.", s[0]);
			Assert.Contains("text Objective1:  - Conquer C", s[0]);
			Assert.Contains("button BriefContinue [BriefStartButton]: Continue", s[0]);
			Assert.Contains("button Nav Games", s[1]);
			Assert.DoesNotContain("BriefContinue", s[1]);
			Assert.Contains("button BriefContinue", s[2]);
			Assert.Contains("territory C: Commander (human)", s[3]);
			Assert.Contains("territory E: Commander (human), 7 armies", s[3]);
			Assert.Contains("text GameExpires: Campaign Auto Save", s[4]);
			Assert.Contains("(Parallax,", s[5]);
			Assert.Contains("territory C: Commander (human)", s[5]);
			Assert.Contains("territory E: Commander (human), 7 armies", s[5]);
			Assert.Empty(GameRun.Errors(output));
		}
		using (var run = new GameRun())
		{
			// Episode 1 Level 3's two briefs wait two turns from the first round's end, where the player's hold on A is first
			// seen: both land (D and E at 9) at the third round's end. A round: five armies on A, one at a time; attack and
			// reinforcement passed; the Raider's turn skipped.
			string[] round = Enumerable.Repeat(new[] { "tap A", "click FudAmount 1", "wait 1" }, 5).SelectMany(c => c).Concat(new[] { "click TutorialCancelArea",
				"click NextStageButton", "wait 2", "click TutorialCancelArea", "click NextStageButton", "wait 2", "click NextStageButton", "wait 20", "screen" }).ToArray();
			string output = run.Launch(Play(new[] { "seed 1", "SetCurrentCampaignLevel 5", "click MainMarket", "click Nav Campaign", "click Launch Episode 1 Level 3",
				"wait 14", "click BriefContinue", "wait 2", "click TutorialCancelArea", "wait 1" }, round, round, round));
			string[] s = GameRun.Screens(output);
			Assert.Contains("territory D: Commander (human), 2 armies", s[1]);
			Assert.Contains("territory E: Commander (human), 2 armies", s[1]);
			Assert.Contains("territory D: Commander (human), 9 armies", s[2]);
			Assert.Contains("territory E: Commander (human), 9 armies", s[2]);
			Assert.Empty(GameRun.Errors(output));
		}
	}

	[Fact]
	public void WinUnlocksTheNextLevelDefeatOffersRestartAndTheLastLevelOffersTheNextEpisode()
	{
		// Each launch is seeded: the dice set whether the scripted waits see the win or the defeat, and where the victory
		// camera's zoom stands when the next level loads (its continent highlight in the new level's first frame,
		// before the level is set up, throws in TerritoryManager.changeContinents).
		using (var run = new GameRun())
		{
			string won = run.Launch(Play(new[] { "seed 1", "click MainMarket", "click Nav Campaign", "click Launch Introduction", "wait 12" }, TakeC,
				new[] { "wait 20", "click TutorialCancelArea", "tap A", "wait 1",
					"click FudTarget B", "click FudAmount 5", "wait 20", "click TutorialCancelArea", "wait 10", "screen", "click TutorialCancelArea", "click BriefContinue", "wait 10",
					"screen", "click BriefContinue", "wait 2", "click MenuButton", "click Nav Campaign", "screen" }));
			string[] s = GameRun.Screens(won);
			Assert.Contains("text BriefMessage: The Raiders are gone. On to the next system.", s[0]);
			Assert.Contains("(E1L1,", s[1]);
			Assert.Contains("button Launch Episode 1 Level 2", s[2]);
			Assert.Contains("\"AvailableCampaignIndex\": 3", File.ReadAllText(Path.Combine(run.device, "PlayerPrefs.json")));
			Assert.Contains("\"campaignIndex\": 3", File.ReadAllText(Directory.GetFiles(Path.Combine(run.server, "classes", "_User")).Single()));
			Assert.Empty(GameRun.Errors(won));
		}
		using (var run = new GameRun())
		{
			string lost = run.Launch("seed 1", "SetCurrentCampaignLevel 4", "click MainMarket", "click Nav Campaign", "click Launch Episode 1 Level 2", "wait 14", "click BriefContinue", "wait 2",
				"click TutorialCancelArea", "wait 1", "tap A", "click FudAmount 3", "wait 3", "click TutorialCancelArea", "click NextStageButton", "wait 2",
				"click TutorialCancelArea", "click NextStageButton", "wait 60", "screen", "click NextStageButton", "wait 14", "screen");
			string[] l = GameRun.Screens(lost);
			Assert.Contains("button NextStageButton [NextStageButton]: Restart", l[0]);
			Assert.Contains("(E1L2,", l[1]);
			Assert.Contains("territory A: Commander (human), 1 armies", l[1]);
			Assert.Empty(GameRun.Errors(lost));
		}
		using (var run = new GameRun())
		{
			// E1L10 is Episode 1's last level: the Raiders hold only B, which A takes; the next level is in Episode 2,
			// whose sale the victory brief offers; Menu opens it in the store.
			string won = run.Launch("seed 1", "SetCurrentCampaignLevel 12", "click MainMarket", "click Nav Campaign", "click Launch Episode 1 Level 10", "wait 14", "click BriefContinue", "wait 2",
				"click TutorialCancelArea", "wait 1", "tap A", "click FudAmount 5", "wait 6", "click TutorialCancelArea", "tap A", "wait 1", "click FudTarget B",
				"click FudAmount 10", "wait 20", "click TutorialCancelArea", "wait 10", "screen", "click DialogButton2", "wait 2", "screen");
			string[] w = GameRun.Screens(won);
			Assert.Contains("text DialogText: Story continued in the next episode for 200 credits.", w[0]);
			Assert.Contains("button Buy Episode 2 [Untagged]: 200", w[1]);
			Assert.Empty(GameRun.Errors(won));
		}
	}
}
