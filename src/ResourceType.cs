/// <summary>
/// A resource that drops in battle. The order matches ResourceManager's prefab list, which is indexed
/// by the value; the name is the inventory item id and the drop-rate key.
/// </summary>
public enum ResourceType {
	Cerium,
	Promethium,
	Scandium,
	Dysprosium,
	Terbium
}
