using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host: does the engine's part around the game. It starts the game at build index 0 and reads commands,
/// one a line (screen, click, tap, drag, key, type, wait, seed, pause, resume, quit; other lines go to the in-game console).
/// Tests call the same class.
/// </summary>
public class Host
{
	/// <summary>Game time run after each command, so that the game reacts.</summary>
	public float settleSeconds = 1f;
	readonly TextWriter output;

	public Host(TextWriter output = null)
	{
		this.output = output ?? Console.Out;
	}

	/// <summary>Registers the scenes and loads build index 0, as the engine does.</summary>
	public void Start()
	{
		Engine.Reset();
		Scenes.Register();
		Engine.LoadNow(Engine.SceneName(0));
		Engine.Run(settleSeconds);
	}

	/// <summary>Runs one command; false once the program should end.</summary>
	public bool Execute(string line)
	{
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#")) return true;
		string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Substring(words[0].Length).Trim();
		switch (words[0])
		{
			case "quit":
				return false;
			case "screen":
				output.Write(Screen());
				return true;
			case "wait":
				Engine.Run(Number(words, 1, 1f));
				return true;
			case "pause":
				// The app goes to the background: no frames run until it comes back.
				Engine.Pause(true);
				return true;
			case "resume":
				Engine.Pause(false);
				break;
			case "seed":
				// Repeatable runs: the game's randomness (deals, bots' choices, dice seeds) follows from here.
				UnityEngine.Random.InitState((int)Number(words, 1, 0f));
				return true;
			case "click":
				Click(rest);
				break;
			case "tap":
				Tap(words[1], Number(words, 2, 0.1f));
				break;
			case "drag":
				Drag(Number(words, 1, 0f), Number(words, 2, 0f));
				break;
			case "key":
				Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
				break;
			case "type":
				Type(words[1], rest.Substring(words[1].Length).Trim());
				break;
			default:
				Opencoding.CommandHandlerSystem.CommandHandlers.Execute(line);
				break;
		}
		Engine.Run(settleSeconds);
		return true;
	}

	/// <summary>The program ends (quit or end of input) as an app does on a device: it goes to the background, then quits.</summary>
	public void Quit()
	{
		Engine.Pause(true);
		Engine.Quit();
	}

	static float Number(string[] words, int index, float fallback) =>
		words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : fallback;

	static IEnumerable<GameObject> Active() => UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject);

	/// <summary>Presses the active UI element of that name or tag: pointer down, up, click.</summary>
	public void Click(string nameOrTag)
	{
		GameObject target = Active().Where(g => g.name == nameOrTag || g.tag == nameOrTag)
			.OrderByDescending(g => g.GetComponent<Selectable>() != null || g.GetComponent<IPointerClickHandler>() != null || g.GetComponent<IPointerDownHandler>() != null)
			.FirstOrDefault();
		if (target == null) { output.WriteLine("no active element: " + nameOrTag); return; }
		var data = new PointerEventData(EventSystem.current);
		// The finger is on the element (over UI) while it is pressed, as on a device: code run by the click reads it.
		Vector2 p = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
		EventSystem.pointerOverUI = true;
		Touch(p, Vector2.zero, TouchPhase.Began);
		ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
		Engine.Frame();
		Touch(p, Vector2.zero, TouchPhase.Ended);
		ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
		Input.touches = new Touch[0];
		EventSystem.pointerOverUI = false;
	}

	static Vector2 ScreenPoint(GameObject go)
	{
		Camera cam = Camera.main;
		if (cam != null) return cam.WorldToScreenPoint(go.transform.position);
		return new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
	}

	/// <summary>Touches the world object of that name, held that long.</summary>
	public void Tap(string name, float seconds)
	{
		GameObject target = Active().FirstOrDefault(g => g.name == name && g.GetComponent<Collider>() != null)
			?? Active().FirstOrDefault(g => g.name == name);
		if (target == null) { output.WriteLine("no such object: " + name); return; }
		Physics.pointed = target.GetComponentInChildren<Collider>();
		Vector2 p = ScreenPoint(target);
		Touch(p, Vector2.zero, TouchPhase.Began);
		Engine.Frame();
		float end = Time.unscaledTime + seconds;
		while (Time.unscaledTime < end)
		{
			Touch(p, Vector2.zero, TouchPhase.Stationary);
			Engine.Frame();
		}
		Touch(p, Vector2.zero, TouchPhase.Ended);
		Engine.Frame();
		Input.touches = new Touch[0];
		Physics.pointed = null;
	}

	/// <summary>Swipes one finger by (dx, dy) pixels over a few frames.</summary>
	public void Drag(float dx, float dy)
	{
		const int steps = 10;
		Vector2 p = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
		Vector2 d = new Vector2(dx, dy) / steps;
		Touch(p, Vector2.zero, TouchPhase.Began);
		Engine.Frame();
		for (int i = 0; i < steps; i++)
		{
			p += d;
			Touch(p, d, TouchPhase.Moved);
			Engine.Frame();
		}
		Touch(p, Vector2.zero, TouchPhase.Ended);
		Engine.Frame();
		Input.touches = new Touch[0];
	}

	static void Touch(Vector2 position, Vector2 delta, TouchPhase phase)
	{
		Input.touches = new[] { new UnityEngine.Touch { fingerId = 0, position = position, deltaPosition = delta, phase = phase, deltaTime = Engine.frameStep, tapCount = 1 } };
		Input.mousePosition = position;
	}

	/// <summary>Presses a key for one frame.</summary>
	public void Key(KeyCode key)
	{
		Input.PressKey(key);
		Engine.Frame();
		Input.ReleaseKey(key);
	}

	/// <summary>Sets the text of that InputField and ends the edit (or sets that Slider's value).</summary>
	public void Type(string name, string text)
	{
		InputField field = Active().Select(g => g.GetComponent<InputField>()).FirstOrDefault(f => f != null && f.name == name)
			?? Active().Select(g => g.GetComponent<InputField>()).FirstOrDefault(f => f != null && f.tag == name);
		if (field == null && Active().Select(g => g.GetComponent<Slider>()).FirstOrDefault(s => s != null && s.name == name) is Slider slider)
		{
			// A slider is dragged to that value (its On Value Changed runs).
			slider.value = float.Parse(text, CultureInfo.InvariantCulture);
			return;
		}
		if (field == null) { output.WriteLine("no input field: " + name); return; }
		field.text = text;
		field.onEndEdit.Invoke(text);
	}

	/// <summary>What a player would see: the active UI texts, buttons, input fields, and the world's territories.</summary>
	public string Screen()
	{
		var sb = new StringBuilder();
		sb.AppendLine("== screen (" + Application.loadedLevelName + ", t=" + Time.time.ToString("F1", CultureInfo.InvariantCulture) + ")");
		sb.AppendLine("orientation " + UnityEngine.Screen.orientation);
		var seen = new HashSet<Text>();
		foreach (GameObject go in Active())
		{
			if (go.GetComponent<Button>() is Button b)
			{
				Text[] labels = go.GetComponentsInChildren<Text>();
				foreach (Text l in labels) seen.Add(l);
				string label = string.Join(" | ", labels.Select(l => l.text).Where(s => !string.IsNullOrEmpty(s)));
				sb.AppendLine("button " + go.name + " [" + go.tag + "]" + (b.interactable ? "" : " (disabled)") + (label.Length > 0 ? ": " + label : ""));
			}
			else if (go.GetComponent<InputField>() is InputField f)
			{
				foreach (Text l in go.GetComponentsInChildren<Text>()) seen.Add(l);
				sb.AppendLine("input " + go.name + ": " + f.text);
			}
			else if (go.GetComponent<Slider>() is Slider s)
				sb.AppendLine("slider " + go.name + ": " + s.value.ToString("0.00", CultureInfo.InvariantCulture));
		}
		foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
			if (!seen.Contains(t) && !string.IsNullOrEmpty(t.text))
				sb.AppendLine("text " + t.name + ": " + t.text + (t.GetComponent<Outline>() is Outline o && o.enabled ? " (outlined)" : ""));
		// Profile pictures (friend slots on a canvas): the sprite shown.
		foreach (FriendSlot f in UnityEngine.Object.FindObjectsOfType<FriendSlot>())
			if (f.image != null && f.image.gameObject.activeInHierarchy && f.image.sprite != null && f.image.color.a > 0f && f.GetComponentInParent<Canvas>() != null)
				sb.AppendLine("picture " + f.name + ": " + f.image.sprite.name);
		// The view: the territory nearest the middle of the main camera's picture (nothing is rendered here).
		Camera view = Camera.main;
		Territory facing = view == null ? null : UnityEngine.Object.FindObjectsOfType<Territory>().Where(t => t.centerPoint != null)
			.OrderBy(t => Vector3.Angle(view.transform.forward, t.centerPoint.position - view.transform.position)).FirstOrDefault();
		if (facing != null) sb.AppendLine("view: facing " + facing.name);
		foreach (Territory t in UnityEngine.Object.FindObjectsOfType<Territory>())
		{
			Player owner = t.currentOwner;
			string who = owner == null ? "none" : owner.friendlyName + (owner.isHuman && !owner.isRemote ? " (human)" : string.Empty);
			sb.AppendLine("territory " + t.name + ": " + who + ", " + t.getNumberOfArmies() + " armies");
		}
		return sb.ToString();
	}
}
