/*
 * Each time the object is enabled, retypes the Text component's current content one character at a
 * time, textSpeed seconds apart, and starts over while repeat is set.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent (typeof (Text))]
public class TextDelayWriter : MonoBehaviour {

	Text textArea;
    public bool repeat;
    bool mutex;
    private string fullText;


	// The speed of the text
	[Range(0.0f, 5.0f)]
	public float textSpeed;

	void Start()
	{
	}

    public void addText(string additionalText)
    {
    }

    IEnumerator updateText()
    {
        // A run started while another is still typing waits here, so two coroutines never rewrite
        // the same text together.
        while (mutex)
            yield return null;
        mutex = true;
        textArea = GetComponent<Text>();
        do
        {
            fullText = textArea.text;
            textArea.text = string.Empty;
            foreach (char character in fullText)
            {
                textArea.text += character;
                yield return new WaitForSeconds(this.textSpeed);
            }
            // An empty text types nothing, so a repeating run waits a frame before it reads the text again.
            if (fullText.Length == 0)
                yield return null;
        } while (repeat);
        mutex = false;
    }

    void OnEnable()
    {
        StartCoroutine(updateText());
    }

    // A run cut off here gives back its full text and the flag, so the next enable types it again.
    void OnDisable()
    {
        StopAllCoroutines();
        if (mutex)
            textArea.text = fullText;
        mutex = false;
    }


}
