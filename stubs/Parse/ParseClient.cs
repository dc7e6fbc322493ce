// Stands in for the Parse client SDK's ParseConfig, ParseCloud, ParseAnalytics, ParseInstallation, ParseException and ParseInitializeBehaviour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
	public class ParseException : Exception
	{
		public enum ErrorCode
		{
			OtherCause = -1,
			ObjectNotFound = 101,
			InvalidQuery = 102,
			MissingObjectId = 104,
			InvalidKeyName = 105,
			OperationForbidden = 119,
			ScriptFailed = 141,
			ValidationFailed = 142,
			UsernameMissing = 200,
			PasswordMissing = 201,
			UsernameTaken = 202,
			SessionMissing = 206,
			AccountAlreadyLinked = 208,
			InvalidSessionToken = 209,
		}

		public ParseException(ErrorCode code, string message) : base(message)
		{
			Code = code;
		}

		public ErrorCode Code { get; private set; }
	}

	/// <summary>Remote settings. GetAsync reads the server's config; CurrentConfig is the last one read, kept
	/// on the device like the SDK's cache (empty before the first read).</summary>
	public class ParseConfig
	{
		static readonly object configLock = new object();
		static ParseConfig current;
		static string currentPath;
		readonly Dictionary<string, object> properties;

		ParseConfig(JObject json)
		{
			properties = new Dictionary<string, object>();
			if (json != null)
				foreach (var property in json.Properties())
					properties[property.Name] = ParseCoder.Decode(property.Value);
		}

		public static ParseConfig CurrentConfig
		{
			get
			{
				lock (configLock)
				{
					if (current == null || currentPath != CachePath)
					{
						currentPath = CachePath;
						JObject cached = null;
						try
						{
							if (File.Exists(CachePath)) cached = JObject.Parse(File.ReadAllText(CachePath));
						}
						catch (Exception) { }
						current = new ParseConfig(cached);
					}
					return current;
				}
			}
		}

		public static Task<ParseConfig> GetAsync()
		{
			return UnityEngine.Engine.Background(() =>
			{
				JObject json = ParseServer.GetConfig();
				var config = new ParseConfig(json);
				lock (configLock)
				{
					current = config;
					currentPath = CachePath;
					Directory.CreateDirectory(Path.GetDirectoryName(CachePath));
					File.WriteAllText(CachePath, json.ToString());
				}
				return config;
			});
		}

		/// <summary>Gives default(T) and false when the key is missing or cannot be converted.</summary>
		public bool TryGetValue<T>(string key, out T result)
		{
			object value;
			if (properties.TryGetValue(key, out value))
			{
				try
				{
					result = (T)ParseCoder.ConvertTo(value, typeof(T));
					return true;
				}
				catch (Exception) { }
			}
			result = default(T);
			return false;
		}

		static string CachePath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "Parse", "config.json"); }
		}
	}

	public static class ParseCloud
	{
		/// <summary>Runs a cloud function of the server stand-in as the current user; the answer comes back
		/// decoded like any Parse value and converted to T.</summary>
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			lock (order)
			{
				// Calls reach the server in the order they were made, as requests sent one after another from a device.
				Task before = last;
				Task<T> call = UnityEngine.Engine.Background(() =>
				{
					Task.WhenAny(before).Wait();
					var encoded = new JObject();
					if (parameters != null)
						foreach (var pair in parameters)
							encoded[pair.Key] = ParseCoder.Encode(pair.Value);
					JToken result = ParseServer.CallFunction(name, encoded, ParseUser.CurrentSessionToken);
					return (T)ParseCoder.ConvertTo(ParseCoder.Decode(result), typeof(T));
				});
				last = call;
				return call;
			}
		}

		static readonly object order = new object();
		static Task last = Task.CompletedTask;
	}

	public static class ParseAnalytics
	{
		public static Task TrackAppOpenedAsync()
		{
			return UnityEngine.Engine.Background(() => ParseServer.TrackEvent("AppOpened", ParseUser.CurrentSessionToken));
		}
	}

	/// <summary>This device's installation; its id and fields are kept in a file on the device.</summary>
	[ParseClassName("_Installation")]
	public class ParseInstallation : ParseObject
	{
		static readonly object installationLock = new object();
		static ParseInstallation current;
		static string currentPath;

		public static ParseInstallation CurrentInstallation
		{
			get
			{
				lock (installationLock)
				{
					if (current == null || currentPath != DiskPath)
					{
						currentPath = DiskPath;
						current = null;
						try
						{
							if (File.Exists(DiskPath))
								current = (ParseInstallation)ParseObject.FromServer(JObject.Parse(File.ReadAllText(DiskPath)));
						}
						catch (Exception) { current = null; }
						if (current == null)
						{
							current = new ParseInstallation();
							current["installationId"] = Guid.NewGuid().ToString();
							current["deviceType"] = "linux";
						}
					}
					return current;
				}
			}
		}

		internal override void Save()
		{
			base.Save();
			lock (installationLock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(DiskPath));
				File.WriteAllText(DiskPath, ServerJson().ToString());
			}
		}

		static string DiskPath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "Parse", "installation.json"); }
		}
	}

	/// <summary>The component that sets the client up when its object wakes.</summary>
	public class ParseInitializeBehaviour : UnityEngine.MonoBehaviour
	{
		public string applicationID;
		public string dotnetKey;
		public string serverUrl;
		public bool useLocalServer;

		void Awake()
		{
			ParseServer.Initialize(applicationID, serverUrl);
		}
	}
}
