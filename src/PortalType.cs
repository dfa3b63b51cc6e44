/// <summary>
/// Two values. ENTRANCE is the default, zero, and EXIT is one.
/// </summary>
public enum PortalType
{
	ENTRANCE,
	EXIT
}
