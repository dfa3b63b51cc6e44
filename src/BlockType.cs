/// <summary>
/// NONE, zero, marks an empty slot, which shows no icon.
/// </summary>
public enum BlockType
{
	NONE,
	CRATE,
	GIRAFFE,
	GOLDEN_TICKET
}
