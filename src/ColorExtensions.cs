using UnityEngine;

public static class ColorExtensions {

	/// <summary>
	/// A copy of the colour with the alpha replaced.
	/// </summary>
	public static Color setAlpha(this Color color, float alpha){
		return new Color (color.r, color.g, color.b, alpha);
	}
}
