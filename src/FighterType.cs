/// <summary>
/// The size class of a fighter. The names are shown ("light Fighters:") and build section ids
/// ("light_fighters").
/// </summary>
public enum FighterType {
	light,
	medium,
	heavy
}
