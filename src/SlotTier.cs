/// <summary>
/// The tier is used to price and unlock slots. BRONZE is zero and ALL is three.
/// </summary>
public enum SlotTier
{
	BRONZE,
	SILVER,
	GOLD,
	ALL
}
