// Stand-in for UnityEngine.EventSystems: the event system, pointer event data, handler interfaces, ExecuteEvents
// and EventTrigger. The host presses a UI element by sending pointer down, up and click through ExecuteEvents.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();

		// Set by the host while the pointer (mouse or a touch) is over a UI object; there is no UI raycast here.
		public static bool pointerOverUI;

		// The first enabled event system (one destroyed without being disabled, as by Engine.Reset, is dropped).
		public static EventSystem current
		{
			get
			{
				systems.RemoveAll(s => !s);
				return systems.Count > 0 ? systems[0] : null;
			}
		}

		void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
		void OnDisable() { systems.Remove(this); }

		public bool IsPointerOverGameObject(int pointerId) => pointerOverUI;
	}

	public class StandaloneInputModule : MonoBehaviour
	{
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		// How far the pointer moved since the last event; the host sets it for a drag.
		public Vector2 delta;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));

		static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			if (!(data is T t)) throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting " + typeof(T));
			return t;
		}

		// Calls the functor on every component of the target that implements T and is active and enabled, in the
		// order of the components; an exception in one handler is logged and the others still run. True if any ran.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null) return false;
			var handlers = new List<T>();
			foreach (Component c in target.GetComponents<Component>())
				if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(h);
			foreach (T h in handlers)
			{
				try { functor(h, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			}
			return handlers.Count > 0;
		}
	}

	public enum EventTriggerType { PointerDown = 2, PointerUp = 3, PointerClick = 4 }

	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		// Not serialized: entries are wired at runtime, and a clone must not share their callbacks.
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		List<Entry> entries;

		public List<Entry> triggers
		{
			get { if (entries == null) entries = new List<Entry>(); return entries; }
			set { entries = value; }
		}

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			if (entries == null) return;
			foreach (Entry e in entries.ToArray())
				if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
		}

		public void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
		public void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
		public void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
	}
}
