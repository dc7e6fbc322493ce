/*
 * Serializable data types for scripted briefs, filled in through the Unity inspector. An
 * EventDrivenBrief pairs a trigger and a list of Prereq conditions with a list of BriefActions.
 * Each BriefAction carries one ActionType plus a wide set of optional fields. The code that runs a
 * given action type reads only some of those fields. A Prereq describes one condition on a player,
 * territory, continent, planet, turn count, controlled territories or named value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class BriefAction {
	public ActionType action;
	public string message;
	public string objectiveMessage;
	public string objectiveName;
	public NpcConfiguration character;
	public NpcEmotion emotion;
	public int slot;
	public Sprite background;
	public string levelToLoad;
	public string continueButtonText;
	public int amount;
	public int playerNumber;
	public Color color;
	public Territory territory;
    public Territory connectedTerritory;
	public GameMode gameMode;
    public float speed;
    public ReinforcementCardType card;
    public float zoomDistance;
    public GameObject objectToInstantiate;
    public string optionalIdentifier;
    public Transform positionToInstantiate;
    public bool parentToPosition;
    public GameObject objectToDestroy;
    public string optionalIdentifierToDestroy;
    public GameObject explosionPrefab;
    public bool continueBrief;
    public AudioClip soundEffect;
    public string namedValue;
    public bool boolValue;
    public float numberValue;
    public float valueToAdd;
    public GameObject gameObjectToChange;
    public string episodeItemName;

    public float completionDelay;

    /// <summary>
    /// Field initializers give new actions their defaults: shown, two-way connection, enabled,
    /// newGame, and an NPC color override of Color.clear.
    /// </summary>
    public bool show = true;
    public bool twoWayConnection = true;
    public Color npcColorOverride = Color.clear;

    public bool isEnabled = true;
    public bool newGame = true;
}

[System.Serializable]
public class EventDrivenBrief {
    public string briefName;
    public BriefEvent trigger;

    public bool AND;
    public bool OR;
    public List<Prereq> prereqs;

    public bool showBriefMenu = true;
    public bool showMenuButton = true;
    public bool showContinueButton = true;
    public bool onlyExecuteOnce = true;
    

    /// <summary>
    /// This is an auto-property rather than a field, so Unity's serializer does not store it with
    /// the rest of the brief.
    /// </summary>
    public int turnNumberWhenTriggered { get; set; }
    public BriefPriority briefPriority;
    public float initialDelay;

    public Territory territory;
    public int numberToPlace;
    public int numberOfTurns;
    public Continent continent;
	public CameraTarget planet;
    public bool removeIfFailPrereq;
    public bool ignoreAIPlayer = true;
    

    
    public List<BriefAction> briefActions;
}

[System.Serializable]
public class Prereq {

    public PrereqType type;
    public int playerNumber;
    public Territory territory;
    public Continent continent;
    public CameraTarget planet;
    public int numberOfTurns;
    public bool whenOtherPrereqsAreMet;
    public int numberOfControlledTerritories;
    public string namedValue;
    public bool boolValue;
    public float numberValue;
    public float controlPercentage = 1;
}

/// <summary>
/// Adds no members, so it holds the same data as BriefAction; the Serializable attribute is not
/// inherited and is not repeated here.
/// </summary>
public class BriefActionShowCharacter : BriefAction {

}
