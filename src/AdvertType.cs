/// <summary>
/// Two values, TOKEN and LIFE. TOKEN is the default, zero.
/// </summary>
public enum AdvertType
{
	TOKEN,
	LIFE
}
