// Stand-in for the OneSignal push SDK: this device's push id is kept in the device folder; notifications for this
// machine (the server stand-in's _Push records addressed to that id) reach the registered handler.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
	public delegate void IdsAvailable(string playerID, string pushToken);

	static NotificationReceived received;

	static float nextPoll;

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate, bool autoRegister)
	{
		if (received == null) Engine.BeforeFrame += Poll;
		received = inNotificationDelegate;
		nextPoll = 0f;
	}

	// Once a second: the server stand-in's pushes (_Push records) addressed to this device are delivered, and this
	// device is taken off each record (a record nobody is left on goes).
	static void Poll()
	{
		if (Time.unscaledTime < nextPoll) return;
		nextPoll = Time.unscaledTime + 1f;
		string id = DeviceId();
		var delivered = new List<JObject>();
		Parse.ServerStore.Locked(() =>
		{
			foreach (JObject push in Parse.ServerStore.LoadAll("_Push"))
			{
				JArray ids = push["pushIds"] as JArray;
				JToken mine = null;
				if (ids != null) foreach (JToken pushId in ids) if ((string)pushId == id) mine = pushId;
				if (mine == null) continue;
				ids.Remove(mine);
				delivered.Add(push);
				if (ids.Count == 0) Parse.ServerStore.Remove("_Push", (string)push["objectId"]);
				else Parse.ServerStore.Store("_Push", push);
			}
		});
		foreach (JObject push in delivered)
		{
			var data = new Dictionary<string, object>();
			if (push["data"] is JObject fields)
				foreach (JProperty field in fields.Properties()) data[field.Name] = field.Value.ToObject<object>();
			Debug.Log("OneSignal: notification '" + push["message"] + "'");
			Deliver((string)push["message"], data, true);
		}
	}

	// Answers on the main thread at the next frame. There is no push service on this machine, so there is no push
	// token; notifications arrive through Poll and Deliver.
	public static void GetIdsAvailable(IdsAvailable inIdsAvailableDelegate)
	{
		string id = DeviceId();
		SceneLoom.Loom.QueueOnMainThread(() => inIdsAvailableDelegate?.Invoke(id, null));
	}

	// Delivers a notification to this machine's app: the registered handler runs on the main thread.
	static void Deliver(string message, Dictionary<string, object> additionalData, bool isActive)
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
