// Stand-in for the NotificationCenter script: observers registered by name get a message of that name when it is posted.
using System.Collections.Generic;
using UnityEngine;

public class NotificationCenter
{
	static NotificationCenter defaultCenter;
	readonly Dictionary<string, List<Component>> observers = new Dictionary<string, List<Component>>();

	public static NotificationCenter DefaultCenter
	{
		get
		{
			if (defaultCenter == null) defaultCenter = new NotificationCenter();
			return defaultCenter;
		}
	}

	public class Notification
	{
		public Component sender;
		public string name;
		public Dictionary<string, object> data;

		public Notification(Component sender, string name) : this(sender, name, null) { }
		public Notification(Component sender, string name, Dictionary<string, object> data)
		{
			this.sender = sender;
			this.name = name;
			this.data = data;
		}
	}

	public void AddObserver(Component observer, string name)
	{
		if (string.IsNullOrEmpty(name)) { Debug.Log("Null name specified for notification in AddObserver."); return; }
		if (!observers.TryGetValue(name, out List<Component> list)) observers[name] = list = new List<Component>();
		if (!list.Exists(o => ReferenceEquals(o, observer))) list.Add(observer);
	}

	public void RemoveObserver(Component observer, string name)
	{
		if (!observers.TryGetValue(name, out List<Component> list)) return;
		list.RemoveAll(o => ReferenceEquals(o, observer));
		if (list.Count == 0) observers.Remove(name);
	}

	public void PostNotification(Component sender, string name) => PostNotification(new Notification(sender, name));
	public void PostNotification(Component sender, string name, Dictionary<string, object> data) => PostNotification(new Notification(sender, name, data));

	// Sends the message named after the notification to each observer's object (SendMessage: private methods too,
	// with the Notification as argument or none). Destroyed observers are dropped.
	public void PostNotification(Notification notification)
	{
		if (string.IsNullOrEmpty(notification.name)) { Debug.Log("Null name sent to PostNotification."); return; }
		if (!observers.TryGetValue(notification.name, out List<Component> list)) return;
		foreach (Component observer in list.ToArray())
		{
			if (!observer) { list.RemoveAll(o => ReferenceEquals(o, observer)); continue; }
			observer.SendMessage(notification.name, notification, SendMessageOptions.DontRequireReceiver);
		}
	}
}
