using System;

/// <summary>
/// An amount of one resource, e.g. a requirement of an ExchangeOrder.
/// </summary>
[Serializable]
public class ResourceQuantity {
	public ResourceType type;
	public int quantity;
}
