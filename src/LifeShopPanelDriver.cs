/*
 * Runs the life shop panel. Every product button's purchase hands OnCloseClick to CanvasGameDriver
 * as the transaction handler, and an optional rewarded advert grants one life. A callback stored
 * with SetCallback runs on close only when success is true, after which the panel destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class LifeShopPanelDriver : MonoBehaviour
{
#pragma warning disable 0649

	private Canvas m_Canvas;
    
    public GameObject PurchasingPrefab;
	public GameObject AdvertButton;
	public GameObject AdvertMessagePanel;
	private System.Action m_Callback;
	public bool m_AdvertAvailable = true;

#pragma warning restore 0649

	void Start()
	{
		m_Canvas = transform.parent.gameObject.GetComponent<Canvas>();

		ProductButton[] buttons = GetComponentsInChildren<ProductButton>();
		foreach(var button in buttons)
		{
			button.SetCallback(() => {OnPurchase();});
		}

		if(Globals.Instance.AdvertMgr.GetState(AdvertType.LIFE) == AdvertState.AVAILABLE)
		{
			AdvertButton.SetActive(true);
			// The advert button is shown whenever an advert is available, but it is enabled only
			// while lives are below the cap. It shakes once now and then every 3 s through the
			// repeated delayed call.
			CanvasGameDriver.SetButtonEnabled(AdvertButton, Globals.Instance.CurrencyMgr.Lives < Globals.Instance.CurrencyMgr.LifeCap);
			AdvertButton.GetComponent<ButtonAnimator>().Shake();
			LeanTween.delayedCall(AdvertButton, 3f, () => AdvertButton.GetComponent<ButtonAnimator>().Shake()).setRepeat(10);
		}
		else
		{
			AdvertButton.SetActive(false);
		}
	}
	
	public void OnPurchase()
	{
		Globals.Instance.SoundEffects.UnlockSlot();

		GameObject canvasGame = GameObject.Find("CanvasGame");
		
		if(canvasGame != null)
		{
			canvasGame.GetComponent<CanvasGameDriver>().OnTransactionInitiated(OnCloseClick);
		}
	}

	void OnDestroy()
	{
		LeanTween.cancel(AdvertMessagePanel);
	}

	public void SetCallback(System.Action callback)
	{
		m_Callback = callback;
	}
    
    public void OnCloseClick(bool success = true)
	{
		//Destroy shop panel
		GameObject canvasGame = GameObject.Find("CanvasGame");
    	if(canvasGame != null)
    	{
        	canvasGame.GetComponent<CanvasGameDriver>().OnShopClosed();
    	}

		if(m_Callback != null && success)
		{
			m_Callback();
		}

		LeanTween.cancel(AdvertButton);
        Destroy(this.gameObject);
	}

	public void ShowAdvert()
	{
		if(!m_AdvertAvailable)
		{
			return;
		}

		// Stops the shake loop and clears the flag so that repeated taps cannot start a second
		// advert.
		LeanTween.cancel(AdvertButton);
		m_AdvertAvailable = false;
		Globals.Instance.AdvertMgr.ShowAdvert("extraLife", AdvertCallback, AdvertType.LIFE);
	}

	public void AdvertCallback(ShowResult result)
	{
		if(result == ShowResult.Finished)
		{
			// Only a finished advert grants the life. The panel then shows a message and closes
			// itself 2 s later through OnCloseClick, which runs the stored callback. That delayed
			// call is keyed to AdvertMessagePanel, which OnDestroy cancels.
			Globals.Instance.CurrencyMgr.AddLives(1);
			AdvertButton.SetActive(false);
			AdvertMessagePanel.SetActive(true);
			LeanTween.delayedCall(AdvertMessagePanel, 2f, ()=>{OnCloseClick();});
		}
	}
}
