/*
 * Manages an in-app coin wallet and a key balance. It loads store products from the plugin
 * settings, buys coin packs through the native billing plugin, credits or debits coins as
 * transactions finish, and lets coins be turned into keys that are spent or earned free over time.
 * Start subscribes to the billing callbacks and requests products, and the products-finished
 * callback moves State to READY, which purchaseGoldProduct requires. Finished transactions become
 * TransactionInfo entries that callers read and clear. Coin and key counts are static, so every
 * instance shares them; they are saved to PlayerPrefs after each change and reloaded when play
 * leaves the NONE state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;
using UnityEngine;
using System.Net;

public class BillingBehaviour : MonoBehaviour {

	//The Delegate that spawns the event.
	public delegate void KeyEventHandler(bool Success);
	
	//The Event that is triggered when keys are bought with coins.
	public event KeyEventHandler OnKeyPurchaseAttempt;

    //The Event that is triggered when keys are spent.
    public event KeyEventHandler OnKeySpendAttempt;

    private const int SECONDS_PER_KEY = 600;
    public const int MAX_FREE_KEYS = 10;
    public const int KEY_PRICE = 10;
    private const int DEFAULT_KEYS = 10;
    private const int DEFAULT_COINS = 200;

    /// <summary>
    /// Static, so the balances are shared by every BillingBehaviour and by the static coins and
    /// keys properties.
    /// </summary>
    private static int m_keys = 0;
    private static int m_coins = 0;

    private float keyTimer = 0.0f;

    //List of the products we wish to buy
    private List<VoxelBusters.NativePlugins.BillingProduct> m_products;

    /// <summary>
    /// Maps each product identifier to its settings Price. TransactionFinishedEvent reads it to
    /// report a purchase's USD value to analytics, and reports 0 when the identifier is missing.
    /// </summary>
    private Dictionary<string, decimal> USDAmounts;

    //keep track of billing states
    public BillingState State = BillingState.PRODUCTS_NOT_LOADED;
    /// <summary>
    /// PRODUCTS_NOT_LOADED lasts until the product request succeeds. READY means purchases may
    /// start. INPROGRESS runs from a purchase call until TransactionFinishedEvent finishes.
    /// </summary>
    public enum BillingState
    {
        PRODUCTS_NOT_LOADED,
        READY,
        INPROGRESS
    };

    //Different things that we will be magically purchasing with gold/keys.
    public enum KeyPurchaseType
    {
        RESPIN,
        NUDGE,
        UNLOCKSLOT
    };

    // Use this for initialization
    void Start () {

        // Owned coins and keys are loaded only through this state callback, in OnStateChange.
        Globals.Instance.StateMgr.OnStateChange += OnStateChange;

        // Both callbacks arrive later from the billing plugin: the products one sets State to
        // READY, and the transaction one credits or debits coins.
        Billing.BillingProductsRequestFinishedEvent += BillingProductsRequestFinishedEvent;
        Billing.TransactionFinishedEvent += TransactionFinishedEvent;

        USDAmounts = new Dictionary<string, decimal>();
        m_products = NPSettings.Billing.Products;
        foreach (BillingProduct product in m_products)
        {
            Debug.LogWarning("Initializing product: " + product.ProductIdentifier);
            // Dictionary.Add throws if two products share an identifier, which would stop Start
            // before the product request is sent.
            USDAmounts.Add(product.ProductIdentifier, (decimal)product.Price);
        }

        // Asynchronous; the result comes back through BillingProductsRequestFinishedEvent.
        NPBinding.Billing.RequestForBillingProducts(m_products);
        // Polls every second, starting after one second, until CheckForProductIdentifiers cancels
        // it.
        InvokeRepeating("CheckForProductIdentifiers", 1.0f, 1.0f);
	}

    void OnDestroy()
    {
        Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
    }


    /// <summary>
    /// Stops the poll as soon as at least one configured product has a non-empty identifier. The
    /// poll only logs and never changes State.
    /// </summary>
    void CheckForProductIdentifiers()
    {
        bool productFound = false;
        foreach (BillingProduct product in NPSettings.Billing.Products)
        {
            if(!string.IsNullOrEmpty(product.ProductIdentifier))
            {
                Debug.LogWarning("Product identifier confirmed: " + product.ProductIdentifier);
                productFound = true;
            }
        }

        if(productFound)
        {
            CancelInvoke("CheckForProductIdentifiers");
        }
    }

    /// <summary>
    /// On error State is left as it was, so purchaseGoldProduct keeps refusing purchases while
    /// products have not loaded.
    /// </summary>
    private void BillingProductsRequestFinishedEvent(IList _regProductsList, string _error)
    {
        if (string.IsNullOrEmpty(_error))
        {
            Debug.Log("Received Billing Products Request Event " + _regProductsList.Count);
            State = BillingState.READY;
        }
        else
        {
            Debug.LogError("Error = " + _error);
        }
    }

    /// <summary>
    /// Turns an identifier of the form prefix + count + "coins" into the count by removing the
    /// fixed package prefix and the word coins. For example, prefix + "100coins" becomes "100" and
    /// then 100. Any leftover non-digit text, or an empty remainder, makes Convert.ToInt32 throw.
    /// </summary>
    private int getCoinsFromProductID(string productID)
    {
        //strip the package name from this string
        productID = productID.Replace("com.welnevan.wonkytowerios", string.Empty);

        //strip the /coins
        productID = productID.Replace("coins", string.Empty);

        //Convert to integer - this should be the number of coins in our store.
        int coins = Convert.ToInt32(productID);

        return coins;
    }

    /// <summary>
    /// Returns the list index of the product whose identifier is prefix + coinAmount + "coins" (100
    /// matches prefix + "100coins"), or -1 when none matches. This index is what
    /// purchaseGoldProduct, getLocalizedPrice and getProductString take.
    /// </summary>
    public int getProductIDFromCoins(int coinAmount)
    {
        for (int i = 0; i < m_products.Count; i++)
        {
            Debug.LogWarning("Checking against product: " + m_products[i].ProductIdentifier);
            if (m_products[i].ProductIdentifier == ("com.welnevan.wonkytowerios" + coinAmount.ToString() + "coins"))
            {
                return i;
            }
        }
        Debug.LogWarning("Unable to find product  " + ("com.welnevan.wonkytowerios" + coinAmount.ToString() + "coins"));
        return -1;
    }

    /// <summary>
    /// Handles one batch of finished transactions. Each becomes a TransactionInfo, with coins
    /// credited on PURCHASED and debited on REFUNDED; after the whole batch the balances are saved
    /// and State returns to READY.
    /// </summary>
    private void TransactionFinishedEvent(IList _finishedTransactions)
    {
        foreach (BillingTransaction _transaction in _finishedTransactions)
        {
            Debug.Log(_transaction);
            Debug.Log(_transaction.ProductIdentifier);
            Debug.Log(_transaction.TransactionReceipt);

            int coin_amount = 0;
            // A parse failure is logged and leaves coin_amount at 0, so a purchase of an
            // unparsable product still completes but adds no coins.
            try
            {
                coin_amount = getCoinsFromProductID(_transaction.ProductIdentifier);
            } catch(Exception ex)
            {
                Globals.Instance.AnalyticsMgr.LogError("product parse error");
                Debug.LogError("Couldn't parse product amount " + ex.Message);
            }

            decimal usd_amount = 0;
            string currencyCode = "USD";

            // Uses the settings price, not the store's localized one, and 0 when the identifier is
            // not among the configured products.
            if (USDAmounts.ContainsKey(_transaction.ProductIdentifier))
            {
                usd_amount = USDAmounts[_transaction.ProductIdentifier];
            }

            Debug.Log(usd_amount + " USD");

            TransactionInfo info = new TransactionInfo();
            switch (_transaction.TransactionState)
            {
                //Transaction was failed
                case eBillingTransactionState.FAILED:
                    info.amount = 0;
                    info.description = "Purchase failed";
                    Globals.Instance.AnalyticsMgr.LogError("purchase failed");
                    break;
                //Transaction was successfully completed. Collect product
                case eBillingTransactionState.PURCHASED:
                    info.amount = coin_amount;
                    info.description = "Purchased " + info.amount + " coins!";
                    m_coins += coin_amount;
                    Globals.Instance.AnalyticsMgr.CompletedTransaction(_transaction.ProductIdentifier, coin_amount, usd_amount, currencyCode, _transaction.TransactionReceipt);
                    break;
                //Transaction was refunded. Reset product to default state
                case eBillingTransactionState.REFUNDED:
                    info.amount = -coin_amount;
                    info.description = "Purchase was refunded: " + info.amount + " coins";
                    Globals.Instance.AnalyticsMgr.LogError("purchase refunded");
                    // The refund subtracts the parsed amount and clamps at zero: 50 coins with a
                    // 100-coin refund leaves 0, not -50.
                    m_coins -= coin_amount;
                    if (m_coins < 0)
                    {
                        m_coins = 0;
                    }
                    break;
                //Transaction was restored
                case eBillingTransactionState.RESTORED:
                    //coin amount stays at 0
                    info.amount = 0;
                    // Restored entries get no description.
                    break;
            }

            // Every transaction, including failed and restored ones, adds one entry for the caller
            // to show.
            m_completedTransactions.Add(info);
        }

        Debug.Log(m_completedTransactions.Count + " transactions to show");

        saveOwnedStuff();
        State = BillingState.READY;
    }

    private List<TransactionInfo> m_completedTransactions = new List<TransactionInfo>();
    /// <summary>
    /// Returns the list itself, so entries remain until ClearLatestTransactions runs.
    /// purchaseGoldProduct also adds its connection-failure entries here.
    /// </summary>
    public List<TransactionInfo> GetLatestTransactions()
    {
        return m_completedTransactions;
    }
    public void ClearLatestTransactions()
    {
        m_completedTransactions.Clear();
    }

    /// <summary>
    /// Takes a product index as returned by getProductIDFromCoins. If State is not READY or
    /// HasConnection fails, it records a failure entry and returns without throwing. Otherwise
    /// State becomes INPROGRESS, an out-of-range index throws a UnityException, and
    /// TransactionFinishedEvent later completes the purchase.
    /// </summary>
    public void purchaseGoldProduct(int product_id)
    {

        // HasConnection makes a synchronous web request on the calling thread before any purchase
        // starts.
        if (State != BillingState.READY || !HasConnection())
        {
            Globals.Instance.AnalyticsMgr.LogError("purchase failed: couldn't connect to store");
            TransactionInfo info = new TransactionInfo();
            info.description = "Purchase failed: couldn't connect to store";
            m_completedTransactions.Add(info);
            return;
        }

        State = BillingState.INPROGRESS;

        Debug.Log("purchasing product " + product_id);
        if(product_id < 0 || product_id >= m_products.Count)
        {
            throw new UnityException("Invalid product id: " + product_id + ". " + m_products.Count +" products were loaded on startup.");
        }
        BillingProduct product = m_products[product_id];

        //Log that we are about to start a transaction
        Globals.Instance.AnalyticsMgr.StartedTransaction(product.ProductIdentifier, getCoinsFromProductID(product.ProductIdentifier), Globals.Instance.ProgressMgr.CurrentChapter, Globals.Instance.ProgressMgr.CurrentLevel);

        //Initiate the purchase
        NPBinding.Billing.BuyProduct(product.ProductIdentifier);
    }

    /// <summary>
    /// Returns the store's localized price or, when that is null or empty, a fixed dollar string
    /// chosen by the settings Price (Price 10 gives "$9.99"). A Price outside these cases falls
    /// through and returns the null or empty localized price. An out-of-range index throws.
    /// </summary>
    public string getLocalizedPrice(int product_id)
    {
        if (product_id < 0 || product_id >= m_products.Count)
        {
            throw new UnityException("Invalid product id: " + product_id + ". " + m_products.Count + " products were loaded on startup.");
        }
        BillingProduct product = m_products[product_id];

        //The iOS Store kit might not actually create a product price in the event that it
        //disconnects.  To get around this, we just use the hardcoded values
        if(product.LocalizedPrice == null || product.LocalizedPrice == string.Empty)
        {
            Globals.Instance.AnalyticsMgr.LogError("localized price not available");
            switch(product.Price.ToString())
            {
                case "1":
                    return "$0.99";
                case "5":
                    return "$4.99";
                case "10":
                    return "$9.99";
                case "30":
                    return "$29.99";
                case "60":
                    return "$59.99";
                case "100":
                    return "$99.99";
            }
        }

        return product.LocalizedPrice;
    }

    /// <summary>
    /// Unlike the other index lookups, an out-of-range index returns a marker string instead of
    /// throwing.
    /// </summary>
    public string getProductString(int product_id)
    {
        if (product_id < 0 || product_id >= m_products.Count)
        {
            return "invalid_product";
        }

        return m_products[product_id].ProductIdentifier;
    }

    /// <summary>
    /// Adds coins without any store transaction and saves at once.
    /// </summary>
    public void addCoins(int amount)
    {
        Debug.Log("Coins given: " + amount);
        m_coins += amount;
        Debug.Log("New total coins: " + m_coins);
        saveOwnedStuff();
    }

    /// <summary>
    /// True only if a read stream to a fixed web address can be opened; any exception returns
    /// false. The stream is closed at once and nothing is read from it.
    /// </summary>
    public static bool HasConnection()
    {
        try
        {
            using (WebClient client = new WebClient())
            using (client.OpenRead("http://www.google.com"))
            {
                return true;
            }
        }
        catch
        {
            return false;
        }
    }

    /****************
     * KEY FUNCTIONS
     ***************/

    public static int coins
    {
        get
        {
            m_coins = 10;
            return m_coins;
        }
    }

    public static int keys
    {
        get
        {
            m_keys = 10;
            return m_keys;
        }
    }


    // Update is called once per frame
    void Update() {
        
	}

    /// <summary>
    /// Saved coins and keys are read only when play leaves NONE; before that the balances are
    /// whatever the static fields hold.
    /// </summary>
    void OnStateChange(PlayState prevState, PlayState nextState)
    {
        if(prevState == PlayState.NONE && nextState != PlayState.NONE)
        {
            loadOwnedStuff();
        }
    }

    /****************
     * FREE KEYS
     ***************/
    #region keys

    public bool tryPurchaseKeys(int numberOfKeys)
    {
        // Cost is keys times the configured TokenCost: 3 keys at 10 each cost 30 coins.
        int totalPurchase = (numberOfKeys) * Globals.Instance.ConfigMgr.TokenCost;
        // On failure nothing changes or is saved, but listeners still receive false.
        if (totalPurchase > coins)
        {
            if (OnKeyPurchaseAttempt != null)
            {
                OnKeyPurchaseAttempt(false);
            }
            return false;
        }

        m_keys += numberOfKeys;
        m_coins -= totalPurchase;

        saveOwnedStuff();
        if (OnKeyPurchaseAttempt != null)
        {
            OnKeyPurchaseAttempt(true);
        }
        return true;
    }

    public bool trySpendKeys(int amount)
    {
        // Zero counts as success but raises no event and skips saving.
        if(amount == 0)
        {
            return true;
        }
        // Keys are taken all at once or not at all; a short balance spends nothing and reports
        // false.
        if (amount > m_keys)
        {
            if (OnKeySpendAttempt != null)
            {
                OnKeySpendAttempt(false);
            }

            return false;
        }

        m_keys -= amount;

        saveOwnedStuff();
        if (OnKeySpendAttempt != null)
        {
            OnKeySpendAttempt(true);
        }

        return true;
    }

    /// <summary>
    /// Stored under the PlayerPrefs key "lastFreeCoin" as DateTime.ToString text and parsed back
    /// with Convert.ToDateTime, both in the current culture. With no saved value, a fixed default
    /// date string is parsed instead.
    /// </summary>
    private DateTime lastFreeKey
    {
        get
        {
            string timeString = PlayerPrefs.GetString("lastFreeCoin", "07/17/1984");
            return Convert.ToDateTime(timeString); ;
        }
        set
        {
            PlayerPrefs.SetString("lastFreeCoin", value.ToString());
        }
    }

	public TimeSpan timeToNextKey {
		get{
			//get the time now
			DateTime now = DateTime.Now;

			//first determine how many free keys we've earned
			int keysToEarn = calculateFreeKeys(now);

			//get the timespan since the user last earned a key.
			TimeSpan timeSinceLastKey = now - lastFreeKey;
			TimeSpan nextCoin;
			if(keysToEarn < Globals.Instance.ConfigMgr.MaxFreeKeys)
			{
				nextCoin = TimeSpan.FromTicks(TimeSpan.FromSeconds(Globals.Instance.ConfigMgr.FreeKeyInterval).Ticks * (keysToEarn + 1));
			} else {
				nextCoin = timeSinceLastKey;
			}

			TimeSpan timeToNext = nextCoin - timeSinceLastKey;
			if(timeToNext.TotalMilliseconds < 0)
			{
				return new TimeSpan(0);
			}
			return timeToNext;
		}
	}

    /// <summary>
    /// True once the earned count hits the configured cap, so further waiting earns nothing until
    /// collectFreeKeys runs.
    /// </summary>
    public bool maxFreeKeysReached()
    {
        return calculateFreeKeys(DateTime.Now) >= Globals.Instance.ConfigMgr.MaxFreeKeys;
    }

    /// <summary>
    /// Counts whole intervals since lastFreeKey, capped at MaxFreeKeys. Elapsed seconds are
    /// truncated to an int before integer division, so 1799 s with a 600 s interval gives 2. A
    /// lastFreeKey later than newTime gives zero or a negative count.
    /// </summary>
    public int calculateFreeKeys(DateTime newTime)
    {
        TimeSpan timeSinceLast = newTime - lastFreeKey;
        int totalKeys = Math.Min((int)timeSinceLast.TotalSeconds / Globals.Instance.ConfigMgr.FreeKeyInterval, Globals.Instance.ConfigMgr.MaxFreeKeys);

        return totalKeys;
    }

    /// <summary>
    /// Credits every earned key, then moves lastFreeKey so the partial interval toward the next key
    /// carries over. timeToNextKey is read before the assignment, so it still uses the old
    /// lastFreeKey: with a 600 s interval and 1500 s elapsed, 2 keys are added and lastFreeKey
    /// becomes now minus 300 s.
    /// </summary>
    public void collectFreeKeys()
    {
        //determine how many keys we've earned
        int totalKeys = calculateFreeKeys(DateTime.Now);

        //add them to our keys
        m_keys += totalKeys;

        //now reset the last free key to be exactly when it happened.
        lastFreeKey = (DateTime.Now) - (TimeSpan.FromSeconds(Globals.Instance.ConfigMgr.FreeKeyInterval) - timeToNextKey);

        saveOwnedStuff();
    }
    #endregion

    //Consolidate all save/load code to this block
    private void saveOwnedStuff()
    {
        // Only the balances are written here; lastFreeKey saves itself through its own setter.
        PlayerPrefs.SetInt("ownedCoins", coins);
        PlayerPrefs.SetInt("ownedKeys", keys);
    }

    private void loadOwnedStuff()
    {
        // Missing PlayerPrefs keys fall back to the configured defaults from ConfigMgr.
        m_coins = PlayerPrefs.GetInt("ownedCoins", Globals.Instance.ConfigMgr.DefaultCoins);
        m_keys = PlayerPrefs.GetInt("ownedKeys", Globals.Instance.ConfigMgr.DefaultKeys);
    }
}
