using System;
using System.Collections.Generic;

public static class TimeSpanExtensions {

	/// <summary>
	/// The two largest non-zero units of a span, e.g. "2 days, 3 hours", "5 minutes, 12 seconds" or
	/// "40 seconds". A negative span reads as "0 seconds".
	/// </summary>
	public static string ToReadableString(this TimeSpan span){
		if (span < TimeSpan.Zero) {
			span = TimeSpan.Zero;
		}

		List<string> parts = new List<string> ();
		addUnit (parts, (int)span.TotalDays, "day");
		addUnit (parts, span.Hours, "hour");
		addUnit (parts, span.Minutes, "minute");
		addUnit (parts, span.Seconds, "second");

		if (parts.Count == 0) {
			return "0 seconds";
		}
		if (parts.Count > 2) {
			parts.RemoveRange (2, parts.Count - 2);
		}
		return string.Join (", ", parts.ToArray ());
	}

	static void addUnit(List<string> parts, int amount, string unit){
		if (amount > 0) {
			parts.Add (amount + " " + unit + (amount == 1 ? string.Empty : "s"));
		}
	}
}
