/*
 * Keeps the player's unlock tokens and lives and sells store products that add to them, persisting
 * every balance through PlayerPrefs. Tokens accrue for free on a timer measured from a saved claim
 * time. Lives drop on play and come back through a queue of timestamps, which a once-per-second
 * poll drains after InitLives runs. Purchases go from a TryPurchase method, which checks
 * connectivity and billing State, to the billing plugin. They come back through
 * TransactionFinishedEvent, which grants the item and raises OnTransactionComplete. Product
 * identifiers are built and parsed from a shared prefix plus platform, type and amount segments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using I2.Loc;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class CurrencyManager : MonoBehaviour
{
	/// <summary>
	/// In-memory life count; InitLives overwrites it with the saved value, so this initialiser only
	/// holds until then.
	/// </summary>
	private int m_Lives = 3;

	private int m_LifeCap = 3;

	private int m_UnlockTokens;

	/// <summary>
	/// When true at quit, OnApplicationQuit consumes one life and logs the exit to analytics.
	/// </summary>
	public bool LifeReserved;

	private bool m_LivesInitialised;

	/// <summary>
	/// Times at which each missing life returns, in ascending order because every new entry is
	/// placed one regen interval after the last one; only the first is persisted, and InitLives
	/// rebuilds the rest by spacing.
	/// </summary>
	private List<DateTime> m_PendingLifeRegens = new List<DateTime>();

	/// <summary>
	/// Gate for purchases: IsReadyForTransaction accepts only READY, which is set when the store
	/// product list arrives or a transaction batch finishes; starts as PRODUCTS_NOT_LOADED.
	/// </summary>
	public CurrencyManager.BillingState State;

	private List<BillingProduct> m_Products;

	/// <summary>
	/// Per-identifier price reported to analytics, built in Start as each configured price less one
	/// cent, e.g. 5 becomes 4.99.
	/// </summary>
	private Dictionary<string, decimal> USDAmounts;

	/// <summary>
	/// Results of the latest purchase attempt or transaction batch, cleared at the start of each
	/// purchase and after OnTransactionComplete is raised.
	/// </summary>
	private List<TransactionInfo> m_CompletedTransactions = new List<TransactionInfo>();

	/// <summary>
	/// When set, TransactionFinishedEvent runs it once instead of raising OnTransactionComplete.
	/// </summary>
	private Action m_LifeIncreasePurchaseCallback;

	public event CurrencyManager.TokenChangeHandler OnTokensChanged;

	public event CurrencyManager.TransactionCompleteHandler OnTransactionComplete;

	public int UnlockTokens
	{
		get
		{
			return this.m_UnlockTokens;
		}
	}

	/// <summary>
	/// Stored with the invariant culture so it round-trips regardless of device locale; an absent
	/// key yields a default far in the past, which puts FreeTokensAvailable at its maximum.
	/// </summary>
	private DateTime m_LastFreeUnlockTokenClaim
	{
		get
		{
			string timeString = PlayerPrefs.GetString("last_unlock_token_claim", "07/17/1984");
			return Convert.ToDateTime(timeString, CultureInfo.InvariantCulture);
		}
		set
		{
			PlayerPrefs.SetString("last_unlock_token_claim", value.ToString(CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// Counts whole intervals elapsed since the last claim, capped at the configured maximum; e.g.
	/// interval 3600 s and 9000 s elapsed gives floor(2.5) = 2. A claim time in the future gives a
	/// negative count, which callers treat as none.
	/// </summary>
	public int FreeTokensAvailable()
	{
		return Mathf.Min(Globals.Instance.ConfigMgr.MaxFreeUnlockTokens, Mathf.FloorToInt((float)(DateTime.Now - this.m_LastFreeUnlockTokenClaim).TotalSeconds / Globals.Instance.ConfigMgr.FreeUnlockTokenInterval));
	}

	/// <summary>
	/// Returns zero once the cap is reached; otherwise the gap to the end of the next whole
	/// interval, e.g. interval 3600 and 5400 s elapsed gives 1 token and 7200 - 5400 = 1800 s
	/// remaining.
	/// </summary>
	public TimeSpan TimeToNextFreeToken()
	{
		int freeTokens = this.FreeTokensAvailable();
		if (freeTokens >= Globals.Instance.ConfigMgr.MaxFreeUnlockTokens)
		{
			return default(TimeSpan);
		}
		return this.m_LastFreeUnlockTokenClaim.AddSeconds(Globals.Instance.ConfigMgr.FreeUnlockTokenInterval * (freeTokens + 1)) - DateTime.Now;
	}

	/// <summary>
	/// Grants every accrued token at once and returns how many, or 0 when none have accrued.
	/// </summary>
	public int ClaimFreeUnlockTokens()
	{
		int freeTokens = this.FreeTokensAvailable();
		if (freeTokens < 1)
		{
			return 0;
		}
		this.m_UnlockTokens += freeTokens;
		Globals.Instance.AnalyticsMgr.CollectFreeTokens(freeTokens);
		// Below the cap the claim time moves forward by exactly the intervals paid out, keeping
		// partial progress (9000 s elapsed, interval 3600: move 7200, 1800 s carry over). At the
		// cap it resets to now, so time accrued beyond the cap is discarded.
		if (freeTokens < Globals.Instance.ConfigMgr.MaxFreeUnlockTokens)
		{
			this.m_LastFreeUnlockTokenClaim = this.m_LastFreeUnlockTokenClaim.AddSeconds(freeTokens * Globals.Instance.ConfigMgr.FreeUnlockTokenInterval);
		}
		else
		{
			this.m_LastFreeUnlockTokenClaim = DateTime.Now;
		}
		this.SaveTokens();
		return freeTokens;
	}

	/// <summary>
	/// Fails without change when the balance is short, logging the shortfall with the current
	/// chapter and level; otherwise deducts and saves, which also notifies listeners.
	/// </summary>
	public bool TrySpendTokens(int amount)
	{
		if (this.m_UnlockTokens < amount)
		{
			Globals.Instance.AnalyticsMgr.InsufficientTokens(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel, amount);
			return false;
		}
		this.m_UnlockTokens -= amount;
		this.SaveTokens();
		return true;
	}

	/// <summary>
	/// Negative amounts act as deductions, clamped so the balance never drops below zero instead of
	/// being refused.
	/// </summary>
	public void AddTokens(int amount)
	{
		this.m_UnlockTokens += amount;
		this.m_UnlockTokens = Mathf.Max(0, this.m_UnlockTokens);
		this.SaveTokens();
	}

	public int Lives
	{
		get
		{
			return this.m_Lives;
		}
	}

	public int LifeCap
	{
		get
		{
			return this.m_LifeCap;
		}
	}

	/// <summary>
	/// Highest life-cap tier bought or restored, read and written straight through PlayerPrefs;
	/// IncreaseLifeCap sets the cap to at least the default cap plus this tier.
	/// </summary>
	private int m_LifeCapIncreaseTier
	{
		get
		{
			return PlayerPrefs.GetInt("max_life_increase_tier", 0);
		}
		set
		{
			PlayerPrefs.SetInt("max_life_increase_tier", value);
		}
	}

	private DateTime m_LastLifeConsumed
	{
		get
		{
			string timeString = PlayerPrefs.GetString("last_life_consumed", "07/17/1984");
			return Convert.ToDateTime(timeString, CultureInfo.InvariantCulture);
		}
		set
		{
			PlayerPrefs.SetString("last_life_consumed", value.ToString(CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// Formats the wait for the earliest pending life as minutes:seconds with seconds padded, e.g.
	/// 4 min 7 s gives "4:07"; the hours component is dropped, and an empty string means nothing is
	/// pending.
	/// </summary>
	public string TimeUntilNextLifeText()
	{
		if (this.m_PendingLifeRegens.Count == 0)
		{
			return string.Empty;
		}
		TimeSpan timeSpan = this.m_PendingLifeRegens[0] - DateTime.Now;
		return timeSpan.Minutes.ToString() + ":" + ((timeSpan.Seconds < 10) ? "0" : string.Empty) + timeSpan.Seconds.ToString();
	}

	/// <summary>
	/// The how-to-play tutorial plays free: it reports success without touching lives. Otherwise
	/// the whole amount must be available, or nothing is taken.
	/// </summary>
	public bool ConsumeLives(int amount = 1)
	{
		if (Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY)
		{
			return true;
		}
		if (this.m_Lives < amount)
		{
			Globals.Instance.AnalyticsMgr.InsufficientLives(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);
			return false;
		}
		// Each consumed life schedules its return one interval after the last pending one, or
		// after now if none; with interval 600 and an empty queue, consuming 2 queues now+600 and
		// now+1200.
		for (int i = 0; i < amount; i++)
		{
			if (this.m_PendingLifeRegens.Count == 0)
			{
				this.m_PendingLifeRegens.Add(DateTime.Now.AddSeconds(Globals.Instance.ConfigMgr.LifeRegenerateInterval));
			}
			else
			{
				this.m_PendingLifeRegens.Add(this.m_PendingLifeRegens[this.m_PendingLifeRegens.Count - 1].AddSeconds(Globals.Instance.ConfigMgr.LifeRegenerateInterval));
			}
		}
		this.m_Lives -= amount;
		this.SaveLives();
		return true;
	}

	/// <summary>
	/// Records the higher of the stored and given tier, and raises the cap to default plus that
	/// tier without ever lowering it, so a repeated or lower tier changes nothing but the optional
	/// refill.
	/// </summary>
	private void IncreaseLifeCap(int tier, bool replenish = true)
	{
		int lifeCapIncreaseTier = this.m_LifeCapIncreaseTier;
		this.m_LifeCapIncreaseTier = Mathf.Max(lifeCapIncreaseTier, tier);
		this.m_LifeCap = Mathf.Max(this.m_LifeCap, Globals.Instance.ConfigMgr.DefaultLifeCap + this.m_LifeCapIncreaseTier);
		Debug.Log("Life cap changed from tier " + lifeCapIncreaseTier + " to " + this.m_LifeCapIncreaseTier);
		CanvasGameDriver.WonkyLog("Life cap changed from tier " + lifeCapIncreaseTier + " to " + this.m_LifeCapIncreaseTier);
		// A purchase refills lives to the new cap; a restore instead queues one regeneration per
		// newly added tier, so the extra slots fill over time. That branch saves only the cap and
		// queue, since current lives are unchanged.
		if (replenish)
		{
			this.ReplenishLives();
		}
		else if (tier > lifeCapIncreaseTier)
		{
			int addedTiers = tier - lifeCapIncreaseTier;
			for (int i = 0; i < addedTiers; i++)
			{
				if (this.m_PendingLifeRegens.Count == 0)
				{
					this.m_PendingLifeRegens.Add(DateTime.Now.AddSeconds(Globals.Instance.ConfigMgr.LifeRegenerateInterval));
				}
				else
				{
					this.m_PendingLifeRegens.Add(this.m_PendingLifeRegens[this.m_PendingLifeRegens.Count - 1].AddSeconds(Globals.Instance.ConfigMgr.LifeRegenerateInterval));
				}
			}
			PlayerPrefs.SetInt("max_lives", this.m_LifeCap);
			PlayerPrefs.SetInt("pending_life_regen_count", this.m_PendingLifeRegens.Count);
			if (this.m_PendingLifeRegens.Count > 0)
			{
				PlayerPrefs.SetString("next_life_regen", this.m_PendingLifeRegens[0].ToString(CultureInfo.InvariantCulture));
			}
		}
	}

	/// <summary>
	/// Fills lives to the cap and drops all pending regenerations, then saves.
	/// </summary>
	public void ReplenishLives()
	{
		this.m_Lives = this.m_LifeCap;
		this.m_PendingLifeRegens.Clear();
		this.SaveLives();
	}

	/// <summary>
	/// Refuses, changing nothing, if the result would exceed the cap. Each added life cancels the
	/// latest-scheduled regeneration, leaving the soonest ones in place.
	/// </summary>
	public bool AddLives(int amount = 1)
	{
		if (this.m_Lives + amount > this.m_LifeCap)
		{
			return false;
		}
		for (int i = 0; i < amount; i++)
		{
			if (this.m_PendingLifeRegens.Count > 0)
			{
				this.m_PendingLifeRegens.RemoveAt(this.m_PendingLifeRegens.Count - 1);
			}
		}
		this.m_Lives += amount;
		this.SaveLives();
		return true;
	}

	/// <summary>
	/// Saves only the count and the earliest time of the regen queue; InitLives reconstructs the
	/// later entries by adding whole intervals to that time.
	/// </summary>
	private void SaveLives()
	{
		PlayerPrefs.SetInt("pending_life_regen_count", this.m_PendingLifeRegens.Count);
		if (this.m_PendingLifeRegens.Count > 0)
		{
			PlayerPrefs.SetString("next_life_regen", this.m_PendingLifeRegens[0].ToString(CultureInfo.InvariantCulture));
		}
		PlayerPrefs.SetInt("current_lives", this.m_Lives);
		PlayerPrefs.SetInt("max_lives", this.m_LifeCap);
	}

	/// <summary>
	/// Runs once per instance. Loads the regen queue and life counts from PlayerPrefs, falling back
	/// to configured defaults, then starts polling ProcessRegenQueue every second; until this is
	/// called no lives regenerate.
	/// </summary>
	public void InitLives()
	{
		if (this.m_LivesInitialised)
		{
			return;
		}
		int pendingRegenCount = PlayerPrefs.GetInt("pending_life_regen_count", 0);
		if (pendingRegenCount > 0)
		{
			DateTime nextRegen = Convert.ToDateTime(PlayerPrefs.GetString("next_life_regen", "07/17/1984"), CultureInfo.InvariantCulture);
			// Entries are rebuilt one interval apart from the saved first time, e.g. count 3 gives
			// t, t+interval, t+2*interval.
			for (int i = 0; i < pendingRegenCount; i++)
			{
				this.m_PendingLifeRegens.Add(nextRegen.AddSeconds(i * Globals.Instance.ConfigMgr.LifeRegenerateInterval));
			}
		}
		this.m_Lives = PlayerPrefs.GetInt("current_lives", Globals.Instance.ConfigMgr.DefaultLives);
		this.m_LifeCap = PlayerPrefs.GetInt("max_lives", Globals.Instance.ConfigMgr.DefaultLifeCap);
		base.InvokeRepeating("ProcessRegenQueue", 1f, 1f);
		this.m_LivesInitialised = true;
	}

	/// <summary>
	/// Debug reset: cap back to default, full lives, tier zero, token balance to default, and a
	/// claim time far in the past so free tokens are immediately at their maximum.
	/// </summary>
	public void ResetDEBUG()
	{
		this.m_LifeCap = Globals.Instance.ConfigMgr.DefaultLifeCap;
		PlayerPrefs.SetInt("max_lives", this.m_LifeCap);
		this.ReplenishLives();
		PlayerPrefs.SetInt("max_life_increase_tier", 0);
		this.m_UnlockTokens = Globals.Instance.ConfigMgr.DefaultUnlockTokens;
		PlayerPrefs.SetInt("unlock_tokens_owned", this.m_UnlockTokens);
		PlayerPrefs.SetString("last_unlock_token_claim", "06/15/1984");
	}

	/// <summary>
	/// Polled every second after InitLives. Each entry whose time has passed returns one life,
	/// never above the cap.
	/// </summary>
	private void ProcessRegenQueue()
	{
		if (this.m_PendingLifeRegens.Count == 0)
		{
			return;
		}
		List<int> regenerated = new List<int>();
		bool changed = false;
		for (int i = 0; i < this.m_PendingLifeRegens.Count; i++)
		{
			if (this.m_PendingLifeRegens[i] < DateTime.Now)
			{
				this.m_Lives = Mathf.Min(this.m_LifeCap, this.m_Lives + 1);
				regenerated.Add(i);
				changed = true;
			}
		}
		// Entries are in ascending order, so the expired ones come first; removing indices from
		// count-1 down to 0 drops exactly that many entries from the front.
		for (int j = regenerated.Count - 1; j >= 0; j--)
		{
			this.m_PendingLifeRegens.RemoveAt(j);
		}
		// Reaching the cap empties the queue, since no further life can be returned.
		if (this.m_Lives >= this.m_LifeCap)
		{
			this.m_Lives = this.m_LifeCap;
			this.m_PendingLifeRegens.Clear();
			changed = true;
		}
		if (changed)
		{
			this.SaveLives();
		}
	}

	/// <summary>
	/// Called when play state leaves NONE; reads the saved token balance or the configured default.
	/// </summary>
	public void LoadTokens()
	{
		this.m_UnlockTokens = PlayerPrefs.GetInt("unlock_tokens_owned", Globals.Instance.ConfigMgr.DefaultUnlockTokens);
	}

	/// <summary>
	/// Every token change in this class goes through here, so the balance is persisted and
	/// OnTokensChanged fires with the new total.
	/// </summary>
	private void SaveTokens()
	{
		PlayerPrefs.SetInt("unlock_tokens_owned", this.m_UnlockTokens);
		if (this.OnTokensChanged != null)
		{
			this.OnTokensChanged(this.m_UnlockTokens);
		}
	}

	/// <summary>
	/// Polled every second from Start until any configured product has a non-empty identifier, then
	/// stops its own polling; it only logs.
	/// </summary>
	private void CheckForProductIdentifiers()
	{
		bool productFound = false;
		foreach (BillingProduct billingProduct in NPSettings.Billing.Products)
		{
			if (!string.IsNullOrEmpty(billingProduct.ProductIdentifier))
			{
				Debug.LogWarning("Product identifier confirmed: " + billingProduct.ProductIdentifier);
				productFound = true;
			}
		}
		if (productFound)
		{
			base.CancelInvoke("CheckForProductIdentifiers");
		}
	}

	/// <summary>
	/// Plugin callback for the product request. On success the store's list replaces the contents
	/// of m_Products and purchases become possible (State READY); on error State is left as is and
	/// the error is only logged.
	/// </summary>
	private void BillingProductsRequestFinishedEvent(IList _regProductsList, string _error)
	{
		if (string.IsNullOrEmpty(_error))
		{
			Debug.Log("Received Billing Products Request Event " + _regProductsList.Count);
			this.State = CurrencyManager.BillingState.READY;
			this.m_Products.Clear();
			foreach (BillingProduct billingProduct in _regProductsList)
			{
				Debug.Log("Adding product " + billingProduct.ProductIdentifier + " local price: " + billingProduct.LocalizedPrice);
				this.m_Products.Add(billingProduct);
			}
		}
		else
		{
			Debug.LogError("Error = " + _error);
		}
	}

	/// <summary>
	/// Strips the identifier prefix and platform segment, then classifies by keyword in the order
	/// tokens, replenish, life cap. The remaining digits give the amount, e.g. an identifier ending
	/// in "5unlocktokens" parses to 5; replenish needs no digits and reports the lives currently
	/// missing. Returns false when the digits don't parse or no keyword matches, with type NONE
	/// only in the latter case.
	/// </summary>
	private bool TryGetInfoFromProductID(string productID, out ProductType type, out int amount)
	{
		productID = productID.Replace("com.welnevan.wonkytower", string.Empty);
		productID = productID.Replace("ios", string.Empty);
		productID = productID.Replace("android", string.Empty);
		if (productID.Contains("unlocktokens"))
		{
			productID = productID.Replace("unlocktokens", string.Empty);
			type = ProductType.UNLOCK_TOKENS;
			return int.TryParse(productID, out amount);
		}
		if (productID.Contains("replenishlives"))
		{
			type = ProductType.REPLENISH_LIVES;
			amount = this.m_LifeCap - this.m_Lives;
			return true;
		}
		if (productID.Contains("increaselives"))
		{
			productID = productID.Replace("increaselivestier", string.Empty);
			type = ProductType.INCREASE_LIFE_CAP;
			return int.TryParse(productID, out amount);
		}
		type = ProductType.NONE;
		amount = 0;
		return false;
	}

	/// <summary>
	/// Builds a token identifier as prefix, platform segment, amount, keyword; the Windows editor
	/// uses the Android segment and other platforms get none, e.g. 5 on iOS ends
	/// "ios5unlocktokens".
	/// </summary>
	public string GetTokenProductString(int amount)
	{
		string text = string.Empty;
		switch (Application.platform)
		{
		case RuntimePlatform.IPhonePlayer:
			text = "ios";
			break;
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.Android:
			text = "android";
			break;
		}
		return "com.welnevan.wonkytower" + text + amount.ToString() + "unlocktokens";
	}

	/// <summary>
	/// Builds the identifiers TryGetInfoFromProductID parses. For life cap, a positive amount names
	/// that tier and zero or less names the tier after the stored one; unknown types give an empty
	/// string.
	/// </summary>
	public string GetProductString(ProductType type, int amount)
	{
		string text = "com.welnevan.wonkytower";
		switch (Application.platform)
		{
		case RuntimePlatform.IPhonePlayer:
			text += "ios";
			break;
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.Android:
			text += "android";
			break;
		}
		if (type == ProductType.UNLOCK_TOKENS)
		{
			return this.GetTokenProductString(amount);
		}
		if (type == ProductType.REPLENISH_LIVES)
		{
			return text + "replenishlives";
		}
		if (type == ProductType.INCREASE_LIFE_CAP)
		{
			if (amount > 0)
			{
				return text + "increaselivestier" + amount.ToString();
			}
			return text + "increaselivestier" + (this.m_LifeCapIncreaseTier + 1).ToString();
		}
		return string.Empty;
	}

	public int GetTokenProductIndex(int amount)
	{
		return this.GetProductIndex(ProductType.UNLOCK_TOKENS, amount);
	}

	/// <summary>
	/// Linear search of the loaded products for the exact identifier; returns -1 when absent, which
	/// the purchase and price methods here turn into an exception.
	/// </summary>
	public int GetProductIndex(ProductType type, int amount)
	{
		CanvasGameDriver.WonkyLog("Generating product index for " + type.ToString() + " " + amount);
		string productString = this.GetProductString(type, amount);
		for (int i = 0; i < this.m_Products.Count; i++)
		{
			Debug.LogWarning("Checking against product: " + this.m_Products[i].ProductIdentifier);
			if (this.m_Products[i].ProductIdentifier == productString)
			{
				return i;
			}
		}
		Debug.LogWarning("Unable to find product  " + productString);
		return -1;
	}

	/// <summary>
	/// Plugin callback for finished or restored purchases. Each transaction is parsed, granted by
	/// state and type, and recorded as a TransactionInfo; afterwards either the pending callback
	/// runs or one combined summary is raised.
	/// </summary>
	private void TransactionFinishedEvent(IList _finishedTransactions)
	{
		string header = string.Empty;
		bool success = false;
		foreach (BillingTransaction billingTransaction in _finishedTransactions)
        {
			Debug.Log(billingTransaction);
			Debug.Log(billingTransaction.ProductIdentifier);
			Debug.Log(billingTransaction.TransactionReceipt);
			int amount = 0;
			ProductType type = ProductType.NONE;
			// Parse failures are logged and the transaction still proceeds with whatever type and
			// amount were set, NONE and 0 when the parser threw.
			try
			{
				if (!this.TryGetInfoFromProductID(billingTransaction.ProductIdentifier, out type, out amount))
				{
					Globals.Instance.AnalyticsMgr.LogError("product parse error");
					Debug.LogError("Couldn't parse product amount ");
				}
			}
			catch (Exception ex)
			{
				Globals.Instance.AnalyticsMgr.LogError("product parse error");
				Debug.LogError("Couldn't parse product amount " + ex.Message);
			}
			// The analytics price comes from USDAmounts; identifiers missing from it report 0.
			decimal price = 0m;
			string currencyCode = "USD";
			if (this.USDAmounts.ContainsKey(billingTransaction.ProductIdentifier))
			{
				price = this.USDAmounts[billingTransaction.ProductIdentifier];
			}
			Debug.Log(price + " USD");
			TransactionInfo transactionInfo = new TransactionInfo();
			int deliveredAmount = 0;
			switch (billingTransaction.TransactionState)
			{
			// Grants the item. deliveredAmount is the count analytics receives: the tokens or tier
			// bought, or for a refill the lives missing, measured before ReplenishLives changes
			// them.
			case eBillingTransactionState.PURCHASED:
				transactionInfo.amount = amount;
				deliveredAmount = amount;
				switch (type)
				{
				case ProductType.UNLOCK_TOKENS:
					transactionInfo.description = LocalizationManager.GetTermTranslation("Purchased", false, 0) + " " + transactionInfo.amount + " " + LocalizationManager.GetTermTranslation("Bananas", false, 0);
					this.AddTokens(amount);
					transactionInfo.amount = amount;
					break;
				case ProductType.REPLENISH_LIVES:
					transactionInfo.description = LocalizationManager.GetTermTranslation("Purchased", false, 0) + " " + LocalizationManager.GetTermTranslation("Product_Replenish", false, 0);
					deliveredAmount = this.m_LifeCap - this.m_Lives;
					this.ReplenishLives();
					break;
				case ProductType.INCREASE_LIFE_CAP:
					transactionInfo.description = LocalizationManager.GetTermTranslation("Purchase_Life_Increase", false, 0) + "(" + LocalizationManager.GetTermTranslation("Level", false, 0) + " " + amount + ")";
					this.IncreaseLifeCap(amount, true);
					transactionInfo.amount = amount;
					break;
				}
				// Only a recognised type counts as a success and is reported to analytics.
				if (type != ProductType.NONE)
				{
					success = true;
					Globals.Instance.AnalyticsMgr.CompletedUniversalTransaction(billingTransaction.ProductIdentifier, type, deliveredAmount, price, currencyCode, billingTransaction.TransactionReceipt);
				}
				header = LocalizationManager.GetTermTranslation("Purchased", false, 0);
				break;
			// Of restored transactions only life-cap tiers are reapplied, without a refill; other
			// types are recorded with no description set.
			case eBillingTransactionState.RESTORED:
				transactionInfo.amount = amount;
				switch (type)
				{
				case ProductType.INCREASE_LIFE_CAP:
					CanvasGameDriver.WonkyLog("Restoring life increase tier " + amount);
					transactionInfo.description = LocalizationManager.GetTermTranslation("Purchase_Life_Increase", false, 0);
					this.IncreaseLifeCap(amount, false);
					transactionInfo.amount = amount;
					success = true;
					break;
				}
				header = LocalizationManager.GetTermTranslation("Purchase_Restored", false, 0);
				break;
			case eBillingTransactionState.FAILED:
				transactionInfo.amount = 0;
				transactionInfo.description = LocalizationManager.GetTermTranslation("Purchase failed", false, 0);
				Globals.Instance.AnalyticsMgr.LogError("purchase failed");
				CanvasGameDriver.WonkyLog("Purchase failed for " + billingTransaction.ProductIdentifier);
				CanvasGameDriver.WonkyLog(billingTransaction.Error);
				break;
			}
			// Every transaction adds an entry, including failed ones and states not handled above.
			this.m_CompletedTransactions.Add(transactionInfo);
		}
		// A pending callback replaces the summary: it runs once and is cleared, and State and the
		// recorded list are left untouched.
		if (this.m_LifeIncreasePurchaseCallback != null)
		{
			this.m_LifeIncreasePurchaseCallback();
			this.m_LifeIncreasePurchaseCallback = null;
			return;
		}
		Debug.Log(this.m_CompletedTransactions.Count + " transactions to show");
		this.State = CurrencyManager.BillingState.READY;
		if (this.OnTransactionComplete != null)
		{
			// Joins descriptions one per line, skipping any already contained in the message, so a
			// batch of identical purchases shows one line. The header comes from the last
			// purchased or restored transaction; success is true if any transaction succeeded.
			string message = string.Empty;
			foreach (TransactionInfo transactionInfo2 in this.m_CompletedTransactions)
			{
				if (!message.Contains(transactionInfo2.description))
				{
					message = message + transactionInfo2.description + "\n";
				}
			}
			this.OnTransactionComplete(header, message, success);
			// The list is cleared only when a listener received it; otherwise it stays for
			// GetLatestTransactions.
			this.m_CompletedTransactions.Clear();
		}
	}

	/// <summary>
	/// Returns the list itself rather than a copy, so later clears are visible to the caller.
	/// </summary>
	public List<TransactionInfo> GetLatestTransactions()
	{
		return this.m_CompletedTransactions;
	}

	public void ClearLatestTransactions()
	{
		this.m_CompletedTransactions.Clear();
	}

	/// <summary>
	/// Clears prior results, then requires connectivity and READY state, leaving a failure entry
	/// otherwise. State becomes INPROGRESS before the product lookup, which throws if no loaded
	/// product matches the amount. The outcome arrives later through TransactionFinishedEvent.
	/// </summary>
	public bool TryPurchaseUnlockToken(int amount)
	{
		this.ClearLatestTransactions();
		if (!this.IsReadyForTransaction())
		{
			TransactionInfo item = new TransactionInfo();
			item.description = "Unlock token purchase failed: couldn't connect to store";
			this.m_CompletedTransactions.Add(item);
			return false;
		}
		this.State = CurrencyManager.BillingState.INPROGRESS;
		int tokenProductIndex = this.GetTokenProductIndex(amount);
		Debug.Log("purchasing unlock token product " + tokenProductIndex);
		if (tokenProductIndex < 0 || tokenProductIndex >= this.m_Products.Count)
		{
			throw new UnityException("Invalid product id: " + tokenProductIndex + ". " + this.m_Products.Count + " products were loaded on startup.");
		}
		BillingProduct billingProduct = this.m_Products[tokenProductIndex];
		Globals.Instance.AnalyticsMgr.StartedUniversalTransaction(billingProduct.ProductIdentifier, ProductType.UNLOCK_TOKENS, amount, Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);
		NPBinding.Billing.BuyProduct(billingProduct.ProductIdentifier);
		return true;
	}

	/// <summary>
	/// Refused before any store check when lives are already full. Analytics is told the number of
	/// lives the refill would add.
	/// </summary>
	public bool TryPurchaseLifeReplenish()
	{
		if (this.m_Lives >= this.m_LifeCap)
		{
			return false;
		}
		this.ClearLatestTransactions();
		if (!this.IsReadyForTransaction())
		{
			TransactionInfo item = new TransactionInfo();
			item.description = "Replenish purchase failed: couldn't connect to store";
			this.m_CompletedTransactions.Add(item);
			return false;
		}
		this.State = CurrencyManager.BillingState.INPROGRESS;
		int productIndex = this.GetProductIndex(ProductType.REPLENISH_LIVES, 0);
		Debug.Log("purchasing life replenish product " + productIndex);
		if (productIndex < 0 || productIndex >= this.m_Products.Count)
		{
			throw new UnityException("Invalid product id: " + productIndex + ". " + this.m_Products.Count + " products were loaded on startup.");
		}
		BillingProduct billingProduct = this.m_Products[productIndex];
		Globals.Instance.AnalyticsMgr.StartedUniversalTransaction(billingProduct.ProductIdentifier, ProductType.REPLENISH_LIVES, this.m_LifeCap - this.m_Lives, Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);
		NPBinding.Billing.BuyProduct(billingProduct.ProductIdentifier);
		return true;
	}

	/// <summary>
	/// Highest life-cap tier among loaded products, or 0 when none parse as one.
	/// </summary>
	private int GetMaxAvailableIncreaseTier()
	{
		int num = 0;
		for (int i = 0; i < this.m_Products.Count; i++)
		{
			ProductType productType;
			int product;
			if (this.TryGetInfoFromProductID(this.m_Products[i].ProductIdentifier, out productType, out product) && productType == ProductType.INCREASE_LIFE_CAP)
			{
				num = Mathf.Max(num, product);
			}
		}
		return num;
	}

	/// <summary>
	/// Asks the store which life-cap tiers are already purchased and returns one past the highest,
	/// so 1 when none are.
	/// </summary>
	private int GetNextAvailableIncreaseTier()
	{
		int num = 0;
		for (int i = 0; i < this.m_Products.Count; i++)
		{
			ProductType productType;
			int num2;
			if (NPBinding.Billing.IsProductPurchased(this.m_Products[i].ProductIdentifier) && this.TryGetInfoFromProductID(this.m_Products[i].ProductIdentifier, out productType, out num2) && productType == ProductType.INCREASE_LIFE_CAP && num2 > num)
			{
				num = num2;
			}
		}
		return num + 1;
	}

	/// <summary>
	/// Refused when the stored tier already reaches the highest offered tier; otherwise buys the
	/// tier after the highest the store reports as purchased, following the same readiness and
	/// lookup steps as the other purchases.
	/// </summary>
	private bool TryPurhcaseLifeCapIncrease()
	{
		if (this.m_LifeCapIncreaseTier >= this.GetMaxAvailableIncreaseTier())
		{
			CanvasGameDriver.WonkyLog("Life cap already at maximum tier: " + this.GetMaxAvailableIncreaseTier());
			return false;
		}
		this.ClearLatestTransactions();
		if (!this.IsReadyForTransaction())
		{
			TransactionInfo item = new TransactionInfo();
			item.description = "Max increase purchase failed: couldn't connect to store";
			this.m_CompletedTransactions.Add(item);
			return false;
		}
		this.State = CurrencyManager.BillingState.INPROGRESS;
		int nextAvailableIncreaseTier = this.GetNextAvailableIncreaseTier();
		int productIndex = this.GetProductIndex(ProductType.INCREASE_LIFE_CAP, nextAvailableIncreaseTier);
		Debug.Log("max life increase product " + productIndex);
		if (productIndex < 0 || productIndex >= this.m_Products.Count)
		{
			throw new UnityException("Invalid product id: " + productIndex + ". " + this.m_Products.Count + " products were loaded on startup.");
		}
		BillingProduct billingProduct = this.m_Products[productIndex];
		CanvasGameDriver.WonkyLog("Attempting to purchase life increase product " + billingProduct.ProductIdentifier);
		Globals.Instance.AnalyticsMgr.StartedUniversalTransaction(billingProduct.ProductIdentifier, ProductType.INCREASE_LIFE_CAP, nextAvailableIncreaseTier, Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);
		NPBinding.Billing.BuyProduct(billingProduct.ProductIdentifier);
		return true;
	}

	/// <summary>
	/// amount is ignored; tokens are always valid, a refill only while lives are missing, and a cap
	/// increase only while a higher tier is offered.
	/// </summary>
	public bool IsValidProduct(ProductType type, int amount)
	{
		switch (type)
		{
		case ProductType.UNLOCK_TOKENS:
			return true;
		case ProductType.REPLENISH_LIVES:
			return this.m_Lives < this.m_LifeCap;
		case ProductType.INCREASE_LIFE_CAP:
			return this.m_LifeCapIncreaseTier < this.GetMaxAvailableIncreaseTier();
		default:
			return false;
		}
	}

	/// <summary>
	/// Prefers the store's localized price. When it is null or empty, a few whole-number configured
	/// prices map to a dollar string one cent lower; any other price returns the empty or null
	/// localized value. Throws when no product matches.
	/// </summary>
	public string getLocalizedPrice(ProductType type, int amount)
	{
		int productIndex = this.GetProductIndex(type, amount);
		if (productIndex < 0 || productIndex >= this.m_Products.Count)
		{
			throw new UnityException("Invalid product id: " + productIndex + ". " + this.m_Products.Count + " products were loaded on startup.");
		}
		BillingProduct billingProduct = this.m_Products[productIndex];
		if (billingProduct.LocalizedPrice == null || billingProduct.LocalizedPrice == string.Empty)
		{
			Debug.LogError("localized price not available");
			Globals.Instance.AnalyticsMgr.LogError("localized price not available");
			string price = billingProduct.Price.ToString();
			if (price != null)
			{
				if (price == "1")
				{
					return "$0.99";
				}
				if (price == "2")
				{
					return "$1.99";
				}
				if (price == "5")
				{
					return "$4.99";
				}
				if (price == "10")
				{
					return "$9.99";
				}
				if (price == "30")
				{
					return "$29.99";
				}
				if (price == "60")
				{
					return "$59.99";
				}
				if (price == "100")
				{
					return "$99.99";
				}
			}
		}
		return billingProduct.LocalizedPrice;
	}

	/// <summary>
	/// Treats a successful web request as proof of connectivity, then requires State READY. A
	/// network exception returns false without logging; a reachable network with any other State
	/// logs a store error.
	/// </summary>
	private bool IsReadyForTransaction()
	{
		bool result;
		try
		{
			using (new WebClient())
			{
				using (new WebClient().OpenRead("http://www.google.com"))
				{
					if (this.State == CurrencyManager.BillingState.READY)
					{
						return true;
					}
				}
			}
		}
		catch
		{
			return false;
		}
		Globals.Instance.AnalyticsMgr.LogError("purchase failed: couldn't connect to store");
		result = false;
		return result;
	}

	/// <summary>
	/// Subscribes to state and billing events, records each configured product's analytics price,
	/// asks the store for product details and starts polling identifiers. Duplicate identifiers in
	/// the settings would make the dictionary add throw.
	/// </summary>
	private void Start()
	{
		Globals.Instance.StateMgr.OnStateChange += this.OnStateChange;
		Billing.BillingProductsRequestFinishedEvent += this.BillingProductsRequestFinishedEvent;
		Billing.TransactionFinishedEvent += this.TransactionFinishedEvent;
		USDAmounts = new Dictionary<string, decimal>();
		this.m_Products = NPSettings.Billing.Products;
		foreach (BillingProduct billingProduct in this.m_Products)
		{
			Debug.LogWarning("Initializing product: " + billingProduct.ProductIdentifier);
			this.USDAmounts.Add(billingProduct.ProductIdentifier, ((decimal)billingProduct.Price - 0.01m));
		}
		NPBinding.Billing.RequestForBillingProducts(this.m_Products);
		base.InvokeRepeating("CheckForProductIdentifiers", 1f, 1f);
	}

	/// <summary>
	/// Stops life regeneration polling along with the state subscription.
	/// </summary>
	private void OnDestroy()
	{
		Globals.Instance.StateMgr.OnStateChange -= this.OnStateChange;
		base.CancelInvoke("ProcessRegenQueue");
	}

	/// <summary>
	/// If a life is reserved when the app quits, it is consumed and logged with an app-exit reason.
	/// </summary>
	private void OnApplicationQuit()
	{
		if (this.LifeReserved)
		{
			this.ConsumeLives(1);
			Globals.Instance.AnalyticsMgr.ConsumeLife(Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel, "app_exit");
		}
	}

	/// <summary>
	/// Loads the token balance whenever play leaves the NONE state.
	/// </summary>
	private void OnStateChange(PlayState prevState, PlayState nextState)
	{
		if (prevState == PlayState.NONE && nextState != PlayState.NONE)
		{
			this.LoadTokens();
		}
	}

	/// <summary>
	/// Dispatches by type; unknown types return false.
	/// </summary>
	public bool TryPurchaseProduct(ProductType type, int amount)
	{
		Debug.Log("Attempting purchase: " + type.ToString() + "(" + amount.ToString() + ")");
		if (type == ProductType.UNLOCK_TOKENS)
		{
			return this.TryPurchaseUnlockToken(amount);
		}
		if (type == ProductType.REPLENISH_LIVES)
		{
			return this.TryPurchaseLifeReplenish();
		}
		if (type != ProductType.INCREASE_LIFE_CAP)
		{
			return false;
		}
		return this.TryPurhcaseLifeCapIncrease();
	}

	/// <summary>
	/// Same readiness check as purchases; restored items come back through TransactionFinishedEvent
	/// as RESTORED, and State is not set to INPROGRESS here.
	/// </summary>
	public bool TryRestoreItems()
	{
		this.ClearLatestTransactions();
		if (!this.IsReadyForTransaction())
		{
			TransactionInfo item = new TransactionInfo();
			item.description = "Item restore failed: couldn't connect to store";
			this.m_CompletedTransactions.Add(item);
			return false;
		}
		NPBinding.Billing.RestoreCompletedTransactions();
		return true;
	}

	/// <summary>
	/// Grants tokens or a refill directly without the store; other types do nothing, and the result
	/// is always false.
	/// </summary>
	public bool DEBUGPurchaseItem(ProductType type, int amount)
	{
		if (type != ProductType.UNLOCK_TOKENS)
		{
			if (type == ProductType.REPLENISH_LIVES)
			{
				this.ReplenishLives();
			}
		}
		else
		{
			this.AddTokens(amount);
		}
		return false;
	}

	/// <summary>
	/// PRODUCTS_NOT_LOADED is the field default until the store list arrives.
	/// </summary>
	public enum BillingState
	{
		PRODUCTS_NOT_LOADED,
		READY,
		INPROGRESS
	}

	/// <summary>
	/// Raised from SaveTokens with the new balance.
	/// </summary>
	public delegate void TokenChangeHandler(int newAmount);

	/// <summary>
	/// Raised once per transaction batch with the header, the deduplicated descriptions and whether
	/// any transaction succeeded.
	/// </summary>
	public delegate void TransactionCompleteHandler(string transactionHeader, string transactionMessage, bool success);
}
