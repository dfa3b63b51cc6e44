// The host's part: builds the scene's root objects in code, as the game's scene holds them, and sets
// their inspector fields.
using UnityEngine;

namespace Example
{
	public static class Scene
	{
		public static void Build()
		{
			var camera = new GameObject("Main Camera") { tag = "MainCamera" };
			camera.transform.position = new Vector3(0, 0, -10);
			camera.AddComponent<Camera>();

			var globals = new GameObject("Globals");
			globals.SetActive(false);
			Globals g = globals.AddComponent<Globals>();
			globals.AddComponent<InputManager>();
			globals.AddComponent<GameStateManager>();
			globals.AddComponent<BillingBehaviour>();
			globals.AddComponent<AnalyticsBehaviour>().googleAnalytics = globals.AddComponent<GoogleAnalyticsV4>();
			globals.AddComponent<AdvertBehaviour>();
			globals.AddComponent<ProgressManager>();
			globals.AddComponent<TutorialManager>().Panels = new TutorialPanelPair[0];
			globals.AddComponent<ConfigManager>();
			globals.AddComponent<BlockManager>();
			globals.AddComponent<GameTimeManager>();
			globals.AddComponent<CurrencyManager>();
			g.SoundEffects = globals.AddComponent<AudioLibrary>();
			g.Music = globals.AddComponent<MusicDriver>();
			globals.AddComponent<AudioSource>();
			globals.AddComponent<Director>();
			globals.AddComponent<EveryPlayIntegration>();

			camera.AddComponent<CameraDriver>();

			var canvas = new GameObject("CanvasGame", typeof(RectTransform));
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			canvas.AddComponent<CanvasGameDriver>();

			globals.SetActive(true);
			canvas.SetActive(true);
		}
	}
}
