/// <summary>
/// The computer player to instantiate (PlayerActionManager.instantiateAIPlayer). medium is the
/// default of a new configuration.
/// </summary>
public enum AIType {
	medium,
	turtle,
	aggressive
}
