/*
 * Shows a character portrait in a briefing UI slot, made of a face image, a separate mouth overlay
 * and a name label. assignCharacterToSlot loads the character's default face, open-mouth sprite,
 * name and name color. assignCharacterEmotion swaps the face and makes it visible. characterSpeak
 * is a coroutine that blinks the mouth while characterIsSpeaking stays true. Both images start
 * hidden in Awake, and assignCharacterToSlot never activates the face, so it appears only once
 * assignCharacterEmotion runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class BriefSlot : MonoBehaviour {

	public Image border;

	public Image characterSlot;
	public Image mouthSlot;
	public Image background;

	public Image nameBG;
	public Text characterName;

	void Awake () {
		characterSlot.gameObject.SetActive (false); 
		mouthSlot.gameObject.SetActive (false); 
	}

	public void assignCharacterToSlot (NpcConfiguration character, Sprite characterBackground = null) {

		if (character != null) {
			Animator anim = characterSlot.GetComponent<Animator>();
			if (anim != null) {
				anim.SetTrigger("AnimateOpen"); 
			}
			characterSlot.sprite = character.defaultExpression;
			mouthSlot.sprite = character.openMouth;
		} else {
			// A null character hides the face and clears both sprites, but the name label keeps
			// its previous text and color.
			characterSlot.gameObject.SetActive (false); 
			characterSlot.sprite = null;
			mouthSlot.sprite = null; 
		}

		// The background changes only when a sprite is passed; null keeps the current one.
		if (characterBackground != null) {
			background.sprite = characterBackground;
		}

		if (character != null) {
			characterName.text = character.firstName + " " + character.lastName;
			characterName.color = character.color;
		}
	}

	bool characterSpeaking;

	public bool characterIsSpeaking {
		get { return characterSpeaking; }
		set { characterSpeaking = value; }
	}

	public void assignCharacterEmotion (NpcConfiguration character, NpcEmotion emotion)
	{
		characterSlot.gameObject.SetActive (true);

		// Emotions other than these four leave the current face sprite unchanged, though the slot
		// is still activated above.
		switch (emotion) {
		case NpcEmotion.angry:
			characterSlot.sprite = character.angry; 
			break;
		case NpcEmotion.worried:
			characterSlot.sprite = character.worried; 
			break;
		case NpcEmotion.defaultExpression:
			characterSlot.sprite = character.defaultExpression; 
			break;
		case NpcEmotion.happy:
			characterSlot.sprite = character.happy; 
			break;

		default:
			break;
		}
	}


	/// <summary>
	/// Callers stop the loop by setting characterIsSpeaking to false; the mouth then hides once the
	/// current wait ends. Each wait is 0.08 to 0.2 seconds.
	/// </summary>
	public IEnumerator characterSpeak () {
		characterSpeaking = true;

		while (characterIsSpeaking) {
			mouthSlot.gameObject.SetActive (!mouthSlot.gameObject.activeSelf);
			yield return new WaitForSeconds(UnityEngine.Random.Range (0.08f, 0.2f));
		}

		mouthSlot.gameObject.SetActive (false);
	}
}
