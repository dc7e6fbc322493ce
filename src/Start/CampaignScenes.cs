using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The campaign levels, built in code on the map scene (MapScenes): every level of the campaign list (UiScene), with
/// "E1L1" after "Parallax" (the Introduction, which the list's entry, the Campaign button and the campaign list load by
/// name). Each level holds its CampaignLevelManager (player, enemy and neutral configurations), preset owners and
/// armies, an NPC and its BriefManager with briefs on level load, on a conquest, on victory (which loads the next
/// level; the last offers Episode 2) and on defeat; E1L3 also briefs twice (armies land at D, at E) once A has been held two turns. Art is blank.
/// </summary>
public static class CampaignScenes
{
	/// <summary>Registers the campaign levels as scenes of their own (build indexes after the maps).</summary>
	public static void Register()
	{
		List<string> levels = new List<string>(UiPrefabs.CampaignLevels);
		levels.Insert(levels.IndexOf("Parallax") + 1, "E1L1");
		for (int i = 0; i < levels.Count; i++)
		{
			string scene = levels[i], next = i + 1 < levels.Count ? levels[i + 1] : null;
			Engine.RegisterScene(scene, 20 + i, () => Level(scene, next));
		}
	}

	static void Level(string scene, string next)
	{
		bool intro = scene == "Parallax";
		MapScenes.Map map = MapScenes.Make();
		// Preset owners and armies. The player (0) holds A in force, the enemy (1) holds B; Parallax leaves C neutral
		// and the player holds the rest; E1L1 gives the player the rest; in E1L2 the enemy holds the rest in force.
		foreach (string t in new[] { "C", "D", "E", "F" })
		{
			if (scene == "E1L2") Preset(map, t, 1, 10);
			else if (scene == "Parallax" && t == "C") Preset(map, t, -1, 1);
			else Preset(map, t, 0, 2);
		}
		Preset(map, "A", 0, scene == "E1L2" ? 1 : 6);
		Preset(map, "B", 1, 1);

		List<PlayerColor> colors = UiScene.PlayerColors();
		List<Faction> factions = UiScene.Factions();
		GameObject level = Scenes.Inactive("CampaignLevelManager");
		CampaignLevelManager clm = level.AddComponent<CampaignLevelManager>();
		clm.playerConfiguration = new PlayerConfiguration(colors[1], factions[0], true, false, "Commander", AIType.medium, null, null);
		clm.enemyConfigurations = new List<PlayerConfiguration> { new PlayerConfiguration(colors[0], factions[1], false, false, "Raider", AIType.aggressive, null, null) };
		clm.neutralPlayerConfiguration = new PlayerConfiguration(colors[3], factions[2], false, false, "Settlers", AIType.turtle, null, null);

		GameObject npcObject = Scenes.Inactive("NpcAdmiral");
		NpcConfiguration npc = npcObject.AddComponent<NpcConfiguration>();
		npc.firstName = "Admiral";
		npc.lastName = "Vance";
		npc.color = new Color(0.9f, 0.8f, 0.3f, 1f);
		npc.defaultExpression = Build.Sprite("AdmiralDefault");
		npc.happy = Build.Sprite("AdmiralHappy");
		npc.worried = Build.Sprite("AdmiralWorried");
		npc.angry = Build.Sprite("AdmiralAngry");
		npc.openMouth = Build.Sprite("AdmiralMouth");

		BriefManager briefs = BriefUi();
		Territory C = map.byName["C"], E = map.byName["E"];
		briefs.eventDrivenActions = new List<EventDrivenBrief>
		{
			Brief("Opening", BriefEvent.onLevelLoad, null, BriefPriority.none, true,
				Show(npc),
				Say(npc, intro ? "Commander, the Raiders hold B. Your fleet waits at A." : "The Raiders are back at B. Drive them off."),
				Objective(intro ? "Conquer C" : "Hold A"),
				Objective("Destroy the Raiders")),
			Brief("Reinforcements", BriefEvent.conquerTerritory, C, BriefPriority.none, false,
				Show(npc),
				Say(npc, "C is ours. Reinforcements land at E."),
				new BriefAction { action = ActionType.setArmiesForTerritory, territory = E, amount = 7 }),
			Brief("Won", BriefEvent.onVictory, null, BriefPriority.victory, true,
				Show(npc),
				Say(npc, "The Raiders are gone. On to the next system."),
				next == null ? new BriefAction { action = ActionType.attemptBuyEpisode, episodeItemName = "episode_2", levelToLoad = "E2L1" }
					: new BriefAction { action = ActionType.loadLevel, levelToLoad = next }),
			// Only "Defeat!" (a brief menu would hide the HUD while the game types Restart on its button).
			Brief("Lost", BriefEvent.onDefeat, null, BriefPriority.defeat, false),
		};
		briefs.eventDrivenActions[3].showBriefMenu = false;
		// E1L3: two briefs wait on a turn-count prereq counted from the turn the player's hold on A (the other prereq)
		// is first seen; then reinforcements land at D and at E.
		foreach (string t in scene == "E1L3" ? new[] { "D", "E" } : new string[0])
		{
			EventDrivenBrief held = Brief("Held " + t, BriefEvent.numberOfTurns, null, BriefPriority.none, false, Show(npc), Say(npc, "A has held two turns. Reinforcements land at " + t + "."),
				new BriefAction { action = ActionType.setArmiesForTerritory, territory = map.byName[t], amount = 9 });
			held.prereqs.Add(new Prereq { type = PrereqType.controlTerritory, playerNumber = 0, territory = map.byName["A"] });
			held.prereqs.Add(new Prereq { type = PrereqType.numberOfTurns, numberOfTurns = 2, whenOtherPrereqsAreMet = true });
			briefs.eventDrivenActions.Add(held);
		}
		MapScenes.Activate(map, level, npcObject, briefs.gameObject);
	}

	static void Preset(MapScenes.Map map, string territory, int owner, int armies)
	{
		foreach (TerritoryManager.ContinentData continent in map.territories.continents)
			foreach (TerritoryManager.TerritoryData data in continent.territories)
				if (data.name == territory)
				{
					data.defaultOwner = owner;
					data.defaultAmountOfArmies = armies;
				}
	}

	static EventDrivenBrief Brief(string name, BriefEvent trigger, Territory territory, BriefPriority priority, bool continueButton, params BriefAction[] actions) =>
		new EventDrivenBrief
		{
			briefName = name, trigger = trigger, territory = territory, briefPriority = priority, showContinueButton = continueButton,
			prereqs = new List<Prereq>(), briefActions = new List<BriefAction>(actions), initialDelay = 0.5f,
		};

	static BriefAction Show(NpcConfiguration npc) => new BriefAction { action = ActionType.setCharacterVisible, character = npc, slot = 0, completionDelay = 0.5f };

	static BriefAction Say(NpcConfiguration npc, string message) => new BriefAction { action = ActionType.showMessage, character = npc, slot = 0, message = message, completionDelay = 0.5f };

	static BriefAction Objective(string text) => new BriefAction { action = ActionType.addObjective, objectiveMessage = text, completionDelay = 0.3f };

	/// <summary>The brief's dialogue: one NPC slot, the message, small message and objective areas (texts typed by
	/// their Typewriters), Continue and Menu buttons (tagged as UIManager wires them), inactive.</summary>
	static BriefManager BriefUi()
	{
		GameObject root = Scenes.Inactive("BriefManager");
		BriefManager bm = root.AddComponent<BriefManager>();
		bm.canvas = Build.Canvas("BriefCanvas", root.transform);
		Transform c = bm.canvas.transform;
		bm.defaultColor = Color.white;
		bm.nameFadeDelay = 2f;
		bm.nameFadeDuration = 0.5f;

		bm.messageArea = Build.Ui("MessageArea", c);
		bm.messageBorder = bm.messageArea.AddComponent<Image>();
		bm.messageArea.AddComponent<Animator>();
		bm.messageText = Typed(Build.Text("BriefMessage", Build.Ui("MessageBox", bm.messageArea.transform).transform));
		bm.smallMessageArea = Build.Ui("SmallMessageArea", c);
		bm.smallMessageBorder = bm.smallMessageArea.AddComponent<Image>();
		bm.smallMessageText = Typed(Build.Text("BriefSmallMessage", Build.Ui("SmallMessageBox", bm.smallMessageArea.transform).transform));
		bm.objectiveArea = Build.Ui("ObjectiveArea", c);
		Transform box = Build.Ui("ObjectiveBox", bm.objectiveArea.transform).transform;
		bm.objectiveText = Build.Text("BriefObjectives", box);
		bm.objectiveBullets = new List<Text>();
		for (int i = 0; i < 3; i++) bm.objectiveBullets.Add(Typed(Build.Text("Objective" + (i + 1), box)));

		GameObject slotObject = Build.Ui("BriefSlot", c);
		BriefSlot slot = slotObject.AddComponent<BriefSlot>();
		slot.border = Build.Image("SlotBorder", slotObject.transform);
		slot.border.gameObject.AddComponent<Animator>();
		slot.characterSlot = Build.Image("Portrait", slotObject.transform);
		slot.characterSlot.gameObject.AddComponent<Animator>();
		slot.mouthSlot = Build.Image("Mouth", slotObject.transform);
		slot.background = Build.Image("SlotBackground", slotObject.transform);
		slot.nameBG = Build.Image("NameBackground", slotObject.transform);
		slot.characterName = Build.Text("NpcName", slotObject.transform);
		bm.briefSlots = new List<BriefSlot> { slot };

		bm.continueButton = Build.Button("BriefContinue", c, "BriefStartButton", "Continue");
		bm.continueButton.image = bm.continueButton.GetComponent<Image>();
		bm.menuButton = Build.Button("BriefMenu", c, "BriefMenuButton", "Menu");
		bm.menuButton.image = bm.menuButton.GetComponent<Image>();
		return bm;
	}

	static Text Typed(Text text)
	{
		Typewriter tw = text.gameObject.AddComponent<Typewriter>();
		tw.fadeManager = new Typewriter.AlphaEntryManager();
		return text;
	}
}
