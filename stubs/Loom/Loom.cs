// Stand-in for the Loom helper (SceneLoom.Loom): actions queued from any thread run later on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SceneLoom
{
	public class Loom : MonoBehaviour
	{
		static readonly List<Action> queued = new List<Action>();

		// The queue is also drained before every frame, so it works before any Loom component exists.
		static Loom()
		{
			Engine.BeforeFrame += Drain;
		}

		public static void QueueOnMainThread(Action action)
		{
			if (action == null) return;
			lock (queued) queued.Add(action);
		}

		void Update()
		{
			Drain();
		}

		static void Drain()
		{
			if (Environment.CurrentManagedThreadId != Engine.mainThreadId) return;
			Action[] actions;
			lock (queued)
			{
				if (queued.Count == 0) return;
				actions = queued.ToArray();
				queued.Clear();
			}
			foreach (Action action in actions)
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
