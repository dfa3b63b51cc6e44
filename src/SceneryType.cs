/// <summary>
/// Five values. STANDARD is the default, zero, and RETRO is four.
/// </summary>
public enum SceneryType
{
	STANDARD,
	FIRE,
	CANDY,
	ICE,
	RETRO
}
