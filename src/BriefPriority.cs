/// <summary>
/// Marks a brief that ends the level with a victory or a defeat; none is an ordinary brief.
/// </summary>
public enum BriefPriority {
	none,
	victory,
	defeat
}
