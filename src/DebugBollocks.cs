/// <summary>
/// The debug overlay switch that the pause panel toggles.
/// </summary>
public static class DebugBollocks
{
	public static bool EnableGUI = false;
}
