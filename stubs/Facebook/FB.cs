// Stand-in for the Facebook SDK (Facebook.Unity), a plain sign-in service: the account is this machine's user, with an
// id made once for the device folder and kept in facebook_user.json there (with the session and any friends stored
// in it). Answers come on the main thread at the next frame, as the SDK's do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public interface IAppRequestResult : IResult
	{
	}

	public class AccessToken
	{
		public string UserId { get; }
		public string TokenString { get; }

		internal AccessToken(string userId, string tokenString)
		{
			UserId = userId;
			TokenString = tokenString;
		}

		public static AccessToken CurrentAccessToken
		{
			get
			{
				FB.Account account = FB.IsInitialized ? FB.Account.Load() : null;
				return account?.token == null ? null : new AccessToken(account.id, account.token);
			}
		}
	}

	public static class FB
	{
		internal class Account
		{
			public string id;
			public string name;
			public string email;
			public string token;
			public List<Friend> friends = new List<Friend>();

			static string FilePath => Path.Combine(Application.persistentDataPath, "facebook_user.json");

			internal static Account Load()
			{
				string path = FilePath;
				lock (typeof(Account))
					return File.Exists(path) ? JsonConvert.DeserializeObject<Account>(File.ReadAllText(path)) : null;
			}

			// The account of this machine's user, made on the first log-in on this device folder.
			internal static Account LoadOrCreate()
			{
				Account account = Load();
				if (account != null) return account;
				string user = string.IsNullOrEmpty(Environment.UserName) ? "player" : Environment.UserName;
				account = new Account
				{
					id = RandomNumberGenerator.GetInt32(100000000, 999999999).ToString() + RandomNumberGenerator.GetInt32(100000, 999999).ToString(),
					name = user,
					email = (user + "@" + Environment.MachineName).ToLowerInvariant()
				};
				account.Save();
				return account;
			}

			internal void Save()
			{
				lock (typeof(Account)) File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
			}
		}

		internal class Friend
		{
			public string id;
			public string name;
		}

		class Result : ILoginResult, IGraphResult, IAppRequestResult
		{
			public string Error { get; set; }
			public string RawResult { get; set; }
			public AccessToken AccessToken { get; set; }
			public Texture2D Texture { get; set; }
		}

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => IsInitialized && Account.Load()?.token != null;

		static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
		{
			if (callback != null) SceneLoom.Loom.QueueOnMainThread(() => callback(result));
		}

		/// <summary>
		/// onHideUnity is ignored by this stub, unlike the SDK, which keeps it to report when its
		/// dialogs cover the game; Init only sets IsInitialized and then calls onInitComplete, both
		/// on the main thread at the next frame.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			SceneLoom.Loom.QueueOnMainThread(() =>
			{
				IsInitialized = true;
				onInitComplete?.Invoke();
			});
		}

		// The app-activation event of Facebook's analytics: there is nothing to send it to.
		public static void ActivateApp()
		{
		}

		// The log-in dialog is answered by this machine's user, who accepts.
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
		{
			if (!IsInitialized)
			{
				Debug.LogError("FB.LogInWithReadPermissions: FB.Init() has not been called or has not finished");
				Answer(callback, (ILoginResult)new Result { Error = "Facebook is not initialized", RawResult = "{\"error\":\"not initialized\"}" });
				return;
			}
			// Each log-in stores a new random token in facebook_user.json, replacing any earlier
			// one, so a token string from an earlier log-in no longer matches CurrentAccessToken.
			Account account = Account.LoadOrCreate();
			account.token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
			account.Save();
			var raw = new JObject
			{
				["user_id"] = account.id,
				["access_token"] = account.token,
				["granted_permissions"] = new JArray((permissions ?? new string[0]).ToArray())
			};
			Answer(callback, (ILoginResult)new Result { RawResult = raw.ToString(Formatting.None), AccessToken = new AccessToken(account.id, account.token) });
		}

		public static void LogOut()
		{
			// Logging out here clears the token in the file, so from then on IsLoggedIn reads
			// false and CurrentAccessToken null until the next log-in.
			Account account = Account.Load();
			if (account?.token == null) return;
			account.token = null;
			account.Save();
		}

		// Graph calls the game makes: "me" (id, name, email), "me/friends" and "<id>/picture" (a blank picture).
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
		{
			// The method argument is ignored by this stub; Graph answers from the stored account
			// file instead of sending a request to Facebook.
			Answer(callback, (IGraphResult)Graph(query ?? ""));
		}

		static Result Graph(string query)
		{
			Account account = IsLoggedIn ? Account.Load() : null;
			if (account == null) return new Result { Error = "An active access token must be used to query information about the current user.", RawResult = "{\"error\":{\"type\":\"OAuthException\"}}" };
			string[] pathAndQuery = query.TrimStart('/').Split(new[] { '?' }, 2);
			string[] path = pathAndQuery[0].Split('/');
			var parameters = new Dictionary<string, string>();
			if (pathAndQuery.Length > 1)
				foreach (string pair in pathAndQuery[1].Split('&'))
				{
					string[] kv = pair.Split(new[] { '=' }, 2);
					parameters[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
				}
			string[] fields = parameters.TryGetValue("fields", out string f) ? f.Split(',').Select(x => x.Trim()).ToArray() : new[] { "name" };
			if (path.Length == 1 && (path[0] == "me" || path[0] == account.id))
			{
				var me = new JObject { ["id"] = account.id };
				if (fields.Contains("name")) me["name"] = account.name;
				if (fields.Contains("email")) me["email"] = account.email;
				return new Result { RawResult = me.ToString(Formatting.None) };
			}
			if (path.Length == 2 && path[0] == "me" && path[1] == "friends")
			{
				var data = new JArray(account.friends.Select(fr => fields.Contains("name") ? new JObject { ["name"] = fr.name, ["id"] = fr.id } : new JObject { ["id"] = fr.id }));
				var friends = new JObject { ["data"] = data, ["summary"] = new JObject { ["total_count"] = account.friends.Count } };
				return new Result { RawResult = friends.ToString(Formatting.None) };
			}
			if (path.Length == 2 && path[1] == "picture")
			{
				// A query such as "123/picture?type=large" gives a blank 200 by 200 texture,
				// type=small gives 50 by 50, and no type or any other type gives 100 by 100.
				int size = parameters.TryGetValue("type", out string type) && type == "large" ? 200 : type == "small" ? 50 : 100;
				return new Result { RawResult = "", Texture = new Texture2D(size, size) { name = path[0] + " picture" } };
			}
			return new Result { Error = "Unsupported graph request: " + query, RawResult = "{\"error\":{\"type\":\"GraphMethodException\"}}" };
		}

		// The request dialog sends to the stored friends (none unless stored); with nobody to send to it is cancelled.
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			// The filters and data arguments are ignored by this stub, and title is only written
			// to the log.
			Account account = IsLoggedIn ? Account.Load() : null;
			if (account == null)
			{
				Answer(callback, (IAppRequestResult)new Result { Error = "Not logged in to Facebook", RawResult = "{\"error\":\"not logged in\"}" });
				return;
			}
			IEnumerable<string> recipients = account.friends.Select(fr => fr.id);
			if (to != null) recipients = recipients.Intersect(to);
			if (excludeIds != null) recipients = recipients.Except(excludeIds);
			string[] sent = recipients.Take(maxRecipients ?? int.MaxValue).ToArray();
			if (sent.Length == 0)
			{
				Answer(callback, (IAppRequestResult)new Result { RawResult = "{\"cancelled\":true}" });
				return;
			}
			Debug.Log("FB.AppRequest '" + title + "': " + message + " sent to " + sent.Length + " friend(s)");
			var raw = new JObject { ["request"] = RandomNumberGenerator.GetInt32(100000000, 999999999).ToString(), ["to"] = new JArray(sent) };
			Answer(callback, (IAppRequestResult)new Result { RawResult = raw.ToString(Formatting.None) });
		}
	}
}
