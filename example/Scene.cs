// The host's part: builds the scene's root objects in code, as the game's scene holds them, and sets
// their inspector fields (art is a blank placeholder from Resources).
using System.Reflection;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Creates the camera, Globals and CanvasGame while they are inactive, fills in their fields,
	/// and only then activates them.
	/// </summary>
	public static class Scene
	{
		/// <summary>
		/// Resources.Load gives null for a missing path, which leaves that field null.
		/// </summary>
		static GameObject Prefab(string path) => Resources.Load<GameObject>(path);
		static AudioClip Clip(string name) => Resources.Load<AudioClip>("Audio/" + name);

		/// <summary>Sets a private [SerializeField] field, as the inspector does.</summary>
		static void Set(object target, string field, object value) =>
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

		/// <summary>The store's catalogue, as the platform's store lists it (marked paid: none).</summary>
		static void SetProducts()
		{
			// Each product id is this shared prefix followed by the product's own suffix.
			const string id = "com.welnevan.wonkytowerandroid";
			StandIn.BillingStore.SetProducts(
				StandIn.BillingStore.Product(id + "50unlocktokens", 1, "$0.99"),
				StandIn.BillingStore.Product(id + "150unlocktokens", 2, "$1.99"),
				StandIn.BillingStore.Product(id + "500unlocktokens", 5, "$4.99"),
				StandIn.BillingStore.Product(id + "replenishlives", 1, "$0.99"),
				StandIn.BillingStore.Product(id + "increaselivestier1", 2, "$1.99"),
				StandIn.BillingStore.Product(id + "increaselivestier2", 5, "$4.99"));
		}

		public static void Build()
		{
			// The purchase connectivity check (WebClient) goes through http_proxy: never off this machine.
			if (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("http_proxy")))
				System.Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:8765");
			SetProducts();
			var camera = new GameObject("Main Camera") { tag = "MainCamera" };
			// Components added to an inactive object don't get Awake until it is activated, so
			// every field below is set before any of the object's code runs.
			camera.SetActive(false);
			camera.transform.position = new Vector3(0, 0, -10);
			camera.AddComponent<Camera>().orthographicSize = 8f;
			CameraDriver cameraDriver = camera.AddComponent<CameraDriver>();
			// These rects run as x, y, width, height. The inner one spans 0.35 to 0.65 across and
			// 0.3 to 0.7 up, and the outer one spans 0.15 to 0.85 both ways.
			cameraDriver.FollowInnerBounds = new Rect(0.35f, 0.3f, 0.3f, 0.4f);
			cameraDriver.FollowOuterBounds = new Rect(0.15f, 0.15f, 0.7f, 0.7f);
			cameraDriver.PlacementDeadzone = new Rect(0.2f, 0.2f, 0.6f, 0.6f);

			var globals = new GameObject("Globals");
			globals.SetActive(false);
			Globals g = globals.AddComponent<Globals>();
			g.PlayerPrefab = Prefab("Prefabs/Player");
			// -1 has every bit set.
			globals.AddComponent<InputManager>().TapMask = -1;
			globals.AddComponent<GameStateManager>();
			globals.AddComponent<BillingBehaviour>();
			// The same GoogleAnalyticsV4 component that is added to Globals is handed to the
			// analytics behaviour.
			globals.AddComponent<AnalyticsBehaviour>().googleAnalytics = globals.AddComponent<GoogleAnalyticsV4>();
			globals.AddComponent<AdvertBehaviour>();
			globals.AddComponent<ProgressManager>();
			TutorialManager tutorials = globals.AddComponent<TutorialManager>();
			// There is one panel prefab for each of the six tutorial types.
			tutorials.Panels = new[]
			{
				new TutorialPanelPair { Type = TutorialType.HOW_TO_PLAY, PanelPrefab = Prefab("Prefabs/PanelPrefabs/Tutorial/pnlBasicTutorial") },
				new TutorialPanelPair { Type = TutorialType.FREE_TOKENS, PanelPrefab = Prefab("Prefabs/PanelPrefabs/Tutorial/pnlCurrencyTutorial") },
				new TutorialPanelPair { Type = TutorialType.GOLD_SILVER_SLOTS, PanelPrefab = Prefab("Prefabs/PanelPrefabs/Tutorial/pnlGoldSilverTutorial") },
				new TutorialPanelPair { Type = TutorialType.SHUFFLE, PanelPrefab = Prefab("Prefabs/PanelPrefabs/Tutorial/pnlShuffleTutorial") },
				new TutorialPanelPair { Type = TutorialType.MULTI_TOUCH, PanelPrefab = Prefab("Prefabs/PanelPrefabs/Tutorial/pnlMultitouchTutorial") },
				new TutorialPanelPair { Type = TutorialType.BONUS, PanelPrefab = Prefab("Prefabs/PanelPrefabs/Tutorial/pnlBonusTutorial") },
			};
			tutorials.CanvasPrefab = Prefab("Prefabs/PanelPrefabs/CanvasTutorial");
			tutorials.UnlockPrefab = Prefab("Prefabs/PanelPrefabs/Tutorial/pnlNewBlock");
			globals.AddComponent<ConfigManager>();
			globals.AddComponent<BlockManager>().ExplosionPrefab = Prefab("Prefabs/Explosion");
			globals.AddComponent<GameTimeManager>();
			globals.AddComponent<CurrencyManager>();
			AudioLibrary sounds = globals.AddComponent<AudioLibrary>();
			// These three fields are private and set by reflection; the fields below are public
			// and set directly.
			Set(sounds, "successClips", new[] { Clip("success") });
			Set(sounds, "clickClips", new[] { Clip("click") });
			Set(sounds, "woodCollision", new[] { Clip("wood") });
			sounds.buyKey = new[] { Clip("buyKey") };
			sounds.unlockSlot = new[] { Clip("unlockSlot") };
			sounds.tap = Clip("tap");
			sounds.clickFail = Clip("clickFail");
			sounds.openChest1 = Clip("openChest1");
			sounds.openChest2 = Clip("openChest2");
			sounds.selectBlock = Clip("selectBlock");
			sounds.getBonusStar = Clip("getBonusStar");
			sounds.getFinalStar = Clip("getFinalStar");
			g.SoundEffects = sounds;
			globals.AddComponent<AudioSource>().clip = Clip("music");
			g.Music = globals.AddComponent<MusicDriver>();
			globals.AddComponent<Director>();
			globals.AddComponent<EveryPlayIntegration>();

			var canvas = new GameObject("CanvasGame", typeof(RectTransform));
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>().worldCamera = camera.GetComponent<Camera>();
			CanvasGameDriver canvasDriver = canvas.AddComponent<CanvasGameDriver>();
			canvasDriver.TitlePrefab = Prefab("Prefabs/PanelPrefabs/Menu/pnlTitle");
			canvasDriver.CanvasPrefab = Prefab("Prefabs/PanelPrefabs/CanvasOverlay");
			canvasDriver.LifeShopPrefab = Prefab("Prefabs/PanelPrefabs/Shop/pnlLifeShop");
			canvasDriver.Silhouette = Resources.Load<Sprite>("Art/Silhouette");
			canvasDriver.RatingPrefab = Prefab("Prefabs/PanelPrefabs/Shop/pnlRating");
			canvasDriver.PurchasingPrefab = Prefab("Prefabs/PanelPrefabs/Shop/pnlPurchasing");
			// imgLog is a child of the canvas and is switched off itself, so it stays hidden when
			// the canvas is activated.
			var log = new GameObject("imgLog", typeof(RectTransform));
			log.transform.SetParent(canvas.transform, false);
			log.AddComponent<UnityEngine.UI.Image>();
			log.SetActive(false);
			canvasDriver.LogBackground = log;

			// This object is never deactivated, so its components wake as they are added, before
			// the other three objects.
			var thumbnail = new GameObject("LastThumbnail");
			thumbnail.AddComponent<SpriteRenderer>();
			thumbnail.AddComponent<LastThumbnailSprite>();

			// Activating an object runs its components' Awake and OnEnable, so this order wakes
			// the camera first, then Globals, then the canvas.
			camera.SetActive(true);
			globals.SetActive(true);
			canvas.SetActive(true);
		}
	}
}
