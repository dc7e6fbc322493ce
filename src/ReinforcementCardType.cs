/// <summary>
/// The kind of a reinforcement card. The value is the card's index in CardManager.cardInstances,
/// and it is what MapState and PlayerAction.cards save.
/// </summary>
public enum ReinforcementCardType {
	iron,
	carbon,
	uranium
}
