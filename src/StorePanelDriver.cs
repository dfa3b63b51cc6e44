/*
 * Runs a store panel that pauses the game while open and restores the earlier pause state when it
 * closes. Every ProductButton child routes to OnPurchase, and a successful transaction closes the
 * store. The free-key count is refreshed every frame, and the free-keys button shakes every 5 s
 * while keys are available.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StorePanelDriver : MonoBehaviour
{
	Canvas m_Canvas = null;

	public GameObject PurchasingPrefab = null;

	public TextMeshProUGUI FreeKeyText = null;

	/// <summary>
	/// Keeping the earlier state means a store opened over an already paused screen leaves the game
	/// paused when it closes.
	/// </summary>
	bool m_WasPaused = false;

    public GameObject FreeKeysButton = null;
    

	// Use this for initialization
	void Start()
    {
		m_WasPaused = Globals.Instance.StateMgr.Paused;
    	Globals.Instance.StateMgr.SetPaused(true);

		m_Canvas = transform.parent.gameObject.GetComponent<Canvas>();

        InvokeRepeating("ShakeFreeKeys", 0.1f, 5.0f);

        ProductButton[] buttons = GetComponentsInChildren<ProductButton>();
        foreach (ProductButton pb in buttons)
        {
            pb.SetCallback(() =>
            {   
                OnPurchase();
            });
        }

    }

    public void OnPurchase()
    {
        Globals.Instance.SoundEffects.UnlockSlot();
        GetComponentInParent<CanvasGameDriver>().OnTransactionInitiated(OnTransactionComplete);
    }

	public void OnCloseClick()
	{
        Globals.Instance.StateMgr.SetPaused(m_WasPaused);
		Destroy(gameObject);

        // Destroy is deferred to the end of the frame, so the tutorial still receives this action.
        Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.CLOSE_STORE);
	}

	public void OnTransactionComplete(bool success)
	{
		if (success)
		{
			OnCloseClick();
		}
	}

	void Update()
	{
		FreeKeyText.text = Globals.Instance.CurrencyMgr.FreeTokensAvailable().ToString();
	}

    public void OnCollectKeys()
    {
        // With no free tokens nothing happens, and COLLECT_KEYS is sent only when the claim
        // returns a positive count.
        if(Globals.Instance.CurrencyMgr.FreeTokensAvailable() < 1)
        {
            return;
        }
        if(Globals.Instance.CurrencyMgr.ClaimFreeUnlockTokens() > 0)
        {
            Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.COLLECT_KEYS);
        }
    }

    void ShakeFreeKeys()
    {
        if(Globals.Instance.CurrencyMgr.FreeTokensAvailable() < 1)
        {
            return;
        }
        FreeKeysButton.GetComponent<ButtonAnimator>().Shake();
    }
}
