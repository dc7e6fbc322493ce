// Stands in for the game's Parse server storage: one JSON file per object under SERVER_DATA, behind a file lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>
	/// Objects live in SERVER_DATA/classes/&lt;class&gt;/&lt;objectId&gt;.json (default data/server under the working
	/// directory). Every read and write runs while holding SERVER_DATA/.lock exclusively, so two game
	/// processes sharing the folder see each other's changes whole.
	/// </summary>
	internal static class ServerStore
	{
		static readonly object processLock = new object();
		[ThreadStatic] static int depth;

		public static string Root
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("SERVER_DATA");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "data", "server");
				return Path.GetFullPath(dir);
			}
		}

		public static T Locked<T>(Func<T> body)
		{
			lock (processLock)
			{
				if (depth > 0)
					return RunNested(body);
				Directory.CreateDirectory(Root);
				using (FileStream lockFile = AcquireLockFile())
					return RunNested(body);
			}
		}

		public static void Locked(Action body)
		{
			Locked<object>(() => { body(); return null; });
		}

		static T RunNested<T>(Func<T> body)
		{
			depth++;
			try { return body(); }
			finally { depth--; }
		}

		static FileStream AcquireLockFile()
		{
			string path = Path.Combine(Root, ".lock");
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException)
				{
					if (attempt > 6000)
						throw new ParseException(ParseException.ErrorCode.OtherCause, "The server data folder stays locked: " + path);
					Thread.Sleep(5);
				}
			}
		}

		static string ClassFolder(string className)
		{
			return Path.Combine(Root, "classes", className);
		}

		static string ObjectPath(string className, string objectId)
		{
			foreach (char c in objectId)
				if (!char.IsLetterOrDigit(c) && c != '_' && c != '-')
					throw new ParseException(ParseException.ErrorCode.MissingObjectId, "Invalid objectId " + objectId);
			return Path.Combine(ClassFolder(className), objectId + ".json");
		}

		/// <summary>The stored object, or null.</summary>
		public static JObject Load(string className, string objectId)
		{
			if (string.IsNullOrEmpty(objectId))
				return null;
			string path = ObjectPath(className, objectId);
			if (!File.Exists(path))
				return null;
			return JObject.Parse(File.ReadAllText(path));
		}

		public static List<JObject> LoadAll(string className)
		{
			var all = new List<JObject>();
			string folder = ClassFolder(className);
			if (!Directory.Exists(folder))
				return all;
			var files = new List<string>(Directory.GetFiles(folder, "*.json"));
			files.Sort(StringComparer.Ordinal);
			foreach (string file in files)
				all.Add(JObject.Parse(File.ReadAllText(file)));
			return all;
		}

		/// <summary>Writes the object (new objects get an id and createdAt), stamping updatedAt.</summary>
		public static JObject Store(string className, JObject record)
		{
			string now = ParseCoder.FormatDate(DateTime.UtcNow);
			if (record["objectId"] == null)
				record["objectId"] = NewId(10);
			if (record["createdAt"] == null)
				record["createdAt"] = now;
			record["updatedAt"] = now;
			string path = ObjectPath(className, (string)record["objectId"]);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temp = path + ".tmp";
			File.WriteAllText(temp, record.ToString());
			File.Move(temp, path, true);
			return record;
		}

		public static void Remove(string className, string objectId)
		{
			string path = ObjectPath(className, objectId);
			if (File.Exists(path))
				File.Delete(path);
		}

		public static string NewId(int length)
		{
			const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			var chars = new char[length];
			for (int i = 0; i < length; i++)
				chars[i] = alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)];
			return new string(chars);
		}
	}
}
