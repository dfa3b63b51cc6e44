/// <summary>
/// Three values. CURRENT is the default, zero.
/// </summary>
public enum BuildType
{
	CURRENT,
	DEV,
	LEGACY
}
