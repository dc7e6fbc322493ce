// Stands in for UnityEngine.SystemInfo: the device's own id, made once for the device folder and kept there.
using System;
using System.IO;

namespace UnityEngine
{
	public static class SystemInfo
	{
		/// <summary>The same on every launch of one device (DEVICE_DATA), and unaffected by PlayerPrefs being cleared.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "device_id.txt");
				lock (typeof(SystemInfo))
				{
					if (File.Exists(path))
					{
						string stored = File.ReadAllText(path).Trim();
						if (stored.Length > 0) return stored;
					}
					string id = Guid.NewGuid().ToString("N");
					File.WriteAllText(path, id);
					return id;
				}
			}
		}
	}
}
