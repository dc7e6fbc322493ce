// Stand-in for the Unity engine's player loop: object registry, messages, coroutines, Destroy, Invoke and scene loading.
// Not a Unity API: the start (src/Start) registers the scenes here and drives the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly Dictionary<string, (int index, Action build)> scenes = new Dictionary<string, (int, Action)>();
		static string pendingScene;
		static AsyncOperation pendingOperation;
		public static string loadedScene = "";
		public static int loadedSceneIndex = -1;
		// Game time that one frame advances (before Time.timeScale).
		public static float frameStep = 1f / 30f;
		public static int mainThreadId = Environment.CurrentManagedThreadId;
		public static event Action BeforeFrame;
		static int backgroundWork;

		// Work of a stand-in that completes off the main thread (a server call). A frame waits for it, so
		// that a run does not depend on how fast the machine is.
		public static System.Threading.Tasks.Task<T> Background<T>(Func<T> work)
		{
			System.Threading.Interlocked.Increment(ref backgroundWork);
			return System.Threading.Tasks.Task.Run(() => { try { return work(); } finally { System.Threading.Interlocked.Decrement(ref backgroundWork); } });
		}
		public static System.Threading.Tasks.Task Background(Action work) => Background<bool>(() => { work(); return true; });

		static void AwaitBackground()
		{
			if (System.Threading.Volatile.Read(ref backgroundWork) == 0) return;
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (System.Threading.Volatile.Read(ref backgroundWork) > 0 && watch.ElapsedMilliseconds < 10000) System.Threading.Thread.Sleep(1);
			// let the callers' continuations queue their results
			System.Threading.Thread.Sleep(10);
		}

		class Invocation { public MonoBehaviour target; public string method; public float at, repeat; }

		internal static void Register(GameObject go) { lock (objects) objects.Add(go); }
		internal static IEnumerable<GameObject> SceneObjects() { lock (objects) return objects.Where(g => !g.destroyed && !g.IsAsset).ToArray(); }

		// A GameObject whose hierarchy is an asset (a prefab): it gets no messages and is not part of any scene.
		public static GameObject NewPrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.isAsset = true;
			return go;
		}

		public static void Reset()
		{
			lock (objects)
			{
				foreach (GameObject go in objects) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
				objects.Clear();
			}
			pendingDestroy.Clear(); invokes.Clear(); scenes.Clear(); Coroutine.all.Clear();
			pendingScene = null; pendingOperation = null; loadedScene = ""; loadedSceneIndex = -1;
			Time.Reset();
			mainThreadId = Environment.CurrentManagedThreadId;
		}

		internal static void AwakeAndEnable(Component c)
		{
			if (!(c is MonoBehaviour m)) return;
			if (!m.awoken)
			{
				m.awoken = true;
				Messages.Invoke(m, "Awake");
			}
			if (m.enabled && !m.destroyed && m.gameObject.Live) Messages.Invoke(m, "OnEnable");
		}

		internal static void Activated(GameObject go)
		{
			foreach (Component c in Behaviours(go)) if (!c.destroyed && c.gameObject.Live) AwakeAndEnable(c);
		}

		internal static void Deactivated(GameObject go)
		{
			foreach (MonoBehaviour m in Behaviours(go).OfType<MonoBehaviour>())
			{
				m.StopAllCoroutines();
				if (m.awoken && m.enabled && !m.destroyed) Messages.Invoke(m, "OnDisable");
			}
		}

		static List<Component> Behaviours(GameObject go)
		{
			var list = new List<Component>();
			void Walk(GameObject g) { list.AddRange(g.components.ToArray()); foreach (Transform t in g.transform.children.ToArray()) if (t.gameObject.activeSelf) Walk(t.gameObject); }
			Walk(go);
			return list;
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (pendingDestroy.Any(p => ReferenceEquals(p.obj, obj))) return;
			pendingDestroy.Add((obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				bool live = go.Live;
				foreach (Component c in go.components.ToArray()) DestroyComponent(c, live);
				go.destroyed = true;
				go.transform.parent?.children.Remove(go.transform);
				lock (objects) objects.Remove(go);
			}
			else if (obj is Transform t) DestroyNow(t.gameObject);
			else if (obj is Component c)
			{
				DestroyComponent(c, c.gameObject.Live);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool live)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour m)
			{
				m.StopAllCoroutines();
				CancelInvoke(m, null);
				if (live && m.awoken && m.enabled) Messages.Invoke(m, "OnDisable");
				c.destroyed = true;
				if (m.awoken) Messages.Invoke(m, "OnDestroy");
			}
			c.destroyed = true;
		}

		internal static void AddInvoke(MonoBehaviour m, string method, float delay, float repeat) => invokes.Add(new Invocation { target = m, method = method, at = Time.time + delay, repeat = repeat });
		internal static void CancelInvoke(MonoBehaviour m, string method) => invokes.RemoveAll(i => i.target == m && (method == null || i.method == method));
		internal static bool IsInvoking(MonoBehaviour m, string method) => invokes.Any(i => i.target == m && i.method == method);

		public static void RegisterScene(string name, int index, Action build) { scenes[name] = (index, build); }
		public static string SceneName(int index) => scenes.FirstOrDefault(s => s.Value.index == index).Key;
		public static int SceneIndex(string name) => scenes.TryGetValue(name, out var s) ? s.index : -1;
		public static bool HasScene(string name) => name != null && scenes.ContainsKey(name);

		// The engine loads a level at the end of the current frame.
		public static AsyncOperation RequestLoad(string name)
		{
			if (!HasScene(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings."); return new AsyncOperation { isDone = true }; }
			pendingScene = name;
			return pendingOperation = new AsyncOperation();
		}

		// Loads a level at once: the start calls this for build index 0.
		public static void LoadNow(string name)
		{
			var (index, build) = scenes[name];
			foreach (GameObject go in SceneObjects().Where(g => g.transform.parent == null && !g.keepOnLoad).ToArray()) DestroyNow(go);
			loadedScene = name;
			loadedSceneIndex = index;
			build();
			foreach (GameObject go in SceneObjects().ToArray())
				if (go.Live)
					foreach (MonoBehaviour m in go.components.OfType<MonoBehaviour>().ToArray())
						if (!m.destroyed && m.enabled) Messages.Invoke(m, "OnLevelWasLoaded", index, true);
		}

		// One frame: Start, Update, coroutines, LateUpdate, end of frame, Destroy, a requested level load.
		public static void Frame()
		{
			AwaitBackground();
			BeforeFrame?.Invoke();
			Time.Advance(frameStep);
			List<MonoBehaviour> behaviours = LiveBehaviours();
			foreach (MonoBehaviour m in behaviours)
				if (!m.started && !m.destroyed && m.enabled && m.gameObject.Live) { m.started = true; Messages.Invoke(m, "Start"); }
			foreach (MonoBehaviour m in behaviours)
				if (m.started && !m.destroyed && m.enabled && m.gameObject.Live) Messages.Invoke(m, "Update");
			foreach (Invocation inv in invokes.Where(i => i.at <= Time.time).ToArray())
			{
				if (inv.repeat > 0) inv.at += inv.repeat; else invokes.Remove(inv);
				if (inv.target && inv.target.gameObject.Live) Messages.Invoke(inv.target, inv.method);
				else invokes.Remove(inv);
			}
			Coroutine.StepAll(false);
			foreach (MonoBehaviour m in LiveBehaviours())
				if (m.started && !m.destroyed && m.enabled && m.gameObject.Live) Messages.Invoke(m, "LateUpdate");
			Coroutine.StepAll(true);
			foreach (var p in pendingDestroy.Where(p => p.at <= Time.time).ToArray())
			{
				pendingDestroy.Remove(p);
				DestroyNow(p.obj);
			}
			if (pendingScene != null)
			{
				string name = pendingScene; AsyncOperation op = pendingOperation;
				pendingScene = null; pendingOperation = null;
				LoadNow(name);
				if (op != null) { op.progress = 1f; op.isDone = true; }
			}
			Input.EndFrame();
		}

		// The app goes to the background (true) or comes back (false), and the app ends: sent to every live behaviour.
		public static void Pause(bool paused) { foreach (MonoBehaviour m in LiveBehaviours()) if (m.awoken && !m.destroyed) Messages.Invoke(m, "OnApplicationPause", paused, true); }
		public static void Quit() { foreach (MonoBehaviour m in LiveBehaviours()) if (m.awoken && !m.destroyed) Messages.Invoke(m, "OnApplicationQuit"); }

		static List<MonoBehaviour> LiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in SceneObjects())
				if (go.Live) list.AddRange(go.components.OfType<MonoBehaviour>());
			return list;
		}

		// Runs frames until that much game time (unscaled) has passed.
		public static void Run(float seconds)
		{
			float end = Time.unscaledTime + seconds;
			do Frame(); while (Time.unscaledTime < end - 1e-4f);
		}
	}

	public class YieldInstruction { }
	public class CustomYieldInstruction : IEnumerator
	{
		public virtual bool keepWaiting => false;
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	/// <summary>
	/// Nothing here treats this as a wait, so the routine goes on after the next frame's Update,
	/// whereas Unity resumes it after FixedUpdate.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone;
		public float progress;
		/// <summary>
		/// Frame reads neither this nor priority: it loads the scene at the end of the frame and
		/// moves progress straight from 0 to 1, whereas Unity with allowSceneActivation false holds
		/// the load at progress 0.9 until it is set true.
		/// </summary>
		public bool allowSceneActivation = true;
		public int priority;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> all = new List<Coroutine>();
		internal readonly IEnumerator routine;
		internal string methodName;
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		float waitUntil;
		bool endOfFrame;
		internal bool done;

		Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; stack.Push(routine); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName = null)
		{
			var c = new Coroutine(owner, routine) { methodName = methodName };
			owner.coroutines.Add(c);
			all.Add(c);
			c.Resume();
			return c;
		}

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
			all.Remove(this);
		}

		bool Ready()
		{
			switch (waitingOn)
			{
				case null: return true;
				case WaitForSeconds _: return Time.time >= waitUntil;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		/// <summary>
		/// A routine started during Start, Update or an Invoke that yields null, or a
		/// WaitForSeconds that has already run out, is resumed again by the StepAll(false) call
		/// later in the same frame, whereas Unity resumes a yield of null only in the next frame.
		/// </summary>
		internal static void StepAll(bool endOfFrame)
		{
			foreach (Coroutine c in all.ToArray())
			{
				if (c.done || c.endOfFrame != endOfFrame || !c.Ready()) continue;
				c.Resume();
			}
		}

		void Resume()
		{
			waitingOn = null; endOfFrame = false;
			while (!done)
			{
				if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (done) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				switch (y)
				{
					case WaitForSeconds w: waitingOn = w; waitUntil = Time.time + w.seconds; return;
					case WaitForEndOfFrame _: endOfFrame = true; return;
					case Coroutine c: if (c.done) continue; waitingOn = c; return;
					case AsyncOperation op: if (op.isDone) continue; waitingOn = op; return;
					case IEnumerator e: stack.Push(e); continue;
					default: return;
				}
			}
		}
	}
}
