/// <summary>
/// Three values. AVAILABLE is the default, zero, and UNAVAILABLE is two.
/// </summary>
public enum AdvertState
{
	AVAILABLE,
	COUNTDOWN,
	UNAVAILABLE
}
