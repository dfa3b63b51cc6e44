/// <summary>
/// Two values, LEVEL and COMPLETION. LEVEL is the default, zero.
/// </summary>
public enum AdvertLocation
{
	LEVEL,
	COMPLETION
}
