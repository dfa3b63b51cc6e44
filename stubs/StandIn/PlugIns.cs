// Stand-in only (no Unity counterpart): clears the static state that the plug-in stand-ins keep
// (tweens, localisation, billing store, adverts, Everyplay, UniRate, pending answers), between tests.
namespace StandIn
{
	internal static class PlugIns
	{
		internal static void Reset()
		{
			Deferred.Reset();
			LeanTween.StandInReset();
			I2.Loc.LocalizationManager.StandInReset();
			BillingStore.Reset();
			Adverts.Reset();
			Everyplay.StandInReset();
			UniRate.StandInReset();
		}
	}
}
