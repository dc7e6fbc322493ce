/// <summary>
/// The kind of item a MarketEntry sells.
/// </summary>
public enum MarketEntryType {
	ship,
	map
}
