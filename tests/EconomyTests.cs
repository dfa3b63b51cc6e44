using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The connectivity check's answer on this machine (loopback, a free port): a request for
	/// http://www.google.com/ gets 200, anything else 404. WebClient goes through the default proxy,
	/// which .NET reads from http_proxy once a process, so the test sets that default proxy itself.
	/// </summary>
	sealed class Responder : IDisposable
	{
		readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
		/// <summary>
		/// Field initializers run before the constructor body, so this keeps the proxy in force
		/// before the constructor replaces it, for Dispose to put back.
		/// </summary>
		readonly IWebProxy m_Previous = WebRequest.DefaultWebProxy;
		public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

		public Responder()
		{
			m_Listener.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)m_Listener.LocalEndpoint).Port);
			Task.Run(async () =>
			{
				while (true)
				{
					using TcpClient client = await m_Listener.AcceptTcpClientAsync();
					var reader = new StreamReader(client.GetStream());
					string line = reader.ReadLine();
					// Reads and drops header lines up to the blank line that ends them, or the end
					// of the stream, so the answer goes out only after the whole request has
					// arrived.
					while (!string.IsNullOrEmpty(reader.ReadLine())) { }
					Requests.Enqueue(line);
					// Through a proxy the request line carries the full URL, so only a plain GET
					// of that exact address gets 200; any other method, address or version gets
					// 404.
					string status = line == "GET http://www.google.com/ HTTP/1.1" ? "200 OK" : "404 Not Found";
					client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
				}
			});
		}

		public void Dispose()
		{
			WebRequest.DefaultWebProxy = m_Previous;
			m_Listener.Stop();
		}
	}

	/// <summary>J16 to J20: tokens, lives, purchases, adverts and the rating prompt, with the rules they rest on.</summary>
	public class EconomyTests : GameTest
	{
		const string Id = "com.welnevan.wonkytowerandroid";
		static CurrencyManager Currency => Globals.Instance.CurrencyMgr;

		/// <summary>The store as the game and pause panels open it: instantiated onto CanvasGame.</summary>
		static void OpenStore() => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/PanelPrefabs/Shop/pnlStore"))
			.transform.SetParent(GameObject.Find("CanvasGame").transform, false);

		/// <summary>A saved time stamp set back, as the game finds it after that long a wait.</summary>
		static void SetAgo(string key, double seconds) => PlayerPrefs.SetString(key, DateTime.Now.AddSeconds(-seconds).ToString(CultureInfo.InvariantCulture));

		/// <summary>A start after a run that downloaded the config, so the title panel loads lives and tokens.</summary>
		void StartAfterDownload()
		{
			PlayerPrefs.SetInt("config_version", 1);
			Start();
		}

		[Fact]
		public void J16_TheStoreCollectsFreeTokensAndShowsPrices()
		{
			Start();
			Assert.Equal(0, Currency.UnlockTokens);
			Globals.Instance.StateMgr.SetState(PlayState.MENU);
			// The first switch to MENU takes the tokens from 0 to 30.
			Assert.Equal(30, Currency.UnlockTokens);

			OpenStore();
			Run("wait 0.1");
			Assert.True(Globals.Instance.StateMgr.Paused);
			string screen = Run("screen");
			Assert.Contains("txtFreeKeys \"10\"", screen);
			Assert.Contains("txtKeyPrice \"10\"", screen);
			Assert.Contains("txtPrice \"$0.99\"", screen);

			Run("tap btnFreeKeys");
			Assert.Equal(40, Currency.UnlockTokens);
			Assert.Equal(40, PlayerPrefs.GetInt("unlock_tokens_owned"));
			screen = Run("screen");
			Assert.Contains("txtFreeKeys \"0\"", screen);
			// The timer reads 9 minutes and fifty-odd seconds: a fresh 600-second interval,
			// started by the claim.
			Assert.Contains("txtFreeKeyTimer \"+1  9:5", screen);

			Run("tap btnClose");
			Assert.Null(Host.Active("pnlStore(Clone)"));
			Assert.False(Globals.Instance.StateMgr.Paused);
		}

		[Fact]
		public void ADayFirstDeviceReadsTheFirstRunDatesOfFreeTokensAndAdverts()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// A day-first culture, restored in finally so later tests keep theirs. The store still
			// offers 10 free tokens and the token advert is available, so the first run's saved
			// dates are read back under it.
			CultureInfo.CurrentCulture = new CultureInfo("en-GB");
			try
			{
				Start();
				Globals.Instance.StateMgr.SetState(PlayState.MENU);
				OpenStore();
				Run("wait 0.1");
				Assert.Contains("txtFreeKeys \"10\"", Run("screen"));
				Assert.Equal(AdvertState.AVAILABLE, Globals.Instance.AdvertMgr.GetState(AdvertType.TOKEN));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void FreeTokensAccrueOnePerIntervalUpToTheCap()
		{
			Start();
			// SetAgo stores DateTime.Now minus the seconds as invariant-culture text. 600 * 2.5 =
			// 1500 seconds is two and a half 600-second intervals, so 2 tokens wait and the third
			// is 1800 - 1500 = 300 seconds off; the range allows for time spent running.
			SetAgo("last_unlock_token_claim", 600 * 2.5);
			Assert.Equal(2, Currency.FreeTokensAvailable());
			Assert.InRange(Currency.TimeToNextFreeToken().TotalSeconds, 298, 301);

			Assert.Equal(2, Currency.ClaimFreeUnlockTokens());
			Assert.Equal(0, Currency.FreeTokensAvailable());
			// Claiming keeps the half interval already run, so the next token is still about 300
			// seconds away.
			Assert.InRange(Currency.TimeToNextFreeToken().TotalSeconds, 298, 301);
			Assert.Equal(0, Currency.ClaimFreeUnlockTokens());

			// 25 intervals would give 25 tokens, but the cap holds them at 10, and at the cap the
			// wait reads zero.
			SetAgo("last_unlock_token_claim", 600 * 25);
			Assert.Equal(10, Currency.FreeTokensAvailable());
			Assert.Equal(TimeSpan.Zero, Currency.TimeToNextFreeToken());
			Assert.Equal(10, Currency.ClaimFreeUnlockTokens());
			Assert.Equal(0, Currency.FreeTokensAvailable());
			Assert.False(Currency.TrySpendTokens(Currency.UnlockTokens + 1));
		}

		[Fact]
		public void J17_LivesAreSpentAndComeBackOnePerInterval()
		{
			StartAfterDownload();
			Assert.Equal(5, Currency.Lives);
			Assert.True(Currency.ConsumeLives());
			Assert.True(Currency.ConsumeLives());
			CanvasGameDriver.Current.OpenLifeShop(null);
			Run("wait 1.5");
			string screen = Run("screen");
			// Two of five lives are used; the timer's 14:5x shows about a 15-minute wait for the
			// next life.
			Assert.Contains("txtLives \"3 / 5\"", screen);
			Assert.Contains("txtLifeTimer \"14:5", screen);

			// A regeneration due one second ago is applied on the next start: one life comes back
			// and one stays queued.
			SetAgo("next_life_regen", 1);
			Restart();
			Run("wait 1.5");
			Assert.Equal(4, Currency.Lives);
			Assert.Equal(1, PlayerPrefs.GetInt("pending_life_regen_count"));
		}

		[Fact]
		public void TheLifeQueueStopsAtTheCapAndCapTiersRaiseIt()
		{
			StartAfterDownload();
			for (int i = 0; i < 5; ++i) Assert.True(Currency.ConsumeLives());
			// At zero lives a sixth use fails; adding 6 would pass the cap of 5 and is refused,
			// while adding 1 is accepted.
			Assert.False(Currency.ConsumeLives());
			Assert.False(Currency.AddLives(6));
			Assert.True(Currency.AddLives(1));
			SetAgo("next_life_regen", 3600);
			Restart();
			Run("wait 1.5");
			Assert.Equal(5, Currency.Lives);
			Assert.Equal(0, PlayerPrefs.GetInt("pending_life_regen_count"));

			using var responder = new Responder();
			StandIn.BillingStore.MarkPaid(Id + "increaselivestier1");
			Assert.True(Currency.TryPurchaseProduct(ProductType.INCREASE_LIFE_CAP, 0));
			Run("wait 0.1");
			// Tier 1 raises the cap from 5 to 6 and fills lives to it; the next product offered is
			// tier 2.
			Assert.Equal(6, Currency.LifeCap);
			Assert.Equal(6, Currency.Lives);
			Assert.True(Currency.IsValidProduct(ProductType.INCREASE_LIFE_CAP, 0));
			Assert.Equal(Id + "increaselivestier2", Currency.GetProductString(ProductType.INCREASE_LIFE_CAP, 0));
		}

		[Fact]
		public void J18_AnUnpaidPurchaseGrantsNothingAndOnlyAPaidOneGrantsItsTokens()
		{
			using var responder = new Responder();
			Start();
			Globals.Instance.StateMgr.SetState(PlayState.MENU);
			OpenStore();
			Run("wait 0.1");
			Run("tap btnTokens50");
			// The connectivity request went out through the responder, then the unpaid billing
			// answered FAILED: no purchasing panel, the store stays open and the tokens stay at
			// 30.
			Assert.Contains("GET http://www.google.com/ HTTP/1.1", responder.Requests);
			Assert.Contains("Billing: buy " + Id + "50unlocktokens -> FAILED", Log);
			Assert.Null(Host.Active("pnlPurchasing(Clone)"));
			Assert.NotNull(Host.Active("pnlStore(Clone)"));
			Assert.Equal(30, Currency.UnlockTokens);

			// A restore is accepted but reports no products, so nothing is granted and the cap
			// stays at 3.
			Assert.True(Currency.TryRestoreItems());
			Run("wait 0.1");
			Assert.Contains("Billing: restore -> 0 products", Log);
			Assert.Equal(30, Currency.UnlockTokens);
			Assert.Equal(3, Currency.LifeCap);

			StandIn.BillingStore.MarkPaid(Id + "50unlocktokens");
			Run("tap btnTokens50");
			Assert.Equal(80, Currency.UnlockTokens);
			string screen = Run("screen");
			Assert.Contains("txtHeader \"Purchased\"", screen);
			Assert.Contains("txtOutput \"Purchased 50 bananas\n\"", screen);
			Run("wait 2.5");
			Assert.Null(Host.Active("pnlPurchasing(Clone)"));
			Assert.Null(Host.Active("pnlStore(Clone)"));
			Assert.DoesNotContain(Log, line => line.StartsWith("Exception: NullReferenceException"));
		}

		[Fact]
		public void ProductStringsAreThePlatformsCatalogueIds()
		{
			Start();
			Run("wait 0.1");
			Assert.Equal(Id + "150unlocktokens", Currency.GetProductString(ProductType.UNLOCK_TOKENS, 150));
			Assert.Equal(Id + "replenishlives", Currency.GetProductString(ProductType.REPLENISH_LIVES, 0));
			Assert.Equal(Id + "increaselivestier2", Currency.GetProductString(ProductType.INCREASE_LIFE_CAP, 2));
			Assert.Equal(Id + "increaselivestier1", Currency.GetProductString(ProductType.INCREASE_LIFE_CAP, 0));
			Assert.Equal(string.Empty, Currency.GetProductString(ProductType.NONE, 0));
			// Product ids are the package id plus a suffix; 150 is the token pack at index 1,
			// while an amount with no pack, such as 7, gives -1.
			Assert.Equal(1, Currency.GetTokenProductIndex(150));
			Assert.Equal(-1, Currency.GetTokenProductIndex(7));
			Assert.Equal("$4.99", Currency.getLocalizedPrice(ProductType.INCREASE_LIFE_CAP, 2));
			Assert.False(Currency.IsValidProduct(ProductType.REPLENISH_LIVES, 0));
		}

		[Fact]
		public void J19_AWatchedAdvertGivesALifeAndTheCooldownHidesTheNextOne()
		{
			StartAfterDownload();
			Currency.ConsumeLives();
			CanvasGameDriver.Current.OpenLifeShop(null);
			Run("wait 0.1");
			Assert.DoesNotContain("btnAdvert [disabled]", Run("screen"));
			Run("tap btnAdvert");
			Run("wait 0.5");
			Assert.Equal(5, Currency.Lives);
			Assert.Contains("pnlAdvertMessage", Run("screen"));
			// The counter's next poll pulses the heart for the life gained.
			float pulse = 0;
			// Polls the heart's scale every 0.1 second for 1.4 seconds and keeps the largest; the
			// pulse must take it above 1.1.
			for (int i = 0; i < 14; ++i, Run("wait 0.1")) pulse = Math.Max(pulse, Host.Active("imgLife").transform.localScale.x);
			Assert.True(pulse > 1.1f);
			Run("wait 0.6");
			Assert.Null(Host.Active("pnlLifeShop(Clone)"));
			Assert.DoesNotContain(Log, line => line.StartsWith("Exception: NullReferenceException"));
			Restart();
			Assert.Equal((5, 0), (Currency.Lives, PlayerPrefs.GetInt("pending_life_regen_count")));

			Currency.ConsumeLives();
			CanvasGameDriver.Current.OpenLifeShop(null);
			Run("wait 0.1");
			// Right after an advert the cooldown hides the button; a stamp an hour old makes the
			// life advert available again.
			Assert.DoesNotContain("btnAdvert", Run("screen"));
			Assert.Equal(AdvertState.UNAVAILABLE, Globals.Instance.AdvertMgr.GetState(AdvertType.LIFE));
			SetAgo("lastAdvertLIFE", 3600);
			Assert.Equal(AdvertState.AVAILABLE, Globals.Instance.AdvertMgr.GetState(AdvertType.LIFE));
		}

		[Fact]
		public void TheTokenAdvertAfterALevelCoolsDownThroughItsCountdown()
		{
			Start();
			AdvertBehaviour adverts = Globals.Instance.AdvertMgr;
			Globals.Instance.ProgressMgr.CurrentChapter = 1;
			Globals.Instance.ProgressMgr.CurrentLevel = 2;
			Assert.False(adverts.IsEnabled());
			Globals.Instance.ProgressMgr.CurrentLevel = 3;
			Assert.True(adverts.IsEnabled());
			Assert.Equal(AdvertLocation.COMPLETION, adverts.Location);
			Assert.Equal(AdvertState.AVAILABLE, adverts.GetState(AdvertType.TOKEN));

			StandIn.Adverts.NextResult = UnityEngine.Advertisements.ShowResult.Skipped;
			UnityEngine.Advertisements.ShowResult? result = null;
			adverts.ShowAdvert("afterLevel", r => result = r, AdvertType.TOKEN);
			Run("wait 0.6");
			Assert.Equal(UnityEngine.Advertisements.ShowResult.Skipped, result);
			Assert.Equal(AdvertState.UNAVAILABLE, adverts.GetState(AdvertType.TOKEN));
			// 500 seconds into the 600-second cooldown the state is a countdown; at 600 it is
			// available again.
			SetAgo("lastAdvertTOKEN", 600 - 100);
			Assert.Equal(AdvertState.COUNTDOWN, adverts.GetState(AdvertType.TOKEN));
			SetAgo("lastAdvertTOKEN", 600);
			Assert.Equal(AdvertState.AVAILABLE, adverts.GetState(AdvertType.TOKEN));
			StandIn.Adverts.Ready = false;
			Assert.Equal(AdvertState.UNAVAILABLE, adverts.GetState(AdvertType.TOKEN));
		}

		[Fact]
		public void J20_TheRatingPromptShowsAtItsLevelAndRemindLaterBringsItBack()
		{
			Start();
			Globals.Instance.ProgressMgr.CurrentChapter = 1;
			Globals.Instance.ProgressMgr.CurrentLevel = 6;
			Assert.True(Globals.Instance.ConfigMgr.ShouldPromptRating());
			CanvasGameDriver.Current.OpenRatingPrompt();
			Run("wait 0.1");
			Assert.Contains("txtHeader \"Enjoying the game?\"", Run("screen"));
			Run("tap btnRemind");
			Assert.Null(Host.Active("pnlRating(Clone)"));
			// Remind later postpones the prompt until next_rating_available has passed; after that
			// it shows even at level 2.
			Assert.True(Globals.Instance.ConfigMgr.RatingPostponed);
			Assert.False(Globals.Instance.ConfigMgr.ShouldPromptRating());

			SetAgo("next_rating_available", 1);
			Globals.Instance.ProgressMgr.CurrentLevel = 2;
			Assert.True(Globals.Instance.ConfigMgr.ShouldPromptRating());
			CanvasGameDriver.Current.OpenRatingPrompt();
			Run("wait 0.1");
			Run("tap btnRate");
			// Rating opens the store link and turns the prompt off for good.
			Assert.Contains("market://details?id=YOUR_ANDROID_PACKAGE_ID", Application.OpenedURLs);
			Assert.False(Globals.Instance.ConfigMgr.RatingEnabled);
			Assert.False(Globals.Instance.ConfigMgr.ShouldPromptRating());
		}

		[Fact]
		public void DecliningEndsThePromptAndElsewhereItNeverShows()
		{
			Start();
			Globals.Instance.ProgressMgr.CurrentChapter = 1;
			Globals.Instance.ProgressMgr.CurrentLevel = 5;
			CanvasGameDriver.Current.OpenRatingPrompt();
			Run("wait 0.1");
			Assert.Null(Host.Active("pnlRating(Clone)"));
			Globals.Instance.ProgressMgr.CurrentLevel = 6;
			CanvasGameDriver.Current.OpenRatingPrompt();
			Run("wait 0.1");
			Run("tap btnDecline");
			Assert.False(Globals.Instance.ConfigMgr.RatingEnabled);
			Assert.False(Globals.Instance.ConfigMgr.ShouldPromptRating());
			Globals.Instance.ConfigMgr.ResetRating();
			Assert.True(Globals.Instance.ConfigMgr.ShouldPromptRating());
		}
	}
}
