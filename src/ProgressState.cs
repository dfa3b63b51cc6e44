/// <summary>
/// Three values. LOCKED is the default, zero, and COMPLETE is two.
/// </summary>
public enum ProgressState
{
	LOCKED,
	AVAILABLE,
	COMPLETE
}
