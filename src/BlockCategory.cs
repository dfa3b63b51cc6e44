/// <summary>
/// Five values. HELPFUL is zero and ALL is four, the last.
/// </summary>
public enum BlockCategory
{
	HELPFUL,
	FUN,
	SILVER,
	GOLD,
	ALL
}
