/// <summary>
/// A tab of the market window; empty means no tab.
/// </summary>
public enum MarketTab {
	empty,
	games,
	store,
	resources,
	exchange,
	inventory,
	cards,
	fighters,
	maps,
	episodes,
	misc,
	campaign,
	profile
}
