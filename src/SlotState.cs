/// <summary>
/// A tier's lock button shows only while its state is AVAILABLE.
/// </summary>
public enum SlotState
{
	UNAVAILABLE,
	LOCKED,
	AVAILABLE,
	OPEN
}
