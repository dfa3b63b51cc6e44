/// <summary>
/// A single value, PLACE, which is zero.
/// </summary>
public enum SlotMode
{
	PLACE
}
