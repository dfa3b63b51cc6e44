/// <summary>
/// Two values, HORIZONTAL and VERTICAL. HORIZONTAL is the default, zero.
/// </summary>
public enum PlatformType
{
	HORIZONTAL,
	VERTICAL
}
