/*
 * Routes Unity UI pointer events on this GameObject to callbacks registered per event type, each
 * with an optional sound. setCallbackFunction normally stores the callback in a dictionary and
 * registers the handler with ApplicationManager. When PersistantData's overrideTouchToClick is set
 * and the type is PointerClick, it wires the callback straight to the Button's onClick instead. On
 * each event, processEvent runs the stored callback unless the Button is not interactable, and
 * overrideTouchToClick moves one stored callback onto onClick.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;


public class PointerEventHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
	
	Dictionary<PointerEventType, FunctionSoundPair> eventsToAction;
	public string pointerEventType;

	public void OnPointerDown(PointerEventData eventData) {
		processEvent(PointerEventType.PointerDown, eventData);
		
	}
	
	public void OnPointerUp(PointerEventData eventData) {
		// Releases while the pointer is moving are ignored, so a drag does not fire PointerUp
		// callbacks.
		if(eventData.IsPointerMoving ()) {
			return;
		}
		processEvent(PointerEventType.PointerUp, eventData);
		
	}

	private void processEvent(PointerEventType eventType, PointerEventData eventData) {
		if (eventsToAction != null) {
			// Keys are unique, so at most one pair can match the event type.
			foreach (KeyValuePair<PointerEventType, FunctionSoundPair> evt in eventsToAction) {
				if (evt.Key == eventType) {
					Button button = this.GetComponent<Button>();
					// A non-interactable button suppresses both the sound and the callback.
					if(button != null && !button.interactable) {
						return;
					}
					if (evt.Value != null) {
						if (!string.IsNullOrEmpty (evt.Value.soundName)) {
							SoundManager.PlaySFX (evt.Value.soundName);
						}
						evt.Value.function ();
						break;
					}
				}
			}
		}
	}



	class FunctionSoundPair {
		public UnityAction function;
		public string soundName;

		public FunctionSoundPair(UnityAction function, string soundName) {
			this.function = function;
			this.soundName = soundName;
		}
	}

	// use overRideTouchToClick to get PointerClick -- use this for special buttons
	public void setCallbackFunction(PointerEventType eventType, UnityAction callBackToSet, string buttonSound = ""){
		if (eventsToAction == null) {
			eventsToAction = new Dictionary<PointerEventType, FunctionSoundPair>();
		}

		//If we are overiding all the time, just insert a new one
		if (PersistantData.instance.overrideTouchToClick) {
			// In override mode, only PointerClick is handled; other event types are not stored at
			// all.
			if(eventType == PointerEventType.PointerClick){
				Button button = this.GetComponent<Button>();
				if(button != null ){
					// Replaces any earlier onClick listeners, and clearing the dictionary keeps
					// the same press from also firing a stored pointer callback.
					button.onClick.RemoveAllListeners();
					if(!string.IsNullOrEmpty(buttonSound)){
						button.onClick.AddListener(() => {SoundManager.PlaySFX (buttonSound); callBackToSet();});
					}else{
						button.onClick.AddListener(callBackToSet);  
						
					}
					if(eventsToAction != null){
						eventsToAction.Clear ();
					}
					
				}
			}
		}else{
			pointerEventType = eventType.ToString ();
			// Adds the handler once per call, so RemoveAll in removeAllPointerEvents is needed to
			// drop every copy.
			ApplicationManager.instance.pointerEventHandlers.Add (this);
			// Registering the same event type again replaces the earlier callback.
			if(eventsToAction.ContainsKey (eventType)) {
				eventsToAction.Remove (eventType);
			}
			
			eventsToAction.Add (eventType, new FunctionSoundPair (callBackToSet, buttonSound));
		}

	}

	public void removeAllPointerEvents() {
		if (eventsToAction != null) {
			eventsToAction.Clear ();
		}
		ApplicationManager.instance.pointerEventHandlers.RemoveAll (handler => handler == this);
		Button button = this.GetComponent<Button>();
		if(button != null ){
			button.onClick.RemoveAllListeners ();
		}
	}

	// use only on declared buttons
	public void overrideTouchToClick( ){


		Button button = this.GetComponent <Button>();
		if (button != null) {
			button.onClick.RemoveAllListeners();
			// Only one entry is moved before the break, and Dictionary order is not defined, so
			// with several entries which callback ends up on onClick is not fixed.
			foreach (KeyValuePair<PointerEventType, FunctionSoundPair> evt in eventsToAction) {
				if (!string.IsNullOrEmpty (evt.Value.soundName)) {
					// we have to grab variables on local call stack for scope
					string sound = evt.Value.soundName;
					UnityAction callBack = evt.Value.function;
					button.onClick.AddListener(() => {SoundManager.PlaySFX (sound); callBack();});
				} else {
                    button.onClick.AddListener(evt.Value.function);
				}
				break;
			}
			if(eventsToAction != null){
				// The remaining callbacks are discarded, so after this the button responds only
				// through onClick.
				eventsToAction.Clear();
			}
			
		}
	}
	
	public void OnPointerClick(PointerEventData eventData) {
		processEvent (PointerEventType.PointerClick, eventData);
		
	}
}
