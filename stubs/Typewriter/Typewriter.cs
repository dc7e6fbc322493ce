// Stand-in for the Typewriter text effect: writes a string into the Text on its object a few characters at a time
// over game time (or real time with ignoreTimeScale) until the whole string shows.
using System;
using UnityEngine;
using UnityEngine.UI;

public class Typewriter : MonoBehaviour
{
	public enum WriterState { Idle, Writing, Finished }

	// Fades each new character in; the text here has no per-character alpha, so it only marks the choice.
	public class AlphaEntryManager
	{
	}

	const float CharactersPerSecond = 40f;

	public AlphaEntryManager fadeManager;
	public bool ignoreTimeScale;

	string message = "";
	float shown;
	Action onFinished;

	public WriterState State { get; private set; } = WriterState.Idle;

	public void BeginDisplayMode(string text, Action onFinished = null)
	{
		message = text ?? "";
		this.onFinished = onFinished;
		shown = 0f;
		State = WriterState.Writing;
		Write(0);
		if (message.Length == 0) Finish();
	}

	public void FinishImmediate()
	{
		if (State != WriterState.Writing) return;
		Finish();
	}

	void Update()
	{
		if (State != WriterState.Writing) return;
		shown += CharactersPerSecond * (ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
		if (shown >= message.Length) Finish();
		else Write((int)shown);
	}

	void Finish()
	{
		Write(message.Length);
		State = WriterState.Finished;
		Action done = onFinished;
		onFinished = null;
		done?.Invoke();
	}

	void Write(int characters)
	{
		Text text = GetComponent<Text>();
		if (text != null) text.text = message.Substring(0, characters);
	}
}
