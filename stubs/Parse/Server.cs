// Stands in for the game's Parse server: accounts, sessions, saves with the server's field rules, queries, config.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>
	/// What the real backend did for the client, done in process over ServerStore. Users are "_User"
	/// records (password kept as a hash), sessions "_Session" records named by their token. The
	/// server owns balances, inventory, friends and game lists: a client save cannot change those
	/// fields, only the cloud functions can.
	/// </summary>
	internal static class ParseServer
	{
		/// <summary>Credits a new account starts with on the server, the same as the game's first-install grant.</summary>
		internal const int StartingCredits = 50;

		static readonly HashSet<string> serverOwnedUserFields = new HashSet<string>
		{
			"credits", "inventory", "payer", "friendData", "currentGames", "mapRequests", "campaignIndex",
			"deviceIds", "facebookId", "facebookName", "recievedRatingReward", "lastExchange", "authData", "passwordHash",
		};

		public static void Initialize(string applicationId, string serverUrl)
		{
			UnityEngine.Debug.Log("Parse initialised (" + applicationId + ", " + serverUrl + "): server stand-in at " + ServerStore.Root);
		}

		#region users and sessions

		public static JObject SignUp(string username, string password, JObject payload)
		{
			if (string.IsNullOrEmpty(username))
				throw new ParseException(ParseException.ErrorCode.UsernameMissing, "Cannot sign up user with an empty name.");
			if (string.IsNullOrEmpty(password))
				throw new ParseException(ParseException.ErrorCode.PasswordMissing, "Cannot sign up user with an empty password.");
			return ServerStore.Locked(() =>
			{
				if (FindUserByName(username, null) != null)
					throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
				var user = new JObject();
				ApplyClientChanges("_User", user, payload);
				user["username"] = username;
				user["passwordHash"] = Hash(password);
				NewUserDefaults(user);
				ServerStore.Store("_User", user);
				// Here sign up answers with the whole user record plus its session token, while
				// Parse Server's sign-up reply carries only objectId, createdAt and sessionToken.
				return WithSession(user);
			});
		}

		public static JObject LogIn(string username, string password)
		{
			return ServerStore.Locked(() =>
			{
				foreach (JObject user in ServerStore.LoadAll("_User"))
					if ((string)user["username"] == username && (string)user["passwordHash"] == Hash(password ?? string.Empty))
						return WithSession(user);
				throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
			});
		}

		public static void LogOut(string sessionToken)
		{
			ServerStore.Locked(() =>
			{
				if (ServerStore.Load("_Session", sessionToken) != null)
					ServerStore.Remove("_Session", sessionToken);
			});
		}

		/// <summary>Signs in the account linked to this Facebook id, making one when there is none. The token
		/// is taken as given.</summary>
		public static JObject FacebookLogIn(string facebookId, string accessToken, DateTime expiration)
		{
			if (string.IsNullOrEmpty(facebookId))
				throw new ParseException(ParseException.ErrorCode.OtherCause, "A Facebook id is needed.");
			return ServerStore.Locked(() =>
			{
				JObject user = FindUserByFacebookId(facebookId);
				if (user == null)
				{
					user = new JObject();
					string name;
					do name = ServerStore.NewId(20); while (FindUserByName(name, null) != null);
					user["username"] = name;
					NewUserDefaults(user);
				}
				user["authData"] = new JObject { ["facebook"] = FacebookAuth(facebookId, accessToken, expiration) };
				user["facebookId"] = facebookId;
				ServerStore.Store("_User", user);
				return WithSession(user);
			});
		}

		public static JObject FacebookLink(string userId, string facebookId, string accessToken, DateTime expiration, string sessionToken)
		{
			return ServerStore.Locked(() =>
			{
				JObject viewer = RequireUser(sessionToken);
				if ((string)viewer["objectId"] != userId)
					throw new ParseException(ParseException.ErrorCode.OperationForbidden, "Cannot modify user " + userId + ".");
				JObject other = FindUserByFacebookId(facebookId);
				if (other != null && (string)other["objectId"] != userId)
					throw new ParseException(ParseException.ErrorCode.AccountAlreadyLinked, "This facebook account is already linked to another user.");
				var authData = viewer["authData"] as JObject ?? new JObject();
				authData["facebook"] = FacebookAuth(facebookId, accessToken, expiration);
				viewer["authData"] = authData;
				viewer["facebookId"] = facebookId;
				ServerStore.Store("_User", viewer);
				return ToWire("_User", viewer, viewer);
			});
		}

		static JObject FacebookAuth(string facebookId, string accessToken, DateTime expiration)
		{
			return new JObject { ["id"] = facebookId, ["access_token"] = accessToken, ["expiration_date"] = ParseCoder.FormatDate(expiration) };
		}

		static void NewUserDefaults(JObject user)
		{
			user["credits"] = StartingCredits;
			user["inventory"] = new JArray();
			user["wins"] = 0;
			user["losses"] = 0;
			user["forfeits"] = 0;
			// A new account has no games yet: empty lists, which the game reads as "a new user with no saves".
			user["currentGames"] = new JArray();
			user["mapRequests"] = new JArray();
		}

		static JObject WithSession(JObject user)
		{
			string token = "r" + ServerStore.NewId(32);
			ServerStore.Store("_Session", new JObject { ["objectId"] = token, ["user"] = user["objectId"] });
			JObject wire = ToWire("_User", user, user);
			wire["sessionToken"] = token;
			return wire;
		}

		/// <summary>The user of a session; null without a token, an error for an unknown one.</summary>
		public static JObject UserForSession(string sessionToken)
		{
			if (string.IsNullOrEmpty(sessionToken))
				return null;
			JObject session = ServerStore.Load("_Session", sessionToken);
			JObject user = session == null ? null : ServerStore.Load("_User", (string)session["user"]);
			if (user == null)
				throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token");
			return user;
		}

		public static JObject RequireUser(string sessionToken)
		{
			JObject user = UserForSession(sessionToken);
			if (user == null)
				throw new ParseException(ParseException.ErrorCode.SessionMissing, "A user must be logged in.");
			return user;
		}

		public static JObject FindUserByName(string username, string exceptId)
		{
			foreach (JObject user in ServerStore.LoadAll("_User"))
				if (string.Equals((string)user["username"], username, StringComparison.OrdinalIgnoreCase) && (string)user["objectId"] != exceptId)
					return user;
			return null;
		}

		public static JObject FindUserByFacebookId(string facebookId)
		{
			if (string.IsNullOrEmpty(facebookId))
				return null;
			foreach (JObject user in ServerStore.LoadAll("_User"))
				if ((string)user["facebookId"] == facebookId || (string)user.SelectToken("authData.facebook.id") == facebookId)
					return user;
			return null;
		}

		static string Hash(string password)
		{
			// The password is stored as a SHA-256 hex string here, while Parse Server stores a
			// bcrypt hash.
			using (var sha = SHA256.Create())
				return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
		}

		#endregion

		#region objects

		public static JObject Save(string className, string objectId, JObject changes, string sessionToken)
		{
			return ServerStore.Locked(() =>
			{
				JObject viewer = UserForSession(sessionToken);
				JObject record;
				if (objectId == null)
				{
					if (className == "_User")
						throw new ParseException(ParseException.ErrorCode.SessionMissing, "A new user is made with sign up.");
					record = new JObject();
				}
				else
				{
					record = ServerStore.Load(className, objectId);
					if (record == null)
						throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
					if (className == "_User" && (viewer == null || (string)viewer["objectId"] != objectId))
						throw new ParseException(ParseException.ErrorCode.OperationForbidden, "Cannot modify user " + objectId + ".");
				}
				ApplyClientChanges(className, record, changes);
				ServerStore.Store(className, record);
				return ToWire(className, record, viewer);
			});
		}

		/// <summary>
		/// No ACL is read in this stub: any caller, with or without a session, can load any record,
		/// and Save can change any record of a class other than _User. Parse Server checks each
		/// object's ACL and class permissions.
		/// </summary>
		public static JObject Fetch(string className, string objectId, string sessionToken)
		{
			return ServerStore.Locked(() =>
			{
				JObject viewer = UserForSession(sessionToken);
				JObject record = ServerStore.Load(className, objectId);
				if (record == null)
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
				return ToWire(className, record, viewer);
			});
		}

		public static List<JObject> Find(string className, Func<JObject, bool> matches, string sessionToken)
		{
			return ServerStore.Locked(() =>
			{
				JObject viewer = UserForSession(sessionToken);
				var found = new List<JObject>();
				// Every matching record comes back, while Parse Server returns at most 100 results
				// unless the query sets a limit.
				foreach (JObject record in ServerStore.LoadAll(className))
				{
					JObject wire = ToWire(className, record, viewer);
					if (matches(wire))
						found.Add(wire);
				}
				return found;
			});
		}

		/// <summary>A game is deleted by one of its players; it leaves every player's game list too.</summary>
		public static void Delete(string className, string objectId, string sessionToken)
		{
			ServerStore.Locked(() =>
			{
				JObject viewer = UserForSession(sessionToken);
				JObject record = ServerStore.Load(className, objectId);
				if (record == null)
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
				string viewerId = viewer == null ? null : (string)viewer["objectId"];
				if (className == "_User" && viewerId != objectId)
					throw new ParseException(ParseException.ErrorCode.OperationForbidden, "Cannot delete user " + objectId + ".");
				if (className == "MapState")
				{
					if (!CloudFunctions.IsPlayerOf(record, viewerId))
						throw new ParseException(ParseException.ErrorCode.OperationForbidden, "Only a player of the game can delete it.");
					CloudFunctions.RemoveGameFromUsers(record);
				}
				ServerStore.Remove(className, objectId);
			});
		}

		/// <summary>Applies a client's field changes (plain values or __op operations). On users the
		/// server-owned fields are left alone, the password is hashed and the name must stay unique.</summary>
		static void ApplyClientChanges(string className, JObject record, JObject changes)
		{
			foreach (var property in changes.Properties())
			{
				string key = property.Name;
				if (key == "objectId" || key == "createdAt" || key == "updatedAt" || key == "className" || key == "sessionToken")
					continue;
				if (className == "_User")
				{
					if (serverOwnedUserFields.Contains(key))
						continue;
					if (key == "password")
					{
						record["passwordHash"] = Hash((string)property.Value ?? string.Empty);
						continue;
					}
					if (key == "username")
					{
						string name = (string)property.Value;
						if (string.IsNullOrEmpty(name))
							throw new ParseException(ParseException.ErrorCode.UsernameMissing, "A user needs a user name.");
						if (FindUserByName(name, (string)record["objectId"]) != null)
							throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
					}
				}
				ApplyOperation(record, key, property.Value);
			}
		}

		public static void ApplyOperation(JObject record, string key, JToken change)
		{
			var op = change as JObject;
			string kind = op == null ? null : (string)op["__op"];
			if (kind == null)
			{
				record[key] = change.DeepClone();
				return;
			}
			switch (kind)
			{
				case "Delete":
					record.Remove(key);
					break;
				case "Increment":
					record[key] = AddNumbers(record[key], op["amount"]);
					break;
				case "Add":
				case "AddUnique":
				case "Remove":
					var list = record[key] as JArray ?? new JArray();
					foreach (JToken item in (JArray)op["objects"])
					{
						if (kind == "Remove")
						{
							for (int i = list.Count - 1; i >= 0; i--)
								if (JToken.DeepEquals(list[i], item)) list.RemoveAt(i);
						}
						else if (kind == "Add" || !Contains(list, item))
							list.Add(item.DeepClone());
					}
					record[key] = list;
					break;
				default:
					// AddRelation, RemoveRelation and Batch, which Parse Server accepts, fail here
					// as unknown operations.
					throw new ParseException(ParseException.ErrorCode.InvalidKeyName, "Unknown operation " + kind);
			}
		}

		public static JToken AddNumbers(JToken current, JToken amount)
		{
			if (current == null || current.Type == JTokenType.Null)
				return amount.DeepClone();
			if (current.Type == JTokenType.Integer && amount.Type == JTokenType.Integer)
				return new JValue((long)current + (long)amount);
			return new JValue((double)current + (double)amount);
		}

		public static bool Contains(JArray list, JToken item)
		{
			foreach (JToken existing in list)
				if (JToken.DeepEquals(existing, item))
					return true;
			return false;
		}

		/// <summary>The object as the client receives it: the password hash never, a user's
		/// Facebook link and devices only to that user.</summary>
		public static JObject ToWire(string className, JObject record, JObject viewer)
		{
			var wire = (JObject)record.DeepClone();
			wire["className"] = className;
			if (className == "_User")
			{
				wire.Remove("passwordHash");
				bool self = viewer != null && (string)viewer["objectId"] == (string)record["objectId"];
				if (!self)
				{
					wire.Remove("authData");
					wire.Remove("deviceIds");
					wire.Remove("pushIds");
					wire.Remove("email");
				}
			}
			return wire;
		}

		/// <summary>A whole object as a cloud function answers it.</summary>
		public static JObject ObjectResult(string className, JObject record, JObject viewer)
		{
			JObject wire = ToWire(className, record, viewer);
			wire["__type"] = "Object";
			return wire;
		}

		#endregion

		#region config, functions, analytics

		/// <summary>The remote config: SERVER_DATA/config.json when present, else the file shipped beside the
		/// program (Parse/config.json).</summary>
		public static JObject GetConfig()
		{
			return ServerStore.Locked(() => ReadServerFile("config.json") ?? new JObject());
		}

		/// <summary>A server data file: SERVER_DATA's own copy first, else the one shipped in Parse/.</summary>
		public static JObject ReadServerFile(string name)
		{
			string own = Path.Combine(ServerStore.Root, name);
			if (File.Exists(own))
				return JObject.Parse(File.ReadAllText(own));
			string shipped = Path.Combine(AppContext.BaseDirectory, "Parse", name);
			if (File.Exists(shipped))
				return JObject.Parse(File.ReadAllText(shipped));
			return null;
		}

		public static JToken CallFunction(string name, JObject parameters, string sessionToken)
		{
			return ServerStore.Locked(() =>
			{
				var request = new CloudRequest(parameters, UserForSession(sessionToken));
				return CloudFunctions.Run(name, request) ?? JValue.CreateNull();
			});
		}

		public static void TrackEvent(string name, string sessionToken)
		{
			ServerStore.Locked(() =>
			{
				JObject user = UserForSession(sessionToken);
				// Here each event is kept as an _Analytics record, while Parse Server's default
				// analytics adapter stores nothing.
				ServerStore.Store("_Analytics", new JObject { ["event"] = name, ["user"] = user == null ? null : user["objectId"] });
			});
		}

		#endregion
	}
}
