// Stand-in for the OneSignal push SDK: this device's push id is kept in the device folder; notifications for this
// machine are handed in through Deliver (by the host or the server stand-in) and reach the registered handler.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
	public delegate void IdsAvailable(string playerID, string pushToken);

	static NotificationReceived received;

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate, bool autoRegister)
	{
		received = inNotificationDelegate;
	}

	// Answers on the main thread at the next frame. There is no push service on this machine, so there is no push
	// token; notifications only arrive through Deliver.
	public static void GetIdsAvailable(IdsAvailable inIdsAvailableDelegate)
	{
		string id = DeviceId();
		SceneLoom.Loom.QueueOnMainThread(() => inIdsAvailableDelegate?.Invoke(id, null));
	}

	// Delivers a notification to this machine's app: the registered handler runs on the main thread.
	public static void Deliver(string message, Dictionary<string, object> additionalData, bool isActive)
	{
		Action deliver = () =>
		{
			if (received == null) { Debug.Log("OneSignal: notification '" + message + "' dropped, no handler registered"); return; }
			received(message, additionalData ?? new Dictionary<string, object>(), isActive);
		};
		if (Environment.CurrentManagedThreadId == Engine.mainThreadId) deliver();
		else SceneLoom.Loom.QueueOnMainThread(deliver);
	}

	// A push id made once for the device folder and kept there.
	static string DeviceId()
	{
		string path = Path.Combine(Application.persistentDataPath, "onesignal_id.txt");
		lock (typeof(OneSignal))
		{
			if (File.Exists(path))
			{
				string stored = File.ReadAllText(path).Trim();
				if (stored.Length > 0) return stored;
			}
			string id = Guid.NewGuid().ToString();
			File.WriteAllText(path, id);
			return id;
		}
	}
}
