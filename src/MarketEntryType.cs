/// <summary>
/// The kind of item a MarketEntry sells.
/// </summary>
public enum MarketEntryType {
	item,
	ship,
	map
}
