/*
 * Holds one player's colour index, ship count, fighter set, cards and win, loss and forfeit
 * totals. The display name prefers a Facebook name found for userId over the name passed in.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerData {
	public int color;
	public int ships;
    public FighterSetUnSerialized fighterSet;
    public string userId;
    public string playerName
    {
        get
        {
            return privateName;
        }
        // The assigned value is ignored whenever a Facebook name is found for userId, so userId
        // must be set before playerName.
        set
        {
            string facebookName = UserManager.instance.getFacebookNameFromObjectId(userId);
            if (!string.IsNullOrEmpty(facebookName))
            {
                privateName = facebookName;
                
            }
            else
            {
                
                privateName = value;
            }

        }

    }
    public int wins;
    public int losses;
    public int forfeits;
    public List<int> cards;
    private string privateName;
    public PlayerData()
    {
        
    }
	/// <summary>
	/// Assigns userId before playerName so the name setter can look up the Facebook name for this
	/// user.
	/// </summary>
	public PlayerData(int _color, int _ships, FighterSetUnSerialized _fighterSet, string _userId, string _playerName, List<int> _cards, int _wins, int _losses, int _forfeits){

		color = _color;
		userId = _userId;
        playerName = _playerName;
		ships = _ships;
        cards = _cards;
        wins = _wins;
        losses = _losses;
        forfeits = _forfeits;
        fighterSet = _fighterSet;

	}


}
