/// <summary>
/// Four values, running from IDLE at zero to COMPLETE at three.
/// </summary>
public enum PlayerState
{
	IDLE,
	WALKING,
	JUMPING,
	COMPLETE
}
