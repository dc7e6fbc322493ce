/*
 * Serializable settings used to create a player, which Player.applyPlayerConfiguration copies in.
 * The two constructors differ only in the AI type: the first always sets AIType.medium. cards is
 * an optional list of ints that defaults to null.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerConfiguration  {

	public PlayerColor playerColor;
	public Faction faction;
	public bool isHuman;
	public AIType aiType;
	public string friendlyName;

	public PlayerConfiguration(PlayerColor color, Faction playerFaction, bool humanPlayer, bool remotePlayer, string playerName, string _objectId, string _faceBookId, List<int> cards = null) {
		this.faction = playerFaction;
		this.playerColor = color;
		this.isHuman = humanPlayer;
		this.isRemotePlayer = remotePlayer;
		this.friendlyName = playerName;
		this.faceBookId = _faceBookId;
		this.objectId = _objectId;
		this.aiType = AIType.medium;
		this.cards = cards;
	}

	public PlayerConfiguration(PlayerColor color, Faction playerFaction, bool humanPlayer, bool remotePlayer, string playerName, AIType _aiType, string _objectId, string _faceBookId, List<int> cards = null) {
		this.faction = playerFaction;
		this.playerColor = color;
		this.isHuman = humanPlayer;
		this.isRemotePlayer = remotePlayer;
		this.friendlyName = playerName;
		this.faceBookId = _faceBookId;
		this.objectId = _objectId;
		this.aiType = _aiType;
		this.cards = cards;
	}

	/// <summary>
	/// Unity serializes only the public fields above, not these auto-properties.
	/// </summary>
	public bool isRemotePlayer {get; set;}
	/// <summary>
	/// Settable only through the constructors.
	/// </summary>
	public string faceBookId {get; private set;}
	public string objectId { get; private set;}
	public List<int> cards { get; set;}
}
