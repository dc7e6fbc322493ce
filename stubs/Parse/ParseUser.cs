// Stands in for the Parse client SDK's ParseUser (sign up, log in/out, the current user kept on the device) and ParseFacebookUtils.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
	[ParseClassName("_User")]
	public class ParseUser : ParseObject
	{
		static readonly object currentLock = new object();
		static ParseUser currentUser;
		// The device file the current user was read from; another device folder means another device.
		static string loadedPath;

		string password;
		internal string SessionToken { get; private set; }
		internal JObject AuthData { get; private set; }

		public string Username
		{
			get { return ContainsKey("username") ? (string)this["username"] : null; }
			set { this["username"] = value; }
		}

		public string Password
		{
			set { lock (mutex) password = value; }
		}

		/// <summary>The signed-in user, kept in a file on the device so it survives restarts.</summary>
		public static ParseUser CurrentUser
		{
			get
			{
				lock (currentLock)
				{
					string path = DiskPath;
					if (loadedPath != path)
					{
						loadedPath = path;
						currentUser = LoadFromDisk(path);
					}
					return currentUser;
				}
			}
		}

		internal static string CurrentSessionToken
		{
			get
			{
				ParseUser user = CurrentUser;
				return user == null ? null : user.SessionToken;
			}
		}

		public Task SignUpAsync()
		{
			return UnityEngine.Engine.Background(() =>
			{
				string name;
				string pass;
				JObject payload;
				Dictionary<string, FieldOperation> fields;
				lock (mutex)
				{
					name = Username;
					pass = password;
					fields = new Dictionary<string, FieldOperation>();
					foreach (string key in Keys)
						fields[key] = FieldOperation.Set(this[key]);
					payload = EncodeOperations(fields);
				}
				JObject result = ParseServer.SignUp(name, pass, payload);
				lock (mutex)
				{
					password = null;
					ResetFromServer(result);
				}
				SetCurrent(this);
			});
		}

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return UnityEngine.Engine.Background(() =>
			{
				JObject result = ParseServer.LogIn(username, password);
				var user = (ParseUser)ParseObject.FromServer(result);
				SetCurrent(user);
				return user;
			});
		}

		public static Task LogOutAsync()
		{
			return UnityEngine.Engine.Background(() =>
			{
				ParseUser user = CurrentUser;
				SetCurrent(null);
				ParseFacebookUtils.AccessToken = null;
				if (user != null && user.SessionToken != null)
					ParseServer.LogOut(user.SessionToken);
			});
		}

		internal override bool IsSpecialKey(string key)
		{
			return base.IsSpecialKey(key) || key == "sessionToken" || key == "authData" || key == "password";
		}

		internal override void ReadSpecialKeys(JObject json)
		{
			if (json["sessionToken"] != null)
				SessionToken = (string)json["sessionToken"];
			if (json["authData"] is JObject)
				AuthData = (JObject)json["authData"].DeepClone();
		}

		internal override JObject EncodeOperations(Dictionary<string, FieldOperation> ops)
		{
			JObject payload = base.EncodeOperations(ops);
			if (password != null)
			{
				payload["password"] = password;
				password = null;
			}
			return payload;
		}

		internal override void Save()
		{
			base.Save();
			if (this == CurrentUser)
				SaveToDisk(this);
		}

		/// <summary>The current user's file is rewritten whenever its server copy changes.</summary>
		internal static void SetCurrent(ParseUser user)
		{
			lock (currentLock)
			{
				loadedPath = DiskPath;
				currentUser = user;
				SaveToDisk(user);
			}
		}

		internal static void CurrentUserChanged(ParseObject obj)
		{
			var user = obj as ParseUser;
			if (user != null && user == CurrentUser)
				SaveToDisk(user);
		}

		static string DiskPath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "Parse", "currentUser.json"); }
		}

		static void SaveToDisk(ParseUser user)
		{
			lock (currentLock)
			{
				string path = DiskPath;
				if (user == null)
				{
					if (File.Exists(path)) File.Delete(path);
					return;
				}
				JObject json = user.ServerCopy();
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, json.ToString());
			}
		}

		static ParseUser LoadFromDisk(string path)
		{
			if (!File.Exists(path))
				return null;
			try
			{
				return (ParseUser)ParseObject.FromServer(JObject.Parse(File.ReadAllText(path)));
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("Parse: the saved current user could not be read: " + e.Message);
				return null;
			}
		}

		JObject ServerCopy()
		{
			lock (mutex)
			{
				JObject json = ServerJson();
				if (SessionToken != null) json["sessionToken"] = SessionToken;
				if (AuthData != null) json["authData"] = AuthData.DeepClone();
				return json;
			}
		}
	}

	/// <summary>Signs in with a Facebook id and token. The stand-in takes the token as given and finds or makes
	/// the account linked to that Facebook id.</summary>
	public static class ParseFacebookUtils
	{
		public static string AccessToken { get; internal set; }

		public static Task<ParseUser> LogInAsync(string facebookId, string accessToken, DateTime expiration)
		{
			return UnityEngine.Engine.Background(() =>
			{
				// Parse Server checks a Facebook access token with Facebook's Graph API before
				// signing in, while this stub sends the token on unchecked.
				JObject result = ParseServer.FacebookLogIn(facebookId, accessToken, expiration);
				var user = (ParseUser)ParseObject.FromServer(result);
				ParseUser.SetCurrent(user);
				AccessToken = accessToken;
				return user;
			});
		}

		public static Task LinkAsync(ParseUser user, string facebookId, string accessToken, DateTime expiration)
		{
			return UnityEngine.Engine.Background(() =>
			{
				if (user == null || user.ObjectId == null)
					throw new ParseException(ParseException.ErrorCode.MissingObjectId, "The user must be signed up before linking.");
				JObject result = ParseServer.FacebookLink(user.ObjectId, facebookId, accessToken, expiration, user.SessionToken);
				lock (user.mutex) user.MergeFromServer(result, true);
				ParseUser.CurrentUserChanged(user);
				AccessToken = accessToken;
			});
		}

		public static bool IsLinked(ParseUser user)
		{
			return user != null && user.AuthData != null && user.AuthData["facebook"] != null;
		}
	}
}
