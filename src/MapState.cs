/*
 * Maps a Parse-stored "MapState" game record onto typed C# properties. Each getter reads the raw
 * value through the ParseObject indexer and accepts it in several shapes: already typed, a
 * Newtonsoft JArray or JValue, or a loose List<object> or Dictionary<string, object> that it
 * converts element by element. Players, immutable players, the territory maps, ignored players,
 * previous actions and reinforcement cards are converted on first read and held in private cache
 * fields, and their setters replace the cache and the stored field together. The other collection
 * getters rebuild their result on every read. deserilizePlayers turns raw player dictionaries into
 * PlayerData, and the colour helpers translate between stored colour indices and the UIManager
 * palette.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parse;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ParseClassName("MapState")]
public class MapState : ParseObject
{


  public bool pageBreak { get; set; }
  /// <summary>
  /// Cache behind territoryToOwnerMap; once filled it is returned as is, so a later change to the
  /// stored field is only seen if it goes through the setter.
  /// </summary>
  private Dictionary<string, int> territoryOwnerMap;
  /// <summary>
  /// Cache behind reinforcementCards, keyed by player userId; filled on first read either from the
  /// stored field or from the players' own card lists.
  /// </summary>
  private Dictionary<string, List<int>> playersCards;
  /// <summary>
  /// Cache behind territoryArmyMap; filled on first read and replaced only by the setter.
  /// </summary>
  private Dictionary<string, int> territoryArmies;
  /// <summary>
  /// Cache behind ignoredPlayers; stays null while the stored field is absent, so each read checks
  /// the field again until it exists.
  /// </summary>
  private Dictionary<string, List<string>> ignoredPlayersCache;

  private List<int> playersToColors;
  /// <summary>
  /// Cache behind previousActions; each list element maps a player id to that player's recorded
  /// actions.
  /// </summary>
  private List<Dictionary<int, List<PlayerAction>>> previousPlayersActions;

  /// <summary>
  /// Cache behind players; filled on first read, and the setter stores the same list object here
  /// and in the Parse field.
  /// </summary>
  private List<PlayerData> privatePlayerData;
  /// <summary>
  /// Cache behind immutablePlayers, filled and replaced the same way as privatePlayerData.
  /// </summary>
  private List<PlayerData> privateImmutablePlayerData;
  /// <summary>
  /// Last non-null ObjectId seen by getObjectId, returned when ObjectId is null.
  /// </summary>
  private string privateObjectId;
  [ParseFieldName("actionId")]
  public long actionID
  {
    // There is no ContainsKey check here, so "actionId" must be present before this is read.
    get { return Convert.ToInt64(this["actionId"]); }
    set { this["actionId"] = value; }
  }
  [ParseFieldName("expireTime")]
  public long expireTime
  {
    get
    {
      // Defaults to 0 when the field has never been set, so a new record reads as expiring at the
      // Unix epoch.
      long expireTimeInt = 0;
      if (ContainsKey("expireTime"))
        expireTimeInt = Convert.ToInt64(this["expireTime"]);
      return expireTimeInt;
    }
    set { this["expireTime"] = value; }
  }
  public bool isExpired
  {
    // Compares against local DateTime.Now; with the default expireTime of 0 this is true.
    get { return expireTime.fromUnixTime() < DateTime.Now; }
  }

  public int timeToExpire
  {
    get
    {
      // Whole seconds until expiry, truncated toward zero by the int cast and negative once the
      // time has passed; e.g. 90.7 seconds left gives 90.
      return (int)(expireTime.fromUnixTime() - DateTime.Now).TotalSeconds; ;
    }
    set { }
  }
  [ParseFieldName("isOnlineGame")]
  public bool isOnlineGame
  {
    get
    {
      // Missing flag reads as false; the same default applies to every bool property below that
      // checks ContainsKey.
      bool onlineGame = false;
      if (ContainsKey("isOnlineGame"))
        onlineGame = Convert.ToBoolean(this["isOnlineGame"]);
      return onlineGame;
    }
    set { this["isOnlineGame"] = value; }
  }
  [ParseFieldName("createdByRandom")]
  public bool createdByRandom
  {
    get
    {
      bool randomGame = false;
      if (ContainsKey("createdByRandom"))
        randomGame = Convert.ToBoolean(this["createdByRandom"]);
      return randomGame;
    }
    set { this["createdByRandom"] = value; }
  }

  [ParseFieldName("players")]
  public List<PlayerData> players
  {
    get
    {
      // Converts only on the first read; after that the cached list is returned, so Add or Remove
      // on it stays visible to later reads.
      if (privatePlayerData == null)
      {
        privatePlayerData = new List<PlayerData>();
        if (ContainsKey("players") )
        {
          List<object> playerList = null;
          // An exact type check, so a subclass of JArray or List<object> matches neither branch
          // and leaves an empty list.
          if (this["players"].GetType() == typeof(JArray))
          {
            privatePlayerData = ((JArray)this["players"]).ToObject<List<PlayerData>>();
          }
          else if (this["players"].GetType() == typeof(List<object>))
          {
            playerList = (List<object>)this["players"];
            privatePlayerData = deserilizePlayers(playerList);
          }     
        }
      }             
      // An empty list comes back when the field is missing or has an unrecognised shape; that
      // empty list is also cached.
      return privatePlayerData;        
    }
    // Both the cache and the Parse field hold the same list object, so later edits to the list
    // affect what will be saved.
    set { privatePlayerData = value; this["players"] = value; }
  }

  [ParseFieldName("immutablePlayers")]
  public List<PlayerData> immutablePlayers
  {
    get
    {
      // Same lazy conversion as players, applied to the "immutablePlayers" field.
      if (privateImmutablePlayerData == null)
      {
        // Stays an empty cached list when the field is missing, so notificationDescription's index
        // 0 access needs the field set first.
        privateImmutablePlayerData = new List<PlayerData>();
        if (ContainsKey("immutablePlayers"))
        {
          List<object> playerList = null;
          if (this["immutablePlayers"].GetType() == typeof(JArray))
          {
            privateImmutablePlayerData = ((JArray)this["immutablePlayers"]).ToObject<List<PlayerData>>();
          }
          else if (this["immutablePlayers"].GetType() == typeof(List<object>))
          {
            playerList = (List<object>)this["immutablePlayers"];
            privateImmutablePlayerData = deserilizePlayers(playerList);
          }       
        }                
      }
      return privateImmutablePlayerData;
    }
    set { privateImmutablePlayerData = value; this["immutablePlayers"] = value; }
  }

  /// <summary>
  /// Builds one PlayerData per raw entry in input order; each entry must be a Dictionary&lt;string,
  /// object&gt;.
  /// </summary>
  private List<PlayerData> deserilizePlayers(List<object> playerList)
  {
    List<PlayerData> tempPrivatePlayerData = new List<PlayerData>();
    foreach (object player in playerList)
    {
      Dictionary<string, object> playerProperties = (Dictionary<string, object>)player;
      // Each value keeps its default (0, empty string or empty list) when its key is absent from
      // the entry.
      int playerColour = 0;
      string playerName = string.Empty;
      string playerObjectId = string.Empty;
      int numShips = 0;
      int wins = 0;
      int losses = 0;
      int forfeits = 0;
      List<int> cards = new List<int>();
      FighterSetUnSerialized fighters = new FighterSetUnSerialized();
      // Keys are matched by exact name; any key that is not listed in the switch is ignored.
      foreach (KeyValuePair<string, object> keyValuePair in playerProperties)
      {
        switch (keyValuePair.Key)
        {
          case "color":
            // Goes through Int64 because loosely typed numbers are converted with Convert.ToInt64
            // before narrowing; e.g. 3L becomes 3.
            playerColour = (int)Convert.ToInt64(keyValuePair.Value);
            break;
          case "name":
            playerName = (string)keyValuePair.Value;
            break;
          case "ships":
            numShips = (int)Convert.ToInt64(keyValuePair.Value);
            break;
          case "wins":
            wins = (int)Convert.ToInt64(keyValuePair.Value);
            break;
          case "losses":
            losses = (int)Convert.ToInt64(keyValuePair.Value);
            break;
          case "forfeits":
            forfeits = (int)Convert.ToInt64(keyValuePair.Value);
            break;
          case "objectId":
            playerObjectId = (string)keyValuePair.Value;
            break;
          case "cards":
            // The raw card list must be a List<object>; each id is narrowed to int in the same way
            // as the other numbers.
            List<object> cardList = (List<object>)keyValuePair.Value;
            foreach (object card in cardList)
            {
              cards.Add((int)Convert.ToInt64(card));
            }
            break;
          case "userShips":
            // Holds up to three market ids, read in order as the small, medium and large fighter
            // slots; ids after the third are not read.
            List<object> userShips = (List<object>)keyValuePair.Value;
            List<string> fighterList = new List<string>();
            foreach (object fighter in userShips)
            {
              fighterList.Add((string)fighter);
            }
            if (fighterList != null)
            {
              MarketEntry marketEntry = null;
              Fighter previewFighterObject = null;
              if (fighterList.Count > 0)
              {
                // Looks the id up in the market window; the slot is filled with the name of the
                // Fighter component on the entry's preview object.
                marketEntry = ApplicationManager.instance.marketWindow.getMarketEntry(fighterList[0]);
                if (marketEntry != null && marketEntry.previewObject != null)
                {
                  previewFighterObject = marketEntry.previewObject.GetComponent<Fighter>();
                  // If the entry, its preview object or its Fighter component is missing, the slot
                  // keeps its default from FighterSetUnSerialized.
                  if (previewFighterObject != null) fighters.smallFighter = previewFighterObject.name;
                }
              }
              if (fighterList.Count > 1)
              {
                // Both locals are reset so the medium slot cannot reuse the small slot's lookup
                // result.
                marketEntry = null;
                previewFighterObject = null;
                marketEntry = ApplicationManager.instance.marketWindow.getMarketEntry(fighterList[1]);
                if (marketEntry != null && marketEntry.previewObject != null)
                {
                  previewFighterObject = marketEntry.previewObject.GetComponent<Fighter>();
                  if (previewFighterObject != null) fighters.mediumFighter = previewFighterObject.name;
                }
              }
              if (fighterList.Count > 2)
              {
                // Reset again for the large slot, for the same reason.
                marketEntry = null;
                previewFighterObject = null;
                marketEntry = ApplicationManager.instance.marketWindow.getMarketEntry(fighterList[2]);
                if (marketEntry != null && marketEntry.previewObject != null)
                {
                  previewFighterObject = marketEntry.previewObject.GetComponent<Fighter>();
                  if (previewFighterObject != null) fighters.largeFighter = previewFighterObject.name;
                }
              }
            }
            break;        
        }

      }
      // Lowercases first and then title-cases, so "aLICE smith" becomes "alice smith" and then
      // "Alice Smith".
      playerName = ApplicationManager.instance.textInfo.ToTitleCase(playerName.ToLower());
      // The argument order must match the PlayerData constructor: colour, ships, fighters,
      // objectId, name, cards, wins, losses, forfeits.
      PlayerData newPlayer = new PlayerData(playerColour, numShips, fighters, playerObjectId, playerName, cards,wins,losses,forfeits);
      tempPrivatePlayerData.Add(newPlayer);
    }
    return tempPrivatePlayerData;
  }

  [ParseFieldName("isCampaignGame")]
  public bool isCampaignGame
  {
    get
    {
      bool campaignGame = false;
      if (ContainsKey("isCampaignGame"))
        campaignGame = Convert.ToBoolean(this["isCampaignGame"]);
      return campaignGame;
    }
    set { this["isCampaignGame"] = value; }
  }
  [ParseFieldName("finishedBrief")]
  public bool finishedBrief
  {
    get
    {
      bool finishbrief = false;
      if (ContainsKey("finishedBrief"))
        finishbrief = Convert.ToBoolean(this["finishedBrief"]);
      return finishbrief;
    }
    set { this["finishedBrief"] = value; }
  }
  [ParseFieldName("awardCard")]
  public bool awardCard
  {
    get
    {
      bool awardCard = false;
      if (ContainsKey("awardCard"))
        awardCard = Convert.ToBoolean(this["awardCard"]);
      return awardCard;
    }
    set { this["awardCard"] = value; }
  }
  [ParseFieldName("userPowerCardThisTurn")]
  public bool userPowerCardThisTurn
  {
    get
    {
      bool usedPower = false;
      if (ContainsKey("userPowerCardThisTurn"))
        usedPower = Convert.ToBoolean(this["userPowerCardThisTurn"]);
      return usedPower;
    }
    set { this["userPowerCardThisTurn"] = value; }
  }
  [ParseFieldName("orbitOffset")]
  public int orbitOffset
  {
    // No ContainsKey check, so "orbitOffset" must be present before it is read.
    get { return Convert.ToInt32(this["orbitOffset"]); }
    set { this["orbitOffset"] = value; }
  }
  [ParseFieldName("playersTurn")]
  public int playersTurn
  {
    get {
      // Defaults to 0 when the field is missing.
      int playersTurn = 0;
      if (ContainsKey("playersTurn"))
        playersTurn = Convert.ToInt32(this["playersTurn"]); 
      return playersTurn;
    }
    set { this["playersTurn"] = value; }
  }

  [ParseFieldName("round")]
  public int round
  {
    // No ContainsKey check, so "round" must be set before reading; notificationDescription reads
    // it.
    get { return Convert.ToInt32(this["round"]); }
    set { this["round"] = value; }
  }

  [ParseFieldName("placeableArmies")]
  public int placeableArmies
  {
    // No ContainsKey check, so "placeableArmies" must be present.
    get { return Convert.ToInt32(this["placeableArmies"]); }
    set { this["placeableArmies"] = value; }
  }

  [ParseFieldName("mapName")]
  public string mapName
  {
    get
    {
      // Returns an empty string rather than null when the field is missing;
      // notificationDescription inserts this value into its text.
      string tempMapName = String.Empty;
      if (ContainsKey("mapName"))
        tempMapName = (string)this["mapName"];
      return tempMapName;
    }
    set { this["mapName"] = value; }
  }

  [ParseFieldName("mapRequest")]
  public string mapRequest
  {
    get
    {
      string tempMapRequest = String.Empty;
      if (ContainsKey("mapRequest"))
        tempMapRequest = (string)this["mapRequest"];
      return tempMapRequest;
    }
    set { this["mapRequest"] = value; }
  }

  [ParseFieldName("currentGameMode")]
  public string currentGameMode
  {
    // Read without a ContainsKey check and returned as a plain cast, so the field must exist and
    // hold a string.
    get { return (string)this["currentGameMode"]; }
    set { this["currentGameMode"] = value; }
  }
  [ParseFieldName("territoryToOwnerMap")]
  public Dictionary<string, int> territoryToOwnerMap
  {
    get
    {
      // No ContainsKey check, so "territoryToOwnerMap" must be present on first read.
      if (territoryOwnerMap == null)
      {
        // When the stored value is already typed it is cached as the same object, so edits to the
        // returned map reach the stored field.
        if (this["territoryToOwnerMap"].GetType() == typeof(Dictionary<string, int>))
        {
          territoryOwnerMap = (Dictionary<string, int>)this["territoryToOwnerMap"];
        }
        else
        {
          // Otherwise a new map is built from the raw one; edits to it stay local until the setter
          // stores it back.
          territoryOwnerMap = new Dictionary<string, int>();
          Dictionary<string, object> territoryOwnerConversion = (Dictionary<string, object>)this["territoryToOwnerMap"];
          //fun and games here. we need to unbox how ever many territories we have and shove them into the map. 
          foreach (KeyValuePair<string, object> keyValuePair in territoryOwnerConversion)
            territoryOwnerMap.Add(keyValuePair.Key, Convert.ToInt32(keyValuePair.Value));
        }
      }
      return territoryOwnerMap;
    }
    // Setting replaces both the cache and the stored field.
    set { territoryOwnerMap = value; this["territoryToOwnerMap"] = value; }
  }
  [ParseFieldName("territoryArmyMap")]
  public Dictionary<string, int> territoryArmyMap
  {
    get
    {
      if (territoryArmies == null)
      {
        //a true cast exists here so we wont have to unbox it.
        if (this["territoryArmyMap"].GetType() == typeof(Dictionary<string, int>))
        {
          // Same object as the stored field in this branch, so edits reach the field directly.
          territoryArmies = (Dictionary<string, int>)this["territoryArmyMap"];
        }
        else
        {
          // Values are converted with Convert.ToInt32; e.g. {"t1": 5L} becomes {"t1": 5}.
          territoryArmies = new Dictionary<string, int>();
          Dictionary<string, object> territoryArmyConversion = (Dictionary<string, object>)this["territoryArmyMap"];
          //fun and games here. we need to unbox how ever many territories we have and shove them into the map. 
          foreach (KeyValuePair<string, object> keyValuePair in territoryArmyConversion)
            territoryArmies.Add(keyValuePair.Key, Convert.ToInt32(keyValuePair.Value));
        }

      }
      return territoryArmies;
    }
    // Setting replaces both the cache and the stored field.
    set { territoryArmies = value; this["territoryArmyMap"] = value; }
  }
  [ParseFieldName("ignoredPlayers")]
  public Dictionary<string, List<string>> ignoredPlayers
  {
    get
    {
      if (ignoredPlayersCache == null)
      {
        if (ContainsKey("ignoredPlayers"))
        {
          // Only the exact typed dictionary is used as is; any other dictionary goes through the
          // conversion below.
          if (this["ignoredPlayers"].GetType() == typeof(Dictionary<string, List<string>>))
          {
            ignoredPlayersCache = (Dictionary<string, List<string>>)this["ignoredPlayers"];
          }
          else
          {
            ignoredPlayersCache = new Dictionary<string, List<string>>();
            Dictionary<string, object> ignoredConversion = (Dictionary<string, object>)this["ignoredPlayers"];
            foreach (KeyValuePair<string, object> keyValuePair in ignoredConversion)
            {
              List<string> ignoredPlayersList = new List<string>();
              // Any enumerable value is accepted here, including a JArray, and each element
              // becomes its ToString(); a List<string> is reused without copying.
              if (keyValuePair.Value.GetType() != typeof(List<string>))
              {
                System.Collections.IEnumerable ignoredListEntries = (System.Collections.IEnumerable)keyValuePair.Value;
                foreach (object o in ignoredListEntries)
                {
                  ignoredPlayersList.Add(o.ToString());
                }
              }
              else
              {
                ignoredPlayersList = ((List<string>)keyValuePair.Value);
              }
              ignoredPlayersCache.Add(keyValuePair.Key, ignoredPlayersList);
            }
          }
        }
      }
      // Null when "ignoredPlayers" has never been stored, so callers must handle a null result.
      return ignoredPlayersCache;
    }
    set { ignoredPlayersCache = value; this["ignoredPlayers"] = value; }
  }
  [ParseFieldName("completedBriefs")]
  public List<string> completedBriefs
  {
    get {
      // A new list is built on each read; only in the List<string> branch is the stored list
      // itself returned, so edits to a copy are lost unless the setter is called.
      List<string> completedBriefList = new List<string>();
      if (ContainsKey("completedBriefs"))
      {
        if (this["completedBriefs"].GetType() == typeof(JArray))
        {
          completedBriefList = ((JArray)this["completedBriefs"]).ToObject<List<string>>();
        }
        else if (this["completedBriefs"].GetType() == typeof(List<string>))
        {
          completedBriefList = (List<string>)this["completedBriefs"];
        }
        else
        {
          // Any other shape must be a List<object> of strings; each element is cast with (string).
          List<object> listOfObjects = (List<object>)this["completedBriefs"];
          foreach (object o in listOfObjects)
          {
            completedBriefList.Add((string)o);
          }
        }
      }     
      return completedBriefList;
    }
    set { this["completedBriefs"] = value; }
  }

  [ParseFieldName("destroyedObjects")]
  public List<string> destroyedObjects
  {
    get
    {
      // Same three-shape read as completedBriefs: a JArray, the stored List<string> itself, or a
      // List<object> of strings.
      List<string> destroyedObjectList = new List<string>();
      if (ContainsKey("destroyedObjects"))
      {
        if (this["destroyedObjects"].GetType() == typeof(JArray))
        {
          destroyedObjectList = ((JArray)this["destroyedObjects"]).ToObject<List<string>>();
        }
        else if (this["destroyedObjects"].GetType() == typeof(List<string>))
        {
          destroyedObjectList = (List<string>)this["destroyedObjects"];
        }
        else
        {
          List<object> listOfObjects = (List<object>)this["destroyedObjects"];
          foreach (object o in listOfObjects)
          {
            destroyedObjectList.Add((string)o);
          }
        }
      }
      return destroyedObjectList;
    }
    set { this["destroyedObjects"] = value; }
  }


  [ParseFieldName("namedBoolValues")]
  public Dictionary<string, bool> namedBoolValues
  {
    get
    {
      Dictionary<string, bool> newBoolValues = new Dictionary<string, bool>();
      // No ContainsKey check, so "namedBoolValues" must exist before reading.
      if (this["namedBoolValues"].GetType() == typeof(Dictionary<string, bool>))
      {
        newBoolValues = (Dictionary<string, bool>)this["namedBoolValues"];
      }
      else
      {
        newBoolValues = new Dictionary<string, bool>();
        Dictionary<string, object> convertedDictionary = (Dictionary<string, object>)this["namedBoolValues"];
        foreach (KeyValuePair<string, object> kvp in convertedDictionary)
        {
          // In the raw form each value must be a Newtonsoft JValue; its explicit bool conversion
          // gives the flag.
          JValue convertedValue = (JValue)kvp.Value;
          newBoolValues.Add(kvp.Key, (bool)convertedValue);
        }

      }
      return newBoolValues;
    }
    set { this["namedBoolValues"] = value; }
  }
  [ParseFieldName("activeGameObjects")]
  public Dictionary<string, bool> activeGameObjects
  {
    get
    {
      Dictionary<string, bool> activeGameObjects = new Dictionary<string, bool>();
      // Unlike namedBoolValues, a missing field yields an empty dictionary.
      if(ContainsKey("activeGameObjects"))
      {
        if (this["activeGameObjects"].GetType() == typeof(Dictionary<string, bool>))
        {
          activeGameObjects = (Dictionary<string, bool>)this["activeGameObjects"];
        }
        else
        {
          activeGameObjects = new Dictionary<string, bool>();
          Dictionary<string, object> convertedDictionary = (Dictionary<string, object>)this["activeGameObjects"];
          foreach (KeyValuePair<string, object> kvp in convertedDictionary)
          {
            JValue convertedValue = (JValue)kvp.Value;
            activeGameObjects.Add(kvp.Key, (bool)convertedValue);
          }
        }
      }     
      return activeGameObjects;
    }
    set { this["activeGameObjects"] = value; }
  }
  [ParseFieldName("namedNumberValues")]
  public Dictionary<string, float> namedNumberValues
  {
    get
    {
      Dictionary<string, float> newFloatValues = new Dictionary<string, float>();
      // No ContainsKey check, so "namedNumberValues" must be present.
      if (this["namedNumberValues"].GetType() == typeof(Dictionary<string, float>))
      {
        newFloatValues = (Dictionary<string, float>)this["namedNumberValues"];
      }
      else
      {
        newFloatValues = new Dictionary<string, float>();
        Dictionary<string, object> convertedDictionary = (Dictionary<string, object>)this["namedNumberValues"];
        foreach (KeyValuePair<string, object> kvp in convertedDictionary)
        {
          JValue convertedValue = (JValue)kvp.Value;
          // Each raw value must be a JValue; the explicit float conversion narrows stored doubles,
          // e.g. 0.5 becomes 0.5f.
          newFloatValues.Add(kvp.Key, (float)convertedValue);
        }

      }
      return newFloatValues;
    }
    set { this["namedNumberValues"] = value; }
  }

  /// <summary>
  /// Builds the text shown for this game: either an invitation or a turn prompt. It needs
  /// immutablePlayers to have at least one entry, and at least two when the logged-in user is the
  /// first player.
  /// </summary>
  public string notificationDescription
  {
    get
    {
      // The name lookup on UserManager is tried first; if it finds nothing, the stored player name
      // is used.
      string notificationDescription = string.Empty;
      //get the first player. 
      string nameOfFirstPlayer = UserManager.instance.getFacebookNameFromObjectId(immutablePlayers[0].userId);
      //check to see if we dont know the first players FB name. 
      if (string.IsNullOrEmpty(nameOfFirstPlayer))
      {
        //since we dont know the FB name of the first player. use the current player data name
        nameOfFirstPlayer = immutablePlayers[0].playerName;
      }
      //check to determine if the map state is at round 0 (haven't started)
      //check to determine if LoggedInUser is first to account for twoPlayerInviteBothUsers
      if (round == 0 && UserManager.instance.loggedInUserName.ToLower() != nameOfFirstPlayer.ToLower() && !createdByRandom)
      {
        // This is the invitation branch: round 0, the first player is not the logged-in user
        // (compared in lowercase), and the game was not created by random matching.
        notificationDescription = nameOfFirstPlayer + " has invited you to a game.";
        if (immutablePlayers.Count > 2)
        {
          // Drops the trailing "." so the opponent count can be appended; with 4 players it gives
          // "X has invited you to a game against 2 other players."
          notificationDescription = notificationDescription.Substring(0, notificationDescription.Length - 1);
          notificationDescription += " against " + (immutablePlayers.Count - 2) + " other players.";
          if (immutablePlayers.Count == 3)
          {
            //we have 1 other player. so we can just go with = x. 
            notificationDescription = notificationDescription.Substring(0, notificationDescription.Length - 2);
            notificationDescription += ".";
          }
        }
      }
      else
      {
        //replace the first player name with the second player name if the first player it the current user.
        if (UserManager.instance != null && UserManager.instance.loggedInUserName.ToLower() == nameOfFirstPlayer.ToLower())
        {
          // When the logged-in user is the first player, the name shown switches to the second
          // player.
          nameOfFirstPlayer = UserManager.instance.getFacebookNameFromObjectId(immutablePlayers[1].userId);
          if (string.IsNullOrEmpty(nameOfFirstPlayer))
          {
            nameOfFirstPlayer = immutablePlayers[1].playerName;
          }
        }


        // With 2 players the result is e.g. "Your turn against Bob on Alpha."; longer games get
        // the same count suffix as the invitation branch.
        notificationDescription = "Your turn against " + nameOfFirstPlayer + " on " + mapName + ".";
        if (immutablePlayers.Count > 2)
        {
          notificationDescription = notificationDescription.Substring(0, notificationDescription.Length - 1);
          notificationDescription += " against " + (immutablePlayers.Count - 2) + " other players.";
          if (immutablePlayers.Count == 3)
          {
            //we have 1 other player. so we can just go with = x. 
            notificationDescription = notificationDescription.Substring(0, notificationDescription.Length - 2);
            notificationDescription += ".";
          }
        }
      }
      return notificationDescription;
    }
  }

  [ParseFieldName("lastActionedTerritory")]
  public List<string> lastActionedTerritory
  {
    get
    {
      // A new list is built on each read, except in the List<string> branch, which returns the
      // stored list itself.
      List<string> newLastAction = new List<string>();
      if (ContainsKey("lastActionedTerritory"))
      {
        if (this["lastActionedTerritory"].GetType() == typeof(JArray))
        {
          newLastAction = ((JArray)this["lastActionedTerritory"]).ToObject<List<string>>();
        }
        else if (this["lastActionedTerritory"].GetType() == typeof(List<string>))
        {
          newLastAction = (List<string>)this["lastActionedTerritory"];
        }
        else
        {
          List<object> listOfObjects = (List<object>)this["lastActionedTerritory"];
          foreach (object o in listOfObjects)
          {
            newLastAction.Add((string)o);
          }
        }
      }
      return newLastAction;
    }
    set { this["lastActionedTerritory"] = value; }
  }

  /// <summary>
  /// Returns one colour per player in player order; a colour index of 0 or more selects from the
  /// UIManager palette, and a negative one selects the neutral colour.
  /// </summary>
  public List<PlayerColor> getPlayerColors()
  {
    List<PlayerColor> playerColours = new List<PlayerColor>();
    foreach (PlayerData player in players)
    {
      if (player.color >= 0)
        playerColours.Add(UIManager.instance.playerColors[player.color]);
      else playerColours.Add(GameManager.instance.neutralPlayerConfiguration.playerColor);
    }
    return playerColours;
  }

  /// <summary>
  /// The list of colours must have at least as many entries as there are players, because colours
  /// are matched to players by position.
  /// </summary>
  public void setPlayerColors(List<PlayerColor> playerColors)
  {
    if (players.Count == 0)
    {
      // Assigning through the setter stores this new list as both the cache and the Parse field,
      // so the Adds below are saved too.
      players = new List<PlayerData>(playerColors.Count);
      foreach (PlayerColor playerColour in playerColors)
      {
        players.Add(new PlayerData());
      }
    }
    //loop through the passed in player Colors.
    int i = 0;
    foreach (PlayerData player in players)
    {
      // Stores the colour's index in the palette; a colour missing from the palette gives -1,
      // which getPlayerColors then reads as neutral.
      player.color = UIManager.instance.playerColors.IndexOf(playerColors[i]);
      i++;
    }
  }

  [ParseFieldName("factions")]
  public List<int> factions
  {
    get
    {
      // The getter is computed from each player's ships value in player order and never reads the
      // stored "factions" field that the setter writes.
      List<int> factionInformation = new List<int>();
      foreach (PlayerData player in players)
      {
        factionInformation.Add(player.ships);
      }
      return factionInformation;
    }
    set { this["factions"] = value; }
  }
  [ParseFieldName("playerTypes")]
  public List<string> playerTypes
  {
    get
    {
      // A new list on each read; only the List<string> branch returns the stored list itself.
      List<string> _playerTypes = new List<string>();
      if (ContainsKey("playerTypes"))
      {
        if (this["playerTypes"].GetType() == typeof(JArray))
        {
          _playerTypes = ((JArray)this["playerTypes"]).ToObject<List<string>>();
        }
        else if (this["playerTypes"].GetType() == typeof(List<string>))
        {
          _playerTypes = (List<string>)this["playerTypes"];
        }
        else
        {
          List<object> listOfObjects = (List<object>)this["playerTypes"];
          foreach (object o in listOfObjects)
          {
            _playerTypes.Add((string)o);
          }
        }
      }     
      return _playerTypes;
    }
    set { this["playerTypes"] = value; }
  }

  [ParseFieldName("usedPowerCards")]
  public List<PowerCard> usedPowerCards
  {
    get
    {
      List<PowerCard> newUsedPowerCards = new List<PowerCard>();
      if (ContainsKey("usedPowerCards"))
      {
        if (this["usedPowerCards"].GetType() == typeof(JArray))
        {
          // A JArray is deserialized by Newtonsoft straight into PowerCard objects.
          newUsedPowerCards = ((JArray)this["usedPowerCards"]).ToObject<List<PowerCard>>();
        }
        else if (this["usedPowerCards"].GetType() == typeof(List<PowerCard>))
        {
          newUsedPowerCards = (List<PowerCard>)this["usedPowerCards"];
        }
        else
        {
          // A raw entry is a dictionary with "cardType" and "player"; an entry that lacks either
          // one is skipped.
          List<object> listOfCards = (List<object>)this["usedPowerCards"];
          foreach (object o in listOfCards)
          {
            Dictionary<string, object> cardProperties = (Dictionary<string, object>)o;
            object cardOwner, cardType;
            cardProperties.TryGetValue("cardType", out cardType);
            cardProperties.TryGetValue("player", out cardOwner);
            // -1 is only a starting value; a card is added only after the owner has been read, so
            // -1 never reaches a PowerCard.
            int newCardOwner = -1;//-1 for no value
            if (cardOwner != null && cardType != null)
            {
              newCardOwner = Convert.ToInt32(cardOwner);  
              string newCardType = (string)cardType;
              newUsedPowerCards.Add(new PowerCard(newCardType, newCardOwner));
            }
          }
        }
      }     
      return newUsedPowerCards;
    }
    set { this["usedPowerCards"] = value; }
  }
  [ParseFieldName("previousActions")]
  public List<Dictionary<int, List<PlayerAction>>> previousActions
  {
    get
    {
      // Converted on first read and cached; a missing field caches an empty list.
      if (previousPlayersActions == null)
      {
        previousPlayersActions = new List<Dictionary<int, List<PlayerAction>>>();        
        if (ContainsKey("previousActions"))
        {
          if (this["previousActions"].GetType() == typeof(List<Dictionary<int, List<PlayerAction>>>))
          {
            previousPlayersActions = (List<Dictionary<int, List<PlayerAction>>>)this["previousActions"];
          }
          else
          {
            List<object> actionList = (List<object>)this["previousActions"];
            foreach (object a in actionList)
            {
              // A null entry still adds an empty dictionary below, so the list keeps one element
              // per stored entry and positions stay aligned.
              Dictionary<string, object> actionObj = (Dictionary<string, object>)a;
              Dictionary<int, List<PlayerAction>> newActionsDict = new Dictionary<int, List<PlayerAction>>();
              int playerId = 0;
              if (actionObj != null)
              {
                foreach (KeyValuePair<string, object> keyValuePair in actionObj)
                {
                  // Keys are player ids stored as strings; e.g. "2" becomes player 2.
                  playerId = Convert.ToInt32(keyValuePair.Key);
                  List<object> playerActionsObj = (List<object>)keyValuePair.Value;
                  List<PlayerAction> playerActionsList = new List<PlayerAction>();
                  foreach (object playerActionObj in playerActionsObj)
                  {
                    Dictionary<string, object> actionProp = (Dictionary<string, object>)playerActionObj;
                    PlayerAction newAction = new PlayerAction();
                    // Only the keys listed in the switch are read; any other key is ignored, and
                    // missing ones keep PlayerAction's defaults.
                    foreach (KeyValuePair<string, object> keyValuePair2 in actionProp)
                    {
                      switch (keyValuePair2.Key)
                      {
                        case "actionType":
                          newAction.actionType = (string)keyValuePair2.Value;
                          break;                    
                        case "destination":
                          newAction.destination = (string)keyValuePair2.Value;
                          break;
                        case "destinationPreviousArmies":
                          newAction.destinationPreviousArmies = Convert.ToInt32(keyValuePair2.Value);
                          break;
                        case "destinationPreviousOwner":
                          newAction.destinationPreviousOwner = Convert.ToInt32(keyValuePair2.Value);
                          break;                      
                        case "originTerritory":
                          newAction.originTerritory = (string)keyValuePair2.Value;
                          break;
                        case "originPreviousArmies":
                          newAction.originPreviousArmies = Convert.ToInt32(keyValuePair2.Value);
                          break;
                        case "quantity":
                          newAction.quantity = Convert.ToInt32(keyValuePair2.Value);
                          break;
                        case "actionId":
                          newAction.actionId = Convert.ToInt64(keyValuePair2.Value);
                          break;
                        case "round":
                          newAction.round = Convert.ToInt32(keyValuePair2.Value);
                          break;           
                      }
                    }
                    playerActionsList.Add(newAction);
                  }
                  // Adding to a new dictionary per entry; the keys are unique because they come
                  // from a single source dictionary.
                  newActionsDict.Add(playerId, playerActionsList);
                }                
              }
              previousPlayersActions.Add(newActionsDict);
            }
          }
        }       
      }
      return previousPlayersActions;
    }
    // Setting replaces both the cache and the stored field.
    set { previousPlayersActions = value; this["previousActions"] = value; }
  }
  [ParseFieldName("reinforcementCards")]
  public Dictionary<string, List<int>> reinforcementCards
  {
    //this is to store the ids of reinforcement cards for each player
    get
    {
      if (playersCards == null)
      {
        if (ContainsKey("reinforcementCards"))
        {
          // When the stored value is already typed it is cached as the same object, so edits reach
          // the stored field directly.
          if (this["reinforcementCards"].GetType() == typeof(Dictionary<string, List<int>>))
          {
            playersCards = (Dictionary<string, List<int>>)this["reinforcementCards"];
          }
          else
          {
            playersCards = new Dictionary<string, List<int>>();
            Dictionary<string, object> cardsConversion = (Dictionary<string, object>)this["reinforcementCards"];
            foreach (KeyValuePair<string, object> keyValuePair in cardsConversion)
            {
              List<int> playerCards = new List<int>();
              // Each raw value must be a List<object> of numbers unless it is already a List<int>;
              // e.g. [3L, 7L] becomes [3, 7].
              if (keyValuePair.Value.GetType() != typeof(List<int>))
              {
                List<object> cardIDs = (List<object>)keyValuePair.Value;
                foreach (object o in cardIDs)
                {
                  playerCards.Add(Convert.ToInt32(o));
                }
              }
              else
              {
                playerCards = ((List<int>)keyValuePair.Value);
              }
              playersCards.Add(keyValuePair.Key, playerCards);
            }
          }
        }
        else
        {
          // Fallback when nothing is stored: one entry per player keyed by userId. It is not
          // written to the Parse field until the setter runs, and two players with the same userId
          // would make Add throw.
          playersCards = new Dictionary<string, List<int>>();
          //create a dictionary on first access of cards if we dont have a card list on the parse data object.
          foreach (PlayerData playerData in players)
          {
            playersCards.Add(playerData.userId, playerData.cards);
          }
        }

      }

      return playersCards;
    }
    set { playersCards = value; this["reinforcementCards"] = value; }
  }

  /// <summary>
  /// Returns ObjectId when it is set and remembers it, so the last known id is still returned after
  /// ObjectId reads null; it is null if no id was ever seen.
  /// </summary>
  public string getObjectId()
  {
    if(ObjectId != null)
    {
      privateObjectId = ObjectId;
      return ObjectId;
    } 
    return privateObjectId;
  }

}
