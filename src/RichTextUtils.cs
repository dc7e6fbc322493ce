using UnityEngine;

public static class RichTextUtils {

	/// <summary>
	/// The colour as RRGGBBAA hex digits, for a rich-text &lt;color=#...&gt; tag.
	/// </summary>
	public static string ColorToRGBAHex(Color32 color){
		return color.r.ToString ("X2") + color.g.ToString ("X2") + color.b.ToString ("X2") + color.a.ToString ("X2");
	}
}
