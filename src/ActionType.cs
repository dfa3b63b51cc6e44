/// <summary>
/// Five action kinds. UNLOCK prices a tier's slot unlock through CostForAction.
/// </summary>
public enum ActionType
{
	UNLOCK,
	SHUFFLE,
	NUDGE,
	RESET,
	ADD_TIME
}
