using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public static class ButtonExtensions {

	/// <summary>
	/// Tag that marks a child Text as the secondary "ignore" text, which the regular text helpers
	/// skip.
	/// </summary>
	const string TEXT_IGNORE = "IgnoreSetText";

	/// <summary>
	/// Used for passing the callback in functions below.
	/// </summary>
	delegate void CallBack(Button button = null);

	/// <summary>
	/// Gets the text from the Button with setText.
	/// </summary>
	/// <returns>The text from the button.</returns>
	/// <param name="button">This button.</param>
	/// <param name="getIgnoreText">If set to <c>true</c> get ignore text.</param>
	public static string getText(this UnityEngine.UI.Button button, bool getIgnoreText = false)
	{
		// !!IMPORTANT!!
		// Texts inside the button's hierarchy have to be activeSelf otherwise they will not be considered.
		// This is true about both text and it's parent. Remember in the end to reset it to it's original value.

		string text = string.Empty;

		// If there is a button and a gameobject of the button is not null...
		if (button != null && button.gameObject != null)
		{
			// Store the original button gameobject's activeSelf value
			// Since we need to cycle through all button's texts to find the one we need and turn everything on whether active or not.
			bool buttonActive = button.gameObject.activeSelf;

			// Inactive objects are made active for the scan; the original state is restored
			// afterwards.
			button.gameObject.SetActive(true);

			// Get all of the button's texts no matter active or not.
			Text[] texts = button.gameObject.GetComponentsInChildren<Text>(true);

			// Foreach of those texts...
			foreach (Text t in texts)
			{
				// Each text's own active state is saved so it can be restored after the read.
				bool originalTextActive = t.gameObject.activeSelf;
					
				// Important!
				t.gameObject.SetActive(true);
				
				// If we are fetching the IGNORE text gameObject TAG and not the actual real text gameObject 
				// and the tag of the curren text gameObject is == TEXT_IGNORE...
				if (getIgnoreText && t.tag == TEXT_IGNORE)
				{
					// We found it! Fetch the text.
					text = t.text;
				}
					
				// In the other case if we are getting the real text 
				// and the tag of the curren text gameObject is NOT TEXT_IGNORE...
				else if (!getIgnoreText && t.tag != TEXT_IGNORE)
				{
					// With several untagged texts the last one in hierarchy order wins, and with
					// no match the result is empty.
					text = t.text;
				}
					
				// Reset the text
				t.gameObject.SetActive(originalTextActive);
					
			}
				
			// Reset ti's original activeSelf value
			button.gameObject.SetActive(buttonActive);
		}
		
		// The result is empty when button is null or no matching text exists.
		return text;
	}
		
/// <summary>
/// Sets the text of the Button. Simple as that.
/// </summary>
/// <param name="button">This button.</param>
/// <param name="text">Text.</param>
/// <param name="clearIgnoreText">If set to <c>true</c> clear ignore text.</param>
	public static void setText(this UnityEngine.UI.Button button, string text, bool clearIgnoreText = false)
	{
		// !!IMPORTANT!!
		// Texts inside the button's hierarchy have to be activeSelf otherwise they will not be considered.
		// This is true about both text and it's parent. Remember in the end to reset it to it's original value.
		
		if (button != null && button.gameObject != null)
		{
			bool buttonActive = button.gameObject.activeSelf;
			
			button.gameObject.SetActive(true);
			
			Text[] texts = button.gameObject.GetComponentsInChildren<Text>(true);
			
			foreach (Text t in texts)
			{
				bool originalTextActive = t.gameObject.activeSelf;
					
				// Important!
				t.gameObject.SetActive(true);
			
				// This is the actual text we are aiming for :)
				// Check the tag!
				if (t.tag != TEXT_IGNORE)
				{
					// Writes to every untagged text, not just the first one found.
					t.text = text;
				}
				else if (clearIgnoreText)
				{
					// Reset everything no matter what.
					t.text = string.Empty;
				}
			
				// Reset the text
				t.gameObject.SetActive(originalTextActive);
					
			}
				
			// Reset it
			button.gameObject.SetActive(buttonActive);
		}
		
	}
	
	/// <summary>
	/// Sets the text. The Ignore Text. Make sure there is a text you want to ignore.
	/// </summary>
	/// <param name="button">This button.</param>
	/// <param name="text">Text.</param>
	/// <param name="clearRegularText">If set to <c>true</c> clear regular text.</param>
	public static void setIgnoreText(this UnityEngine.UI.Button button, string text, bool clearRegularText = false)
	{
		
		// !!IMPORTANT!!
		// Texts inside the button's hierarchy have to be activeSelf otherwise they will not be considered.
		// This is true about both text and it's parent. Remember in the end to reset it to it's original value.
		
		if (button != null && button.gameObject != null)
		{
			bool buttonActive = button.gameObject.activeSelf;
			
			button.gameObject.SetActive(true);
			
			Text[] texts = button.gameObject.GetComponentsInChildren<Text>(true);
			
			foreach (Text t in texts)
			{
				bool originalTextActive = t.gameObject.activeSelf;
					
				// Important!
				t.gameObject.SetActive(true);
			
				// This is the actual text we are aiming for :)
				// Check the tag!
				if (t.tag == TEXT_IGNORE)
				{
					// Writes to every text tagged TEXT_IGNORE; if there is none, nothing is
					// written.
					t.text = text;
				}
				else if (clearRegularText)
				{
					t.text = string.Empty;
				}
				
			
				// Reset the text
				t.gameObject.SetActive(originalTextActive);
					
			}
				
			// Reset it
			button.gameObject.SetActive(buttonActive);
		}
		
	}
		
	/// <summary>
	/// Set the text color of a button including possibly the ignore text.
	/// </summary>
	/// <param name="button">This button.</param>
	/// <param name="color">Color.</param>
	/// <param name="alsoSetIgnoreTextColor">If set to <c>true</c> also set ignore text color.</param>
	/// <param name="onlySetIgnoreTextColor">If set to <c>true</c> only set ignore text color.</param>
	public static void setTextColor(this UnityEngine.UI.Button button, Color color, bool alsoSetIgnoreTextColor = false, bool onlySetIgnoreTextColor = false)
	{
		// !!IMPORTANT!!
		// Texts inside the button's hierarchy have to be activeSelf otherwise they will not be considered.
		// This is true about both text and it's parent. Remember in the end to reset it to it's original value.
		
		if (button != null && button.gameObject != null)
		{
			bool buttonActive = button.gameObject.activeSelf;
			
			button.gameObject.SetActive(true);
			
			Text[] texts = button.gameObject.GetComponentsInChildren<Text>(true);
			
			foreach (Text t in texts)
			{
				bool originalTextActive = t.gameObject.activeSelf;
				
				// Important!
				t.gameObject.SetActive(true);
				
				// This is the actual text we are aiming for :)
				
				// Unsafe
				if (t != null)
				{
					// Check the tag!
					if (t.tag == TEXT_IGNORE && alsoSetIgnoreTextColor)
					{
						// When onlySetIgnoreTextColor is true only tagged texts change, and only
						// if alsoSetIgnoreTextColor is true as well.
						t.color = new Color(color.r, color.g, color.b, color.a);
					}
					else if (!onlySetIgnoreTextColor)
					{
						t.color = new Color(color.r, color.g, color.b, color.a);
					}
				}
				
				// Reset the text
				t.gameObject.SetActive(originalTextActive);
				
			}
			
			// Reset it
			button.gameObject.SetActive(buttonActive);
		}
	}
		
/// <summary>
/// Sets the color.
/// </summary>
/// <param name="button">This button.</param>
/// <param name="color">Color.</param>
/// <param name="ignoreText">If set to <c>true</c> the text color is left unchanged.</param>
	public static void setColor(this UnityEngine.UI.Button button, Color color, bool ignoreText = true)
	{
		
		// Colors of Buttons consists of 2 parts for now... The image and the text

		// !!IMPORTANT!!
		// Texts inside the button's hierarchy have to be activeSelf otherwise they will not be considered.
		// This is true about both text and it's parent. Remember in the end to reset it to it's original value.
		
		if (button != null && button.gameObject != null)
		{
			bool buttonActive = button.gameObject.activeSelf;
			
			button.gameObject.SetActive(true);
			
			// Images
			
			// The image in inside Selectable, not UI.image!
			if (button.image != null)
			{
				button.image.color = new Color(color.r, color.g, color.b, color.a);
			}
			
			// TEXTS
			
			if(ignoreText == false)
			{
				// This search only finds an active text, and if the first active text found is
				// tagged TEXT_IGNORE, no text is coloured.
				Text buttonText = button.gameObject.GetComponentInChildren<Text>();
				
				if (buttonText != null) // Unsafe...
				{
					// Check the tag!
					if (buttonText.tag != TEXT_IGNORE)
					{
						buttonText.color = new Color(color.r, color.g, color.b, color.a);
					}
				}
			}
			
			button.gameObject.SetActive(buttonActive);
		}
	}
		
/// <summary>
/// Enables the text.
/// </summary>
/// <param name="button">This button.</param>
/// <param name="textEnabled">If set to <c>true</c> text enabled.</param>
	public static void enableText(this UnityEngine.UI.Button button, bool textEnabled)
	{
		if (button != null && button.gameObject != null)
		{
			// Inactive texts are included, so a text deactivated by an earlier call is found again.
			Text buttonText = button.gameObject.GetComponentInChildren<Text>(true);
			
			if (buttonText != null) // Unsafe...
			{
				// Check the tag!
				if (buttonText.tag != TEXT_IGNORE)
				{
					if (textEnabled)
					{
						
						// A lerp factor of 1 simply returns the target, so this restores full alpha;
						// the text deactivated below is activated again.
						buttonText.color = Color.Lerp(buttonText.color, new Color(buttonText.color.r, buttonText.color.g, buttonText.color.b, 1), 1);
						buttonText.gameObject.SetActive(true);
					}
					else
					{
						// Set it lower
						buttonText.color = new Color(buttonText.color.r, buttonText.color.g, buttonText.color.b, 0.5f);
						buttonText.gameObject.SetActive(false);
					}
				}
			}
		}
	}
		
/// <summary>
/// Intersects two buttons
/// </summary>
/// <returns><c>true</c>, if with was intersectsed, <c>false</c> otherwise.</returns>
/// <param name="button">This button.</param>
/// <param name="otherButton">Other button.</param>
	public static bool intersects(this UnityEngine.UI.Button button, UnityEngine.UI.Button otherButton)
	{
		// Returns false when button is null; otherButton must not be null.
		bool interSects = false;

		if (button != null && button.gameObject != null)
		{
			RectTransform rectTransformA = (RectTransform)button.transform;
			// Both buttons must sit on RectTransforms in the same parent space, since local
			// positions are compared.
			RectTransform rectTransformB = (RectTransform)otherButton.transform;
			
			// Intersection calculation semplified. We are dealing with x and y of UI, not z.
			if (rectTransformA.localPosition.x + rectTransformA.rect.width * rectTransformA.localScale.x < rectTransformB.localPosition.x ||
			    rectTransformB.localPosition.x + rectTransformB.rect.width * rectTransformB.localScale.x  < rectTransformA.localPosition.x ||
			    rectTransformA.localPosition.y + rectTransformA.rect.height * rectTransformA.localScale.y  < rectTransformB.localPosition.y ||
			    rectTransformB.localPosition.y + rectTransformB.rect.height * rectTransformB.localScale.y < rectTransformA.localPosition.y)
			{
				// Not intersecting at all
				interSects = false;
			}
			else
			{
				interSects = true;
			}
		}
		
		return interSects;
	}
		
/// <summary>
/// Types out the text.
/// </summary>
/// <param name="text">This text.</param>
/// <param name="message">Message.</param>
	public static void typeOutText(this Text text, string message)
	{
		Typewriter tw = text.gameObject.GetComponent<Typewriter>();
		
		if (tw == null)
		{
			// Not there, add it via code then
			tw = text.gameObject.AddComponent<Typewriter>();
			
			// Only set up when the component is first added, so an existing Typewriter keeps its
			// own settings.
			tw.fadeManager = new Typewriter.AlphaEntryManager();
			tw.ignoreTimeScale = true;
			
			// Ignores the timeScale, so it also works while paused.
		}
		
		tw.BeginDisplayMode (message);
	}
		
/// <summary>
/// Types out the text.
/// </summary>
/// <param name="button">This button.</param>
/// <param name="message">Message.</param>
	public static void typeOutText(this Button button, string message)
	{
		// Uses the first active Text found, whether or not it is tagged TEXT_IGNORE.
		Text text = button.GetComponentInChildren<Text>();
		
		if (text != null)
		{
			Typewriter tw = text.gameObject.GetComponent<Typewriter>();
			
			if (tw == null)
			{
				// Not there, add it via code then
				tw = text.gameObject.AddComponent<Typewriter>();
				
				tw.fadeManager = new Typewriter.AlphaEntryManager();
				tw.ignoreTimeScale = true;
				
				// Ignores the timeScale, so it also works while paused.
			}
			
			tw.BeginDisplayMode (message);
		}
	}
		
/// <summary>
/// Sets the pointer event. (PointerDown, PointerUp, PointerEnter, PointerExit, etc);
/// </summary>
/// <param name="button">This button.</param>
/// <param name="eventType">What event the callback needs to be remembered and invoked upon for this button: PointerDown, PointerUp, PointerEnter, PointerExit, etc.</param>
/// <param name="callback">Callback.</param>
/// <param name="buttonSound">Default sound name.</param>
	public static void setPointerEvent(this Button button, PointerEventType eventType, UnityAction callback, string buttonSound="")
	{
		// Clears every existing pointer callback first, so only this one event stays bound.
		button.removeAllPointerEvents();
		
		PointerEventHandler eventHandler = button.gameObject.GetComponent<PointerEventHandler>();
		
		if (eventHandler == null)
		{
			eventHandler = button.gameObject.AddComponent<PointerEventHandler>();
		}
		
		eventHandler.setCallbackFunction(eventType, callback, buttonSound);
		
	}
		
/// <summary>
/// Removes all pointer events. Reset.
/// </summary>
/// <param name="button">This button.</param>
	public static void removeAllPointerEvents(this Button button)
	{
		PointerEventHandler eventHandler = button.gameObject.GetComponent<PointerEventHandler>();
		
		if (eventHandler != null)
		{
			eventHandler.removeAllPointerEvents();
		}
	}
}
