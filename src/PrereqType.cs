/// <summary>
/// The condition a Prereq of an event-driven brief checks.
/// </summary>
public enum PrereqType {
	controlTerritory,
	controlContinent,
	numberOfTurns,
	playerOwnsExactly,
	playerOwnsLessThan,
	playerOwnsMoreThan,
	boolEquals,
	valueEquals,
	valueGreaterThan,
	valueLessThan
}
