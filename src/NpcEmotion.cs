/// <summary>
/// The portrait shown for a brief character (BriefSlot.assignCharacterEmotion).
/// </summary>
public enum NpcEmotion {
	defaultExpression,
	happy,
	worried,
	angry
}
