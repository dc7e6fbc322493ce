// Stands in for the game's Parse cloud code: the function table, request helpers and the account and friend functions.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>One call of a cloud function: its parameters and the calling user (null when signed out).</summary>
	internal sealed class CloudRequest
	{
		public readonly JObject Params;
		public readonly JObject User;

		public CloudRequest(JObject parameters, JObject user)
		{
			Params = parameters ?? new JObject();
			User = user;
		}

		public JObject RequireUser()
		{
			if (User == null)
				throw CloudFunctions.Fail("A user must be logged in.");
			return User;
		}

		public string UserId { get { return User == null ? null : (string)User["objectId"]; } }

		public bool Has(string key)
		{
			JToken value = Params[key];
			return value != null && value.Type != JTokenType.Null;
		}

		public string String(string key)
		{
			return Has(key) ? (string)Params[key] : null;
		}

		public int Int(string key, int fallback)
		{
			if (!Has(key))
				return fallback;
			JToken value = Params[key];
			if (value.Type != JTokenType.Integer && value.Type != JTokenType.Float)
				throw CloudFunctions.Fail(key + " must be a number.");
			return (int)Math.Round((double)value);
		}

		public bool Bool(string key)
		{
			return Has(key) && Params[key].Type == JTokenType.Boolean && (bool)Params[key];
		}

		public List<string> Strings(string key)
		{
			var list = new List<string>();
			if (Has(key) && Params[key] is JArray)
				foreach (JToken item in (JArray)Params[key])
					list.Add(item.Type == JTokenType.Null ? null : (string)item);
			return list;
		}

		public List<int> Ints(string key)
		{
			var list = new List<int>();
			if (Has(key) && Params[key] is JArray)
				foreach (JToken item in (JArray)Params[key])
					list.Add((int)item);
			return list;
		}
	}

	/// <summary>
	/// Each function the game calls, worked out from how the game uses its parameters and answer.
	/// Failures are ParseExceptions with code ScriptFailed and a message the game may show.
	/// </summary>
	internal static partial class CloudFunctions
	{
		static readonly Dictionary<string, Func<CloudRequest, JToken>> functions = new Dictionary<string, Func<CloudRequest, JToken>>
		{
			// accounts and friends (this file)
			{ "checkDeviceIdInUse", CheckDeviceIdInUse },
			{ "checkUserNameAvailable", CheckUserNameAvailable },
			{ "setDeviceId", SetDeviceId },
			{ "addPushId", AddPushId },
			{ "setUserCampaignIndex", SetUserCampaignIndex },
			{ "resetUserRecord", ResetUserRecord },
			{ "submitRating", SubmitRating },
			{ "updateUserFbInfo", UpdateUserFbInfo },
			{ "updateFriendData", UpdateFriendData },
			{ "addFriend", AddFriend },
			{ "userExistsWithFbId", UserExistsWithFbId },
			// balances and inventory (CloudMarket.cs)
			{ "addCredits", AddCredits },
			{ "buyItem", BuyItem },
			{ "consumeItem", ConsumeItem },
			{ "exchangeResources", ExchangeResources },
			// online games (CloudGames.cs)
			{ "requestNewMap", RequestNewMap },
			{ "submitTurn", SubmitTurn },
			{ "joinGame", JoinGame },
			{ "leaveMapRequest", LeaveMapRequest },
			{ "playerForfeit", PlayerForfeit },
		};

		public static JToken Run(string name, CloudRequest request)
		{
			Func<CloudRequest, JToken> function;
			if (name == null || !functions.TryGetValue(name, out function))
				throw Fail("Invalid function: \"" + name + "\"");
			return function(request);
		}

		public static ParseException Fail(string message)
		{
			return new ParseException(ParseException.ErrorCode.ScriptFailed, message);
		}

		static JObject LoadUser(string objectId)
		{
			return string.IsNullOrEmpty(objectId) ? null : ServerStore.Load("_User", objectId);
		}

		static void SaveUser(JObject user)
		{
			ServerStore.Store("_User", user);
		}

		static JArray ArrayField(JObject record, string key)
		{
			var array = record[key] as JArray;
			if (array == null)
			{
				array = new JArray();
				record[key] = array;
			}
			return array;
		}

		static void AddUnique(JObject record, string key, JToken value)
		{
			JArray array = ArrayField(record, key);
			if (!ParseServer.Contains(array, value))
				array.Add(value);
		}

		static void RemoveAll(JObject record, string key, JToken value)
		{
			var array = record[key] as JArray;
			if (array == null)
				return;
			for (int i = array.Count - 1; i >= 0; i--)
				if (JToken.DeepEquals(array[i], value)) array.RemoveAt(i);
		}

		static int IntField(JObject record, string key)
		{
			JToken value = record[key];
			if (value == null || (value.Type != JTokenType.Integer && value.Type != JTokenType.Float))
				return 0;
			return (int)Math.Round((double)value);
		}

		#region accounts

		/// <summary>deviceId → the name of the account this device was set on, or "".</summary>
		static JToken CheckDeviceIdInUse(CloudRequest request)
		{
			string deviceId = request.String("deviceId");
			if (string.IsNullOrEmpty(deviceId))
				return string.Empty;
			foreach (JObject user in ServerStore.LoadAll("_User"))
				if (user["deviceIds"] is JArray && ParseServer.Contains((JArray)user["deviceIds"], deviceId))
					return (string)user["username"];
			return string.Empty;
		}

		/// <summary>potentialName, saveIfAvailable → the name when no other account has it (any case), after
		/// renaming the caller to it when asked; "User name taken" otherwise.</summary>
		static JToken CheckUserNameAvailable(CloudRequest request)
		{
			string name = (request.String("potentialName") ?? string.Empty).Trim();
			if (name.Length == 0)
				throw Fail("User name required");
			if (ParseServer.FindUserByName(name, request.UserId) != null)
				throw Fail("User name taken");
			if (request.Bool("saveIfAvailable"))
			{
				JObject user = request.RequireUser();
				user["username"] = name;
				SaveUser(user);
			}
			return name;
		}

		/// <summary>deviceId → kept on the caller's account (and taken off any other), so checkDeviceIdInUse finds it.</summary>
		static JToken SetDeviceId(CloudRequest request)
		{
			JObject user = request.RequireUser();
			string deviceId = request.String("deviceId");
			if (string.IsNullOrEmpty(deviceId))
				throw Fail("deviceId required");
			foreach (JObject other in ServerStore.LoadAll("_User"))
			{
				if ((string)other["objectId"] == request.UserId || !(other["deviceIds"] is JArray) || !ParseServer.Contains((JArray)other["deviceIds"], deviceId))
					continue;
				RemoveAll(other, "deviceIds", deviceId);
				SaveUser(other);
			}
			AddUnique(user, "deviceIds", deviceId);
			SaveUser(user);
			return null;
		}

		/// <summary>pushId → added once to the caller's pushIds (an empty id is ignored).</summary>
		static JToken AddPushId(CloudRequest request)
		{
			JObject user = request.RequireUser();
			string pushId = request.String("pushId");
			if (!string.IsNullOrEmpty(pushId))
			{
				AddUnique(user, "pushIds", pushId);
				SaveUser(user);
			}
			return null;
		}

		/// <summary>campaignIndex → the caller's campaign progress, which never goes back.</summary>
		static JToken SetUserCampaignIndex(CloudRequest request)
		{
			JObject user = request.RequireUser();
			int index = request.Int("campaignIndex", -1);
			if (index < 0)
				throw Fail("campaignIndex required");
			user["campaignIndex"] = Math.Max(index, IntField(user, "campaignIndex"));
			SaveUser(user);
			return null;
		}

		/// <summary>Sets the caller's wins, losses and forfeits to 0 (the price is paid through buyItem).</summary>
		static JToken ResetUserRecord(CloudRequest request)
		{
			JObject user = request.RequireUser();
			user["wins"] = 0;
			user["losses"] = 0;
			user["forfeits"] = 0;
			SaveUser(user);
			return null;
		}

		/// <summary>rating 1-5, review → stored as a Rating object.</summary>
		static JToken SubmitRating(CloudRequest request)
		{
			int rating = request.Int("rating", 0);
			if (rating < 1 || rating > 5)
				throw Fail("rating must be 1 to 5");
			ServerStore.Store("Rating", new JObject
			{
				["user"] = request.UserId,
				["rating"] = rating,
				["review"] = request.String("review") ?? string.Empty,
			});
			return null;
		}

		/// <summary>email, facebookName → kept on the caller's account when given.</summary>
		static JToken UpdateUserFbInfo(CloudRequest request)
		{
			JObject user = request.RequireUser();
			if (!string.IsNullOrEmpty(request.String("email")))
				user["email"] = request.String("email");
			if (!string.IsNullOrEmpty(request.String("facebookName")))
				user["facebookName"] = request.String("facebookName");
			SaveUser(user);
			return null;
		}

		#endregion

		#region friends

		static JObject FriendEntry(JObject friend)
		{
			return new JObject
			{
				["username"] = friend["username"],
				["objectId"] = friend["objectId"],
				["facebookId"] = friend["facebookId"] ?? string.Empty,
			};
		}

		/// <summary>facebookIds → the caller's friendData rebuilt: every account linked to one of those
		/// Facebook ids, then the friends added by hand that are not among them. Answers the new list.</summary>
		static JToken UpdateFriendData(CloudRequest request)
		{
			JObject user = request.RequireUser();
			var friends = new JArray();
			var seen = new HashSet<string>();
			foreach (string facebookId in request.Strings("facebookIds"))
			{
				JObject friend = ParseServer.FindUserByFacebookId(facebookId);
				if (friend == null || (string)friend["objectId"] == request.UserId || !seen.Add((string)friend["objectId"]))
					continue;
				friends.Add(FriendEntry(friend));
			}
			if (user["friendData"] is JArray)
			{
				foreach (JToken old in (JArray)user["friendData"])
				{
					string id = (string)old["objectId"];
					if (id == null || seen.Contains(id) || !string.IsNullOrEmpty((string)old["facebookId"]))
						continue;
					JObject friend = LoadUser(id);
					if (friend == null || !seen.Add(id))
						continue;
					friends.Add(FriendEntry(friend));
				}
			}
			user["friendData"] = friends;
			SaveUser(user);
			return friends.DeepClone();
		}

		/// <summary>objectId → that account added to the caller's friendData; answers the friend's user.</summary>
		static JToken AddFriend(CloudRequest request)
		{
			JObject user = request.RequireUser();
			string friendId = request.String("objectId");
			JObject friend = LoadUser(friendId);
			if (friend == null)
				throw Fail("Player not found");
			if (friendId == request.UserId)
				throw Fail("You cannot add yourself as a friend");
			JArray friends = ArrayField(user, "friendData");
			bool known = false;
			foreach (JToken entry in friends)
				if ((string)entry["objectId"] == friendId)
					known = true;
			if (known)
				throw Fail("Already a friend");
			friends.Add(FriendEntry(friend));
			SaveUser(user);
			return ParseServer.ObjectResult("_User", friend, user);
		}

		/// <summary>facebookId → whether an account is linked to it.</summary>
		static JToken UserExistsWithFbId(CloudRequest request)
		{
			return ParseServer.FindUserByFacebookId(request.String("facebookId")) != null;
		}

		#endregion
	}
}
