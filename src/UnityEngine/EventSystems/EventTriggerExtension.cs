/*
 * Extension methods that manage the entries of an EventTrigger on a game object. GetEventTrigger
 * fetches or adds the component, AddEventListener keeps one entry per event type and stacks
 * listeners on it, and RemoveAllEventListeners drops every entry at once. CreditsWindow clears a
 * slot's trigger before adding its click listener, so earlier purchase callbacks do not fire
 * alongside the new one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public static class EventTriggerExtension
    {
        /// <summary>
        /// Raised once per AddEventListener call, even for a null trigger, and lowered by the entry
        /// count when a trigger is cleared.
        /// </summary>
        static int Count = 0;

        /** Method that gets an event trigger **/
        public static EventTrigger GetEventTrigger(this UnityEngine.GameObject gameObject)
        {
            // Reusing an existing component keeps repeated calls from stacking several triggers on
            // one object.
            var trigger = gameObject.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<EventTrigger>();
            }
            return trigger;
        }

        /** Method that clears all events **/
        public static void RemoveAllEventListeners(this EventTrigger trigger)
        {
            if (trigger == null) return;

            if(trigger.triggers != null)
            {
                Count -= trigger.triggers.Count;
            }
            
            // The next AddEventListener call recreates the list.
            trigger.triggers = null;
        }

        /** Method that adds an event listener **/
        public static void AddEventListener(this EventTrigger trigger, EventTriggerType eventType, UnityAction<BaseEventData> callback)
        {
            Count++;
            if (trigger == null) return;

            if (trigger.triggers == null)
            {
                trigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
            }

            // Two PointerClick adds yield one entry holding two listeners.
            var entry = trigger.triggers.Find(e => e.eventID == eventType);
            if (entry == null)
            {
                entry = new EventTrigger.Entry();
                entry.eventID = eventType;
                entry.callback = new EventTrigger.TriggerEvent();
                trigger.triggers.Add(entry);
            }
            entry.callback.AddListener(callback);

        }

        /** Method that removes event listener **/
        public static void RemoveEventListener(this EventTrigger trigger, EventTriggerType eventType)
        {
            if (trigger == null)
            {
                return;
            }
                
            if(trigger.triggers == null)
            {
                trigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();  
            }

            // An entry for the type exists afterwards even if none did before, left with no
            // listeners.
            var entry = trigger.triggers.Find(e => e.eventID == eventType);
            if(entry == null)
            {
                entry = new EventTrigger.Entry();
                entry.eventID = eventType;
                entry.callback = new EventTrigger.TriggerEvent();
                trigger.triggers.Add(entry);
            }

            entry.callback.RemoveAllListeners();
        }
    }
}
