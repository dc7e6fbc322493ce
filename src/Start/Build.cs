using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers for the start's scene builders: they make in code the objects, components and inspector values
/// that the engine's scenes and prefabs held. Art is blank.
/// </summary>
public static class Build
{
	/// <summary>A scene object, under parent if given.</summary>
	public static GameObject Object(string name, Transform parent = null, string tag = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		if (tag != null) go.tag = tag;
		return go;
	}

	/// <summary>An asset: it gets no messages until it is instantiated.</summary>
	public static GameObject Prefab(string name) => Engine.NewPrefab(name);

	/// <summary>A component on a new object (a scene object, or a prefab when asPrefab).</summary>
	public static T Component<T>(string name, Transform parent = null, bool asPrefab = false) where T : Component
	{
		GameObject go = asPrefab ? Prefab(name) : Object(name, parent);
		if (asPrefab && parent != null) go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	/// <summary>A UI object with a RectTransform.</summary>
	public static GameObject Ui(string name, Transform parent, string tag = null)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent, false);
		if (tag != null) go.tag = tag;
		return go;
	}

	public static Canvas Canvas(string name, Transform parent = null)
	{
		GameObject go = Ui(name, parent);
		return go.AddComponent<Canvas>();
	}

	public static Text Text(string name, Transform parent, string text = "", string tag = null)
	{
		Text t = Ui(name, parent, tag).AddComponent<Text>();
		t.text = text;
		return t;
	}

	public static Image Image(string name, Transform parent, string tag = null) => Ui(name, parent, tag).AddComponent<Image>();

	/// <summary>A button with an image and a label child.</summary>
	public static Button Button(string name, Transform parent, string tag = null, string label = null)
	{
		GameObject go = Ui(name, parent, tag);
		go.AddComponent<Image>();
		Button b = go.AddComponent<Button>();
		if (label != null) Text(name + "Label", go.transform, label);
		return b;
	}

	public static InputField InputField(string name, Transform parent, string tag = null)
	{
		GameObject go = Ui(name, parent, tag);
		go.AddComponent<Image>();
		return go.AddComponent<InputField>();
	}

	public static Slider Slider(string name, Transform parent, float min, float max, float value)
	{
		Slider s = Ui(name, parent).AddComponent<Slider>();
		s.minValue = min; s.maxValue = max; s.value = value;
		return s;
	}

	/// <summary>A blank sprite.</summary>
	public static Sprite Sprite(string name)
	{
		Sprite s = UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}

	public static Material Material(string name) => new Material(Shader.Find("Standard")) { name = name };
}
