// Stands in for the game's Parse cloud code for online games: new maps, turns, random matching, lobby, forfeits.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>
	/// Online games are "MapState" objects and lobby entries "MapRequest" objects. A game keeps
	/// "players" (those still playing, in turn order) and "immutablePlayers" (everyone who started;
	/// territory owners are indexes into this list, -1 is neutral). Each player entry is
	/// {objectId, name, color, ships, wins, losses, forfeits, cards, userShips}. Times are Unix seconds.
	/// The server learns a map's territories from maps.json (SERVER_DATA's copy, else the shipped one).
	/// </summary>
	internal static partial class CloudFunctions
	{
		// The game's rules as Constants.cs and GameManager.cs set them.
		const int MinimumArmies = 1;
		const int BonusDivisor = 3;
		const int MinimumPlayers = 2;
		static readonly TimeSpan GameLife = TimeSpan.FromHours(72);
		static readonly TimeSpan LobbyLife = TimeSpan.FromHours(72);

		sealed class MapDefinition
		{
			public readonly List<string> Territories = new List<string>();
			public readonly List<KeyValuePair<int, List<string>>> Continents = new List<KeyValuePair<int, List<string>>>();
		}

		static MapDefinition LoadMap(string mapName)
		{
			JObject maps = ParseServer.ReadServerFile("maps.json");
			var json = maps == null || mapName == null ? null : maps[mapName] as JObject;
			if (json == null || !(json["continents"] is JArray))
				throw Fail("The server does not know the map " + mapName);
			var map = new MapDefinition();
			foreach (JToken continent in (JArray)json["continents"])
			{
				var territories = new List<string>();
				foreach (JToken territory in (JArray)continent["territories"])
					territories.Add((string)territory);
				map.Territories.AddRange(territories);
				map.Continents.Add(new KeyValuePair<int, List<string>>(continent["bonus"] == null ? 0 : (int)continent["bonus"], territories));
			}
			if (map.Territories.Count == 0)
				throw Fail("The map " + mapName + " has no territories");
			return map;
		}

		static long UnixTime(TimeSpan fromNow)
		{
			return DateTimeOffset.UtcNow.Add(fromNow).ToUnixTimeSeconds();
		}

		/// <summary>A new dice seed for a turn, in the range the game itself uses for actionIds.</summary>
		static long NewActionId()
		{
			return 1 + (long)(Random.Shared.NextDouble() * 5656565646463d);
		}

		static JObject PlayerEntry(JObject user, int color, int ships, List<string> userShips)
		{
			var entry = new JObject
			{
				["objectId"] = user["objectId"],
				["name"] = user["username"],
				["color"] = color,
				["ships"] = ships,
				["wins"] = IntField(user, "wins"),
				["losses"] = IntField(user, "losses"),
				["forfeits"] = IntField(user, "forfeits"),
				["cards"] = new JArray(),
				["userShips"] = new JArray(),
			};
			if (userShips != null)
				foreach (string ship in userShips)
					((JArray)entry["userShips"]).Add(ship);
			return entry;
		}

		static int IndexOfPlayer(JArray players, string userId)
		{
			for (int i = 0; i < players.Count; i++)
				if ((string)players[i]["objectId"] == userId)
					return i;
			return -1;
		}

		public static bool IsPlayerOf(JObject mapState, string userId)
		{
			return userId != null && mapState["immutablePlayers"] is JArray && IndexOfPlayer((JArray)mapState["immutablePlayers"], userId) >= 0;
		}

		/// <summary>Takes the game off the game list of everyone who played it.</summary>
		public static void RemoveGameFromUsers(JObject mapState)
		{
			foreach (JToken player in (JArray)mapState["immutablePlayers"])
				RemoveGameFromUser((string)player["objectId"], (string)mapState["objectId"]);
		}

		static void RemoveGameFromUser(string userId, string mapStateId)
		{
			JObject user = LoadUser(userId);
			if (user == null || !(user["currentGames"] is JArray) || !ParseServer.Contains((JArray)user["currentGames"], mapStateId))
				return;
			RemoveAll(user, "currentGames", mapStateId);
			SaveUser(user);
		}

		/// <summary>Leaves a message for the players' devices (their pushIds); the push stand-in delivers it.</summary>
		static void Push(IEnumerable<string> userIds, string message, string mapStateId)
		{
			var pushIds = new JArray();
			foreach (string userId in userIds)
			{
				JObject user = LoadUser(userId);
				if (user != null && user["pushIds"] is JArray)
					foreach (JToken id in (JArray)user["pushIds"])
						if (id.Type == JTokenType.String && !ParseServer.Contains(pushIds, id)) pushIds.Add(id);
			}
			if (pushIds.Count == 0)
				return;
			ServerStore.Store("_Push", new JObject { ["pushIds"] = pushIds, ["message"] = message, ["data"] = new JObject { ["map"] = mapStateId } });
		}

		/// <summary>Territories dealt at random, one at a time from the last player down, one army each, as
		/// the game deals an offline map.</summary>
		static JObject NewMapState(string mapName, MapDefinition map, JArray players, string createdBy, bool createdByRandom, string mapRequestId)
		{
			int count = players.Count;
			var owners = new JObject();
			var armies = new JObject();
			var undealt = new List<string>(map.Territories);
			int owner = count - 1;
			while (undealt.Count > 0)
			{
				int pick = Random.Shared.Next(undealt.Count);
				owners[undealt[pick]] = owner;
				armies[undealt[pick]] = MinimumArmies;
				undealt.RemoveAt(pick);
				owner = owner == 0 ? count - 1 : owner - 1;
			}
			var types = new JArray();
			var lastTerritories = new JArray();
			var cards = new JObject();
			foreach (JToken player in players)
			{
				types.Add("Player");
				lastTerritories.Add("none");
				cards[(string)player["objectId"]] = new JArray();
			}
			var mapState = new JObject
			{
				["mapName"] = mapName,
				["isOnlineGame"] = true,
				["isCampaignGame"] = false,
				["createdByRandom"] = createdByRandom,
				["createdBy"] = createdBy,
				["mapRequest"] = mapRequestId ?? string.Empty,
				["players"] = players,
				["immutablePlayers"] = players.DeepClone(),
				["playerTypes"] = types,
				["territoryToOwnerMap"] = owners,
				["territoryArmyMap"] = armies,
				["round"] = 0,
				["playersTurn"] = 0,
				["currentGameMode"] = "placement",
				["actionId"] = NewActionId(),
				["expireTime"] = UnixTime(GameLife),
				["orbitOffset"] = 0,
				["lastActionedTerritory"] = lastTerritories,
				["previousActions"] = new JArray(),
				["reinforcementCards"] = cards,
				["usedPowerCards"] = new JArray(),
				["ignoredPlayers"] = cards.DeepClone(), // an empty list for each player
				["userPowerCardThisTurn"] = false,
				["awardCard"] = false,
				["gameOver"] = false,
			};
			mapState["placeableArmies"] = PlacementBonus(mapState, map, 0);
			return mapState;
		}

		/// <summary>TerritoryManager's rule: a third of the territories owned (at least 3), plus the bonus of
		/// every continent held whole.</summary>
		static int PlacementBonus(JObject mapState, MapDefinition map, int immutableIndex)
		{
			var owners = (JObject)mapState["territoryToOwnerMap"];
			int owned = 0;
			foreach (var pair in owners.Properties())
				if ((int)pair.Value == immutableIndex) owned++;
			int bonus = Math.Max(owned / BonusDivisor, BonusDivisor);
			foreach (var continent in map.Continents)
			{
				bool whole = continent.Value.Count > 0;
				foreach (string territory in continent.Value)
					if (owners[territory] == null || (int)owners[territory] != immutableIndex) whole = false;
				if (whole) bonus += continent.Key;
			}
			return bonus;
		}

		static void AddGameToUser(JObject user, string mapStateId)
		{
			AddUnique(user, "currentGames", mapStateId);
			SaveUser(user);
		}

		#region requestNewMap

		/// <summary>mapName, numberOfPlayers, userIds, playerColors, factions, playerNames, userShips →
		/// a new online game between those accounts (in the order sent; the first plays first), with
		/// the territories dealt. It goes on every player's game list; the others are invited.</summary>
		static JToken RequestNewMap(CloudRequest request)
		{
			JObject caller = request.RequireUser();
			string mapName = request.String("mapName");
			MapDefinition map = LoadMap(mapName);
			List<string> userIds = request.Strings("userIds");
			int count = request.Int("numberOfPlayers", userIds.Count);
			if (userIds.Count < MinimumPlayers)
				throw Fail("At least 2 players required to begin game!");
			if (userIds.Count != count)
				throw Fail("Every player of an online game needs an account");
			if (!userIds.Contains(request.UserId))
				throw Fail("You must be one of the players");
			List<int> colors = request.Ints("playerColors");
			List<int> factions = request.Ints("factions");
			List<string> ships = request.Strings("userShips");
			var players = new JArray();
			var users = new List<JObject>();
			for (int i = 0; i < userIds.Count; i++)
			{
				JObject user = userIds[i] == request.UserId ? caller : LoadUser(userIds[i]);
				if (user == null)
					throw Fail("Player not found");
				if (IndexOfPlayer(players, userIds[i]) >= 0)
					throw Fail("A player is in the game twice");
				users.Add(user);
				players.Add(PlayerEntry(user, i < colors.Count ? colors[i] : i, i < factions.Count ? factions[i] : 0,
					userIds[i] == request.UserId ? ships : null));
			}
			JObject mapState = NewMapState(mapName, map, players, request.UserId, false, null);
			ServerStore.Store("MapState", mapState);
			foreach (JObject user in users)
				AddGameToUser(user, (string)mapState["objectId"]);
			var invited = new List<string>(userIds);
			invited.Remove(request.UserId);
			Push(invited, caller["username"] + " has invited you to a game.", (string)mapState["objectId"]);
			return ParseServer.ObjectResult("MapState", mapState, caller);
		}

		#endregion

		#region joinGame and the lobby

		/// <summary>mapName, numberOfPlayers → joins the oldest open lobby request for that map and size, or
		/// opens one. A request that fills up becomes a game (players in the order they joined); the
		/// answer is then that MapState, otherwise the MapRequest.</summary>
		static JToken JoinGame(CloudRequest request)
		{
			JObject caller = request.RequireUser();
			string mapName = request.String("mapName");
			MapDefinition map = LoadMap(mapName);
			int count = request.Int("numberOfPlayers", MinimumPlayers);
			if (count < MinimumPlayers)
				throw Fail("At least 2 players required to begin game!");
			long now = UnixTime(TimeSpan.Zero);
			JObject open = null;
			foreach (JObject candidate in ServerStore.LoadAll("MapRequest"))
			{
				var users = candidate["users"] as JArray;
				if ((string)candidate["mapName"] != mapName || IntField(candidate, "numberOfPlayers") != count || users == null)
					continue;
				if ((candidate["matched"] != null && (bool)candidate["matched"]) || (long)candidate["expireTime"] <= now)
					continue;
				if (users.Count >= count || ParseServer.Contains(users, request.UserId))
					continue;
				if (open == null || string.CompareOrdinal((string)candidate["createdAt"], (string)open["createdAt"]) < 0)
					open = candidate;
			}
			if (open == null)
			{
				open = new JObject
				{
					["mapName"] = mapName,
					["numberOfPlayers"] = count,
					["users"] = new JArray(),
					["userNames"] = new JArray(),
					["wins"] = new JArray(),
					["losses"] = new JArray(),
					["forfeits"] = new JArray(),
					["expireTime"] = UnixTime(LobbyLife),
					["challengeMode"] = request.Bool("challengeMode"),
					["challengeLevel"] = request.Int("challengeLevel", 1),
					["matched"] = false,
				};
			}
			((JArray)open["users"]).Add(request.UserId);
			((JArray)open["userNames"]).Add(caller["username"]);
			((JArray)open["wins"]).Add(IntField(caller, "wins"));
			((JArray)open["losses"]).Add(IntField(caller, "losses"));
			((JArray)open["forfeits"]).Add(IntField(caller, "forfeits"));
			ServerStore.Store("MapRequest", open);
			string requestId = (string)open["objectId"];

			if (((JArray)open["users"]).Count < count)
			{
				AddUnique(caller, "mapRequests", requestId);
				SaveUser(caller);
				return ParseServer.ObjectResult("MapRequest", open, caller);
			}

			// Full: the request becomes a game. Each player keeps a preferred colour when it is free.
			var players = new JArray();
			var taken = new HashSet<int>();
			var userIds = new List<string>();
			foreach (JToken id in (JArray)open["users"])
			{
				JObject user = (string)id == request.UserId ? caller : LoadUser((string)id);
				if (user == null)
					throw Fail("Player not found");
				int color = user["preferredColor"] != null && user["preferredColor"].Type == JTokenType.Integer ? (int)user["preferredColor"] : -1;
				if (color < 0 || taken.Contains(color))
				{
					color = 0;
					while (taken.Contains(color)) color++;
				}
				taken.Add(color);
				players.Add(PlayerEntry(user, color, 0, null));
				userIds.Add((string)id);
			}
			JObject mapState = NewMapState(mapName, map, players, userIds[0], true, requestId);
			ServerStore.Store("MapState", mapState);
			foreach (string userId in userIds)
			{
				JObject user = userId == request.UserId ? caller : LoadUser(userId);
				RemoveAll(user, "mapRequests", requestId);
				AddGameToUser(user, (string)mapState["objectId"]);
			}
			open["matched"] = true;
			open["mapState"] = mapState["objectId"];
			ServerStore.Store("MapRequest", open);
			var others = new List<string>(userIds);
			others.Remove(request.UserId);
			Push(others, "Game found on " + mapName + ".", (string)mapState["objectId"]);
			return ParseServer.ObjectResult("MapState", mapState, caller);
		}

		/// <summary>mapRequestId [, removeRequest] → the caller leaves the lobby request; an emptied request,
		/// or one the caller asks to remove (it expired), is deleted for everyone. A request that already
		/// became a game only leaves the caller's list.</summary>
		static JToken LeaveMapRequest(CloudRequest request)
		{
			JObject caller = request.RequireUser();
			string requestId = request.String("mapRequestId");
			RemoveAll(caller, "mapRequests", requestId);
			SaveUser(caller);
			JObject mapRequest = ServerStore.Load("MapRequest", requestId);
			if (mapRequest == null)
				return null;
			if (mapRequest["matched"] != null && (bool)mapRequest["matched"])
				return null;
			var users = (JArray)mapRequest["users"];
			int index = -1;
			for (int i = 0; i < users.Count; i++)
				if ((string)users[i] == request.UserId) index = i;
			if (index >= 0)
				foreach (string list in new[] { "users", "userNames", "wins", "losses", "forfeits" })
					if (mapRequest[list] is JArray && ((JArray)mapRequest[list]).Count > index)
						((JArray)mapRequest[list]).RemoveAt(index);
			if (users.Count == 0 || request.Bool("removeRequest"))
			{
				foreach (JToken other in users)
				{
					JObject user = LoadUser((string)other);
					if (user == null) continue;
					RemoveAll(user, "mapRequests", requestId);
					SaveUser(user);
				}
				ServerStore.Remove("MapRequest", requestId);
				return null;
			}
			ServerStore.Store("MapRequest", mapRequest);
			return null;
		}

		#endregion

		#region turns

		/// <summary>The game's dice: GameManager.nextRandom's generator, seeded by the turn's actionId.</summary>
		sealed class Dice
		{
			long actionId;
			long seed;

			public void Use(long id)
			{
				if (id != actionId)
				{
					actionId = id;
					seed = 0;
				}
			}

			public int Next(int min, int max)
			{
				if (seed == 0)
					seed = actionId;
				seed = (seed * 9301L + 49297L) % 233280L;
				float floatSeed = (float)seed / 233280f;
				return (int)((float)min + floatSeed * ((float)max - (float)min));
			}
		}

		/// <summary>mapStateId, actionQueue (the turn's actions as JSON), userShips → the game after the
		/// caller's turn: every action applied to the stored map (battles rolled with the game's seeded
		/// dice, so they come out as they did on the player's device), a card for a turn with a
		/// conquest, beaten players out (their losses counted, and the winner's win), the actions kept for the next players to
		/// replay, and the turn given to the next player. Refused when it is not the caller's turn.</summary>
		static JToken SubmitTurn(CloudRequest request)
		{
			JObject caller = request.RequireUser();
			string mapStateId = request.String("mapStateId");
			JObject mapState = ServerStore.Load("MapState", mapStateId);
			if (mapState == null)
				throw Fail("Game not found");
			JArray actions;
			try { actions = JArray.Parse(request.String("actionQueue") ?? "[]"); }
			catch (Exception) { throw Fail("The turn could not be read"); }
			var players = (JArray)mapState["players"];
			var immutable = (JArray)mapState["immutablePlayers"];
			int position = IndexOfPlayer(players, request.UserId);
			bool leaving = false;
			foreach (JToken action in actions)
			{
				string type = (string)action["actionType"];
				if (type == "playerDefeat" || type == "playerVictory") leaving = true;
			}
			bool over = mapState["gameOver"] != null && (bool)mapState["gameOver"];
			if (over || position < 0 || IntField(mapState, "playersTurn") != position)
			{
				// A player who is out, or a game already over, only takes the game off the caller's list.
				if (!leaving && !IsPlayerOf(mapState, request.UserId))
					throw Fail("You are not a player of this game");
				if (!leaving)
					throw Fail(over ? "This game is over" : "It is not your turn");
				if (position >= 0 && !over)
				{
					RemovePlayer(mapState, position);
					if (players.Count < MinimumPlayers)
						EndGame(mapState);
				}
				ServerStore.Store("MapState", mapState);
				RemoveGameFromUser(request.UserId, mapStateId);
				return ParseServer.ObjectResult("MapState", mapState, caller);
			}
			if ((long)mapState["expireTime"] < UnixTime(TimeSpan.Zero))
				throw Fail("This game has expired");

			MapDefinition map = LoadMap((string)mapState["mapName"]);
			int me = IndexOfPlayer(immutable, request.UserId);
			List<string> ships = request.Strings("userShips");
			if (ships.Count > 0)
			{
				var shipArray = new JArray();
				foreach (string ship in ships) shipArray.Add(ship);
				players[position]["userShips"] = shipArray;
				immutable[me]["userShips"] = shipArray.DeepClone();
			}

			Dice dice;
			bool conquered = ApplyTurn(mapState, actions, me, request.UserId, out dice);

			// The turn's actions are kept for the players who have to replay them.
			var previous = (JArray)mapState["previousActions"];
			previous.Add(new JObject { [position.ToString()] = actions.DeepClone() });

			// Players left without a territory are out; their cards pass to the caller.
			var owners = (JObject)mapState["territoryToOwnerMap"];
			var cards = (JObject)mapState["reinforcementCards"];
			for (int i = players.Count - 1; i >= 0; i--)
			{
				string userId = (string)players[i]["objectId"];
				if (userId == request.UserId || OwnsTerritory(owners, IndexOfPlayer(immutable, userId)))
					continue;
				if (cards[userId] is JArray)
					foreach (JToken card in (JArray)cards[userId]) ArrayField(cards, request.UserId).Add(card);
				cards[userId] = new JArray();
				RemovePlayer(mapState, i);
				if (i < position) position--;
				CountResult(mapState, userId, "losses");
				Push(new[] { userId }, "You have been defeated on " + mapState["mapName"] + ".", mapStateId);
			}

			bool victory = false;
			bool defeat = false;
			foreach (JToken action in actions)
			{
				if ((string)action["actionType"] == "playerVictory") victory = true;
				if ((string)action["actionType"] == "playerDefeat") defeat = true;
			}
			if (conquered && !defeat)
				ArrayField(cards, request.UserId).Add(dice.Next(0, 3));
			if (defeat)
			{
				RemovePlayer(mapState, position);
				RemoveGameFromUser(request.UserId, mapStateId);
				position--;
			}
			if (victory || players.Count < MinimumPlayers)
			{
				// The one player left has won, counted here as the beaten players' losses are.
				if (players.Count == 1)
					CountResult(mapState, (string)players[0]["objectId"], "wins");
				EndGame(mapState);
			}
			else
			{
				int next = position + 1;
				if (next >= players.Count)
				{
					next = 0;
					mapState["round"] = IntField(mapState, "round") + 1;
				}
				StartTurn(mapState, map, next);
				TrimPreviousActions(mapState, next);
			}
			ServerStore.Store("MapState", mapState);
			return ParseServer.ObjectResult("MapState", mapState, caller);
		}

		/// <summary>The game is over: the last player left is the winner, and the game leaves every
		/// player's game list (the results are already counted).</summary>
		static void EndGame(JObject mapState)
		{
			var players = (JArray)mapState["players"];
			mapState["gameOver"] = true;
			if (players.Count == 1)
				mapState["winner"] = players[0]["objectId"];
			mapState["playersTurn"] = 0;
			RemoveGameFromUsers(mapState);
		}

		/// <summary>Hands the turn to players[next] with a fresh dice seed and expiry, and tells that player.</summary>
		static void StartTurn(JObject mapState, MapDefinition map, int next)
		{
			var players = (JArray)mapState["players"];
			string userId = (string)players[next]["objectId"];
			mapState["playersTurn"] = next;
			mapState["currentGameMode"] = "placement";
			mapState["placeableArmies"] = PlacementBonus(mapState, map, IndexOfPlayer((JArray)mapState["immutablePlayers"], userId));
			mapState["actionId"] = NewActionId();
			mapState["expireTime"] = UnixTime(GameLife);
			mapState["userPowerCardThisTurn"] = false;
			mapState["awardCard"] = false;
			Push(new[] { userId }, "Your turn on " + mapState["mapName"] + ".", (string)mapState["objectId"]);
		}

		/// <summary>Keeps only the turns played since players[next] last played: the ones that player
		/// has to replay.</summary>
		static void TrimPreviousActions(JObject mapState, int next)
		{
			var previous = (JArray)mapState["previousActions"];
			int last = -1;
			for (int i = 0; i < previous.Count; i++)
				if (previous[i] is JObject && ((JObject)previous[i])[next.ToString()] != null) last = i;
			for (int i = 0; i <= last; i++)
				previous.RemoveAt(0);
		}

		/// <summary>Takes players[index] out of the turn order. The keys of the kept turns follow the new
		/// positions; the removed player's own turns are kept under -1.</summary>
		static void RemovePlayer(JObject mapState, int index)
		{
			var players = (JArray)mapState["players"];
			players.RemoveAt(index);
			int turn = IntField(mapState, "playersTurn");
			if (turn > index) mapState["playersTurn"] = turn - 1;
			else if (turn >= players.Count) mapState["playersTurn"] = 0;
			var previous = (JArray)mapState["previousActions"];
			for (int i = 0; i < previous.Count; i++)
			{
				var entry = previous[i] as JObject;
				if (entry == null) continue;
				var renumbered = new JObject();
				foreach (var property in entry.Properties())
				{
					int key;
					if (!int.TryParse(property.Name, out key)) continue;
					int moved = key == index ? -1 : key > index ? key - 1 : key;
					renumbered[moved.ToString()] = property.Value;
				}
				previous[i] = renumbered;
			}
		}

		/// <summary>Adds one to the user's wins, losses or forfeits; only after the first round, as the client
		/// counts them.</summary>
		static void CountResult(JObject mapState, string userId, string field)
		{
			JObject user = LoadUser(userId);
			if (user == null || IntField(mapState, "round") < 1)
				return;
			user[field] = IntField(user, field) + 1;
			SaveUser(user);
		}

		static bool OwnsTerritory(JObject owners, int immutableIndex)
		{
			foreach (var pair in owners.Properties())
				if ((int)pair.Value == immutableIndex)
					return true;
			return false;
		}

		/// <summary>Plays the turn's actions on the stored map, as GameManager plays them on the device.
		/// Answers whether a territory was conquered, and the dice as the battles left them (the card
		/// drawn at the end of the turn comes from the same sequence).</summary>
		static bool ApplyTurn(JObject mapState, JArray actions, int me, string userId, out Dice dice)
		{
			var owners = (JObject)mapState["territoryToOwnerMap"];
			var armies = (JObject)mapState["territoryArmyMap"];
			var cards = (JObject)mapState["reinforcementCards"];
			dice = new Dice();
			dice.Use(mapState["actionId"] == null ? 0 : (long)mapState["actionId"]);
			bool conquered = false;
			string lastTerritory = null;
			foreach (JToken action in actions)
			{
				string type = (string)action["actionType"];
				string origin = (string)action["originTerritory"];
				string destination = (string)action["destination"];
				int quantity = action["quantity"] == null ? 0 : (int)action["quantity"];
				bool hasOrigin = origin != null && owners[origin] != null;
				bool hasDestination = destination != null && owners[destination] != null;
				switch (type)
				{
					case "placement":
						if (hasDestination)
						{
							armies[destination] = (int)armies[destination] + quantity;
							lastTerritory = destination;
						}
						break;
					case "reinforce":
					case "reinforce_card":
					case "reinfore_card":
						if (hasOrigin && hasDestination)
						{
							armies[origin] = (int)armies[origin] - quantity;
							armies[destination] = (int)armies[destination] + quantity;
							lastTerritory = destination;
						}
						if (type != "reinforce")
							((JArray)mapState["usedPowerCards"]).Add(new JObject { ["cardType"] = type, ["player"] = me });
						break;
					case "attack":
						if (hasOrigin && hasDestination)
						{
							if (action["actionId"] != null)
								dice.Use((long)action["actionId"]);
							if (Battle(owners, armies, origin, destination, quantity, dice))
								conquered = true;
							lastTerritory = destination;
						}
						break;
					case "nuke_card":
						if (hasDestination)
						{
							armies[destination] = MinimumArmies;
							owners[destination] = -1;
						}
						((JArray)mapState["usedPowerCards"]).Add(new JObject { ["cardType"] = type, ["player"] = me });
						break;
					case "tradeCards":
						if (action["cards"] is JArray && cards[userId] is JArray)
						{
							var hand = (JArray)cards[userId];
							foreach (JToken card in (JArray)action["cards"])
								for (int i = 0; i < hand.Count; i++)
									if ((int)hand[i] == (int)card) { hand.RemoveAt(i); break; }
						}
						break;
					case "ignorePlayer":
					case "unIgnorePlayer":
						var ignored = mapState["ignoredPlayers"] as JObject;
						if (ignored == null)
						{
							ignored = new JObject();
							mapState["ignoredPlayers"] = ignored;
						}
						if (type == "ignorePlayer") AddUnique(ignored, userId, origin);
						else RemoveAll(ignored, userId, origin);
						break;
				}
			}
			if (lastTerritory != null && mapState["lastActionedTerritory"] is JArray && me < ((JArray)mapState["lastActionedTerritory"]).Count)
				mapState["lastActionedTerritory"][me] = lastTerritory;
			return conquered;
		}

		/// <summary>GameManager.territoryBattle's dice battle: up to 3 attacking dice against up to 2,
		/// highest against highest, ties to the defender, until the attack is spent or the territory
		/// falls; the survivors move in. Answers whether the territory was taken.</summary>
		static bool Battle(JObject owners, JObject armies, string origin, string destination, int quantity, Dice dice)
		{
			int attackers = (int)armies[origin];
			int defenders = (int)armies[destination];
			int remaining = quantity;
			bool taken = false;
			if (attackers > MinimumArmies)
			{
				if (defenders >= MinimumArmies)
				{
					var attackRolls = new List<int>();
					var defendRolls = new List<int>();
					while (defenders > 0)
					{
						int attackDice = remaining > 3 ? 3 : remaining;
						int defendDice = defenders > 2 ? 2 : defenders;
						attackRolls.Clear();
						for (int i = 0; i < attackDice; i++) attackRolls.Add(dice.Next(1, 7));
						attackRolls.Sort();
						attackRolls.Reverse();
						defendRolls.Clear();
						for (int i = 0; i < defendDice; i++) defendRolls.Add(dice.Next(1, 7));
						defendRolls.Sort();
						defendRolls.Reverse();
						for (int i = 0; i < Math.Min(attackRolls.Count, defendRolls.Count); i++)
						{
							if (attackRolls[i] > defendRolls[i])
								defenders--;
							else
							{
								attackers--;
								remaining--;
							}
						}
						if (attackers <= MinimumArmies)
							break;
						if (defenders < MinimumArmies)
						{
							taken = true;
							defenders = remaining;
							attackers -= remaining;
							break;
						}
						if (remaining < 1)
							break;
					}
				}
				else
					taken = true;
			}
			armies[origin] = attackers;
			armies[destination] = defenders;
			if (taken)
				owners[destination] = owners[origin];
			return taken;
		}

		#endregion

		#region forfeit

		/// <summary>mapStateId → the caller leaves the game: out of the turn order, territories to neutral,
		/// cards dropped, the game off the caller's list. If it was the caller's turn the next player
		/// plays. After the first round the forfeit is counted. When one player is left after the first round, that player wins (counted here,
		/// as no victory is played out) and the game is over, and expired; a declined invitation just ends it.</summary>
		static JToken PlayerForfeit(CloudRequest request)
		{
			JObject caller = request.RequireUser();
			string mapStateId = request.String("mapStateId");
			RemoveGameFromUser(request.UserId, mapStateId);
			JObject mapState = ServerStore.Load("MapState", mapStateId);
			if (mapState == null)
				return null;
			var players = (JArray)mapState["players"];
			int position = IndexOfPlayer(players, request.UserId);
			bool over = mapState["gameOver"] != null && (bool)mapState["gameOver"];
			if (position < 0 || over)
				return null;
			CountResult(mapState, request.UserId, "forfeits");
			int me = IndexOfPlayer((JArray)mapState["immutablePlayers"], request.UserId);
			var owners = (JObject)mapState["territoryToOwnerMap"];
			foreach (var pair in owners.Properties())
				if ((int)pair.Value == me) pair.Value = -1;
			((JObject)mapState["reinforcementCards"])[request.UserId] = new JArray();
			bool wasTurn = IntField(mapState, "playersTurn") == position;
			RemovePlayer(mapState, position);
			if (players.Count < MinimumPlayers)
			{
				if (players.Count == 1)
				{
					string winnerId = (string)players[0]["objectId"];
					CountResult(mapState, winnerId, "wins");
					Push(new[] { winnerId }, caller["username"] + " left the game on " + mapState["mapName"] + ".", mapStateId);
				}
				EndGame(mapState);
				// No one plays it again: it expires now, so a device that fetches it for the push drops it (isExpired).
				mapState["expireTime"] = UnixTime(TimeSpan.Zero);
			}
			else if (wasTurn)
			{
				int next = position >= players.Count ? 0 : position;
				if (position >= players.Count)
					mapState["round"] = IntField(mapState, "round") + 1;
				StartTurn(mapState, LoadMap((string)mapState["mapName"]), next);
				TrimPreviousActions(mapState, next);
			}
			ServerStore.Store("MapState", mapState);
			return null;
		}

		#endregion
	}
}
